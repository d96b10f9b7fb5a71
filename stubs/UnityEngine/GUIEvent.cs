// Stand-in for UnityEngine.Event, EventType and FocusType: the event an OnGUI call is answering.
namespace UnityEngine
{
	public enum EventType
	{
		MouseDown = 0,
		MouseUp = 1,
		MouseMove = 2,
		MouseDrag = 3,
		KeyDown = 4,
		KeyUp = 5,
		ScrollWheel = 6,
		Repaint = 7,
		Layout = 8,
		Ignore = 11,
		Used = 12,
	}

	public enum FocusType
	{
		Passive = 2,
	}

	public class Event
	{
		/// <summary>The event being processed; null outside OnGUI.</summary>
		public static Event current { get; set; }

		private Vector2 m_screenMousePosition;

		public EventType type { get; set; }
		public Vector2 delta { get; set; }
		public int button { get; set; }
		public int clickCount { get; set; }
		public KeyCode keyCode { get; set; }
		public char character { get; set; }
		public EventModifiers modifiers { get; set; }

		/// <summary>Top-left origin, local to the current area or scroll view, as in Unity.</summary>
		public Vector2 mousePosition
		{
			get { return m_screenMousePosition - GuiCore.CurrentOrigin; }
			set { m_screenMousePosition = value + GuiCore.CurrentOrigin; }
		}

		internal Vector2 screenMousePosition
		{
			get { return m_screenMousePosition; }
			set { m_screenMousePosition = value; }
		}

		public bool isMouse
		{
			get { return type == EventType.MouseDown || type == EventType.MouseUp || type == EventType.MouseMove || type == EventType.MouseDrag; }
		}

		/// <summary>Marks the event used: later GUI code sees EventType.Used. Repaint and Layout can't be used.</summary>
		public void Use()
		{
			if (type == EventType.Repaint || type == EventType.Layout) return;
			type = EventType.Used;
		}

		/// <summary>As in Unity: while a control is hot, mouse events answer Ignore where the GUI is
		/// disabled; other controls still see them (a popup list's grid takes the press from its button).</summary>
		public EventType GetTypeForControl(int controlID)
		{
			int hot = GUIUtility.hotControl;
			if (hot != 0 && isMouse && !GUI.enabled) return EventType.Ignore;
			return type;
		}

		public override string ToString()
		{
			return "Event:" + type;
		}
	}
}
