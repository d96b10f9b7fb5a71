/*
 * Supplies the wire outline for a heightmap render volume in local space. It is a box over the
 * FlowmapGenerator's footprint, with its top face at heightMax and its bottom face at minus
 * heightMin. Both components are taken from the same object.
 */
using UnityEngine;

public class HeightmapRenderGizmo : WireBoundsGizmo
{
    [SerializeField] private FlowmapGenerator      m_generator;
    /// <summary>
    /// Source of heightMax and heightMin. If none is assigned or found, no box is outlined.
    /// </summary>
    [SerializeField] private FlowRenderHeightmap   m_renderHeightmap;

    /// <summary>
    /// Returning true makes the base class call GetBounds and resize the line on every frame it is
    /// drawn, so edits to the dimensions or heights show at once.
    /// </summary>
    protected override bool UpdateBoundsEveryFrame { get { return true; } }

    protected override Vector3[] GetBounds()
    {
        // Lookups run only while a field is unset. Later frames reuse the cached references.
        if (!m_generator) m_generator = GetComponent<FlowmapGenerator>();
        if (!m_renderHeightmap) m_renderHeightmap = GetComponent<FlowRenderHeightmap>();
        // Without a FlowRenderHeightmap there is no height range, so a single zero-length segment
        // is returned in place of a box.
        if (!m_renderHeightmap)
            return new Vector3[] {Vector3.zero, Vector3.zero};

        // Each pair of points is one edge. The top rectangle's pairs come first, and the last of
        // them repeats the first edge; the bottom rectangle follows the same way, then four
        // vertical edges join matching corners. With Dimensions (8, 6), heightMax 2 and heightMin
        // 1, the box spans x ±4, z ±3 and y from -1 to 2.
        return new Vector3[] { new Vector3(-m_generator.Dimensions.x/2f, m_renderHeightmap.heightMax, -m_generator.Dimensions.y/2f), new Vector3(-m_generator.Dimensions.x/2f, m_renderHeightmap.heightMax, m_generator.Dimensions.y/2f),
                               new Vector3(-m_generator.Dimensions.x/2f, m_renderHeightmap.heightMax, m_generator.Dimensions.y/2f), new Vector3(m_generator.Dimensions.x/2f, m_renderHeightmap.heightMax, m_generator.Dimensions.y/2f),
                               new Vector3(m_generator.Dimensions.x/2f, m_renderHeightmap.heightMax, m_generator.Dimensions.y/2f), new Vector3(m_generator.Dimensions.x/2f, m_renderHeightmap.heightMax, -m_generator.Dimensions.y/2f),
                               new Vector3(m_generator.Dimensions.x/2f, m_renderHeightmap.heightMax, -m_generator.Dimensions.y/2f), new Vector3(-m_generator.Dimensions.x/2f, m_renderHeightmap.heightMax, -m_generator.Dimensions.y/2f),
                               new Vector3(-m_generator.Dimensions.x/2f, m_renderHeightmap.heightMax, -m_generator.Dimensions.y/2f), new Vector3(-m_generator.Dimensions.x/2f, m_renderHeightmap.heightMax, m_generator.Dimensions.y/2f),

                               new Vector3(-m_generator.Dimensions.x/2f, -m_renderHeightmap.heightMin, -m_generator.Dimensions.y/2f), new Vector3(-m_generator.Dimensions.x/2f, -m_renderHeightmap.heightMin, m_generator.Dimensions.y/2f),
                               new Vector3(-m_generator.Dimensions.x/2f, -m_renderHeightmap.heightMin, m_generator.Dimensions.y/2f), new Vector3(m_generator.Dimensions.x/2f, -m_renderHeightmap.heightMin, m_generator.Dimensions.y/2f),
                               new Vector3(m_generator.Dimensions.x/2f, -m_renderHeightmap.heightMin, m_generator.Dimensions.y/2f), new Vector3(m_generator.Dimensions.x/2f, -m_renderHeightmap.heightMin, -m_generator.Dimensions.y/2f),
                               new Vector3(m_generator.Dimensions.x/2f, -m_renderHeightmap.heightMin, -m_generator.Dimensions.y/2f), new Vector3(-m_generator.Dimensions.x/2f, -m_renderHeightmap.heightMin, -m_generator.Dimensions.y/2f),
                               new Vector3(-m_generator.Dimensions.x/2f, -m_renderHeightmap.heightMin, -m_generator.Dimensions.y/2f), new Vector3(-m_generator.Dimensions.x/2f, -m_renderHeightmap.heightMin, m_generator.Dimensions.y/2f),

                               new Vector3(-m_generator.Dimensions.x/2f, m_renderHeightmap.heightMax, -m_generator.Dimensions.y/2f), new Vector3(-m_generator.Dimensions.x/2f, -m_renderHeightmap.heightMin, -m_generator.Dimensions.y/2f),
                               new Vector3(-m_generator.Dimensions.x/2f, m_renderHeightmap.heightMax, m_generator.Dimensions.y/2f), new Vector3(-m_generator.Dimensions.x/2f, -m_renderHeightmap.heightMin, m_generator.Dimensions.y/2f),
                               new Vector3(m_generator.Dimensions.x/2f, m_renderHeightmap.heightMax, -m_generator.Dimensions.y/2f), new Vector3(m_generator.Dimensions.x/2f, -m_renderHeightmap.heightMin, -m_generator.Dimensions.y/2f),
                               new Vector3(m_generator.Dimensions.x/2f, m_renderHeightmap.heightMax, m_generator.Dimensions.y/2f), new Vector3(m_generator.Dimensions.x/2f, -m_renderHeightmap.heightMin, m_generator.Dimensions.y/2f) };
    }
}
