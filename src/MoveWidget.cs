/*
 * A translation gizmo that moves every selected object by the same offset as the gizmo, either
 * along one axis or within one of three planes. A drag starts with StartTransform, which pushes
 * one undo step that restores the positions the selection had at that moment; DoTransform then
 * computes the offset for each frame. Single-axis drags scale the mouse movement by the camera's
 * focus distance, while plane drags cast a ray from the cursor onto a plane through the gizmo.
 * LateUpdate disables axes that the active object locks and mirrors the plane handles toward the
 * camera. SetAxisFromCollider and SetAxisMaterial add the plane handles to the base widget's axis
 * picking and highlighting.
 */
using UnityEngine;

public class MoveWidget : Widget {
	[SerializeField]
	private Transform m_transformXY;
	[SerializeField]
	private Transform m_transformXZ;
	[SerializeField]
	private Transform m_transformYZ;

	[SerializeField]
	private Collider m_colliderXY;
	[SerializeField]
	private Collider m_colliderXZ;
	[SerializeField]
	private Collider m_colliderYZ;

	[SerializeField]
	private Material m_materialXY;
	[SerializeField]
	private Material m_materialXZ;
	[SerializeField]
	private Material m_materialYZ;

	/// <summary>
	/// Multiplied with 0.1 and the camera's focus distance for single-axis drags, so the same mouse
	/// movement moves further when the camera focuses further away.
	/// </summary>
	private static float moveSensitivity = 0.175f;

	protected override void StartTransform() {
		base.StartTransform();

		// The closure captures the selection array and the start positions, so undo restores
		// exactly these objects, by index, even if the selection changes later.
		var editedObjects = RuntimeObjectSelection.SelectedObjects;
		var previousPositions = new Vector3[editedObjects.Length];
		for (int i = 0; i < previousPositions.Length; i++) {
			previousPositions[i] = editedObjects[i].transform.position;
		}
		
		UndoManager.PushUndo(new UndoCommand(() => {	// Undo closure
			for (int i = 0; i < previousPositions.Length; i++) {
				editedObjects[i].transform.position = previousPositions[i];
			}
		}, "Move"));
	}

	protected override void DoTransform() {
		float amount = 0;
		Vector3 deltaPosition = Vector3.zero;

		if (m_axis == Axis.X) {
			// The mouse axis is rotated from camera space into world space and projected on the
			// gizmo's axis. Example: focus distance 10 and a projection of 4 give 10 × 0.1 × 0.175
			// × 4 = 0.7 units.
			amount = RuntimeSceneCameraController.FocusDistance * 0.1f * moveSensitivity * Vector3.Dot(RuntimeSceneCameraController.SceneCamera.transform.rotation * new Vector3(m_mouseAxis.x, m_mouseAxis.y,0), transform.right);
			deltaPosition = transform.right * amount;
		}
		
		if (m_axis == Axis.Y) {
			amount = RuntimeSceneCameraController.FocusDistance * 0.1f * moveSensitivity * Vector3.Dot(RuntimeSceneCameraController.SceneCamera.transform.rotation * new Vector3(m_mouseAxis.x, m_mouseAxis.y, 0), transform.up);
			deltaPosition = transform.up * amount;
		}
		
		if (m_axis == Axis.Z) {
			amount = RuntimeSceneCameraController.FocusDistance * 0.1f * moveSensitivity * Vector3.Dot(RuntimeSceneCameraController.SceneCamera.transform.rotation * new Vector3(m_mouseAxis.x, m_mouseAxis.y, 0), transform.forward);
			deltaPosition = transform.forward * amount;
		}

		if (m_axis == Axis.XZ) {
			// Shifting the cursor by the gap between the gizmo's screen point and the mouse
			// position at drag start keeps the grabbed point under the cursor, so the gizmo centre
			// doesn't jump to it.
			var ray = RuntimeSceneCameraController.SceneCamera.ScreenPointToRay(Input.mousePosition + (RuntimeSceneCameraController.SceneCamera.WorldToScreenPoint(m_startPosition) - new Vector3(m_mousePositionStart.x, m_mousePositionStart.y, 0)));
			
			Vector3 worldPosition = Vector3.zero;
			// The plane passes through the gizmo, with the gizmo's up or world up as its normal;
			// the second value is the negated dot of position and normal, which in world space is
			// just minus the y coordinate. If the ray misses, the offset stays zero and nothing
			// moves.
			if (Geometry.PlaneRayIntersect(ray, InteractTools.Space == Space.Self ? transform.up : Vector3.up, InteractTools.Space == Space.Self ? Vector3.Dot(transform.position, -transform.up) : - transform.position.y, out worldPosition)) {
				deltaPosition = worldPosition - transform.position;
			}
		}
		
		if (m_axis == Axis.XY) {
			var ray = RuntimeSceneCameraController.SceneCamera.ScreenPointToRay(Input.mousePosition + (RuntimeSceneCameraController.SceneCamera.WorldToScreenPoint(m_startPosition) - new Vector3(m_mousePositionStart.x, m_mousePositionStart.y, 0)));
			
			Vector3 worldPosition = Vector3.zero;
			// Same as the XZ case, with forward as the normal.
			if (Geometry.PlaneRayIntersect(ray, InteractTools.Space == Space.Self ? transform.forward : Vector3.forward, InteractTools.Space == Space.Self ? Vector3.Dot(transform.position, -transform.forward) : - transform.position.z, out worldPosition)) {
				deltaPosition = worldPosition - transform.position;
			}
		}

		if (m_axis == Axis.YZ) {
			var ray = RuntimeSceneCameraController.SceneCamera.ScreenPointToRay(Input.mousePosition + (RuntimeSceneCameraController.SceneCamera.WorldToScreenPoint(m_startPosition) - new Vector3(m_mousePositionStart.x, m_mousePositionStart.y, 0)));
			
			Vector3 worldPosition = Vector3.zero;
			if (Geometry.PlaneRayIntersect(ray, InteractTools.Space == Space.Self ? transform.right : Vector3.right, InteractTools.Space == Space.Self ? Vector3.Dot(transform.position, -transform.right) : - transform.position.x, out worldPosition)) {
				deltaPosition = worldPosition - transform.position;
			}
		}

		// Move the objects by this amount:
		foreach (SelectableObject selectedObject in RuntimeObjectSelection.SelectedObjects) {
			// Lock flags are only checked for single-axis drags; plane drags move every selected
			// object.
			if (m_axis == Axis.X && selectedObject.lockTranslateX) continue;
			if (m_axis == Axis.Y && selectedObject.lockTranslateY) continue;
			if (m_axis == Axis.Z && selectedObject.lockTranslateZ) continue;
			selectedObject.transform.position += deltaPosition;
		}

		// Move the gizmo by this amount:
		transform.position += deltaPosition;
	}

	protected override void LateUpdate() {
		base.LateUpdate();
		// Axis availability follows only the active object's locks, not those of every selected
		// object.
		if (RuntimeObjectSelection.ActiveObject) {
			SetAxisEnabled(Axis.X, !RuntimeObjectSelection.ActiveObject.lockTranslateX);
			SetAxisEnabled(Axis.Y, !RuntimeObjectSelection.ActiveObject.lockTranslateY);
			SetAxisEnabled(Axis.Z, !RuntimeObjectSelection.ActiveObject.lockTranslateZ);
		}

		// The sign of each plane handle's scale matches the side of the gizmo the camera is on;
		// with the camera on the gizmo's −X side, the XZ and XY handles get x scale −1 and flip
		// toward it.
		Vector3 cameraDirection = (RuntimeSceneCameraController.SceneCamera.transform.position - transform.position).normalized;

		m_transformXZ.localScale = new Vector3(Mathf.Sign(Vector3.Dot(cameraDirection, transform.right)),
		                                       1,
		                                       Mathf.Sign(Vector3.Dot(cameraDirection, transform.forward)));

		m_transformXY.localScale = new Vector3(Mathf.Sign(Vector3.Dot(cameraDirection, transform.right)),
		                                       Mathf.Sign(Vector3.Dot(cameraDirection, transform.up)),
		              1);

		m_transformYZ.localScale = new Vector3(1,
		                                       Mathf.Sign(Vector3.Dot(cameraDirection, transform.up)),
		                                       Mathf.Sign(Vector3.Dot(cameraDirection, transform.forward)));
	}

	protected override bool SetAxisFromCollider(Collider col, Vector3 hitpoint) {
		// Plane colliders are tested first; any other collider goes to the base widget.
		if (col == m_colliderXY) {
			m_axis = Axis.XY;
			return true;
		}
		
		if (col == m_colliderXZ) {
			m_axis = Axis.XZ;
			return true;
		}
		
		if (col == m_colliderYZ) {
			m_axis = Axis.YZ;
			return true;
		}

		return base.SetAxisFromCollider(col, hitpoint);
	}

	protected override void SetAxisMaterial() {
		base.SetAxisMaterial();

		switch (m_axis) {
		// With no axis or a single axis selected, only the plane materials are cleared here; the
		// axis materials are left to the base method.
		case Axis.None:
		case Axis.X:
		case Axis.Y:
		case Axis.Z:
			m_materialXY.SetFloat("_Selected", 0);
			m_materialXZ.SetFloat("_Selected", 0);
			m_materialYZ.SetFloat("_Selected", 0);
			break;

		case Axis.XY:
			m_materialX.SetFloat("_Selected", 0);
			m_materialY.SetFloat("_Selected", 0);
			m_materialZ.SetFloat("_Selected", 0);
			m_materialXY.SetFloat("_Selected", 1);
			m_materialXZ.SetFloat("_Selected", 0);
			m_materialYZ.SetFloat("_Selected", 0);
			break;

		case Axis.XZ:
			m_materialX.SetFloat("_Selected", 0);
			m_materialY.SetFloat("_Selected", 0);
			m_materialZ.SetFloat("_Selected", 0);
			m_materialXY.SetFloat("_Selected", 0);
			m_materialXZ.SetFloat("_Selected", 1);
			m_materialYZ.SetFloat("_Selected", 0);
			break;

		case Axis.YZ:
			m_materialX.SetFloat("_Selected", 0);
			m_materialY.SetFloat("_Selected", 0);
			m_materialZ.SetFloat("_Selected", 0);
			m_materialXY.SetFloat("_Selected", 0);
			m_materialXZ.SetFloat("_Selected", 0);
			m_materialYZ.SetFloat("_Selected", 1);
			break;
		}
	}
}
