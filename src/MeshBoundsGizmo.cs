/*
 * Outlines the axis-aligned bounds of the object's mesh as a wire box that follows the object's
 * position, rotation and scale. The corners are converted to world space here, so the base class
 * draws the points as they are.
 */
using UnityEngine;

public class MeshBoundsGizmo : WireBoundsGizmo
{
    private Mesh m_mesh;
    /// <summary>
    /// False because GetBounds already returns world-space points. Drawing them through the
    /// transform again would apply it twice.
    /// </summary>
    protected override bool UseTransform { get { return false; } }
    protected override bool UpdateBoundsEveryFrame { get { return true; } }


    protected override Vector3[] GetBounds()
    {
        // The shared mesh is fetched once and cached. While no MeshFilter or mesh exists, the
        // lookup is retried on each call.
        if (m_mesh == null && transform.GetComponent<MeshFilter>() != null)
            m_mesh = transform.GetComponent<MeshFilter>().sharedMesh;

        // With no mesh, a zero-length segment is returned so there is still a point array to draw.
        if (m_mesh == null)
            return new Vector3[] { Vector3.zero, Vector3.zero };

        var min = m_mesh.bounds.min;
        var max = m_mesh.bounds.max;
        // The eight local corners of the bounds pass through TransformPoint, so a rotated object
        // gets a rotated box rather than a world-aligned one. The pairs form the bottom rectangle,
        // then the top rectangle, then four vertical edges.
        return new Vector3[] { transform.TransformPoint(new Vector3(min.x, min.y, min.z)), transform.TransformPoint(new Vector3(min.x, min.y, max.z)),
                               transform.TransformPoint(new Vector3(min.x, min.y, max.z)), transform.TransformPoint(new Vector3(max.x, min.y, max.z)),
                               transform.TransformPoint(new Vector3(max.x, min.y, max.z)), transform.TransformPoint(new Vector3(max.x, min.y, min.z)),
                               transform.TransformPoint(new Vector3(max.x, min.y, min.z)), transform.TransformPoint(new Vector3(min.x, min.y, min.z)),

                               transform.TransformPoint(new Vector3(min.x, max.y, min.z)), transform.TransformPoint(new Vector3(min.x, max.y, max.z)),
                               transform.TransformPoint(new Vector3(min.x, max.y, max.z)), transform.TransformPoint(new Vector3(max.x, max.y, max.z)),
                               transform.TransformPoint(new Vector3(max.x, max.y, max.z)), transform.TransformPoint(new Vector3(max.x, max.y, min.z)),
                               transform.TransformPoint(new Vector3(max.x, max.y, min.z)), transform.TransformPoint(new Vector3(min.x, max.y, min.z)),

                               transform.TransformPoint(new Vector3(min.x, min.y, min.z)), transform.TransformPoint(new Vector3(min.x, max.y, min.z)),
                               transform.TransformPoint(new Vector3(min.x, min.y, max.z)), transform.TransformPoint(new Vector3(min.x, max.y, max.z)),
                               transform.TransformPoint(new Vector3(max.x, min.y, max.z)), transform.TransformPoint(new Vector3(max.x, max.y, max.z)),
                               transform.TransformPoint(new Vector3(max.x, min.y, min.z)), transform.TransformPoint(new Vector3(max.x, max.y, min.z)) };
    }
}
