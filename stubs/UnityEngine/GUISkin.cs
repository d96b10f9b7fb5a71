// Stand-in for UnityEngine.GUISkin: a blank skin that answers every style name, standing in for the missing skin asset.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class GUISkin : Object
	{
		private readonly Dictionary<string, GUIStyle> m_styles = new Dictionary<string, GUIStyle>(StringComparer.OrdinalIgnoreCase);

		public GUIStyle label { get { return GetStyle("label"); } set { SetStyle("label", value); } }
		public GUIStyle button { get { return GetStyle("button"); } set { SetStyle("button", value); } }
		public GUIStyle box { get { return GetStyle("box"); } set { SetStyle("box", value); } }
		public GUIStyle window { get { return GetStyle("window"); } set { SetStyle("window", value); } }
		public GUIStyle textField { get { return GetStyle("textfield"); } set { SetStyle("textfield", value); } }
		public GUIStyle toggle { get { return GetStyle("toggle"); } set { SetStyle("toggle", value); } }
		public GUIStyle horizontalScrollbar { get { return GetStyle("horizontalscrollbar"); } set { SetStyle("horizontalscrollbar", value); } }
		public GUIStyle verticalScrollbar { get { return GetStyle("verticalscrollbar"); } set { SetStyle("verticalscrollbar", value); } }

		/// <summary>Answers every name: a blank style is made the first time a name is asked for.</summary>
		public GUIStyle FindStyle(string styleName)
		{
			string key = styleName ?? string.Empty;
			GUIStyle style;
			if (!m_styles.TryGetValue(key, out style))
			{
				style = new GUIStyle(key);
				m_styles[key] = style;
			}
			return style;
		}

		public GUIStyle GetStyle(string styleName)
		{
			return FindStyle(styleName);
		}

		private void SetStyle(string styleName, GUIStyle style)
		{
			m_styles[styleName] = style ?? new GUIStyle(styleName);
		}
	}
}
