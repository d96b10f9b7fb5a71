/*
 * Base inspector component whose default panel is the shared transform section. It offers no
 * preview unless a subclass overrides both preview members.
 */
using UnityEngine;

public class InspectableObject : MonoBehaviour
{
	public virtual void DrawInspectorGUI()
	{
		TransformInspector.DrawInspector(transform);
	}

	public virtual void DrawPreviewGUI(Rect position)
	{
	}

	public virtual bool HasPreviewGUI
	{
		get { return false; }
	}

}
