/*
 * Keeps a signed-in user's session (tokens, expiry times, profile fields, dealer flags) as a
 * PureMVC proxy and makes the HTTP calls for login, token refresh, profile, bike configuration
 * sync, transfer codes and dealer mails. Login checks the input, then fetches the app settings,
 * whose response replaces the built-in endpoint URIs and publication ids. It then posts a password
 * grant, whose response sets the tokens and expiry times. The static isLoggedIn checks those times
 * and, when the access token has expired, runs the refresh on the thread pool and blocks on a
 * shared AutoResetEvent until the refresh handler signals. The session is saved by serialize and
 * restored by deserialize as JSON in UserProfileProxy's UserSettings.LoginData. Results reach
 * callers as LOGIN_STATUS, LOGIN_USER_TYPE_CHANGED or "SaveStatusComplete" notifications, or
 * through the DownloadThread handlers passed in.
 */
using PureMVC.Interfaces;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Collections;
using System;
using System.IO;
using System.Threading;
using System.Text.RegularExpressions;
using PureMVC.Patterns;
using alsanex.ralleria.utilities.logging;
using System.ComponentModel;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.utilities.view;
using UnityEngine;
using alsanex.ralleria.model.vo;
using System.Collections.Generic;
using alsanex.ralleria.utilities.net;
using System.Collections.Specialized;
using alsanex.ralleria.utilities.parsers;
using alsanex.ralleria.model.param;
using DownloadThread = alsanex.ralleria.utilities.net.APIService.DownloadThread;
using alsanex.ralleria.application;
using Logger = alsanex.ralleria.utilities.logging.Logger;
using alsanex.ralleria.controller.notes;

namespace alsanex.ralleria.model.proxies
{
	/**
	 * Interacts with server API
	 */
	internal class WebApiProxy : Proxy
	{

		/// <summary>
		/// Selects the base API host in APIUrl and the request timeout in EmailConfiguration; the
		/// environment field starts at PRODUCTION and can only be changed through the write-only
		/// Environment property.
		/// </summary>
		public enum API_ENVIRONMENT
		{
			TEST,
			STAGING,
			PRODUCTION
		}

		/// <summary>
		/// TYPE_USER is the default; getProfile switches to TYPE_DEALER when the profile has a
		/// dealerName. serialize stores the value as its int (0 or 1), and deserialize turns any
		/// stored number other than 0 into TYPE_DEALER.
		/// </summary>
		public enum USER_TYPE
		{
			TYPE_USER,
			TYPE_DEALER
		}
		/// <summary>
		/// Name the base Proxy constructor registers under when no other name is passed in.
		/// </summary>
		public const string NAME = "WebApiProxy";

		/// <summary>
		/// Stays null until a settings response carries "feedendpoint", so GetFeedEndPoint returns
		/// null before a successful connection check.
		/// </summary>
		private Uri feedendpoint;

		/// <summary>
		/// Number of retries checkInternetConnection allows after the first failed settings
		/// request, so up to four requests are made before it gives up and falls back to the saved
		/// session.
		/// </summary>
		private int MAX_RETRY_ATTEMPTS = 3;
		/// <summary>
		/// In seconds. Multiplied by 1000 where it becomes WebRequest.Timeout in milliseconds (30
		/// gives 30000 ms), and passed unscaled to the WebDownload constructor.
		/// </summary>
		private int DEFAULT_TIMEOUT = 30;

		//
		//Api authentication variables
		//
		private string clientID = "CLIENT_ID";
		private string clientSecret = "CLIENT_SECRET";
		/// <summary>
		/// Both token URIs start out equal and are replaced together by the settings key
		/// "tokenendpoint"; sendLogin posts the password grant to the first and
		/// accessTokenOperation posts the refresh grant to the second.
		/// </summary>
		private Uri apiLoginUrl = new Uri("https://accounts.motorbrand.example/token");
		private Uri apiAccessTokenUrl = new Uri("https://accounts.motorbrand.example/token");
		/// <summary>
		/// Read with a bearer token by getProfile; replaced by the settings key "profileendpoint".
		/// </summary>
		private Uri profileendpoint = new Uri("https://accounts.motorbrand.example/api/profile");

		/// <summary>
		/// Protected base for the bike configuration calls: GET of the whole list, GET and DELETE
		/// with "/id" appended, POST or PUT for saves, and the dealer mail URL derived from it by
		/// regex. Replaced by "bikeconfigurationsendpoint".
		/// </summary>
		protected Uri bikeConfigurationUrl = new Uri("https://api2.motorbrand.example/api/bikeconfigurations");
		/// <summary>
		/// These three templates hold a "{0}" slot that GetParsedUrl fills with the current
		/// culture; each can be replaced by the settings key of the same name.
		/// </summary>
		private Uri registrationurl = new Uri("https://accounts.motorbrand.example/{0}/simpleregistration");
		private Uri simpleprofileurl = new Uri("https://accounts.motorbrand.example/{0}/simpleprofile");
		private Uri simpleforgotpasswordurl = new Uri("https://accounts.motorbrand.example/{0}/simpleforgotpassword");
		/// <summary>
		/// GetTransferCode appends "/id" for a GET, EnterTransferCode POSTs to it and
		/// EmailConfiguration PUTs to it; replaced by "transferconfigurationendpoint".
		/// </summary>
		private Uri transferURL = new Uri("https://api2-test.brandnet.example/api/Transfer");
		/// <summary>
		/// ChangeTemporaryUserPassword appends "/changepassword"; replaced by
		/// "mygarageregistrationendpoint".
		/// </summary>
		private Uri registrationEndpoint = new Uri("https://accounts-test.brandnet.example/api/mygarageregistration");

		/// <summary>
		/// Built anew on every read from APIUrl, so setting Environment changes which host
		/// checkInternetConnection polls. Concatenating the Uri uses its string form, giving the
		/// base followed by "/AppSettings?v=1.1&amp;segment=" and the application's segment name.
		/// </summary>
		private Uri checkConnectionStatusUrl
		{
			get
			{
				string statusUrl = APIUrl + "/AppSettings?v=1.1&segment=" + RalleriaApplicationFacade.APP_SEGMENT_NAME;
				return new Uri(statusUrl);
			}
		}

		private string testAPIURL = "https://api2-test.brandnet.example/api";
		private string productionAPIURL = "https://api2.motorbrand.example/api";
		private string stagingAPIURL = "https://api2-staging.brandnet.example/api";

		/// <summary>
		/// Maps the current environment to its base URL string and runs the result through
		/// ApiBaseUrl.Apply before wrapping it in a new Uri on every read.
		/// </summary>
		private Uri APIUrl
		{
			get
			{
				// The production string is the starting value, so an environment value not listed
				// in the switch falls back to production.
				string returnVal = productionAPIURL;
				switch (environment)
				{
					case API_ENVIRONMENT.TEST:
						returnVal = testAPIURL;
						break;

					case API_ENVIRONMENT.STAGING:
						returnVal = stagingAPIURL;
						break;

					case API_ENVIRONMENT.PRODUCTION:
						returnVal = productionAPIURL;
						break;
				}

				return new Uri(ApiBaseUrl.Apply(returnVal));
			}
		}

		/// <summary>
		/// Getter for Is User Type
		/// </summary>
		/// <value>user type</value>
		public USER_TYPE UserType
		{
			get { return userType; }
		}

		/// <summary>
		/// Getter for In store options
		/// </summary>
		/// <value>In  store options</value>
		public bool InStoreOptions { get { return inStoreOptions; } }
		/// <summary>
		/// Set from the profile's "isTemporary" only for non-dealers, forced false for dealers and
		/// on logout, and persisted under "isTemporary".
		/// </summary>
		public bool IsTempAccount { get { return isTempAccount; } }

		/// <summary>
		/// Getter for dealer name
		/// </summary>
		/// <value>dealer name</value>
		public string DealerName { get { return dealerName; } }

		/// <summary>
		/// Getter for  Vicinity id
		/// </summary>
		/// <value> Vicinity id</value>
		public string DealerVicinityId { get { return dealerVicinityId; } }

		/// <summary>
		/// Goes through GetParsedUrl, so the returned string has the culture in place of "{0}", and
		/// an unset culture is switched to "en-GB" as a side effect.
		/// </summary>
		public string GetRegistrationUrl()
		{
			return GetParsedUrl(registrationurl);
		}

		/// <summary>
		/// Gets the feed end point.
		/// </summary>
		/// <returns>The feed end point.</returns>
		public string GetFeedEndPoint()
		{
			// OriginalString returns the text exactly as it arrived in the settings response,
			// without the escaping Uri.ToString may apply.
			if (feedendpoint != null)
			{
				return feedendpoint.OriginalString;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the API end point.
		/// </summary>
		/// <returns>The API end point.</returns>
		public string GetAPIEndPoint()
		{
			// Returns the settings URL for the current environment, computed fresh from APIUrl on
			// each call.
			if (checkConnectionStatusUrl != null)
			{
				return checkConnectionStatusUrl.OriginalString;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Gets the available publication ids.
		/// </summary>
		/// <value>The publication ids.</value>
		public List<string> GetAvailablePubIds
		{
			// checkInternetConnection assigns a new list when the settings contain a publications
			// array, so a reference obtained earlier keeps the older ids.
			get { return _availablePubIds; }
		}

		/// <summary>
		/// Reading this gives null after logout; the next GetParsedUrl call then sets the culture
		/// to "en-GB".
		/// </summary>
		public string Locale
		{
			set { culture = value; }
			get { return culture; }
		}

		/// <summary>
		/// Set this before the first call that reads APIUrl; requests already started keep the host
		/// they were built with.
		/// </summary>
		public API_ENVIRONMENT Environment
		{
			set { environment = value; }
		}

		/// <summary>
		/// Filled by login and read later by sendLogin, which runs from the connection-check
		/// callback and takes no arguments.
		/// </summary>
		private string email = string.Empty;
		private string password = string.Empty;

		/// <summary>
		/// Empty until a login response succeeds; storedPassword then holds the MD5 hash of the
		/// submitted password, not the password itself.
		/// </summary>
		private string storedEmail = string.Empty;
		private string storedPassword = string.Empty;

		/// <summary>
		/// Set by the login response, the refresh response or deserialize, and set to empty strings
		/// by logout; accessToken is the value sent after "Bearer ".
		/// </summary>
		protected string accessToken;
		protected string refreshToken;
		protected string tokenType;

		/// <summary>
		/// Profile fields filled by getProfile and deserialize; serialize writes each one only when
		/// it is not null.
		/// </summary>
		private string prefix;
		private string firstName;
		private string lastName;
		private string emailAddress;
		private string city;
		private string culture;
		private string country;

		/// <summary>
		/// Set only when a fetched profile contains dealerName; logout sets both to empty strings.
		/// </summary>
		private string dealerName;
		private string dealerVicinityId;

		private API_ENVIRONMENT environment = API_ENVIRONMENT.PRODUCTION;

		/// <summary>
		/// Gets the access token.
		/// </summary>
		/// <returns>The access token.</returns>
		public string GetAccessToken()
		{
			// Null before any login or restore and empty after logout; callers that build "Bearer
			// " plus this value then send a header with no token.
			return this.accessToken;
		}

		/// <summary>
		/// Reset to TYPE_USER by logout and for any profile without dealerName.
		/// </summary>
		private USER_TYPE userType = USER_TYPE.TYPE_USER;

		private bool inStoreOptions = false;
		private bool isTempAccount = false;

		/// <summary>
		/// True after a settings request succeeds and false after the retries run out; getProfile
		/// and getAllBikeConfigurations return early while it is false.
		/// </summary>
		private bool internetAvailable = false;
		private bool loggedIn = false;
		/// <summary>
		/// Time the login response arrived; both expiry times are computed from it at login.
		/// </summary>
		private DateTime loggedInTime;
		/// <summary>
		/// Left at DateTime.MinValue until a login, refresh or restore sets them; isLoggedIn
		/// compares them with DateTime.Now only when loggedIn is true.
		/// </summary>
		private DateTime accessTokenExpirationTime;
		private DateTime refreshTokenExpirationTime;
		/// <summary>
		/// Used when a token response leaves out a lifetime: 1800 seconds is thirty minutes for the
		/// access token, 864000 seconds is ten days for the refresh token.
		/// </summary>
		private int accessTokenValiditySeconds = 1800;
		private int refreshTokenValiditySeconds = 864000;

		/// <summary>
		/// Ids read from the "publicationid" field of each settings publication entry, converted to
		/// strings.
		/// </summary>
		private List<string> _availablePubIds = new List<string>();

		//holds a singleton gloabl instance
		protected static WebApiProxy instance;

		//UserSettings 
		private UserProfileProxy userProfileProxy;

		/// <summary>
		/// Protected, so outside code gets an instance through Instance or a subclass.
		/// </summary>
		protected WebApiProxy(string N = null) : base(N == null ? NAME : N)
		{
			// ServicePointManager is process-wide, so every HTTPS request that relies on it uses
			// Validator from here on, and each new instance reassigns the same callback.
			ServicePointManager.ServerCertificateValidationCallback = (RemoteCertificateValidationCallback)(Validator);
			// Idle connections in the pool are closed after 500 ms.
			ServicePointManager.MaxServicePointIdleTime = 500;
		}

		/// <summary>
		/// Serialize this instance. storing the values that we need to persist when application restarts 
		/// </summary>
		public string serialize()
		{
			Logger.Log("WebApiProxy.serialize()");
			// Builds a flat table of the session. Strings go in only when not null, so absent keys
			// leave the matching fields untouched in deserialize. inStoreOptions and isTemporary
			// are stored as bools while internetAvailable and loggedIn are stored as strings;
			// deserialize calls bool.Parse on ToString() for both forms, so both round-trip. Dates
			// use ToString() here and DateTime.Parse there, both under the current culture.
			Hashtable aTable = new Hashtable();

			if (accessToken != null)
			{
				aTable.Add("accessToken", accessToken.ToString());
			}

			if (refreshToken != null)
			{
				aTable.Add("refreshToken", refreshToken.ToString());
			}

			if (tokenType != null)
			{
				aTable.Add("tokenType", tokenType.ToString());
			}

			if (prefix != null)
			{
				aTable.Add("prefix", prefix.ToString());
			}

			if (firstName != null)
			{
				aTable.Add("firstName", firstName.ToString());
			}

			if (lastName != null)
			{
				aTable.Add("lastName", lastName.ToString());
			}

			if (emailAddress != null)
			{
				aTable.Add("emailAddress", emailAddress.ToString());
			}

			if (city != null)
			{
				aTable.Add("city", city.ToString());
			}

			if (culture != null)
			{
				aTable.Add("culture", culture.ToString());
			}

			if (country != null)
			{
				aTable.Add("country", country.ToString());
			}

			if (dealerName != null)
			{
				aTable.Add("dealerName", dealerName.ToString());
			}

			if (dealerVicinityId != null)
			{
				aTable.Add("vicinityId", dealerVicinityId.ToString());
			}

			aTable.Add("userType", (int)userType);

			aTable.Add("inStoreOptions", inStoreOptions);
			aTable.Add("isTemporary", isTempAccount);

			//gets the proper registration url
			if (registrationurl != null)
			{
				// GetParsedUrl stores the URL with the culture filled in, and it also sets culture
				// to "en-GB" when unset, so serializing can change the culture field.
				aTable.Add("registrationurl", GetParsedUrl(registrationurl));
			}

			//gets the proper profile update url and adds the users accessToken
			if (simpleprofileurl != null)
			{
				string profileUrl = GetParsedUrl(simpleprofileurl);

				// The token is appended as a query parameter, using "&" when the URL already has
				// "?" and "?" otherwise: a culture of "en-GB" and token "abc" give
				// ".../en-GB/simpleprofile?token=abc".
				if (accessToken != null)
				{
					//appends the access token to the url
					profileUrl += (profileUrl.IndexOf("?") != -1 ? "&" : "?") + ("token=" + accessToken.ToString());
				}

				aTable.Add("simpleprofileurl", profileUrl);
			}

			//gets the proper forgot password url
			if (simpleforgotpasswordurl != null)
			{
				aTable.Add("simpleforgotpasswordurl", GetParsedUrl(simpleforgotpasswordurl));
			}

			// The three date values and two lifetimes below are written every time, even before
			// any login, so a restored session always gets these keys.
			aTable.Add("internetAvailable", internetAvailable.ToString());
			aTable.Add("loggedIn", loggedIn.ToString());
			aTable.Add("loggedInTime", loggedInTime.ToString());
			aTable.Add("accessTokenExpirationTime", accessTokenExpirationTime.ToString());
			aTable.Add("refreshTokenExpirationTime", refreshTokenExpirationTime.ToString());
			aTable.Add("accessTokenValiditySeconds", accessTokenValiditySeconds.ToString());
			aTable.Add("refreshTokenValiditySeconds", refreshTokenValiditySeconds.ToString());

			//gets and saves the user settings
			string jsonStr = MiniJSON.jsonEncode(aTable);

			// The cast result is dereferenced without a null check, so UserProfileProxy must be
			// registered before serialize is called; the JSON is stored in LoginData and saved
			// right away.
			userProfileProxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
			userProfileProxy.UserSettings.LoginData = jsonStr;
			userProfileProxy.SaveSettings();

			// Every save also announces the current user type, so getProfile and token renewal,
			// which both call serialize, trigger this notification too.
			SendNotification(ApplicationNotes.LOGIN_USER_TYPE_CHANGED, userType);

			return jsonStr;
		}

		/// <summary>
		/// Deserialize the specified json
		/// </summary>
		/// <param name='json'>
		/// JSON.
		/// </param>
		public void deserialize(string json)
		{
			// No saved data leaves every field as it is and announces TYPE_USER.
			if ((json == null || (json != null && json.Length == 0)))
			{
				Logger.Log("No LoginData for deserialize");
				SendNotification(ApplicationNotes.LOGIN_USER_TYPE_CHANGED, USER_TYPE.TYPE_USER);
				return;
			}
			try
			{
				// Every key is optional. If any value fails to parse, the exception stops the
				// restore at that key: fields read before it keep their new values, later ones
				// stay unchanged, and the user type notification below is not sent.
				Hashtable dict = (Hashtable)MiniJSON.jsonDecode(json, false);

				if (dict.ContainsKey("accessToken"))
				{
					accessToken = dict["accessToken"].ToString();
				}

				if (dict.ContainsKey("refreshToken"))
				{
					refreshToken = dict["refreshToken"].ToString();
				}

				if (dict.ContainsKey("tokenType"))
				{
					tokenType = dict["tokenType"].ToString();
				}

				if (dict.ContainsKey("prefix"))
				{
					prefix = dict["prefix"].ToString();
				}

				if (dict.ContainsKey("firstName"))
				{
					firstName = dict["firstName"].ToString();
				}

				if (dict.ContainsKey("lastName"))
				{
					lastName = dict["lastName"].ToString();
				}

				if (dict.ContainsKey("emailAddress"))
				{
					emailAddress = dict["emailAddress"].ToString();
				}

				if (dict.ContainsKey("city"))
				{
					city = dict["city"].ToString();
				}

				if (dict.ContainsKey("country"))
				{
					country = dict["country"].ToString();
				}

				if (dict.ContainsKey("culture"))
				{
					culture = dict["culture"].ToString();
				}

				if (dict.ContainsKey("internetAvailable"))
				{
					internetAvailable = bool.Parse(dict["internetAvailable"].ToString());
				}

				if (dict.ContainsKey("loggedIn"))
				{
					loggedIn = bool.Parse(dict["loggedIn"].ToString());
				}

				if (dict.ContainsKey("loggedInTime"))
				{
					loggedInTime = DateTime.Parse(dict["loggedInTime"].ToString());
				}

				if (dict.ContainsKey("accessTokenExpirationTime"))
				{
					accessTokenExpirationTime = DateTime.Parse(dict["accessTokenExpirationTime"].ToString());
				}

				if (dict.ContainsKey("refreshTokenExpirationTime"))
				{
					refreshTokenExpirationTime = DateTime.Parse(dict["refreshTokenExpirationTime"].ToString());
				}

				if (dict.ContainsKey("accessTokenValiditySeconds"))
				{
					accessTokenValiditySeconds = int.Parse(dict["accessTokenValiditySeconds"].ToString());
				}

				if (dict.ContainsKey("refreshTokenValiditySeconds"))
				{
					refreshTokenValiditySeconds = int.Parse(dict["refreshTokenValiditySeconds"].ToString());
				}

				if (dict.ContainsKey("userType"))
				{
					int type = int.Parse(dict["userType"].ToString());
					// Only a stored 0 maps to TYPE_USER; 1 and any other number give TYPE_DEALER.
					userType = (type == (int)USER_TYPE.TYPE_USER ? USER_TYPE.TYPE_USER : USER_TYPE.TYPE_DEALER);

				}
				if (dict.ContainsKey("dealerName"))
				{
					dealerName = dict["dealerName"].ToString();
				}
				if (dict.ContainsKey("vicinityId"))
				{
					dealerVicinityId = dict["vicinityId"].ToString();
				}
				if (dict.ContainsKey("inStoreOptions"))
				{
					inStoreOptions = bool.Parse(dict["inStoreOptions"].ToString());
				}

				if (dict.ContainsKey("isTemporary"))
				{
					isTempAccount = bool.Parse(dict["isTemporary"].ToString());
				}

				// Sent only after every present key has been restored.
				SendNotification(ApplicationNotes.LOGIN_USER_TYPE_CHANGED, userType);
			}
			catch (Exception ex)
			{
				Logger.Log("Error during deserialization " + ex.Message + " " + ex.StackTrace);
			}
		}

		/// <summary>
		/// Both outputs are empty strings until a login succeeds, and the password output is the
		/// MD5 hash kept by loginProgressChanged.
		/// </summary>
		public void GetStoredCredentials(out string email, out string password)
		{
			email = storedEmail;
			password = storedPassword;
		}

		/// <summary>
		/// Gets a transfer code for the provided configuration. 
		/// </summary>
		/// <param name="id">configuration Id</param>
		/// <param name="accessToken">authorisation key</param>
		/// <param name="aCompleteHandler">the completion handler method</param>
		/// <param name="aErrorHandler">the error handler method</param>
		public void GetTransferCode(int id, string accessToken, DownloadThread.onDownloadComplete aCompleteHandler, DownloadThread.onDownloadError aErrorHandler)
		{
			//append the id as a segment of the endpoint
			string url = transferURL + "/" + id.ToString();
			// The id is appended as a path segment, so id 42 gives the transfer URL followed by
			// "/42". This uses the accessToken parameter, not the field, and sets no timeout, so
			// the WebRequest default applies.
			WebRequest request = HttpWebRequest.Create(url);
			request.Method = "GET";
			request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + accessToken);

			Logger.Log("GetTransferCode: " + url);

			// DownloadThread receives both the URL and the prepared request and reports through
			// the two handlers passed in.
			var downloadThread = new DownloadThread(aCompleteHandler, aErrorHandler);
			//download asynchronously
			downloadThread.download(url, request);
		}

		/// <summary>
		/// Enters a transfer code and returns the related configuration.
		/// </summary>
		/// <param name="transferCode">Transfer code recieved from GetTransferCode</param>
		/// <param name="accessToken">authorisation key</param>
		/// <param name="aCompleteHandler">the completion handler method</param>
		/// <param name="aErrorHandler">the error handler method</param>
		public void EnterTransferCode(string transferCode, string accessToken, DownloadThread.onDownloadComplete aCompleteHandler, DownloadThread.onDownloadError aErrorHandler)
		{
			// POSTs a body of {"transferCode": code} to the bare transfer URL with the caller's
			// token.
			string url = transferURL.ToString();
			WebRequest request = HttpWebRequest.Create(url);
			request.Method = "POST";
			request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + accessToken);

			Hashtable content = new Hashtable();
			content["transferCode"] = transferCode;
			// MiniJSON turns the Hashtable into the JSON request body, which DownloadThread sends.
			string data = MiniJSON.jsonEncode(content);

			var downloadThread = new DownloadThread(aCompleteHandler, aErrorHandler);
			downloadThread.download(url, data, request);
		}

		/// <summary>
		/// Emails a dealer a configuration.
		/// </summary>
		/// <param name="firstName">Dealer's first name.</param>
		/// <param name="lastName">Dealer's last name</param>
		/// <param name="emailAddress">Dealer's email address.</param>
		/// <param name="id">Configuration's id.</param>
		/// <param name="aLocale">Selected locale.</param>
		/// <param name="aCompleteHandler">the completion handler method</param>
		/// <param name="aErrorHandler">the error handler method</param>
		public void EmailConfiguration(string firstName, string lastName, string emailAddress, int id, string aLocale, DownloadThread.onDownloadComplete aCompleteHandler, DownloadThread.onDownloadError aErrorHandler)
		{
			// Unlike the two transfer calls above, this one signs with the proxy's own access
			// token and ignores any token the caller holds.
			string url = transferURL.ToString();
			WebRequest request = HttpWebRequest.Create(url);
			request.Method = "PUT";

			// Production waits 30 × 1000 = 30000 ms; test and staging wait 30 × 2000 = 60000 ms.
			request.Timeout = environment == API_ENVIRONMENT.PRODUCTION ? DEFAULT_TIMEOUT * 1000 : DEFAULT_TIMEOUT * 2000;
			request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + this.GetAccessToken());

			// The body nests the dealer's details as a "user" object next to the configuration id,
			// an empty message and the locale.
			Hashtable user = new Hashtable();
			user["username"] = emailAddress;
			user["firstName"] = firstName;
			user["lastName"] = lastName;

			Hashtable content = new Hashtable();
			content["bikeConfigurationId"] = id;
			content["user"] = user;
			content["message"] = string.Empty;
			content["locale"] = aLocale;
			string data = MiniJSON.jsonEncode(content);

			var downloadThread = new DownloadThread(aCompleteHandler, aErrorHandler);
			downloadThread.download(url, data, request);

		}

		/// <summary>
		/// Updates the favourite flag.
		/// </summary>
		/// <param name="id">Identifier.</param>
		/// <param name="value">If set to <c>true</c> value.</param>
		/// <param name="aCompleteHandler">the completion handler method</param>
		/// <param name="aErrorHandler">the error handler method</param>
		public void UpdateFavouriteFlag(int id, bool value, DownloadThread.onDownloadComplete aCompleteHandler, DownloadThread.onDownloadError aErrorHandler)
		{
			// POSTs {"id": id, "isFavourite": value} to the collection URL rather than to a URL
			// with the id appended.
			string url = bikeConfigurationUrl.ToString();
			WebRequest request = HttpWebRequest.Create(url);
			request.Method = "POST";
			request.Timeout = DEFAULT_TIMEOUT * 1000;
			request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + this.GetAccessToken());

			Hashtable content = new Hashtable(); content["id"] = id; content["isFavourite"] = value;
			string data = MiniJSON.jsonEncode(content);

			var downloadThread = new DownloadThread(aCompleteHandler, aErrorHandler);
			downloadThread.download(url, data, request);

		}


		/// <summary>
		/// Changes the temporary user password.
		/// </summary>
		/// <param name="password">Password.</param>
		/// <param name="aCompleteHandler">the completion handler method</param>
		/// <param name="aErrorHandler">the error handler method</param>
		public void ChangeTemporaryUserPassword(string password, DownloadThread.onDownloadComplete aCompleteHandler, DownloadThread.onDownloadError aErrorHandler)
		{
			//append the change password segment to the endpoint
			string url = registrationEndpoint.ToString() + "/changepassword";
			// The same password is sent as both password and confirmPassword, so a mismatch can't
			// arise here.
			WebRequest request = HttpWebRequest.Create(url);
			request.Method = "POST";
			request.Timeout = DEFAULT_TIMEOUT * 1000;
			request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + this.GetAccessToken());

			Hashtable content = new Hashtable();
			content["password"] = password;
			content["confirmPassword"] = password;
			string data = MiniJSON.jsonEncode(content);

			var downloadThread = new DownloadThread(aCompleteHandler, aErrorHandler);
			downloadThread.download(url, data, request);
		}

		/// <summary>
		/// Gets the dealer info.
		/// </summary>
		/// <param name="vicinityId">Vicinity identifier.</param>
		/// <param name="publicationId">Publication identifier.</param>
		/// <param name="aCompleteHandler">the completion handler method</param>
		/// <param name="aErrorHandler">the error handler method</param>
		public void GetDealerInfo(string vicinityId, string publicationId, DownloadThread.onDownloadComplete aCompleteHandler, DownloadThread.onDownloadError aErrorHandler)
		{
			// Built from a fixed address passed through ApiBaseUrl.Apply rather than from APIUrl,
			// so the environment setting does not change it.
			string url = ApiBaseUrl.Apply("http://api.motorbrand.example/api//" + publicationId + "/dealer/" + vicinityId);

			var downloadThread = new DownloadThread(aCompleteHandler, aErrorHandler);
			// No prepared request is passed, so this call sets no Authorization header and no
			// timeout of its own.
			downloadThread.download(url, (WebRequest)null);
		}

		/// <summary>
		/// Gets the bike configurations.
		/// </summary>
		/// <param name="aCompleteHandler">the completion handler method</param>
		/// <param name="aErrorHandler">the error handler method</param>
		public void GetBikeConfigurations(DownloadThread.onDownloadComplete aCompleteHandler, DownloadThread.onDownloadError aErrorHandler)
		{
			// Reads the whole list with the proxy's token; getAllBikeConfigurations reads the same
			// URL through WebDownload instead.
			string url = bikeConfigurationUrl.ToString();
			WebRequest request = HttpWebRequest.Create(url);
			request.Method = "GET";
			request.Timeout = DEFAULT_TIMEOUT * 1000;
			request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + this.GetAccessToken());
			request.ContentType = "application/json";

			var downloadThread = new DownloadThread(aCompleteHandler, aErrorHandler);
			downloadThread.download(url, request);
		}

		public void GetBikeConfiguration(int id, DownloadThread.onDownloadComplete aCompleteHandler, DownloadThread.onDownloadError aErrorHandler)
		{
			// The id is appended as a path segment: id 7 gives the configuration URL followed by
			// "/7".
			string url = bikeConfigurationUrl.ToString() + "/" + id.ToString();
			WebRequest request = HttpWebRequest.Create(url);
			request.Method = "GET";
			request.Timeout = DEFAULT_TIMEOUT * 1000;
			request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + this.GetAccessToken());
			request.ContentType = "application/json";

			var downloadThread = new DownloadThread(aCompleteHandler, aErrorHandler);
			downloadThread.download(url, request);
		}

		/// <summary>
		/// Gets the terms and conditions links.
		/// </summary>
		/// <param name="aCompleteHandler">the completion handler method</param>
		/// <param name="aErrorHandler">the error handler method</param>
		public void GetTermsAndConditionsLinks(DownloadThread.onDownloadComplete aCompleteHandler, DownloadThread.onDownloadError aErrorHandler)
		{
			//get list of site settings
			string url = APIUrl + "/SiteSettings";
			// SiteSettings is read under APIUrl, so the host follows the environment setting.
			WebRequest request = HttpWebRequest.Create(url);
			request.Method = "GET";
			request.Timeout = DEFAULT_TIMEOUT * 1000;
			request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + this.GetAccessToken());
			request.ContentType = "application/json";

			var downloadThread = new DownloadThread(aCompleteHandler, aErrorHandler);
			downloadThread.download(url, request);
		}

		// Make singleton instance

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>The instance.</value>
		public static WebApiProxy Instance
		{
			// Creates the shared proxy on first read and returns the same object afterwards; the
			// static isLoggedIn and WorkMethod read and change state only on this object.
			get
			{
				// Instantiate singleton on first use
				if (instance == null)
				{
					instance = new WebApiProxy();
				}

				// Return singleton instance
				return instance;
			}
		}
		public override void OnRegister()
		{
		}

		/// <summary>
		/// Checks the internet connection.
		/// </summary>
		/// <param name="aOnHasInternet">Called when the internet is available.</param>
		/// <param name="aOnNoInternet">Called when the internet is not available.</param>
		public void checkInternetConnection(Func<OpenReadCompletedEventArgs, object> aOnHasInternet, Func<OpenReadCompletedEventArgs, object> aOnNoInternet)
		{
			// Fetches the app settings. On success it overwrites the endpoint fields and
			// publication ids, then calls aOnHasInternet. On failure it retries on the same
			// client, and after the last retry it restores the saved session and calls
			// aOnNoInternet. WebDownload receives these headers at construction.
			Hashtable headers = new Hashtable();
			headers.Add("ContentType", "application/json");

			int _retryAttemptCount = 0;
			// The retry counter is captured by the handler below, so its value carries over
			// between completion callbacks of this one client.
			using (var webClient = new WebDownload(DEFAULT_TIMEOUT, headers))
			{
				try
				{
					// The handler must be attached before OpenReadAsync starts the request, or a
					// fast completion would be missed.
					webClient.OpenReadCompleted += (sender, e) =>
					{
						if (e.Error == null)
						{
							internetAvailable = true;

							Logger.Log("checkInternetConnection.internetAvailable={0} - {1}", internetAvailable, e.Result);
							Stream dataStream = e.Result;
							StreamReader reader = new StreamReader(dataStream);
							string messageFromServer = reader.ReadToEnd();
							Debug.Log(messageFromServer);

							Hashtable aTable = new Hashtable();
							// The response must decode to a JSON object; each recognised key
							// replaces the matching endpoint, and a missing key leaves the
							// built-in or earlier value.
							aTable = (Hashtable)MiniJSON.jsonDecode(messageFromServer, false);

							//saves the username endpoint
							if (aTable.ContainsKey("tokenendpoint"))
							{
								Logger.Log("tokenendpoint FROM API -> " + aTable["tokenendpoint"].ToString());
								// The login and refresh URIs both take the one token endpoint.
								apiLoginUrl = new Uri(aTable["tokenendpoint"].ToString());
								apiAccessTokenUrl = new Uri(aTable["tokenendpoint"].ToString());
							}

							//saves the bike configuration endpoint
							if (aTable.ContainsKey("bikeconfigurationsendpoint"))
							{
								Logger.Log("bikeconfigurationsendpoint FROM API -> " + aTable["bikeconfigurationsendpoint"].ToString());
								bikeConfigurationUrl = new Uri(aTable["bikeconfigurationsendpoint"].ToString());
							}

							//saves the user profile endpoint
							if (aTable.ContainsKey("profileendpoint"))
							{
								Logger.Log("profileendpoint FROM API -> " + aTable["profileendpoint"].ToString());
								profileendpoint = new Uri(aTable["profileendpoint"].ToString());
							}

							//saves the transfer configuration url
							if (aTable.ContainsKey("transferconfigurationendpoint"))
							{
								Logger.Log("transferconfigurationendpoint FROM API -> " + aTable["transferconfigurationendpoint"].ToString());
								transferURL = new Uri(aTable["transferconfigurationendpoint"].ToString());
							}

							//saves the registration url
							if (aTable.ContainsKey("mygarageregistrationendpoint"))
							{
								Logger.Log("mygarageregistrationendpoint FROM API -> " + aTable["mygarageregistrationendpoint"].ToString());
								registrationEndpoint = new Uri(aTable["mygarageregistrationendpoint"].ToString());
							}

							//saves the registration url
							if (aTable.ContainsKey("registrationurl"))
							{
								Logger.Log("registrationurl FROM API -> " + aTable["registrationurl"].ToString());
								registrationurl = new Uri(aTable["registrationurl"].ToString());
							}

							//saves the profile url
							if (aTable.ContainsKey("simpleprofileurl"))
							{
								Logger.Log("simpleprofileurl FROM API -> " + aTable["simpleprofileurl"].ToString());
								simpleprofileurl = new Uri(aTable["simpleprofileurl"].ToString());
							}

							//saves the forgot password url
							if (aTable.ContainsKey("simpleforgotpasswordurl"))
							{
								Logger.Log("simpleforgotpasswordurl FROM API -> " + aTable["simpleforgotpasswordurl"].ToString());
								simpleforgotpasswordurl = new Uri(aTable["simpleforgotpasswordurl"].ToString());
							}

							if (aTable.ContainsKey("feedendpoint"))
							{
								Logger.Log("feedendpoint FROM API -> " + aTable["feedendpoint"].ToString());
								feedendpoint = new Uri(aTable["feedendpoint"].ToString());
							}

							//Get available publications (language list)
							if (aTable.ContainsKey("publications"))
							{
								// Only a non-null array replaces the list. Entries without
								// "publicationid" are skipped, and each id is converted to a
								// string whatever its JSON type.
								ArrayList aPublications = (ArrayList)aTable["publications"];
								if (aPublications != null)
								{
									_availablePubIds = new List<string>();
									foreach (Hashtable aHash in aPublications)
									{
										if (aHash.Contains("publicationid"))
										{
											string languageId = Convert.ToString(aHash["publicationid"]);
											_availablePubIds.Add(languageId);
										}
									}
								}
							}

							// Called only after every endpoint has been updated, so sendLogin
							// posts to the server-provided token endpoint.
							if (aOnHasInternet != null)
							{
								aOnHasInternet(e);
							}
						}
						else
						{
							// The count goes 1, 2, 3 on the first three errors, each starting
							// another request; the fourth error gives up.
							_retryAttemptCount++;
							if (_retryAttemptCount <= MAX_RETRY_ATTEMPTS)
							{
								Logger.Log("WebApiProxy.checkInternetConnection Retry  #" + _retryAttemptCount);
								// Each retry adds 5000 to the client's Timeout before requesting
								// the same settings URL again.
								webClient.Timeout = webClient.Timeout + 5000;
								webClient.OpenReadAsync(checkConnectionStatusUrl);
							}
							else
							{
								// Marks the device offline before restoring the saved session.
								internetAvailable = false;
								Logger.Log("checkInternetConnection.internetAvailable={0} - error: {1}", internetAvailable, e.Error);

								// The offline fallback reloads the last saved session, so a user
								// who was signed in keeps their tokens and profile while offline.
								userProfileProxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
								if (userProfileProxy != null && userProfileProxy.UserSettings != null)
								{
									deserialize(userProfileProxy.UserSettings.LoginData);
									// The session's saved flag is stale: the server was not reached.
									internetAvailable = false;
								}

								if (aOnNoInternet != null)
								{
									aOnNoInternet(e);
								}
							}
						}
					};
					// First request; retries come from the error branch of the handler above.
					webClient.OpenReadAsync(checkConnectionStatusUrl);
				}
				catch (Exception ex)
				{
					// Only exceptions thrown while starting the request arrive here; aOnNoInternet
					// then receives null, which onInternetUnavailable checks for.
					Logger.Log(ex.Message);
					if (aOnNoInternet != null)
					{
						aOnNoInternet(null);
					}
				}
				finally
				{
					// Runs as soon as the request has been started, before any completion, so the
					// counter the handler sees starts from zero.
					_retryAttemptCount = 0;

					if (webClient != null)
					{
						webClient.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Gets the URL with the culture inserted.
		/// </summary>
		/// <returns>The parsed URL.</returns>
		/// <param name="aUrl">A URL.</param>
		private string GetParsedUrl(Uri aUrl)
		{
			// Side effect: a null or empty culture is set to "en-GB" even when aUrl is null.
			if (culture == null || culture == string.Empty)
			{
				culture = "en-GB";
			}

			if (aUrl != null)
			{
				// Every "{0}" is replaced: ".../{0}/simpleregistration" with culture "de-DE"
				// becomes ".../de-DE/simpleregistration"; a null Uri gives an empty string.
				return aUrl.OriginalString.Replace("{0}", culture);
			}

			return string.Empty;
		}

		/// <summary>
		/// Validates the specified email and password.
		/// </summary>
		/// <param name="email">Email.</param>
		/// <param name="password">Password.</param>
		public LoginState validate(string email, string password)
		{
			// Checks run in a fixed order and the first match wins: both empty, email empty, email
			// malformed (split by whether the password is empty), password empty. An email of
			// "abc" with an empty password gives LOGIN_VALIDATION_INVALID_EMAIL_EMPTY_PASSWORD.
			if (string.IsNullOrEmpty(email) && string.IsNullOrEmpty(password))
			{
				return LoginState.LOGIN_VALIDATION_EMPTY_EMAIL_PASSWORD;
			}

			if (string.IsNullOrEmpty(email))
			{
				return LoginState.LOGIN_VALIDATION_EMPTY_EMAIL;
			}

			// The format check runs only once the email is known to be non-empty.
			if (!DataValidationUtility.IsValidEmailAddress(email))
			{
				if (string.IsNullOrEmpty(password))
				{
					return LoginState.LOGIN_VALIDATION_INVALID_EMAIL_EMPTY_PASSWORD;
				}
				else
				{
					return LoginState.LOGIN_VALIDATION_INVALID_EMAIL;
				}
			}

			// Reached only with a well-formed email.
			if (string.IsNullOrEmpty(password))
			{
				return LoginState.LOGIN_VALIDATION_EMPTY_PASSWORD;
			}

			return LoginState.LOGIN_SUCCESSFUL_VALIDATION;
		}

		/// <summary>
		/// Static and initially unsignalled. isLoggedIn waits on it; accessTokenOperation sets it
		/// on the no-token path, on a failure to start the request, and when the refresh response
		/// has been handled.
		/// </summary>
		private static AutoResetEvent autoEvent = new AutoResetEvent(false);
		/// <summary>
		/// Thread-pool entry point that passes the event on to accessTokenOperation on the shared
		/// instance.
		/// </summary>
		private static void WorkMethod(object stateInfo)
		{
			Instance.accessTokenOperation(stateInfo);
		}

		/// <summary>
		/// Checks in order: not logged in gives false; refresh token past expiry logs out and gives
		/// false; access token at or past expiry refreshes first (when allowed) and then reports
		/// loggedIn. Example: a login with 1800 seconds of validity has its access token expire
		/// thirty minutes later; a call one minute after that triggers the refresh.
		/// </summary>
		public static bool isLoggedIn(bool refreshAccessTokenIfExpired = true)
		{
			if (!Instance.loggedIn)
			{
				return false;
			}
			else
			{
				Logger.Log("currentTime=" + DateTime.Now);
				Logger.Log("accessTokenExpirationTime=" + Instance.accessTokenExpirationTime);
				Logger.Log("refreshTokenExpirationTime=" + Instance.refreshTokenExpirationTime);

				//if refresh token is expired logout user
				if (DateTime.Now > Instance.refreshTokenExpirationTime)
				{
					// An expired refresh token means the session cannot be renewed, so logout also
					// clears the local garage and the saved login data.
					Instance.logout();
					return false;
				}
				//check if the access token is still valid and if not get a new one 
				else if (DateTime.Now >= Instance.accessTokenExpirationTime)
				{
					// When the caller turns the refresh off, an expired access token still counts
					// as logged in, and later calls carry the expired token.
					if (refreshAccessTokenIfExpired)
					{
						//if the access token has expired generate a new one
						ThreadPool.QueueUserWorkItem(new WaitCallback(WorkMethod), autoEvent);
						// Blocks the calling thread with no timeout until accessTokenOperation
						// signals the shared event.
						autoEvent.WaitOne();

						// loggedIn is true after a renewal and false after an error response
						// (which logs out) or an empty body; other failures leave it as it was.
						return Instance.loggedIn;
					}
					else
					{
						return true;
					}
				}
				else
				{
					return true;
				}
			}
		}

		/// <summary>
		/// Loginies the progress changed.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="ev">Ev.</param>
		private void loginProgressChanged(System.Object sender, UploadValuesCompletedEventArgs ev)
		{
			// Completion handler for sendLogin. It turns the token response into session state and
			// reports the outcome as a LOGIN_STATUS notification.
			Logger.Log("WebApiProxy.loginProgressChanged()");

			Hashtable dict = new Hashtable();

			try
			{
				// Rethrowing routes the error to the WebException handler below; an error of
				// another type fails the cast instead and ends in the general handler as
				// LOGIN_UNSUCCESSFUL.
				if (ev.Error != null)
				{
					Logger.Log("WebApiProxy.loginProgressChanged() Error: {0}", ev.Error.ToString());

					WebException webEx = (WebException)ev.Error;
					throw webEx;
				}
				else if (ev.Result != null && ev.Result.Length > 0)
				{
					string messageFromServer = System.Text.Encoding.Default.GetString(ev.Result);
					Logger.Log("WebApiProxy.loginProgressChanged() Response received");
					dict = (Hashtable)MiniJSON.jsonDecode(messageFromServer, false);
					// Both tokens are required. token_type, expires_in and the refresh lifetime
					// are optional, and a missing one keeps the previous value (at first 1800 and
					// 864000 seconds).
					if (dict.ContainsKey("access_token") && dict.ContainsKey("refresh_token"))
					{
						accessToken = (string)dict["access_token"];
						refreshToken = (string)dict["refresh_token"];

						if (dict.ContainsKey("token_type"))
						{
							tokenType = (string)dict["token_type"];
						}

						// The lifetime arrives in seconds and is parsed from its string form, so
						// numeric and string JSON values both work.
						if (dict.ContainsKey("expires_in"))
						{
							accessTokenValiditySeconds = int.Parse(dict["expires_in"].ToString());
						}

						if (dict.ContainsKey("as:clientRefreshTokenLifeTime"))
						{
							refreshTokenValiditySeconds = int.Parse(dict["as:clientRefreshTokenLifeTime"].ToString());
						}

						loggedIn = true;
						loggedInTime = DateTime.Now;
						// The signed-in credentials, for the in-store credentials popup (an MD5 hash, as it checks).
						storedEmail = email;
						storedPassword = alsanex.ralleria.utilities.md5.MD5HashUtility.GetMD5Hash(password);
						// Both expiries are measured from the same loggedInTime: an expires_in of
						// 3600 gives an access token valid for one hour after login, while the
						// default refresh lifetime gives ten days.
						accessTokenExpirationTime = loggedInTime.AddSeconds(accessTokenValiditySeconds);
						refreshTokenExpirationTime = loggedInTime.AddSeconds(refreshTokenValiditySeconds);

						Logger.Log("loggedInTime=" + loggedInTime);
						Logger.Log("accessTokenExpirationTime=" + accessTokenExpirationTime);

						SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.LOGIN_SUCCESSFUL);
					}
					else
					{
						Logger.Log("WebApiProxy.loginProgressChanged() Couldn't found all the parameters.");
						SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.LOGIN_UNSUCCESSFUL);
					}
				}
				else
				{
					// An empty response body is reported as a wrong email and password
					// combination.
					SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.LOGIN_BAD_COMBINATION_EMAIL_PASSWORD);
				}
			}
			catch (WebException webEx)
			{
				Logger.Log("WebApiProxy.loginProgressChanged() Status: {0}", webEx.Status);
				// ProtocolError means the server answered with an error status; every such status
				// is reported as a bad email and password combination, and a 400 only adds a log
				// line.
				if (webEx.Status == WebExceptionStatus.ProtocolError)
				{
					HttpStatusCode statusCode = ((HttpWebResponse)(webEx.Response)).StatusCode; //400 --BadRequest 
					Logger.Log("Status Code : {0}" + statusCode.ToString());
					Logger.Log("Status Description : {0}" + ((HttpWebResponse)(webEx.Response)).StatusDescription);
					if (statusCode == HttpStatusCode.BadRequest)
					{
						Logger.Log("user doesn't exists");
					}
					SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.LOGIN_BAD_COMBINATION_EMAIL_PASSWORD);
				}
				else if (webEx.Status == WebExceptionStatus.Timeout)
				{
					Logger.Log(webEx.Message);
					// Timeouts get their own state so the view can tell them apart from rejected
					// credentials.
					SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.LOGIN_TIMEOUT);
				}
				else
				{
					Logger.Log(webEx.Message);
					SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.LOGIN_UNSUCCESSFUL);
				}
			}
			catch (Exception exception)
			{
				Logger.Log(exception.Message);
				SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.LOGIN_UNSUCCESSFUL);
			}
			finally
			{
				// Only the keys of the decoded response are logged, not the token values.
				Logger.Log("WebApiProxy.login() response");
				//print out the keys of the hastable
				foreach (DictionaryEntry item in dict)
				{
					Logger.Log(item.Key.ToString());
				}
			}
			Logger.Log("end of WebApiProxy.loginProgressChanged()");
		}

		/// <summary>
		/// Success callback that login hands to checkInternetConnection; it starts the credential
		/// post once the settings have updated the endpoints. The return value exists only because
		/// Func needs one.
		/// </summary>
		public object onInternetAvailable(OpenReadCompletedEventArgs e)
		{
			sendLogin();
			return null;
		}

		/// <summary>
		/// Failure callback for checkInternetConnection; e is null when the settings request could
		/// not even be started.
		/// </summary>
		public object onInternetUnavailable(OpenReadCompletedEventArgs e)
		{
			Logger.Log("WebApiProxy.onInternetUnavailable() ");
			if (e != null)
			{
				Logger.Log("onInternetUnavailable " + e.Result);
			}
			SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.NO_INTERNET_CONNECTION);

			return null;
		}

		/// <summary>
		/// Logins the  user with the specified email and password.
		/// </summary>
		/// <param name="email">Email.</param>
		/// <param name="password">Password.</param>
		public LoginState login(string email, string password)
		{
			// isLoggedIn(true) may block while an expired access token is refreshed before
			// deciding whether a login is needed.
			if (isLoggedIn(true))
			{
				return LoginState.LOGIN_ALREADY_LOGGED_IN;
			}

			// Validation failures return at once and start no network call.
			LoginState state = validate(email, password);
			if (state != LoginState.LOGIN_SUCCESSFUL_VALIDATION)
			{
				return state;
			}

			// Kept in fields because sendLogin runs later from the connection callback with no
			// arguments.
			this.email = email;
			this.password = password;

			SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.LOGIN_ASYNC_CALL_IN_PROGRESS);
			// The final result arrives later as a LOGIN_STATUS notification, from
			// loginProgressChanged or onInternetUnavailable.
			checkInternetConnection(onInternetAvailable, onInternetUnavailable);

			return LoginState.LOGIN_ASYNC_CALL_IN_PROGRESS; ;
		}

		public LoginState sendLogin()
		{
			Hashtable dict = new Hashtable();

			// OAuth-style password grant form; the user's email goes in as the username next to
			// the client credentials.
			NameValueCollection formData = new NameValueCollection()
			{
				{ "grant_type", "password" },
				{ "username", this.email },
				{ "password", this.password },
				{ "client_id", clientID },
				{ "client_secret", clientSecret }
			};

			// No headers are passed to WebDownload; the content type is set on the client directly
			// below.
			using (var webClient = new WebDownload(DEFAULT_TIMEOUT, null))
			{
				try
				{
					Logger.Log("### Do: sendLogin {0}", apiLoginUrl);

					webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
					// Attached before UploadValuesAsync so the completion cannot be missed.
					webClient.UploadValuesCompleted += new UploadValuesCompletedEventHandler(loginProgressChanged);
					webClient.UploadValuesAsync(apiLoginUrl, "POST", formData);

					// The in-progress state is sent again here after login has already sent it
					// once.
					SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.LOGIN_ASYNC_CALL_IN_PROGRESS);

					return LoginState.LOGIN_ASYNC_CALL_IN_PROGRESS;
				}
				catch (Exception exception)
				{
					Logger.Log("WebApiProxy.sendLogin() Exception: {0}", exception.Message);

					// A failure to start the upload sends no notification, and onInternetAvailable
					// ignores this return value.
					return LoginState.LOGIN_UNSUCCESSFUL;
				}
				finally
				{
					Logger.Log("WebApiProxy.sendLogin() Finally:");
					//print out the hastable
					foreach (DictionaryEntry item in dict)
					{
						Logger.Log(item.Key + "   -   " + item.Value);
					}
				}
			}
		}

		/// <summary>
		/// Clears the local garage and the saved login data first, then resets every session field
		/// and announces the new state; an error in the first part is logged and the reset still
		/// runs.
		/// </summary>
		public LoginState logout()
		{
			try
			{
				// The count only decides whether there is anything to delete; the slots deleted
				// are taken from GetLocalConfigs.
				UserProfileProxy proxy = (UserProfileProxy)Facade.RetrieveProxy(UserProfileProxy.NAME);

				int count = proxy.GetStoredConfigurationCount();
				if (count > 0)
				{
					// Each stored configuration is deleted by its own slot number, so a garage with
					// gaps (e.g. a bike in slot 8) is emptied too.
					foreach (ModelConfigVO config in proxy.GetLocalConfigs())
					{
						proxy.DeleteConfiguration(config.index, true, true);
					}

					Logger.Log("Garage list is empty now");
				}
				else
				{
					Logger.Log("Garage list is already empty");
				}

				// With LoginData null, the next deserialize takes its empty-input path and
				// announces TYPE_USER.
				proxy.UserSettings.LoginData = null;
				proxy.SaveSettings();
			}
			catch (Exception e)
			{
				Debug.LogError("WebApiProxy.logout() error -> " + e.Message);
			}

			// Tokens become empty strings rather than null, so a later accessTokenOperation sees
			// length zero and stops before posting.
			accessToken = string.Empty;
			refreshToken = string.Empty;
			tokenType = string.Empty;
			loggedIn = false;
			// Expiries are set to now, so both tokens count as expired if loggedIn is ever set
			// back to true without a new login.
			accessTokenExpirationTime = DateTime.Now;
			refreshTokenExpirationTime = DateTime.Now;
			//
			prefix = string.Empty;
			firstName = string.Empty;
			lastName = string.Empty;
			emailAddress = string.Empty;
			city = string.Empty;
			country = string.Empty;
			// Culture becomes null rather than empty; the next GetParsedUrl sets it to "en-GB".
			culture = null;
			dealerName = string.Empty;
			dealerVicinityId = string.Empty;
			inStoreOptions = false;
			isTempAccount = false;
			userType = USER_TYPE.TYPE_USER;

			// The user type change is announced before the logged-out status.
			SendNotification(ApplicationNotes.LOGIN_USER_TYPE_CHANGED, userType);
			SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.LOGIN_SUCCESSFUL_LOGGED_OUT);

			return LoginState.LOGIN_SUCCESSFUL_LOGGED_OUT;
		}

		/// <summary>
		/// Saves the renewed tokens, then reloads the profile with the login check skipped, so
		/// getProfile neither calls isLoggedIn nor needs internetAvailable.
		/// </summary>
		public void onAccessTokenRegeneration()
		{
			Logger.Log("WebApiProxy.onAccessTokenRegeneration()");

			serialize();
			getProfile(true);
		}

		/// <summary>
		/// Runs on a thread-pool thread through WorkMethod, and stateInfo must be the
		/// AutoResetEvent that isLoggedIn waits on. It posts a refresh-token grant and updates the
		/// session when the response arrives.
		/// </summary>
		protected LoginState accessTokenOperation(System.Object stateInfo)
		{
			Logger.Log("WebApiProxy.accessTokenOperation() called");

			// With no access token there is nothing to renew, so the waiter is released at once.
			if (accessToken.Length == 0)
			{
				Logger.Log("WebApiProxy.accessTokenOperation() No access token set");
				((AutoResetEvent)stateInfo).Set();
				return LoginState.INIT;
			}

			Hashtable dict = new Hashtable();

			// Refresh grant form; the current refresh token is exchanged for a new token pair.
			NameValueCollection formData = new NameValueCollection()
			{
				{ "grant_type", "refresh_token" },
				{ "refresh_token", refreshToken },
				{ "client_id", clientID },
				{ "client_secret", clientSecret }
			};

			using (var webClient = new WebDownload(DEFAULT_TIMEOUT, null))
			{
				try
				{
					Logger.Log("WebApiProxy.accessTokenOperation() apiAccessTokenUrl ->" + apiAccessTokenUrl);
					// Only the form keys are logged, not the token or client values.
					foreach (string key in formData)
					{
						Logger.Log("WebApiProxy.accessTokenOperation() " + key);
					}

					webClient.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
					webClient.UploadValuesCompleted += (object sender, UploadValuesCompletedEventArgs ev) =>
					{
						Logger.Log("WebApiProxy.accessTokenOperationChanged()");
						Hashtable dict2 = new Hashtable();

						// Any transport or HTTP error is treated as a dead session: logout clears
						// tokens and the local garage before the waiter is released, so isLoggedIn
						// then returns false.
						if (ev.Error != null)
						{
							Logger.Log("WebApiProxy.accessTokenOperationChanged() Error:" + ev.Error.ToString() + " - logging out!");
							Instance.logout();
							((AutoResetEvent)stateInfo).Set();
						}
						else
						{
							// Whatever happens in this try, the finally below releases the waiting
							// thread after the fields are updated, so isLoggedIn reads the new
							// loggedIn value.
							try
							{
								if (ev.Result != null && ev.Result.Length > 0)
								{
									string messageFromServer = System.Text.Encoding.Default.GetString(ev.Result);
									Logger.Log("WebApiProxy.accessTokenOperationChanged() Response received");

									dict2 = (Hashtable)MiniJSON.jsonDecode(messageFromServer, false);
									// Unlike the login response, a refresh needs all four keys;
									// with any missing, the old tokens and loggedIn stay as they
									// were.
									if (dict2.ContainsKey("access_token") && dict2.ContainsKey("refresh_token") && dict2.ContainsKey("token_type") && dict2.ContainsKey("expires_in"))
									{
										accessToken = (string)dict2["access_token"];
										refreshToken = (string)dict2["refresh_token"];
										tokenType = (string)dict2["token_type"];
										accessTokenValiditySeconds = Convert.ToInt32(dict2["expires_in"]);

										// The refresh lifetime stays optional; without it the
										// previous lifetime is applied again from now.
										if (dict2.ContainsKey("as:clientRefreshTokenLifeTime"))
										{
											refreshTokenValiditySeconds = Convert.ToInt32(dict2["as:clientRefreshTokenLifeTime"]);
										}

										loggedIn = true;
										// Both expiries are counted from now, and loggedInTime is
										// not moved.
										accessTokenExpirationTime = DateTime.Now.AddSeconds(accessTokenValiditySeconds);
										refreshTokenExpirationTime = DateTime.Now.AddSeconds(refreshTokenValiditySeconds);
										Logger.Log("WebApiProxy.accessTokenOperationChanged() access token renewed");

										// LOGIN_ALREADY_LOGGED_IN reports a renewal to listeners.
										SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.LOGIN_ALREADY_LOGGED_IN);
									}
									else
									{
										Logger.Log("WebApiProxy.accessTokenOperationChanged() Couldn't found all the parameters.");
										SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.INIT);
									}
								}
								else
								{
									// An empty body ends the session flag while leaving the tokens
									// in place.
									loggedIn = false;
									SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.INIT);
								}
							}
							catch (WebException webEx)
							{
								Logger.Log("WebApiProxy.accessTokenOperationChanged() Status: {0}", webEx.Status);
								if (webEx.Status == WebExceptionStatus.ProtocolError)
								{
									HttpStatusCode statusCode = ((HttpWebResponse)(webEx.Response)).StatusCode; //400 --BadRequest 
									Logger.Log("Status Code : {0}" + statusCode.ToString());
									Logger.Log("Status Description : {0}" + ((HttpWebResponse)(webEx.Response)).StatusDescription);
									if (statusCode == HttpStatusCode.BadRequest)
									{
										Logger.Log("user doesn't exists");
										SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.INIT);
									}
								}
								else
								{
									Logger.Log(webEx.Message);
								}

								// Every WebException ends in INIT.
								SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.INIT);
							}
							catch (Exception exception)
							{
								Logger.Log("WebApiProxy.accessTokenOperationChanged() error: " + exception.Message);
								SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.INIT);
							}
							finally
							{
								((AutoResetEvent)stateInfo).Set();

								Logger.Log("WebApiProxy.accessTokenOperationChanged() response");
								//print out the keys of the hastable
								foreach (DictionaryEntry item in dict2)
								{
									Logger.Log(item.Key.ToString());
								}
							}
						}
					};
					// The handler above does all the work; this call only starts the POST.
					webClient.UploadValuesAsync(apiAccessTokenUrl, "POST", formData);

					SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.LOGIN_ASYNC_CALL_IN_PROGRESS);

					return LoginState.LOGIN_ASYNC_CALL_IN_PROGRESS;

				}
				catch (Exception exception)
				{
					// A failure to start the request still releases the waiting thread.
					Logger.Log(exception.Message);
					((AutoResetEvent)stateInfo).Set();
					return LoginState.INIT;
				}
				finally
				{
					Logger.Log("WebApiProxy.accessTokenOperation() response");
					foreach (DictionaryEntry item in dict)
					{
						Logger.Log(item.Key + "   -   " + item.Value);
					}
				}
			}
		}

		public string getPrefix()
		{
			return prefix;
		}

		public string getFirstName()
		{
			return firstName;
		}

		public string getLastName()
		{
			return lastName;
		}

		/// <summary>
		/// Null parts become empty in the join, so firstName "Ann" with no last name gives "Ann ".
		/// </summary>
		public string getName()
		{
			return firstName + " " + lastName;
		}

		public string getEmail()
		{
			return emailAddress;
		}

		/// <summary>
		/// Prefers the city, falls back to the country, and returns null when both are null or
		/// empty.
		/// </summary>
		public string getLocation()
		{
			string location = null;

			if (!string.IsNullOrEmpty(city))
			{
				location = city;
			}
			else if (!string.IsNullOrEmpty(country))
			{
				location = country;
			}

			return location;
		}

		public void getProfile(bool skipLogginInCheck = false)
		{
			Logger.Log("WebApiProxy.getProfile()");

			// Unless skipped, the profile is fetched only while logged in (which may refresh the
			// token first) and online.
			if (!skipLogginInCheck)
			{
				if (!isLoggedIn() || !internetAvailable)
				{
					return;
				}
			}

			// WebDownload receives the headers at construction, including the bearer token as it
			// stands now.
			Hashtable headers = new Hashtable();
			headers.Add("ContentType", "application/json");
			headers.Add("Authorization", "Bearer " + accessToken);

			Logger.Log("WebApiProxy.getProfile() URL" + profileendpoint);

			using (var webClient = new WebDownload(DEFAULT_TIMEOUT, headers))
			{
				try
				{
					webClient.OpenReadCompleted += (sender, e) =>
					{
						if (e.Error == null)
						{
							Stream dataStream = e.Result;
							StreamReader reader = new StreamReader(dataStream);
							string messageFromServer = reader.ReadToEnd();
							Debug.Log(messageFromServer);

							Hashtable dict2 = (Hashtable)MiniJSON.jsonDecode(messageFromServer, false);

							//if profile contains a dealer name set the type to dealer
							if (dict2.ContainsKey("dealerName"))
							{
								// A profile carrying dealerName marks a dealer. This branch also
								// reads vicinityId and casts dealerInStore to bool, so those keys
								// must be present with a boolean dealerInStore; name fields are
								// left as they were.
								userType = USER_TYPE.TYPE_DEALER;
								Logger.Log(dict2["dealerName"].ToString());
								dealerName = dict2["dealerName"].ToString();
								Logger.Log(dict2["vicinityId"].ToString());
								dealerVicinityId = dict2["vicinityId"].ToString();

								inStoreOptions = (bool)dict2["dealerInStore"];
								isTempAccount = false;
							}
							//other user
							else
							{
								// Only non-dealer profiles update prefix, names and the temporary
								// flag, each only when its key is present.
								if (dict2.ContainsKey("prefix"))
								{
									Logger.Log(dict2["prefix"].ToString());
									prefix = dict2["prefix"].ToString();
								}

								if (dict2.ContainsKey("firstName"))
								{
									Logger.Log(dict2["firstName"].ToString());
									firstName = dict2["firstName"].ToString();
								}

								if (dict2.ContainsKey("lastName"))
								{
									Logger.Log(dict2["lastName"].ToString());
									lastName = dict2["lastName"].ToString();
								}

								if (dict2.ContainsKey("isTemporary"))
								{
									Logger.Log(dict2["isTemporary"].ToString());
									isTempAccount = (bool)dict2["isTemporary"];
								}

								// A non-dealer profile switches the type back and turns off the
								// in-store options.
								userType = USER_TYPE.TYPE_USER;
								inStoreOptions = false;
								dealerName = string.Empty;
							}

							if (dict2.ContainsKey("email"))
							{
								Logger.Log(dict2["email"].ToString());
								emailAddress = dict2["email"].ToString();
							}

							if (dict2.ContainsKey("country"))
							{
								Logger.Log(dict2["country"].ToString());
								country = dict2["country"].ToString();
							}

							if (dict2.ContainsKey("city"))
							{
								Logger.Log(dict2["city"].ToString());
								city = dict2["city"].ToString();
							}

							if (dict2.ContainsKey("culture"))
							{
								Logger.Log(dict2["culture"].ToString());
								// An empty culture string from the server keeps the current
								// culture.
								if (dict2["culture"].ToString() != string.Empty)
								{
									culture = dict2["culture"].ToString();
								}
							}

							// The status is sent before the profile is saved.
							SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.USER_PROFILE_FETCHED);

							// serialize saves the fetched profile and announces the user type.
							serialize();
						}
						else
						{
							// A failed profile request reports INIT and leaves the stored profile
							// unchanged.
							Logger.Log("WebApiProxy.getProfile() error =" + e.Error);
							SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.INIT);
						}
					};
					webClient.OpenReadAsync(profileendpoint);
				}
				catch (Exception ex)
				{
					Logger.Log("WebApiProxy.getProfile() error =" + ex.Message);
				}
				finally
				{
					if (webClient != null)
					{
						webClient.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Gets all bike configurations.
		/// </summary>
		public bool getAllBikeConfigurations(string afterScreenShotsCompleteRedirectTo = null)
		{
			// Returns true once the request has started and false when offline, not logged in or
			// the request could not start. The merge of server and local configurations happens in
			// the completion handler, and the redirect argument travels in its final notification.
			Logger.Log("WebApiProxy.getAllBikeConfigurations()");

			// isLoggedIn may block here while an expired access token is refreshed.
			if (!isLoggedIn() || !internetAvailable)
			{
				return false;
			}

			Hashtable headers = new Hashtable();
			headers.Add("ContentType", "application/json");
			headers.Add("Authorization", "Bearer " + accessToken);

			using (var webClient = new WebDownload(DEFAULT_TIMEOUT, headers))
			{
				try
				{
					webClient.OpenReadCompleted += (sender, e) =>
					{
						if (e.Error == null)
						{
							Stream dataStream = e.Result;
							StreamReader reader = new StreamReader(dataStream);
							string messageFromServer = reader.ReadToEnd();
							Logger.Log(messageFromServer);

							// Without UserProfileProxy the merge is skipped, but the final
							// regenerate notification is still sent.
							UserProfileProxy proxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
							if (proxy != null)
							{
								// A body that isn't a JSON array reports INIT and returns before
								// the regenerate notification.
								ArrayList list = MiniJSON.jsonDecode(messageFromServer, false) as ArrayList;
								if (list == null)
								{
									Logger.Log("WebApiProxy.getAllBikeConfigurations() error =" + messageFromServer);
									SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.INIT);
									return;
								}

								//NOTE: we sort them by date, newest first
								ArrayList listSortByDate = SortByDate(list);

								// Counted after SortByDate, so configurations whose model is
								// unknown to the product data are not part of the merge.
								int totalRemoteBikes = listSortByDate.Count;
								List<ModelConfigVO> localConfiguredBikes = proxy.GetLocalConfigs();

								List<ModelConfigVO> remoteConfiguredBikes = new List<ModelConfigVO>();
								List<int> listRemoteIds = new List<int>();

								Logger.Log("WebApiProxy.getAllBikeConfigurations() localConfiguredBikes: " +
										   localConfiguredBikes.Count + ", remoteConfiguredBikes: " +
										   totalRemoteBikes);

								//GET ALL FROM REMOTE SERVER AND USE THAT
								if (totalRemoteBikes > 0)
								{
									Logger.Log("WebApiProxy.getAllBikeConfigurations() remote DB has: " + totalRemoteBikes);
									for (int i = 0; i < totalRemoteBikes; i++)
									{
										// Each entry is re-encoded to JSON and loaded with its
										// position in the sorted list, so the newest configuration
										// is loaded with 0.
										string bikeConfigJson = MiniJSON.jsonEncode(listSortByDate[i]);

										//creates a bike config from the remote data
										ModelConfigVO loadedModelConfig = proxy.LoadConfigurationFromAPI(i, bikeConfigJson);

										// Entries that fail to load leave their ids out of
										// listRemoteIds, so matching local copies are deleted
										// below.
										if (loadedModelConfig != null)
										{
											listRemoteIds.Add(loadedModelConfig.Id);
											remoteConfiguredBikes.Add(loadedModelConfig);
										}
									}

									//REMOVE ALL LOCAL DATA THAT IS NOT REMOTE
									foreach (ModelConfigVO vo in localConfiguredBikes)
									{
										//check that the local data is contained in the remote array
										if ((vo.Id > 0 && !listRemoteIds.Contains(vo.Id)) || vo.Id <= 0)
										{
											// Local configs with no server id (Id of 0 or below)
											// or an id the server no longer lists are deleted:
											// local ids 5, 0 and 9 against server ids 5 and 7
											// delete 0 and 9.
											Logger.LogWarning("Deleting locally stored configs as they are not remote: " + vo.index + " - ID: " + vo.Id);
											proxy.DeleteConfiguration(vo.index, true, true);
										}
									}

									// Re-read after the deletions so the loop below works on what
									// is left.
									localConfiguredBikes = proxy.GetLocalConfigs();

									//NOW SUBSTITUTE -- IF NEW/CHANGED
									//CHECK THE LOCAL BIKE CONFIG ARRAY AGAINST THE LOADED REMOTE ARRAY
									foreach (ModelConfigVO remoteVO in remoteConfiguredBikes)
									{
										Logger.Log("API config ID: " + remoteVO.Id + " lastModDate: " + remoteVO.LastModDate);

										// Configurations are matched by server id, not by slot.
										ModelConfigVO localVO = proxy.GetConfigById(remoteVO.Id);
										bool update = false;

										if (localVO != null)
										{
											Logger.Log("Found config " + remoteVO.Id + " locally at index: " + localVO.index);

											// A local copy is replaced when its date is empty, its
											// date differs, or its IsUserConfig flag differs; the
											// server copy takes over but keeps the local slot
											// index.
											if (
												(localVO.LastModDate == string.Empty || localVO.LastModDate != remoteVO.LastModDate) ||
												localVO.IsUserConfig != remoteVO.IsUserConfig
												)
											{
												Logger.Log("Local config " + remoteVO.Id + " is changed! local date: " + localVO.LastModDate + " - remote date: " + remoteVO.LastModDate);
												update = true;
												int index = localVO.index;
												localVO = remoteVO;
												localVO.index = index;
											}
										}
										else
										{
											// A configuration that exists only on the server goes
											// into the next free slot.
											update = true;
											localVO = remoteVO;
											localVO.index = proxy.GetNextAvailableConfigurationSlot();
											Logger.Log("Remote config " + remoteVO.Id + " not found! Adding new config at index: " + localVO.index);
										}

										if (update && localVO != null)
										{
											// IsChanged marks the entry for saving;
											// SaveConfiguration then writes it to its slot.
											localVO.IsChanged = true;
											proxy.SaveConfiguration(localVO, localVO.index, true);
										}
									}
								}
								else
								{
									Logger.Log("WebApiProxy.getAllBikeConfigurations() Remote DB empty.");
									// When the server holds nothing, local configurations are
									// uploaded instead of being deleted.
									if (localConfiguredBikes.Count == 0)
									{
										Logger.Log("WebApiProxy.getAllBikeConfigurations() Local DB empty. Nothing to send to API");
									}
									else
									{
										//SEND DATA FROM LOCAL TO REMOTE SERVER
										Logger.Log("WebApiProxy.getAllBikeConfigurations() Sending data to API");
										foreach (ModelConfigVO localConfig in localConfiguredBikes)
										{
											Logger.Log("WebApiProxy.getAllBikeConfigurations(): Saving local config to remote at index: " + localConfig.index);

											// Each upload is a separate asynchronous save with
											// finishAction 0 and no params, so its result updates
											// the stored slot through UpdateConfiguration.
											saveBikeConfiguration(localConfig.index, proxy.ModelConfigToJSON(localConfig));
										}
										Logger.Log("WebApiProxy.getAllBikeConfigurations() Finished sending data to API");
									}
								}
							}

							// Which regenerate state is sent depends on
							// ProfileUtility.IsUserLoggedIn; both carry the redirect target.
							if (ProfileUtility.IsUserLoggedIn())
							{
								this.SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.USER_REGENERATE_START_ALL_BIKES, afterScreenShotsCompleteRedirectTo);
							}
							else
							{
								this.SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.USER_REGENERATE_END_ALL_BIKES, afterScreenShotsCompleteRedirectTo);
							}

							Logger.Log("WebApiProxy.getAllBikeConfigurations() Finalized  remote DB data to local DB");
						}
						else
						{
							Logger.Log("WebApiProxy.getAllBikeConfigurations() error =" + e.Error);
							SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.INIT);
						}
					};

					// The handler above does the merge; the returned true means only that the
					// request started.
					webClient.OpenReadAsync(bikeConfigurationUrl);

					SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.LOGIN_ASYNC_CALL_IN_PROGRESS);

					// Listeners get the in-progress state right after the request starts and
					// before any response.
					return true;
				}
				catch (Exception ex)
				{
					Logger.Log("WebApiProxy.getAllBikeConfigurations error =" + ex.Message);
					SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.INIT);
				}
				finally
				{
					if (webClient != null)
					{
						webClient.Dispose();
					}
				}
			}

			return false;
		}

		/// <summary>
		/// Filters and sorts the raw server entries; without ProductDataProxy the list comes back
		/// unfiltered and unsorted.
		/// </summary>
		private ArrayList SortByDate(ArrayList configs)
		{
			ProductDataProxy productDataProxy = (ProductDataProxy)(Facade.RetrieveProxy(ProductDataProxy.NAME));

			if (productDataProxy == null)
			{
				return configs;
			}

			ArrayList listSortByDateIncLightingModels = new ArrayList();

			// Each entry must be an object with a string "model" and a "year" convertible to int.
			foreach (Hashtable config in configs)
			{
				string modelCode = (string)config["model"];

				//we don't support the light variants anymore
				ModelVO c = productDataProxy.GetModelByCode(modelCode, Convert.ToInt32(config["year"]));
				// Only entries whose model code and year are found in the product data are kept.
				if (c != null)
				{
					listSortByDateIncLightingModels.Add(config);
				}
			}

			// ArrayList.Sort with CompareByDate orders the kept entries newest first.
			listSortByDateIncLightingModels.Sort(new CompareByDate());

			return listSortByDateIncLightingModels;
		}

		/// <summary>
		/// Orders raw configuration tables by their "lastModDate" strings, later dates first.
		/// </summary>
		public class CompareByDate : IComparer
		{
			int IComparer.Compare(object a, object b)
			{
				Hashtable aHashTable1 = (Hashtable)a;
				Hashtable aHashTable2 = (Hashtable)b;
				// Both dates are parsed on every comparison, so a missing or unparseable
				// lastModDate makes the whole Sort throw.
				DateTime aHashTable1LastModDate = DateTime.Parse((string)aHashTable1["lastModDate"]);
				DateTime aHashTable2LastModDate = DateTime.Parse((string)aHashTable2["lastModDate"]);
				// b is compared with a rather than a with b, which reverses the order: a later
				// date sorts before an earlier one.
				return aHashTable2LastModDate.CompareTo(aHashTable1LastModDate);
			}
		}

		/// <summary>
		/// Deletes the bike configuration.
		/// </summary>
		/// <param name="slotIndex">The slot index to delete in the list</param>
		/// <param name="aParams">The save configuration parameters, notified on completion.</param>
		public void deleteBikeConfiguration(int slotIndex, SaveConfigurationParams aParams = null)
		{
			// Removes a configuration slot. It deletes on the server first when the slot's config
			// has a server id and the user is logged in, and otherwise deletes only locally.
			// Completion is reported through "SaveStatusComplete" when params are given.
			UserProfileProxy userProfileProxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
			int aBikeId = -1;

			// The server id is read only while logged in, and isLoggedIn may refresh the token
			// first.
			if (isLoggedIn())
			{
				if (userProfileProxy != null)
				{
					ModelConfigVO modelConfigVO = userProfileProxy.LoadConfigurationFromFile(slotIndex);
					if (modelConfigVO != null)
					{
						aBikeId = modelConfigVO.Id;
					}
				}
			}

			//-is us not being logged in, or no Id was found in the config - 
			if (aBikeId == -1 || aBikeId == 0)
			{
				// An id of -1 (not logged in or no config in the slot) or 0 (never saved to the
				// server) deletes the slot locally and reports success.
				Logger.Log("WebApiProxy.deleteBikeConfiguration() Could not find Ralleria Bike ID: " + aBikeId);
				//-then just delete it locally

				if (userProfileProxy != null)
				{
					userProfileProxy.DeleteConfiguration(slotIndex, true, true);

				}
				if (aParams != null)
				{
					aParams.SaveSuccessful = true;
					this.SendNotification("SaveStatusComplete", aParams);
				}

				return;
			}

			Logger.Log("WebApiProxy.deleteBikeConfiguration() " + aBikeId);

			try
			{
				// The id is appended as a path segment: id 42 gives the configuration URL followed
				// by "/42".
				string deleteBikeConfigurationUrlValue = (bikeConfigurationUrl.OriginalString + "/" + aBikeId);
				Uri deleteBikeConfigurationUrl = new Uri(deleteBikeConfigurationUrlValue);

				// BackgroundWorker runs the blocking GetResponse off the calling thread; the
				// result is handled in RunWorkerCompleted.
				BackgroundWorker deleteWorker = new BackgroundWorker();
				deleteWorker.DoWork += (object sender, DoWorkEventArgs args) =>
				{
					// The request and the bearer token are taken when the worker runs, not when
					// the method was called.
					WebRequest request = HttpWebRequest.Create(deleteBikeConfigurationUrl);
					request.Method = "DELETE";
					request.ContentType = "application/json";
					request.Headers.Add(HttpRequestHeader.Authorization, "Bearer " + accessToken);
					// GetResponse throws a WebException for error statuses, which arrives below as
					// e.Error.
					args.Result = (HttpWebResponse)request.GetResponse();
				};

				deleteWorker.RunWorkerCompleted += (sender, e) =>
				{
					bool successfulSave = false;
					if (e.Error != null)
					{
						Logger.Log("WebApiProxy.deleteBikeConfiguration() Error: " + e.Error.Message);
					}
					else
					{
						HttpWebResponse response = (HttpWebResponse)e.Result;
						HttpStatusCode status = response.StatusCode;
						response.Close();
						// The local slot is deleted only on a 200 OK; any other status leaves it
						// and reports false.
						if (status == HttpStatusCode.OK)
						{
							if (userProfileProxy != null)
							{
								userProfileProxy.DeleteConfiguration(slotIndex, true, true);
								successfulSave = true;
							}
						}
					}

					//execute the delete configuration callback
					if (aParams != null)
					{
						aParams.SaveSuccessful = successfulSave;
						this.SendNotification("SaveStatusComplete", aParams);
					}
				};
				deleteWorker.RunWorkerAsync();
			}
			catch (Exception ex)
			{
				// Only failures while setting up the URI or the worker arrive here; errors from
				// the request itself go to the completion handler.
				Logger.Log("WebApiProxy.deleteBikeConfiguration() error " + ex.Message);
				if (aParams != null)
				{
					aParams.SaveSuccessful = false;
					this.SendNotification("SaveStatusComplete", aParams);
				}
			}
		}

		/// <summary>
		/// Saves the bike configuration.
		/// </summary>
		/// <param name="configJson">The bike configuration as a Json String.if id is 0 then a post is made</param>
		public void saveBikeConfiguration(int slotIndex, string configJson, int aSaveAction = 0, SaveConfigurationParams aParams = null)
		{
			//if not logged in we do not save to RALLERIA
			if (!isLoggedIn())
			{
				// When not logged in, no request is made and the save is reported as successful.
				Logger.Log("WebApiProxy.saveBikeConfiguration() Bike configuration can't be saved remotely because you are not logged in");
				if (aParams != null)
				{
					aParams.SaveSuccessful = true;
					this.SendNotification("SaveStatusComplete", aParams);
				}
				return;
			}

			bool isNewConfig = true;
			// An id above 0 means an existing server copy and a PUT; a missing id or one of 0 or
			// below means a POST. For example {"id":17} becomes a PUT with finishAction set to the
			// save action.
			Hashtable aTable = (Hashtable)MiniJSON.jsonDecode(configJson, false);
			if (aTable != null)
			{
				int id = 0;

				if (aTable.ContainsKey("id"))
				{
					id = Convert.ToInt32(aTable["id"]);
				}

				//update existing
				isNewConfig = id <= 0;

				// ADD SAVE ACTION TO THE JSON
				if (!aTable.ContainsKey("finishAction"))
				{
					// finishAction is added or overwritten, so the caller's save action always
					// replaces any value already in the JSON.
					aTable.Add("finishAction", aSaveAction);
				}
				else
				{
					aTable["finishAction"] = aSaveAction;
				}

				// The JSON is rebuilt only when it decoded to an object; otherwise the original
				// text is sent unchanged as a POST.
				configJson = MiniJSON.jsonEncode(aTable);
			}

			//determine whether to send a new PUT or a POST
			string requestMethod = (isNewConfig ? "POST" : "PUT");

			Logger.Log("WebApiProxy.saveBikeConfiguration() save configuration using: " + requestMethod +
					   ": index: " + slotIndex + " - JSON: " + configJson);


			// WebDownload receives the headers at construction, including the bearer token as it
			// stands now.
			Hashtable headers = new Hashtable();
			headers.Add("ContentType", "application/json");
			headers.Add("Authorization", "Bearer " + accessToken);

			using (var webClient = new WebDownload(DEFAULT_TIMEOUT, headers))
			{
				try
				{
					// A save counts as successful only when the response carries an id;
					// lastModDate is optional and falls back to an empty string.
					webClient.UploadStringCompleted += (sender, ev) =>
					{
						bool successfulSave = false;

						if (ev.Error == null)
						{
							if (ev.Result != null && ev.Result.Length > 0)
							{
								string messageFromServer = ev.Result;
								int id = -1;
								string lastModDate = string.Empty;

								Logger.LogWarning("WebApiProxy.saveBikeConfiguration() Response: " + messageFromServer);
								Hashtable aTable2 = (Hashtable)MiniJSON.jsonDecode(messageFromServer, false);

								if (aTable2.ContainsKey("id"))
								{
									id = int.Parse(aTable2["id"].ToString());
								}
								if (aTable2.ContainsKey("lastModDate"))
								{
									lastModDate = aTable2["lastModDate"].ToString();
								}

								//if the config has a non zero id then we update the config model
								if (id != -1)
								{
									ConfiguratorProxy proxy = Facade.RetrieveProxy(ConfiguratorProxy.NAME) as ConfiguratorProxy;
									// The open configuration takes the new id only when it
									// occupies the slot that was saved.
									if (proxy != null && proxy.CurrentConfig != null && proxy.CurrentConfig.index == slotIndex)
									{
										proxy.CurrentConfig.Id = id;
									}

									UserProfileProxy userProfileProxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
									// Without params the stored slot is updated with the new id
									// and date.
									if (userProfileProxy != null && aParams == null)
										userProfileProxy.UpdateConfiguration(slotIndex, id, lastModDate);

									// With params the id and date are written into the params'
									// ModelConfigVO instead of the stored slot.
									if (userProfileProxy != null && aParams != null && aParams.ModelConfigVO != null)
									{
										aParams.ModelConfigVO.Id = id;
										aParams.ModelConfigVO.LastModDate = lastModDate;
									}

									successfulSave = true;
								}
							}
						}
						else
						{
							Logger.Log("WebApiProxy.saveBikeConfiguration() error =" + ev.Error);
						}

						// Params get the outcome whether the save succeeded, failed or had an
						// unusable response.
						if (aParams != null)
						{
							aParams.SaveSuccessful = successfulSave;
							this.SendNotification("SaveStatusComplete", aParams);
						}
					};
					// Both POST and PUT go to the collection URL; the id travels in the JSON body.
					webClient.UploadStringAsync(bikeConfigurationUrl, requestMethod, configJson);
				}
				catch (Exception ex)
				{
					// Only failures while starting the upload arrive here and are reported as
					// unsuccessful.
					Logger.Log("WebApiProxy.saveBikeConfiguration() error " + ex.Message);
					if (aParams != null)
					{
						aParams.SaveSuccessful = false;
						this.SendNotification("SaveStatusComplete", aParams);
					}
				}
				finally
				{
					if (webClient != null)
					{
						webClient.Dispose();
					}
				}
			}
		}

		public void bikeConfigurationsEmailDealer(string id, string vicinityId, string message = null, Func<UploadValuesCompletedEventArgs, object> myMethod1 = null, Func<UploadValuesCompletedEventArgs, object> myMethod2 = null)
		{
			// Every early return here is silent: neither callback is called when not logged in or
			// when id or vicinityId is null.
			if (!isLoggedIn())
			{
				Logger.Log("WebApiProxy.bikeConfigurationsEmailDealer() Bike configuration emaildealer can't be used because you are not logged in ->" + id + " " + vicinityId);
				return;
			}

			if (id == null)
			{
				Logger.Log("WebApiProxy.bikeConfigurationsEmailDealer() id parameter cannot be null");
				return;
			}

			if (vicinityId == null)
			{
				Logger.Log("WebApiProxy.bikeConfigurationsEmailDealer() vicinityId parameter cannot be null");
				return;
			}

			Logger.Log("WebApiProxy.bikeConfigurationsEmailDealer() Bike configuration " + id + " " + vicinityId);

			Hashtable headers = new Hashtable();
			headers.Add("ContentType", "application/x-www-form-urlencoded");
			headers.Add("Authorization", "Bearer " + accessToken);

			// Sent form-encoded, with the optional message added only when one is given.
			NameValueCollection formData = new NameValueCollection()
			{
				{ "configurationId", id },
				{ "vicinityId", vicinityId }
			};

			if (message != null)
			{
				formData.Add("message", message);
			}

			using (var webClient = new WebDownload(DEFAULT_TIMEOUT, headers))
			{
				try
				{
					// myMethod1 is called only when the decoded body has "request" equal to "200";
					// any other value calls myMethod2; an empty body or a body without "request"
					// calls neither; a transport error calls myMethod2.
					webClient.UploadValuesCompleted += (System.Object sender, UploadValuesCompletedEventArgs ev) =>
					{
						if (ev.Error == null)
						{
							Logger.Log("WebApiProxy.bikeConfigurationsEmailDealer()");
							if (ev.Result != null && ev.Result.Length > 0)
							{
								string messageFromServer = System.Text.Encoding.Default.GetString(ev.Result);
								Logger.Log("WebApiProxy.bikeConfigurationsEmailDealer() Response: " + messageFromServer);
								Hashtable aTable = (Hashtable)MiniJSON.jsonDecode(messageFromServer, false);

								if (aTable.ContainsKey("request"))
								{
									// Compared as text, so a JSON string or number that prints as
									// 200 both count.
									if (aTable["request"].ToString() == "200")
									{
										if (myMethod1 != null)
										{
											Logger.Log("WebApiProxy.bikeConfigurationsEmailDealer() " + myMethod1.Method.Name + " invoked");
											myMethod1(ev);
										}
									}
									else
									{
										Logger.Log("WebApiProxy.bikeConfigurationsEmailDealer() myMethod1.Invoke");

										if (myMethod2 != null)
										{
											Logger.Log("WebApiProxy.bikeConfigurationsEmailDealer() " + myMethod2.Method.Name + " invoked");
											myMethod2(ev);
										}
									}
								}
							}
						}
						else
						{
							Logger.Log("WebApiProxy.bikeConfigurationsEmailDealer() error =" + ev.Error);
							if (myMethod2 != null)
							{
								myMethod2(ev);
							}
						}
					};

					// The greedy group captures everything before the last "/api", and the rest is
					// replaced: "host/api/bikeconfigurations" becomes "host/api/DealerMails",
					// while "x/api/v/api/y" becomes "x/api/v/api/DealerMails".
					string pattern = @"(.*)?/api.*";
					string replace = "$1/api/DealerMails";
					Regex rgx = new Regex(pattern);

					// Applied to OriginalString, so the server-provided text is used without Uri
					// normalisation.
					string output = rgx.Replace(bikeConfigurationUrl.OriginalString, replace);

					Uri bikeConfigurationsEmailDealerUrl = new Uri(output);
					Logger.Log("bikeConfigurationsEmailDealerUrl -->" + bikeConfigurationsEmailDealerUrl.OriginalString);

					// The handler above must be attached before this call starts the POST.
					webClient.UploadValuesAsync(bikeConfigurationsEmailDealerUrl, "POST", formData);
				}
				catch (Exception ex)
				{
					Logger.Log("WebApiProxy.bikeConfigurationsEmailDealer() error " + ex.Message);
				}
				finally
				{
					if (webClient != null)
					{
						webClient.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Certificate callback installed process-wide by the constructor; sender, certificate and
		/// chain are not inspected.
		/// </summary>
		private static bool Validator(object sender, X509Certificate certificate, X509Chain chain,
			SslPolicyErrors sslPolicyErrors)
		{
			// Accepts the connection only when the platform reported no policy errors: no name
			// mismatch, no chain error and a certificate present.
			return sslPolicyErrors == SslPolicyErrors.None;
		}
	}
}
