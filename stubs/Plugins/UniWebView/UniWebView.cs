// Stand-in for the UniWebView plug-in's UniWebView component (a native web view over the game).
// There is no web view here: nothing is shown and no page loads. A Load reports, one frame later,
// that the page failed to load; each script given to EvaluatingJavaScript is kept, in order, and
// reported finished one frame later with an empty result, as no page ran it. The host acts as the
// page: tree prints the open page's url and scripts ("scripts" prints them in full), "page <url>"
// sends a url of a caught scheme to OnReceivedMessage, and "answer <result>" answers a script
// with that result (OnEvalJavaScriptFinished).
// Compiled by the app's project, not Plugins.csproj: its callbacks take UniWebViewMessage, which
// the app declares in src/view/components/UniWebViewBehavior.cs (with UniWebViewEdgeInsets).
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class UniWebView : MonoBehaviour, Host.IHostWebPage
{
	public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public delegate bool WebViewShouldCloseDelegate(UniWebView webView);
	public delegate void EvalJavaScriptFinishedDelegate(UniWebView webView, string result);

	/// <summary>
	/// Called for a page navigation to a scheme added with AddUrlScheme: the host's page command.
	/// </summary>
	public ReceivedMessageDelegate			OnReceivedMessage;
	public LoadCompleteDelegate				OnLoadComplete;
	/// <summary>
	/// Asked before the web view closes itself; with no web view, never.
	/// </summary>
	public WebViewShouldCloseDelegate		OnWebViewShouldClose;
	public EvalJavaScriptFinishedDelegate	OnEvalJavaScriptFinished;

	public string					url;
	public UniWebViewEdgeInsets		insets = new UniWebViewEdgeInsets(0, 0, 0, 0);
	public bool						loadOnStart;
	public bool						autoShowWhenLoadComplete;
	public bool						zoomEnable;

	/// <summary>
	/// The scripts given to EvaluatingJavaScript, oldest first.
	/// </summary>
	public readonly List<string>	EvaluatedScripts = new List<string>();

	// Raised by Load and Stop; a load report goes out only if no later Load or Stop came.
	private int _LoadNumber;
	// A page is open from Load until Stop.
	private bool _Open;
	private readonly HashSet<string> _Schemes = new HashSet<string>();

	void Start()
	{
		if (loadOnStart)
			Load();
	}

	public void AddUrlScheme(string scheme)
	{
		_Schemes.Add(scheme);
	}

	public void SetTransparentBackground(bool transparent)
	{
	}

	public void SetShowSpinnerWhenLoading(bool show)
	{
	}

	public void CleanCache()
	{
		// nothing is cached
	}

	public void Load()
	{
		_Open = true;
		StartCoroutine(ReportLoad(++_LoadNumber, url));
	}

	public void Stop()
	{
		_LoadNumber++;
		_Open = false;
	}

	public void Show()
	{
	}

	public void EvaluatingJavaScript(string javaScript)
	{
		EvaluatedScripts.Add(javaScript);
		StartCoroutine(ReportEvaluation());
	}

	string Host.IHostWebPage.Shown
	{
		get
		{
			if (!_Open)
				return null;
			StringBuilder theLines = new StringBuilder("web page url=\"" + url + "\"");
			foreach (string theScript in EvaluatedScripts)
				theLines.Append("\n  script: ").Append(theScript.Length > 100 ? theScript.Substring(0, 100) + "..." : theScript);
			return theLines.ToString();
		}
	}

	IEnumerable<string> Host.IHostWebPage.Scripts { get { return EvaluatedScripts; } }

	string Host.IHostWebPage.Navigate(string aUrl)
	{
		int theEnd = aUrl.IndexOf("://");
		if (theEnd < 0 || !_Schemes.Contains(aUrl.Substring(0, theEnd)))
			return "the app catches no such url (" + string.Join(", ", _Schemes) + ")";
		if (OnReceivedMessage != null)
			OnReceivedMessage(this, new UniWebViewMessage(aUrl));
		return "page sent " + aUrl;
	}

	string Host.IHostWebPage.Answer(string aResult)
	{
		if (OnEvalJavaScriptFinished != null)
			OnEvalJavaScriptFinished(this, aResult);
		return "page answered " + aResult;
	}

	private IEnumerator ReportLoad(int aLoadNumber, string aUrl)
	{
		yield return null;

		if (aLoadNumber == _LoadNumber && OnLoadComplete != null)
			OnLoadComplete(this, false, "There is no web view here; not loaded: " + aUrl);
	}

	private IEnumerator ReportEvaluation()
	{
		yield return null;

		if (OnEvalJavaScriptFinished != null)
			OnEvalJavaScriptFinished(this, string.Empty);
	}
}
