/*
 * Switches a renderer between a selected and an unselected material when the object receives the
 * OnSelected or OnDeselected message. All three references must be set before either message
 * arrives.
 */
using UnityEngine;

public class SelectableMaterialSwap : MonoBehaviour
{
  #region Public Functions
  public Material SelectedMat
  {
    get { return m_selectedMat; }
    set { m_selectedMat = value; }
  }

  public Material UnselectedMat
  {
    get { return m_unselectedMat; }
    set { m_unselectedMat = value; }
  }

  public Renderer Renderer
  {
    get { return m_renderer; }
    set { m_renderer = value; }
  }
  #endregion
  
  #region Unity events
  void OnSelected()
  {
    // Assigning sharedMaterial sets the material directly, whereas Renderer.material would create
    // a per-renderer copy.
    m_renderer.sharedMaterial = m_selectedMat;
  }
  
  void OnDeselected()
  {
    m_renderer.sharedMaterial = m_unselectedMat;
  }
  #endregion
  
  #region Fields
  [SerializeField]
  private Material m_unselectedMat;
  [SerializeField]
  private Material m_selectedMat;
  [SerializeField]
  private Renderer m_renderer;
  #endregion
}
