/*
 * Bounds-resizing gizmo with a handle on both sides of each axis. The base X/Y/Z transforms are
 * the positive handles; this class adds the negative ones. LateUpdate aligns the widget to the
 * edited transform, places all six handles on the faces of the active object's bounds, and sizes
 * them from a 16-pixel world scale. SetAxisFromCollider records which side was grabbed.
 * DoTransform turns mouse movement into a bounds change on the active object and tells it whether
 * the negative side moved. Undo restores each selected object's full serialized state.
 */
using UnityEngine;

public class ScaleBoundsWidget : Widget {

	[SerializeField]
	private Transform m_transformNegativeX;
	[SerializeField]
	private Transform m_transformNegativeY;
	[SerializeField]
	private Transform m_transformNegativeZ;

	[SerializeField]
	protected Collider m_colliderNegativeX;
	[SerializeField]
	protected Collider m_colliderNegativeY;
	[SerializeField]
	protected Collider m_colliderNegativeZ;

	/// <summary>
	/// Set by SetAxisFromCollider. DoTransform uses it to flip the drag sign and passes it to
	/// ScaleBounds, and SetAxisMaterial uses it to choose which side to highlight.
	/// </summary>
	[SerializeField]
	private bool m_usingNegativeHandle;

	[SerializeField]
	private Material m_materialNegativeX;
	[SerializeField]
	private Material m_materialNegativeY;
	[SerializeField]
	private Material m_materialNegativeZ;

	protected override void StartTransform() {
		base.StartTransform();
		// m_localScale is reset here and in EndTransform, so each drag accumulates from one.
		m_localScale = Vector3.one;
		SelectableObject[] editedObjects = RuntimeObjectSelection.SelectedObjects;
		SerializableObjectData[] previousStates = new SerializableObjectData[editedObjects.Length];
		// Each selected object needs a SerializableObject component, or this snapshot fails before
		// the undo is pushed.
		for(int i = 0;i<previousStates.Length;i++) { previousStates[i] = editedObjects[i].GetComponent<SerializableObject>().GetSerializedData(); }
		// Undo goes through Deserialize, so it reverts everything in the serialized data, not only
		// one transform field.
		UndoManager.PushUndo(new UndoCommand(() => { for(int i = 0;i<previousStates.Length;i++) { editedObjects[i].GetComponent<SerializableObject>().Deserialize(previousStates[i]); } },"Scale Bounds"));
	}

	protected override void DoTransform() {
		// Only the active object is resized, even though the undo snapshot covers every selected
		// object.
		if(!RuntimeObjectSelection.ActiveObject) { return; }
		float shiftAmount = 0.0f;
		switch(m_axis) {
			case Axis.X:
			// The screen-space mouse delta is rotated into world space by the camera and projected
			// on the widget axis. Example: identity camera, m_mouseAxis=(4,0), right=(1,0,0) gives
			// 0.125*4 = 0.5, or -0.5 from a negative handle.
			shiftAmount = 0.125f * Vector3.Dot(RuntimeSceneCameraController.SceneCamera.transform.rotation * new Vector3(m_mouseAxis.x,m_mouseAxis.y,0.0f),transform.right) * (m_usingNegativeHandle ? -1: 1);
			m_localScale += Vector3.right * shiftAmount;
			RuntimeObjectSelection.ActiveObject.ScaleBounds(new Vector3(shiftAmount,0.0f,0.0f),m_usingNegativeHandle);
			break;
			case Axis.Y:
			shiftAmount = 0.125f * Vector3.Dot(RuntimeSceneCameraController.SceneCamera.transform.rotation * new Vector3(m_mouseAxis.x,m_mouseAxis.y,0.0f),transform.up) * (m_usingNegativeHandle ? -1 : 1);
			m_localScale += Vector3.up * shiftAmount;
			RuntimeObjectSelection.ActiveObject.ScaleBounds(new Vector3(0.0f,shiftAmount,0.0f),m_usingNegativeHandle);
			break;
			case Axis.Z:
			shiftAmount = 0.125f * Vector3.Dot(RuntimeSceneCameraController.SceneCamera.transform.rotation * new Vector3(m_mouseAxis.x,m_mouseAxis.y,0.0f),transform.forward) * (m_usingNegativeHandle ? -1 : 1);
			m_localScale += Vector3.forward * shiftAmount;
			RuntimeObjectSelection.ActiveObject.ScaleBounds(new Vector3(0.0f,0.0f,shiftAmount),m_usingNegativeHandle);
			break;
		}
	}

	protected override void EndTransform() {
		base.EndTransform();
		m_localScale = Vector3.one;
	}

	protected override void LateUpdate() {
		// Handles are sized from the world length that 16 pixels covers at the widget position.
		m_screenScale = Vector3.one * RuntimeSceneCameraController.GetWorldScaleFromPixels(transform.position,16.0f);
		if(m_editingTransform) {
			// The widget always follows the edited transform's rotation here, whatever
			// InteractTools.Space is.
			transform.rotation = m_editingTransform.rotation;

			if(RuntimeObjectSelection.ActiveObject) {
				Vector3 bounds = RuntimeObjectSelection.ActiveObject.GetBoundsSize();
				Vector3 pos = RuntimeObjectSelection.ActiveObject.GetBoundsCenter();

				// Handles sit at half the bounds size on each side of the bounds centre. Example:
				// centre (0,0,0), right=(1,0,0), bounds.x=4 puts X at (2,0,0) and negative X at
				// (-2,0,0).
				m_transformX.position = pos + m_editingTransform.right/2.0f*bounds.x;
				m_transformY.position = pos + m_editingTransform.up/2.0f*bounds.y;
				m_transformZ.position = pos + m_editingTransform.forward/2.0f*bounds.z;
				
				m_transformNegativeX.position = pos - m_editingTransform.right/2.0f*bounds.x;
				m_transformNegativeY.position = pos - m_editingTransform.up/2.0f*bounds.y;
				m_transformNegativeZ.position = pos - m_editingTransform.forward/2.0f*bounds.z;

				m_transformX.localScale = m_screenScale;
				m_transformY.localScale = m_screenScale;
				m_transformZ.localScale = m_screenScale;

				m_transformNegativeX.localScale = m_screenScale;
				m_transformNegativeY.localScale = m_screenScale;
				m_transformNegativeZ.localScale = m_screenScale;
			}
		}
		if(RuntimeObjectSelection.ActiveObject) {
			// Through the override below, a lock hides both handles of that axis.
			SetAxisEnabled(Axis.X, !RuntimeObjectSelection.ActiveObject.lockBoundsX);
			SetAxisEnabled(Axis.Y, !RuntimeObjectSelection.ActiveObject.lockBoundsY);
			SetAxisEnabled(Axis.Z, !RuntimeObjectSelection.ActiveObject.lockBoundsZ);
		}
	}

	protected override void OnEnable() {
		base.OnEnable();
		if(m_editingTransform) {
			// Aligns at once on enable instead of waiting for the first LateUpdate.
			transform.rotation = m_editingTransform.rotation;
		}
	}

	protected override void SetAxisMaterial() {
		base.SetAxisMaterial();
		switch(m_axis) {
			case Axis.X:
			// When the negative handle is grabbed, the positive material is cleared after the base
			// call, so only the grabbed side shows as selected. The other two negative materials
			// are cleared in every axis case.
			if(m_usingNegativeHandle) {
				m_materialNegativeX.SetFloat("_Selected",1.0f);
				m_materialX.SetFloat("_Selected",0.0f);
			} else {
				m_materialNegativeX.SetFloat("_Selected",0.0f);
			}
			m_materialNegativeY.SetFloat("_Selected",0.0f);
			m_materialNegativeZ.SetFloat("_Selected",0.0f);
			break;
			case Axis.Y:
			if(m_usingNegativeHandle) {
				m_materialNegativeY.SetFloat("_Selected",1.0f);
				m_materialY.SetFloat("_Selected",0.0f);
			} else {
				m_materialNegativeY.SetFloat("_Selected",0.0f);
			}
			m_materialNegativeX.SetFloat("_Selected",0.0f);
			m_materialNegativeZ.SetFloat("_Selected",0.0f);
			break;
			case Axis.Z:
			if(m_usingNegativeHandle) {
				m_materialNegativeZ.SetFloat("_Selected",1.0f);
				m_materialZ.SetFloat("_Selected",0.0f);
			} else {
				m_materialNegativeZ.SetFloat("_Selected",0.0f);
			}
			m_materialNegativeX.SetFloat("_Selected",0.0f);
			m_materialNegativeY.SetFloat("_Selected",0.0f);
			break;
			case Axis.None:
			m_materialNegativeX.SetFloat("_Selected",0.0f);
			m_materialNegativeY.SetFloat("_Selected",0.0f);
			m_materialNegativeZ.SetFloat("_Selected",0.0f);
			break;
		}
	}

	/// <summary>
	/// Activates or deactivates the positive and negative handle objects of an axis together.
	/// </summary>
	protected override void SetAxisEnabled(Axis axis,bool state) {
		base.SetAxisEnabled(axis,state);
		switch(axis) {
			case Axis.X:
			m_transformX.gameObject.SetActive(state);
			m_transformNegativeX.gameObject.SetActive(state);
			break;
			case Axis.Y:
			m_transformY.gameObject.SetActive(state);
			m_transformNegativeY.gameObject.SetActive(state);
			break;
			case Axis.Z:
			m_transformZ.gameObject.SetActive(state);
			m_transformNegativeZ.gameObject.SetActive(state);
			break;
		}
	}

	protected override bool SetAxisFromCollider(Collider col,Vector3 hitpoint) {
		// Negative colliders are checked first and set the flag. Any other collider clears it and
		// defers to the base.
		if(col == m_colliderNegativeX) {
			m_axis = Axis.X;
			m_usingNegativeHandle = true;
			return true;
		} else if(col == m_colliderNegativeY) {
			m_axis = Axis.Y;
			m_usingNegativeHandle = true;
			return true;
		} else if(col == m_colliderNegativeZ) {
			m_axis = Axis.Z;
			m_usingNegativeHandle = true;
			return true;
		}
		m_usingNegativeHandle = false;
		return base.SetAxisFromCollider(col,hitpoint);
	}
}
