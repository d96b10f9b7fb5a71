// Stand-in for the engine's immediate-mode GUI internals: the one-pass layout, control IDs, focus, names and the controls' event handling.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>A coordinate space (screen origin of local 0,0) and its clip rect on screen: the screen, an area or a scroll view.</summary>
	internal sealed class GuiFrame
	{
		public Vector2 Origin;
		public float ClipX, ClipY, ClipW, ClipH;

		public bool ClipContains(Vector2 screenPoint)
		{
			return screenPoint.x >= ClipX && screenPoint.x < ClipX + ClipW && screenPoint.y >= ClipY && screenPoint.y < ClipY + ClipH;
		}
	}

	internal enum GuiGroupKind { Root, Area, Layout, Scroll }

	internal sealed class GuiLayoutSpec
	{
		public float FixedWidth = -1, FixedHeight = -1;
		public float MinWidth = -1, MaxWidth = -1, MinHeight = -1, MaxHeight = -1;
		public int ExpandWidth = -1, ExpandHeight = -1; // -1 unset, 0 false, 1 true

		public static GuiLayoutSpec From(GUILayoutOption[] options, GUIStyle style)
		{
			var spec = new GuiLayoutSpec();
			// Only the style's fixed width and height are read here. Unity's layout also applies
			// the style's margins and padding around and inside elements and groups, and this stub
			// leaves them out.
			if (style != null)
			{
				if (style.fixedWidth > 0) spec.FixedWidth = style.fixedWidth;
				if (style.fixedHeight > 0) spec.FixedHeight = style.fixedHeight;
			}
			if (options == null) return spec;
			foreach (GUILayoutOption o in options)
			{
				if (o == null) continue;
				// Width, Height, MaxHeight and the two Expand options are the only types read. Any
				// other option type is ignored, while Unity's GUILayout also applies minimum and
				// maximum widths and a minimum height.
				switch (o.type)
				{
					case GUILayoutOption.Type.Width: spec.FixedWidth = o.value; break;
					case GUILayoutOption.Type.Height: spec.FixedHeight = o.value; break;
					case GUILayoutOption.Type.MaxHeight: spec.MaxHeight = o.value; break;
					case GUILayoutOption.Type.ExpandWidth: spec.ExpandWidth = o.value != 0 ? 1 : 0; break;
					case GUILayoutOption.Type.ExpandHeight: spec.ExpandHeight = o.value != 0 ? 1 : 0; break;
				}
			}
			return spec;
		}

		public float ClampWidth(float w)
		{
			if (MaxWidth >= 0) w = Math.Min(w, MaxWidth);
			if (MinWidth >= 0) w = Math.Max(w, MinWidth);
			return Math.Max(0f, w);
		}

		public float ClampHeight(float h)
		{
			if (MaxHeight >= 0) h = Math.Min(h, MaxHeight);
			if (MinHeight >= 0) h = Math.Max(h, MinHeight);
			return Math.Max(0f, h);
		}
	}

	/// <summary>A layout group: the screen root, an area's root, a horizontal or vertical group, or a scroll view's content.</summary>
	internal sealed class GuiGroup
	{
		public GuiGroupKind Kind;
		public bool Vertical;
		public GuiFrame Frame;
		// Content box in the frame's local coordinates; Height may be infinite (scroll view content).
		public float X, Y, Width, Height;
		// Used length along the main axis and largest size across it.
		public float Cursor, Cross;

		// Layout groups: where the group sits in its parent and how it sizes at its end.
		public float OuterX, OuterY, TentativeWidth, TentativeHeight, TitleHeight;
		public bool ParentVertical;
		public GuiLayoutSpec Spec;
		public GUIContent Title;
		public int RecordIndex = -1;

		// Scroll views.
		public int ScrollId;
		public float ViewX, ViewY, ViewWidth, ViewHeight;
		public Vector2 ScrollPosition;
	}

	internal sealed class GuiScrollState
	{
		public Vector2 Position;
		public bool Apply;
		public bool Known;
		public float ContentWidth, ContentHeight, ViewWidth, ViewHeight;
	}

	internal static partial class GuiCore
	{
		/// <summary>Height of an area's or a layout group's title band; content starts below it.</summary>
		internal const float TitleHeight = 24f;
		/// <summary>One mouse-wheel notch (Event.delta.y of 3) scrolls a scroll view 3 * ScrollStep pixels.</summary>
		internal const float ScrollStep = 20f;
		/// <summary>Width kept for the vertical scrollbar when a scroll view always shows it.</summary>
		internal const float ScrollbarWidth = 16f;

		private static readonly List<GuiGroup> s_groups = new List<GuiGroup>();
		private static readonly Dictionary<int, GuiScrollState> s_scrollStates = new Dictionary<int, GuiScrollState>();

		private static int s_idBase = 100000;
		private static int s_idCounter;
		private static string s_nextControlName;
		private static string s_pendingFocusName;
		private static readonly Dictionary<string, int> s_nameToId = new Dictionary<string, int>();
		private static readonly Dictionary<int, string> s_idToName = new Dictionary<int, string>();
		private static int s_keyboardControl;
		private static int s_textEditId;
		private static bool s_textSelectAll;

		// ---- ids, names and focus ----

		internal static int KeyboardControl
		{
			get { return s_keyboardControl; }
			set
			{
				if (value != s_keyboardControl) s_textEditId = 0;
				s_keyboardControl = value;
			}
		}

		internal static int NextControlId()
		{
			int id = s_idBase + (++s_idCounter);
			string name = s_nextControlName;
			s_nextControlName = null;
			if (name != null)
			{
				string oldName;
				if (s_idToName.TryGetValue(id, out oldName) && oldName != name)
				{
					int mapped;
					if (s_nameToId.TryGetValue(oldName, out mapped) && mapped == id) s_nameToId.Remove(oldName);
				}
				int oldId;
				if (s_nameToId.TryGetValue(name, out oldId) && oldId != id) s_idToName.Remove(oldId);
				s_nameToId[name] = id;
				s_idToName[id] = name;
				if (s_pendingFocusName == name)
				{
					s_pendingFocusName = null;
					KeyboardControl = id;
				}
			}
			else
			{
				string oldName;
				if (s_idToName.TryGetValue(id, out oldName))
				{
					s_idToName.Remove(id);
					int mapped;
					if (s_nameToId.TryGetValue(oldName, out mapped) && mapped == id) s_nameToId.Remove(oldName);
				}
			}
			return id;
		}

		internal static void SetNextControlName(string name)
		{
			s_nextControlName = name;
		}

		/// <summary>True while an OnGUI call runs.</summary>
		internal static bool InOnGui;

		internal static void FocusControl(string name)
		{
			// As in the engine, keyboard focus belongs to the GUI passes: a call from Update has no effect.
			if (!InOnGui) return;
			int id;
			if (!string.IsNullOrEmpty(name) && s_nameToId.TryGetValue(name, out id))
			{
				s_pendingFocusName = null;
				KeyboardControl = id;
			}
			else
			{
				// Unknown yet: focus moves to the named control when it is next drawn.
				s_pendingFocusName = string.IsNullOrEmpty(name) ? null : name;
				KeyboardControl = 0;
			}
		}

		internal static string GetNameOfFocusedControl()
		{
			string name;
			if (s_keyboardControl != 0 && s_idToName.TryGetValue(s_keyboardControl, out name)) return name;
			return string.Empty;
		}

		// ---- frames and layout ----

		private static GuiGroup Current { get { return s_groups[s_groups.Count - 1]; } }
		internal static GuiFrame CurrentFrame { get { if (s_groups.Count == 0) ResetLayout(); return Current.Frame; } }
		internal static Vector2 CurrentOrigin { get { return s_groups.Count == 0 ? new Vector2(0f, 0f) : Current.Frame.Origin; } }

		internal static void ResetLayout()
		{
			s_groups.Clear();
			var frame = new GuiFrame();
			frame.Origin = new Vector2(0f, 0f);
			frame.ClipX = 0; frame.ClipY = 0; frame.ClipW = Screen.width; frame.ClipH = Screen.height;
			var root = new GuiGroup();
			root.Kind = GuiGroupKind.Root;
			root.Vertical = true;
			root.Frame = frame;
			root.X = 0; root.Y = 0; root.Width = Screen.width; root.Height = Screen.height;
			s_groups.Add(root);
		}

		private static GuiGroup Top
		{
			get
			{
				if (s_groups.Count == 0) ResetLayout();
				return Current;
			}
		}

		private static float Available(float size, float used)
		{
			return float.IsInfinity(size) ? size : Math.Max(0f, size - used);
		}

		private static void Advance(GuiGroup g, float w, float h)
		{
			if (g.Vertical)
			{
				g.Cursor += h;
				g.Cross = Math.Max(g.Cross, w);
			}
			else
			{
				g.Cursor += w;
				g.Cross = Math.Max(g.Cross, h);
			}
		}

		/// <summary>
		/// Places an element of the given natural size in the current group and returns its rect in
		/// the current frame. Width: a fixed width wins; ExpandWidth(true) takes the group's width in
		/// a vertical group and the rest of the row in a horizontal one; ExpandWidth(false) keeps the
		/// natural width; unset, a vertical group gives the full width and a horizontal one the
		/// natural width (the rest of the row when stretchInRow). Height: fixed, else natural, else
		/// the rest with ExpandHeight(true) when that is finite; then min/max limits.
		/// </summary>
		internal static Rect Place(float naturalWidth, float naturalHeight, GUILayoutOption[] options, GUIStyle style, bool stretchInRow)
		{
			GuiGroup g = Top;
			GuiLayoutSpec spec = GuiLayoutSpec.From(options, style);
			float w;
			if (spec.FixedWidth >= 0) w = spec.FixedWidth;
			else
			{
				bool expand = spec.ExpandWidth == 1 || (spec.ExpandWidth == -1 && (g.Vertical || stretchInRow));
				if (!expand) w = naturalWidth;
				else if (g.Vertical) w = float.IsInfinity(g.Width) ? naturalWidth : g.Width;
				else w = Math.Max(naturalWidth, Available(g.Width, g.Cursor));
			}
			w = spec.ClampWidth(w);

			float h;
			if (spec.FixedHeight >= 0) h = spec.FixedHeight;
			else if (spec.ExpandHeight == 1)
			{
				float rest = g.Vertical ? Available(g.Height, g.Cursor) : g.Height;
				h = float.IsInfinity(rest) ? naturalHeight : Math.Max(naturalHeight, rest);
			}
			else h = naturalHeight;
			h = spec.ClampHeight(h);

			Rect r = g.Vertical ? new Rect(g.X, g.Y + g.Cursor, w, h) : new Rect(g.X + g.Cursor, g.Y, w, h);
			Advance(g, w, h);
			return r;
		}

		internal static void Space(float pixels)
		{
			GuiGroup g = Top;
			g.Cursor += pixels;
		}

		internal static void BeginGroup(bool vertical, GUIContent title, GUIStyle style, GUILayoutOption[] options)
		{
			GuiGroup p = Top;
			GuiLayoutSpec spec = GuiLayoutSpec.From(options, style);
			var g = new GuiGroup();
			g.Kind = GuiGroupKind.Layout;
			g.Vertical = vertical;
			g.Frame = p.Frame;
			g.ParentVertical = p.Vertical;
			g.Spec = spec;
			g.Title = title;
			g.OuterX = p.Vertical ? p.X : p.X + p.Cursor;
			g.OuterY = p.Vertical ? p.Y + p.Cursor : p.Y;
			g.TentativeWidth = spec.FixedWidth >= 0 ? spec.FixedWidth : (p.Vertical ? p.Width : Available(p.Width, p.Cursor));
			g.TentativeHeight = spec.FixedHeight >= 0 ? spec.FixedHeight : (p.Vertical ? Available(p.Height, p.Cursor) : p.Height);
			g.TitleHeight = title != null && !string.IsNullOrEmpty(title.text) ? TitleHeight : 0f;
			g.X = g.OuterX;
			g.Y = g.OuterY + g.TitleHeight;
			g.Width = g.TentativeWidth;
			g.Height = float.IsInfinity(g.TentativeHeight) ? g.TentativeHeight : Math.Max(0f, g.TentativeHeight - g.TitleHeight);
			g.RecordIndex = s_recording ? RecordCount : -1;
			s_groups.Add(g);
		}

		/// <summary>Ends the innermost layout group; does nothing when an area or scroll view is innermost.</summary>
		internal static void EndGroup()
		{
			if (s_groups.Count < 2 || Current.Kind != GuiGroupKind.Layout) return;
			GuiGroup g = Current;
			s_groups.RemoveAt(s_groups.Count - 1);
			GuiGroup p = Current;

			float usedW = g.Vertical ? g.Cross : g.Cursor;
			float usedH = (g.Vertical ? g.Cursor : g.Cross) + g.TitleHeight;
			GuiLayoutSpec spec = g.Spec;
			float w;
			if (spec.FixedWidth >= 0) w = spec.FixedWidth;
			else if ((spec.ExpandWidth == 1 || (spec.ExpandWidth == -1 && g.ParentVertical)) && !float.IsInfinity(g.TentativeWidth)) w = Math.Max(usedW, g.TentativeWidth);
			else w = usedW;
			w = spec.ClampWidth(w);
			float h;
			if (spec.FixedHeight >= 0) h = spec.FixedHeight;
			else if (spec.ExpandHeight == 1 && !float.IsInfinity(g.TentativeHeight)) h = Math.Max(usedH, g.TentativeHeight);
			else h = usedH;
			h = spec.ClampHeight(h);

			if (g.Title != null && !string.IsNullOrEmpty(g.Title.text))
			{
				RecordAt(g.RecordIndex, "Box", g.Title.text, g.Title.image != null ? "image" : null, new Rect(g.OuterX, g.OuterY, w, h), false);
			}
			Advance(p, w, h);
		}

		internal static void BeginArea(Rect screenRect, GUIContent title, GUIStyle style)
		{
			GuiGroup p = Top;
			GuiFrame pf = p.Frame;
			var f = new GuiFrame();
			f.Origin = new Vector2(pf.Origin.x + screenRect.x, pf.Origin.y + screenRect.y);
			IntersectClip(pf, f.Origin.x, f.Origin.y, screenRect.width, screenRect.height, f);

			var g = new GuiGroup();
			g.Kind = GuiGroupKind.Area;
			g.Vertical = true;
			g.Frame = f;
			s_groups.Add(g);

			float titleHeight = 0f;
			if (title != null && !string.IsNullOrEmpty(title.text))
			{
				titleHeight = TitleHeight;
				var box = new Rect(0, 0, screenRect.width, screenRect.height);
				Tooltip(box, title);
				if (s_recording) Record("Box", title.text, title.image != null ? "image" : null, box, false);
			}
			g.X = 0;
			g.Y = titleHeight;
			g.Width = screenRect.width;
			g.Height = Math.Max(0f, screenRect.height - titleHeight);
		}

		internal static void EndArea()
		{
			for (int i = s_groups.Count - 1; i >= 1; i--)
			{
				if (s_groups[i].Kind == GuiGroupKind.Area)
				{
					s_groups.RemoveRange(i, s_groups.Count - i);
					return;
				}
			}
		}

		internal static Vector2 BeginScrollView(Vector2 scrollPosition, bool alwaysShowVertical, GUILayoutOption[] options)
		{
			GuiGroup p = Top;
			GuiLayoutSpec spec = GuiLayoutSpec.From(options, null);
			int id = NextControlId();

			float viewW = spec.FixedWidth >= 0 ? spec.FixedWidth : (p.Vertical ? p.Width : Available(p.Width, p.Cursor));
			float viewH = spec.FixedHeight >= 0 ? spec.FixedHeight : (p.Vertical ? Available(p.Height, p.Cursor) : p.Height);
			viewW = spec.ClampWidth(viewW);
			if (!float.IsInfinity(viewH)) viewH = spec.ClampHeight(viewH);
			float viewX = p.Vertical ? p.X : p.X + p.Cursor;
			float viewY = p.Vertical ? p.Y + p.Cursor : p.Y;

			GuiScrollState state;
			if (!s_scrollStates.TryGetValue(id, out state))
			{
				state = new GuiScrollState();
				s_scrollStates[id] = state;
			}
			if (state.Apply)
			{
				scrollPosition = state.Position;
				state.Apply = false;
			}
			// The limits come from the content size measured when the previous pass ended this
			// scroll view, so the first pass only rejects negative offsets. Unity measures the
			// content in a Layout pass before the same frame's other events.
			if (state.Known)
			{
				float maxX = Math.Max(0f, state.ContentWidth - state.ViewWidth);
				float maxY = Math.Max(0f, state.ContentHeight - state.ViewHeight);
				scrollPosition = new Vector2(Clamp(scrollPosition.x, 0f, maxX), Clamp(scrollPosition.y, 0f, maxY));
			}
			else
			{
				scrollPosition = new Vector2(Math.Max(0f, scrollPosition.x), Math.Max(0f, scrollPosition.y));
			}

			GuiFrame pf = p.Frame;
			var f = new GuiFrame();
			float screenX = pf.Origin.x + viewX, screenY = pf.Origin.y + viewY;
			f.Origin = new Vector2(screenX - scrollPosition.x, screenY - scrollPosition.y);
			IntersectClip(pf, screenX, screenY, viewW, viewH, f);

			var g = new GuiGroup();
			g.Kind = GuiGroupKind.Scroll;
			g.Vertical = true;
			g.Frame = f;
			g.X = 0; g.Y = 0;
			g.Width = Math.Max(0f, viewW - (alwaysShowVertical ? ScrollbarWidth : 0f));
			g.Height = float.PositiveInfinity;
			g.ScrollId = id;
			g.ViewX = viewX; g.ViewY = viewY; g.ViewWidth = viewW; g.ViewHeight = viewH;
			g.ScrollPosition = scrollPosition;
			s_groups.Add(g);
			return scrollPosition;
		}

		internal static void EndScrollView()
		{
			int index = -1;
			for (int i = s_groups.Count - 1; i >= 1; i--)
			{
				if (s_groups[i].Kind == GuiGroupKind.Area) return;
				if (s_groups[i].Kind == GuiGroupKind.Scroll) { index = i; break; }
			}
			if (index < 0) return;
			GuiGroup g = s_groups[index];
			GuiFrame f = g.Frame;
			s_groups.RemoveRange(index, s_groups.Count - index);
			GuiGroup p = Current;

			float viewH = float.IsInfinity(g.ViewHeight) ? g.Cursor : g.ViewHeight;
			GuiScrollState state = s_scrollStates[g.ScrollId];
			state.Known = true;
			state.ContentWidth = g.Cross;
			state.ContentHeight = g.Cursor;
			state.ViewWidth = g.ViewWidth;
			state.ViewHeight = viewH;

			Event e = Event.current;
			// Only the mouse wheel moves the view in this stub; no scrollbar is drawn, recorded or
			// dragged. Unity's scroll view draws scrollbars that can be dragged.
			if (e != null && e.type == EventType.ScrollWheel && f.ClipContains(e.screenMousePosition))
			{
				float maxX = Math.Max(0f, state.ContentWidth - state.ViewWidth);
				float maxY = Math.Max(0f, state.ContentHeight - state.ViewHeight);
				Vector2 pos = g.ScrollPosition;
				state.Position = new Vector2(Clamp(pos.x + e.delta.x * ScrollStep, 0f, maxX), Clamp(pos.y + e.delta.y * ScrollStep, 0f, maxY));
				state.Apply = true;
				e.Use();
			}
			Advance(p, g.ViewWidth, viewH);
		}

		private static void IntersectClip(GuiFrame parent, float x, float y, float w, float h, GuiFrame into)
		{
			float x0 = Math.Max(parent.ClipX, x);
			float y0 = Math.Max(parent.ClipY, y);
			float x1 = Math.Min(parent.ClipX + parent.ClipW, x + w);
			float y1 = float.IsInfinity(h) ? parent.ClipY + parent.ClipH : Math.Min(parent.ClipY + parent.ClipH, y + h);
			into.ClipX = x0;
			into.ClipY = y0;
			into.ClipW = Math.Max(0f, x1 - x0);
			into.ClipH = Math.Max(0f, y1 - y0);
		}

		private static float Clamp(float v, float min, float max)
		{
			return v < min ? min : v > max ? max : v;
		}

		// ---- hit tests ----

		/// <summary>Whether the mouse is over a rect of the current frame and inside its clip.</summary>
		internal static bool MouseOver(Rect local)
		{
			Event e = Event.current;
			if (e == null) return false;
			GuiFrame f = CurrentFrame;
			Vector2 m = e.screenMousePosition;
			float x = local.x + f.Origin.x, y = local.y + f.Origin.y;
			return m.x >= x && m.x < x + local.width && m.y >= y && m.y < y + local.height && f.ClipContains(m);
		}

		internal static void Tooltip(Rect local, GUIContent content)
		{
			if (content != null && MouseOver(local)) GUI.tooltip = content.tooltip ?? string.Empty;
		}

		private static string ImageNote(GUIContent content)
		{
			return content != null && content.image != null ? "image" : null;
		}

		// ---- controls ----

		internal static void DoLabel(string kind, Rect position, GUIContent content)
		{
			if (content == null) content = new GUIContent();
			Tooltip(position, content);
			Event e = Event.current;
			if (e != null && e.type == EventType.Repaint) Record(kind, content.text, ImageNote(content), position, false);
		}

		internal static void DoTexture(Rect position, Texture image)
		{
			Event e = Event.current;
			if (e != null && e.type == EventType.Repaint && image != null) Record("Texture", image.name, null, position, false);
		}

		internal static bool DoButton(Rect position, GUIContent content)
		{
			if (content == null) content = new GUIContent();
			return Clicked(position, content, "Button", ImageNote(content));
		}

		internal static bool DoToggle(Rect position, bool value, GUIContent content)
		{
			if (content == null) content = new GUIContent();
			if (Clicked(position, content, "Toggle", value ? "on" : "off"))
			{
				value = !value;
				GUI.changed = true;
			}
			return value;
		}

		/// <summary>True on the MouseUp over the control that took the MouseDown; records it on Repaint.</summary>
		private static bool Clicked(Rect position, GUIContent content, string kind, string value)
		{
			int id = NextControlId();
			Event e = Event.current;
			if (e == null) return false;
			Tooltip(position, content);
			if (e.type == EventType.Repaint) Record(kind, content.text, value, position, false);
			return Released(id, position, e) && MouseOver(position);
		}

		/// <summary>
		/// Takes the MouseDown over the control and the drags that follow; true on the MouseUp of the
		/// control that took the MouseDown, while it is enabled.
		/// </summary>
		private static bool Released(int id, Rect position, Event e)
		{
			switch (e.GetTypeForControl(id))
			{
				case EventType.MouseDown:
					if (GUI.enabled && MouseOver(position))
					{
						GUIUtility.hotControl = id;
						e.Use();
					}
					break;
				case EventType.MouseDrag:
					if (GUIUtility.hotControl == id) e.Use();
					break;
				case EventType.MouseUp:
					if (GUIUtility.hotControl == id)
					{
						GUIUtility.hotControl = 0;
						e.Use();
						return GUI.enabled;
					}
					break;
			}
			return false;
		}

		internal static string DoTextField(Rect position, string text)
		{
			if (text == null) text = string.Empty;
			int id = NextControlId();
			Event e = Event.current;
			if (e == null) return text;
			if (s_keyboardControl == id && s_textEditId != id)
			{
				// Focus arrived some other way (FocusControl): the whole text is selected.
				s_textEditId = id;
				s_textSelectAll = true;
			}
			string result = text;
			bool press = e.type == EventType.MouseDown;
			Released(id, position, e);
			if (press && GUIUtility.hotControl == id)
			{
				// A click takes the keyboard focus and selects the whole text.
				KeyboardControl = id;
				s_pendingFocusName = null;
				s_textEditId = id;
				s_textSelectAll = true;
			}
			switch (e.GetTypeForControl(id))
			{
				case EventType.KeyDown:
					if (GUI.enabled && s_keyboardControl == id)
					{
						// Editing always acts at the end of the text, with no caret, arrow keys or
						// clipboard. Delete only clears a fully selected text, while Unity's text
						// editor deletes the character after the caret.
						if (e.keyCode == KeyCode.Backspace)
						{
							if (s_textSelectAll) result = string.Empty;
							else if (result.Length > 0) result = result.Substring(0, result.Length - 1);
							s_textSelectAll = false;
							e.Use();
						}
						else if (e.keyCode == KeyCode.Delete)
						{
							if (s_textSelectAll) result = string.Empty;
							s_textSelectAll = false;
							e.Use();
						}
						else if (e.character != '\0' && !char.IsControl(e.character))
						{
							result = s_textSelectAll ? e.character.ToString() : result + e.character;
							s_textSelectAll = false;
							e.Use();
						}
					}
					break;
				case EventType.Repaint:
					Record("TextField", text, null, position, s_keyboardControl == id);
					break;
			}
			if (result != text) GUI.changed = true;
			return result;
		}

		internal static int DoSelectionGrid(string kind, Rect position, int selected, GUIContent[] contents, int xCount)
		{
			int id = NextControlId();
			Event e = Event.current;
			if (e == null || contents == null || contents.Length == 0) return selected;
			int n = contents.Length;
			xCount = Math.Max(1, xCount);
			int rows = (n + xCount - 1) / xCount;
			// Cells split the rect evenly and touch each other, while Unity's selection grid and
			// toolbar space their cells by the styles' margins.
			float cellW = position.width / xCount;
			float cellH = position.height / rows;
			var cells = new Rect[n];
			for (int i = 0; i < n; i++)
			{
				cells[i] = new Rect(position.x + (i % xCount) * cellW, position.y + (i / xCount) * cellH, cellW, cellH);
				Tooltip(cells[i], contents[i]);
			}
			if (Released(id, position, e))
			{
				for (int i = 0; i < n; i++)
				{
					if (MouseOver(cells[i]))
					{
						if (i != selected) GUI.changed = true;
						selected = i;
						break;
					}
				}
			}
			if (e.type == EventType.Repaint)
			{
				for (int i = 0; i < n; i++)
				{
					string text = contents[i] != null ? contents[i].text : string.Empty;
					Record(kind, text, i == selected ? "selected" : null, cells[i], false);
				}
			}
			return selected;
		}
	}
}
