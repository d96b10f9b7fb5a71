// Stand-in for the Vectrosity line-drawing library's VectorLine: keeps its points and settings, draws nothing.
using UnityEngine;

namespace Vectrosity
{
	public class VectorLine
	{
		Vector3[] m_points;
		Vector3[] m_worldPoints;

		public VectorLine(string name, Vector3[] points, Material material, float width)
		{
			this.name = name;
			m_points = points ?? new Vector3[0];
			m_worldPoints = (Vector3[])m_points.Clone();
			this.material = material;
			lineWidth = width;
			active = true;
		}

		public string name { get; set; }
		public Material material { get; set; }
		public float lineWidth { get; set; }
		public int layer { get; set; }
		public bool active { get; set; }

		/// <summary>The points as given (local to the transform passed to Draw3D, if any).</summary>
		public Vector3[] points { get { return m_points; } }
		public Vector3[] points3 { get { return m_points; } }
		/// <summary>The points in world space as of the last Draw3D.</summary>
		public Vector3[] worldPoints { get { return m_worldPoints; } }

		public void Resize(Vector3[] newPoints)
		{
			m_points = newPoints ?? new Vector3[0];
			m_worldPoints = (Vector3[])m_points.Clone();
		}

		public void Draw3D() { m_worldPoints = (Vector3[])m_points.Clone(); }

		public void Draw3D(Transform transform)
		{
			if (transform == null) { Draw3D(); return; }
			Vector3[] w = new Vector3[m_points.Length];
			for (int i = 0; i < w.Length; i++) w[i] = transform.TransformPoint(m_points[i]);
			m_worldPoints = w;
		}

		public static void Destroy(ref VectorLine line) { line = null; }
	}
}
