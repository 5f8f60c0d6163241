using System;

namespace alsanex.ralleria.utilities.logging
{
	/// <summary>
	/// The application's log. Each level hands its text to the callback set for it (MainBehaviour
	/// sets Unity's Debug.Log, LogWarning and LogError). A text is formatted only when arguments are
	/// given, so a plain text may hold braces.
	/// </summary>
	public static class Logger
	{
		public static bool LogTexts = false;			// Log prints only when set
		public static bool ThrowErrors = false;			// LogError throws when set
		public static bool ThrowWarnings = false;		// LogWarning throws when set

		public static Action<object> LogCallback;
		public static Action<object> LogWarningCallback;
		public static Action<object> LogErrorCallback;

		/// <summary>
		/// Logs a text, only when LogTexts is set.
		/// </summary>
		public static void Log(string aText, params object[] aArgs)
		{
			if(LogTexts && LogCallback != null)
			{
				LogCallback(Format(aText, aArgs));
			}
		}

		/// <summary>
		/// Logs a warning; throws it instead when ThrowWarnings is set.
		/// </summary>
		public static void LogWarning(string aText, params object[] aArgs)
		{
			string theText = Format(aText, aArgs);
			if(LogWarningCallback != null)
			{
				LogWarningCallback(theText);
			}
			if(ThrowWarnings)
			{
				throw new Exception(theText);
			}
		}

		/// <summary>
		/// Logs an error; throws it after logging when ThrowErrors is set.
		/// </summary>
		public static void LogError(string aText, params object[] aArgs)
		{
			string theText = Format(aText, aArgs);
			if(LogErrorCallback != null)
			{
				LogErrorCallback(theText);
			}
			if(ThrowErrors)
			{
				throw new Exception(theText);
			}
		}

		private static string Format(string aText, object[] aArgs)
		{
			if(aArgs == null || aArgs.Length == 0)
			{
				return aText;
			}
			return string.Format(aText, aArgs);
		}
	}
}
