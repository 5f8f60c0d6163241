/*
 * Wraps a UniWebView component in a Unity behaviour that opens pages, passes web view callbacks on
 * to public delegates, and pushes string data into page JavaScript under
 * window.uniwebview.dataService. A transfer starts when a page sends a requestdata message, which
 * reserves an entry for its feed type. SendDataToWebView then fills that entry and calls
 * startData. Update sends one 1024-character chunk at a time and waits for
 * OnEvalJavaScriptFinished before sending the next. The _Initialized flag, set by Open and cleared
 * by Close, gates Update, sending and the callbacks, so Open must come before any transfer.
 */
using UnityEngine;
using System.Collections.Generic;
using alsanex.ralleria.utilities.logging;

namespace alsanex.ralleria.view.components
{
	public class UniWebViewBehavior : MonoBehaviour 
	{	
		#region STRUCTS
		/// <summary>
		/// One pending transfer per feed type, holding the escaped payload, the offset of the next
		/// chunk and whether SendDataToWebView has filled it. Entries created from a page request
		/// keep isSending false until then.
		/// </summary>
		protected class DataDownload
		{
			public UniWebViewMessage	request;
			public string				data;
			public int					index;
			public bool					isSending;
			
			public DataDownload(UniWebViewMessage aRequest, string aData = "", int aIndex = 0)
			{
				request = aRequest;
				data = aData;
				index = aIndex;
			}
		}
		#endregion
		
		#region DELEGATES
		public delegate void OnViewMessage(UniWebViewMessage message);
		public delegate void OnLoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
		public delegate void OnEvalJavaScriptFinishedDelegate(UniWebView webView, string result);
		public delegate void OnUpdateDelegate();
		public delegate void OnShowLoader(bool aShow);
		#endregion
		
		#region CONSTANTS
		public const	string	MESSAGE_REQUEST_DATA	= "requestdata";			// mandated protocol for data request from webview
		private const	int		CHUNK_SIZE				= 1024;						// chunks dispatched to webview
		private const	string	VIEW_DATA_SERVICE		= "window.uniwebview.dataService.";
		#endregion
		
		#region VARIABLES
		private				UniWebView										_UniWebview;
		public				string											URL;
		
		private				string											_ErrorMessage;
		private				bool											_Initialized;
		private				bool											_LoadCompleted;
		
		public				OnViewMessage									OnMessage;
		public				OnLoadCompleteDelegate							OnLoadCompleteListener;
		public				OnEvalJavaScriptFinishedDelegate				OnEvalJavaScriptFinishedListener;
		public				OnUpdateDelegate								OnUpdate;
		public				OnShowLoader									ShowLoader;
		
		/// <summary>
		/// Keyed by feed type. A key present here both blocks duplicate page requests for that type
		/// and marks data still to be sent.
		/// </summary>
		private				Dictionary<string,DataDownload>					_DownloadedData			= new Dictionary<string,DataDownload>();
		/// <summary>
		/// Cleared when a chunk is dispatched and set again when the web view reports a finished
		/// JavaScript evaluation, so only one chunk is in flight at a time.
		/// </summary>
		private				bool											_CanSendData 			= true;
		#endregion

		#region PROPERTIES
		/// <summary>
		/// Creates and configures the web view on first access, and again after Unload has cleared
		/// it.
		/// </summary>
		public UniWebView								GetWebView				{get{if(_UniWebview == null) NewWebView(); return _UniWebview;}}
		public string									ErrorMessage			{get{return _ErrorMessage;}}
		public bool 									LoadCompleted 			{get{return _LoadCompleted;}}
		public bool										CanSendData 			{get{return _CanSendData;}}
		public bool 									Initialized 			{get{return _Initialized;}}
		#endregion

		#region METHODS
		public void Start()
		{
		}

		/// <summary>
		/// Adds a new UniWebView component to this game object and wires its callbacks to this
		/// class. Nothing loads here, since loadOnStart is false and Open sets the URL and calls
		/// Load.
		/// </summary>
		public void NewWebView()
		{
			// add webview
			_UniWebview = this.gameObject.AddComponent<UniWebView>();
			
			GetWebView.AddUrlScheme("uniwebview");
			GetWebView.AddUrlScheme("unsafe");
			GetWebView.AddUrlScheme("unsafe:uniwebview");
			
			GetWebView.insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
			
			// webview callbacks
			GetWebView.OnReceivedMessage		= OnReceivedMessage;
			GetWebView.OnLoadComplete			= OnLoadComplete;
			GetWebView.OnWebViewShouldClose		= OnWebViewShouldClose;
			GetWebView.OnEvalJavaScriptFinished = OnEvalJavaScriptFinished;
						
			// webview behaviour
			GetWebView.loadOnStart					= false;
			GetWebView.autoShowWhenLoadComplete		= false;
			GetWebView.zoomEnable					= false;
			GetWebView.enabled 						= false;
			
			// webview look
			GetWebView.SetTransparentBackground			(true);
			GetWebView.SetShowSpinnerWhenLoading		(false);
			GetWebView.CleanCache						();
		}

		/// <summary>
		/// Runs only between Open and Close. While any transfer entry exists, it tries to send the
		/// next chunk each frame.
		/// </summary>
		public void Update()
		{
			if (!_Initialized) 
				return;
						
			if (OnUpdate != null)
				OnUpdate();
				
			if(_DownloadedData.Count > 0)
				ContinueSendingDataToWebView();
		}

		public void Open(string aURL)
		{
			if (aURL == null) 
				return;
			
			URL 									= aURL;
			
			if(URL.StartsWith("http") || URL.StartsWith("about"))
				GetWebView.url						= URL;
			else
				GetWebView.url						= "file:///android_asset/" + URL;

			GetWebView.CleanCache			();
			// Stop runs before Load so that a page still loading is abandoned first.
			// _LoadCompleted stays false until OnLoadComplete reports success.
			GetWebView.Stop					(); // reset !
			GetWebView.Load					();
			
			_Initialized							= true;
			_LoadCompleted							= false;
		}

		/// <summary>
		/// Destroys only the component. The next GetWebView access builds a fresh one through
		/// NewWebView.
		/// </summary>
		public void Unload()
		{
			// destroy the webview
			if (_UniWebview != null)
				Destroy(_UniWebview);
			_UniWebview = null;
		}

		public void Close()
		{
			if (!_Initialized) 
				return;
			
			// stop the webview
			if (GetWebView != null)
				GetWebView.Stop();
			
			_Initialized = false;
			
			//hide loader
			ShowLoader(false);
		}

		/**
		 * resizes the webview especially when it is larger than the screen width
		 */
		public void ResizeWebView(int top, int left, int bottom, int right)
		{
			if (_Initialized)
				GetWebView.insets = new UniWebViewEdgeInsets(top,left,bottom,right);
		}

		public void SetUIScale(float aUIScale)
		{
			// Formats with the invariant culture so the decimal separator is always a dot, e.g.
			// 1.5 produces setUIScale(1.5); whatever the device locale.
			GetWebView.EvaluatingJavaScript(VIEW_DATA_SERVICE + "setUIScale(" + aUIScale.ToString(System.Globalization.CultureInfo.InvariantCulture) + ");");
		}

		public void SetMenuState(bool aOpen)
		{
			// The bool is embedded as a quoted string, so the page receives "True" or "False".
			GetWebView.EvaluatingJavaScript(VIEW_DATA_SERVICE + "setMenuState(\"" + aOpen + "\");");
		}

		public void SendDataToWebView(string aData, string aType)
		{
			if (!_Initialized) 
				return;

			DataDownload download;
			
			// Reuses the entry a page request reserved, or creates one when data is pushed without
			// a request. Either way the transfer restarts at index 0.
			if (_DownloadedData.ContainsKey(aType))
				download = _DownloadedData[aType];
			else
			{
				download = new DataDownload(default(UniWebViewMessage));

				_DownloadedData.Add(aType, download);
			}
			
			// Strips literal backslash-r, backslash-n and backslash-t sequences, then turns
			// escaped quotes into '|' and the remaining quotes into '^'. This lets chunks sit
			// inside a double-quoted literal in onDataDownload without further escaping; the page
			// receives '|' and '^' in their place.
			aData = aData.Replace("\\r", string.Empty);
			aData = aData.Replace("\\n", string.Empty);
			aData = aData.Replace("\\t", string.Empty);
			aData = aData.Replace("\\\"", "|");
			
			download.data 		= aData.Replace("\"", "^");
			download.index 		= 0;
			download.isSending 	= true;

			// Resets the gate so the first chunk can go out on the next Update.
			_CanSendData 		= true;
			
			GetWebView.EvaluatingJavaScript(VIEW_DATA_SERVICE + "startData(" + ToJsString(aType) + ");");
		}
		
		public void setPageHash(string aPage)
		{
			GetWebView.EvaluatingJavaScript(VIEW_DATA_SERVICE + "openPage(" + ToJsString(aPage) + ");");
		}

		private static string ToJsString(string aValue)
		{
			if (aValue == null)
				return "\"\"";

			System.Text.StringBuilder sb = new System.Text.StringBuilder(aValue.Length + 2);
			sb.Append('"');
			foreach (char c in aValue)
			{
				switch (c)
				{
					case '\\':	sb.Append("\\\\");	break;
					case '"':	sb.Append("\\\"");	break;
					case '\'':	sb.Append("\\'");	break;
					case '\n':	sb.Append("\\n");	break;
					case '\r':	sb.Append("\\r");	break;
					default:
						if (c < 0x20 || c == '\u2028' || c == '\u2029' || c == '<' || c == '>')
							sb.AppendFormat("\\u{0:x4}", (int)c);
						else
							sb.Append(c);
						break;
				}
			}
			sb.Append('"');
			return sb.ToString();
		}
		
		/// <summary>
		/// Sends at most one chunk per call, taken from the first sending entry found. With 2500
		/// characters, successive calls send the full chunks at offsets 0 and 1024. At 2048 the sum
		/// 3072 is not below 2500, so the last 452 characters go out, the entry is removed, endData
		/// is called and the loader is hidden.
		/// </summary>
		protected void ContinueSendingDataToWebView()
		{
			if(!_CanSendData || !_Initialized)
				return;
			
			_CanSendData = false;
			
			foreach(string lKey in _DownloadedData.Keys)
			{
				DataDownload download = _DownloadedData[lKey];
				if(download.isSending && download.data.Length > 0)
				{
					if(download.index+CHUNK_SIZE < download.data.Length)
						GetWebView.EvaluatingJavaScript(VIEW_DATA_SERVICE + "onDataDownload(" + ToJsString(lKey) + ",\"" + download.data.Substring(download.index, CHUNK_SIZE) + "\"," + download.index + ");");
					else
					{
						if(download.index < download.data.Length)
							GetWebView.EvaluatingJavaScript(VIEW_DATA_SERVICE + "onDataDownload(" + ToJsString(lKey) + ",\"" + download.data.Substring(download.index) + "\"," + download.index + ");");
						
						//clean up download and show completion
						_DownloadedData.Remove(lKey);
						GetWebView.EvaluatingJavaScript(VIEW_DATA_SERVICE + "endData(" + ToJsString(lKey) + ");");
						
						//hide loader
						ShowLoader(false);
					}
					
					download.index += CHUNK_SIZE;
					// Returning here ends the loop right after a possible Remove, so the
					// dictionary is not enumerated again after it changed.
					return;
				}
			}
		}
		#endregion

		#region CALLBACK METHODS
		/// <summary>
		/// On success, resets the insets to zero and shows the view; on failure, keeps the error
		/// for ErrorMessage. The listener is notified in both cases.
		/// </summary>
		protected void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
        {
        	if (!_Initialized) 
				return;
				
			if (success)  
			{
				GetWebView.insets = new UniWebViewEdgeInsets(0,0,0,0);
				GetWebView.Show();
				_LoadCompleted = true;
			} 
			else 
			{
				Logger.Log("Something wrong in webview loading: " + errorMessage);
				_ErrorMessage = errorMessage;
			}
			
			if (OnLoadCompleteListener != null)
				OnLoadCompleteListener(webView, success, errorMessage);
        }
		
		/// <summary>
		/// A requestdata message reserves an entry under its type argument. A second request for a
		/// type still present is logged and dropped without reaching OnMessage, while all other
		/// messages go straight to OnMessage.
		/// </summary>
		protected virtual void OnReceivedMessage(UniWebView webView, UniWebViewMessage message) 
		{
			if (!_Initialized) 
				return;
			
			if(message.path == MESSAGE_REQUEST_DATA)
			{
				string feed = message.args["type"];
				
				if(feed != null)
				{
					if(_DownloadedData.ContainsKey(feed))
					{
						Logger.Log("Request of type {0} still in progress", feed);
						return;
					}
					else
						_DownloadedData.Add(feed, new DataDownload(message));					
				}
			}
			
			if(OnMessage != null)
				OnMessage(message);

		}
		
		protected virtual void OnEvalJavaScriptFinished(UniWebView webView, string result) 
		{
			if (!_Initialized) 
				return;
			
			// Any finished evaluation, not only a chunk, reopens the gate for the next chunk.
			_CanSendData = true;
			
			if(OnEvalJavaScriptFinishedListener != null)
                OnEvalJavaScriptFinishedListener(webView, result);
		}

		protected virtual bool OnWebViewShouldClose(UniWebView webView) 
		{
			return false;
		}
		#endregion
	}
}

/// <summary>
/// Four integer margins for the web view, and equality compares all four. The hash is their sum,
/// which agrees with Equals even though, e.g., (1,2,0,0) and (0,0,2,1) share hash 3.
/// </summary>
[System.Serializable]
public class UniWebViewEdgeInsets 
{
	public int top;
	public int left;
	public int bottom;
	public int right;
	
	public UniWebViewEdgeInsets(int aTop, int aLeft, int aBottom, int aRight) 
	{
		top 	= aTop;
		left 	= aLeft;
		bottom 	= aBottom;
		right	= aRight;
	}
	
	public static bool operator==(UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2) 
	{
		return inset1.Equals(inset2);
	}
	
	public static bool operator!=(UniWebViewEdgeInsets inset1, UniWebViewEdgeInsets inset2) 
	{
		return !inset1.Equals(inset2);
	}
	
	public override int GetHashCode() 
	{
		return (top + left + bottom + right).GetHashCode();
	}
	
	public override bool Equals(object obj) 
	{
		if (obj == null || GetType() != obj.GetType()) 
		{
			return false;
		}
		
		UniWebViewEdgeInsets tmp = (UniWebViewEdgeInsets)obj;
		
		return (top == tmp.top && left == tmp.left && bottom == tmp.bottom && right == tmp.right);
	}
}

/***
 *
 * Message
 *
 **/

public struct UniWebViewMessage 
{
	public string rawMessage { get; private set; }
	public string scheme { get; private set; }
	public string path { get; private set; }
	public Dictionary<string, string> args { get; private set; }

	public UniWebViewMessage(string rawMessage) : this() 
	{
		this.rawMessage = rawMessage;

		var schemeSplit = rawMessage.Split(new string[] { "://" }, System.StringSplitOptions.None);			
		
		if (schemeSplit.Length >= 2) 
		{
			scheme = schemeSplit[0];
			
			string schemeData = string.Empty;
			
			for (int i = 1; i < schemeSplit.Length; i++)
				schemeData += schemeSplit[i];
			
			var urlSplit = schemeData.Split("?"[0]);
			
			path = urlSplit[0];

			args = new Dictionary<string, string>();

			if (urlSplit.Length > 1) 
			{
				string[] pairs = urlSplit[1].Split("&"[0]);
				
				foreach(string item in pairs) 
				{
					string[] pair = item.Split("="[0]);

					if (pair.Length > 1) 
						args[pair[0]] = WWW.UnEscapeURL(pair[1]);
				}
			}
		} 
		else 
		{
			Debug.LogError("Bad url scheme. Can not be parsed to UniWebViewMessage: " + rawMessage);
		}
	}
}

/// <summary>
/// Exposes Unity's current screen size in pixels.
/// </summary>
public class UniWebViewHelper 
{
	public static int screenHeight 
	{
		get {return Screen.height;}
	}

	public static int screenWidth 
	{
		get {return Screen.width;}
	}
}
