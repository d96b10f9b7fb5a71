// Stand-in for UnityEngine.GUIContent: the text, image and tooltip of an immediate-mode GUI control.
namespace UnityEngine
{
	public class GUIContent
	{
		/// <summary>
		/// Unity's GUIContent exposes text, image and tooltip as properties; here they are plain
		/// fields.
		/// </summary>
		public string text = string.Empty;
		public Texture image;
		public string tooltip = string.Empty;

		public GUIContent() { }
		public GUIContent(string text) : this(text, null, string.Empty) { }
		public GUIContent(Texture image) : this(string.Empty, image, string.Empty) { }
		public GUIContent(string text, Texture image) : this(text, image, string.Empty) { }
		public GUIContent(string text, string tooltip) : this(text, null, tooltip) { }

		public GUIContent(string text, Texture image, string tooltip)
		{
			this.text = text ?? string.Empty;
			this.image = image;
			this.tooltip = tooltip ?? string.Empty;
		}
	}
}
