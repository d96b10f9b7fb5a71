/*
 * Base class for objects the editor can select and transform. It holds per-axis locks for
 * translate, rotate and scale, the icon and gizmo shown for the object, and the virtual bounds
 * methods that handle-based resizing calls. Subclasses override how bounds grow and how large they
 * are, and by default the bounds locks follow the scale locks.
 */
using UnityEngine;

public class SelectableObject : MonoBehaviour
{
  #region Public Variables
  public bool lockTranslateX;
  public bool lockTranslateY;
  public bool lockTranslateZ;
  
  public bool lockRotateX;
  public bool lockRotateY;
  public bool lockRotateZ;
  
  public bool lockScaleX;
  public bool lockScaleY;
  public bool lockScaleZ;

  public float overrideFrameDistance;
  #endregion

  public virtual bool lockBoundsX { get { return lockScaleX; } }
  public virtual bool lockBoundsY { get { return lockScaleY; } }
  public virtual bool lockBoundsZ { get { return lockScaleZ; } }
  
  #region Monobehaviour
  void OnDestroy()
  {
    if(gizmo)
    {
      // The gizmo lives on its own game object, so it is destroyed along with this object.
      Destroy(gizmo.gameObject);
    }
  }
  #endregion
  
  #region SelectableObject
  public virtual void ScaleBounds(Vector3 scale, bool negativeHandle)
  {
    // Moves by half the growth so the face opposite the handle stays fixed; the locks apply only
    // to the scale change.
    transform.position += transform.rotation * (scale / 2.0f) * (negativeHandle ? -1 : 1);
    transform.localScale = new Vector3(
      transform.localScale.x + scale.x * (lockScaleX ? 0 : 1),
      transform.localScale.y + scale.y * (lockScaleY ? 0 : 1),
      transform.localScale.z + scale.z * (lockScaleZ ? 0 : 1));
  }

  public virtual Vector3 GetBoundsSize()
  {
    // Returns world-space renderer bounds when there is a renderer, otherwise the local scale used
    // as a size.
    if(renderer)
      return renderer.bounds.size;
    return transform.localScale;
  }

  public virtual Vector3 GetBoundsCenter()
  {
    return transform.position;
  }

  public virtual void TransformEditStart(){}
  public virtual void TransformEditEnd(){}
  #endregion
  
  #region Public Fields
  public IconGizmo gizmo;
  /// <summary>
  /// Objects flagged here are skipped on save through SerializableObject.ShouldSerialize.
  /// </summary>
  public bool deleted;
  public Texture2D icon;
  #endregion
}
