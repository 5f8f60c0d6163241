// Stand-in for the Unity engine (UnityEngine): Resources, reading Host.ResourcesRoot. Paths are relative, without
// extension. A prefab is the text file "<path>.prefab" (format below) and loads as a GameObject template that is
// not in the scene (its components don't run; Instantiate makes the live copy). A text asset is "<path>.<any
// extension>" (TextAsset); a missing one is null. Art types asked for by type (Sprite, Texture, AudioClip, Font,
// Material, Shader ...) with no file are blank placeholders named after the path (a PNG file loads as itself); a
// material asked for without a type is the file "<path>.mat" (not read), a blank placeholder too.
//
// Prefab format: one line an object, indented by depth (tabs or spaces, consistently), the first line the root:
//     Name: ComponentType, ComponentType
// The part after ':' is optional; "Name (inactive)" starts the object inactive; blank lines and lines starting
// with '#' are ignored. "ComponentType(Field=value; Field=value)" sets inspector values: a number, bool or
// string (without spaces), or an array of those, its items separated by spaces. Component types are found
// by simple name (or full name) in the loaded assemblies. An object gets a RectTransform when it lists
// RectTransform or a UnityEngine.UI component, or its parent has one. A renderer gets one blank material.
// Binding, when the template is loaded: a field of an app component (public or [SerializeField]) typed GameObject,
// Transform or a Component type (or an array / List<> of those) whose value is null binds to the object named
// like the field (case ignored, a leading "_" or "m_" stripped from both): the nearest among the holder's
// descendants, else anywhere in the prefab. Arrays / lists take the objects named "<field>_0", "<field>_1" ... or
// else the children of the object named like the field, in order. A single field the prefab leaves out gets a new
// child of that name under the holder, carrying a component of the field's type (GameObject / Transform: plain).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

		internal static void ClearCache() { lock (s_Cache) s_Cache.Clear(); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (path == null) return null;
			Type type = systemTypeInstance ?? typeof(Object);
			path = path.Replace('\\', '/').Trim('/');
			string key = type.FullName + "|" + path;
			lock (s_Cache)
			{
				Object cached;
				if (s_Cache.TryGetValue(key, out cached) && cached != null) return cached;
				Object asset = LoadUncached(path, type);
				if (asset != null) s_Cache[key] = asset;
				return asset;
			}
		}

		public static ResourceRequest LoadAsync(string path) { return LoadAsync(path, typeof(Object)); }
		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }
		public static ResourceRequest LoadAsync(string path, Type type) { return new ResourceRequest { m_Asset = Load(path, type) }; }

		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
		public static void UnloadAsset(Object assetToUnload)
		{
			lock (s_Cache)
				foreach (string k in s_Cache.Keys.ToList())
					if ((object)s_Cache[k] == assetToUnload) s_Cache.Remove(k);
		}

		static string File(string path, string extension)
		{
			string full = Path.Combine(Host.ResourcesRoot, path);
			string dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
			if (!Directory.Exists(dir)) return null;
			if (extension != null) { string f = full + extension; return System.IO.File.Exists(f) ? f : null; }
			foreach (string f in Directory.GetFiles(dir, name + ".*").OrderBy(f => f, StringComparer.Ordinal))
				if (Path.GetFileNameWithoutExtension(f) == name && !f.EndsWith(".prefab") && !f.EndsWith(".meta")) return f;
			return null;
		}

		static Object LoadUncached(string path, Type type)
		{
			string name = Path.GetFileName(path);
			if (type == typeof(Object) || type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				string prefab = File(path, ".prefab");
				if (prefab != null)
				{
					GameObject go = PrefabLoader.Load(prefab, name);
					return type == typeof(Component) || !typeof(Component).IsAssignableFrom(type) ? go : go.GetComponent(type);
				}
				if (type != typeof(Object)) return null;
			}
			string file = File(path, null);
			if (type == typeof(Object) && file != null && file.EndsWith(".mat"))
				return Placeholder(typeof(Material), name, file);
			if (type == typeof(Object) || type == typeof(TextAsset))
				return file != null ? new TextAsset(name, System.IO.File.ReadAllBytes(file)) : null;
			if (!typeof(Object).IsAssignableFrom(type)) return null;
			return Placeholder(type, name, file);
		}

		/// A blank asset of the type asked for; a Texture2D or Sprite is read from a PNG file when there is one.
		static Object Placeholder(Type type, string name, string file)
		{
			Object asset;
			if (type == typeof(Texture) || type == typeof(Texture2D) || type == typeof(Sprite))
			{
				Texture2D tex = new Texture2D(8, 8);
				if (file != null) tex.LoadImage(System.IO.File.ReadAllBytes(file));
				tex.name = name;
				asset = type == typeof(Sprite) ? Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f)) : (Object)tex;
			}
			else if (type == typeof(Material)) asset = new Material(Shader.Find("Diffuse"));
			else if (type.IsAbstract) return null;
			else
			{
				try { asset = (Object)Activator.CreateInstance(type, true); }
				catch (MissingMethodException) { return null; }
			}
			asset.name = name;
			return asset;
		}
	}

	internal static class PrefabLoader
	{
		static readonly Dictionary<string, Type> s_Types = new Dictionary<string, Type>();

		internal static GameObject Load(string file, string name)
		{
			GameObject root = null;
			List<KeyValuePair<int, GameObject>> stack = new List<KeyValuePair<int, GameObject>>();
			int lineNo = 0;
			foreach (string raw in System.IO.File.ReadAllLines(file))
			{
				lineNo++;
				string line = raw.TrimEnd();
				string text = line.TrimStart();
				if (text.Length == 0 || text.StartsWith("#")) continue;
				int indent = line.Length - text.Length;
				while (stack.Count > 0 && stack[stack.Count - 1].Key >= indent) stack.RemoveAt(stack.Count - 1);
				GameObject parent = stack.Count > 0 ? stack[stack.Count - 1].Value : null;
				if (parent == null && root != null) throw new FormatException(file + ":" + lineNo + ": a prefab has one root");
				int colon = text.IndexOf(':');
				string objName = (colon < 0 ? text : text.Substring(0, colon)).Trim();
				bool inactive = objName.EndsWith("(inactive)");
				if (inactive) objName = objName.Substring(0, objName.Length - 10).TrimEnd();
				List<Type> types = new List<Type>();
				List<string> values = new List<string>();
				if (colon >= 0)
					foreach (string entry in text.Substring(colon + 1).Split(','))
					{
						string tn = entry.Split('(')[0].Trim();
						if (tn.Length == 0) continue;
						Type t = FindType(tn);
						if (t == null) Debug.LogError(file + ":" + lineNo + ": unknown component type " + tn);
						else { types.Add(t); values.Add(entry.Contains("(") ? entry.Substring(entry.IndexOf('(') + 1).TrimEnd().TrimEnd(')') : ""); }
					}
				bool rect = (parent != null && parent.transform is RectTransform)
					|| types.Any(t => t == typeof(RectTransform) || t.Namespace == "UnityEngine.UI");
				GameObject go = new GameObject(objName, true, rect);
				go._activeSelf = !inactive;
				if (parent != null) Engine.Reparent(go.transform, parent.transform, -1);
				for (int i = 0; i < types.Count; i++)
				{
					Component comp = Engine.AddComponent(go, types[i]);
					// A renderer from the art carries a material; a blank one stands in for it.
					if (comp is Renderer) ((Renderer)comp).materials = new Material[] { new Material((Shader)null) { name = objName } };
					SetValues(comp, values[i]);
				}
				if (root == null) root = go;
				stack.Add(new KeyValuePair<int, GameObject>(indent, go));
			}
			if (root == null) throw new FormatException(file + ": empty prefab");
			Bind(root);
			return root;
		}

		/// Sets the "Field=value; Field=value" inspector values on a component of the template.
		static void SetValues(Component c, string values)
		{
			foreach (string pair in values.Split(';'))
			{
				if (pair.Trim().Length == 0) continue;
				string[] kv = pair.Split('=');
				FieldInfo f = c.GetType().GetField(kv[0].Trim(), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				Type et = f.FieldType.IsArray ? f.FieldType.GetElementType() : f.FieldType;
				string[] items = kv[1].Split(' ', StringSplitOptions.RemoveEmptyEntries);
				Array array = Array.CreateInstance(et, items.Length);
				for (int i = 0; i < items.Length; i++)
					array.SetValue(Convert.ChangeType(items[i], et, System.Globalization.CultureInfo.InvariantCulture), i);
				f.SetValue(c, f.FieldType.IsArray ? array : array.GetValue(0));
			}
		}

		internal static Type FindType(string name)
		{
			lock (s_Types)
			{
				Type t;
				if (s_Types.TryGetValue(name, out t)) return t;
				t = Search(name);
				if (t == null)
				{
					// assemblies not yet loaded: load the references of the loaded ones, then search again
					foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
						foreach (AssemblyName r in a.GetReferencedAssemblies())
							try { Assembly.Load(r); } catch (Exception) { }
					t = Search(name);
				}
				if (t != null) s_Types[name] = t;
				return t;
			}
		}
		static Type Search(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type[] types;
				try { types = a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { types = e.Types.Where(x => x != null).ToArray(); }
				foreach (Type t in types)
					if ((t.Name == name || t.FullName == name) && typeof(Component).IsAssignableFrom(t) && !t.IsAbstract) return t;
			}
			return null;
		}

		static string Norm(string n)
		{
			if (n.StartsWith("m_")) n = n.Substring(2);
			else if (n.StartsWith("_")) n = n.Substring(1);
			return n.ToLowerInvariant();
		}

		static List<GameObject> Breadth(GameObject from, bool includeSelf)
		{
			List<GameObject> list = new List<GameObject>();
			Queue<Transform> q = new Queue<Transform>();
			q.Enqueue(from.transform);
			while (q.Count > 0)
			{
				Transform t = q.Dequeue();
				if (includeSelf || t.gameObject != from) list.Add(t.gameObject);
				foreach (Transform c in t.ChildrenSnapshot()) q.Enqueue(c);
			}
			return list;
		}
		static GameObject Named(GameObject holder, GameObject root, string norm)
		{
			foreach (GameObject g in Breadth(holder, false)) if (Norm(g.name) == norm) return g;
			foreach (GameObject g in Breadth(root, true)) if (Norm(g.name) == norm) return g;
			return null;
		}

		static bool Bindable(Type t) { return t == typeof(GameObject) || typeof(Component).IsAssignableFrom(t); }

		/// The value an object gives a field of type t (its GameObject, transform, or component, added when missing).
		static object ValueFor(GameObject g, Type t)
		{
			if (t == typeof(GameObject)) return g;
			if (t == typeof(Transform)) return g.transform;
			Component c = g.GetComponent(t);
			if (c == null && !t.IsAbstract && !t.IsInterface) c = Engine.AddComponent(g, t);
			return c;
		}

		static void Bind(GameObject root)
		{
			Queue<Component> work = new Queue<Component>();
			foreach (GameObject g in Breadth(root, true)) foreach (Component c in g.ComponentsSnapshot()) work.Enqueue(c);
			HashSet<Component> done = new HashSet<Component>();
			while (work.Count > 0)
			{
				Component comp = work.Dequeue();
				if (!done.Add(comp) || comp is Transform) continue;
				for (Type t = comp.GetType(); t != null && !Engine.IsEngineBase(t); t = t.BaseType)
				{
					if (t.Namespace != null && t.Namespace.StartsWith("UnityEngine")) continue;
					foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
						if (Engine.IsSerialized(f)) BindField(comp, f, root, work);
				}
			}
		}

		static void BindField(Component comp, FieldInfo f, GameObject root, Queue<Component> work)
		{
			Type ft = f.FieldType;
			bool isList = ft.IsGenericType && ft.GetGenericTypeDefinition() == typeof(List<>);
			Type et = ft.IsArray ? ft.GetElementType() : isList ? ft.GetGenericArguments()[0] : ft;
			if (!Bindable(et)) return;
			object current = f.GetValue(comp);
			string norm = Norm(f.Name);
			if (ft.IsArray || isList)
			{
				if (current != null && ((IList)current).Count > 0) return;
				List<GameObject> items = new List<GameObject>();
				for (int i = 0; ; i++)
				{
					GameObject g = Named(comp.gameObject, root, norm + "_" + i);
					if (g == null) break;
					items.Add(g);
				}
				if (items.Count == 0)
				{
					GameObject holder = Named(comp.gameObject, root, norm);
					if (holder != null) foreach (Transform c in holder.transform.ChildrenSnapshot()) items.Add(c.gameObject);
				}
				IList list = ft.IsArray ? (IList)Array.CreateInstance(et, items.Count) : (IList)Activator.CreateInstance(ft);
				for (int i = 0; i < items.Count; i++)
				{
					object v = ValueFor(items[i], et);
					if (ft.IsArray) list[i] = v; else list.Add(v);
				}
				f.SetValue(comp, list);
				return;
			}
			if (current != null && (!(current is Object) || (Object)current != null)) return;
			GameObject target = Named(comp.gameObject, root, norm);
			if (target == null)
			{
				string childName = f.Name.StartsWith("m_") ? f.Name.Substring(2) : f.Name.TrimStart('_');
				target = new GameObject(childName, true, comp.transform is RectTransform);
				Engine.Reparent(target.transform, comp.transform, -1);
			}
			Component before = target.GetComponent(et == typeof(GameObject) ? typeof(Transform) : et);
			object value = ValueFor(target, et);
			if (value is Component && value != (object)before) work.Enqueue((Component)value);
			if (value != null) f.SetValue(comp, value);
			else Debug.LogWarning("Prefab " + root.name + ": can't bind " + comp.GetType().Name + "." + f.Name);
		}
	}
}
