// Stands in for the product's servers: the web API (AppSettings, SiteSettings, bike configurations,
// transfer codes, configuration e-mails, dealer info, dealer mails), the sign-in server (token,
// profile, temporary passwords), the feed server and the dealer directory. Plain HTTP on loopback.
// Settings (command line "--NAME value" or environment variable NAME):
//   urls                  listen address, default http://127.0.0.1:5080 (loopback only)
//   FEED_ROOT             the fallback feed folder (.../Data/fallback/v2.1), default found above the program
//   DATA_DIR              folder of users.json, configurations.json, dealers.json, default Data beside the program
//   TOKEN_LIFETIME        access-token lifetime in seconds (else users.json accessTokenLifetime, else 1800)
//   REFRESH_TOKEN_LIFETIME refresh-token lifetime in seconds (else users.json refreshTokenLifetime, else 864000)
//   PUBLICATIONS          comma-separated publication ids for AppSettings (else those of the settings feed)
using System.Net;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using ApiServer;

var builder = WebApplication.CreateBuilder(args);
builder.Logging.AddFilter("Microsoft.AspNetCore", LogLevel.Warning);
var settings = builder.Configuration;
string urls = settings["urls"] ?? "http://127.0.0.1:5080";
foreach (string url in urls.Split(';', StringSplitOptions.RemoveEmptyEntries))
{
	string host = new Uri(url.Replace("*", "x").Replace("+", "x")).Host;
	if (host != "localhost" && !(IPAddress.TryParse(host, out IPAddress? ip) && IPAddress.IsLoopback(ip)))
	{
		Console.Error.WriteLine($"The stand-in server listens on loopback only, not on {url}.");
		return 1;
	}
}
builder.WebHost.UseUrls(urls);

int? IntSetting(string aName) => int.TryParse(settings[aName], out int theValue) ? theValue : null;
string dataDir = settings["DATA_DIR"] ?? Path.Combine(AppContext.BaseDirectory, "Data");
var store = new Store(dataDir, IntSetting("TOKEN_LIFETIME"), IntSetting("REFRESH_TOKEN_LIFETIME"));
var feeds = new Feeds(settings["FEED_ROOT"]);
JsonObject dealerDirectory = JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, "dealers.json")))!.AsObject();
// Read-only from here on; each dealer is built now (Count), so that requests on several threads only read it.
List<JsonObject> dealers = dealerDirectory["dealers"]!.AsArray().Select(x => x!.AsObject()).Where(x => x.Count > 0).ToList();

var app = builder.Build();

// The app's dealer-info URL has a double slash ("/api//114/dealer/…"): collapse repeated slashes before routing.
app.Use((context, next) =>
{
	context.Request.Path = new PathString(Regex.Replace(context.Request.Path.Value ?? "/", "/{2,}", "/"));
	return next(context);
});
app.UseRouting();

string BaseUrl(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}";
var jsonOptions = new System.Text.Json.JsonSerializerOptions { Encoder = System.Text.Encodings.Web.JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
IResult Json(JsonNode aNode, int aStatus = 200) => Results.Content(aNode.ToJsonString(jsonOptions), "application/json", null, aStatus);
IResult Message(string aText, int aStatus = 200) => Json(new JsonObject { ["message"] = aText }, aStatus);

User? Caller(HttpContext c)
{
	string header = c.Request.Headers.Authorization.ToString();
	return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? store.UserOfAccessToken(header[7..].Trim()) : null;
}

async Task<JsonObject?> Body(HttpRequest r)
{
	try { return JsonNode.Parse(await new StreamReader(r.Body).ReadToEndAsync()) as JsonObject; }
	catch (System.Text.Json.JsonException) { return null; }
}

List<string> Publications(string aSegment) =>
	settings["PUBLICATIONS"] is { Length: > 0 } list ? list.Split(',', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).ToList() : feeds.PublicationIds(aSegment);

// ------------------------------------------------------------------ web API settings

app.MapGet("/api/AppSettings", (HttpContext c, string? segment) =>
{
	string b = BaseUrl(c);
	var pubs = new JsonArray();
	foreach (string id in Publications(segment ?? "mt")) pubs.Add(new JsonObject { ["publicationid"] = id });
	return Json(new JsonObject
	{
		["tokenendpoint"] = b + "/token",
		["profileendpoint"] = b + "/api/profile",
		["bikeconfigurationsendpoint"] = b + "/api/bikeconfigurations",
		["transferconfigurationendpoint"] = b + "/api/Transfer",
		["mygarageregistrationendpoint"] = b + "/api/mygarageregistration",
		["registrationurl"] = b + "/{0}/simpleregistration",
		["simpleprofileurl"] = b + "/{0}/simpleprofile",
		["simpleforgotpasswordurl"] = b + "/{0}/simpleforgotpassword",
		["feedendpoint"] = b + "/api/",
		["publications"] = pubs,
	});
});

app.MapGet("/api/SiteSettings", (HttpContext c) =>
{
	var links = new JsonObject();
	foreach (string id in Publications("mt")) links[id] = $"{BaseUrl(c)}/terms/{id}";
	return Json(links);
});

// The web pages the app opens (registration, profile, forgot password, terms): a plain page naming itself.
foreach (string page in new[] { "/{culture}/simpleregistration", "/{culture}/simpleprofile", "/{culture}/simpleforgotpassword", "/terms/{pubId}" })
{
	app.MapGet(page, (HttpContext c) => Results.Content($"<html><body>Stand-in page {WebUtility.HtmlEncode(c.Request.Path)}</body></html>", "text/html"));
}

// ------------------------------------------------------------------ sign-in

app.MapPost("/token", async (HttpRequest r) =>
{
	if (!r.HasFormContentType) return Json(new JsonObject { ["error"] = "invalid_request" }, 400);
	var form = await r.ReadFormAsync();
	lock (store.Lock)
	{
		switch (form["grant_type"].ToString())
		{
			case "password":
				User? user = store.FindUser(form["username"]);
				if (user == null || user.Password != form["password"].ToString())
					return Json(new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "The user name or password is incorrect." }, 400);
				return Json(store.IssueTokens(user));
			case "refresh_token":
				JsonObject? tokens = store.Refresh(form["refresh_token"]);
				return tokens != null ? Json(tokens) : Json(new JsonObject { ["error"] = "invalid_grant" }, 400);
			default:
				return Json(new JsonObject { ["error"] = "unsupported_grant_type" }, 400);
		}
	}
});

app.MapGet("/api/profile", (HttpContext c) =>
{
	lock (store.Lock)
	{
		User? u = Caller(c);
		if (u == null) return Results.Unauthorized();
		var profile = new JsonObject { ["email"] = u.Email, ["country"] = u.Country, ["city"] = u.City, ["culture"] = u.Culture };
		if (u.IsDealer)
		{
			profile["dealerName"] = u.DealerName;
			profile["vicinityId"] = u.VicinityId;
			profile["dealerInStore"] = u.DealerInStore;
		}
		else
		{
			profile["prefix"] = u.Prefix;
			profile["firstName"] = u.FirstName;
			profile["lastName"] = u.LastName;
			profile["isTemporary"] = u.IsTemporary;
		}
		return Json(profile);
	}
});

app.MapPost("/api/mygarageregistration/changepassword", async (HttpContext c) =>
{
	JsonObject? body = await Body(c.Request);
	lock (store.Lock)
	{
		User? u = Caller(c);
		if (u == null) return Results.Unauthorized();
		string? password = (string?)body?["password"];
		if (string.IsNullOrEmpty(password) || password != (string?)body?["confirmPassword"])
			return Json(new JsonObject { ["request"] = 400, ["message"] = "The passwords are empty or differ." });
		u.Password = password;
		u.IsTemporary = false;
		return Json(new JsonObject { ["request"] = 200 });
	}
});

// ------------------------------------------------------------------ bike configurations

JsonObject Saved(StoredConfig aConfig) => new() { ["id"] = aConfig.Id, ["lastModDate"] = aConfig.Body["lastModDate"]?.DeepClone() };

app.MapGet("/api/bikeconfigurations", (HttpContext c) =>
{
	lock (store.Lock)
	{
		User? u = Caller(c);
		if (u == null) return Results.Unauthorized();
		return Json(new JsonArray(store.Configs.Values.Where(x => x.OwnerId == u.Id).OrderBy(x => x.Id).Select(x => (JsonNode)x.Body.DeepClone()).ToArray()));
	}
});

app.MapGet("/api/bikeconfigurations/{id:int}", (HttpContext c, int id) =>
{
	lock (store.Lock)
	{
		User? u = Caller(c);
		if (u == null) return Results.Unauthorized();
		StoredConfig? config = store.OwnedConfig(u, id);
		return config != null ? Json(config.Body.DeepClone()) : Message("Configuration not found.", 404);
	}
});

// Create (id absent or <= 0), update (id > 0) and favourite ({"id", "isFavourite"} only) share the URL; the body tells them apart.
async Task<IResult> SaveConfiguration(HttpContext c)
{
	JsonObject? body = await Body(c.Request);
	lock (store.Lock)
	{
		User? u = Caller(c);
		if (u == null) return Results.Unauthorized();
		if (body == null) return Message("The body is not a JSON object.", 400);
		int id = body["id"] is JsonValue v && v.TryGetValue(out double d) ? (int)d : 0;
		if (id <= 0)
		{
			body["lastModDate"] = Store.Now();
			return Json(Saved(store.Put(store.NewConfigId(), u.Id, body)));
		}
		StoredConfig? config = store.OwnedConfig(u, id);
		if (config == null) return Message("Configuration not found.", 404);
		if (body.Count == 2 && body.ContainsKey("isFavourite"))
		{
			config.Body["isFavourite"] = (bool?)body["isFavourite"] ?? false;
			return Json(Saved(config));
		}
		body["lastModDate"] = Store.Now();
		return Json(Saved(store.Put(id, u.Id, body)));
	}
}
app.MapPost("/api/bikeconfigurations", (Delegate)SaveConfiguration);
app.MapPut("/api/bikeconfigurations", (Delegate)SaveConfiguration);

app.MapDelete("/api/bikeconfigurations/{id:int}", (HttpContext c, int id) =>
{
	lock (store.Lock)
	{
		User? u = Caller(c);
		if (u == null) return Results.Unauthorized();
		if (store.OwnedConfig(u, id) == null) return Message("Configuration not found.", 404);
		store.Configs.Remove(id);
		return Json(new JsonObject { ["id"] = id });
	}
});

// ------------------------------------------------------------------ transfer codes and configuration e-mails

app.MapGet("/api/Transfer/{configId:int}", (HttpContext c, int configId) =>
{
	lock (store.Lock)
	{
		User? u = Caller(c);
		if (u == null) return Results.Unauthorized();
		StoredConfig? config = store.OwnedConfig(u, configId);
		if (config == null) return Message("Configuration not found.");
		var (code, expires) = store.NewTransferCode(config, u);
		string expiration = expires.ToString("yyyy-MM-dd'T'HH:mm:ss");
		store.Transfers.Add(new JsonObject { ["action"] = "generate", ["code"] = code, ["configurationId"] = configId, ["user"] = u.Email, ["expirationDate"] = expiration, ["date"] = Store.Now() });
		return Json(new JsonObject { ["data"] = new JsonObject { ["transferCode"] = code, ["expirationDate"] = expiration } });
	}
});

app.MapPost("/api/Transfer", async (HttpContext c) =>
{
	JsonObject? body = await Body(c.Request);
	lock (store.Lock)
	{
		User? u = Caller(c);
		if (u == null) return Results.Unauthorized();
		string? code = (string?)body?["transferCode"];
		StoredConfig? source = store.Redeem(code);
		if (source == null) return Message("The transfer code is unknown or has expired.");
		StoredConfig copy = store.CopyTo(source, u);
		store.Transfers.Add(new JsonObject { ["action"] = "redeem", ["code"] = code, ["configurationId"] = source.Id, ["newId"] = copy.Id, ["user"] = u.Email, ["date"] = Store.Now() });
		return Json(new JsonObject { ["id"] = copy.Id });
	}
});

// Sends a configuration to a person by e-mail: it lands in their garage, and an unknown address gets a temporary account.
app.MapPut("/api/Transfer", async (HttpContext c) =>
{
	JsonObject? body = await Body(c.Request);
	lock (store.Lock)
	{
		User? u = Caller(c);
		if (u == null) return Results.Unauthorized();
		int configId = body?["bikeConfigurationId"] is JsonValue v && v.TryGetValue(out double d) ? (int)d : 0;
		StoredConfig? config = store.OwnedConfig(u, configId);
		string email = (string?)body?["user"]?["username"] ?? "";
		if (config == null) return Message("Configuration not found.");
		if (!email.Contains('@')) return Message("The e-mail address is not valid.");
		User? to = store.FindUser(email);
		string? temporaryPassword = null;
		if (to == null)
		{
			to = store.NewTemporaryUser(email, (string?)body!["user"]!["firstName"] ?? "", (string?)body["user"]!["lastName"] ?? "", u.Culture);
			temporaryPassword = to.Password;
		}
		StoredConfig copy = store.CopyTo(config, to);
		store.ConfigurationMails.Add(new JsonObject
		{
			["from"] = u.Email, ["to"] = to.Email, ["firstName"] = (string?)body!["user"]!["firstName"], ["lastName"] = (string?)body["user"]!["lastName"],
			["configurationId"] = configId, ["newId"] = copy.Id, ["message"] = (string?)body["message"], ["locale"] = (string?)body["locale"], ["isTemporary"] = to.IsTemporary,
			["temporaryPassword"] = temporaryPassword, ["date"] = Store.Now(),
		});
		return Json(new JsonObject { ["request"] = 200, ["isTemporary"] = to.IsTemporary });
	}
});

// ------------------------------------------------------------------ dealers

JsonObject? Dealer(string? aVicinityId) => dealers.FirstOrDefault(x => (string?)x["VicinityId"] == aVicinityId);

app.MapGet("/api/{pubId}/dealer/{vicinityId}", (string pubId, string vicinityId) =>
{
	JsonObject? dealer = Dealer(vicinityId);
	if (dealer == null) return Message("Dealer not found.", 404);
	var info = new JsonObject();
	foreach (string key in new[] { "VicinityId", "Name", "Address", "ZipCode", "City", "Telephone", "Email" }) info[key] = dealer[key]?.DeepClone();
	return Json(info);
});

app.MapPost("/api/DealerMails", async (HttpContext c) =>
{
	var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
	lock (store.Lock)
	{
		User? u = Caller(c);
		if (u == null) return Results.Unauthorized();
		JsonObject? dealer = Dealer(form?["vicinityId"]);
		int configId = int.TryParse(form?["configurationId"], out int i) ? i : 0;
		if (dealer == null) return Json(new JsonObject { ["request"] = 404, ["message"] = "Dealer not found." });
		if (string.IsNullOrEmpty((string?)dealer["Email"])) return Json(new JsonObject { ["request"] = 422, ["message"] = "The dealer has no e-mail address." });
		if (store.OwnedConfig(u, configId) == null) return Json(new JsonObject { ["request"] = 404, ["message"] = "Configuration not found." });
		store.DealerMails.Add(new JsonObject
		{
			["from"] = u.Email, ["vicinityId"] = (string?)dealer["VicinityId"], ["dealerEmail"] = dealer["Email"]?.DeepClone(),
			["configurationId"] = configId, ["message"] = form!["message"].ToString(), ["date"] = Store.Now(),
		});
		return Json(new JsonObject { ["request"] = 200 });
	}
});

// The dealer directory: dealers nearest first by great-circle distance (km) from Lat/Long.
app.MapPost("/api/{countryId}/dealers", async (HttpContext c, string countryId) =>
{
	JsonObject? body = await Body(c.Request);
	if (body == null) return Message("The body is not a JSON object.", 400);
	double lat = (double?)body["Lat"] ?? 0, lon = (double?)body["Long"] ?? 0;
	int start = (int?)body["Start"] ?? 0, count = (int?)body["Count"] ?? 10;
	bool onlyWithEmail = (bool?)body["OnlyWithEmail"] ?? false;
	var results = dealers
		.Where(x => !onlyWithEmail || !string.IsNullOrEmpty((string?)x["Email"]))
		.Select(x => (Dealer: x, Distance: Distance(lat, lon, (double)x["Latitude"]!, (double)x["Longitude"]!)))
		.OrderBy(x => x.Distance).Skip(start).Take(count)
		.Select(x => { var r = x.Dealer.DeepClone().AsObject(); r["Distance"] = Math.Round(x.Distance, 2); return (JsonNode)r; });
	return Json(new JsonObject { ["Results"] = new JsonArray(results.ToArray()) });
});

string lastUpdate = (string?)dealerDirectory["lastUpdate"] ?? "";
app.MapGet("/api/{countryId}/lastupdate", (string countryId) => Json(JsonValue.Create(lastUpdate)));

static double Distance(double aLat1, double aLon1, double aLat2, double aLon2)
{
	double Rad(double x) => x * Math.PI / 180;
	double a = Math.Pow(Math.Sin(Rad(aLat2 - aLat1) / 2), 2) + Math.Cos(Rad(aLat1)) * Math.Cos(Rad(aLat2)) * Math.Pow(Math.Sin(Rad(aLon2 - aLon1) / 2), 2);
	return 6371.0 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
}

// ------------------------------------------------------------------ feeds

// "{root}v2.1/…" for any feed root the app is given ("/api/" from AppSettings, "/api-staging/" from the fixed staging root).
app.MapGet("/{root}/v2.1/{**path}", (string path) =>
{
	string? file = feeds.Find(path);
	return file != null ? Results.File(file, "application/json") : Message("Feed not found.", 404);
});

// ------------------------------------------------------------------ inspection for tests

app.MapGet("/stand-in/records", () =>
{
	lock (store.Lock)
	{
		var configs = new JsonArray();
		foreach (StoredConfig x in store.Configs.Values.OrderBy(x => x.Id))
		{
			var entry = x.Body.DeepClone().AsObject();
			entry["owner"] = store.Users.First(u => u.Id == x.OwnerId).Email;
			configs.Add(entry);
		}
		var users = new JsonArray(store.Users.Select(u => (JsonNode)new JsonObject { ["id"] = u.Id, ["email"] = u.Email, ["isTemporary"] = u.IsTemporary, ["dealer"] = u.IsDealer }).ToArray());
		return Json(new JsonObject
		{
			["dealerMails"] = store.DealerMails.DeepClone(), ["configurationMails"] = store.ConfigurationMails.DeepClone(),
			["transfers"] = store.Transfers.DeepClone(), ["configurations"] = configs, ["users"] = users,
		});
	}
});

app.Run();
return 0;
