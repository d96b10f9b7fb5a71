/*
 * Draws editable position, rotation and scale fields for a transform in local space. Each axis is
 * disabled outside the main window or when the object's SelectableObject locks that axis. New
 * values are written back to the transform only when at least one component differs.
 */
using UnityEngine;

public class TransformInspector
{
	public static void DrawInspector(Transform transform)
	{
		// Each axis below reads a lock flag from this component, so the transform's object must
		// carry a SelectableObject.
		bool enableAll = FlowApplication.LayoutManager.ActiveWindow == LayoutManager.ActiveWindowTypes.Main;
		SelectableObject so = transform.GetComponent<SelectableObject>();

		GUILayout.BeginVertical(string.Empty
			, "InspectorSectionBox"
			, GUILayout.ExpandWidth(false));

		GUILayout.Label("Position");
		GUILayout.BeginHorizontal();
		{
			// Each axis combines the window check with its own lock. Locking only Y, for example,
			// leaves X and Z editable.
			GUI.enabled = enableAll && !so.lockTranslateX;
			float positionX = Inspector.EditorFloatField("X", string.Empty, transform.localPosition.x, true);
			GUI.enabled = enableAll && !so.lockTranslateY;
			float positionY = Inspector.EditorFloatField("Y", string.Empty, transform.localPosition.y, true);
			GUI.enabled = enableAll && !so.lockTranslateZ;
			float positionZ = Inspector.EditorFloatField("Z", string.Empty, transform.localPosition.z, true);

			// Writing back only on a difference keeps an untouched pass from assigning the
			// transform.
			if (transform.localPosition.x != positionX ||
					transform.localPosition.y != positionY ||
					transform.localPosition.z != positionZ)
			{
				transform.localPosition = new Vector3(positionX, positionY, positionZ);
			}
		}
		GUILayout.EndHorizontal();

		GUILayout.Label("Rotation");
		GUILayout.BeginHorizontal();
		{
			GUI.enabled = enableAll && !so.lockRotateX;
			// Euler angles are recomputed from the quaternion on each pass, and Unity reports them
			// in the range 0 to 360. Typing -90 is therefore shown as 270 on the next pass.
			float rotationX = Inspector.EditorFloatField("X", string.Empty, transform.localRotation.eulerAngles.x, true);
			GUI.enabled = enableAll && !so.lockRotateY;
			float rotationY = Inspector.EditorFloatField("Y", string.Empty, transform.localRotation.eulerAngles.y, true);
			GUI.enabled = enableAll && !so.lockRotateZ;
			float rotationZ = Inspector.EditorFloatField("Z", string.Empty, transform.localRotation.eulerAngles.z, true);

			if (transform.localRotation.eulerAngles.x != rotationX ||
					transform.localRotation.eulerAngles.y != rotationY ||
					transform.localRotation.eulerAngles.z != rotationZ)
			{
				// The three angles are rebuilt into a quaternion with Quaternion.Euler rather than
				// being assigned as separate components.
				transform.localRotation = Quaternion.Euler(rotationX, rotationY, rotationZ);
			}
		}
		GUILayout.EndHorizontal();

		GUILayout.Label("Scale");
		GUILayout.BeginHorizontal();
		{
			GUI.enabled = enableAll && !so.lockScaleX;
			float scaleX = Inspector.EditorFloatField("X", string.Empty, transform.localScale.x, true);
			GUI.enabled = enableAll && !so.lockScaleY;
			float scaleY = Inspector.EditorFloatField("Y", string.Empty, transform.localScale.y, true);
			GUI.enabled = enableAll && !so.lockScaleZ;
			float scaleZ = Inspector.EditorFloatField("Z", string.Empty, transform.localScale.z, true);

			if (transform.localScale.x != scaleX ||
					transform.localScale.y != scaleY ||
					transform.localScale.z != scaleZ)
			{
				transform.localScale = new Vector3(scaleX, scaleY, scaleZ);
			}
		}
		GUILayout.EndHorizontal();
		// GUI.enabled is left at the window state, not the last axis lock, so later controls drawn
		// by the caller do not inherit a locked Z scale.
		GUI.enabled = enableAll;

		GUILayout.EndVertical();

	}
}
