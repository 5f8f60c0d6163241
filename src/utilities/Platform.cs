using UnityEngine;

namespace alsanex.ralleria.utilities
{
	/// <summary>
	/// The kind of device the application runs on: desktop players, editors and web players are PC, every
	/// other platform (phones, tablets) is MOBILE.
	/// </summary>
	public static class Platform
	{
		public const string PC = "PC";
		public const string MOBILE = "Mobile";

		/// <summary>
		/// PC on Windows, Mac and Linux (player, editor or web player), MOBILE otherwise.
		/// </summary>
		public static string GetPlatform()
		{
			switch(Application.platform)
			{
				case RuntimePlatform.WindowsPlayer:
				case RuntimePlatform.WindowsEditor:
				case RuntimePlatform.OSXPlayer:
				case RuntimePlatform.OSXEditor:
				case RuntimePlatform.LinuxPlayer:
				case RuntimePlatform.LinuxEditor:
				case RuntimePlatform.WindowsWebPlayer:
				case RuntimePlatform.OSXWebPlayer:
					return PC;

				default:
					return MOBILE;
			}
		}
	}
}
