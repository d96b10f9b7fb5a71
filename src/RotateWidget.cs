/*
 * Rotation gizmo for the current selection. Each frame it hides the axes whose rotation is locked
 * on the active object. It either copies the edited transform's rotation (Self space) or stays
 * world-aligned, and it sends every axis material a cut plane that faces the camera.
 * StartTransform stores each selected object's local rotation in an undo command. DoTransform then
 * turns mouse movement into a signed angle and rotates each selected object that is unlocked on
 * the chosen axis.
 */
using UnityEngine;

public class RotateWidget : Widget {
	private Vector2 m_startOffset;
	[SerializeField]
	private Collider m_middleCollider;

	protected override void LateUpdate() {
		base.LateUpdate();
		if(RuntimeObjectSelection.ActiveObject) {
			SetAxisEnabled(Axis.X, !RuntimeObjectSelection.ActiveObject.lockRotateX);
			SetAxisEnabled(Axis.Y, !RuntimeObjectSelection.ActiveObject.lockRotateY);
			SetAxisEnabled(Axis.Z, !RuntimeObjectSelection.ActiveObject.lockRotateZ);
		}
		if(m_editingTransform) {
			if(InteractTools.Space == Space.Self) {
				transform.rotation = m_editingTransform.rotation;
			} else {
				transform.rotation = Quaternion.identity;
			}
			// The plane passes through the widget centre and faces from the edited object toward
			// the camera. It is recomputed each frame, so it follows camera moves, and all three
			// materials get the same plane.
			Vector3 viewAxis = (RuntimeSceneCameraController.SceneCamera.transform.position - m_editingTransform.position).normalized;
			m_materialX.SetVector("_CutPlaneNormal",viewAxis);
			m_materialX.SetVector("_CutPlanePos",transform.position);
			m_materialY.SetVector("_CutPlaneNormal",viewAxis);
			m_materialY.SetVector("_CutPlanePos",transform.position);
			m_materialZ.SetVector("_CutPlaneNormal",viewAxis);
			m_materialZ.SetVector("_CutPlanePos",transform.position);
		}
	}

	protected override void StartTransform() {
		base.StartTransform();
		// This is the cursor's screen offset from the edited object's projected centre at drag
		// start. DoTransform reads only its signs, which tell which quadrant of the ring was
		// grabbed.
		m_startOffset = Input.mousePosition - RuntimeSceneCameraController.SceneCamera.WorldToScreenPoint(m_editingTransform.position);
		SelectableObject[] editedObjects = RuntimeObjectSelection.SelectedObjects;
		// Rotations are read before any DoTransform call changes them. The undo lambda writes them
		// back by index into this same editedObjects array.
		Quaternion[] previousRotations = new Quaternion[editedObjects.Length];
		for(int i = 0;i<previousRotations.Length;i++) { previousRotations[i] = editedObjects[i].transform.localRotation; }
		UndoManager.PushUndo(new UndoCommand(() => { for(int i = 0;i<previousRotations.Length;i++) { editedObjects[i].transform.localRotation = previousRotations[i]; } },"Rotate"));
	}

	protected override void DoTransform() {
		if(!m_editingTransform) { return; }
		float shiftAmount = 0.0f;
		switch(m_axis) {
			case Axis.X:
			// The mouse delta is taken along the ring tangent for the grabbed quadrant, then
			// flipped when the axis faces the camera. Example: m_mouseAxis=(-1,0),
			// m_startOffset=(30,20), dot>0 gives 2*(1+0)*1 = 2 degrees.
			shiftAmount = 2.0f * (-m_mouseAxis.x*Mathf.Sign(m_startOffset.y)+
				m_mouseAxis.y*Mathf.Sign(m_startOffset.x)) *
				Mathf.Sign(Vector3.Dot(RuntimeSceneCameraController.SceneCamera.transform.forward,InteractTools.Space == Space.World ? Vector3.right : m_editingTransform.right));
			break;
			case Axis.Y:
			shiftAmount = 2.0f * (-m_mouseAxis.x*Mathf.Sign(m_startOffset.y)+
				m_mouseAxis.y*Mathf.Sign(m_startOffset.x)) *
				Mathf.Sign(Vector3.Dot(RuntimeSceneCameraController.SceneCamera.transform.forward,InteractTools.Space == Space.World ? Vector3.up : m_editingTransform.up));
			break;
			case Axis.Z:
			shiftAmount = 2.0f * (-m_mouseAxis.x*Mathf.Sign(m_startOffset.y)+
				m_mouseAxis.y*Mathf.Sign(m_startOffset.x)) *
				Mathf.Sign(Vector3.Dot(RuntimeSceneCameraController.SceneCamera.transform.forward,InteractTools.Space == Space.World ? Vector3.forward : m_editingTransform.forward));
			break;
		}

		foreach(SelectableObject obj in RuntimeObjectSelection.SelectedObjects) {
			// Locks are checked per object, so a mixed selection rotates only the unlocked
			// objects.
			if(m_axis == Axis.X && obj.lockRotateX) { continue; }
			if(m_axis == Axis.Y && obj.lockRotateY) { continue; }
			if(m_axis == Axis.Z && obj.lockRotateZ) { continue; }
			// Transform.Rotate reads the axis in InteractTools.Space: the object's local frame in
			// Self mode, world otherwise.
			obj.transform.Rotate(GetAxisVector(Space.World),shiftAmount,InteractTools.Space);
		}
	}

	protected override bool SetAxisFromCollider(Collider col, Vector3 hitpoint) {
		// A hit counts only if it is nearer the camera than the collider's centre, which rejects
		// clicks on the ring's far half even when the base accepts them.
		return base.SetAxisFromCollider(col,hitpoint) && Vector3.Distance(RuntimeSceneCameraController.SceneCamera.transform.position,hitpoint) < Vector3.Distance(RuntimeSceneCameraController.SceneCamera.transform.position,col.transform.position);
	}
}
