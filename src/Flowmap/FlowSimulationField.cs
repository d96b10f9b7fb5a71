/*
 * Base of the fields that act on a generator's simulation. A field covers its transform's unit
 * square on X and Z; its strength there is scaled by the falloff texture sampled over that square.
 * A child object shows the falloff on a plane as the static flags and the selection say.
 */
using UnityEngine;
using Flowmap;

public abstract class FlowSimulationField : MonoBehaviour
{
	public static bool DrawFalloffTextures = true;
	public static bool DrawFalloffUnselected;

	public float strength = 1;
	public Texture2D falloffTexture;

	private bool m_selected;
	private MeshRenderer m_previewRenderer;

	public abstract FieldPass Pass { get; }

	protected Material PreviewMaterial
	{
		get { return m_previewRenderer.sharedMaterial; }
	}

	protected virtual void Awake()
	{
		GameObject preview = new GameObject("FalloffPreview");
		//kept out of render heightmaps
		preview.layer = LayerMask.NameToLayer("ExcludedGeometry");
		preview.transform.parent = transform;
		preview.transform.localPosition = Vector3.zero;
		preview.transform.rotation = transform.rotation;
		preview.transform.localScale = Vector3.one;
		preview.AddComponent<MeshFilter>().sharedMesh = Primitives.PlaneMesh;
		m_previewRenderer = preview.AddComponent<MeshRenderer>();
		m_previewRenderer.sharedMaterial = new Material(Shader.Find("Unlit/Transparent"));
	}

	protected virtual void Update()
	{
		PreviewMaterial.mainTexture = falloffTexture;
		m_previewRenderer.enabled = DrawFalloffTextures && (m_selected || DrawFalloffUnselected);
	}

	private void OnSelected()
	{
		m_selected = true;
	}

	private void OnDeselected()
	{
		m_selected = false;
	}

	/// <summary>
	/// Strength scale at a point in the field's local space: 0 outside the unit square, 1 without a
	/// falloff texture, else the texture's grey times its alpha, so both a white shape on black and
	/// a white shape on transparent work.
	/// </summary>
	public float GetFalloff(Vector3 local)
	{
		if (Mathf.Abs(local.x) > 0.5f || Mathf.Abs(local.z) > 0.5f)
		{
			return 0;
		}
		if (falloffTexture == null)
		{
			return 1;
		}
		Color c = falloffTexture.GetPixelBilinear(local.x + 0.5f, local.z + 0.5f);
		return (c.r + c.g + c.b) / 3f * c.a;
	}
}
