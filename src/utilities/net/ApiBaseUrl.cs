using System;

namespace alsanex.ralleria.utilities.net
{
	/// <summary>
	/// The setting that points the app's fixed server hosts elsewhere: when the environment
	/// variable API_BASE_URL is set (scheme, host and port, e.g. http://127.0.0.1:5080), it replaces
	/// the scheme, host and port of the URLs passed through Apply; unset, the URLs stand.
	/// </summary>
	public static class ApiBaseUrl
	{
		public const string VARIABLE = "API_BASE_URL";

		/// <summary>
		/// Returns aUrl on the base of API_BASE_URL, keeping its path and query.
		/// </summary>
		public static string Apply(string aUrl)
		{
			string theBase = Environment.GetEnvironmentVariable(VARIABLE);
			if(string.IsNullOrEmpty(theBase) || string.IsNullOrEmpty(aUrl))
			{
				return aUrl;
			}
			Uri theBaseUri = new Uri(theBase);
			int thePathStart = aUrl.IndexOf('/', aUrl.IndexOf("://", StringComparison.Ordinal) + 3);
			string thePath = thePathStart < 0 ? "/" : aUrl.Substring(thePathStart);
			return theBaseUri.GetLeftPart(UriPartial.Authority) + thePath;
		}
	}
}
