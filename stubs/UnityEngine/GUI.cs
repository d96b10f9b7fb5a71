// Stand-in for UnityEngine.GUI (and ScaleMode): the fixed-position immediate-mode controls and GUI state.
namespace UnityEngine
{
	public enum ScaleMode
	{
		ScaleToFit = 2,
	}

	public static class GUI
	{
		private static readonly GUISkin s_defaultSkin = new GUISkin();
		private static GUISkin s_skin;
		private static string s_tooltip = string.Empty;

		/// <summary>The skin in use; null (or never set in this OnGUI call) means the blank default skin.</summary>
		public static GUISkin skin
		{
			get { return s_skin ?? s_defaultSkin; }
			set { s_skin = value; }
		}

		/// <summary>Reset to true before each OnGUI call; disabled controls ignore input.</summary>
		public static bool enabled { get; set; } = true;

		/// <summary>Reset to false before each OnGUI call; set by any control whose value changed.</summary>
		public static bool changed { get; set; }

		/// <summary>The behaviour's depth; the value set in its OnGUI is kept. Lower depths get events first.</summary>
		public static int depth { get; set; }

		/// <summary>The tooltip of the control under the mouse, drawn earlier in this OnGUI call.</summary>
		public static string tooltip
		{
			get { return s_tooltip; }
			set { s_tooltip = value ?? string.Empty; }
		}

		public static void SetNextControlName(string name) { GuiCore.SetNextControlName(name); }
		public static void FocusControl(string name) { GuiCore.FocusControl(name); }
		public static string GetNameOfFocusedControl() { return GuiCore.GetNameOfFocusedControl(); }

		public static void Label(Rect position, string text) { GuiCore.DoLabel("Label", position, new GUIContent(text)); }
		public static void Label(Rect position, string text, GUIStyle style) { GuiCore.DoLabel("Label", position, new GUIContent(text)); }
		public static void Label(Rect position, GUIContent content, GUIStyle style) { GuiCore.DoLabel("Label", position, content); }

		public static void Box(Rect position, string text) { GuiCore.DoLabel("Box", position, new GUIContent(text)); }
		public static void Box(Rect position, string text, GUIStyle style) { GuiCore.DoLabel("Box", position, new GUIContent(text)); }
		public static void Box(Rect position, GUIContent content, GUIStyle style) { GuiCore.DoLabel("Box", position, content); }

		public static bool Button(Rect position, string text) { return GuiCore.DoButton(position, new GUIContent(text)); }
		public static bool Button(Rect position, string text, GUIStyle style) { return GuiCore.DoButton(position, new GUIContent(text)); }
		public static bool Button(Rect position, GUIContent content, GUIStyle style) { return GuiCore.DoButton(position, content); }

		public static bool Toggle(Rect position, bool value, string text) { return GuiCore.DoToggle(position, value, new GUIContent(text)); }

		public static void DrawTexture(Rect position, Texture image) { GuiCore.DoTexture(position, image); }
		public static void DrawTexture(Rect position, Texture image, ScaleMode scaleMode) { GuiCore.DoTexture(position, image); }

		public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount, GUIStyle style)
		{
			return GuiCore.DoSelectionGrid("SelectionGrid", position, selected, GUILayout.ToContents(texts), xCount);
		}
	}
}
