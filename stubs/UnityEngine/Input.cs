// Stand-in for UnityEngine's Input: keys, mouse buttons, mouse position (origin bottom left) and axes, fed by the host's input queue.
using System.Collections.Generic;
using System.Text;

namespace UnityEngine
{
	public static class Input
	{
		static readonly List<HostInput> s_queue = new List<HostInput>();
		static List<HostInput> s_frameInputs = new List<HostInput>();
		static readonly HashSet<KeyCode> s_held = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
		static readonly HashSet<KeyCode> s_up = new HashSet<KeyCode>();
		static Vector2 s_mouseTopLeft;
		static float s_mouseX, s_mouseY, s_scroll;
		static bool s_reset;

		internal static void Queue(HostInput input) { s_queue.Add(input); }

		internal static void ResetState()
		{
			s_queue.Clear();
			s_frameInputs = new List<HostInput>();
			s_held.Clear(); s_down.Clear(); s_up.Clear();
			s_mouseTopLeft = Vector2.zero;
			s_mouseX = s_mouseY = s_scroll = 0f;
			s_reset = false;
		}

		// Takes the inputs queued since the last frame and updates the frame's state.
		internal static List<HostInput> BeginFrame()
		{
			s_frameInputs = new List<HostInput>(s_queue);
			s_queue.Clear();
			s_down.Clear();
			s_up.Clear();
			s_reset = false;
			s_scroll = 0f;
			Vector2 start = s_mouseTopLeft;
			foreach (HostInput i in s_frameInputs) {
				switch (i.type) {
					case HostInputType.MouseDown:
						s_mouseTopLeft = i.position;
						Press(KeyCode.Mouse0 + i.button);
						break;
					case HostInputType.MouseUp:
						s_mouseTopLeft = i.position;
						Release(KeyCode.Mouse0 + i.button);
						break;
					case HostInputType.MouseMove:
						s_mouseTopLeft = i.position;
						break;
					case HostInputType.KeyDown:
						if (i.keyCode != KeyCode.None) Press(i.keyCode);
						break;
					case HostInputType.KeyUp:
						if (i.keyCode != KeyCode.None) Release(i.keyCode);
						break;
					case HostInputType.ScrollWheel:
						s_scroll += i.delta * 0.1f;
						break;
				}
			}
			s_mouseX = (s_mouseTopLeft.x - start.x) * 0.1f;
			s_mouseY = -(s_mouseTopLeft.y - start.y) * 0.1f;
			return s_frameInputs;
		}

		static void Press(KeyCode k) { if (s_held.Add(k)) s_down.Add(k); }
		static void Release(KeyCode k) { s_held.Remove(k); s_up.Add(k); }

		/// <summary>Mouse position with the origin top left, for the GUI's Event.mousePosition.</summary>
		internal static Vector2 GuiMousePosition { get { return s_mouseTopLeft; } }

		public static Vector3 mousePosition { get { return new Vector3(s_mouseTopLeft.x, Screen.height - s_mouseTopLeft.y, 0f); } }

		// A key pressed and released within one frame still counts as held during that frame.
		public static bool GetKey(KeyCode key) { return !s_reset && (s_held.Contains(key) || s_down.Contains(key)); }
		public static bool GetKeyDown(KeyCode key) { return !s_reset && s_down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return !s_reset && s_up.Contains(key); }
		public static bool GetMouseButton(int button) { return GetKey(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonDown(int button) { return GetKeyDown(KeyCode.Mouse0 + button); }
		public static bool GetMouseButtonUp(int button) { return GetKeyUp(KeyCode.Mouse0 + button); }

		public static float GetAxis(string axisName)
		{
			if (s_reset) return 0f;
			switch (axisName) {
				case "Mouse X": return s_mouseX;
				case "Mouse Y": return s_mouseY;
				case "Mouse ScrollWheel": return s_scroll;
				// Any other name throws here, including Horizontal and Vertical, which Unity's
				// default input settings define and answer from the keyboard.
				default:
					throw new System.ArgumentException("Input Axis " + axisName + " is not setup.");
			}
		}

		public static void ResetInputAxes()
		{
			s_down.Clear();
			s_up.Clear();
			s_mouseX = s_mouseY = s_scroll = 0f;
			s_reset = true;
		}
	}
}
