/*
 * Lists every SelectableObject in the scene as rows in a scroll view and turns left clicks into
 * changes to RuntimeObjectSelection. A plain click selects one object, Ctrl toggles one object,
 * and Shift selects the run of rows between the last clicked row and this one. A left click that
 * falls outside every row but inside the area clears the selection. While closed, only a collapsed
 * button is drawn, and clicking it reopens the outliner; the "x" in the header closes it.
 */
using System;
using System.Linq;
using UnityEngine;

public class Outliner : MonoBehaviour
{
    /// <summary>
    /// Row index of the last click, used as the anchor for Shift ranges. It is kept as a position
    /// in the list, not as a reference to an object.
    /// </summary>
    [SerializeField]
    private int m_previousSelection;

    [SerializeField]
    private Vector2 m_scrollPosition;

    public bool Open
    {
        get { return m_open; }
        set { m_open = value; }
    }

    [SerializeField]
    private bool m_open = true;

    private void OnGUI()
    {
        GUI.skin = GuiSkinManager.Main;

        var guiEnabled = FlowApplication.LayoutManager.ActiveWindow == LayoutManager.ActiveWindowTypes.Main;
        GUI.enabled = guiEnabled;
        if (!this.m_open)
        {
            if (GUI.Button(FlowApplication.LayoutManager.OutlinerPosition, 
                           new GUIContent(string.Empty, FlowApplication.LayoutManager.collapsibleArrowRight), 
                           "CollapsibleSection"))
            {
                m_open = true;
            }
            return;
        }
        GUILayout.BeginArea(FlowApplication.LayoutManager.OutlinerPosition, "Scene Objects", "SectionHeader");

        // The style is a copy, so zeroing its fixed sizes leaves the skin's own horizontal
        // scrollbar unchanged.
        var style = new GUIStyle(GUI.skin.horizontalScrollbar);
        style.fixedWidth = style.fixedHeight = 0f;
        m_scrollPosition = GUILayout.BeginScrollView(m_scrollPosition, false, false, style,
                                                     GUI.skin.verticalScrollbar);

        // The objects are fetched again on every pass, so row indexes follow whatever order this
        // call returns at that moment.
        var objects = FindObjectsOfType(typeof(SelectableObject)) as SelectableObject[];
        var selectedObjects = RuntimeObjectSelection.SelectedObjects;

        for (var i = 0; i < objects.Length; i++)
        {
            var position = GUILayoutUtility.GetRect(new GUIContent(" " + objects[i].name, objects[i].icon),
                                                    "Outliner", GUILayout.ExpandWidth(true));
            GUI.Box(position, new GUIContent(" " + objects[i].name, objects[i].icon),
                    selectedObjects.Contains(objects[i]) ? "OutlinerSelected" : "Outliner");

            if (Event.current.type == EventType.MouseDown && Event.current.button == 0 &&
                position.Contains(Event.current.mousePosition))
            {
                if (Event.current.modifiers == EventModifiers.Shift)
                {
                    // If the anchor is -1 or points past the end of the current list, Shift falls
                    // back to a single selection.
                    if (m_previousSelection == -1 || m_previousSelection > objects.Length - 1)
                    {
                        RuntimeObjectSelection.SetSelected(objects[i]);
                    }
                    else
                    {
                        // For example, with anchor 5 and a click on row 2: from = 2, to = 5, so
                        // range holds the 4 objects in rows 2 to 5.
                        var from = Math.Min(m_previousSelection, i);
                        var to = Math.Max(m_previousSelection, i);

                        var range = new SelectableObject[to - from + 1];
                        for (var r = 0; r < range.Length; r++)
                        {
                            range[r] = objects[r + from];
                        }
                        RuntimeObjectSelection.SetSelected(range);
                    }
                }
                else if (Event.current.modifiers == EventModifiers.Control)
                {
                    if (RuntimeObjectSelection.SelectedObjects.Contains(objects[i]))
                    {
                        RuntimeObjectSelection.RemoveSelected(objects[i]);
                    }
                    else
                    {
                        RuntimeObjectSelection.AddSelected(objects[i]);
                    }
                }
                else
                {
                    RuntimeObjectSelection.SetSelected(objects[i]);
                }

                // The anchor moves on every click, Ctrl clicks included.
                m_previousSelection = i;
                // Using the event here stops the area-wide check below from clearing the selection
                // that was just made.
                Event.current.Use();
            }
        }

        GUILayout.EndScrollView();

        // Only a left click that no row has used reaches this point, which means a click on empty
        // space.
        if (Event.current.type == EventType.MouseDown && Event.current.button == 0)
        {
            // The mouse is local to the area here; the header's top 23 pixels hold the close button.
            if (new Rect(0f, 23f, FlowApplication.LayoutManager.OutlinerPosition.width,
                         FlowApplication.LayoutManager.OutlinerPosition.height - 23f).Contains(Event.current.mousePosition))
            {
                RuntimeObjectSelection.SetSelected((SelectableObject)null);
                Event.current.Use();
            }
        }
        GUILayout.EndArea();

        // The button is drawn after EndArea, so it uses screen coordinates: a 23 by 23 square at
        // the top-right corner of the outliner.
        if (GUI.Button(new Rect(FlowApplication.LayoutManager.OutlinerPosition.xMax - 23f, FlowApplication.LayoutManager.OutlinerPosition.y, 23f, 23f), "x"))
        {
            m_open = false;
        }
    }
}
