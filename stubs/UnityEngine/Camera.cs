// Stand-in for UnityEngine's Camera (perspective math), Collider, BoxCollider, MeshCollider, Physics.Raycast and RaycastHit.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Camera : Behaviour
	{
		Rect m_rect = new Rect(0f, 0f, 1f, 1f);
		float m_aspect = -1f;

		public float fieldOfView { get; set; } = 60f;
		public float nearClipPlane { get; set; } = 0.3f;

		// pixelRect follows the screen size from the normalized viewport rectangle.
		public Rect pixelRect {
			get { return new Rect(m_rect.x * Screen.width, m_rect.y * Screen.height, m_rect.width * Screen.width, m_rect.height * Screen.height); }
			set { m_rect = new Rect(value.x / Screen.width, value.y / Screen.height, value.width / Screen.width, value.height / Screen.height); }
		}
		public float aspect {
			get {
				if (m_aspect > 0f) return m_aspect;
				Rect r = pixelRect;
				return r.height > 0f ? r.width / r.height : 1f;
			}
			set { m_aspect = value; }
		}

		public static Camera main {
			get {
				foreach (Component c in Engine.Components)
					if (c is Camera cam && !cam.m_destroyed && cam.enabled && cam.gameObject.activeInHierarchy && cam.gameObject.tag == "MainCamera")
						return cam;
				return null;
			}
		}

		float TanHalfFov { get { return Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad); } }

		// Camera space: x right, y up, z forward (distance along the view direction); scale is ignored.
		Vector3 ToCameraSpace(Vector3 world) { return Quaternion.Inverse(transform.rotation) * (world - transform.position); }
		Vector3 FromCameraSpace(Vector3 local) { return transform.position + transform.rotation * local; }

		public Vector3 WorldToScreenPoint(Vector3 position)
		{
			Vector3 v = ToCameraSpace(position);
			Rect r = pixelRect;
			float t = TanHalfFov;
			float z = v.z == 0f ? 1e-6f : v.z;
			float nx = v.x / (z * t * aspect);
			float ny = v.y / (z * t);
			return new Vector3(r.x + (nx + 1f) * 0.5f * r.width, r.y + (ny + 1f) * 0.5f * r.height, v.z);
		}

		public Vector3 ScreenToWorldPoint(Vector3 position)
		{
			Rect r = pixelRect;
			float nx = (position.x - r.x) / r.width * 2f - 1f;
			float ny = (position.y - r.y) / r.height * 2f - 1f;
			float z = position.z;
			float t = TanHalfFov;
			return FromCameraSpace(new Vector3(nx * t * aspect * z, ny * t * z, z));
		}

		// A ray from the near plane through the screen point (bottom-left origin).
		public Ray ScreenPointToRay(Vector3 position)
		{
			Vector3 near = ScreenToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
			return new Ray(near, near - transform.position);
		}
	}

	public struct RaycastHit
	{
		internal Collider m_collider;
		public Vector3 point { get; set; }
		public Vector3 normal { get; set; }
		public float distance { get; set; }
		public Collider collider { get { return m_collider; } }
	}

	public abstract class Collider : Component
	{
		public bool enabled { get; set; } = true;

		internal abstract bool RaycastInternal(Ray ray, float maxDistance, out RaycastHit hit);

		public bool Raycast(Ray ray, out RaycastHit hitInfo, float distance)
		{
			if (!RaycastInternal(ray, distance, out hitInfo)) return false;
			hitInfo.m_collider = this;
			return true;
		}
	}

	public class BoxCollider : Collider
	{
		public Vector3 center { get; set; }
		public Vector3 size { get; set; } = Vector3.one;

		// As in Unity, a box added next to a mesh takes the mesh's bounds.
		internal override void OnAttachedInternal()
		{
			MeshFilter f = GetComponent<MeshFilter>();
			if ((object)f != null && (object)f.sharedMesh != null) {
				center = f.sharedMesh.bounds.center;
				size = f.sharedMesh.bounds.size;
			}
		}

		internal override bool RaycastInternal(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			Matrix4x4 w2l = transform.InvertibleLocalToWorld.inverse;
			Vector3 o = w2l.MultiplyPoint3x4(ray.origin);
			Vector3 d = w2l.MultiplyVector(ray.direction);
			Vector3 half = new Vector3(Mathf.Abs(size.x), Mathf.Abs(size.y), Mathf.Abs(size.z)) * 0.5f;
			Vector3 min = center - half, max = center + half;
			float tmin = float.NegativeInfinity, tmax = float.PositiveInfinity;
			int axis = -1;
			float sign = 0f;
			for (int i = 0; i < 3; i++) {
				if (Mathf.Abs(d[i]) < 1e-12f) {
					if (o[i] < min[i] || o[i] > max[i]) return false;
					continue;
				}
				float t1 = (min[i] - o[i]) / d[i], t2 = (max[i] - o[i]) / d[i];
				if (t1 > t2) { float tmp = t1; t1 = t2; t2 = tmp; }
				if (t1 > tmin) { tmin = t1; axis = i; sign = d[i] > 0f ? -1f : 1f; }
				if (t2 < tmax) tmax = t2;
			}
			if (axis < 0 || tmin > tmax || tmin < 0f || tmin > maxDistance) return false;
			Vector3 n = Vector3.zero;
			n[axis] = sign;
			hit.distance = tmin;
			hit.point = ray.GetPoint(tmin);
			hit.normal = w2l.transpose.MultiplyVector(n).normalized;
			return true;
		}
	}

	public class MeshCollider : Collider
	{
		public Mesh sharedMesh { get; set; }

		// As in Unity, a mesh collider added next to a mesh takes that mesh.
		internal override void OnAttachedInternal()
		{
			MeshFilter f = GetComponent<MeshFilter>();
			if ((object)f != null) sharedMesh = f.sharedMesh;
		}

		internal override bool RaycastInternal(Ray ray, float maxDistance, out RaycastHit hit)
		{
			hit = new RaycastHit();
			if ((object)sharedMesh == null || sharedMesh.m_destroyed) return false;
			Vector3[] verts = sharedMesh.VerticesNoCopy;
			int[] tris = sharedMesh.TrianglesNoCopy;
			Matrix4x4 l2w = transform.localToWorldMatrix;
			Vector3[] world = new Vector3[verts.Length];
			for (int i = 0; i < verts.Length; i++) world[i] = l2w.MultiplyPoint3x4(verts[i]);
			float best = float.PositiveInfinity;
			Vector3 bestNormal = Vector3.zero;
			Vector3 o = ray.origin, d = ray.direction;
			for (int t = 0; t + 2 < tris.Length; t += 3) {
				Vector3 a = world[tris[t]], b = world[tris[t + 1]], c = world[tris[t + 2]];
				Vector3 e1 = b - a, e2 = c - a;
				Vector3 p = Vector3.Cross(d, e2);
				float det = Vector3.Dot(e1, p);
				if (Mathf.Abs(det) < 1e-12f) continue;
				float inv = 1f / det;
				Vector3 s = o - a;
				float u = Vector3.Dot(s, p) * inv;
				if (u < 0f || u > 1f) continue;
				Vector3 q = Vector3.Cross(s, e1);
				float v = Vector3.Dot(d, q) * inv;
				if (v < 0f || u + v > 1f) continue;
				float dist = Vector3.Dot(e2, q) * inv;
				if (dist < 0f || dist > maxDistance || dist >= best) continue;
				best = dist;
				Vector3 n = Vector3.Cross(e1, e2).normalized;
				// Unlike Unity, whose mesh colliders are by default not hit from behind, this stub
				// hits triangles from either side and turns the normal to face the ray.
				bestNormal = Vector3.Dot(n, d) > 0f ? -n : n;
			}
			if (float.IsPositiveInfinity(best)) return false;
			hit.distance = best;
			hit.point = ray.GetPoint(best);
			hit.normal = bestNormal;
			return true;
		}
	}

	public static class Physics
	{
		public const int IgnoreRaycastLayer = 4;
		public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance) { return Raycast(ray, out hitInfo, distance, DefaultRaycastLayers); }

		// The nearest hit among the enabled colliders of active objects on the layers in the mask.
		public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
		{
			RaycastHit[] all = RaycastAll(ray, distance, layerMask);
			if (all.Length == 0) { hitInfo = new RaycastHit(); return false; }
			hitInfo = all[0];
			return true;
		}

		public static RaycastHit[] RaycastAll(Ray ray, float distance, int layerMask)
		{
			List<RaycastHit> hits = new List<RaycastHit>();
			foreach (Component c in Engine.Components.ToArray()) {
				Collider col = c as Collider;
				if ((object)col == null || col.m_destroyed || !col.enabled || !col.gameObject.activeInHierarchy) continue;
				int layer = col.gameObject.layer;
				if (layer < 0 || layer > 31 || (layerMask & (1 << layer)) == 0) continue;
				RaycastHit h;
				if (col.Raycast(ray, out h, distance)) hits.Add(h);
			}
			// Hits come back nearest first in this stub, while Unity's RaycastAll promises no
			// order.
			hits.Sort((a, b) => a.distance.CompareTo(b.distance));
			return hits.ToArray();
		}

		// The axis-aligned box holding the given box after a transform.
		internal static Bounds TransformBounds(Bounds local, Matrix4x4 m)
		{
			Vector3 c = m.MultiplyPoint3x4(local.center);
			Vector3 e = local.extents;
			Vector3 ext = new Vector3(
				Mathf.Abs(m.m00) * e.x + Mathf.Abs(m.m01) * e.y + Mathf.Abs(m.m02) * e.z,
				Mathf.Abs(m.m10) * e.x + Mathf.Abs(m.m11) * e.y + Mathf.Abs(m.m12) * e.z,
				Mathf.Abs(m.m20) * e.x + Mathf.Abs(m.m21) * e.y + Mathf.Abs(m.m22) * e.z);
			return new Bounds(c, ext * 2f);
		}
	}
}
