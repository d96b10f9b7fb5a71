// Stand-in for UnityEngine.GUIStyle: a named style; only the fixed sizes matter, since nothing is drawn.
using System;

namespace UnityEngine
{
	public class GUIStyle
	{
		// Text is measured at CharWidth pixels a character plus TextPadding; one line of text and
		// every single-line control is ControlHeight pixels high; an image adds ImageWidth pixels.
		internal const float CharWidth = 7f;
		internal const float TextPadding = 8f;
		internal const float LineHeight = 16f;
		internal const float ControlHeight = 22f;
		internal const float ImageWidth = 20f;

		public string name = string.Empty;
		public float fixedWidth;
		public float fixedHeight;

		public GUIStyle() { }

		public GUIStyle(GUIStyle other)
		{
			if (other == null) return;
			name = other.name;
			fixedWidth = other.fixedWidth;
			fixedHeight = other.fixedHeight;
		}

		internal GUIStyle(string name)
		{
			this.name = name ?? string.Empty;
		}

		public static implicit operator GUIStyle(string str)
		{
			return GUI.skin.FindStyle(str);
		}

		public Vector2 CalcSize(GUIContent content)
		{
			string text = content != null ? content.text ?? string.Empty : string.Empty;
			int longest = 0;
			string[] lines = text.Split('\n');
			foreach (string line in lines)
			{
				longest = Math.Max(longest, line.Length);
			}
			float w = longest * CharWidth + TextPadding;
			if (content != null && content.image != null) w += ImageWidth;
			float h = Math.Max(ControlHeight, lines.Length * LineHeight + 6f);
			if (fixedWidth > 0) w = fixedWidth;
			if (fixedHeight > 0) h = fixedHeight;
			return new Vector2(w, h);
		}

		public float CalcHeight(GUIContent content, float width)
		{
			if (fixedHeight > 0) return fixedHeight;
			string text = content != null ? content.text ?? string.Empty : string.Empty;
			int count = 0;
			foreach (string line in text.Split('\n'))
			{
				float lineWidth = line.Length * CharWidth + TextPadding;
				count += width > 0 ? Math.Max(1, (int)Math.Ceiling(lineWidth / width)) : 1;
			}
			return Math.Max(ControlHeight, count * LineHeight + 6f);
		}

		public override string ToString()
		{
			return name;
		}
	}
}
