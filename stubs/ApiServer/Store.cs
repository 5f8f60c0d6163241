// Stands in for the product's servers: the in-memory state of the sign-in server and the web API
// (accounts, tokens, bike configurations, transfer codes, and records of the mails it would send),
// seeded from the data files beside it.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json.Nodes;

namespace ApiServer;

public sealed class User
{
	public int Id;
	public string Email = "";
	public string Password = "";
	public string Prefix = "", FirstName = "", LastName = "", Country = "", City = "", Culture = "";
	public bool IsTemporary;
	public string? DealerName, VicinityId;
	public bool DealerInStore;
	public int DealerNumber;
	public bool IsDealer => DealerName != null;
}

public sealed class StoredConfig
{
	public int Id;
	public int OwnerId;
	public JsonObject Body = new();
}

public sealed class Store
{
	public readonly object Lock = new();
	public readonly List<User> Users = new();
	public readonly Dictionary<int, StoredConfig> Configs = new();
	public readonly JsonArray DealerMails = new(), ConfigurationMails = new(), Transfers = new();
	public readonly int AccessLifetime, RefreshLifetime;

	readonly Dictionary<string, (int UserId, DateTime Expires)> _access = new(), _refresh = new();
	readonly Dictionary<string, (int ConfigId, int FromUserId, DateTime Expires)> _codes = new();
	int _nextConfigId;

	public Store(string aDataDir, int? aAccessLifetime, int? aRefreshLifetime)
	{
		JsonObject theUsers = Load(Path.Combine(aDataDir, "users.json"));
		AccessLifetime = aAccessLifetime ?? (int?)theUsers["accessTokenLifetime"] ?? 1800;
		RefreshLifetime = aRefreshLifetime ?? (int?)theUsers["refreshTokenLifetime"] ?? 864000;
		foreach (JsonNode? u in theUsers["users"]?.AsArray() ?? new JsonArray())
		{
			Users.Add(new User
			{
				Id = (int)u!["id"]!, Email = Str(u, "email"), Password = Str(u, "password"),
				Prefix = Str(u, "prefix"), FirstName = Str(u, "firstName"), LastName = Str(u, "lastName"),
				Country = Str(u, "country"), City = Str(u, "city"), Culture = Str(u, "culture"),
				IsTemporary = (bool?)u["isTemporary"] ?? false,
				DealerName = (string?)u["dealerName"], VicinityId = (string?)u["vicinityId"],
				DealerInStore = (bool?)u["dealerInStore"] ?? false, DealerNumber = (int?)u["dealerNumber"] ?? 0,
			});
		}

		JsonObject theConfigs = Load(Path.Combine(aDataDir, "configurations.json"));
		_nextConfigId = (int?)theConfigs["nextId"] ?? 1000;
		foreach (JsonNode? c in theConfigs["configurations"]?.AsArray() ?? new JsonArray())
		{
			JsonObject theBody = c!.DeepClone().AsObject();
			User? theOwner = FindUser((string?)theBody["owner"]);
			theBody.Remove("owner");
			if (theOwner == null) continue;
			int theId = (int?)theBody["id"] ?? NewConfigId();
			_nextConfigId = Math.Max(_nextConfigId, theId + 1);
			theBody["lastModDate"] ??= Now();
			Put(theId, theOwner.Id, theBody);
		}
	}

	static JsonObject Load(string aFile) => File.Exists(aFile) ? JsonNode.Parse(File.ReadAllText(aFile))!.AsObject() : new JsonObject();
	static string Str(JsonNode aNode, string aKey) => (string?)aNode[aKey] ?? "";

	/// <summary>The modification date format: ISO 8601 with milliseconds, UTC, no zone (DateTime.Parse reads it in any culture).</summary>
	public static string Now() => DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", CultureInfo.InvariantCulture);

	public User? FindUser(string? aEmail) =>
		aEmail == null ? null : Users.FirstOrDefault(u => string.Equals(u.Email, aEmail.Trim(), StringComparison.OrdinalIgnoreCase));

	// ---------------------------------------------------------------- tokens

	public JsonObject IssueTokens(User aUser)
	{
		string theAccess = Token(), theRefresh = Token();
		_access[theAccess] = (aUser.Id, DateTime.UtcNow.AddSeconds(AccessLifetime));
		_refresh[theRefresh] = (aUser.Id, DateTime.UtcNow.AddSeconds(RefreshLifetime));
		return new JsonObject
		{
			["access_token"] = theAccess, ["token_type"] = "bearer", ["expires_in"] = AccessLifetime,
			["refresh_token"] = theRefresh, ["as:clientRefreshTokenLifeTime"] = RefreshLifetime,
			["userName"] = aUser.Email,
		};
	}

	/// <summary>Trades a refresh token for new tokens; the old refresh token is used up. Null when unknown or expired.</summary>
	public JsonObject? Refresh(string? aRefreshToken)
	{
		if (aRefreshToken == null || !_refresh.Remove(aRefreshToken, out var theEntry) || theEntry.Expires < DateTime.UtcNow) return null;
		User? theUser = Users.FirstOrDefault(u => u.Id == theEntry.UserId);
		return theUser == null ? null : IssueTokens(theUser);
	}

	/// <summary>The owner of a live access token. Two seconds of grace cover the app counting the lifetime from the reply's arrival.</summary>
	public User? UserOfAccessToken(string? aToken)
	{
		if (aToken == null || !_access.TryGetValue(aToken, out var theEntry) || theEntry.Expires.AddSeconds(2) < DateTime.UtcNow) return null;
		return Users.FirstOrDefault(u => u.Id == theEntry.UserId);
	}

	static string Token() => Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)).TrimEnd('=').Replace('+', '-').Replace('/', '_');

	// ---------------------------------------------------------------- configurations

	public int NewConfigId() => _nextConfigId++;

	/// <summary>
	/// Stores a configuration body under an id and owner. Fields that only the app's local form has are dropped,
	/// and the "transferredFrom"/"dealer" blocks that name nobody (id -1 or none) are removed, so only a
	/// configuration that came from a user or a dealer carries them.
	/// </summary>
	public StoredConfig Put(int aId, int aOwnerId, JsonObject aBody)
	{
		aBody.Remove("finishAction");
		aBody.Remove("isChanged");
		foreach (string theKey in new[] { "transferredFrom", "dealer" })
		{
			if (aBody[theKey] is not JsonObject theBlock || ((int?)theBlock["id"] ?? -1) == -1) aBody.Remove(theKey);
		}
		aBody["id"] = aId;
		aBody["isFavourite"] = (bool?)aBody["isFavourite"] ?? false;
		StoredConfig theConfig = new() { Id = aId, OwnerId = aOwnerId, Body = aBody };
		Configs[aId] = theConfig;
		return theConfig;
	}

	public StoredConfig? OwnedConfig(User aUser, int aId) =>
		Configs.TryGetValue(aId, out StoredConfig? theConfig) && theConfig.OwnerId == aUser.Id ? theConfig : null;

	/// <summary>
	/// Copies a configuration into another user's garage, marked with where it came from: a dealer's becomes a dealer
	/// configuration ("dealer"), a user's a customer configuration ("transferredFrom").
	/// </summary>
	public StoredConfig CopyTo(StoredConfig aSource, User aTo)
	{
		User theFrom = Users.First(u => u.Id == aSource.OwnerId);
		JsonObject theBody = aSource.Body.DeepClone().AsObject();
		theBody["transferId"] = aSource.Id;
		theBody["isFavourite"] = false;
		theBody["lastModDate"] = Now();
		if (theFrom.IsDealer)
		{
			theBody.Remove("transferredFrom");
			theBody["dealer"] = new JsonObject
			{
				["id"] = theFrom.Id, ["name"] = theFrom.DealerName, ["number"] = theFrom.DealerNumber,
				["vicinityId"] = theFrom.VicinityId, ["inStore"] = theFrom.DealerInStore,
			};
		}
		else
		{
			theBody["transferredFrom"] = new JsonObject
			{
				["id"] = theFrom.Id, ["prefix"] = theFrom.Prefix, ["firstName"] = theFrom.FirstName,
				["lastName"] = theFrom.LastName, ["username"] = theFrom.Email,
			};
		}
		return Put(NewConfigId(), aTo.Id, theBody);
	}

	// ---------------------------------------------------------------- transfer codes

	public (string Code, DateTime Expires) NewTransferCode(StoredConfig aConfig, User aFrom)
	{
		const string Letters = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
		string theCode;
		do theCode = new string(Enumerable.Range(0, 6).Select(_ => Letters[RandomNumberGenerator.GetInt32(Letters.Length)]).ToArray());
		while (_codes.ContainsKey(theCode));
		DateTime theExpires = DateTime.UtcNow.AddDays(7);
		_codes[theCode] = (aConfig.Id, aFrom.Id, theExpires);
		return (theCode, theExpires);
	}

	/// <summary>Uses up a transfer code; the configuration it names, or null when the code is unknown, expired or its configuration gone.</summary>
	public StoredConfig? Redeem(string? aCode)
	{
		if (aCode == null || !_codes.Remove(aCode.Trim().ToUpperInvariant(), out var theEntry) || theEntry.Expires < DateTime.UtcNow) return null;
		return Configs.TryGetValue(theEntry.ConfigId, out StoredConfig? theConfig) && theConfig.OwnerId == theEntry.FromUserId ? theConfig : null;
	}

	/// <summary>A new temporary account for an address the server does not know, with a made-up password.</summary>
	public User NewTemporaryUser(string aEmail, string aFirstName, string aLastName, string aCulture)
	{
		User theUser = new()
		{
			Id = Users.Select(u => u.Id).DefaultIfEmpty(0).Max() + 1, Email = aEmail.Trim(), FirstName = aFirstName, LastName = aLastName,
			Culture = aCulture, IsTemporary = true, Password = Token()[..10],
		};
		Users.Add(theUser);
		return theUser;
	}
}
