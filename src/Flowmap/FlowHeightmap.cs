/*
 * Base of the heightmaps that a generator's simulation reads: heights 0..1 over the generator's
 * rectangle (u along X, v along Z), and a preview of them on a plane over the generator.
 */
using UnityEngine;
using Flowmap;

public abstract class FlowHeightmap : MonoBehaviour
{
	public bool previewHeightmap;

	private GameObject m_preview;
	private Material m_previewMaterial;

	public virtual Texture HeightmapTexture { get; set; }

	public virtual Texture PreviewHeightmapTexture
	{
		get { return HeightmapTexture; }
	}

	/// <summary>
	/// Height 0..1 at (u, v) over the generator: the texture's grey, sampled bilinearly.
	/// </summary>
	public virtual float GetHeight(float u, float v)
	{
		Texture2D texture = HeightmapTexture as Texture2D;
		if (texture == null)
		{
			return 0;
		}
		Color c = texture.GetPixelBilinear(u, v);
		return (c.r + c.g + c.b) / 3f;
	}

	/// <summary>
	/// Shows or hides the heightmap on a plane covering the generator.
	/// </summary>
	public void DisplayPreviewHeightmap(bool display)
	{
		if (!display)
		{
			if (m_preview)
			{
				m_preview.SetActive(false);
			}
			return;
		}
		if (!m_preview)
		{
			m_preview = new GameObject("HeightmapPreview");
			//kept out of render heightmaps
			m_preview.layer = LayerMask.NameToLayer("ExcludedGeometry");
			m_preview.transform.parent = transform;
			m_preview.transform.localPosition = Vector3.zero;
			m_preview.transform.rotation = transform.rotation;
			m_preview.AddComponent<MeshFilter>().sharedMesh = Primitives.PlaneMesh;
			m_previewMaterial = new Material(Shader.Find("Unlit/Texture"));
			m_preview.AddComponent<MeshRenderer>().sharedMaterial = m_previewMaterial;
		}
		m_preview.SetActive(true);
		Vector2 size = GetComponent<FlowmapGenerator>().Dimensions;
		m_preview.transform.localScale = new Vector3(size.x, 1, size.y);
		m_previewMaterial.mainTexture = PreviewHeightmapTexture;
	}

	protected virtual void OnDestroy()
	{
		if (m_preview)
		{
			Destroy(m_preview);
		}
	}
}
