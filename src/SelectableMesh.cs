/*
 * Resizes a mesh object from the selection handles using the mesh's local bounds cached at Start.
 * It also removes the MeshCollider while a transform edit runs and rebuilds it from the filter's
 * mesh afterwards.
 */
using UnityEngine;

public class SelectableMesh : SelectableObject
{
  #region Monobehaviour
  void Start()
  {
    m_filter = transform.GetComponent<MeshFilter>();
    // The bounds are cached once, so a mesh swapped in later is not reflected in them.
    m_bounds = m_filter.sharedMesh.bounds;
  }
  #endregion
  
  #region SelectableObject
  public override void ScaleBounds(Vector3 scale, bool negativeHandle)
  {
    // The offset per axis is the pivot's distance to the bounds face opposite the dragged handle.
    // For example, with min.x -1 and max.x 3, the positive handle and scale.x 0.5 move the object
    // 0.5 along local x.
    float scaleX = Mathf.Abs(negativeHandle ? m_bounds.max.x : m_bounds.min.x);
    float scaleY = Mathf.Abs(negativeHandle ? m_bounds.max.y : m_bounds.min.y);
    float scaleZ = Mathf.Abs(negativeHandle ? m_bounds.max.z : m_bounds.min.z);
    transform.position += transform.rotation * new Vector3(
      scale.x * scaleX,
      scale.y * scaleY,
      scale.z * scaleZ)* (negativeHandle ? -1 : 1);
    // Only the scale change honours the scale locks; the position shift above uses the full scale
    // vector.
    transform.localScale = new Vector3(
      transform.localScale.x + scale.x * (lockScaleX ? 0 : 1),
      transform.localScale.y + scale.y * (lockScaleY ? 0 : 1),
      transform.localScale.z + scale.z * (lockScaleZ ? 0 : 1));
  }

  public override Vector3 GetBoundsCenter()
  {
    return transform.TransformPoint(m_bounds.center);
  }

  public override Vector3 GetBoundsSize()
  {
    // Local mesh size times local scale, with no parent scale or rotation applied.
    return new Vector3(
      transform.localScale.x * m_bounds.size.x, 
      transform.localScale.y * m_bounds.size.y, 
      transform.localScale.z * m_bounds.size.z);
  }

  public override void TransformEditStart()
  {
    MeshCollider tempCollider = transform.gameObject.GetComponent<MeshCollider>();
    if(tempCollider)
    {
      Destroy(tempCollider);
    }
  }

  public override void TransformEditEnd()
  {
    MeshCollider tempCollider = transform.gameObject.GetComponent<MeshCollider>();
    if(!tempCollider)
    {
      // Rebuilds the collider from the filter's current mesh.
      tempCollider = gameObject.AddComponent<MeshCollider>();
      tempCollider.sharedMesh = m_filter.sharedMesh;
    }
  }
  #endregion
  
  #region Fields
  [SerializeField]
  private Bounds m_bounds;
  [SerializeField]
  private MeshFilter m_filter;
  #endregion
}
