/*
 * Hosts the application in a Unity scene. Awake points the shared Logger at Unity's console. Start
 * either boots the PureMVC facade at once or first waits for the Android expansion file.
 * Coroutines requested through StartSafeCoroutine are held in a queue and started on the next
 * Update, or dropped after the behaviour is destroyed. Once the facade runs, a polling coroutine
 * reports screen-size changes to it, and each frame the inspector shader flag is compared with its
 * last applied value.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using alsanex.ralleria.utilities;
using alsanex.ralleria.application;
using UnityEngine;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.net;
using Logger = alsanex.ralleria.utilities.logging.Logger;

public class MainBehaviour : MonoBehaviour
{
	public RalleriaApplicationFacade Facade { get; private set; }

	/// <summary>
	/// Null when nothing is waiting; created on the first request and reset to null after Update
	/// has started every entry.
	/// </summary>
	private List<Func<IEnumerator>> _PendingCoRoutines;				// Queue for late called co-routines
	/// <summary>
	/// Only Quiting and Quit are assigned in this class, so until QuitApplication or OnDestroy runs
	/// every StartSafeCoroutine request is queued.
	/// </summary>
	private ApplicationStatus _ApplicationStatus = ApplicationStatus.Starting;
	private bool _UseMobileShaders = false;
	private int CurrentScreenWidth = 0;
	private int CurrentScreenHeight = 0;
	/// <summary>
	/// Makes repeat InitializeApplication calls return without fetching or starting the facade
	/// again.
	/// </summary>
	private bool _Initialized = false;

	public bool UseMobileShaders = false;
	public bool DebugLogs = false;
	public bool ForceFallbackFeeds = false;				// When set through editor, fallback feeds will be used.
	public string AndroidGooglePlayKey = string.Empty;

	public bool AndroidSplitBinaryCheck = false;		// Check configuration for supported splitting

	protected String _ExpansionFilePath;
	protected Boolean _ExpansionFileDownloaded = false;

	private enum ApplicationStatus
	{
		Starting,
		Playing,
		Pausing,
		Paused,
		Resuming,
		Quiting,
		Quit
	}

	// Called by Unity when this MonoBehaviour is just about to be activated.
	public void Awake()
	{
		InitializeLogger();
	}

	// Called by Unity when this MonoBehaviour is just before the first update.
	public void Start()
	{
		if(AndroidSplitBinaryCheck)
		{
			InitializeGooglePlayObbCheck();
		}
		else
		{
			InitializeApplication();
		}
	}

	// Called by Unity once per frame.
	public void Update()
	{
		// Count is read on each pass, so a coroutine that calls StartSafeCoroutine before its
		// first yield (same thread, reentrant lock) adds to this list and is still started before
		// the list is cleared.
		if(_PendingCoRoutines != null)
		{
			lock(this)
			{
				for(int i = 0; i < _PendingCoRoutines.Count; i++)
				{
					StartCoroutine(_PendingCoRoutines[i]());
				}
				_PendingCoRoutines = null;
			}
		}

		// Both flags start false, so UpdateFallback runs only after the public field changes;
		// ticking UseMobileShaders caps the shader LOD at 400 on the next frame.
		if (_UseMobileShaders != UseMobileShaders)
		{
			_UseMobileShaders = UseMobileShaders;
			UpdateFallback();
		}
	}

	// Called by Unity if this MonoBehaviour is destroyed.
	public void OnDestroy()
	{
		if(Facade != null)
		{
			Facade.Dispose();
		}
		Facade = null;
		_ApplicationStatus = ApplicationStatus.Quit;
	}

	public void QuitApplication()
	{
		_ApplicationStatus = ApplicationStatus.Quiting;
	}

	/// <summary>
	/// Quit drops the request with a warning, Quiting starts it at once, and every other status
	/// queues it, so during normal running the coroutine begins on the next frame at the earliest.
	/// </summary>
	public void StartSafeCoroutine(Func<IEnumerator> aCoroutine)
	{
		lock(this)
		{
			if(_ApplicationStatus == ApplicationStatus.Quit)
			{
				Logger.LogWarning("A co-routine was started while the player was already stopped.");
			}
			else if(_ApplicationStatus == ApplicationStatus.Quiting)
			{
				StartCoroutine(aCoroutine());
			}
			else
			{
				if(_PendingCoRoutines == null)
				{
					_PendingCoRoutines = new List<Func<IEnumerator>>();
				}
				_PendingCoRoutines.Add(aCoroutine);
			}
		}
	}

	protected void InitializeLogger()
	{
		Logger.LogTexts = DebugLogs;
		Logger.ThrowErrors = Debug.isDebugBuild;
		Logger.ThrowWarnings = false;
		Logger.LogCallback = Debug.Log;
		Logger.LogWarningCallback = Debug.LogWarning;
		Logger.LogErrorCallback = Debug.LogError;
	}

	protected void InitializeApplication()
	{
		if(_Initialized)
		{
			return;
		}

		Facade = RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade;
		Facade.StartApplication(this);
		// Queued, so resize polling begins on the next Update rather than here.
		StartSafeCoroutine (CheckForResize);

		_Initialized = true;
	}

	protected void InitializeGooglePlayObbCheck()
	{
		GooglePlayDownloader.InitGooglePlayDownloader(AndroidGooglePlayKey);
		
		if(!GooglePlayDownloader.RunningOnAndroid())
		{
			Debug.Log("Use GooglePlayDownloader only on Android device!");
			InitializeApplication();
			return;
		}
		
		_ExpansionFilePath = GooglePlayDownloader.GetExpansionFilePath();
		// With no expansion path nothing further happens on this branch, so the application is not
		// started from it.
		if (_ExpansionFilePath == null){
			Debug.Log("External storage is not available!");
		} else {
			string mainPath = GooglePlayDownloader.GetMainOBBPath(_ExpansionFilePath);
			
			if (mainPath == null) { // no file found, donwload main apk expansion file
				Debug.Log("OBB file not available, start downloading it...");
				GooglePlayDownloader.FetchOBB();
				StartSafeCoroutine(CheckObbComplete);
			} else {
				Debug.Log("OBB file available, starting app...");
				InitializeApplication();
			}
	   }
	}
	
	/// <summary>
	/// Polls every half second until the main OBB path exists, then loads that file once through
	/// the WWW cache; only a load without error starts the application.
	/// </summary>
	protected IEnumerator CheckObbComplete(){
		while (true){
			yield return new WaitForSeconds(.5f);
			string mainPath = GooglePlayDownloader.GetMainOBBPath(_ExpansionFilePath);
			Debug.Log("waiting for expansion downloaded... " + mainPath);
			if (mainPath == null) {
				continue;
			}
			
			// If the flag is already set, the loop ends without loading or starting anything.
			if (! _ExpansionFileDownloaded)
			{
				_ExpansionFileDownloaded = true;
				string uri = "file://" + mainPath;
				Debug.Log("checking expansion download " + uri);
				WWW www = WWW.LoadFromCacheOrDownload(uri, 0);
				yield return www;
				if (www.error != null){
					Debug.Log("wwww error downloading expansion " + www.error);
				}else{
					InitializeApplication();
				}
			}
			break;
		}
	}

	/// <summary>
	/// The starting size is recorded without notifying; afterwards any width or height change seen
	/// at a 0.3-second poll sends one facade notification.
	/// </summary>
	private IEnumerator CheckForResize()
	{
		CurrentScreenWidth = Screen.width;
		CurrentScreenHeight = Screen.height;

		while(_ApplicationStatus != ApplicationStatus.Quit)
		{
			if(CurrentScreenWidth != Screen.width || CurrentScreenHeight != Screen.height)
			{
				CurrentScreenWidth = Screen.width;
				CurrentScreenHeight = Screen.height;

				Facade.SendResizeChange();
			}

			yield return new WaitForSeconds(0.3f);
		}

	}

	private void UpdateFallback()
	{
		// Subshaders above the global LOD are skipped, so 400 limits them and Int32.MaxValue
		// removes the limit.
		if (_UseMobileShaders)
		{
			Shader.globalMaximumLOD = 400;
		}
		else
		{
			Shader.globalMaximumLOD = Int32.MaxValue;
		}
		
		Logger.Log("Setting shader fallback: {0}", _UseMobileShaders);
	}
}
