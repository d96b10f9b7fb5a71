// Stand-in for UnityEngine.GUIUtility: control IDs and the hot control.
namespace UnityEngine
{
	public static class GUIUtility
	{
		/// <summary>The control that took the mouse-down and gets the mouse-up; 0 when none.</summary>
		public static int hotControl { get; set; }

		/// <summary>IDs are the calling behaviour's base plus a counter reset at each OnGUI call, so they are the same every pass.</summary>
		public static int GetControlID(int hint, FocusType focus)
		{
			return GuiCore.NextControlId();
		}
	}
}
