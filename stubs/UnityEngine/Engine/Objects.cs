// Stand-in for the Unity engine (UnityEngine): the object model. Object, GameObject, Component, Behaviour,
// MonoBehaviour, with Unity's rules: AddComponent runs Awake (and OnEnable) at once, a destroyed Object equals
// null, Destroy takes effect at the end of the frame, messages are found by name whatever their access.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine
{
	[Flags]
	public enum HideFlags { None = 0, DontSave = 52 }

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute { }

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		internal Type m_Type0;
		public RequireComponent(Type requiredComponent) { m_Type0 = requiredComponent; }
	}

	public class Object
	{
		static int s_NextId;
		internal volatile bool _destroyed;
		string _name;
		readonly int _id = System.Threading.Interlocked.Increment(ref s_NextId);

		public virtual string name { get { return _name ?? ""; } set { _name = value; } }
		public HideFlags hideFlags { get; set; }
		public override string ToString() { return name + " (" + GetType().FullName + ")"; }
		public override int GetHashCode() { return _id; }
		public override bool Equals(object other) { return other is Object ? this == (Object)other : other == null && _destroyed; }

		static bool IsNull(Object o) { return (object)o == null || o._destroyed; }
		public static implicit operator bool(Object o) { return !IsNull(o); }
		public static bool operator ==(Object a, Object b)
		{
			if (IsNull(a) || IsNull(b)) return IsNull(a) && IsNull(b);
			return ReferenceEquals(a, b);
		}
		public static bool operator !=(Object a, Object b) { return !(a == b); }

		public static void Destroy(Object obj) { Destroy(obj, 0f); }
		public static void Destroy(Object obj, float t) { if ((object)obj != null) Engine.QueueDestroy(obj, t); }
		public static void DestroyImmediate(Object obj) { Engine.DestroyNow(obj); }
		/// <summary>
		/// The allowDestroyingAssets argument is ignored. Unity refuses to destroy an asset unless
		/// it is true.
		/// </summary>
		public static void DestroyImmediate(Object obj, bool allowDestroyingAssets) { Engine.DestroyNow(obj); }

		public static Object Instantiate(Object original) { return Engine.Instantiate(original, null, null); }
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation) { return Engine.Instantiate(original, position, rotation); }
		public static T Instantiate<T>(T original) where T : Object { return (T)Engine.Instantiate(original, null, null); }

		public static T FindObjectOfType<T>() where T : Object { return (T)FindObjectOfType(typeof(T)); }
		public static Object FindObjectOfType(Type type)
		{
			foreach (GameObject go in Engine.AllSceneObjects(false))
				foreach (Component c in go.ComponentsSnapshot())
					if (type.IsInstanceOfType(c)) return c;
			return null;
		}
		public static T[] FindObjectsOfType<T>() where T : Object
		{
			List<T> found = new List<T>();
			foreach (GameObject go in Engine.AllSceneObjects(false))
				foreach (Component c in go.ComponentsSnapshot())
					if (c is T) found.Add((T)(object)c);
			return found.ToArray();
		}
	}

	public sealed class GameObject : Object
	{
		internal readonly List<Component> _components = new List<Component>();
		internal bool _activeSelf = true;
		internal bool _template;

		public GameObject() : this("New Game Object") { }
		public GameObject(string name) : this(name, false, false) { Engine.AddRoot(this); }
		internal GameObject(string name, bool template, bool rect)
		{
			this.name = name;
			_template = template;
			Component t = Engine.CreateComponent(rect ? typeof(RectTransform) : typeof(Transform), this);
			_components.Add(t);
		}

		public Transform transform { get { lock (Engine.Sync) return (Transform)_components[0]; } }
		public GameObject gameObject { get { return this; } }
		/// <summary>
		/// Any string is accepted as a tag here, whereas Unity throws when the tag is not defined.
		/// </summary>
		public string tag { get; set; } = "Untagged";
		public bool activeSelf { get { return _activeSelf; } }
		public bool activeInHierarchy
		{
			get
			{
				if (_destroyed) return false;
				for (Transform t = transform; t != null; t = t._parent)
					if (!t.gameObject._activeSelf) return false;
				return true;
			}
		}
		public void SetActive(bool value)
		{
			if (_activeSelf == value || _destroyed) return;
			bool was = activeInHierarchy;
			_activeSelf = value;
			if (was != activeInHierarchy) Engine.ActivationChanged(this);
		}

		public Renderer renderer { get { return GetComponent<Renderer>(); } }

		internal Component[] ComponentsSnapshot() { lock (Engine.Sync) return _components.ToArray(); }

		public T AddComponent<T>() where T : Component { return (T)AddComponent(typeof(T)); }
		public Component AddComponent(Type componentType) { return Engine.AddComponent(this, componentType); }

		public T GetComponent<T>() { foreach (Component c in ComponentsSnapshot()) if (c is T) return (T)(object)c; return default(T); }
		public Component GetComponent(Type type) { foreach (Component c in ComponentsSnapshot()) if (type.IsInstanceOfType(c)) return c; return null; }
		public T[] GetComponents<T>() { List<T> l = new List<T>(); foreach (Component c in ComponentsSnapshot()) if (c is T) l.Add((T)(object)c); return l.ToArray(); }
		public T GetComponentInChildren<T>() { T[] all = GetComponentsInChildren<T>(); return all.Length > 0 ? all[0] : default(T); }
		/// Only objects active in the hierarchy, as Unity does.
		public T[] GetComponentsInChildren<T>()
		{
			List<T> l = new List<T>();
			foreach (Component c in Engine.ComponentsInChildren(this, false)) if (c is T) l.Add((T)(object)c);
			return l.ToArray();
		}

		/// Finds an active object by name, or by path ("a/b/c"; a leading '/' means from a root).
		public static GameObject Find(string name)
		{
			if (name == null) return null;
			bool fromRoot = name.StartsWith("/");
			string[] parts = name.Trim('/').Split('/');
			foreach (GameObject go in Engine.AllSceneObjects(false))
			{
				if (go.name != parts[0] || (fromRoot && go.transform._parent != null)) continue;
				Transform t = go.transform;
				for (int i = 1; i < parts.Length && t != null; i++) t = Engine.ActiveChild(t, parts[i]);
				if (t != null) return t.gameObject;
			}
			return null;
		}
	}

	public class Component : Object
	{
		internal GameObject _gameObject;
		protected Component() { _gameObject = Engine.t_Constructing; }
		public GameObject gameObject { get { return _gameObject; } }
		public Transform transform { get { return _gameObject != null ? _gameObject.transform : null; } }
		public override string name { get { return _gameObject != null ? _gameObject.name : base.name; } set { if (_gameObject != null) _gameObject.name = value; else base.name = value; } }
		public Renderer renderer { get { return GetComponent<Renderer>(); } }
		public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }

		public T GetComponent<T>() { return _gameObject.GetComponent<T>(); }
		public Component GetComponent(Type type) { return _gameObject.GetComponent(type); }
		public T[] GetComponents<T>() { return _gameObject.GetComponents<T>(); }
		public T GetComponentInChildren<T>() { return _gameObject.GetComponentInChildren<T>(); }
		public T[] GetComponentsInChildren<T>() { return _gameObject.GetComponentsInChildren<T>(); }
	}

	public class Behaviour : Component
	{
		internal bool _enabled = true;
		public bool enabled
		{
			get { return _enabled; }
			set { if (_enabled == value) return; _enabled = value; Engine.RefreshEnabled(this); }
		}
		internal bool isActiveAndEnabled { get { return _enabled && _gameObject != null && _gameObject.activeInHierarchy; } }
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool _awoken, _started, _onEnableCalled;


		public Coroutine StartCoroutine(IEnumerator routine) { return Engine.StartCoroutine(this, routine, null); }
		public Coroutine StartCoroutine(string methodName) { return StartCoroutine(methodName, null); }
		public Coroutine StartCoroutine(string methodName, object value)
		{
			MethodInfo m = Engine.FindMethod(GetType(), methodName, value != null);
			if (m == null) { Debug.LogError("Coroutine '" + methodName + "' couldn't be started!"); return null; }
			IEnumerator routine = m.Invoke(this, value != null ? new object[] { value } : null) as IEnumerator;
			return routine == null ? null : Engine.StartCoroutine(this, routine, methodName);
		}
		public void StopCoroutine(string methodName) { Engine.StopCoroutines(this, c => c.Method == methodName); }
		public void StopCoroutine(IEnumerator routine) { Engine.StopCoroutines(this, c => c.Routine == routine); }
		public void StopCoroutine(Coroutine routine) { Engine.StopCoroutines(this, c => c == routine); }
	}
}
