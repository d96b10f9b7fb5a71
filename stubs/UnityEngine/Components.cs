// Stand-in for UnityEngine's Component, Behaviour, MonoBehaviour (coroutines) and Transform (hierarchy and world transforms).
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Component : Object
	{
		internal GameObject m_gameObject;

		public GameObject gameObject { get { return m_gameObject; } }
		public Transform transform { get { return (object)m_gameObject == null ? null : m_gameObject.transform; } }
		public override string name {
			get { return (object)m_gameObject == null ? base.name : m_gameObject.name; }
			set { if ((object)m_gameObject != null) m_gameObject.name = value; else base.name = value; }
		}

		public Renderer renderer { get { return m_gameObject.renderer; } }

		public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
		public Component GetComponent(string type) { return m_gameObject.GetComponent(type); }

		public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, options); }

		// Called once right after AddComponent attached the component, before Awake.
		internal virtual void OnAttachedInternal() { }
	}

	public class Behaviour : Component
	{
		bool m_enabled = true;
		public bool enabled {
			get { return m_enabled; }
			set {
				if (m_enabled == value) return;
				m_enabled = value;
				if (!m_destroyed && (object)m_gameObject != null) Engine.RefreshActivation(this);
			}
		}
	}

	public sealed class Coroutine
	{
		internal MonoBehaviour m_owner;
		internal IEnumerator m_routine;
		internal bool m_done;
		internal int m_resumeFrame;
		internal Coroutine() { }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool m_awoken;
		internal bool m_live;
		internal bool m_started;

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			if (routine == null) throw new NullReferenceException("routine is null");
			if (m_destroyed || !gameObject.activeInHierarchy) {
				Debug.LogError("Coroutine couldn't be started because the the game object '" + name + "' is inactive!");
				return new Coroutine { m_done = true };
			}
			return Engine.StartCoroutine(this, routine);
		}
	}

	public class Transform : Component
	{
		Vector3 m_localPosition = Vector3.zero;
		Quaternion m_localRotation = Quaternion.identity;
		Vector3 m_localScale = Vector3.one;
		Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();

		internal Transform() { }

		public Transform parent {
			get { return m_parent; }
			set { SetParent(value, true); }
		}

		public void SetParent(Transform newParent, bool worldPositionStays)
		{
			if ((object)newParent != null && newParent.m_destroyed) newParent = null;
			if (ReferenceEquals(newParent, m_parent)) return;
			for (Transform t = newParent; (object)t != null; t = t.m_parent)
				if (ReferenceEquals(t, this)) { Debug.LogError("Can't make a transform its own descendant."); return; }
			Vector3 wp = position; Quaternion wr = rotation; Vector3 ws = lossyScale;
			if ((object)m_parent != null) m_parent.m_children.Remove(this);
			m_parent = newParent;
			if ((object)m_parent != null) m_parent.m_children.Add(this);
			if (worldPositionStays) {
				position = wp;
				rotation = wr;
				if ((object)m_parent != null) {
					Vector3 ps = m_parent.lossyScale;
					m_localScale = new Vector3(SafeDiv(ws.x, ps.x), SafeDiv(ws.y, ps.y), SafeDiv(ws.z, ps.z));
				} else {
					m_localScale = ws;
				}
			}
			if ((object)m_gameObject != null) Engine.RefreshActivation(m_gameObject);
		}

		static float SafeDiv(float a, float b) { return b == 0f ? 0f : a / b; }

		// A child by name, or a path of names separated by '/'.
		public Transform Find(string name)
		{
			Transform t = this;
			foreach (string part in name.Split('/')) {
				Transform next = null;
				foreach (Transform c in t.m_children) if (c.name == part) { next = c; break; }
				if ((object)next == null) return null;
				t = next;
			}
			return t;
		}

		public Vector3 localPosition { get { return m_localPosition; } set { m_localPosition = value; } }
		public Quaternion localRotation { get { return m_localRotation; } set { m_localRotation = value; } }
		public Vector3 localScale { get { return m_localScale; } set { m_localScale = value; } }

		public Vector3 position {
			get { return (object)m_parent == null ? m_localPosition : m_parent.TransformPoint(m_localPosition); }
			set { m_localPosition = (object)m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}
		public Quaternion rotation {
			get { return (object)m_parent == null ? m_localRotation : m_parent.rotation * m_localRotation; }
			set { m_localRotation = (object)m_parent == null ? value : Quaternion.Inverse(m_parent.rotation) * value; }
		}
		public Vector3 eulerAngles { get { return rotation.eulerAngles; } set { rotation = Quaternion.Euler(value); } }
		public Vector3 lossyScale {
			// Scales multiply axis by axis and ignore rotation. Under a rotated parent with
			// unequal scale, this differs from Unity, where lossyScale follows the world matrix.
			get { return (object)m_parent == null ? m_localScale : Vector3.Scale(m_parent.lossyScale, m_localScale); }
		}

		public Vector3 right { get { return rotation * Vector3.right; } set { rotation = Quaternion.FromToRotation(Vector3.right, value); } }
		public Vector3 up { get { return rotation * Vector3.up; } set { rotation = Quaternion.FromToRotation(Vector3.up, value); } }
		public Vector3 forward { get { return rotation * Vector3.forward; } set { rotation = Quaternion.LookRotation(value); } }

		public Matrix4x4 localToWorldMatrix {
			get {
				Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, m_localScale);
				return (object)m_parent == null ? local : m_parent.localToWorldMatrix * local;
			}
		}
		// localToWorldMatrix with every zero scale replaced by a tiny one, so that it can be inverted
		// (a flat object still gets hit by rays).
		internal Matrix4x4 InvertibleLocalToWorld {
			get {
				Vector3 s = new Vector3(NonZero(m_localScale.x), NonZero(m_localScale.y), NonZero(m_localScale.z));
				Matrix4x4 local = Matrix4x4.TRS(m_localPosition, m_localRotation, s);
				return (object)m_parent == null ? local : m_parent.InvertibleLocalToWorld * local;
			}
		}
		static float NonZero(float f) { return Mathf.Abs(f) < 1e-6f ? (f < 0f ? -1e-6f : 1e-6f) : f; }
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }

		public Vector3 TransformPoint(Vector3 p) { return localToWorldMatrix.MultiplyPoint3x4(p); }
		public Vector3 InverseTransformPoint(Vector3 p) { return worldToLocalMatrix.MultiplyPoint3x4(p); }

		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
			Quaternion q = Quaternion.AngleAxis(angle, axis);
			if (relativeTo == Space.Self) m_localRotation = m_localRotation * q;
			else rotation = q * rotation;
		}
	}
}
