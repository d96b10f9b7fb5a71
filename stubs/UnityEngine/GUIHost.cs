// Stand-in for the engine's GUI event loop: each frame runs OnGUI once per queued input and once for Repaint, and records the drawn controls for the host.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace UnityEngine
{
	public static partial class Host
	{
		/// <summary>The controls drawn in the last Repaint pass, in drawing order.</summary>
		public static List<DrawnControl> DrawnControls = new List<DrawnControl>();

		/// <summary>With inputs: one pass for each input event; without: the Repaint pass.</summary>
		static partial void RunGui(List<MonoBehaviour> behaviours, List<HostInput> inputs)
		{
			GuiCore.RunFrame(behaviours, inputs);
		}
	}

	/// <summary>One control drawn in a Repaint pass.</summary>
	public class DrawnControl
	{
		/// <summary>Button, Toggle, TextField, Label, Box, Texture, SelectionGrid or Toolbar (one per cell).</summary>
		public string Kind;
		/// <summary>The content text; for a TextField its text; for a Texture the texture's name.</summary>
		public string Text;
		/// <summary>Extra state: "on"/"off" for a Toggle, "selected" for the chosen grid or toolbar cell, "image" for content with an image; else null.</summary>
		public string Value;
		/// <summary>Screen rect, top-left origin, cut to the visible part (area, scroll view, screen).</summary>
		public Rect Rect;
		public bool Enabled;
		/// <summary>A TextField with keyboard focus.</summary>
		public bool Focused;

		public override string ToString()
		{
			var sb = new StringBuilder();
			sb.Append(Kind).Append(" \"").Append(Text ?? string.Empty).Append('"');
			if (!string.IsNullOrEmpty(Value)) sb.Append(" [").Append(Value).Append(']');
			sb.Append(string.Format(CultureInfo.InvariantCulture, " ({0},{1},{2},{3})",
				Math.Round(Rect.x), Math.Round(Rect.y), Math.Round(Rect.width), Math.Round(Rect.height)));
			if (!Enabled) sb.Append(" disabled");
			if (Focused) sb.Append(" focused");
			return sb.ToString();
		}
	}

	internal static partial class GuiCore
	{
		private static bool s_recording;
		private static List<DrawnControl> s_drawn = new List<DrawnControl>();
		private static readonly Dictionary<MonoBehaviour, int> s_depths = new Dictionary<MonoBehaviour, int>();
		private static readonly Dictionary<MonoBehaviour, int> s_idBases = new Dictionary<MonoBehaviour, int>();
		private static int s_buttonsHeld;
		private static Vector2 s_lastMouse;
		private static bool s_haveMouse;

		internal static void RunFrame(List<MonoBehaviour> behaviours, List<HostInput> inputs)
		{
			if (behaviours == null) behaviours = new List<MonoBehaviour>();
			if (inputs != null)
			{
				foreach (HostInput input in inputs)
				{
					Event e = MakeEvent(input);
					if (e != null) RunPass(behaviours, e);
					// Nothing keeps the mouse once the button is released.
					if (input.type == HostInputType.MouseUp) GUIUtility.hotControl = 0;
				}
				return;
			}

			s_lastMouse = Input.GuiMousePosition;
			s_haveMouse = true;
			var repaint = new Event();
			repaint.type = EventType.Repaint;
			repaint.screenMousePosition = s_lastMouse;
			repaint.modifiers = CurrentModifiers();
			s_drawn = new List<DrawnControl>();
			s_recording = true;
			try
			{
				RunPass(behaviours, repaint);
			}
			finally
			{
				s_recording = false;
			}
			Host.DrawnControls = s_drawn;
			Event.current = null;
		}

		private static Event MakeEvent(HostInput input)
		{
			var e = new Event();
			e.modifiers = CurrentModifiers();
			Vector2 mouse = s_haveMouse ? s_lastMouse : Input.GuiMousePosition;
			switch (input.type)
			{
				case HostInputType.MouseDown:
					e.type = EventType.MouseDown;
					e.button = input.button;
					e.clickCount = Math.Max(1, input.clickCount);
					e.delta = input.position - mouse;
					mouse = input.position;
					s_buttonsHeld |= 1 << input.button;
					break;
				case HostInputType.MouseUp:
					e.type = EventType.MouseUp;
					e.button = input.button;
					e.clickCount = Math.Max(1, input.clickCount);
					e.delta = input.position - mouse;
					mouse = input.position;
					s_buttonsHeld &= ~(1 << input.button);
					break;
				case HostInputType.MouseMove:
					// As in the player, OnGUI gets no plain mouse moves, only drags while a button is held.
					if (s_buttonsHeld == 0)
					{
						s_lastMouse = input.position;
						s_haveMouse = true;
						return null;
					}
					e.type = EventType.MouseDrag;
					e.button = (s_buttonsHeld & 1) != 0 ? 0 : (s_buttonsHeld & 2) != 0 ? 1 : 2;
					e.delta = input.position - mouse;
					mouse = input.position;
					break;
				case HostInputType.KeyDown:
					e.type = EventType.KeyDown;
					e.keyCode = input.keyCode;
					e.character = input.character;
					break;
				case HostInputType.KeyUp:
					e.type = EventType.KeyUp;
					e.keyCode = input.keyCode;
					break;
				case HostInputType.ScrollWheel:
					// The wheel turns where the mouse is.
					e.type = EventType.ScrollWheel;
					// Unity's wheel delta is 3 lines a notch, positive when scrolling down.
					e.delta = new Vector2(0f, -input.delta * 3f);
					break;
				default:
					return null;
			}
			s_lastMouse = mouse;
			s_haveMouse = true;
			e.screenMousePosition = mouse;
			return e;
		}

		private static EventModifiers CurrentModifiers()
		{
			EventModifiers m = EventModifiers.None;
			if (Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift)) m |= EventModifiers.Shift;
			if (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)) m |= EventModifiers.Control;
			if (Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt)) m |= EventModifiers.Alt;
			return m;
		}

		/// <summary>Calls every OnGUI for one event: ascending GUI.depth, creation order among equals.</summary>
		private static void RunPass(List<MonoBehaviour> behaviours, Event e)
		{
			var order = new List<KeyValuePair<int, int>>();
			for (int i = 0; i < behaviours.Count; i++)
			{
				MonoBehaviour b = behaviours[i];
				if (ReferenceEquals(b, null)) continue;
				int depth;
				s_depths.TryGetValue(b, out depth);
				order.Add(new KeyValuePair<int, int>(depth, i));
			}
			order.Sort((a, b) => a.Key != b.Key ? a.Key.CompareTo(b.Key) : a.Value.CompareTo(b.Value));

			foreach (var entry in order)
			{
				// A used event goes no further, so the controls underneath don't take it too.
				if (e.type == EventType.Used) break;
				MonoBehaviour b = behaviours[entry.Value];
				if (b == null || !b.enabled || !b.gameObject.activeInHierarchy) continue;
				Event.current = e;
				BeginCall(b);
				try
				{
					MessageDispatch.Call(b, "OnGUI");
				}
				finally
				{
					EndCall(b);
				}
			}
		}

		private static void BeginCall(MonoBehaviour b)
		{
			int idBase;
			if (!s_idBases.TryGetValue(b, out idBase))
			{
				idBase = (s_idBases.Count + 1) * 100000;
				s_idBases[b] = idBase;
			}
			s_idBase = idBase;
			s_idCounter = 0;
			s_nextControlName = null;
			InOnGui = true;

			int depth;
			s_depths.TryGetValue(b, out depth);
			GUI.depth = depth;
			GUI.enabled = true;
			GUI.changed = false;
			GUI.tooltip = string.Empty;
			GUI.skin = null;
			ResetLayout();
		}

		private static void EndCall(MonoBehaviour b)
		{
			s_depths[b] = GUI.depth;
			s_nextControlName = null;
			InOnGui = false;
			ResetLayout();
		}

		// ---- recording ----

		internal static int RecordCount { get { return s_drawn.Count; } }

		internal static void Record(string kind, string text, string value, Rect local, bool focused)
		{
			RecordAt(-1, kind, text, value, local, focused);
		}

		internal static void RecordAt(int index, string kind, string text, string value, Rect local, bool focused)
		{
			if (!s_recording) return;
			GuiFrame f = CurrentFrame;
			float x0 = local.x + f.Origin.x, y0 = local.y + f.Origin.y;
			float x1 = x0 + local.width, y1 = y0 + local.height;
			x0 = Math.Max(x0, Math.Max(f.ClipX, 0f));
			y0 = Math.Max(y0, Math.Max(f.ClipY, 0f));
			x1 = Math.Min(x1, Math.Min(f.ClipX + f.ClipW, Screen.width));
			y1 = Math.Min(y1, Math.Min(f.ClipY + f.ClipH, Screen.height));
			if (x1 <= x0 || y1 <= y0) return;
			var dc = new DrawnControl();
			dc.Kind = kind;
			dc.Text = text ?? string.Empty;
			dc.Value = value;
			dc.Rect = new Rect(x0, y0, x1 - x0, y1 - y0);
			dc.Enabled = GUI.enabled;
			dc.Focused = focused;
			if (index >= 0 && index <= s_drawn.Count) s_drawn.Insert(index, dc);
			else s_drawn.Add(dc);
		}
	}
}
