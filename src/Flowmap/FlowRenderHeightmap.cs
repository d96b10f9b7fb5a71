/*
 * A heightmap worked out on the CPU from the scene's meshes (a MeshFilter with an enabled
 * MeshRenderer, not on the ExcludedGeometry, Gizmos or Widgets layers) over the generator's
 * rectangle, then blitted into a render texture. Each triangle is rasterised over the pixel
 * centres, seen from above:
 * - Surface: the top height between -heightMin and heightMax, normalised to 0..1 (0 where nothing
 *   is in range);
 * - DeepWater: the cross-section of the geometry with the generator's plane: 1 where a line going
 *   up from the plane crosses an odd number of triangles below heightMax (inside a solid, or under
 *   a terrain's surface), else 0.
 * The result is kept and worked out again only when the meshes, their transforms or the settings
 * change, so UpdateHeightmap can run every frame.
 */
using System;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using UnityEngine;
using Flowmap;

public class FlowRenderHeightmap : FlowHeightmap
{
	public int resolutionX = 256;
	public int resolutionY = 256;
	public float heightMin = 1;
	public float heightMax = 1;
	public FluidDepth fluidDepth = FluidDepth.DeepWater;
	public bool dynamicUpdating = true;

	private RenderTexture m_renderTexture;
	private Texture2D m_texture;
	private int m_hash;

	public override Texture HeightmapTexture
	{
		get
		{
			UpdateHeightmap();
			return m_renderTexture;
		}
	}

	public override float GetHeight(float u, float v)
	{
		return m_texture != null ? m_texture.GetPixelBilinear(u, v).r : 0;
	}

	private void Update()
	{
		if (dynamicUpdating)
		{
			UpdateHeightmap();
		}
	}

	protected override void OnDestroy()
	{
		base.OnDestroy();
		if (m_renderTexture != null)
		{
			m_renderTexture.Release();
			Destroy(m_renderTexture);
		}
		if (m_texture != null)
		{
			Destroy(m_texture);
		}
	}

	public void UpdateHeightmap()
	{
		FlowmapGenerator generator = GetComponent<FlowmapGenerator>();
		if (!generator)
		{
			return;
		}
		List<MeshFilter> meshes = new List<MeshFilter>();
		int excluded = LayerMask.NameToLayer("ExcludedGeometry");
		int gizmos = LayerMask.NameToLayer("Gizmos");
		int widgets = LayerMask.NameToLayer("Widgets");
		foreach (MeshFilter filter in FindObjectsOfType(typeof(MeshFilter)))
		{
			int layer = filter.gameObject.layer;
			MeshRenderer meshRenderer = filter.GetComponent<MeshRenderer>();
			if (filter.sharedMesh != null && meshRenderer != null && meshRenderer.enabled
				&& layer != excluded && layer != gizmos && layer != widgets)
			{
				meshes.Add(filter);
			}
		}

		int width = Mathf.Max(1, resolutionX);
		int height = Mathf.Max(1, resolutionY);
		HashCode hash = new HashCode();
		hash.Add(width);
		hash.Add(height);
		hash.Add(heightMin);
		hash.Add(heightMax);
		hash.Add(fluidDepth);
		hash.Add(generator.Dimensions.x);
		hash.Add(generator.Dimensions.y);
		AddTransform(ref hash, generator.transform);
		foreach (MeshFilter filter in meshes)
		{
			hash.Add(RuntimeHelpers.GetHashCode(filter.sharedMesh));
			hash.Add(filter.sharedMesh.vertexCount);
			Bounds bounds = filter.sharedMesh.bounds;
			AddVector(ref hash, bounds.center);
			AddVector(ref hash, bounds.size);
			AddTransform(ref hash, filter.transform);
		}
		int newHash = hash.ToHashCode();
		if (m_renderTexture != null && m_texture != null && newHash == m_hash)
		{
			return;
		}
		m_hash = newHash;
		Render(generator, meshes, width, height);
	}

	private void Render(FlowmapGenerator generator, List<MeshFilter> meshes, int width, int height)
	{
		bool deep = fluidDepth == FluidDepth.DeepWater;
		float range = Mathf.Max(0.0001f, heightMin + heightMax);
		float[] heights = new float[width * height];
		int[] crossings = new int[width * height];

		//world to generator space is affine: an origin and three axes
		Transform g = generator.transform;
		Vector3 origin = g.InverseTransformPoint(Vector3.zero);
		Vector3 axisX = g.InverseTransformPoint(Vector3.right) - origin;
		Vector3 axisY = g.InverseTransformPoint(Vector3.up) - origin;
		Vector3 axisZ = g.InverseTransformPoint(Vector3.forward) - origin;
		Vector2 size = generator.Dimensions;

		foreach (MeshFilter filter in meshes)
		{
			Vector3[] vertices = filter.sharedMesh.vertices;
			int[] triangles = filter.sharedMesh.triangles;
			Matrix4x4 toWorld = filter.transform.localToWorldMatrix;
			//x, z in pixels (pixel centres at whole numbers), y height over the generator's plane
			Vector3[] points = new Vector3[vertices.Length];
			for (int i = 0; i < vertices.Length; i++)
			{
				Vector3 w = toWorld.MultiplyPoint3x4(vertices[i]);
				Vector3 local = origin + axisX * w.x + axisY * w.y + axisZ * w.z;
				points[i] = new Vector3((local.x / size.x + 0.5f) * width - 0.5f, local.y, (local.z / size.y + 0.5f) * height - 0.5f);
			}
			for (int t = 0; t + 2 < triangles.Length; t += 3)
			{
				Rasterise(points[triangles[t]], points[triangles[t + 1]], points[triangles[t + 2]], width, height, deep, range, heights, crossings);
			}
		}

		Color[] pixels = new Color[width * height];
		for (int i = 0; i < pixels.Length; i++)
		{
			float value = deep ? crossings[i] % 2 : heights[i];
			pixels[i] = new Color(value, value, value, 1);
		}

		if (m_texture == null || m_texture.width != width || m_texture.height != height)
		{
			if (m_texture != null)
			{
				Destroy(m_texture);
			}
			m_texture = new Texture2D(width, height, TextureFormat.RGBAFloat, false, true);
			m_texture.name = "Heightmap";
			m_texture.wrapMode = TextureWrapMode.Clamp;
		}
		m_texture.SetPixels(pixels);
		m_texture.Apply();

		if (m_renderTexture == null || m_renderTexture.width != width || m_renderTexture.height != height)
		{
			if (m_renderTexture != null)
			{
				m_renderTexture.Release();
				Destroy(m_renderTexture);
			}
			m_renderTexture = new RenderTexture(width, height, 0, RenderTextureFormat.ARGBFloat);
			m_renderTexture.name = "Heightmap";
			m_renderTexture.Create();
		}
		Graphics.Blit(m_texture, m_renderTexture);
	}

	private void Rasterise(Vector3 a, Vector3 b, Vector3 c, int width, int height, bool deep, float range, float[] heights, int[] crossings)
	{
		float area = (b.x - a.x) * (c.z - a.z) - (c.x - a.x) * (b.z - a.z);
		if (Mathf.Abs(area) < 1e-9f)
		{
			return;
		}
		int x0 = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.x, Mathf.Min(b.x, c.x))));
		int x1 = Mathf.Min(width - 1, Mathf.FloorToInt(Mathf.Max(a.x, Mathf.Max(b.x, c.x))) + 1);
		int z0 = Mathf.Max(0, Mathf.FloorToInt(Mathf.Min(a.z, Mathf.Min(b.z, c.z))));
		int z1 = Mathf.Min(height - 1, Mathf.FloorToInt(Mathf.Max(a.z, Mathf.Max(b.z, c.z))) + 1);
		for (int pz = z0; pz <= z1; pz++)
		{
			for (int px = x0; px <= x1; px++)
			{
				//sample a hair off the pixel centre, so a point never lies on an edge shared by two
				//triangles and a crossing is counted once
				float sx = px + 0.000123f;
				float sz = pz + 0.000171f;
				float wa = ((b.x - sx) * (c.z - sz) - (c.x - sx) * (b.z - sz)) / area;
				float wb = ((c.x - sx) * (a.z - sz) - (a.x - sx) * (c.z - sz)) / area;
				float wc = 1 - wa - wb;
				if (wa < 0 || wb < 0 || wc < 0)
				{
					continue;
				}
				float y = wa * a.y + wb * b.y + wc * c.y;
				int i = pz * width + px;
				if (deep)
				{
					if (y > 0 && y <= heightMax)
					{
						crossings[i]++;
					}
				}
				else if (y >= -heightMin && y <= heightMax)
				{
					heights[i] = Mathf.Max(heights[i], (y + heightMin) / range);
				}
			}
		}
	}

	private static void AddTransform(ref HashCode hash, Transform t)
	{
		AddVector(ref hash, t.position);
		AddVector(ref hash, t.lossyScale);
		Quaternion r = t.rotation;
		hash.Add(r.x);
		hash.Add(r.y);
		hash.Add(r.z);
		hash.Add(r.w);
	}

	private static void AddVector(ref HashCode hash, Vector3 v)
	{
		hash.Add(v.x);
		hash.Add(v.y);
		hash.Add(v.z);
	}
}
