/*
 * Adds an exclude-from-heightmap toggle beneath the transform section and moves the object between
 * the ExcludedGeometry and Default layers to match it.
 */
using UnityEngine;

public class MeshObjectInspector : InspectableObject
{
	public override void DrawInspectorGUI()
	{
		base.DrawInspectorGUI();
		GUILayout.BeginVertical(string.Empty
			, "InspectorSectionBox"
			, GUILayout.ExpandWidth(false));

		MeshObjectSerializer meshObjectSerializer = GetComponent<MeshObjectSerializer>();

		//toggle to exclude this mesh from the heightmap
		meshObjectSerializer.excludeFromHeightmap = Inspector.EditorToggleField("Exclude From Heightmap"
			, "Don't render this mesh into the heightmap."
			, meshObjectSerializer.excludeFromHeightmap);

		// The layer is reassigned on every GUI pass, so it always follows the serializer's toggle,
		// not only when the toggle is clicked.
		if (meshObjectSerializer.excludeFromHeightmap)
		{
			gameObject.layer = LayerMask.NameToLayer("ExcludedGeometry");
		}
		else
		{
			gameObject.layer = LayerMask.NameToLayer("Default");
		}

		GUILayout.EndVertical();

	}

}
