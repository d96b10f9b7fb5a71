/*
 * Draws a selectable wireframe outline with Vectrosity: Init builds the line from GetBounds,
 * selection sets whether it shows, and Update redraws it each frame while it is shown. Subclasses
 * override GetBounds for their shape and UpdateBoundsEveryFrame to rebuild it each frame.
 * UseTransform chooses between local points drawn through the object's transform and points
 * already in world space. The static draw flag hides every outline at once.
 */
using Vectrosity;
using UnityEngine;

public class WireBoundsGizmo : MonoBehaviour
{
    private static Material _wireMaterial;
    public static Material WireMaterial
    {
        get
        {
            // Created on first use and shared by every gizmo. HideAndDontSave keeps it out of the
            // hierarchy and out of saved scenes.
            if (_wireMaterial == null)
            {
                _wireMaterial = new Material(Shader.Find("Custom/WidgetVectorLine"));
                _wireMaterial.hideFlags = HideFlags.HideAndDontSave;
            }
            return _wireMaterial;
        }
    }

    [SerializeField] private VectorLine m_line;
    [SerializeField] private bool m_selected;

    public bool hasHeight = true;
    public static bool draw = true;

    protected virtual bool UseTransform { get { return true; } }
    protected virtual bool UpdateBoundsEveryFrame { get { return false; } }

    private void Update()
    {
        if (!draw)
        {
            if (m_line != null)
                m_line.active = false;
            return;
        }

        // Visibility is reapplied from m_selected each frame, so clearing the static draw flag and
        // setting it again brings back only the selected outlines.
        if (m_line != null)
            m_line.active = m_selected;

        if (m_line != null && m_line.active)
        {
            if (UpdateBoundsEveryFrame)
                m_line.Resize(GetBounds());

            if (UseTransform)
                m_line.Draw3D(transform);
            else
                m_line.Draw3D();
        }
    }

    public void Init()
    {
        // m_line stays null until this runs, so selection has no visible effect before Init.
        // Reading m_selected afterwards makes an object selected earlier show at once.
        m_line = new VectorLine("Bounds", GetBounds(), WireMaterial, 1f);
        m_line.material = WireMaterial;
        m_line.layer = LayerMask.NameToLayer("Widgets");
        m_line.active = m_selected;
    }


    public void Select()
    {
        OnSelected();
    }


    private void OnSelected()
    {
        if (m_line != null)
            m_line.active = true;
        m_selected = true;
    }


    private void OnDeselected()
    {
        if (m_line != null)
            m_line.active = false;
        m_selected = false;
    }


    private void OnDelete()
    {
        if (m_line != null)
            m_line.active = false;
    }


    private void OnDestroy()
    {
        if (m_line != null)
            VectorLine.Destroy(ref m_line);
    }


    protected virtual Vector3[] GetBounds()
    {
        if (hasHeight)
        {
            // A unit cube centred on the origin, drawn through the object's transform by default.
            // Its points pair up into twelve edges.
            return new Vector3[] { new Vector3(-.5f, .5f, -.5f), new Vector3(-.5f, .5f, .5f),  // top
                               new Vector3(-.5f, .5f, .5f), new Vector3(.5f, .5f, .5f),
                               new Vector3(.5f, .5f, .5f), new Vector3(.5f, .5f, -.5f),
                               new Vector3(.5f, .5f, -.5f), new Vector3(-.5f, .5f, -.5f),

                               new Vector3(-.5f, -.5f, -.5f), new Vector3(-.5f, -.5f, .5f),  // bottom
                               new Vector3(-.5f, -.5f, .5f), new Vector3(.5f, -.5f, .5f),
                               new Vector3(.5f, -.5f, .5f), new Vector3(.5f, -.5f, -.5f),
                               new Vector3(.5f, -.5f, -.5f), new Vector3(-.5f, -.5f, -.5f),

                               new Vector3(-.5f, .5f, -.5f), new Vector3(-.5f, -.5f, -.5f),  // sides
                               new Vector3(-.5f, .5f, .5f), new Vector3(-.5f, -.5f, .5f),
                               new Vector3(.5f, .5f, .5f), new Vector3(.5f, -.5f, .5f),
                               new Vector3(.5f, .5f, -.5f), new Vector3(.5f, -.5f, -.5f),
                            };
		}
		else
		{
            // With hasHeight false, only a flat unit square at y = 0 is outlined, as four edges.
            return new Vector3[] { new Vector3(-.5f, 0, -.5f), new Vector3(-.5f, 0, .5f),
                               new Vector3(-.5f, 0, .5f), new Vector3(.5f, 0, .5f),
                               new Vector3(.5f, 0, .5f), new Vector3(.5f, 0, -.5f),
                               new Vector3(.5f, 0, -.5f), new Vector3(-.5f, 0, -.5f),
                            };
		}
    }
}
