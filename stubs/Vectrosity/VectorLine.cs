// Stand-in for the Vectrosity line-drawing library's VectorLine: keeps its points, material, layer and state, draws nothing.
using UnityEngine;

namespace Vectrosity
{
	/// <summary>
	/// Keeps its points and the copy Draw3D transforms, but renders nothing, unlike Vectrosity,
	/// which draws the line.
	/// </summary>
	public class VectorLine
	{
		Vector3[] m_points;
		Vector3[] m_worldPoints;

		public VectorLine(string name, Vector3[] points, Material material, float width)
		{
			m_points = points ?? new Vector3[0];
			m_worldPoints = (Vector3[])m_points.Clone();
			this.material = material;
			active = true;
		}

		public Material material { get; set; }
		public int layer { get; set; }
		public bool active { get; set; }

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
