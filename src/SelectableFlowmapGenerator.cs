/*
 * Makes a flowmap generator resizable through the selection handles by turning handle scaling into
 * a change of the generator's Dimensions instead of the transform's scale. The Y bounds axis is
 * always locked, and X and Z stay free whatever the scale locks say.
 */
using UnityEngine;

public class SelectableFlowmapGenerator : SelectableObject
{
  public override bool lockBoundsX { get { return false; } }
  public override bool lockBoundsY { get { return true; } }
  public override bool lockBoundsZ { get { return false; } }
  #region Fields
  [SerializeField]
  private FlowmapGenerator m_generator;
  #endregion

  #region Monobehaviour
  void Start()
  {
    m_generator = GetComponent<FlowmapGenerator>();
  }
  #endregion

  #region SelectableObject
  public override void ScaleBounds(Vector3 scale, bool negativeHandle)
  {
    // Shifts the center by half the growth toward the dragged handle so the opposite edge stays
    // put. For example, scale.x 2 on the positive handle moves it 1 along local x and widens
    // Dimensions.x by 2; Dimensions.y follows the Z axis.
    transform.position += transform.rotation * (scale / 2.0f) * (negativeHandle ? -1 : 1);
    m_generator.Dimensions = new Vector2(m_generator.Dimensions.x + scale.x, m_generator.Dimensions.y + scale.z);
  }

  public override Vector3 GetBoundsSize()
  {
    return new Vector3(m_generator.Dimensions.x, 0, m_generator.Dimensions.y);
  }
  #endregion
}
