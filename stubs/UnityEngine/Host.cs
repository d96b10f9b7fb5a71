// Stand-in's own host API (not Unity's): the frame loop, input queue and scene reset a console player drives, plus the engine's internal object registry and message dispatch.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public enum HostInputType { MouseDown, MouseUp, MouseMove, KeyDown, KeyUp, ScrollWheel }

	public struct HostInput
	{
		public HostInputType type;
		/// <summary>Screen point, origin TOP LEFT.</summary>
		public Vector2 position;
		/// <summary>0 left, 1 right, 2 middle.</summary>
		public int button;
		public KeyCode keyCode;
		/// <summary>Typed character on KeyDown, else '\0'.</summary>
		public char character;
		/// <summary>ScrollWheel: notches, positive = up.</summary>
		public float delta;
		public int clickCount;

		public static HostInput MouseDown(float x, float y, int button = 0, int clickCount = 1)
		{ return new HostInput { type = HostInputType.MouseDown, position = new Vector2(x, y), button = button, clickCount = clickCount }; }
		public static HostInput MouseUp(float x, float y, int button = 0, int clickCount = 1)
		{ return new HostInput { type = HostInputType.MouseUp, position = new Vector2(x, y), button = button, clickCount = clickCount }; }
	}

	public static partial class Host
	{
		/// <summary>Called by Application.LoadLevel at the end of the frame to rebuild the scene.</summary>
		public static Action SceneLoader;

		/// <summary>Runs one frame: input, Start/Update/coroutines/LateUpdate, GUI, end of frame, time.</summary>
		public static void RunFrame()
		{
			List<HostInput> inputs = Input.BeginFrame();

			// As in Unity, input events reach OnGUI before Update; the Repaint pass comes after LateUpdate.
			RunGui(GuiBehaviours(), inputs);

			foreach (MonoBehaviour b in StartPending())
				if (b.m_live && !b.m_destroyed) MessageDispatch.Call(b, "Update");
			Engine.ResumeCoroutines();
			foreach (MonoBehaviour b in StartPending())
				if (b.m_live && !b.m_destroyed) MessageDispatch.Call(b, "LateUpdate");

			StartPending();
			RunGui(GuiBehaviours(), null);

			Engine.EndOfFrame();
			Time.AdvanceFrame();
		}

		/// <summary>
		/// Starts the live behaviours not started yet, so one created during the frame is started
		/// before its next message; answers the live behaviours.
		/// </summary>
		private static List<MonoBehaviour> StartPending()
		{
			List<MonoBehaviour> behaviours = Engine.LiveBehaviours();
			foreach (MonoBehaviour b in behaviours)
				if (b.m_live && !b.m_destroyed && !b.m_started) {
					b.m_started = true;
					MessageDispatch.Call(b, "Start");
				}
			return behaviours;
		}

		private static List<MonoBehaviour> GuiBehaviours()
		{
			List<MonoBehaviour> guiBehaviours = new List<MonoBehaviour>();
			foreach (MonoBehaviour b in Engine.LiveBehaviours())
				if (MessageDispatch.Has(b.GetType(), "OnGUI")) guiBehaviours.Add(b);
			return guiBehaviours;
		}

		/// <summary>Implemented by the GUI part: runs OnGUI for each input event given, or for Repaint when given none.</summary>
		static partial void RunGui(List<MonoBehaviour> behaviours, List<HostInput> inputs);

		public static void QueueInput(HostInput input) { Input.Queue(input); }

		public static bool QuitRequested { get { return Engine.QuitRequested; } }

		public static void SetScreenSize(int w, int h) { Screen.SetSize(w, h); }

		public static string PlayerPrefsPath { get { return PlayerPrefs.FilePath; } set { PlayerPrefs.FilePath = value; } }

		/// <summary>Sends OnApplicationFocus(focused) to every active behaviour.</summary>
		public static void SetApplicationFocus(bool focused)
		{
			foreach (MonoBehaviour b in Engine.LiveBehaviours())
				if (!b.m_destroyed) MessageDispatch.Call(b, "OnApplicationFocus", focused);
		}

		/// <summary>Destroys every object at once and clears the engine state, for a fresh scene in the same process.</summary>
		public static void Reset()
		{
			foreach (GameObject go in Engine.GameObjects.ToArray())
				if (!go.m_destroyed && (object)go.transform.parent == null) Engine.DestroyNow(go);
			Engine.Clear();
			Input.ResetState();
			Time.ResetState();
			Screen.ResetState();
			Application.ResetState();
			RenderTexture.active = null;
		}

		/// <summary>Live GameObjects in creation order.</summary>
		public static IEnumerable<GameObject> AllGameObjects {
			get {
				foreach (GameObject go in Engine.GameObjects.ToArray())
					if (!go.m_destroyed) yield return go;
			}
		}
	}

	internal static class MessageDispatch
	{
		static readonly Dictionary<(Type, string), MethodInfo[]> s_cache = new Dictionary<(Type, string), MethodInfo[]>();

		static MethodInfo[] Find(Type type, string name)
		{
			var key = (type, name);
			MethodInfo[] found;
			if (s_cache.TryGetValue(key, out found)) return found;
			List<MethodInfo> list = new List<MethodInfo>();
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && t != typeof(object); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(flags))
					if (m.Name == name && !m.IsGenericMethodDefinition) list.Add(m);
			found = list.ToArray();
			s_cache[key] = found;
			return found;
		}

		internal static bool Has(Type type, string name) { return Find(type, name).Length > 0; }

		/// <summary>Invokes the message if the target's type has it; prints an exception without rethrowing.</summary>
		internal static bool Call(Object target, string method, params object[] args)
		{
			if ((object)target == null) return false;
			if (args == null) args = new object[0];
			foreach (MethodInfo m in Find(target.GetType(), method)) {
				if (m.GetParameters().Length != args.Length) continue;
				Invoke(target, m, args);
				return true;
			}
			return false;
		}

		// SendMessage's rule: a method taking the value, or one taking nothing.
		internal static bool CallWithOptionalArgument(Object target, string method, object value)
		{
			MethodInfo[] methods = Find(target.GetType(), method);
			MethodInfo noArg = null, oneArg = null;
			foreach (MethodInfo m in methods) {
				ParameterInfo[] ps = m.GetParameters();
				if (ps.Length == 0 && noArg == null) noArg = m;
				else if (ps.Length == 1 && oneArg == null && (value == null ? !ps[0].ParameterType.IsValueType : ps[0].ParameterType.IsInstanceOfType(value))) oneArg = m;
			}
			MethodInfo chosen = value == null ? (noArg ?? oneArg) : (oneArg ?? noArg);
			if (chosen == null) return false;
			Invoke(target, chosen, chosen.GetParameters().Length == 0 ? new object[0] : new object[] { value });
			return true;
		}

		static void Invoke(Object target, MethodInfo m, object[] args)
		{
			try {
				object result = m.Invoke(target, args);
				if (result is IEnumerator routine && target is MonoBehaviour mb && !mb.m_destroyed)
					mb.StartCoroutine(routine);
			} catch (TargetInvocationException e) {
				Debug.LogException(e.InnerException ?? e, target);
			} catch (Exception e) {
				Debug.LogException(e, target);
			}
		}
	}

	// The engine's internal state: objects in creation order, activation, destruction, coroutines, end of frame.
	internal static class Engine
	{
		internal static readonly List<GameObject> GameObjects = new List<GameObject>();
		internal static readonly List<Component> Components = new List<Component>();
		static readonly List<Coroutine> s_coroutines = new List<Coroutine>();
		static readonly List<Object> s_pendingDestroy = new List<Object>();
		internal static int PendingLevel = -1;
		internal static bool PendingQuit, QuitCancelled, QuitRequested;

		internal static void Clear()
		{
			GameObjects.Clear();
			Components.Clear();
			s_coroutines.Clear();
			s_pendingDestroy.Clear();
			PendingLevel = -1;
			PendingQuit = QuitCancelled = QuitRequested = false;
		}

		internal static void RegisterGameObject(GameObject go) { GameObjects.Add(go); }

		internal static void AttachComponent(GameObject go, Component c)
		{
			c.m_gameObject = go;
			go.m_components.Add(c);
			Components.Add(c);
		}

		internal static List<MonoBehaviour> LiveBehaviours()
		{
			List<MonoBehaviour> list = new List<MonoBehaviour>();
			foreach (Component c in Components)
				if (c is MonoBehaviour mb && mb.m_live && !mb.m_destroyed) list.Add(mb);
			return list;
		}

		internal static void RefreshActivation(GameObject go)
		{
			if (go.m_destroyed) return;
			foreach (Component c in go.m_components.ToArray()) RefreshActivation(c);
			foreach (Transform child in go.transform.m_children.ToArray()) RefreshActivation(child.gameObject);
		}

		internal static void RefreshActivation(Component c)
		{
			MonoBehaviour mb = c as MonoBehaviour;
			if ((object)mb == null || mb.m_destroyed) return;
			GameObject go = mb.gameObject;
			if (go.activeInHierarchy && !mb.m_awoken) {
				mb.m_awoken = true;
				MessageDispatch.Call(mb, "Awake");
			}
			if (mb.m_destroyed) return;
			bool live = go.activeInHierarchy && mb.enabled;
			if (live && !mb.m_live) {
				mb.m_live = true;
				MessageDispatch.Call(mb, "OnEnable");
			} else if (!live && mb.m_live) {
				mb.m_live = false;
				MessageDispatch.Call(mb, "OnDisable");
			}
			if (!go.activeInHierarchy) StopCoroutines(mb);
		}

		internal static void QueueDestroy(Object obj)
		{
			if (!s_pendingDestroy.Contains(obj)) s_pendingDestroy.Add(obj);
		}

		internal static void DestroyNow(Object obj)
		{
			if (obj.m_destroyed) return;
			if (obj is GameObject go) DestroyGameObject(go);
			else if (obj is Transform) Debug.LogError("Destroying the transform component is not allowed; destroy the GameObject instead.");
			else if (obj is Component c) DestroyComponent(c);
			else obj.m_destroyed = true;
		}

		static void CollectHierarchy(GameObject go, List<GameObject> into)
		{
			into.Add(go);
			foreach (Transform child in go.transform.m_children) CollectHierarchy(child.gameObject, into);
		}

		static void DestroyGameObject(GameObject root)
		{
			List<GameObject> all = new List<GameObject>();
			CollectHierarchy(root, all);
			foreach (GameObject g in all)
				foreach (Component c in g.m_components.ToArray())
					if (c is MonoBehaviour mb && mb.m_live && !mb.m_destroyed) {
						mb.m_live = false;
						MessageDispatch.Call(mb, "OnDisable");
					}
			foreach (GameObject g in all)
				foreach (Component c in g.m_components.ToArray())
					if (c is MonoBehaviour mb && mb.m_awoken && !mb.m_destroyed) MessageDispatch.Call(mb, "OnDestroy");
			HashSet<Component> dead = new HashSet<Component>();
			foreach (GameObject g in all) {
				foreach (Component c in g.m_components) {
					c.m_destroyed = true;
					dead.Add(c);
					if (c is MonoBehaviour mb) { mb.m_live = false; StopCoroutines(mb); }
				}
				g.m_destroyed = true;
			}
			Components.RemoveAll(c => dead.Contains(c));
			GameObjects.RemoveAll(g => g.m_destroyed);
			Transform parent = root.transform.parent;
			if ((object)parent != null) parent.m_children.Remove(root.transform);
		}

		static void DestroyComponent(Component c)
		{
			if (c is MonoBehaviour mb) {
				if (mb.m_live) { mb.m_live = false; MessageDispatch.Call(mb, "OnDisable"); }
				if (mb.m_awoken && !mb.m_destroyed) MessageDispatch.Call(mb, "OnDestroy");
				StopCoroutines(mb);
			}
			c.m_destroyed = true;
			if ((object)c.m_gameObject != null) c.m_gameObject.m_components.Remove(c);
			Components.Remove(c);
		}

		internal static void ProcessDestroys()
		{
			for (int guard = 0; s_pendingDestroy.Count > 0 && guard < 100; guard++) {
				Object[] batch = s_pendingDestroy.ToArray();
				s_pendingDestroy.Clear();
				foreach (Object o in batch) if (!o.m_destroyed) DestroyNow(o);
			}
		}

		internal static void EndOfFrame()
		{
			ProcessDestroys();
			if (PendingLevel >= 0) {
				int level = PendingLevel;
				PendingLevel = -1;
				foreach (GameObject go in GameObjects.ToArray())
					if (!go.m_destroyed && (object)go.transform.parent == null && !go.m_dontDestroyOnLoad) DestroyNow(go);
				ProcessDestroys();
				Application.SetLoadedLevel(level);
				if (Host.SceneLoader != null) {
					try { Host.SceneLoader(); } catch (Exception e) { Debug.LogException(e); }
				}
				ProcessDestroys();
			}
			if (PendingQuit) {
				PendingQuit = false;
				QuitCancelled = false;
				foreach (Component c in Components.ToArray())
					if (c is MonoBehaviour mb && !mb.m_destroyed && mb.m_awoken && mb.gameObject.activeInHierarchy)
						MessageDispatch.Call(mb, "OnApplicationQuit");
				if (!QuitCancelled) QuitRequested = true;
			}
		}

		// ---- coroutines ----

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { m_owner = owner, m_routine = routine };
			s_coroutines.Add(co);
			Step(co);
			return co;
		}

		static void Step(Coroutine co)
		{
			object yielded;
			try {
				if (!co.m_routine.MoveNext()) { co.m_done = true; return; }
				yielded = co.m_routine.Current;
			} catch (Exception e) {
				co.m_done = true;
				Debug.LogException(e, co.m_owner);
				return;
			}
			// Whatever the routine yields, whether null, a WaitForSeconds or another coroutine, it
			// resumes on the next frame here, unlike Unity, which waits for the given time, the
			// end of the frame or the nested coroutine to finish.
			co.m_resumeFrame = Time.frameCount + 1;
		}

		internal static void ResumeCoroutines()
		{
			foreach (Coroutine co in s_coroutines.ToArray()) {
				if (co.m_done) continue;
				if (co.m_owner.m_destroyed || !co.m_owner.gameObject.activeInHierarchy) { co.m_done = true; continue; }
				if (Time.frameCount < co.m_resumeFrame) continue;
				Step(co);
			}
			s_coroutines.RemoveAll(c => c.m_done);
		}

		internal static void StopCoroutines(MonoBehaviour owner)
		{
			foreach (Coroutine co in s_coroutines) if (ReferenceEquals(co.m_owner, owner)) co.m_done = true;
		}
	}
}
