/*
 * Shows the output textures of a FlowmapGenerator side by side, each with a checkbox, and writes
 * the checked ones to a folder the user picks in FileBrowserUi. The cells are the flowmap, height
 * and fluid, and the heightmap when one exists. The generator comes from the current selection and
 * stays shown after the selection moves elsewhere, until Hide clears it. The checkbox flags last
 * across passes. SaveSelected reads them later, when the file browser calls back.
 */
using UnityEngine;

public class OutputTextureViewer : MonoBehaviour
{
    [SerializeField] private bool m_open;
    /// <summary>
    /// The generator being shown. It is replaced only when the active object has a
    /// FlowmapGenerator, and cleared only by Hide.
    /// </summary>
    [SerializeField] private FlowmapGenerator m_generator;
    [SerializeField] private bool m_flowmapSelected;
    [SerializeField] private bool m_fluidSelected;
    [SerializeField] private bool m_heightmapSelected;
    private Vector2 m_scrollPosition;

    public void Display()
    {
        m_open = true;
    }

    public void Hide()
    {
        m_open = false;
        m_generator = null;
    }

    public bool Open
    {
        get { return m_open; }
        set { m_open = value; }
    }

    private void OnGUI()
    {
        if (!m_open)
        {
            return;
        }

        if (RuntimeObjectSelection.ActiveObject
            && RuntimeObjectSelection.ActiveObject.GetComponent<FlowmapGenerator>() != null)
        {
            m_generator = RuntimeObjectSelection.ActiveObject.GetComponent<FlowmapGenerator>();
        }

        GUI.skin = GuiSkinManager.Main;
        var guiEnabled = FlowApplication.LayoutManager.ActiveWindow == LayoutManager.ActiveWindowTypes.Main;
        GUI.enabled = guiEnabled;
        var headerText = m_generator != null
                             ? "Output for Generator: " + m_generator.name
                             : "No Generator Selected";
        GUILayout.BeginArea(FlowApplication.LayoutManager.OutputTexturePosition, headerText, "SectionHeader");

        if (m_generator != null)
        {
            var sim = m_generator.FlowSimulator as ShallowWaterSimulator;
            var heightmap = m_generator.Heightmap;
            GUILayout.BeginHorizontal();
            // Select All and Select None close the horizontal group and the area they are inside
            // and return early, so the textures and the close button are skipped for that pass.
            if (GUILayout.Button("Select All", GUILayout.ExpandWidth(false)))
            {
                m_flowmapSelected = true;
                m_fluidSelected = true;
                m_heightmapSelected = true;
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
                return;
            }
            if (GUILayout.Button("Select None", GUILayout.ExpandWidth(false)))
            {
                m_flowmapSelected = false;
                m_fluidSelected = false;
                m_heightmapSelected = false;
                GUILayout.EndHorizontal();
                GUILayout.EndArea();
                return;
            }
            if (GUILayout.Button("Save Selected", GUILayout.ExpandWidth(false)))
            {
                // SaveSelected runs later, when the browser returns a directory, and it uses the
                // flags and generator as they are at that time.
                FileBrowserUi.Display("Output Folder", SaveSelected, FileBrowserType.Directory, string.Empty);
            }
            GUILayout.FlexibleSpace();
            GUILayout.EndHorizontal();

            m_scrollPosition = GUILayout.BeginScrollView(m_scrollPosition);

            GUILayout.BeginHorizontal();
            // The cell height is the area height minus 56, clamped to 160 to 256. For example, a
            // height of 300 gives 244, and 150 gives 94, which is raised to 160. Each cell is 24
            // narrower than it is tall.
            var size = Mathf.Clamp(FlowApplication.LayoutManager.OutputTexturePosition.height - 56f, 160f, 256f);
            var flowmapPosition = GUILayoutUtility.GetRect(new GUIContent("Flowmap"), GUI.skin.box, 
                                                           GUILayout.Width(size-24f), GUILayout.Height(size));
            m_flowmapSelected = TextureGui(m_flowmapSelected, flowmapPosition, sim.VelocityAccumulatedTexture, "Flowmap");
           
            var fluidPosition = GUILayoutUtility.GetRect(new GUIContent("Height and Fluid"), GUI.skin.box, 
                                                         GUILayout.Width(size-24f), GUILayout.Height(size));
            m_fluidSelected = TextureGui(m_fluidSelected, fluidPosition, sim.HeightFluidTexture, "Height and Fluid");

            // A missing or destroyed heightmap compares as false here, so no third cell is drawn.
            if (heightmap)
            {
                var heightmapPosition = GUILayoutUtility.GetRect(new GUIContent("Heightmap"), GUI.skin.box,
                                                                 GUILayout.Width(size-24f), GUILayout.Height(size));
                GUI.enabled = heightmap is FlowRenderHeightmap && guiEnabled; // only allowed to save render heightmaps.
                m_heightmapSelected = TextureGui(m_heightmapSelected, heightmapPosition, heightmap.PreviewHeightmapTexture, "Heightmap");
                GUI.enabled = guiEnabled;
            }

            GUILayout.EndHorizontal();
            
            GUILayout.EndScrollView();
        }
        GUILayout.EndArea();

        // Built from the area rectangle after EndArea: its top-right 23 by 23 square in screen
        // coordinates.
        var buttonPos = FlowApplication.LayoutManager.OutputTexturePosition;
        buttonPos.xMin = buttonPos.xMax - 23f;
        buttonPos.height = 23f;
        if (GUI.Button(buttonPos, "x"))
        {
            // Hide also drops the generator, so the next Display shows whatever generator is
            // selected at that point.
            Hide();
            Event.current.Use();
            GUILayout.EndArea();
            return;
        }
    }

    /// <summary>
    /// Draws a framed cell with a checkbox in its top 24 pixels and the texture below it, then
    /// returns the new checkbox state for the caller to store. For example, a cell 220 wide gets a
    /// texture area 212 wide and 216 high.
    /// </summary>
    private bool TextureGui(bool selected, Rect position, Texture texture, string name)
    {
        GUI.Box(position, string.Empty);
        selected = GUI.Toggle(new Rect(position.x + 2f, position.y, position.width - 2f, 24f), selected, " " + name);

        if (texture != null)
        {
            GUI.DrawTexture(new Rect(position.x + 4f, position.y + 24f, position.width - 8f, position.width - 4f), texture);
        }
        return selected;
    }

    private void SaveSelected(string path)
    {
        // A null or empty path, as from a cancelled browser, writes nothing.
        if (!string.IsNullOrEmpty(path))
        {
            // Each file is named folder + "/" + output prefix + texture name. The heightmap file
            // does not use the prefix.
            path += "/";
            var sim = m_generator.FlowSimulator as ShallowWaterSimulator;
            var heightmap = m_generator.Heightmap;
            if (m_flowmapSelected)
            {
                sim.WriteTextureToDisk(ShallowWaterSimulator.OutputTexture.Flowmap,
                                       path + sim.outputPrefix + "Flowmap");
            }
            if (m_fluidSelected)
            {
                sim.WriteTextureToDisk(ShallowWaterSimulator.OutputTexture.HeightAndFluid,
                                       path + sim.outputPrefix + "HeightAndFluid");
            }
            if (m_heightmapSelected && heightmap is FlowRenderHeightmap)
            {
                (heightmap as FlowRenderHeightmap).UpdateHeightmap();
                // UpdateHeightmap is called before its texture is read, and the file format is
                // picked by using the generator's outputFileFormat as a key into SupportedFormats.
                Flowmap.TextureUtilities.WriteRenderTextureToFile((heightmap as FlowRenderHeightmap).HeightmapTexture as RenderTexture,
                                                                  path + "Heightmap",
                                                                  Flowmap.TextureUtilities.SupportedFormats[m_generator.outputFileFormat]);
            }
        }
    }
}
