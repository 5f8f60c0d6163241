// Stand-in for the Unity engine (UnityEngine): the platform side (Debug, Screen, Application, SystemInfo, Input
// with the location service, Random, Event, GUIUtility, Ping, enums) and the Host API members that set it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
	public static partial class Host
	{
		/// Sets the screen size (a resize) and dpi.
		public static void SetScreen(int width, int height, float dpi) { Screen.s_Width = width; Screen.s_Height = height; Screen.s_Dpi = dpi; }
		/// Folder holding Application.persistentDataPath ("persistent") and temporaryCachePath ("cache").
		public static string DataRoot { get; set; } = Path.Combine(Path.GetTempPath(), "unity-standin");
		/// What Application.platform answers.
		public static RuntimePlatform Platform { get; set; } = DefaultPlatform();
		/// What Application.systemLanguage answers.
		public static SystemLanguage Language { get; set; } = SystemLanguage.English;
		/// Every URL given to Application.OpenURL, in order (each is also printed: "opened url: <url>").
		public static List<string> OpenedUrls { get; } = new List<string>();
		/// Input.location.isEnabledByUser.
		public static bool LocationEnabledByUser { get; set; }
		/// The position Input.location reports once running.
		public static void SetLocation(float latitude, float longitude, float altitude, float horizontalAccuracy)
		{
			LocationService.s_Data = new LocationInfo(latitude, longitude, altitude, horizontalAccuracy, (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds);
		}

		static RuntimePlatform DefaultPlatform()
		{
			if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows)) return RuntimePlatform.WindowsPlayer;
			if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX)) return RuntimePlatform.OSXPlayer;
			return RuntimePlatform.LinuxPlayer;
		}

		static void ResetEngineState()
		{
			Resources.ClearCache();
			SetScreen(1280, 800, 160f);
			OpenedUrls.Clear();
			LocationEnabledByUser = false;
			LocationService.s_Data = default(LocationInfo);
			Input.location.Stop();
			Input.location.s_Status = LocationServiceStatus.Stopped;
			AndroidCalls.Clear();
			RenderTexture.active = null;
			Shader.globalMaximumLOD = int.MaxValue;
			GUIUtility.hotControl = 0;
		}
	}

	public enum RuntimePlatform
	{
		OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, OSXWebPlayer = 3, WindowsWebPlayer = 5, WindowsEditor = 7, IPhonePlayer = 8,
		Android = 11, LinuxPlayer = 13, LinuxEditor = 16
	}

	public enum SystemLanguage
	{
		Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese,
		Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian,
		Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish,
		Ukrainian, Vietnamese, ChineseSimplified, ChineseTraditional, Unknown, Hungarian = Hugarian
	}

	public enum HorizontalWrapMode { Wrap, Overflow }
	public enum VerticalWrapMode { Truncate, Overflow }

	public static class Debug
	{
		/// <summary>
		/// Always false in this stub, while Unity reports true in the editor and in development
		/// builds.
		/// </summary>
		public static bool isDebugBuild { get { return false; } }
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.Error.WriteLine("Error: " + message); }
		internal static void LogException(Exception exception) { Console.Error.WriteLine("Exception: " + exception); }
	}

	public static class Screen
	{
		internal static int s_Width = 1280, s_Height = 800;
		internal static float s_Dpi = 160f;
		/// <summary>
		/// Width, height and dpi are fixed values that only Host.SetScreen changes, whereas Unity
		/// reports the real window size and the device's dpi.
		/// </summary>
		public static int width { get { return s_Width; } }
		public static int height { get { return s_Height; } }
		public static float dpi { get { return s_Dpi; } }
	}

	public static class Application
	{
		static string Dir(string sub) { string d = Path.Combine(Host.DataRoot, sub); Directory.CreateDirectory(d); return d; }
		public static string persistentDataPath { get { return Dir("persistent"); } }
		public static string temporaryCachePath { get { return Dir("cache"); } }
		/// <summary>
		/// Always false here, though Unity answers true when running inside the editor.
		/// </summary>
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return Host.Platform; } }
		public static SystemLanguage systemLanguage { get { return Host.Language; } }
		/// <summary>
		/// Nothing is opened here: the URL is only recorded and logged, whereas Unity hands it to
		/// the system browser or handler.
		/// </summary>
		public static void OpenURL(string url) { lock (Host.OpenedUrls) Host.OpenedUrls.Add(url); Debug.Log("opened url: " + url); }
	}

	public static class SystemInfo
	{
		/// <summary>
		/// A fixed 4096 in this stub, while Unity reports the device's actual memory in megabytes.
		/// </summary>
		public static int systemMemorySize { get { return 4096; } }
	}

	public enum KeyCode
	{
		None = 0, Space = 32, Delete = 127, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, PageUp = 280, PageDown = 281,
		RightShift = 303, LeftShift = 304, RightControl = 305, LeftControl = 306, RightAlt = 307, LeftAlt = 308, RightCommand = 309, LeftCommand = 310
	}

	/// No keyboard, mouse or touch: the stand-in's input comes through the UI commands of the Host API.
	public static class Input
	{
		public static bool GetKey(KeyCode key) { return false; }
		public static bool GetKeyDown(KeyCode key) { return false; }
		public static bool GetKeyUp(KeyCode key) { return false; }
		public static bool anyKeyDown { get { return false; } }
		public static string inputString { get { return ""; } }
		public static LocationService location { get; } = new LocationService();
	}

	public enum LocationServiceStatus { Stopped, Initializing, Running, Failed }

	public enum TouchPhase { Began = 0, Moved = 1, Ended = 3 }

	public struct LocationInfo
	{
		public LocationInfo(float latitude, float longitude, float altitude, float horizontalAccuracy, double timestamp) : this()
		{
			this.latitude = latitude; this.longitude = longitude; this.altitude = altitude;
			this.horizontalAccuracy = horizontalAccuracy; this.timestamp = timestamp;
		}
		public float latitude { get; private set; }
		public float longitude { get; private set; }
		public float altitude { get; private set; }
		public float horizontalAccuracy { get; private set; }
		public double timestamp { get; private set; }
	}

	/// Starts "Initializing" and, from the next frame, is Running (Failed when the user has not enabled it).
	public sealed class LocationService
	{
		internal static LocationInfo s_Data;
		internal LocationServiceStatus s_Status;
		int m_StartFrame;
		public bool isEnabledByUser { get { return Host.LocationEnabledByUser; } }
		public LocationServiceStatus status
		{
			get
			{
				if (s_Status == LocationServiceStatus.Initializing && Time.frameCount > m_StartFrame)
					s_Status = isEnabledByUser ? LocationServiceStatus.Running : LocationServiceStatus.Failed;
				return s_Status;
			}
		}
		public LocationInfo lastData { get { return status == LocationServiceStatus.Running ? s_Data : default(LocationInfo); } }
		public void Start(float desiredAccuracyInMeters, float updateDistanceInMeters)
		{
			s_Status = LocationServiceStatus.Initializing;
			m_StartFrame = Time.frameCount;
		}
		public void Stop() { s_Status = LocationServiceStatus.Stopped; }
	}

	public enum EventType { Repaint = 7, Layout = 8 }

	/// OnGUI is never called, so Event.current is a neutral Layout event.
	public sealed class Event
	{
		public static Event current { get; } = new Event();
		public EventType type { get; set; } = EventType.Layout;
	}

	public static class GUIUtility
	{
		public static int hotControl { get; set; }
	}

	/// No ICMP is sent: the ping is done at once.
	public sealed class Ping
	{
		public Ping(string address) { ip = address; }
		public string ip { get; private set; }
		public bool isDone { get { return true; } }
	}
}
