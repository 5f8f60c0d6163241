/*
 * Holds the address, type label and hashtable payload for a web view.
 */
using System.Collections;

namespace alsanex.ralleria.model.param
{
	public class WebViewParams
	{
		public WebViewParams()
		{
		}

		public string URL { get; set; }
		public string Type { get; set; }
		public Hashtable Data { get; set; }
	}
}
