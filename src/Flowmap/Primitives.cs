/*
 * Meshes built in code for the editor's gizmos and previews.
 */
using UnityEngine;

namespace Flowmap
{
	public static class Primitives
	{
		private static Mesh s_planeMesh;

		/// <summary>
		/// A unit plane on X and Z centred on the origin, facing up (+Y), with UV 0..1 from -X/-Z to
		/// +X/+Z. Built once and shared.
		/// </summary>
		public static Mesh PlaneMesh
		{
			get
			{
				if (s_planeMesh == null)
				{
					Mesh mesh = new Mesh();
					mesh.name = "Plane";
					mesh.vertices = new Vector3[]
					{
						new Vector3(-0.5f, 0, -0.5f), new Vector3(0.5f, 0, -0.5f),
						new Vector3(-0.5f, 0, 0.5f), new Vector3(0.5f, 0, 0.5f)
					};
					mesh.normals = new Vector3[] { Vector3.up, Vector3.up, Vector3.up, Vector3.up };
					mesh.uv = new Vector2[] { new Vector2(0, 0), new Vector2(1, 0), new Vector2(0, 1), new Vector2(1, 1) };
					//clockwise seen from above, so the front face looks up
					mesh.triangles = new int[] { 0, 2, 3, 0, 3, 1 };
					mesh.RecalculateBounds();
					s_planeMesh = mesh;
				}
				return s_planeMesh;
			}
		}
	}
}
