// Stand-in for the GooglePlayDownloader plug-in (Google Play APK expansion files). This is never
// the Android player: there is no Android external storage and no Play store to fetch from.
using System.IO;

public static class GooglePlayDownloader
{
	public static void InitGooglePlayDownloader(string base64PublicKey)
	{
		// the key only signs Play store downloads, and there are none here
	}

	public static bool RunningOnAndroid()
	{
		return false;
	}

	/// <summary>
	/// The folder of the expansion files; null, as there is no external storage.
	/// </summary>
	public static string GetExpansionFilePath()
	{
		return null;
	}

	/// <summary>
	/// The main expansion file (main.*.obb) in the given folder, or null while there is none.
	/// </summary>
	public static string GetMainOBBPath(string expansionFilePath)
	{
		if (expansionFilePath == null || !Directory.Exists(expansionFilePath))
			return null;

		string[] files = Directory.GetFiles(expansionFilePath, "main.*.obb");
		return files.Length > 0 ? files[0] : null;
	}

	public static void FetchOBB()
	{
		// no Play store to download from
	}
}
