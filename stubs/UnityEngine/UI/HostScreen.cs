// Stand-in's own host API (not Unity API): the screen-and-touch commands. Prints the active UI tree and
// drives it as a user would: taps (pointer handlers, Button.onClick, Toggle), drags (drag handlers), touches and
// swipes that the finger-gesture plug-in reports, typing into an InputField (text, then onEndEdit), and running frames.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
	public static partial class Host
	{
		/// <summary>One active object as the screen commands name it.</summary>
		private class ScreenObject
		{
			public GameObject Object;
			public string Path;       // names joined by '/', "[i]" after a name that active siblings share
			public string PlainPath;  // the same without the "[i]"
			public int Depth;         // depth below the topmost shown object
			public bool Shown;        // a RectTransform, or under one
		}

		private const string ScreenHelp =
			"tree                  print the active UI: each object's path, text=, input=, on=, value=, pos=, color=,\n" +
			"                      interactable=false, [button], playing=; then the open web page: url=, its scripts\n" +
			"click <path>          tap the object (pointer handlers, Button.onClick, Toggle)\n" +
			"drag <path> <x1> <y1> <x2> <y2>  drag a finger over the object from one point to another (offsets from its\n" +
			"                      centre, y up), hold it there for half a second, then lift it (drag handlers)\n" +
			"touch <path> <x> <y>  tap the screen at that offset from the object's centre, as the finger-gesture\n" +
			"                      plug-in reports it (finger down, up, tap), for what listens to touches, not to the UI\n" +
			"swipe <path> <x1> <y1> <x2> <y2>  swipe a finger over the screen from one point to the other (offsets from the\n" +
			"                      object's centre, y up) in a third of a second, as the finger-gesture plug-in reports it\n" +
			"                      (finger down, drag begin, moves, drag end, finger up), for what listens to drags, not to the UI\n" +
			"type <path> <text>    set the InputField's text, then end the edit (onEndEdit)\n" +
			"page <url>            the open web page goes to the url: a uniwebview://... url is a message to the app\n" +
			"scripts               print every script the app ran on the open web page in full (tree cuts them at 100 characters)\n" +
			"answer <result>       the open web page answers a script the app ran on it with that result (OnEvalJavaScriptFinished)\n" +
			"location <lat> <lon>  switch the device's location on, at that position; location off switches it off\n" +
			"screen <w> <h>        resize the screen to w x h pixels\n" +
			"frames <n>            run n frames\n" +
			"help                  this list\n" +
			"A path is the full path from a root or its end (unique among active objects); in type, quote it with \"...\" when it has spaces;\n" +
			"siblings sharing a name are told apart as Name[0], Name[1] ...";

		/// <summary>
		/// A plug-in's stand-in that shows a web page over the UI (not Unity API): tree prints what it shows, and the
		/// page and answer commands act as the page.
		/// </summary>
		public interface IHostWebPage
		{
			/// <summary>What tree prints of the open page (its url, the scripts the app ran on it); null while none is open.</summary>
			string Shown { get; }
			/// <summary>Every script the app ran on the open page, in order and in full.</summary>
			IEnumerable<string> Scripts { get; }
			/// <summary>The page goes to aUrl: a message to the app when the app catches its scheme. Returns what to print.</summary>
			string Navigate(string aUrl);
			/// <summary>The page answers a script the app ran on it with aResult. Returns what to print.</summary>
			string Answer(string aResult);
		}

		/// <summary>The active UI tree as text, one object a line, indented by depth; then the open web page.</summary>
		public static string Tree()
		{
			StringBuilder sb = new StringBuilder();
			foreach (ScreenObject entry in ActiveScreenObjects())
			{
				IHostWebPage page = WebPage(entry.Object);
				if (page != null)
					sb.Append(entry.Path).Append(' ').Append(page.Shown).Append('\n');
				if (!entry.Shown)
					continue;
				sb.Append(' ', entry.Depth * 2).Append(entry.Path);
				AppendValues(sb, entry.Object);
				sb.Append('\n');
			}
			return sb.ToString().TrimEnd('\n');
		}

		/// <summary>Taps the object at aPath: pointer enter/down/up/click/exit, as Unity's event system sends them.</summary>
		public static string Click(string aPath)
		{
			string error;
			ScreenObject entry = FindScreenObject(aPath, out error);
			if (entry == null)
				return error;

			GameObject target = entry.Object;
			GameObject clickObject = EventHandlerObject<IPointerClickHandler>(target);
			Selectable control = clickObject != null ? clickObject.GetComponent<Selectable>() : null;
			if (BlockedByCanvasGroup(target) || (control != null && !control.IsInteractable()))
				return entry.Path + " is not interactable";

			PointerEventData data = new PointerEventData();
			data.position = target.transform.position;
			List<string> errors = new List<string>();

			List<GameObject> hovered = new List<GameObject>();
			for (Transform t = target.transform; t != null; t = t.parent)
				hovered.Add(t.gameObject);
			foreach (GameObject go in hovered)
				SendEvent<IPointerEnterHandler>(go, h => h.OnPointerEnter(data), errors);
			GameObject pressObject = EventHandlerObject<IPointerDownHandler>(target);
			if (pressObject != null)
				SendEvent<IPointerDownHandler>(pressObject, h => h.OnPointerDown(data), errors);
			else
				pressObject = clickObject;
			if (pressObject != null)
				SendEvent<IPointerUpHandler>(pressObject, h => h.OnPointerUp(data), errors);
			if (clickObject != null && clickObject == pressObject)
				SendEvent<IPointerClickHandler>(clickObject, h => h.OnPointerClick(data), errors);
			foreach (GameObject go in hovered)
				if (go != null)
					SendEvent<IPointerExitHandler>(go, h => h.OnPointerExit(data), errors);

			string result = "clicked " + entry.Path;
			if (pressObject == null)
				result += " (nothing there takes a tap)";
			return errors.Count == 0 ? result : result + " (error: " + string.Join("; ", errors) + ")";
		}

		/// <summary>
		/// Drags over the object at aPath (or its nearest parent with a drag handler): begin-drag at aFrom, drag to aTo,
		/// frames for half a second with the finger held there, then end-drag; points are screen offsets from the
		/// object's centre.
		/// </summary>
		public static string Drag(string aPath, Vector2 aFrom, Vector2 aTo)
		{
			string error;
			ScreenObject entry = FindScreenObject(aPath, out error);
			if (entry == null)
				return error;
			GameObject target = EventHandlerObject<IDragHandler>(entry.Object);
			if (target == null)
				return "nothing at " + entry.Path + " takes a drag";

			Vector2 centre = ScreenCentre(target);
			PointerEventData data = new PointerEventData();
			List<string> errors = new List<string>();
			data.position = centre + aFrom;
			SendEvent<IBeginDragHandler>(target, h => h.OnBeginDrag(data), errors);
			data.position = centre + aTo;
			SendEvent<IDragHandler>(target, h => h.OnDrag(data), errors);
			RunFrames((int)(0.5f / FrameStep));
			SendEvent<IEndDragHandler>(target, h => h.OnEndDrag(data), errors);
			string result = "dragged " + target.name;
			return errors.Count == 0 ? result : result + " (error: " + string.Join("; ", errors) + ")";
		}

		/// <summary>
		/// Set by the finger-gesture plug-in's stand-in: reports the one finger going down on the screen at a point
		/// (Began), moving to a point (Moved) and lifting there (Ended).
		/// </summary>
		public static Action<TouchPhase, Vector2> Finger;

		/// <summary>Frames a swipe takes from the first point to the last, the finger moving a step each frame.</summary>
		private const int SwipeFrames = 10;

		/// <summary>Taps the screen at aAt from the centre of the object at aPath: the finger goes down and up there.</summary>
		public static string Touch(string aPath, Vector2 aAt)
		{
			return MoveFinger(aPath, aAt, aAt, 0, "touched ");
		}

		/// <summary>
		/// Swipes a finger over the screen from aFrom to aTo (offsets from the centre of the object at aPath): down at
		/// the first point, a step further each frame for SwipeFrames frames, up at the last point.
		/// </summary>
		public static string Swipe(string aPath, Vector2 aFrom, Vector2 aTo)
		{
			return MoveFinger(aPath, aFrom, aTo, SwipeFrames, "swiped ");
		}

		private static string MoveFinger(string aPath, Vector2 aFrom, Vector2 aTo, int aFrames, string aDone)
		{
			string error;
			ScreenObject entry = FindScreenObject(aPath, out error);
			if (entry == null)
				return error;
			if (Finger == null)
				return "no touch input";
			Vector2 centre = ScreenCentre(entry.Object);
			Finger(TouchPhase.Began, centre + aFrom);
			for (int i = 1; i <= aFrames; i++)
			{
				RunFrame();
				Finger(TouchPhase.Moved, centre + Vector2.Lerp(aFrom, aTo, (float)i / aFrames));
			}
			if (aFrames > 0)
				RunFrame();
			Finger(TouchPhase.Ended, centre + aTo);
			return aDone + entry.Path;
		}

		/// <summary>The screen point of an object's position: its offset from its root plus the screen's centre (RectTransformUtility).</summary>
		private static Vector2 ScreenCentre(GameObject aObject)
		{
			Vector3 offset = aObject.transform.position - aObject.transform.root.position;
			return new Vector2(offset.x + Screen.width / 2f, offset.y + Screen.height / 2f);
		}

		/// <summary>Types aText into the InputField at aPath (or its nearest child or parent field): sets text, then calls onEndEdit.</summary>
		public static string Type(string aPath, string aText)
		{
			string error;
			ScreenObject entry = FindScreenObject(aPath, out error);
			if (entry == null)
				return error;

			InputField field = entry.Object.GetComponentInChildren<InputField>();
			for (Transform t = entry.Object.transform; field == null && t != null; t = t.parent)
				field = t.GetComponent<InputField>();
			if (field == null)
				return "no input field at " + entry.Path;
			if (BlockedByCanvasGroup(field.gameObject) || !field.TakesInput())
				return entry.Path + " is not interactable";

			try
			{
				field.text = aText ?? string.Empty;
				field.onEndEdit.Invoke(field.text);
			}
			catch (Exception e)
			{
				Debug.LogError(e.ToString());
				return "typed into " + entry.Path + " (error: " + e.Message + ")";
			}
			return "typed into " + entry.Path;
		}

		/// <summary>The open web page a stand-in shows on aObject, or null.</summary>
		private static IHostWebPage WebPage(GameObject aObject)
		{
			foreach (Component component in aObject.GetComponents<Component>())
				if (component is IHostWebPage page && page.Shown != null)
					return page;
			return null;
		}

		/// <summary>The open web page, or null.</summary>
		private static IHostWebPage OpenWebPage()
		{
			foreach (ScreenObject entry in ActiveScreenObjects())
			{
				IHostWebPage page = WebPage(entry.Object);
				if (page != null)
					return page;
			}
			return null;
		}

		/// <summary>Runs one screen-and-touch command line (tree, click, type, frames, help) and returns what to print.</summary>
		public static string Execute(string aCommandLine)
		{
			string rest = (aCommandLine ?? string.Empty).Trim();
			string command = NextWord(ref rest).ToLowerInvariant();
			switch (command)
			{
				case "":
					return string.Empty;
				case "help":
					return ScreenHelp;
				case "tree":
					return Tree();
				case "click":
					if (rest.Length == 0)
						return "usage: click <path>";
					return Click(rest.StartsWith("\"") ? NextWord(ref rest) : rest);
				case "drag":
				case "swipe":
				{
					string path = NextWord(ref rest);
					string[] p = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					float x1, y1, x2, y2;
					if (p.Length != 4 || !float.TryParse(p[0], out x1) || !float.TryParse(p[1], out y1) || !float.TryParse(p[2], out x2) || !float.TryParse(p[3], out y2))
						return "usage: " + command + " <path> <x1> <y1> <x2> <y2>";
					if (command == "swipe")
						return Swipe(path, new Vector2(x1, y1), new Vector2(x2, y2));
					return Drag(path, new Vector2(x1, y1), new Vector2(x2, y2));
				}
				case "touch":
				{
					string path = NextWord(ref rest);
					string[] p = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					float x, y;
					if (p.Length != 2 || !float.TryParse(p[0], out x) || !float.TryParse(p[1], out y))
						return "usage: touch <path> <x> <y>";
					return Touch(path, new Vector2(x, y));
				}
				case "type":
				{
					string path = NextWord(ref rest);
					if (path.Length == 0)
						return "usage: type <path> <text>";
					if (rest.Length >= 2 && rest[0] == '"' && rest[rest.Length - 1] == '"')
						rest = rest.Substring(1, rest.Length - 2);
					return Type(path, rest);
				}
				case "page":
				case "answer":
				{
					IHostWebPage page = OpenWebPage();
					if (rest.Length == 0)
						return command == "page" ? "usage: page <url>" : "usage: answer <result>";
					if (page == null)
						return "no web page is open";
					return command == "page" ? page.Navigate(rest) : page.Answer(rest);
				}
				case "scripts":
				{
					IHostWebPage page = OpenWebPage();
					return page == null ? "no web page is open" : string.Join("\n", page.Scripts);
				}
				case "location":
				{
					string[] p = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					float latitude, longitude;
					if (rest == "off")
					{
						LocationEnabledByUser = false;
						return "location off";
					}
					if (p.Length != 2 || !float.TryParse(p[0], NumberStyles.Float, CultureInfo.InvariantCulture, out latitude) || !float.TryParse(p[1], NumberStyles.Float, CultureInfo.InvariantCulture, out longitude))
						return "usage: location <latitude> <longitude> | location off";
					LocationEnabledByUser = true;
					SetLocation(latitude, longitude, 0f, 10f);
					return "location on at " + latitude.ToString(CultureInfo.InvariantCulture) + " " + longitude.ToString(CultureInfo.InvariantCulture);
				}
				case "screen":
				{
					string[] p = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
					int width, height;
					if (p.Length != 2 || !int.TryParse(p[0], out width) || !int.TryParse(p[1], out height) || width <= 0 || height <= 0)
						return "usage: screen <width> <height>";
					SetScreen(width, height, Screen.dpi);
					return "screen " + width + "x" + height;
				}
				case "frames":
				{
					int count;
					if (!int.TryParse(rest, out count) || count < 0)
						return "usage: frames <n>";
					RunFrames(count);
					return "ran " + count + " frames";
				}
				default:
					return "unknown command " + command + " (try help)";
			}
		}

		/// <summary>Takes the first word of aLine, or a "..." quoted run, and leaves the trimmed rest in aLine.</summary>
		private static string NextWord(ref string aLine)
		{
			string word;
			if (aLine.StartsWith("\""))
			{
				int end = aLine.IndexOf('"', 1);
				if (end < 0)
					end = aLine.Length;
				word = aLine.Substring(1, end - 1);
				aLine = end < aLine.Length ? aLine.Substring(end + 1) : string.Empty;
			}
			else
			{
				int end = 0;
				while (end < aLine.Length && !char.IsWhiteSpace(aLine[end]))
					end++;
				word = aLine.Substring(0, end);
				aLine = aLine.Substring(end);
			}
			aLine = aLine.Trim();
			return word;
		}

		private static void AppendValues(StringBuilder aBuilder, GameObject aObject)
		{
			Text label = aObject.GetComponent<Text>();
			if (label != null && label.enabled)
				aBuilder.Append(" text=\"").Append(Escape(label.text)).Append('"');
			InputField field = aObject.GetComponent<InputField>();
			if (field != null)
				aBuilder.Append(" input=\"").Append(Escape(field.text)).Append('"');
			Toggle toggle = aObject.GetComponent<Toggle>();
			if (toggle != null)
				aBuilder.Append(toggle.isOn ? " on=true" : " on=false");
			Slider slider = aObject.GetComponent<Slider>();
			if (slider != null)
				aBuilder.Append(" value=").Append(slider.value.ToString("0.###", CultureInfo.InvariantCulture));
			RectTransform rect = aObject.transform as RectTransform;
			if (rect != null && (rect.m_Placed || rect.anchoredPosition != Vector2.zero))
				aBuilder.Append(" pos=(").Append(rect.anchoredPosition.x.ToString("0.#", CultureInfo.InvariantCulture)).Append(", ")
					.Append(rect.anchoredPosition.y.ToString("0.#", CultureInfo.InvariantCulture)).Append(')');
			if (label != null && label.enabled && label.color != Color.white)
				aBuilder.Append(" color=#").Append(Hex(label.color.r)).Append(Hex(label.color.g)).Append(Hex(label.color.b)).Append(Hex(label.color.a));
			AudioSource source = aObject.GetComponent<AudioSource>();
			if (source != null && source.m_Playing && source.clip != null)
				aBuilder.Append(" playing=\"").Append(source.clip.name).Append('"');
			Selectable control = aObject.GetComponent<Selectable>();
			if (control != null && !control.IsInteractable())
				aBuilder.Append(" interactable=false");
			if (aObject.GetComponent<Button>() != null)
				aBuilder.Append(" [button]");
		}

		private static string Hex(float aChannel)
		{
			return ((int)Math.Round(Mathf.Clamp01(aChannel) * 255)).ToString("X2");
		}

		private static string Escape(string aText)
		{
			return (aText ?? string.Empty).Replace("\r", "").Replace("\n", "\\n");
		}

		/// <summary>Every active object under the active roots, in tree order, with the path the commands use.</summary>
		private static List<ScreenObject> ActiveScreenObjects()
		{
			List<ScreenObject> result = new List<ScreenObject>();
			List<GameObject> roots = new List<GameObject>();
			foreach (GameObject root in RootObjects)
				if (root != null && root.activeSelf)
					roots.Add(root);
			AddScreenObjects(roots, null, result);
			return result;
		}

		private static void AddScreenObjects(List<GameObject> aSiblings, ScreenObject aParent, List<ScreenObject> aResult)
		{
			Dictionary<string, int> counts = new Dictionary<string, int>();
			foreach (GameObject go in aSiblings)
				counts[go.name] = counts.TryGetValue(go.name, out int n) ? n + 1 : 1;
			Dictionary<string, int> seen = new Dictionary<string, int>();
			foreach (GameObject go in aSiblings)
			{
				string segment = go.name;
				if (counts[go.name] > 1)
				{
					int index = seen.TryGetValue(go.name, out int i) ? i : 0;
					seen[go.name] = index + 1;
					segment += "[" + index + "]";
				}
				ScreenObject entry = new ScreenObject();
				entry.Object = go;
				entry.Path = aParent == null ? segment : aParent.Path + "/" + segment;
				entry.PlainPath = aParent == null ? go.name : aParent.PlainPath + "/" + go.name;
				entry.Shown = go.transform is RectTransform || (aParent != null && aParent.Shown);
				entry.Depth = aParent != null && aParent.Shown ? aParent.Depth + 1 : 0;
				aResult.Add(entry);

				List<GameObject> children = new List<GameObject>();
				foreach (Transform child in go.transform)
					if (child.gameObject.activeSelf)
						children.Add(child.gameObject);
				AddScreenObjects(children, entry, aResult);
			}
		}

		/// <summary>The active object whose path is aPath or ends with it; null and a message when none or several match.</summary>
		private static ScreenObject FindScreenObject(string aPath, out string aError)
		{
			aError = null;
			string path = (aPath ?? string.Empty).Trim().Trim('/');
			List<ScreenObject> all = ActiveScreenObjects();
			List<ScreenObject> matches = all.FindAll(e => e.Path == path || e.PlainPath == path);
			if (matches.Count == 0)
				matches = all.FindAll(e => e.Path.EndsWith("/" + path) || e.PlainPath.EndsWith("/" + path));
			if (matches.Count == 1)
				return matches[0];
			if (matches.Count == 0)
			{
				aError = "no active object " + aPath;
				return null;
			}
			List<string> paths = matches.ConvertAll(e => e.Path);
			if (paths.Count > 5)
				paths = paths.GetRange(0, 5);
			aError = aPath + " matches " + matches.Count + " objects: " + string.Join(", ", paths) + (matches.Count > 5 ? " ..." : "");
			return null;
		}

		/// <summary>A CanvasGroup on the object or above it that blocks raycasts or interaction keeps taps away.</summary>
		private static bool BlockedByCanvasGroup(GameObject aObject)
		{
			for (Transform t = aObject.transform; t != null; t = t.parent)
			{
				CanvasGroup group = t.GetComponent<CanvasGroup>();
				if (group != null && (!group.interactable || !group.blocksRaycasts))
					return true;
			}
			return false;
		}

		/// <summary>The object that handles event T for aObject: the nearest one, it or a parent, with an enabled handler.</summary>
		private static GameObject EventHandlerObject<T>(GameObject aObject) where T : class, IEventSystemHandler
		{
			for (Transform t = aObject.transform; t != null; t = t.parent)
				if (Handlers<T>(t.gameObject).Count > 0)
					return t.gameObject;
			return null;
		}

		private static List<T> Handlers<T>(GameObject aObject) where T : class, IEventSystemHandler
		{
			List<T> result = new List<T>();
			if (aObject == null)
				return result;
			foreach (Component component in aObject.GetComponents<Component>())
			{
				Behaviour behaviour = component as Behaviour;
				if (component is T handler && (behaviour == null || behaviour.enabled))
					result.Add(handler);
			}
			return result;
		}

		/// <summary>Calls every handler of T on aObject; an exception is logged and noted, as the event system goes on after it.</summary>
		private static void SendEvent<T>(GameObject aObject, Action<T> aCall, List<string> aErrors) where T : class, IEventSystemHandler
		{
			foreach (T handler in Handlers<T>(aObject))
			{
				try
				{
					aCall(handler);
				}
				catch (Exception e)
				{
					Debug.LogError(e.ToString());
					aErrors.Add(e.Message);
				}
			}
		}
	}
}
