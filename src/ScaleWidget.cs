/*
 * Scale gizmo with a tip handle per axis, a centre handle for uniform scaling, and axis lines
 * drawn as Vectrosity VectorLines. m_localScale holds the drag accumulated since StartTransform.
 * LateUpdate uses it to move the tips, their colliders and the line parent, so the gizmo stretches
 * while dragging. StartTransform stores every selected object's localScale for undo. DoTransform
 * adds the drag to each object's localScale on its unlocked axes, and EndTransform resets
 * m_localScale to one.
 */
using UnityEngine;
using Vectrosity;

public class ScaleWidget : Widget {

	/// <summary>
	/// These serialized references are replaced by new lines in Awake.
	/// </summary>
	[SerializeField]
	private VectorLine m_axisLineX;
	[SerializeField]
	private VectorLine m_axisLineY;
	[SerializeField]
	private VectorLine m_axisLineZ;

	[SerializeField]
	private Transform m_transformAllAxis;
	[SerializeField]
	private Material m_materialAllAxis;
	[SerializeField]
	private Collider m_colliderAllAxis;

	/// <summary>
	/// Tip colliders are matched before the base check and select the same axes as the base
	/// colliders.
	/// </summary>
	[SerializeField]
	private Collider m_colliderEndX;
	[SerializeField]
	private Collider m_colliderEndY;
	[SerializeField]
	private Collider m_colliderEndZ;

	[SerializeField]
	private Material m_lineMatX;
	[SerializeField]
	private Material m_lineMatY;
	[SerializeField]
	private Material m_lineMatZ;

	[SerializeField]
	private Transform m_linesParent;

	void Awake() {
		// Each line runs from the widget position at Awake to a unit axis point. Lines are drawn
		// relative to m_linesParent, whose scale stretches them. LayerMask.NameToLayer returns -1
		// if no layer is named Widgets.
		m_axisLineX = new VectorLine("ScaleAxisX",new Vector3[2] {transform.position,Vector3.right},m_lineMatX,1.5f);
		m_axisLineX.layer = LayerMask.NameToLayer("Widgets");
		m_axisLineY = new VectorLine("ScaleAxisY",new Vector3[2] { transform.position,Vector3.up },m_lineMatY,1.5f);
		m_axisLineY.layer = LayerMask.NameToLayer("Widgets");
		m_axisLineZ = new VectorLine("ScaleAxisZ",new Vector3[2] { transform.position,Vector3.forward },m_lineMatZ,1.5f);
		m_axisLineZ.layer = LayerMask.NameToLayer("Widgets");
	}

	protected override void StartTransform() {
		base.StartTransform();
		m_localScale = Vector3.one;
		SelectableObject[] editedObjects = RuntimeObjectSelection.SelectedObjects;
		Vector3[] previousScales = new Vector3[editedObjects.Length];
		// Scales are read before any DoTransform call. Undo writes them back by index into this
		// editedObjects array.
		for(int i = 0;i<previousScales.Length;i++) { previousScales[i] = editedObjects[i].transform.localScale; }
		UndoManager.PushUndo(new UndoCommand(() => { for(int i = 0;i<previousScales.Length;i++) { editedObjects[i].transform.localScale = previousScales[i]; } },"Scale"));
	}

	protected override void DoTransform() {
		float shiftAmount = 0.0f;
		SelectableObject[] editedObjects = RuntimeObjectSelection.SelectedObjects;
		switch(m_axis) {
			case Axis.X:
			// Example: identity camera, m_mouseAxis=(2,0), right=(1,0,0) gives 0.25*2 = 0.5. That
			// is added, not multiplied, so an x scale of 3 becomes 3.5.
			shiftAmount = 0.25f * Vector3.Dot(RuntimeSceneCameraController.SceneCamera.transform.rotation * new Vector3(m_mouseAxis.x,m_mouseAxis.y,0.0f), transform.right);
			m_localScale += Vector3.right * shiftAmount;
			for(int i = 0;i<editedObjects.Length;i++) {
				SelectableObject obj = editedObjects[i];
				// A locked object keeps its x scale, but m_localScale above still grows, so the
				// gizmo stretches regardless.
				obj.transform.localScale = new Vector3(obj.transform.localScale.x+(obj.lockScaleX ? 0 : shiftAmount),obj.transform.localScale.y,obj.transform.localScale.z);
			}
			break;
			case Axis.Y:
			shiftAmount = 0.25f * Vector3.Dot(RuntimeSceneCameraController.SceneCamera.transform.rotation * new Vector3(m_mouseAxis.x,m_mouseAxis.y,0.0f),transform.up);
			m_localScale += Vector3.up * shiftAmount;
			for(int i = 0;i<editedObjects.Length;i++) {
				SelectableObject obj = editedObjects[i];
				obj.transform.localScale = new Vector3(obj.transform.localScale.x,obj.transform.localScale.y+(obj.lockScaleY ? 0 : shiftAmount),obj.transform.localScale.z);
			}
			break;
			case Axis.Z:
			shiftAmount = 0.25f * Vector3.Dot(RuntimeSceneCameraController.SceneCamera.transform.rotation * new Vector3(m_mouseAxis.x,m_mouseAxis.y,0.0f),transform.forward);
			m_localScale += Vector3.forward * shiftAmount;
			for(int i = 0;i<editedObjects.Length;i++) {
				SelectableObject obj = editedObjects[i];
				obj.transform.localScale = new Vector3(obj.transform.localScale.x,obj.transform.localScale.y,obj.transform.localScale.z+(obj.lockScaleZ ? 0 : shiftAmount));
			}
			break;
			case Axis.Free:
			// Uniform mode ignores the camera and sums the raw mouse axes. Example: (1,2) gives
			// 0.75 added to each unlocked axis.
			shiftAmount = 0.25f * (m_mouseAxis.x+m_mouseAxis.y);
			m_localScale += Vector3.one * shiftAmount;
			for(int i = 0;i<editedObjects.Length;i++) {
				SelectableObject obj = editedObjects[i];
				obj.transform.localScale = new Vector3(obj.transform.localScale.x+(obj.lockScaleX ? 0 : shiftAmount),obj.transform.localScale.y+(obj.lockScaleY ? 0 : shiftAmount),obj.transform.localScale.z+(obj.lockScaleZ ? 0 : shiftAmount));
			}
			break;
		}
	}

	protected override void EndTransform() {
		base.EndTransform();
		m_localScale = Vector3.one;
	}

	protected override void LateUpdate() {
		base.LateUpdate();
		if(m_editingTransform) {
			transform.rotation = m_editingTransform.rotation;
		}

		// Each tip moves to its accumulated scale along its axis. Its collider is centred halfway
		// between tip and widget at a fixed scale of (1,1,6). Example: m_localScale.x=1.5 puts the
		// X tip at local (1.5,0,0).
		m_transformX.localPosition = Vector3.right * m_localScale.x;
		m_colliderX.transform.position = (m_transformX.position + transform.position)/2.0f;
		m_colliderX.transform.localScale = new Vector3(1.0f,1.0f,6.0f);
		m_transformY.localPosition = Vector3.up * m_localScale.y;
		m_colliderY.transform.position = (m_transformY.position + transform.position)/2.0f;
		m_colliderY.transform.localScale = new Vector3(1.0f,1.0f,6.0f);
		m_transformZ.localPosition = Vector3.forward * m_localScale.z;
		m_colliderZ.transform.position = (m_transformZ.position + transform.position)/2.0f;
		m_colliderZ.transform.localScale = new Vector3(1.0f,1.0f,6.0f);
		// Scaling the parent stretches the unit-length lines to reach the moved tips.
		m_linesParent.localScale = m_localScale;
		m_axisLineX.Draw3D(m_linesParent);
		m_axisLineY.Draw3D(m_linesParent);
		m_axisLineZ.Draw3D(m_linesParent);
		if(RuntimeObjectSelection.ActiveObject) {
			SetAxisEnabled(Axis.X,!RuntimeObjectSelection.ActiveObject.lockScaleX);
			SetAxisEnabled(Axis.Y,!RuntimeObjectSelection.ActiveObject.lockScaleY);
			SetAxisEnabled(Axis.Z,!RuntimeObjectSelection.ActiveObject.lockScaleZ);
			// Uniform scaling stays enabled only while none of the three axes is locked on the
			// active object.
			SetAxisEnabled(Axis.Free,!RuntimeObjectSelection.ActiveObject.lockScaleX && !RuntimeObjectSelection.ActiveObject.lockScaleY && !RuntimeObjectSelection.ActiveObject.lockScaleZ);
		}
	}

	protected override void OnEnable() {
		base.OnEnable();
		if(m_editingTransform) {
			transform.rotation = m_editingTransform.rotation;
		}
		// Line visibility follows the widget: on here, off in OnDisable.
		m_axisLineX.active = true;
		m_axisLineY.active = true;
		m_axisLineZ.active = true;
	}

	protected override void SetAxisMaterial() {
		base.SetAxisMaterial();
		switch(m_axis) {
			case Axis.None:
			m_lineMatX.SetFloat("_Selected",0.0f);
			m_lineMatY.SetFloat("_Selected",0.0f);
			m_lineMatZ.SetFloat("_Selected",0.0f);
			m_materialAllAxis.SetFloat("_Selected",0.0f);
			break;
			case Axis.X:
			m_lineMatX.SetFloat("_Selected",1.0f);
			m_lineMatY.SetFloat("_Selected",0.0f);
			m_lineMatZ.SetFloat("_Selected",0.0f);
			m_materialAllAxis.SetFloat("_Selected",0.0f);
			break;
			case Axis.Y:
			m_lineMatX.SetFloat("_Selected",0.0f);
			m_lineMatY.SetFloat("_Selected",1.0f);
			m_lineMatZ.SetFloat("_Selected",0.0f);
			m_materialAllAxis.SetFloat("_Selected",0.0f);
			break;
			case Axis.Z:
			m_lineMatX.SetFloat("_Selected",0.0f);
			m_lineMatY.SetFloat("_Selected",0.0f);
			m_lineMatZ.SetFloat("_Selected",1.0f);
			m_materialAllAxis.SetFloat("_Selected",0.0f);
			break;
			// Uniform selection also clears the three base axis materials, so only the centre
			// handle shows as selected.
			case Axis.Free:
			m_lineMatX.SetFloat("_Selected",0.0f);
			m_lineMatY.SetFloat("_Selected",0.0f);
			m_lineMatZ.SetFloat("_Selected",0.0f);
			m_materialX.SetFloat("_Selected",0.0f);
			m_materialY.SetFloat("_Selected",0.0f);
			m_materialZ.SetFloat("_Selected",0.0f);
			m_materialAllAxis.SetFloat("_Selected",1.0f);
			break;
		}
	}

	protected override void SetAxisEnabled(Axis axis,bool state) {
		base.SetAxisEnabled(axis,state);
		switch(axis) {
			case Axis.X:
			// Disabling here only changes a _Disabled float on the material; the line objects stay
			// active.
			m_lineMatX.SetFloat("_Disabled",state ? 0 : 1);
			break;
			case Axis.Y:
			m_lineMatY.SetFloat("_Disabled",state ? 0 : 1);
			break;
			case Axis.Z:
			m_lineMatZ.SetFloat("_Disabled",state ? 0 : 1);
			break;
			case Axis.Free:
			m_materialAllAxis.SetFloat("_Disabled",state ? 0 : 1);
			break;
		}
	}

	protected override void OnDisable() {
		base.OnDisable();
		m_axisLineX.active = false;
		m_axisLineY.active = false;
		m_axisLineZ.active = false;
	}

	protected override bool SetAxisFromCollider(Collider col,Vector3 hitpoint) {
		// The centre and tip colliders take priority, and anything else falls back to the base
		// mapping.
		if(col == m_colliderAllAxis) {
			m_axis = Axis.Free;
			return true;
		} else if(col == m_colliderEndX) {
			m_axis = Axis.X;
			return true;
		} else if(col == m_colliderEndY) {
			m_axis = Axis.Y;
			return true;
		} else if(col == m_colliderEndZ) {
			m_axis = Axis.Z;
			return true;
		}
		return base.SetAxisFromCollider(col,hitpoint);
	}
}
