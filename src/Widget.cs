/*
 * Base behaviour for a three-axis transform gizmo that follows the active selected object. Each
 * frame, Update picks an axis when a left click's raycast hits one of the widget's axis colliders,
 * then calls StartTransform, which notifies every selected object. While the button is held,
 * Update feeds per-frame mouse deltas to DoTransform, which subclasses override. On release,
 * EndTransform notifies the objects and clears the shared editing flags. LateUpdate keeps the
 * widget at a constant on-screen size and aligns it with the local or world space setting.
 */
using UnityEngine;


public class Widget : MonoBehaviour
{
	[SerializeField] protected Transform m_transformX;
	[SerializeField] protected Transform m_transformY;
	[SerializeField] protected Transform m_transformZ;

	[SerializeField] protected Collider m_colliderX;
	[SerializeField] protected Collider m_colliderY;
	[SerializeField] protected Collider m_colliderZ;

	protected Axis m_axis;
	[SerializeField] private LayerMask m_layerMask;

	protected Vector2 m_mouseAxis;
	protected Vector2 m_mouseAxisStartMove;
	protected Vector2 m_mousePositionStart;
	protected Vector3 m_startPosition;

	protected Vector3 m_localScale = Vector3.one;
	[SerializeField] protected Material m_materialX;
	[SerializeField] protected Material m_materialY;
	[SerializeField] protected Material m_materialZ;

	protected Vector3 m_screenScale;
	protected Transform m_editingTransform;

	[SerializeField] protected InteractTool m_tool;

	void Update()
	{
		// Only the widget matching the active tool reacts, and only while no selection is in
		// progress and the tools are not locked.
		if (InteractTools.Active != m_tool || 
			RuntimeObjectSelection.IsSelecting || 
			InteractTools.Locked)
			return;

		if (RuntimeObjectSelection.ActiveObject)
		{
			m_editingTransform = RuntimeObjectSelection.ActiveObject.transform;
		}
		else
		{
			m_editingTransform = null;
		}

		// Get axis
		if (RuntimeSceneCameraController.SceneCamera.pixelRect.Contains(Input.mousePosition))
		{
			// A press inside the scene camera's viewport starts a drag only if the ray hits one of
			// this widget's axis colliders; any miss resets the axis and ends the transform.
			if (Input.GetMouseButtonDown(0))
			{
				InteractTools.SetUsingWidget(true);
				RaycastHit hit;
				if (Physics.Raycast(RuntimeSceneCameraController.SceneCamera.ScreenPointToRay(Input.mousePosition),
					out hit,
					10000f,
					m_layerMask))
				{
					if (SetAxisFromCollider(hit.collider, hit.point))
					{
						StartTransform();
					}
					else
					{
						m_axis = Axis.None;
						EndTransform();
					}
				}
				else
				{
					m_axis = Axis.None;
					EndTransform();
				}
			}
		}
		else if (Input.GetMouseButtonDown(0))
			m_axis = Axis.None;

		// Dragging continues only while the button is held and an axis was picked.
		if (Input.GetMouseButton(0) && m_axis != Axis.None)
		{
			InteractTools.SetUsingWidget(true);
			m_mouseAxis.x = Input.GetAxis("Mouse X");
			m_mouseAxis.y = Input.GetAxis("Mouse Y");
			DoTransform();
		}
		else if (m_editingTransform)
		{
			transform.position = m_editingTransform.position;
		}
		else
		{
			// With no drag and no active object, the widget hides itself; OnEnable snaps it back
			// to the object when it is shown again.
			gameObject.SetActive(false);
		}

		// Release always ends the edit, whether or not a drag was in progress.
		if (Input.GetMouseButtonUp(0))
		{
			InteractTools.SetUsingWidget(false);
			EndTransform();
		}

		// The highlight is refreshed every frame that passes the guard, so the picked axis shows
		// through the shader's _Selected property.
		SetAxisMaterial();
	}

	/// <summary>
	/// Free and two-axis values match no case, so the previous highlight stays as it was.
	/// </summary>
	protected virtual void SetAxisMaterial()
	{
		switch (m_axis)
		{
			case Axis.None:
				m_materialX.SetFloat("_Selected", 0);
				m_materialY.SetFloat("_Selected", 0);
				m_materialZ.SetFloat("_Selected", 0);
				break;
			case Axis.X:
				m_materialX.SetFloat("_Selected", 1);
				m_materialY.SetFloat("_Selected", 0);
				m_materialZ.SetFloat("_Selected", 0);
				break;
			case Axis.Y:
				m_materialX.SetFloat("_Selected", 0);
				m_materialY.SetFloat("_Selected", 1);
				m_materialZ.SetFloat("_Selected", 0);
				break;
			case Axis.Z:
				m_materialX.SetFloat("_Selected", 0);
				m_materialY.SetFloat("_Selected", 0);
				m_materialZ.SetFloat("_Selected", 1);
				break;
		}
	}

	/// <summary>
	/// Snaps position to the active object on activation, and takes its rotation only in Self
	/// space.
	/// </summary>
	protected virtual void OnEnable()
	{
		if (RuntimeObjectSelection.ActiveObject)
		{
			m_editingTransform = RuntimeObjectSelection.ActiveObject.transform;
			transform.position = m_editingTransform.position;

			if (InteractTools.Space == Space.Self)
				transform.rotation = m_editingTransform.rotation;
			else
				transform.rotation = Quaternion.identity;
		}
	}

	protected virtual void OnDisable()
	{
	}

	protected virtual void LateUpdate()
	{
		// Set scale
		m_screenScale = Vector3.one * RuntimeSceneCameraController.GetWorldScaleFromPixels(transform.position, 116.0f);
		transform.localScale = m_screenScale;

		// Set rotation
		if (InteractTools.Space == Space.Self && m_editingTransform)
			transform.rotation = m_editingTransform.rotation;
		else
			transform.rotation = Quaternion.identity;
	}

	/// <summary>
	/// Records the start mouse and widget positions that a drag is measured from; it runs before
	/// the first DoTransform of a drag.
	/// </summary>
	protected virtual void StartTransform()
	{
		for (int i = 0; i < RuntimeObjectSelection.SelectedObjects.Length; i++)
			RuntimeObjectSelection.SelectedObjects[i].TransformEditStart();

		InteractTools.SetUsingWidget(true);
		m_mouseAxisStartMove = m_mouseAxis;
		m_mousePositionStart = Input.mousePosition;
		m_startPosition = transform.position;
		InteractTools.EditingScene = true;
	}

	protected virtual void EndTransform()
	{
		for (int i = 0; i < RuntimeObjectSelection.SelectedObjects.Length; i++)
			RuntimeObjectSelection.SelectedObjects[i].TransformEditEnd();

		InteractTools.SetUsingWidget(false);
		InteractTools.EditingScene = false;
	}

	protected virtual void DoTransform()
	{
	
	}


	//
	//	Utilities
	public Vector3 GetAxisVector(Space space)
	{
		// Gives the world unit axis, or the editing object's matching local axis in Self space.
		// With no editing object, None, or a multi-axis value, it returns Vector3.zero, so Axis.Y
		// in Self space with nothing selected gives zero.
		switch (m_axis)
		{
			case Axis.X:
				if (space == Space.World)
					return Vector3.right;
				else if (m_editingTransform)
					return m_editingTransform.right;
				break;
			case Axis.Y:
				if (space == Space.World)
					return Vector3.up;
				else if (m_editingTransform)
					return m_editingTransform.up;
				break;
			case Axis.Z:
				if (space == Space.World)
					return Vector3.forward;
				else if (m_editingTransform)
					return m_editingTransform.forward;
				break;
		}

		return Vector3.zero;
	}

	/// <summary>
	/// Matches the hit collider by reference; a false result makes Update reset the axis and end
	/// the transform.
	/// </summary>
	protected virtual bool SetAxisFromCollider(Collider col, Vector3 hitpoint)
	{
		if (col == m_colliderX)
		{
			m_axis = Axis.X;
			return true;
		}
		else if (col == m_colliderY)
		{
			m_axis = Axis.Y;
			return true;
		}
		else if (col == m_colliderZ)
		{
			m_axis = Axis.Z;
			return true;
		}

		return false;
	}


	/// <summary>
	/// Deactivating the collider's object keeps raycasts from picking that axis, and the material's
	/// _Disabled flag is set to 1.
	/// </summary>
	protected virtual void SetAxisEnabled(Axis axis, bool state)
	{
		switch (axis)
		{
			case Axis.X:
				m_colliderX.gameObject.SetActive(state);
				m_materialX.SetFloat("_Disabled", state ? 0 : 1);
				break;
			case Axis.Y:
				m_colliderY.gameObject.SetActive(state);
				m_materialY.SetFloat("_Disabled", state ? 0 : 1);
				break;
			case Axis.Z:
				m_colliderZ.gameObject.SetActive(state);
				m_materialZ.SetFloat("_Disabled", state ? 0 : 1);
				break;
		}
	}
}
