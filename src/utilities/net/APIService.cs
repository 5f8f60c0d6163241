/*
 * Client for a dealer, news and events web API. Each public method builds a URL from API_URL and a
 * country id, adds a JSON body where needed, and hands both to a new DownloadThread.
 * DownloadThread runs the request on its own background thread, POSTing when a body is given and
 * using GET otherwise. It reports the response text or an error message through two delegates,
 * both invoked on that background thread, and every public call returns before the request
 * finishes.
 */
using System;
using System.Threading;
using System.Text;
using System.Net;
using System.IO;
using System.Globalization;
using alsanex.ralleria.utilities.logging;

namespace alsanex.ralleria.utilities.net
{
	public class APIService
	{
		public static string API_URL { get { return ApiBaseUrl.Apply("http://api.dealer-directory.example/api/"); } }
		public const string API_URI_DEALERS_LIST = "dealers";
		public const string API_URI_DEALERS_COUNTRIES = "countries";
		public const string API_URI_NEWS = "news";
		public const string API_URI_EVENTS = "events";

		public const string API_URI_LAST_UPDATE_DATE = "lastupdate";
		
		/// <summary>
		/// Forms the URL path of every request except GetDealersLastUpdateDate, which takes its
		/// country from its argument.
		/// </summary>
		public string CountryID = "214";  // default
		
		protected const int MAX_DEALER_RESULTS = 10;
		

		
		public APIService()
		{
		}
		
		public void GetDealers(string country, string services, double latitude, double longitude, DownloadThread.onDownloadComplete aCompleteHandler, DownloadThread.onDownloadError aErrorHandler)
		{
			// JSON is built by string concatenation, so values are not escaped. Coordinates are
			// formatted with the invariant culture.
			string thePostData = "{\"Country\":\"" + country + "\",\"Services\":[\"" + services + "\"],\"Lat\":" + latitude.ToString(CultureInfo.InvariantCulture) + ",\"Long\":" + longitude.ToString(CultureInfo.InvariantCulture) + ",\"OnlyWithEmail\":false,\"Start\":0,\"Count\":"+ MAX_DEALER_RESULTS + ",\"MaxResults\":\"1000\"}";
			// The body's Country comes from the argument while the URL path uses CountryID; Count
			// is fixed at MAX_DEALER_RESULTS.
			string theURL = API_URL + CountryID + "/dealers";
			DownloadThread theThread = new DownloadThread(aCompleteHandler, aErrorHandler);
			
			theThread.download(theURL, thePostData);
		}
		

		public void GetDealersLastUpdateDate( string country, DownloadThread.onDownloadComplete aCompleteHandler, DownloadThread.onDownloadError aErrorHandler)
		{
			Logger.Log("APIService.GetDealersLastUpdateDate country = " + country);
			// Null or empty input returns without calling either handler; a non-numeric string
			// makes int.Parse throw on the caller's thread, and ids of zero or less are dropped
			// silently.
			if (country == null || country.Length == 0) return;
			int theCountryId = int.Parse(country);
			if (theCountryId > 0)
			{
				string theURL = API_URL + theCountryId + "/lastupdate";
				Logger.Log("APIService.GetDealersLastUpdateDate API_URL =" + theURL);
				DownloadThread theThread = new DownloadThread(aCompleteHandler, aErrorHandler);
				
				theThread.download(theURL);
			}
		}
		
		public void GetDealerCountries(DownloadThread.onDownloadComplete aCompleteHandler, DownloadThread.onDownloadError aErrorHandler)
		{
			string theURL = API_URL + CountryID + "/countries";
			DownloadThread theThread = new DownloadThread(aCompleteHandler, aErrorHandler);

			theThread.download(theURL);
		}
		
		public void GetNewsEvents(NEWSTYPE aType, string aCategory, int aItemCount, int aPageCount, DownloadThread.onDownloadComplete aCompleteHandler, DownloadThread.onDownloadError aErrorHandler)
		{
			string thePostData = "{\"Category\":\"" + aCategory + "\",\"Segment\":null,\"IncludeEurope\":false,\"Count\":"+ aItemCount + ",\"Page\":"+ aPageCount+",\"RacingNewsUrl\":\"niJzUsMFoPZtP2hPmMZKswBy9X8uMeTQ5p6x4piLJQjRR2YnEzB5441ZWtne8r26Ka40383rTFkgI+Zr08+eD+JgS0ExnQsjm+ELmUemwokBE8BQx+MHP7vmcL095mA/HElNxQ==\"}";
			string theURL = API_URL + CountryID + "/";
			
			// NEWSTYPE.EVENTS posts to the events path, and any other value posts to news.
			theURL += aType == NEWSTYPE.EVENTS ? API_URI_EVENTS : API_URI_NEWS;
			
			DownloadThread theThread = new DownloadThread(aCompleteHandler, aErrorHandler);
			
			theThread.download(theURL, thePostData);
		}
		
		public enum NEWSTYPE
		{
			NEWS,
			EVENTS
		}
		
		public class DownloadThread
		{
			public delegate void onDownloadComplete(string data);
			public delegate void onDownloadError(string errorMessage);

			private onDownloadComplete downloadCompleteHandler;
			private onDownloadError downloadErrorHandler;
			private string URL;
			private string postData;
			private WebRequest customRequest;
		
			public DownloadThread(onDownloadComplete aCompleteHandler, onDownloadError aErrorHandler)
			{
				downloadCompleteHandler = aCompleteHandler;
				downloadErrorHandler = aErrorHandler;
			}
			
			/// <summary>
			/// Both overloads store the request in fields and start a fresh thread, returning at
			/// once, before any callback runs.
			/// </summary>
			public DownloadThread download(string aURL, WebRequest aCustomRequest = null)
			{
				URL = aURL;
				customRequest = aCustomRequest;
				new Thread(doRequest).Start();
				return this;
			}

			public DownloadThread download(string aURL, string aPostData, WebRequest aCustomRequest = null)
			{
				URL = aURL;
				postData = aPostData;
				customRequest = aCustomRequest;
				new Thread(doRequest).Start();
				return this;
			}
			
			private WebRequest createRequest()
			{
				WebRequest theRequest = null;
				// A supplied request wins over the URL; either way the content type is set to
				// JSON.
				if (customRequest != null) theRequest = customRequest;
				else if (URL != null) theRequest = WebRequest.Create(URL);
				if (theRequest == null) return null;
				theRequest.ContentType = "application/json";
				return theRequest;
			}
			
			private void doRequest()
			{
				WebRequest theRequest = createRequest();
				if (theRequest == null)
				{
					handleError("URL is empty");
					return;
				}
				if (postData != null)
				{
					// A custom request keeps its own method, otherwise a body means POST.
					// ContentLength is the UTF-8 byte count, so "é" adds two bytes, not one.
					theRequest.Method = customRequest != null ? customRequest.Method : "POST";
					byte[] aPostData = Encoding.UTF8.GetBytes(postData);
					theRequest.ContentLength = aPostData.Length;
					theRequest.Headers.Set(HttpRequestHeader.AcceptLanguage, "en-US,en");
					try
					{
						Stream aStream = theRequest.GetRequestStream();
						aStream.Write(aPostData, 0, aPostData.Length);
						aStream.Close();
					}
					catch (Exception theException)
					{
						handleError(theException.Message);
					}
				}
				else
				{
					theRequest.Method = customRequest != null ? customRequest.Method : "GET";
				}
				
				
				WebResponse theResponse = null;
				string theError = string.Empty;
				try
				{
					// HTTP error statuses surface as exceptions from GetResponse, so they take the
					// same path as network failures and reach handleError with the exception
					// message.
					theResponse = theRequest.GetResponse();
				}
				catch (Exception theException)
				{
					theError = theException.Message;
					Logger.Log("server error:" + theException.Message);
				}
				
				if (theResponse != null)
				{
					string theContent = null;
					try
					{
						using (StreamReader theReader = new StreamReader(theResponse.GetResponseStream()))
						{
							theContent = theReader.ReadToEnd();
						}
					}
					catch (Exception theException)
					{
						theError = theException.Message;
						Logger.Log("server error:" + theException.Message);
					}
					finally
					{
						theResponse.Close();
					}
					
					// An empty body is still non-null and counts as success; only a failed read
					// leaves theContent null.
					if (theContent != null) handleSuccess(theContent);
					else handleError(theError);
				}
				else
				{
					handleError(theError);
				}
			}
			
			private void handleError(string errorMessage)
			{
				// The error delegate gets the URL-prefixed message, not the bare one; with a null
				// delegate the failure is only logged.
				Logger.Log("Download: " + URL + " failed: " + errorMessage);
				if (downloadErrorHandler != null)
				{
					downloadErrorHandler("Download: " + URL + " failed: " + errorMessage);
				}
			}
			
			private void handleSuccess(string data)
			{
				if (downloadCompleteHandler != null)
				{
					downloadCompleteHandler(data);
				}
			}
			
		}
	}
}
