// Stand-in for the Unity engine (UnityEngine): the engine's own state, the frame loop and the object life cycle
// (not Unity API). Registries sit behind one lock; every loop iterates over a snapshot, so worker threads may
// create or destroy objects while a frame runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	/// The stand-in's host API (not Unity API): runs frames and resets the engine between programs.
	public static partial class Host
	{
		static string s_ResourcesRoot;
		public static string ResourcesRoot
		{
			get { return s_ResourcesRoot ?? System.IO.Path.Combine(AppContext.BaseDirectory, "Resources"); }
			set { s_ResourcesRoot = value; Resources.ClearCache(); }
		}
		/// Game time a frame advances.
		public static float FrameStep { get; set; } = 1f / 30f;
		/// Scene root objects, in order.
		public static IEnumerable<GameObject> RootObjects { get { lock (Engine.Sync) return Engine.Roots.ToArray(); } }

		public static void RunFrames(int n) { for (int i = 0; i < n; i++) RunFrame(); }
		public static void RunFrame() { Engine.RunFrame(); }

		/// Destroys every object and clears all engine state (time back to 0), so a fresh program can start.
		public static void Reset()
		{
			foreach (GameObject go in RootObjects) Engine.DestroyNow(go);
			lock (Engine.Sync)
			{
				Engine.Roots.Clear(); Engine.Behaviours.Clear(); Engine.Coroutines.Clear(); Engine.PendingDestroy.Clear();
				Time.Reset();
			}
			ResetEngineState();
			OnReset();
		}
		static partial void OnReset();
	}

	internal static class Engine
	{
		internal static readonly object Sync = new object();
		internal static readonly List<GameObject> Roots = new List<GameObject>();
		internal static readonly List<MonoBehaviour> Behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> Coroutines = new List<Coroutine>();
		internal static readonly List<KeyValuePair<Object, float>> PendingDestroy = new List<KeyValuePair<Object, float>>();
		[ThreadStatic] internal static GameObject t_Constructing;
		static int s_Phase;

		// ---------------------------------------------------------------- registries

		internal static void AddRoot(GameObject go) { lock (Sync) Roots.Add(go); }

		/// Every scene object, depth first from the roots; only those active in the hierarchy unless includeInactive.
		internal static List<GameObject> AllSceneObjects(bool includeInactive)
		{
			List<GameObject> list = new List<GameObject>();
			GameObject[] roots;
			lock (Sync) roots = Roots.ToArray();
			foreach (GameObject r in roots) Collect(r.transform, includeInactive, list);
			return list;
		}
		static void Collect(Transform t, bool includeInactive, List<GameObject> list)
		{
			if (t.gameObject._destroyed || (!includeInactive && !t.gameObject._activeSelf)) return;
			list.Add(t.gameObject);
			foreach (Transform c in t.ChildrenSnapshot()) Collect(c, includeInactive, list);
		}
		internal static List<Component> ComponentsInChildren(GameObject go, bool includeInactive)
		{
			List<GameObject> objs = new List<GameObject>();
			if (includeInactive || go.activeInHierarchy) Collect(go.transform, includeInactive, objs);
			List<Component> list = new List<Component>();
			foreach (GameObject o in objs) list.AddRange(o.ComponentsSnapshot());
			return list;
		}
		internal static Transform ActiveChild(Transform t, string name)
		{
			foreach (Transform c in t.ChildrenSnapshot()) if (c.name == name && c.gameObject._activeSelf) return c;
			return null;
		}
		static void Subtree(Transform t, List<GameObject> list)
		{
			list.Add(t.gameObject);
			foreach (Transform c in t.ChildrenSnapshot()) Subtree(c, list);
		}

		/// Moves t under p (null: a root) at index (-1 or past the end: last).
		internal static void Reparent(Transform t, Transform p, int index)
		{
			lock (Sync)
			{
				GameObject go = t.gameObject;
				if (t._parent != null) t._parent._children.Remove(t); else Roots.Remove(go);
				t._parent = p;
				bool inScene = !go._template && (p == null || !p.gameObject._template);
				IList list = p != null ? (IList)p._children : inScene ? Roots : null;
				if (list == null) return;
				object item = p != null ? (object)t : go;
				if (index < 0 || index > list.Count) index = list.Count;
				list.Insert(index, item);
			}
		}

		// ---------------------------------------------------------------- components and messages

		internal static Component CreateComponent(Type type, GameObject go)
		{
			GameObject saved = t_Constructing;
			t_Constructing = go;
			try
			{
				ConstructorInfo ci = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
				Component c = ci != null ? (Component)ci.Invoke(null) : (Component)RuntimeHelpers.GetUninitializedObject(type);
				c._gameObject = go;
				return c;
			}
			catch (TargetInvocationException e) { throw e.InnerException; }
			finally { t_Constructing = saved; }
		}

		internal static Component AddComponent(GameObject go, Type type)
		{
			if (type == null || !typeof(Component).IsAssignableFrom(type) || type.IsAbstract) { Debug.LogError("AddComponent: not a component type " + type); return null; }
			if (typeof(Transform).IsAssignableFrom(type))
			{
				if (type == typeof(RectTransform) && !(go.transform is RectTransform)) return ToRectTransform(go);
				return go.transform;
			}
			foreach (RequireComponent rc in type.GetCustomAttributes(typeof(RequireComponent), true))
				if (go.GetComponent(rc.m_Type0) == null) AddComponent(go, rc.m_Type0);
			Component c = CreateComponent(type, go);
			lock (Sync)
			{
				go._components.Add(c);
				if (c is MonoBehaviour && !go._template) Behaviours.Add((MonoBehaviour)c);
			}
			MonoBehaviour mb = c as MonoBehaviour;
			if (mb != null && !go._template && go.activeInHierarchy) { Awake(mb); RefreshEnabled(mb); }
			return c;
		}

		/// Replaces the object's Transform with a RectTransform, as Unity does.
		internal static RectTransform ToRectTransform(GameObject go)
		{
			Transform old = go.transform;
			RectTransform rt = (RectTransform)CreateComponent(typeof(RectTransform), go);
			lock (Sync)
			{
				rt._parent = old._parent;
				rt._localPosition = old._localPosition; rt._localRotation = old._localRotation; rt._localScale = old._localScale;
				if (old._parent != null) old._parent._children[old._parent._children.IndexOf(old)] = rt;
				foreach (Transform c in old._children) { c._parent = rt; rt._children.Add(c); }
				old._children.Clear();
				go._components[0] = rt;
				old._destroyed = true;
			}
			return rt;
		}

		static readonly Dictionary<Type, Dictionary<string, MethodInfo>> s_Messages = new Dictionary<Type, Dictionary<string, MethodInfo>>();

		/// A parameterless (or one-parameter) instance method by name, whatever its access, the most derived first.
		internal static MethodInfo FindMethod(Type type, string name, bool oneParam)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					if (m.Name == name && !m.IsGenericMethodDefinition && (m.GetParameters().Length == (oneParam ? 1 : 0) || (!oneParam && m.GetParameters().Length == 0)))
						return m;
			return null;
		}

		internal static object Send(MonoBehaviour b, string message)
		{
			MethodInfo m;
			lock (s_Messages)
			{
				Dictionary<string, MethodInfo> map;
				if (!s_Messages.TryGetValue(b.GetType(), out map)) s_Messages[b.GetType()] = map = new Dictionary<string, MethodInfo>();
				if (!map.TryGetValue(message, out m)) map[message] = m = FindMethod(b.GetType(), message, false);
			}
			if (m == null) return null;
			try { return m.Invoke(b, null); }
			catch (TargetInvocationException e) { Debug.LogException(e.InnerException); }
			return null;
		}

		internal static void Awake(MonoBehaviour b)
		{
			if (b._awoken || b._destroyed) return;
			b._awoken = true;
			Send(b, "Awake");
		}

		/// Calls OnEnable / OnDisable when the behaviour's active-and-enabled state has changed.
		internal static void RefreshEnabled(Behaviour beh)
		{
			MonoBehaviour b = beh as MonoBehaviour;
			if (b == null || b._gameObject == null || b._gameObject._template) return;
			bool want = !b._destroyed && b._enabled && b._awoken && b._gameObject.activeInHierarchy;
			if (want == b._onEnableCalled) return;
			b._onEnableCalled = want;
			Send(b, want ? "OnEnable" : "OnDisable");
		}

		/// After an object's active-in-hierarchy state changed: Awake / OnEnable or OnDisable through its subtree.
		internal static void ActivationChanged(GameObject go)
		{
			if (go._template) return;
			List<GameObject> objs = new List<GameObject>();
			Subtree(go.transform, objs);
			foreach (GameObject o in objs)
			{
				bool active = o.activeInHierarchy;
				foreach (Component c in o.ComponentsSnapshot())
				{
					MonoBehaviour b = c as MonoBehaviour;
					if (b == null) continue;
					if (active) Awake(b);
					RefreshEnabled(b);
					if (!active) StopCoroutines(b, co => true);
				}
			}
		}

		// ---------------------------------------------------------------- destroy

		internal static void QueueDestroy(Object obj, float t)
		{
			lock (Sync) PendingDestroy.Add(new KeyValuePair<Object, float>(obj, Time.time + t));
		}

		internal static void DestroyNow(Object obj)
		{
			if ((object)obj == null || obj._destroyed) return;
			GameObject go = obj as GameObject;
			Component comp = obj as Component;
			if (go != null)
			{
				List<GameObject> objs = new List<GameObject>();
				Subtree(go.transform, objs);
				foreach (GameObject o in objs)
					foreach (Component c in o.ComponentsSnapshot()) DestroyComponent(c);
				lock (Sync)
				{
					Transform t = go.transform;
					if (t._parent != null) t._parent._children.Remove(t); else Roots.Remove(go);
					foreach (GameObject o in objs) { o._destroyed = true; o.transform._destroyed = true; }
				}
			}
			else if (comp != null)
			{
				if (comp is Transform) { Debug.LogError("Destroying the transform component is not allowed."); return; }
				DestroyComponent(comp);
				lock (Sync) comp._gameObject._components.Remove(comp);
			}
			else obj._destroyed = true;
		}

		static void DestroyComponent(Component c)
		{
			if (c is Transform || c._destroyed) return;
			MonoBehaviour b = c as MonoBehaviour;
			if (b != null)
			{
				if (b._onEnableCalled) { b._onEnableCalled = false; Send(b, "OnDisable"); }
				StopCoroutines(b, co => true);
				if (b._awoken) Send(b, "OnDestroy");
				lock (Sync) Behaviours.Remove(b);
			}
			c._destroyed = true;
		}

		// ---------------------------------------------------------------- instantiate

		internal static Object Instantiate(Object original, Vector3? position, Quaternion? rotation)
		{
			if ((object)original == null) throw new ArgumentException("The Object you want to instantiate is null.");
			Component comp = original as Component;
			GameObject go = original as GameObject ?? (comp != null ? comp.gameObject : null);
			if (go == null)
			{
				// Assets other than Material and Texture2D are copied field by field and share any
				// arrays or objects they refer to, so a cloned TextAsset shares its bytes; Unity's
				// Instantiate gives an independent copy.
				Object copy = original is Material ? new Material((Material)original) : (Object)MemberwiseCloneOf(original);
				if (copy is Texture2D) ((Texture2D)copy).m_Pixels = (Color32[])((Texture2D)copy).m_Pixels.Clone();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<object, object> map = new Dictionary<object, object>();
			GameObject clone = CloneTree(go.transform, null, map);
			clone.name = go.name + "(Clone)";
			foreach (KeyValuePair<object, object> kv in map)
				if (kv.Key is Component && !(kv.Key is Transform)) CopyFields((Component)kv.Key, (Component)kv.Value, map);
			if (position.HasValue) clone.transform.position = position.Value;
			if (rotation.HasValue) clone.transform.rotation = rotation.Value;
			lock (Sync)
			{
				Roots.Add(clone);
				foreach (object o in map.Values) if (o is MonoBehaviour) Behaviours.Add((MonoBehaviour)o);
			}
			if (clone.activeInHierarchy) ActivationChanged(clone);
			return comp != null ? (Object)map[comp] : clone;
		}

		static readonly MethodInfo s_MemberwiseClone = typeof(object).GetMethod("MemberwiseClone", BindingFlags.Instance | BindingFlags.NonPublic);
		static object MemberwiseCloneOf(object o) { return s_MemberwiseClone.Invoke(o, null); }

		/// Builds the clone's objects and components (fresh instances; fields are copied afterwards).
		internal static GameObject CloneTree(Transform src, Transform parent, Dictionary<object, object> map)
		{
			GameObject sgo = src.gameObject;
			bool template = parent != null && parent.gameObject._template;
			GameObject go = new GameObject(sgo.name, template, src is RectTransform);
			go._activeSelf = sgo._activeSelf; go.tag = sgo.tag;
			Transform t = go.transform;
			t._localPosition = src._localPosition; t._localRotation = src._localRotation; t._localScale = src._localScale;
			RectTransform srt = src as RectTransform, rt = t as RectTransform;
			if (srt != null)
			{
				rt._anchorMin = srt._anchorMin; rt._anchorMax = srt._anchorMax; rt._anchoredPosition = srt._anchoredPosition;
				rt._sizeDelta = srt._sizeDelta; rt._pivot = srt._pivot;
			}
			map[sgo] = go; map[src] = t;
			if (parent != null) lock (Sync) { t._parent = parent; parent._children.Add(t); }
			foreach (Component c in sgo.ComponentsSnapshot())
			{
				if (c is Transform) continue;
				Component nc = CreateComponent(c.GetType(), go);
				if (c is Behaviour) ((Behaviour)nc)._enabled = ((Behaviour)c)._enabled;
				lock (Sync) go._components.Add(nc);
				map[c] = nc;
			}
			foreach (Transform child in src.ChildrenSnapshot()) CloneTree(child, t, map);
			return go;
		}

		static readonly Dictionary<Type, FieldInfo[]> s_CopyFields = new Dictionary<Type, FieldInfo[]>();

		/// Copies what Unity serializes: app fields that are public or [SerializeField], and every field of the
		/// engine's own component types, when of a value type, string, Object, or an array / List of those.
		/// References into the cloned tree are remapped; other reference fields keep the fresh instance's value.
		static void CopyFields(Component src, Component dst, Dictionary<object, object> map)
		{
			foreach (FieldInfo f in CopyableFields(src.GetType()))
			{
				object v = f.GetValue(src);
				if (v == null) { f.SetValue(dst, null); continue; }
				Type ft = f.FieldType;
				if (ft.IsArray)
				{
					Array a = (Array)v, na = Array.CreateInstance(ft.GetElementType(), a.Length);
					for (int i = 0; i < a.Length; i++) na.SetValue(Remap(a.GetValue(i), map), i);
					v = na;
				}
				else if (ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>))
				{
					IList l = (IList)Activator.CreateInstance(ft);
					foreach (object o in (IList)v) l.Add(Remap(o, map));
					v = l;
				}
				else v = Remap(v, map);
				f.SetValue(dst, v);
			}
		}
		static object Remap(object v, Dictionary<object, object> map)
		{
			object r;
			return v != null && map.TryGetValue(v, out r) ? r : v;
		}
		static bool Copyable(Type t)
		{
			return t.IsValueType || t == typeof(string) || typeof(Object).IsAssignableFrom(t);
		}
		internal static bool IsEngineBase(Type t)
		{
			return t == typeof(Object) || t == typeof(Component) || t == typeof(Behaviour) || t == typeof(MonoBehaviour) || typeof(Transform).IsAssignableFrom(t);
		}
		internal static bool IsSerialized(FieldInfo f)
		{
			return !f.IsStatic && !f.IsLiteral && !f.IsInitOnly && !f.IsDefined(typeof(NonSerializedAttribute), false) && (f.IsPublic || f.IsDefined(typeof(SerializeField), false));
		}
		static FieldInfo[] CopyableFields(Type type)
		{
			lock (s_CopyFields)
			{
				FieldInfo[] fields;
				if (s_CopyFields.TryGetValue(type, out fields)) return fields;
				List<FieldInfo> list = new List<FieldInfo>();
				for (Type t = type; t != null && !IsEngineBase(t); t = t.BaseType)
				{
					bool engineType = t.Namespace != null && t.Namespace.StartsWith("UnityEngine");
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						if (f.IsInitOnly || !(engineType || IsSerialized(f))) continue;
						Type ft = f.FieldType;
						Type et = ft.IsArray ? ft.GetElementType() : ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>) ? ft.GetGenericArguments()[0] : ft;
						if (Copyable(et)) list.Add(f);
					}
				}
				return s_CopyFields[type] = list.ToArray();
			}
		}

		// ---------------------------------------------------------------- coroutines

		internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine, string method)
		{
			if (routine == null) return null;
			if (owner._destroyed || !owner.gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
				return null;
			}
			Coroutine co = new Coroutine { Owner = owner, Routine = routine, Method = method };
			lock (Sync) Coroutines.Add(co);
			Step(co);
			return co;
		}

		internal static void StopCoroutines(MonoBehaviour owner, Predicate<Coroutine> which)
		{
			lock (Sync)
				foreach (Coroutine co in Coroutines.ToArray())
					if (co.Owner == (object)owner && which(co)) { co.Done = true; Coroutines.Remove(co); }
		}

		static void Step(Coroutine co)
		{
			bool more;
			try { more = co.Routine.MoveNext(); }
			catch (Exception e) { Debug.LogException(e); more = false; }
			if (!more || co.Done)
			{
				co.Done = true;
				List<Coroutine> waiters = new List<Coroutine>();
				lock (Sync)
				{
					Coroutines.Remove(co);
					foreach (Coroutine w in Coroutines) if (w.Wait == (object)co && !w.Done && !w.Owner._destroyed && w.Owner.gameObject.activeInHierarchy) waiters.Add(w);
				}
				foreach (Coroutine w in waiters) Step(w);
				return;
			}
			object y = co.Routine.Current;
			co.Stamp = s_Phase;
			co.Frame = Time.frameCount;
			if (y is IEnumerator)
			{
				Coroutine inner = new Coroutine { Owner = co.Owner, Routine = (IEnumerator)y };
				lock (Sync) Coroutines.Add(inner);
				Step(inner);
				y = inner;
			}
			co.Wait = y;
			WaitForSeconds ws = y as WaitForSeconds;
			if (ws != null) co.Until = Time.time + ws.m_Seconds;
		}

		static bool Ready(Coroutine co, int phase, bool endOfFrame)
		{
			if (co.Done || co.Stamp >= phase) return false;
			object w = co.Wait;
			if (w is WaitForEndOfFrame) return endOfFrame;
			if (endOfFrame) return false;
			if (w is Coroutine) return ((Coroutine)w).Done;
			if (co.Frame >= Time.frameCount) return false;
			if (w is WaitForSeconds) return Time.time >= co.Until;
			if (w is WWW) return ((WWW)w).isDone;
			if (w is AsyncOperation) return ((AsyncOperation)w).isDone;
			return true;
		}

		static void RunCoroutines(bool endOfFrame)
		{
			int phase = ++s_Phase;
			Coroutine[] list;
			lock (Sync) list = Coroutines.ToArray();
			foreach (Coroutine co in list)
			{
				if (co.Done) continue;
				if (co.Owner._destroyed || !co.Owner.gameObject.activeInHierarchy) { StopCoroutines(co.Owner, c => c == co); continue; }
				if (Ready(co, phase, endOfFrame)) Step(co);
			}
		}

		// ---------------------------------------------------------------- the frame

		static MonoBehaviour[] LiveBehaviours()
		{
			lock (Sync) return Behaviours.ToArray();
		}

		/// <summary>
		/// A frame sends only Start, Update and LateUpdate, with coroutines after Update and
		/// end-of-frame coroutines after LateUpdate; unlike Unity, no FixedUpdate, OnGUI or other
		/// per-frame message is sent, and nothing is rendered.
		/// </summary>
		internal static void RunFrame()
		{
			Time.Advance(Host.FrameStep);
			s_Phase++;
			foreach (MonoBehaviour b in LiveBehaviours())
				if (!b._destroyed && !b._started && b.isActiveAndEnabled)
				{
					b._started = true;
					IEnumerator e = Send(b, "Start") as IEnumerator;
					if (e != null) b.StartCoroutine(e);
				}
			foreach (MonoBehaviour b in LiveBehaviours())
				if (!b._destroyed && b._started && b.isActiveAndEnabled) Send(b, "Update");
			RunCoroutines(false);
			foreach (MonoBehaviour b in LiveBehaviours())
				if (!b._destroyed && b._started && b.isActiveAndEnabled) Send(b, "LateUpdate");
			RunCoroutines(true);
			List<Object> due = new List<Object>();
			lock (Sync)
				for (int i = 0; i < PendingDestroy.Count; i++)
					if (PendingDestroy[i].Value <= Time.time) { due.Add(PendingDestroy[i].Key); PendingDestroy.RemoveAt(i--); }
			foreach (Object o in due) DestroyNow(o);
		}
	}

	public class YieldInstruction { }

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour Owner;
		internal IEnumerator Routine;
		internal string Method;
		internal object Wait;
		internal int Stamp, Frame;
		internal float Until;
		internal volatile bool Done;
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float m_Seconds;
		public WaitForSeconds(float seconds) { m_Seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		internal int m_Frame = Time.frameCount;
		/// Done from the frame after it was made.
		public bool isDone { get { return Time.frameCount > m_Frame; } }
	}

	public sealed class ResourceRequest : AsyncOperation
	{
		internal Object m_Asset;
		public Object asset { get { return m_Asset; } }
	}

	public static class Time
	{
		static float s_Time, s_Delta;
		static int s_Frame;
		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return s_Delta; } }
		/// <summary>
		/// frameCount is internal in this stub, so app code cannot read it; Unity's Time.frameCount
		/// is public.
		/// </summary>
		internal static int frameCount { get { return s_Frame; } }
		/// <summary>
		/// Time moves by the fixed step passed in (Host.FrameStep) each frame, however much real
		/// time has passed; in Unity, deltaTime follows the real frame time.
		/// </summary>
		internal static void Advance(float step) { lock (Engine.Sync) { s_Frame++; s_Delta = step; s_Time += step; } }
		internal static void Reset() { s_Time = 0; s_Delta = 0; s_Frame = 0; }
	}
}
