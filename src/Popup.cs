/*
 * Immediate-mode drop-down list. A label serves as the button, and while showList is true a
 * one-column selection grid is drawn over it. The caller owns showList and listEntry through ref
 * parameters and must keep them between passes.
 */
using UnityEngine;

public class Popup
{
    /// <summary>
    /// Hashing a fixed string gives GetControlID the same hint on every pass, which keeps this
    /// control's ID consistent.
    /// </summary>
    private static int popupListHash = "PopupList".GetHashCode();

    /// <summary>
    /// Convenience overload that passes the default "button" and "box" styles.
    /// </summary>
    public static bool List(Rect position, ref bool showList, ref int listEntry, GUIContent buttonContent, object[] list, GUIStyle listStyle, ListCallBack callBack)
    {
        return List(position, ref showList, ref listEntry, buttonContent, list, "button", "box", listStyle, callBack);
    }

    public static bool List(Rect position, ref bool showList, ref int listEntry, GUIContent buttonContent,
                            object[] list, GUIStyle buttonStyle, GUIStyle boxStyle, GUIStyle listStyle, ListCallBack callBack)
    {
        var controlId = GUIUtility.GetControlID(popupListHash, FocusType.Passive);
        var done = false;
        switch (Event.current.GetTypeForControl(controlId))
        {
            // Pressing inside the button takes the hot control and opens the list.
            case EventType.MouseDown:
                if (position.Contains(Event.current.mousePosition))
                {
                    GUIUtility.hotControl = controlId;
                    showList = true;
                }
                break;
            // Any mouse release while the list is open ends it, wherever it lands. The selection
            // grid below picks up the entry during the same pass.
            case EventType.MouseUp:
                if (GUIUtility.hotControl == controlId)
                {
                    GUIUtility.hotControl = 0;
                }
                if (showList)
                {
                    done = true;
                }
                break;
        }

        GUI.Label(position, buttonContent, buttonStyle);

        if (showList)
        {
            var labels = new string[list.Length];
            for (var i = 0; i < list.Length; i++)
            {
                labels[i] = list[i].ToString();
            }
            // The list starts at the button's top edge and is 20 pixels per entry, so 5 entries
            // give a 100 pixel box over the button.
            var listRect = new Rect(position.x, position.y, position.width, list.Length * 20);
            GUI.Box(listRect, string.Empty, boxStyle);
            listEntry = GUI.SelectionGrid(listRect, listEntry, labels, 1, listStyle);
        }
        if (done)
        {
            // Called once the selection grid has taken the picked entry.
            callBack();
            showList = false;
        }
        // Returns true only on the pass in which the list closes.
        return done;
    }

    public delegate void ListCallBack();
}
