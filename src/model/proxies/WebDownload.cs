/*
 * Extends WebClient so each request gets this instance's timeout and no caching; optional
 * Content-Type and Authorization headers are set once at construction.
 */
using System.Net;
using System.Collections;
using System.ComponentModel;
namespace alsanex.ralleria.model.proxies
{
	[DesignerCategory("Code")]
	public class WebDownload: WebClient
	{
		/// <summary>
		/// Defaults to a five-second timeout with no extra headers.
		/// </summary>
		public WebDownload(): this(5, null)
		{
		}

		public WebDownload(float timeout, Hashtable options = null)
		{
			// Timeout is taken in seconds and stored in milliseconds, e.g. 2.5 becomes 2500; -1
			// means wait forever.
			if (timeout != -1)
			{
				Timeout = (int)(timeout * 1000);
			}
			else
			{
				Timeout = System.Threading.Timeout.Infinite;
			}
			
			if (options != null && options.ContainsKey("ContentType"))
			{
				Headers.Add(HttpRequestHeader.ContentType, (string)options["ContentType"]);
			}
			
			if (options != null && options.ContainsKey("Authorization"))
			{
				Headers.Add(HttpRequestHeader.Authorization, (string)options["Authorization"]);
			}
		}
	
		public int Timeout { get; set; }
		public string ContentType { get; set; }

		protected override WebRequest GetWebRequest(System.Uri address)
		{
			var request = base.GetWebRequest(address);
			// NoCacheNoStore sends every request to the server and keeps responses out of the
			// cache.
			var cache = new System.Net.Cache.HttpRequestCachePolicy(System.Net.Cache.HttpRequestCacheLevel.NoCacheNoStore);
			request.CachePolicy = cache;
			if (request != null) 
			{
				request.Timeout = Timeout;
			}
			
			return request;
		}
	}
}
