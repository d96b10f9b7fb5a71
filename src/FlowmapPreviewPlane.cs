/*
 * Creates the mesh that previews a generator's output, placed on the "ExcludedGeometry" layer. It
 * keeps a private copy of every editor material preset and shows one copy at a time. It destroys
 * those copies when the plane itself is destroyed.
 */
using UnityEngine;

public class FlowmapPreviewPlane : MonoBehaviour
{
	[SerializeField] private Material[] materials;
	public Material[] Materials {
		get {
			return materials;
		}
	}
	
	[SerializeField] private MeshRenderer m_meshRenderer;
	public Material ActiveMaterial {
		get {
			return m_meshRenderer.sharedMaterial;
		}
	}
	
	public void SetActiveMaterial(int index)
	{
		// The index must fall within the preset count; the plane starts on preset 0.
		m_meshRenderer.sharedMaterial = materials[index];
	}
	
	public static FlowmapPreviewPlane Create(Mesh mesh)
	{
		GameObject go = new GameObject("Preview");
		go.layer = LayerMask.NameToLayer("ExcludedGeometry");
		
		FlowmapPreviewPlane plane = go.AddComponent<FlowmapPreviewPlane>();
		
		plane.materials = new Material[FlowmapEditorUtility.MaterialPresets.Length];
		for (int i = 0; i < plane.materials.Length; i++) {
			// The preset materials are copied so that values written to the plane never change the
			// shared preset assets; HideAndDontSave keeps the copies out of scene saving and
			// unloading.
			plane.materials[i] = (Material)Object.Instantiate(FlowmapEditorUtility.MaterialPresets[i].material);
			plane.materials[i].hideFlags = HideFlags.HideAndDontSave;
		}
		
		MeshFilter filter = go.AddComponent<MeshFilter>();
		filter.sharedMesh = mesh;
		
		plane.m_meshRenderer = go.AddComponent<MeshRenderer>();
		plane.SetActiveMaterial(0);
		
		return plane;
	}
	
	private void OnDestroy()
	{
		// The copies are hidden objects that Unity does not clean up on its own, so each one still
		// alive is destroyed with the plane.
		if (materials != null) {
			for (int i = 0; i < materials.Length; i++) {
				if (materials[i]) {
					Destroy(materials[i]);
				}
			}
		}
	}
}
