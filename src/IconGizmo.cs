/*
 * Keeps an icon object on its parent's position each frame, sized either at a fixed world scale or
 * through the scene camera controller, and turned to match the scene camera. Static fields switch
 * drawing and scaling for every icon at once.
 */
using UnityEngine;


/// <summary>
/// Draws a billboarded icon in space that clamps to a certain size based on the camera distance and the scene camera's FOV
/// </summary>
public class IconGizmo : MonoBehaviour
{
    public static bool worldScaling;
    public static float worldSize = .5f;
    public static float screenSize = .0003f;

    public static bool draw = true;

    [SerializeField] private Transform m_parentTransform;
    [SerializeField] private SelectableObject m_selectableObject;

    public Transform ParentTransform { get { return m_parentTransform; } set { m_parentTransform = value; } }
    public SelectableObject SelectableObject { get { return m_selectableObject; } set { m_selectableObject = value; } }


    void Awake()
    {
        gameObject.layer = LayerMask.NameToLayer("Gizmos");
    }

    /// <summary>
    /// LateUpdate runs after every Update in the frame, so the icon follows where its parent ended
    /// up in that frame.
    /// </summary>
    private void LateUpdate()
    {
        if (!draw)
            renderer.enabled = false;
        else
        {
            transform.position = m_parentTransform.position;
            if (worldScaling)
                transform.localScale = Vector3.one * worldSize;

            else
                transform.localScale = Vector3.one * RuntimeSceneCameraController.GetWorldScaleFromPixels(transform.position, 40f);

            // The scene camera's rotation plus a 270 degree turn about X keeps the icon facing the
            // camera as it moves.
            transform.rotation = RuntimeSceneCameraController.SceneCamera.transform.rotation * Quaternion.Euler(270, 0, 0);

            renderer.enabled = true;
        }
    }

    private void OnDelete()
    {
        gameObject.SetActive(false);
    }


    public void OnRestore()
    {
        gameObject.SetActive(true);
    }
}
