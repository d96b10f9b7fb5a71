/*
 * Supplies the outline for a FlowmapGenerator: a flat rectangle at y = 0 in the object's local XZ
 * plane, centred on the origin, with its size taken from Dimensions.
 */
using UnityEngine;

public class FlowmapGeneratorGizmos : WireBoundsGizmo
{
    [SerializeField] private FlowmapGenerator m_generator;

    protected override bool UpdateBoundsEveryFrame { get { return true; } }

    protected override Vector3[] GetBounds()
    {
        // The generator is fetched from the same object only while the field is unset.
        if (!m_generator) m_generator = GetComponent<FlowmapGenerator>();
        // Four edges given as point pairs. Dimensions (10, 4) gives corners at x = ±5 and z = ±2.
        return new Vector3[] { new Vector3(-m_generator.Dimensions.x/2f, 0, -m_generator.Dimensions.y/2f), new Vector3(-m_generator.Dimensions.x/2f, 0, m_generator.Dimensions.y/2f),
                                new Vector3(-m_generator.Dimensions.x/2f, 0, m_generator.Dimensions.y/2f), new Vector3(m_generator.Dimensions.x/2f, 0, m_generator.Dimensions.y/2f),
                                new Vector3(m_generator.Dimensions.x/2f, 0, m_generator.Dimensions.y/2f), new Vector3(m_generator.Dimensions.x/2f, 0, -m_generator.Dimensions.y/2f),
                                new Vector3(m_generator.Dimensions.x/2f, 0, -m_generator.Dimensions.y/2f), new Vector3(-m_generator.Dimensions.x/2f, 0, -m_generator.Dimensions.y/2f) };
    }
}
