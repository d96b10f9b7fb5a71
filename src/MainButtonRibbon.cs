/*
 * Draws the main ribbon at the top of the window on every GUI pass, inside the rectangle the
 * layout manager supplies. It has a tool picker with an orientation toolbar, an Undo button,
 * buttons that create generator and field objects, and toggles for drawing options. Each control
 * writes its result straight into static state on other classes, such as InteractTools,
 * UndoManager, RuntimeObjectSelection and the gizmo flags. Nothing is stored here between passes.
 */
using UnityEngine;

public class MainButtonRibbon : MonoBehaviour
{
    private void OnGUI()
    {
        // A lower depth draws on top of a higher one, so the popup dialog at -60 covers this
        // ribbon at -10.
        GUI.skin = GuiSkinManager.Main;
        GUI.depth = -10;
        // This is false while another window, such as a popup dialog, is active, so every control
        // below is greyed out and ignores input.
        var guiEnabled = FlowApplication.LayoutManager.ActiveWindow == LayoutManager.ActiveWindowTypes.Main;

        // The box is drawn under the layout area as the ribbon's background.
        GUI.Box(FlowApplication.LayoutManager.MainButtonRibbonPosition, string.Empty, "BoxSquare");
        GUILayout.BeginArea(FlowApplication.LayoutManager.MainButtonRibbonPosition);

        GUILayout.BeginHorizontal();
        GUI.enabled = guiEnabled;
        GUILayout.BeginHorizontal("Tools", "RibbonSectionBox");
        // Button index and InteractTool value are cast into each other, so ToolNames must be in
        // the same order as the enum.
        for (int i = 0; i < InteractTools.ToolNames.Length; i++)
        {
            // The button of the tool that is active now gets the selected style.
            if (GUILayout.Button(InteractTools.ToolNames[i],
                                    (int)InteractTools.Active == i ? "ButtonSelected" : "Button",
                                    GUILayout.ExpandWidth(false)))
            {
                InteractTools.SetActive((InteractTool)i);
            }
        }

        GUILayout.Space(4);
        GUILayout.Box("Orientation: ", "RibbonSectionLabel");
        if (InteractTools.Active == InteractTool.Scale ||
            InteractTools.Active == InteractTool.ScaleBounds)
        {
            GUI.enabled = false;
        }
        // The toolbar returns 0 or 1, which is cast to Unity's Space (World = 0, Local = 1).
        // SetSpace is called on every pass, even when nothing was clicked.
        InteractTools.SetSpace((Space)GUILayout.Toolbar((int)InteractTools.Space, new[] { "World", "Local" },
                                                           "Button", GUILayout.ExpandWidth(false)));
        GUI.enabled = guiEnabled;
        GUILayout.EndHorizontal();


        GUILayout.BeginHorizontal(string.Empty, "RibbonSectionBox");
        // Undo is enabled only when there is something to undo, and its tooltip shows the
        // description of that step.
        GUI.enabled = UndoManager.CanUndo && guiEnabled;
        if (GUILayout.Button(new GUIContent("Undo", UndoManager.LastUndoDescription), GUILayout.ExpandWidth(false)))
        {
            UndoManager.UndoLast();
        }
        GUI.enabled = guiEnabled;
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal("Create", "RibbonSectionBox");
        if (GUILayout.Button("Generator", GUILayout.ExpandWidth(false)))
        {
            // The start and end calls bracket both the factory call and the selection change in
            // one named undo group.
            UndoManager.StartGroupedUndo("Create Generator");
            RuntimeObjectSelection.ActiveObject = FlowmapObjectFactory.GetFlowmapGenerator().GetComponent<SelectableObject>();
            UndoManager.EndGroupedUndo();
        }
        GUI.enabled = guiEnabled;

        if (GUILayout.Button(new GUIContent("Mesh", "Import mesh from file"), GUILayout.ExpandWidth(false)))
        {
            MeshLibrary.ImportMeshFromFileAndCreateObject();
        }
        GUI.enabled = guiEnabled;
        GUILayout.EndHorizontal();

        GUILayout.BeginHorizontal("Modifiers", "RibbonSectionBox");
        if (GUILayout.Button("Fluid Add", GUILayout.ExpandWidth(false)))
        {
            UndoManager.StartGroupedUndo("Create Add Field");
            RuntimeObjectSelection.ActiveObject = FlowmapObjectFactory.GetFluidAddField().GetComponent<SelectableObject>();
            UndoManager.EndGroupedUndo();
            Event.current.Use();
        }
        if (GUILayout.Button("Fluid Remove", GUILayout.ExpandWidth(false)))
        {
            UndoManager.StartGroupedUndo("Create Remove Field");
            RuntimeObjectSelection.ActiveObject = FlowmapObjectFactory.GetFluidRemoveField().GetComponent<SelectableObject>();
            UndoManager.EndGroupedUndo();
        }
        if (GUILayout.Button("Force", GUILayout.ExpandWidth(false)))
        {
            UndoManager.StartGroupedUndo("Create Force Field");
            RuntimeObjectSelection.ActiveObject = FlowmapObjectFactory.GetFluidForceField().GetComponent<SelectableObject>();
            UndoManager.EndGroupedUndo();
        }
        if (GUILayout.Button("Collision", GUILayout.ExpandWidth(false)))
        {
            UndoManager.StartGroupedUndo("Create Collision Field");
            RuntimeObjectSelection.ActiveObject = FlowmapObjectFactory.GetFluidCollisionField().GetComponent<SelectableObject>();
            UndoManager.EndGroupedUndo();
        }
        GUILayout.EndHorizontal();

        var style = GUI.skin.FindStyle("RibbonSectionBox");
        style.fixedHeight = 56f;
        GUILayout.BeginHorizontal("Settings", style, GUILayout.ExpandWidth(true));
        // These toggles are read and written on every pass, so they always show the current static
        // values.
        FlowSimulationField.DrawFalloffTextures = GUILayout.Toggle(FlowSimulationField.DrawFalloffTextures, "Falloff Textures", GUILayout.ExpandWidth(false));
        IconGizmo.draw = GUILayout.Toggle(IconGizmo.draw, "Gizmos", GUILayout.ExpandWidth(false));
        // Wire bounds gizmos have no control of their own and follow the Gizmos toggle.
        WireBoundsGizmo.draw = IconGizmo.draw;
        GUILayout.EndHorizontal();

        GUILayout.EndHorizontal();
        GUILayout.EndArea();
    }
}
