// Stands in for the product's feed server: answers the online feed paths from the app's bundled
// fallback feed files (src/Resources/Segments/Current/Resources/Data/fallback/v2.1/).
using System.Text.Json.Nodes;

namespace ApiServer;

public sealed class Feeds
{
	public const string DefaultPublicationId = "114";
	const string FallbackPath = "src/Resources/Segments/Current/Resources/Data/fallback/v2.1";

	public readonly string Root;

	public Feeds(string? aRoot)
	{
		Root = Path.GetFullPath(aRoot ?? FindFallbackFolder() ?? FallbackPath);
	}

	/// <summary>The fallback folder of the repository above the program's folder or the working folder.</summary>
	static string? FindFallbackFolder()
	{
		foreach (string theStart in new[] { AppContext.BaseDirectory, Directory.GetCurrentDirectory() })
		{
			for (DirectoryInfo? theDir = new(theStart); theDir != null; theDir = theDir.Parent)
			{
				string theCandidate = Path.Combine(theDir.FullName, FallbackPath);
				if (Directory.Exists(theCandidate)) return theCandidate;
			}
		}
		return null;
	}

	/// <summary>
	/// The file for a feed path below "v2.1/": "114/mt/segment", "114/mt/segment/index.json", "appsettings/mt",
	/// "app/mt/filters.json". The fallback tree keeps folder feeds as ".../index" and root files without ".json",
	/// each as a text file with any extension. A publication without its own file gets the default publication's.
	/// </summary>
	public string? Find(string aPath)
	{
		string thePath = aPath.Trim('/');
		if (thePath.Split('/').Contains("..")) return null;
		if (thePath.EndsWith("/index.json")) thePath = thePath[..^"/index.json".Length];
		else if (thePath.EndsWith(".json")) thePath = thePath[..^".json".Length];

		string? theFile = FindFile(thePath);
		string[] theParts = thePath.Split('/');
		if (theFile == null && theParts.Length > 1 && theParts[0].All(char.IsDigit) && theParts[0] != DefaultPublicationId)
		{
			theFile = FindFile(DefaultPublicationId + "/" + string.Join('/', theParts.Skip(1)));
		}
		return theFile;
	}

	string? FindFile(string aPath)
	{
		foreach (string theName in new[] { aPath + "/index", aPath })
		{
			string theBase = Path.Combine(Root, theName);
			if (File.Exists(theBase)) return theBase;
			string? theDir = Path.GetDirectoryName(theBase);
			if (theDir == null || !Directory.Exists(theDir)) continue;
			string? theFile = Directory.EnumerateFiles(theDir, Path.GetFileName(theBase) + ".*").OrderBy(f => f).FirstOrDefault();
			if (theFile != null) return theFile;
		}
		return null;
	}

	/// <summary>The publication ids of a segment's settings feed, else the default publication.</summary>
	public List<string> PublicationIds(string aSegment)
	{
		List<string> theIds = new();
		string? theFile = Find("appsettings/" + aSegment.ToLowerInvariant());
		if (theFile != null && JsonNode.Parse(File.ReadAllText(theFile))?["publications"] is JsonArray thePubs)
		{
			foreach (JsonNode? thePub in thePubs)
			{
				string? theId = thePub?["publicationid"]?.ToString();
				if (!string.IsNullOrEmpty(theId)) theIds.Add(theId);
			}
		}
		if (theIds.Count == 0) theIds.Add(DefaultPublicationId);
		return theIds;
	}
}
