// Stand-in for the UniWebView plug-in's UniWebView component (a native web view over the game).
// There is no web view here: nothing is shown and no page loads. A Load reports, one frame later,
// that the page failed to load; each script given to EvaluatingJavaScript is kept, in order, and
// reported finished one frame later with an empty result, as no page ran it.
// Compiled by the app's project, not Plugins.csproj: its callbacks take UniWebViewMessage, which
// the app declares in src/view/components/UniWebViewBehavior.cs (with UniWebViewEdgeInsets).
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UniWebView : MonoBehaviour
{
	public delegate void ReceivedMessageDelegate(UniWebView webView, UniWebViewMessage message);
	public delegate void LoadCompleteDelegate(UniWebView webView, bool success, string errorMessage);
	public delegate bool WebViewShouldCloseDelegate(UniWebView webView);
	public delegate void EvalJavaScriptFinishedDelegate(UniWebView webView, string result);

	/// <summary>
	/// Called for a page navigation to a scheme added with AddUrlScheme; with no page, never.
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

	void Start()
	{
		if (loadOnStart)
			Load();
	}

	public void AddUrlScheme(string scheme)
	{
		// no page navigates, so no scheme is ever caught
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
		StartCoroutine(ReportLoad(++_LoadNumber, url));
	}

	public void Stop()
	{
		_LoadNumber++;
	}

	public void Show()
	{
	}

	public void EvaluatingJavaScript(string javaScript)
	{
		EvaluatedScripts.Add(javaScript);
		StartCoroutine(ReportEvaluation());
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
