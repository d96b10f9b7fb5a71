// Stand-in for UnityEngine.GUILayout, GUILayoutOption and GUILayoutUtility: automatically placed controls on a one-pass layout.
using System;

namespace UnityEngine
{
	public sealed class GUILayoutOption
	{
		/// <summary>
		/// Only these five option kinds exist in this stub, whereas Unity's GUILayout also offers
		/// MinWidth, MaxWidth, MinHeight and MaxWidth-style limits besides these.
		/// </summary>
		internal enum Type { Width, Height, MaxHeight, ExpandWidth, ExpandHeight }

		internal readonly Type type;
		internal readonly float value;

		internal GUILayoutOption(Type type, float value)
		{
			this.type = type;
			this.value = value;
		}
	}

	public static class GUILayout
	{
		// Width of a toggle's check box, added to its text.
		private const float ToggleBoxWidth = 16f;

		public static GUILayoutOption Width(float width) { return new GUILayoutOption(GUILayoutOption.Type.Width, width); }
		public static GUILayoutOption Height(float height) { return new GUILayoutOption(GUILayoutOption.Type.Height, height); }
		public static GUILayoutOption MaxHeight(float maxHeight) { return new GUILayoutOption(GUILayoutOption.Type.MaxHeight, maxHeight); }
		public static GUILayoutOption ExpandWidth(bool expand) { return new GUILayoutOption(GUILayoutOption.Type.ExpandWidth, expand ? 1f : 0f); }
		public static GUILayoutOption ExpandHeight(bool expand) { return new GUILayoutOption(GUILayoutOption.Type.ExpandHeight, expand ? 1f : 0f); }

		internal static GUIContent[] ToContents(string[] texts)
		{
			if (texts == null) return new GUIContent[0];
			var contents = new GUIContent[texts.Length];
			for (int i = 0; i < texts.Length; i++) contents[i] = new GUIContent(texts[i]);
			return contents;
		}

		private static Rect Place(GUIContent content, GUIStyle style, GUILayoutOption[] options, bool stretchInRow)
		{
			if (style == null) style = new GUIStyle();
			Vector2 size = style.CalcSize(content);
			return GuiCore.Place(size.x, size.y, options, style, stretchInRow);
		}

		// ---- labels and boxes ----

		public static void Label(string text, params GUILayoutOption[] options) { Label(new GUIContent(text), GUI.skin.label, options); }
		public static void Label(Texture image, params GUILayoutOption[] options) { Label(new GUIContent(image), GUI.skin.label, options); }
		public static void Label(GUIContent content, params GUILayoutOption[] options) { Label(content, GUI.skin.label, options); }
		public static void Label(string text, GUIStyle style, params GUILayoutOption[] options) { Label(new GUIContent(text), style, options); }

		public static void Label(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
		{
			GuiCore.DoLabel("Label", Place(content, style, options, false), content);
		}

		public static void Box(string text, GUIStyle style, params GUILayoutOption[] options) { Box(new GUIContent(text), style, options); }

		public static void Box(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
		{
			GuiCore.DoLabel("Box", Place(content, style, options, false), content);
		}

		// ---- buttons, toggles, text fields ----

		public static bool Button(string text, params GUILayoutOption[] options) { return Button(new GUIContent(text), GUI.skin.button, options); }
		public static bool Button(GUIContent content, params GUILayoutOption[] options) { return Button(content, GUI.skin.button, options); }
		public static bool Button(string text, GUIStyle style, params GUILayoutOption[] options) { return Button(new GUIContent(text), style, options); }

		public static bool Button(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
		{
			return GuiCore.DoButton(Place(content, style, options, false), content);
		}

		public static bool Toggle(bool value, string text, params GUILayoutOption[] options) { return Toggle(value, new GUIContent(text), GUI.skin.toggle, options); }
		public static bool Toggle(bool value, GUIContent content, params GUILayoutOption[] options) { return Toggle(value, content, GUI.skin.toggle, options); }

		public static bool Toggle(bool value, GUIContent content, GUIStyle style, params GUILayoutOption[] options)
		{
			if (style == null) style = new GUIStyle();
			Vector2 size = style.CalcSize(content);
			float width = style.fixedWidth > 0 ? size.x : size.x + ToggleBoxWidth;
			return GuiCore.DoToggle(GuiCore.Place(width, size.y, options, style, false), value, content);
		}

		public static string TextField(string text, params GUILayoutOption[] options) { return TextField(text, GUI.skin.textField, options); }

		/// <summary>Unlike other controls, a text field with no width option takes the rest of a horizontal group.</summary>
		public static string TextField(string text, GUIStyle style, params GUILayoutOption[] options)
		{
			return GuiCore.DoTextField(Place(new GUIContent(text), style, options, true), text);
		}

		public static int Toolbar(int selected, string[] texts, GUIStyle style, params GUILayoutOption[] options)
		{
			if (style == null) style = new GUIStyle();
			GUIContent[] contents = ToContents(texts);
			float cellWidth = 0f, height = GUIStyle.ControlHeight;
			foreach (GUIContent c in contents)
			{
				Vector2 size = style.CalcSize(c);
				cellWidth = Math.Max(cellWidth, size.x);
				height = Math.Max(height, size.y);
			}
			Rect rect = GuiCore.Place(cellWidth * contents.Length, height, options, null, false);
			return GuiCore.DoSelectionGrid("Toolbar", rect, selected, contents, Math.Max(1, contents.Length));
		}

		// ---- spacing ----

		public static void Space(float pixels) { GuiCore.Space(pixels); }

		/// <summary>Takes no room: the layout is worked out in one pass, so there is nothing to share out.</summary>
		public static void FlexibleSpace() { }

		// ---- groups ----

		public static void BeginHorizontal(params GUILayoutOption[] options) { GuiCore.BeginGroup(false, null, null, options); }
		public static void BeginHorizontal(string text, GUIStyle style, params GUILayoutOption[] options) { GuiCore.BeginGroup(false, new GUIContent(text), style, options); }
		public static void EndHorizontal() { GuiCore.EndGroup(); }

		public static void BeginVertical(params GUILayoutOption[] options) { GuiCore.BeginGroup(true, null, null, options); }
		public static void BeginVertical(string text, GUIStyle style, params GUILayoutOption[] options) { GuiCore.BeginGroup(true, new GUIContent(text), style, options); }
		public static void EndVertical() { GuiCore.EndGroup(); }

		public static void BeginArea(Rect screenRect) { GuiCore.BeginArea(screenRect, null, null); }
		public static void BeginArea(Rect screenRect, string text, GUIStyle style) { GuiCore.BeginArea(screenRect, new GUIContent(text), style); }
		public static void EndArea() { GuiCore.EndArea(); }

		public static Vector2 BeginScrollView(Vector2 scrollPosition, params GUILayoutOption[] options)
		{
			return GuiCore.BeginScrollView(scrollPosition, false, options);
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical, params GUILayoutOption[] options)
		{
			// The alwaysShowHorizontal argument is dropped here, so a horizontal scrollbar is
			// never forced, unlike Unity, which honours both flags.
			return GuiCore.BeginScrollView(scrollPosition, alwaysShowVertical, options);
		}

		public static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowHorizontal, bool alwaysShowVertical,
			GUIStyle horizontalScrollbar, GUIStyle verticalScrollbar, params GUILayoutOption[] options)
		{
			// Both scrollbar styles and alwaysShowHorizontal are ignored in this stub, whereas
			// Unity uses the given styles to draw the scrollbars and honours both flags.
			return GuiCore.BeginScrollView(scrollPosition, alwaysShowVertical, options);
		}

		public static void EndScrollView() { GuiCore.EndScrollView(); }
	}

	public static class GUILayoutUtility
	{
		/// <summary>A rect of the content's size in the style, placed like any other control.</summary>
		public static Rect GetRect(GUIContent content, GUIStyle style, params GUILayoutOption[] options)
		{
			if (style == null) style = new GUIStyle();
			Vector2 size = style.CalcSize(content);
			return GuiCore.Place(size.x, size.y, options, style, false);
		}

		public static Rect GetRect(float width, float height, params GUILayoutOption[] options)
		{
			return GuiCore.Place(width, height, options, null, false);
		}
	}
}
