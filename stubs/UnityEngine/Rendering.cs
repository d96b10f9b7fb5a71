// Stand-in for UnityEngine's rendering types: Texture, Texture2D and RenderTexture with real pixels, Graphics.Blit, Material, Shader, Mesh, MeshFilter, Renderer, MeshRenderer.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	/// <summary>
	/// Keeps textures as Color arrays in memory, so pixels that are written, blitted or read back
	/// are real values, rounded as each format would store them; nothing is drawn to a screen.
	/// </summary>
	public enum TextureFormat { Alpha8 = 1, RGB24 = 3, ARGB32 = 5, RGBAHalf = 17, RGBAFloat = 20 }
	public enum RenderTextureFormat { ARGBHalf = 2, ARGBFloat = 11 }
	public enum FilterMode { Bilinear = 1 }
	public enum TextureWrapMode { Repeat = 0, Clamp = 1 }

	public class Texture : Object
	{
		internal int m_width, m_height;
		internal Color[] m_pixels = new Color[0];

		internal static byte ToByte(float f) { return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f); }

		public virtual int width { get { return m_width; } set { throw new Exception("Not allowed to set width of this texture"); } }
		public virtual int height { get { return m_height; } set { throw new Exception("Not allowed to set height of this texture"); } }
		public TextureWrapMode wrapMode { get; set; }
		public FilterMode filterMode { get; set; } = FilterMode.Bilinear;

		internal void Allocate(int w, int h)
		{
			m_width = Math.Max(0, w);
			m_height = Math.Max(0, h);
			m_pixels = new Color[m_width * m_height];
		}

		internal int WrapIndex(int i, int size)
		{
			if (size <= 0) return 0;
			if (wrapMode == TextureWrapMode.Repeat) { i %= size; if (i < 0) i += size; return i; }
			return i < 0 ? 0 : (i >= size ? size - 1 : i);
		}

		internal Color Texel(int x, int y)
		{
			if (m_width == 0 || m_height == 0) return Color.clear;
			return m_pixels[WrapIndex(y, m_height) * m_width + WrapIndex(x, m_width)];
		}

		internal Color SampleBilinear(float u, float v)
		{
			if (m_width == 0 || m_height == 0) return Color.clear;
			float fx = u * m_width - 0.5f, fy = v * m_height - 0.5f;
			int x0 = (int)Math.Floor(fx), y0 = (int)Math.Floor(fy);
			float tx = fx - x0, ty = fy - y0;
			Color a = Color.LerpUnclamped(Texel(x0, y0), Texel(x0 + 1, y0), tx);
			Color b = Color.LerpUnclamped(Texel(x0, y0 + 1), Texel(x0 + 1, y0 + 1), tx);
			return Color.LerpUnclamped(a, b, ty);
		}
	}

	public class Texture2D : Texture
	{
		TextureFormat m_format;
		bool m_mipmap;

		public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap) : this(width, height, format, mipmap, false) { }
		public Texture2D(int width, int height, TextureFormat format, bool mipmap, bool linear)
		{
			m_format = format;
			m_mipmap = mipmap;
			Allocate(width, height);
			Color init = Store(new Color(0.804f, 0.804f, 0.804f, 0.804f));
			for (int i = 0; i < m_pixels.Length; i++) m_pixels[i] = init;
		}

		// The value the texture keeps for a color, given its format.
		Color Store(Color c)
		{
			switch (m_format) {
				case TextureFormat.RGBAFloat: return c;
				case TextureFormat.RGBAHalf: return new Color((float)(Half)c.r, (float)(Half)c.g, (float)(Half)c.b, (float)(Half)c.a);
				case TextureFormat.Alpha8: return new Color(1f, 1f, 1f, Q(c.a));
				case TextureFormat.RGB24: return new Color(Q(c.r), Q(c.g), Q(c.b), 1f);
				default: return new Color(Q(c.r), Q(c.g), Q(c.b), Q(c.a));
			}
		}
		static float Q(float f) { return ToByte(f) / 255f; }

		public Color GetPixel(int x, int y) { return Texel(x, y); }
		public void SetPixel(int x, int y, Color color)
		{
			if (x < 0 || y < 0 || x >= m_width || y >= m_height) return;
			m_pixels[y * m_width + x] = Store(color);
		}
		public Color GetPixelBilinear(float u, float v) { return SampleBilinear(u, v); }
		public Color[] GetPixels() { return (Color[])m_pixels.Clone(); }
		public void SetPixels(Color[] colors) { SetPixels(colors, 0); }
		/// <summary>
		/// The miplevel argument is ignored and there are no mip levels here, unlike Unity, which
		/// writes the colors to the given mip level.
		/// </summary>
		public void SetPixels(Color[] colors, int miplevel)
		{
			if (colors == null || colors.Length != m_pixels.Length) throw new ArgumentException("Array size must be at least width*height");
			for (int i = 0; i < colors.Length; i++) m_pixels[i] = Store(colors[i]);
		}

		/// <summary>
		/// Does nothing here, since pixels are read straight from the array; in Unity, Apply
		/// uploads the changed pixels to the GPU.
		/// </summary>
		public void Apply() { }

		// Reads a rectangle (bottom-left origin) of RenderTexture.active into this texture at (destX, destY).
		public void ReadPixels(Rect source, int destX, int destY) { ReadPixels(source, destX, destY, false); }
		public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps)
		{
			RenderTexture rt = RenderTexture.active;
			int sx = (int)source.x, sy = (int)source.y, w = (int)source.width, h = (int)source.height;
			for (int j = 0; j < h; j++)
				for (int i = 0; i < w; i++) {
					int x = sx + i, y = sy + j;
					Color c = Color.black;
					if (rt != null && x >= 0 && y >= 0 && x < rt.m_width && y < rt.m_height) c = rt.m_pixels[y * rt.m_width + x];
					SetPixel(destX + i, destY + j, c);
				}
		}

		public byte[] EncodeToPNG()
		{
			bool rgb = m_format == TextureFormat.RGB24;
			int comps = rgb ? 3 : 4;
			byte[] data = new byte[m_width * m_height * comps];
			for (int y = 0; y < m_height; y++) {
				int srcRow = (m_height - 1 - y) * m_width;
				for (int x = 0; x < m_width; x++) {
					Color c = m_pixels[srcRow + x];
					int o = (y * m_width + x) * comps;
					data[o] = ToByte(c.r);
					data[o + 1] = ToByte(c.g);
					data[o + 2] = ToByte(c.b);
					if (!rgb) data[o + 3] = ToByte(c.a);
				}
			}
			using (MemoryStream ms = new MemoryStream()) {
				new StbImageWriteSharp.ImageWriter().WritePng(data, m_width, m_height,
					rgb ? StbImageWriteSharp.ColorComponents.RedGreenBlue : StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
				return ms.ToArray();
			}
		}

		// Decodes a PNG or JPG (through StbImageSharp) and takes its size; row 0 is the bottom row.
		public bool LoadImage(byte[] data)
		{
			StbImageSharp.ImageResult img;
			try {
				if (data == null || data.Length == 0) throw new ArgumentException("no data");
				img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
			} catch (Exception) {
				// As in Unity, an unreadable image leaves a small placeholder.
				Allocate(8, 8);
				for (int i = 0; i < m_pixels.Length; i++) m_pixels[i] = new Color(1f, 0f, 1f, 1f);
				return false;
			}
			if (m_format != TextureFormat.RGBAFloat && m_format != TextureFormat.RGBAHalf && m_format != TextureFormat.RGB24)
				m_format = TextureFormat.ARGB32;
			Allocate(img.Width, img.Height);
			for (int y = 0; y < m_height; y++) {
				int dstRow = (m_height - 1 - y) * m_width;
				for (int x = 0; x < m_width; x++) {
					int o = (y * m_width + x) * 4;
					m_pixels[dstRow + x] = Store(new Color(img.Data[o] / 255f, img.Data[o + 1] / 255f, img.Data[o + 2] / 255f, img.Data[o + 3] / 255f));
				}
			}
			return true;
		}

		internal override Object Clone()
		{
			Texture2D t = new Texture2D(m_width, m_height, m_format, m_mipmap);
			t.m_pixels = (Color[])m_pixels.Clone();
			t.wrapMode = wrapMode;
			t.filterMode = filterMode;
			return t;
		}
	}

	public class RenderTexture : Texture
	{
		bool m_created;
		RenderTextureFormat m_format;

		public static RenderTexture active { get; set; }

		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.depth = depth;
			m_format = format;
			Allocate(width, height);
		}

		public int depth { get; set; }
		public override int width { get { return m_width; } set { Allocate(value, m_height); } }
		public override int height { get { return m_height; } set { Allocate(m_width, value); } }

		/// <summary>
		/// Create only sets a flag here, and the pixels exist from the constructor on; in Unity,
		/// Create allocates the texture on the GPU.
		/// </summary>
		public bool Create() { m_created = true; return true; }
		public void Release() { m_created = false; }
		public bool IsCreated() { return m_created; }

		// Keeps a color the way this format would (8 bits a channel unless a float format).
		internal Color Store(Color c)
		{
			if (m_format == RenderTextureFormat.ARGBFloat) return c;
			if (m_format == RenderTextureFormat.ARGBHalf) return new Color((float)(Half)c.r, (float)(Half)c.g, (float)(Half)c.b, (float)(Half)c.a);
			return new Color(ToByte(c.r) / 255f, ToByte(c.g) / 255f, ToByte(c.b) / 255f, ToByte(c.a) / 255f);
		}
	}

	public static class Graphics
	{
		// Copies src into dst; when the sizes differ, src is resampled bilinearly.
		public static void Blit(Texture source, RenderTexture dest)
		{
			if ((object)source == null || (object)dest == null) return;
			if (!dest.IsCreated()) dest.Create();
			if (source.m_width == dest.m_width && source.m_height == dest.m_height) {
				for (int i = 0; i < dest.m_pixels.Length; i++) dest.m_pixels[i] = dest.Store(source.m_pixels[i]);
				return;
			}
			for (int y = 0; y < dest.m_height; y++)
				for (int x = 0; x < dest.m_width; x++)
					dest.m_pixels[y * dest.m_width + x] = dest.Store(source.SampleBilinear((x + 0.5f) / dest.m_width, (y + 0.5f) / dest.m_height));
		}
	}

	public class Shader : Object
	{
		static readonly Dictionary<string, Shader> s_shaders = new Dictionary<string, Shader>();
		Shader() { }

		/// <summary>
		/// Any non-null name gives a shader here, made on its first request, while Unity returns
		/// null for a shader it cannot find.
		/// </summary>
		public static Shader Find(string name)
		{
			if (name == null) return null;
			Shader s;
			if (!s_shaders.TryGetValue(name, out s) || s.m_destroyed) {
				s = new Shader { name = name };
				s_shaders[name] = s;
			}
			return s;
		}
	}

	// A property store: textures, floats, vectors and colors by name.
	public class Material : Object
	{
		Shader m_shader;
		readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();
		readonly Dictionary<string, float> m_floats = new Dictionary<string, float>();
		readonly Dictionary<string, Vector4> m_vectors = new Dictionary<string, Vector4>();

		public Material(Shader shader) { m_shader = shader; }
		public Material(Material source)
		{
			m_shader = source.m_shader;
			name = source.name;
			foreach (var kv in source.m_textures) m_textures[kv.Key] = kv.Value;
			foreach (var kv in source.m_floats) m_floats[kv.Key] = kv.Value;
			foreach (var kv in source.m_vectors) m_vectors[kv.Key] = kv.Value;
			renderQueue = source.renderQueue;
		}

		public int renderQueue { get; set; } = -1;
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }

		public void SetTexture(string propertyName, Texture texture) { m_textures[propertyName] = texture; }
		public Texture GetTexture(string propertyName) { Texture t; return m_textures.TryGetValue(propertyName, out t) ? t : null; }
		public void SetFloat(string propertyName, float value) { m_floats[propertyName] = value; }
		public float GetFloat(string propertyName) { float f; return m_floats.TryGetValue(propertyName, out f) ? f : 0f; }
		public void SetVector(string propertyName, Vector4 vector) { m_vectors[propertyName] = vector; }
		public Vector4 GetVector(string propertyName) { Vector4 v; return m_vectors.TryGetValue(propertyName, out v) ? v : Vector4.zero; }

		internal override Object Clone() { return new Material(this); }
	}

	public sealed class Mesh : Object
	{
		Vector3[] m_vertices = new Vector3[0];
		Vector3[] m_normals = new Vector3[0];
		Vector2[] m_uv = new Vector2[0];
		int[] m_triangles = new int[0];
		Bounds m_bounds;

		public Mesh() { }

		// The arrays are copied in and out, as Unity's are.
		public Vector3[] vertices { get { return (Vector3[])m_vertices.Clone(); } set { m_vertices = value == null ? new Vector3[0] : (Vector3[])value.Clone(); RecalculateBounds(); } }
		public Vector3[] normals { get { return (Vector3[])m_normals.Clone(); } set { m_normals = value == null ? new Vector3[0] : (Vector3[])value.Clone(); } }
		public Vector2[] uv { get { return (Vector2[])m_uv.Clone(); } set { m_uv = value == null ? new Vector2[0] : (Vector2[])value.Clone(); } }
		public int[] triangles {
			get { return (int[])m_triangles.Clone(); }
			set {
				int[] t = value == null ? new int[0] : value;
				foreach (int i in t)
					if (i < 0 || i >= m_vertices.Length) {
						Debug.LogError("Mesh.triangles is out of bounds.");
						return;
					}
				m_triangles = (int[])t.Clone();
			}
		}
		public int vertexCount { get { return m_vertices.Length; } }
		public Bounds bounds { get { return m_bounds; } set { m_bounds = value; } }

		internal Vector3[] VerticesNoCopy { get { return m_vertices; } }
		internal int[] TrianglesNoCopy { get { return m_triangles; } }

		public void RecalculateBounds()
		{
			if (m_vertices.Length == 0) { m_bounds = new Bounds(); return; }
			Vector3 min = m_vertices[0], max = m_vertices[0];
			foreach (Vector3 v in m_vertices) { min = Vector3.Min(min, v); max = Vector3.Max(max, v); }
			Bounds b = new Bounds();
			b.SetMinMax(min, max);
			m_bounds = b;
		}

		public void RecalculateNormals()
		{
			Vector3[] n = new Vector3[m_vertices.Length];
			for (int i = 0; i + 2 < m_triangles.Length; i += 3) {
				int a = m_triangles[i], b = m_triangles[i + 1], c = m_triangles[i + 2];
				Vector3 face = Vector3.Cross(m_vertices[b] - m_vertices[a], m_vertices[c] - m_vertices[a]);
				n[a] += face; n[b] += face; n[c] += face;
			}
			for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
			m_normals = n;
		}

		/// <summary>
		/// Does nothing here, unlike Unity's Optimize, which reorders the vertex and index data for
		/// rendering.
		/// </summary>
		public void Optimize() { }

		internal override Object Clone()
		{
			Mesh m = new Mesh();
			m.m_vertices = (Vector3[])m_vertices.Clone();
			m.m_normals = (Vector3[])m_normals.Clone();
			m.m_uv = (Vector2[])m_uv.Clone();
			m.m_triangles = (int[])m_triangles.Clone();
			m.m_bounds = m_bounds;
			return m;
		}
	}

	public sealed class MeshFilter : Component
	{
		Mesh m_mesh;

		public Mesh sharedMesh { get { return m_mesh; } set { m_mesh = value; } }
	}

	public class Renderer : Component
	{
		Material[] m_materials = new Material[0];
		readonly HashSet<Material> m_instances = new HashSet<Material>();

		public bool enabled { get; set; } = true;

		public Material sharedMaterial {
			get { return m_materials.Length > 0 ? m_materials[0] : null; }
			set { if (m_materials.Length == 0) m_materials = new Material[1]; m_materials[0] = value; }
		}

		// The first read makes a copy of the shared material for this renderer alone.
		public Material material {
			get { return m_materials.Length > 0 ? Instance(0) : null; }
			set { sharedMaterial = value; }
		}

		Material Instance(int i)
		{
			Material shared = m_materials[i];
			if ((object)shared == null || shared.m_destroyed) return null;
			if (!m_instances.Contains(shared)) {
				Material copy = new Material(shared);
				copy.name = shared.name + " (Instance)";
				m_instances.Add(copy);
				m_materials[i] = copy;
			}
			return m_materials[i];
		}

		// World-space bounds: the MeshFilter's mesh bounds through the transform.
		public Bounds bounds {
			get {
				MeshFilter f = GetComponent<MeshFilter>();
				if ((object)f == null || (object)f.sharedMesh == null) return new Bounds(transform.position, Vector3.zero);
				return Physics.TransformBounds(f.sharedMesh.bounds, transform.localToWorldMatrix);
			}
		}
	}

	public class MeshRenderer : Renderer { }
}
