// Stand-in for UnityEngine's Object and GameObject: Unity's null rules, deferred Destroy, FindObjectsOfType, components and activity.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Object
	{
		static int s_nextInstanceId;

		internal bool m_destroyed;
		readonly int m_instanceId;
		string m_name = "";

		public Object() { m_instanceId = System.Threading.Interlocked.Increment(ref s_nextInstanceId); }

		public virtual string name { get { return m_name; } set { m_name = value ?? ""; } }
		public HideFlags hideFlags { get; set; }

		static bool IsAlive(Object o) { return !((object)o == null) && !o.m_destroyed; }

		public static bool operator ==(Object a, Object b)
		{
			bool aNull = (object)a == null, bNull = (object)b == null;
			if (aNull && bNull) return true;
			if (bNull) return !IsAlive(a);
			if (aNull) return !IsAlive(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }
		public static implicit operator bool(Object exists) { return IsAlive(exists); }

		public override bool Equals(object other)
		{
			if (other == null) return !IsAlive(this);
			return ReferenceEquals(this, other);
		}
		public override int GetHashCode() { return m_instanceId; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t)
		{
			if (!IsAlive(obj)) return;
			// The delay t is ignored and the object is queued for destruction at once, unlike
			// Unity, which destroys it only after t seconds have passed.
			Engine.QueueDestroy(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject go = target as GameObject;
			if ((object)go == null && target is Component c) go = c.gameObject;
			if ((object)go == null) return;
			go.m_dontDestroyOnLoad = true;
		}

		public static Object Instantiate(Object original)
		{
			if (!IsAlive(original)) throw new ArgumentException("The Object you want to instantiate is null.");
			Object copy = original.Clone();
			if ((object)copy == null) throw new NotSupportedException("Instantiate is not supported for " + original.GetType().Name + " in this stand-in.");
			copy.name = original.name + "(Clone)";
			return copy;
		}
		public static T Instantiate<T>(T original) where T : Object { return (T)Instantiate((Object)original); }

		// Makes a copy for Instantiate; types that can be copied override it.
		internal virtual Object Clone() { return null; }

		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			if (typeof(GameObject).IsAssignableFrom(type)) {
				foreach (GameObject go in Engine.GameObjects)
					if (!go.m_destroyed && go.activeInHierarchy) found.Add(go);
			} else if (typeof(Component).IsAssignableFrom(type) || type.IsInterface) {
				foreach (Component c in Engine.Components)
					if (!c.m_destroyed && type.IsInstanceOfType(c) && c.gameObject.activeInHierarchy) found.Add(c);
			}
			Type elementType = typeof(Object).IsAssignableFrom(type) ? type : typeof(Object);
			Object[] result = (Object[])Array.CreateInstance(elementType, found.Count);
			for (int i = 0; i < found.Count; i++) result[i] = found[i];
			return result;
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> m_components = new List<Component>();
		internal bool m_dontDestroyOnLoad;
		bool m_activeSelf = true;
		Transform m_transform;

		public GameObject(string name) : this(name, new Type[0]) { }
		public GameObject(string name, params Type[] components)
		{
			this.name = name;
			tag = "Untagged";
			m_transform = new Transform();
			Engine.AttachComponent(this, m_transform);
			Engine.RegisterGameObject(this);
			if (components != null)
				foreach (Type t in components) AddComponent(t);
		}

		public Transform transform { get { return m_transform; } }
		public int layer { get; set; }
		/// <summary>
		/// Any string is stored here; Unity throws when a tag is set that is not defined in the
		/// project's tag settings.
		/// </summary>
		public string tag { get; set; }
		public bool activeInHierarchy {
			get {
				if (m_destroyed || !m_activeSelf) return false;
				Transform p = m_transform.parent;
				return (object)p == null || p.gameObject.activeInHierarchy;
			}
		}

		public void SetActive(bool value)
		{
			if (m_destroyed || m_activeSelf == value) return;
			m_activeSelf = value;
			Engine.RefreshActivation(this);
		}

		public Component AddComponent(Type componentType)
		{
			if (componentType == null || !typeof(Component).IsAssignableFrom(componentType) || componentType.IsAbstract) {
				Debug.LogError("AddComponent asking for invalid type " + componentType);
				return null;
			}
			if (componentType == typeof(Transform)) {
				Debug.LogError("Can't add component 'Transform' to " + name + " because such a component is already added to the game object!");
				return null;
			}
			Component c = (Component)Activator.CreateInstance(componentType, true);
			Engine.AttachComponent(this, c);
			c.OnAttachedInternal();
			Engine.RefreshActivation(c);
			return c;
		}
		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }

		public Component GetComponent(Type type)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && type.IsInstanceOfType(c)) return c;
			return null;
		}
		public T GetComponent<T>() { return (T)(object)GetComponent(typeof(T)); }
		public Component GetComponent(string type)
		{
			foreach (Component c in m_components)
				if (!c.m_destroyed && (c.GetType().Name == type || c.GetType().FullName == type)) return c;
			return null;
		}

		public void SendMessage(string methodName, SendMessageOptions options) { SendMessage(methodName, null, options); }
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			if (m_destroyed || !activeInHierarchy) return;
			bool received = false;
			foreach (Component c in m_components.ToArray()) {
				if (c.m_destroyed || !(c is MonoBehaviour)) continue;
				if (MessageDispatch.CallWithOptionalArgument(c, methodName, value)) received = true;
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
				Debug.LogError("SendMessage " + methodName + " has no receiver!");
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		public static GameObject Find(string name)
		{
			if (name == null) return null;
			if (name.Contains("/")) {
				string[] parts = name.Trim('/').Split('/');
				foreach (GameObject go in Engine.GameObjects) {
					if (go.m_destroyed || !go.activeInHierarchy || go.name != parts[0]) continue;
					if (name.StartsWith("/") && (object)go.transform.parent != null) continue;
					Transform t = go.transform;
					for (int i = 1; i < parts.Length && (object)t != null; i++) t = t.Find(parts[i]);
					if ((object)t != null && t.gameObject.activeInHierarchy) return t.gameObject;
				}
				return null;
			}
			foreach (GameObject go in Engine.GameObjects)
				if (!go.m_destroyed && go.name == name && go.activeInHierarchy) return go;
			return null;
		}
	}
}
