/*
 * Connects an embedded web page to the PureMVC application, which is mostly native. When the
 * application state changes, it opens one local page. After that page finishes loading, it sets a
 * page hash chosen from the current state. The page sends back messages (a path plus arguments)
 * that can change the application state, drive the menu or request data. Each data request is
 * answered as JSON through SendDataToWebView, under a type key. For dealer search, a location
 * coroutine runs before the page opens. A per-frame Update then polls the page's map position
 * through JavaScript, and OnEvalJavaScriptFinished turns the result into dealer downloads. Those
 * downloads only store strings, which Update forwards on a later frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using alsanex.ralleria.application;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.memory;
using alsanex.ralleria.utilities.net;
using alsanex.ralleria.utilities.parsers;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.view.components;
using alsanex.ralleria.controller.notes;

namespace alsanex.ralleria.view.mediators
{
    using UnityEngine;
	using System.Collections.Generic;
	using System;
	using System.Collections;
	
	/// <summary>
	/// Wires the scene's UniWebViewBehavior to notifications, holds the page state shared across
	/// callbacks and serves the page's data requests.
	/// </summary>
	public class WebViewMediator : BaseViewMediator
    {
        /// <summary>
        /// Hides the base NAME. It is also sent as the body of loading notifications, so loader
        /// start and finish are tagged with this mediator.
        /// </summary>
        public new const string NAME = "WebViewMediator";
        /// <summary>
        /// Stays null until InstantiateComponent finds one in the scene, and most handlers return
        /// early while it is null.
        /// </summary>
        protected UniWebViewBehavior _WebView;
		/// <summary>
		/// The last state passed to HandleApplicationStateUpdated. Update, OnLoadComplete and
		/// SendLocalizedData read it to decide what to do.
		/// </summary>
		protected AppStateVO _CurrentState;
		/// <summary>
		/// Created on the first dealer or last-update request and reused for later requests.
		/// </summary>
		protected APIService _APIService;
		/// <summary>
		/// Cleared each time a page is opened and set by the first OnLoadComplete after that. The
		/// UI scale and page hash are therefore applied once per open.
		/// </summary>
		protected bool _FirstLoad;
		
		/// <summary>
		/// Set by OnLoadComplete and cleared by HandleHideWebView. Hiding and menu updates only act
		/// while it is true.
		/// </summary>
		private bool _Loaded;
        /// <summary>
        /// Dealer JSON from the API callback, waiting for Update to forward it. After forwarding it
        /// is moved to the copy below, which GetDealerInfoByVicinityId parses when a dealer is
        /// picked on the map.
        /// </summary>
        private string _DownloadedDealersInfo;
        private string _DownloadedDealersInfoCopy;
        /// <summary>
        /// The last-update payload from the API, waiting to be forwarded by Update and then
        /// cleared.
        /// </summary>
        private string _DownloadedDealersLastUpdateDate;
		/// <summary>
		/// The parsed yard builds feed, cached across overview and details requests. A locale
		/// change drops it so the next request reloads it.
		/// </summary>
		private ArrayList _DownloadedYardBuildsJSON;
        /// <summary>
        /// Comes from ShowWebView parameters that carry no URL, and becomes the suffix of the
        /// accessoriesGallery page hash.
        /// </summary>
        private string _PartId;
		/// <summary>
		/// Set from JavaScript results and cleared when the page is hidden.
		/// </summary>
		private string _CountryCode;
		/// <summary>
		/// Latitude and longitude stay zero when there is no fix. CheckLocation resets them before
		/// each attempt, and a GPS fix or a map position result overwrites them.
		/// </summary>
		private double _Latitude = 0.0d;
		private double _Longitude = 0.0d;
		/// <summary>
		/// Seconds gathered from Time.deltaTime between two map position polls in Update.
		/// </summary>
		private float _DeltaTime;
        /// <summary>
        /// Set by the page's search message and cleared once a usable position result comes back.
        /// </summary>
        private bool _ShouldGetMapPosition = false;

        /// <summary>
        /// The state that goBack returns to. It is set only through FIND_DEALERS_BACK_STATE_SET.
        /// </summary>
        private AppStateVO _backState;
        /// <summary>
        /// True by default. Setting a back state makes it false, so the next dealers hash carries
        /// headerbutton=back; building that hash sets it true again.
        /// </summary>
        private bool _OpenDealersFromMenu = true;
		
		/// <summary>
		/// hasLocationChecked lets the dealer states skip the location step. isLocationChecking
		/// stops a second location coroutine from starting while one runs.
		/// </summary>
		protected bool hasLocationChecked;
        protected bool isLocationChecking;
        /// <summary>
        /// Maps the view name from the page's localized request to the localization keys sent back.
        /// A view name missing from this table makes the dictionary indexer throw
        /// KeyNotFoundException.
        /// </summary>
        private readonly Dictionary<string, List<string>> _ViewLocaleMapping = new Dictionary<string, List<string>>()
        {
            { "yardBuilds", new List<string> { "MAIN_MENU_YARD_BUILTS" } },
            { "impressions", new List<string> { "VIEW_IMPRESSIONS_HEADER", "VIEW_IMPRESSIONS_BODY" } },
            { "dealers", new List<string> { "VIEW_FIND_DEALER_HEADER", "VIEW_FIND_DEALER_HEADER_SEARCH", "VIEW_DEALERS_DATA_DISTANCE", "VIEW_DEALERS_MORE_INFO", "VIEW_DEALERS_LAST_UPDATE", "VIEW_DEALERS_WAIT_FOR_SIGNAL_MESSAGE", "VIEW_DEALERS_NO_GPS_MESSAGE", "VIEW_DEALERS_NO_DEALER_RESULTS_MESSAGE", "VIEW_DEALERS_ADDRESS_NOT_FOUND_MESSAGE", "VIEW_DEALERS_DATA_TEL", "VIEW_DEALERS_DATA_FAX", "VIEW_DEALERS_DATA_SHOPOPEN", "VIEW_DEALERS_DATA_SERVICEOPEN", "VIEW_DEALERS_DATA_RANGE", "VIEW_DEALERS_PLAN_ROUTE", "VIEW_CONTACT_DEALER_HEADER", "VIEW_CONTACT_DEALER_DROPDOWN_SELECT_LABEL", "VIEW_CONTACT_DEALER_DROPDOWN_SELECT_TEXT", "VIEW_CONTACT_DEALER_DEFAULT_NAME", "VIEW_CONTACT_DEALER_DEFAULT_PHONE", "VIEW_CONTACT_DEALER_DEFAULT_EMAIL", "VIEW_CONTACT_DEALER_CUSTOM_INFO", "VIEW_CONTACT_DEALER_SEND_MESSAGE", "VIEW_CONTACT_DEALER_SUBMIT_BUTTON", "VIEW_CONTACT_DEALER_REQUIRED_MESSAGE", "VIEW_CONTACT_DEALER_DROPDOWN_NO_BIKE", "VIEW_CONTACT_DEALER_DEFAULT_INFO", "VIEW_CONTACT_DEALER_THANKS_MESSAGE", "VIEW_CONTACT_DEALER_THANKS_MESSAGE_BODY", "MESSAGE_BOX_OK", "MESSAGE_BOX_NO", "VIEW_CONTACT_DEALER_NOTSENT_MESSAGE_BODY", "VIEW_CONTACT_DEALER_NOTSENT_MESSAGE", "VIEW_DEALERS_DISTANCE_UNIT", "VIEW_CONTACT_DEALER_BACK_HOME", "VIEW_CONTACT_DEALER_BACK_DEALER_MAP" } },
            { "register", new List<string> { "VIEW_REGIDTER_HEADER" } },
            { "editProfile", new List<string> { "VIEW_EDIT_PROFILE_HEADER" } },
            { "forgotPassword", new List<string> { "VIEW_FORGOT_PASSWORD_HEADER" } },
        };
		
		/// <summary>
		/// Stores the component name and prefab path on the base. This class's InstantiateComponent
		/// override looks the web view up in the scene instead.
		/// </summary>
		public WebViewMediator() : base(NAME)
		{
			base.ComponentName = "UniWebView";
			base.PrefabPath = "Prefabs/Views/";
		}
		
        public override IEnumerable<string> ListNotificationInterests
        {
            get
            {
                // Adds this mediator's notifications to the base interests. Any name not handled
                // in HandleNotification falls through to the base handler.
                return new List<string>(base.ListNotificationInterests)
                {
                    "ShowWebView",
                    "HideWebView",
                    "MenuStateUpdated",
					"ShowMessageBox",
                    ApplicationNotes.ADDITIONAL_DATA_LOADED,
                    ApplicationNotes.FIND_DEALERS_BACK_STATE_SET,
					ViewNotes.SHOW_MESSAGE_BOX,
                };
            }
        }
		
		public override void HandleNotification(INotification aNotification)
        {
            switch (aNotification.Name)
            {
                case "ShowWebView":
                    HandleShowWebView(aNotification.Body as WebViewParams);
                    break;
                case "HideWebView":
                    HandleHideWebView();
                    break;
                case "MenuStateUpdated":
                    HandleMenuStateUpdated((MenuState)aNotification.Body);
                    break;
                // A message box notification closes and unloads the loaded page through
                // HandleHideWebView.
                case ViewNotes.SHOW_MESSAGE_BOX:
                    HandleHideWebView();
                    break;
                case ApplicationNotes.ADDITIONAL_DATA_LOADED:
                    // Runs when the asset feed finishes loading. Passing true stops
                    // CheckImpressionsData from requesting the feed again if the model still has
                    // no assets, so the load cannot repeat in a loop.
                    if (_WebView != null && _WebView.Initialized && (FeedTypes)aNotification.Body == FeedTypes.ASSETS)
                    {
                        CheckImpressionsData(true);
                    }
                    break;
                case ApplicationNotes.FIND_DEALERS_BACK_STATE_SET:
                    // Only the dealers hash built later in OnLoadComplete reads the back flag set
                    // here.
                    _backState = aNotification.Body as AppStateVO;
                    _OpenDealersFromMenu = false;
                    break;
                default:
                    base.HandleNotification(aNotification);
                    break;
            }
        }
		
		protected override void HandleApplicationInitialized()
		{
			// The web view is looked up only once the application has initialized.
			InstantiateComponent();
		}
		
		protected override void InstantiateComponent()
		{
			// Takes the first UniWebViewBehavior Unity finds. If there is none, no callbacks are
			// wired and the state handlers return early.
			_WebView = UnityEngine.Object.FindObjectOfType(typeof(UniWebViewBehavior)) as UniWebViewBehavior;
			
			if (_WebView != null)
			{
				_WebView.OnMessage = OnViewMessage;
				_WebView.OnEvalJavaScriptFinishedListener = OnEvalJavaScriptFinished;
                _WebView.OnLoadCompleteListener = OnLoadComplete;
				// Update adds Time.deltaTime each time it runs, so it expects this hook to call it
				// once per frame.
				_WebView.OnUpdate = Update;
                _WebView.ShowLoader = ShowLoader;
                // Hands the web view's GameObject to the base class.
                this._GameObject = _WebView.gameObject;
			}
		}
		
		protected override void HandleLocaleUpdated()
        {
            // Makes the next yard builds request fetch the feed again instead of sending text
            // cached in the old language.
            _DownloadedYardBuildsJSON = null;
        }
		
		protected void HandleShowWebView(WebViewParams aParams)
        {
			// With a URL, the page opens directly. Without one, only the partId from Data is kept,
			// for the accessories gallery hash.
			if (aParams != null && aParams.URL != null && _WebView != null)
            {
                _WebView.Open(aParams.URL);
            }
            else
            {
                _PartId = aParams.Data["partId"].ToString();
                Logger.Log("aParams.Data : " + _PartId);
            }
        }
		
		protected void HandleHideWebView()
        {
			// Does nothing if the page has not reported a load yet, so hiding before
			// OnLoadComplete leaves the page open.
			if (_WebView != null && _Loaded)
            {
				_WebView.Close();
				_WebView.Unload();

                // On devices flagged as low memory, unused assets are freed and a collection is
                // forced after unloading.
                if (Memory.LowMemoryDevice)
                {
                    Resources.UnloadUnusedAssets();
                    GC.Collect();
                }
				
				// Clears the country so the next page session resolves it again from JavaScript.
				_CountryCode = null;
				_Loaded = false;
            }
        }
		
		protected void HandleShowMenu(Dictionary<string, string> aArgs)
        {
			// Only state=open opens the menu, and a missing or different value closes it. For
			// example, {state: "close"} or an empty args table both give MenuState.Close.
			var state = aArgs.ContainsKey("state") && aArgs["state"] == "open" ? MenuState.Open : MenuState.Close;
			SendNotification("ReqMenuStateChange", state);
		}
		
		protected void HandleTouch(Dictionary<string, string> aArgs)
		{
			// A missing coordinate stays 0. Values are parsed with the invariant culture, so "0.5"
			// reads the same on any device locale, and a malformed value throws FormatException.
			Vector2 v = new Vector2(0, 0);
			
			if (aArgs.ContainsKey("x"))
			{
				v.x = float.Parse(aArgs["x"], System.Globalization.CultureInfo.InvariantCulture);
			}
			
			if (aArgs.ContainsKey("y"))
			{
				v.y = float.Parse(aArgs["y"], System.Globalization.CultureInfo.InvariantCulture);
			}
			
			SendNotification("MenuTouchInput", v);
		}

        protected void HandleMenuStateUpdated(MenuState aState)
        {
            // Menu state changes are ignored until the page has reported loading.
            if (_WebView == null || !_Loaded)
            {
                return;
            }

            _WebView.SetMenuState(aState == MenuState.Open);
        }
		
		protected override void HandleApplicationStateUpdated(AppStateVO aState)
        {
            if (_WebView == null)
            {
                return;
            }
			
			string theUrl = null;
			_CurrentState = aState;
			
			// Dealer search and the contact-a-dealer subview both need a position before the page
			// opens.
			var shouldCheckLocation = (aState.State == ApplicationState.FindDealers || (aState.State == ApplicationState.Configurator && aState.SubState == ApplicationSubState.ContactADealer));
			
			if (shouldCheckLocation)
			{
				// The first time, this starts the location check and returns. StartFindDealers
				// later calls this method again, but only when the state is FindDealers.
				if (!hasLocationChecked)
				{
					CheckLocation();
					return;
				}
			}
			
            // All these states share one local page, and OnLoadComplete picks the view inside it
            // by hash. Any other state leaves theUrl null and hides the page.
            switch (aState.State)
            {
                case ApplicationState.EditProfile:
                case ApplicationState.Register:
                case ApplicationState.ForgotPassword:
                case ApplicationState.YardBuilt:
                case ApplicationState.FindDealers:
                case ApplicationState.AccessoriesGallery:
                case ApplicationState.Impressions:
                    Logger.Log("theUrl : app/index.html");
                    theUrl = "app/index.html";
                    break;
            }
			
			if (theUrl == null)
            {
                HandleHideWebView();
            }
            else
            {
            	// Dealer search is opened without the asset unload and forced collection used for
            	// the other pages.
            	if (aState.State != ApplicationState.FindDealers)
            	{
            		Resources.UnloadUnusedAssets();
					GC.Collect();
            	}

                // Resetting this makes the coming OnLoadComplete apply the page hash for the new
                // state.
                _FirstLoad = false;
                _WebView.Open(theUrl);
                // The forced loader stays up until OnLoadComplete calls ShowLoader(false).
                ShowLoader(true);
            }
			
			// Restarts the map position poll timer for the new state.
			_DeltaTime = 0f;
		}
		
		/// <summary>
		/// Clears the coordinates and, unless a check is already running, shows the GPS loading
		/// info. It then runs StartLocationService on the facade's AppBehavior. If a check has
		/// already finished, it goes straight to StartFindDealers.
		/// </summary>
		protected void CheckLocation()
		{
			if (!hasLocationChecked)
			{
            	_Latitude = 0d;
				_Longitude = 0d;
				
				if (!isLocationChecking)
				{
					SendNotification(ApplicationNotes.LOADING_START, NAME);
					SendNotification(ApplicationNotes.LOADING_PROGRESS_INFO, new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.GPS));

                    RalleriaApplicationFacade fs = RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade;
                    fs.AppBehavior.StartCoroutine(StartLocationService());
				}
			}
			else
			{
				StartFindDealers();
			}
		}
		
		protected IEnumerator StartLocationService()
        {
            // Stays true until StartFindDealers clears it on every exit path of this coroutine.
            isLocationChecking = true;
        	
        	// If location is turned off, dealer search goes ahead with hasChecked false and
        	// coordinates 0, and the next dealer state change tries again.
        	if (!Input.location.isEnabledByUser)
            {
                SendNotification(ApplicationNotes.LOADING_FINISH, NAME);
                SendNotification(ApplicationNotes.LOCATION_NOT_ENABLED);
                StartFindDealers(false);
                yield break;
            }

            // Unity's Start takes the desired accuracy and the update distance, both in meters.
            Input.location.Start(100, 10);

			// Waits up to 15 one-second polls while the service is still initializing. If maxWait
			// reaches 0, the attempt is treated as a timeout and the service is stopped.
			int maxWait = 15;
            while (Input.location.status == LocationServiceStatus.Initializing && maxWait > 0)
            {
                Debug.Log("Waiting for location service initialization..." + maxWait);
                yield return new WaitForSeconds(1);
                maxWait--;
            }
			
			if (maxWait < 1)
			{
				Debug.Log("Timeout waiting for location service initialization");
				SendNotification(ApplicationNotes.LOADING_FINISH, NAME);
                SendNotification(ApplicationNotes.LOCATION_INITIALIZATION_TIMEOUT);
                StartFindDealers(false);
				Input.location.Stop();
                yield break;
			}
			
			// The loader ends here on the success and failure paths, and on the earlier branches
			// before their yield break.
			SendNotification(ApplicationNotes.LOADING_FINISH, NAME);
			
			if (Input.location.status == LocationServiceStatus.Failed)
			{
                SendNotification(ApplicationNotes.LOCATION_NOT_AVAILABLE);
                StartFindDealers(false);
				Input.location.Stop();
				yield break;
			}

            // One fix is enough. The coordinates are published, logged and then the service is
            // stopped.
            _Latitude = Input.location.lastData.latitude;
            _Longitude = Input.location.lastData.longitude;
            SendNotification(ApplicationNotes.LOCATION_UPDATED, new LocationVO(_Latitude, _Longitude, true));
			Debug.Log("Location (" + maxWait + "):  lat: " + Input.location.lastData.latitude + " long: " + Input.location.lastData.longitude + " alt: " + Input.location.lastData.altitude + " acc: " + Input.location.lastData.horizontalAccuracy + " time: " + Input.location.lastData.timestamp);
            Input.location.Stop();
			
			StartFindDealers();
		}
		
		/// <summary>
		/// Sets hasLocationChecked true before calling HandleApplicationStateUpdated again, so that
		/// call passes the location gate and opens the page. Afterwards the flag is set to
		/// hasChecked, so a failed attempt (false) is retried on the next dealer state change.
		/// </summary>
		protected void StartFindDealers(bool hasChecked = true)
		{
            isLocationChecking = false;
			hasLocationChecked = true;
			// Hides the GPS progress info shown by CheckLocation.
			SendNotification(ApplicationNotes.LOADING_PROGRESS_INFO, new LoadingProgressVO(false, LoadingProgressVO.PROGRESS_TYPE.GPS));
			
			if (_CurrentState != null && _CurrentState.State == ApplicationState.FindDealers)
			{
				HandleApplicationStateUpdated(_CurrentState);
			}

            hasLocationChecked = hasChecked;
		}
		
		/// <summary>
		/// Called every frame through the OnUpdate hook. In FindDealers it forwards pending dealer
		/// payloads to the page and, while a search is active, polls the map about every two
		/// seconds.
		/// </summary>
		public void Update()
        {
            if (!_WebView.Initialized) { return; }

            switch (_CurrentState.State)
            {
                case ApplicationState.FindDealers:
				
					// Each payload is sent once, then moved to the copy used for dealer selection.
					if (_DownloadedDealersInfo != null && _DownloadedDealersInfo.Length > 0)
					{
						_WebView.SendDataToWebView(_DownloadedDealersInfo, "dealers");
						
						_DownloadedDealersInfoCopy = _DownloadedDealersInfo;
						_DownloadedDealersInfo = null;
					}
					
                    if (_DownloadedDealersLastUpdateDate != null && _DownloadedDealersLastUpdateDate.Length > 0)
                    {
                        _WebView.SendDataToWebView(_DownloadedDealersLastUpdateDate, "dealersLastUpdateDate");
                        _DownloadedDealersLastUpdateDate = null;
                    }

                    // Polls only after the page sends search. The timer must pass 2 seconds, so at
                    // 60 fps that is about 121 frames, and both JavaScript queries then answer
                    // through OnEvalJavaScriptFinished.
                    if (_ShouldGetMapPosition)
                    {
                        _DeltaTime += Time.deltaTime;

                        if (_DeltaTime > 2)
                        {
                            getMapPosition();
                            getLastUpdate();
                            
                            _DeltaTime = 0;
                        }
                    }
					
                    break;
                case ApplicationState.YardBuilt:
                    break;
            }
        }

		private void getMapPosition()
		{
			if (!_WebView.Initialized) { return; }
			
			// The result comes back through OnEvalJavaScriptFinished, which parses it only when it
			// starts with position:.
			_WebView.GetWebView.EvaluatingJavaScript("getData(\"position\");");
		}

        private void getLastUpdate()
        {
            if (!_WebView.Initialized) { return; }

            // The result comes back through OnEvalJavaScriptFinished, which parses it only when it
            // starts with dealersLastUpdateDate:.
            _WebView.GetWebView.EvaluatingJavaScript("getData(\"dealersLastUpdateDate\");");
        }
		
		/// <summary>
		/// Handles messages from the page by path. Navigation paths hide the page before requesting
		/// a new state. A null path is ignored, and unknown paths are only logged.
		/// </summary>
		protected void OnViewMessage(UniWebViewMessage aMessage)
        {
			if (aMessage.path != null)
			{
				switch (aMessage.path)
				{
					case "goBack":
						HandleHideWebView();
                        // Without a back state, goBack only hides the page and requests no state
                        // change.
                        if (_backState != null)
                        {
                            SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, _backState);
                        }
						break;
					case "close":
						HandleHideWebView();
						SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO(ApplicationState.Home, ApplicationSubState.Default));
						break;
					case "menu":
						HandleShowMenu(aMessage.args);
						break;
					case "touch":
						HandleTouch(aMessage.args);
						break;
					case "requestdata":
						Logger.Log("request:"+aMessage.args["type"]);
						HandleRequestsData(aMessage);
						break;
					case "selectDealer":
						HandleHideWebView();
						
						// The id falls back to an empty string, which matches no dealer, so a null
						// DealerInfoVO is sent.
						string vicinityId = aMessage.args.ContainsKey("dealerId")?aMessage.args["dealerId"]:string.Empty;
						Logger.Log("Sending vicinityId: {0}", vicinityId);
						
						DealerInfoVO dealerInfo = GetDealerInfoByVicinityId(vicinityId);
						SendNotification(ApplicationNotes.DEALER_SELECTED_FROM_MAP, dealerInfo);
						
						SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO(ApplicationState.Configurator, ApplicationSubState.ContactADealer));
						break;
					case "search":
						// Starts the map position polling in Update, which stops once a position
						// result is parsed.
						_ShouldGetMapPosition = true;
						break;
                    case "changeFilters":
                        changeFiltersConfig(aMessage.args);
                        break;
                    case "configurator":
                        HandleHideWebView();
                        SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO(ApplicationState.Configurator, ApplicationSubState.Default));
                        break;
                    case "bikeselectview":
                        HandleHideWebView();
                        SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO(ApplicationState.BikeSelect, ApplicationSubState.Default));
                        break;
					case "LOAD_EXTERNAL":
						// The URL is everything after the first URL= in the raw message, so
						// "LOAD_EXTERNAL?URL=abc" opens "abc".
						Logger.Log("Received message to be displayed in browser: " + aMessage.rawMessage.Substring(aMessage.rawMessage.IndexOf("URL=") + 4));
						
						Application.OpenURL(aMessage.rawMessage.Substring(aMessage.rawMessage.IndexOf("URL=") + 4));
						break;
					default:
						Logger.Log("UniWebMessage {0}", aMessage);
                        break;
                }
            }
        }
		
		/// <summary>
		/// Parses the last forwarded dealer JSON and returns the first entry in Results whose
		/// VicinityId matches. Missing Name, Address and City become empty strings and a missing
		/// Distance becomes 0. It returns null when there is no data or no match.
		/// </summary>
		private DealerInfoVO GetDealerInfoByVicinityId(string vicinityId)
		{
			if (string.IsNullOrEmpty(_DownloadedDealersInfoCopy))
				return null;
			
			Hashtable theDealers = (Hashtable)MiniJSON.jsonDecode(_DownloadedDealersInfoCopy, false);
			if (theDealers != null && theDealers.ContainsKey("Results"))
			{
				ArrayList dealers = (ArrayList)theDealers["Results"];
				if (dealers != null)
				{
					foreach (Hashtable item in dealers)
					{
						string id = string.Empty;
						if (item.ContainsKey("VicinityId"))
						{
							id = (string)item["VicinityId"];
							if (id == vicinityId)
							{
								string name = string.Empty;
								if (item.ContainsKey("Name"))
								{
									name = (string) item["Name"];
								}
								
								string address = string.Empty;
								if (item.ContainsKey("Address"))
								{
									address = (string) item["Address"];
								}
								
								string city = string.Empty;
								if (item.ContainsKey("City"))
								{
									city = (string) item["City"];
								}
								
								float distance = 0.0f;
								if (item.ContainsKey("Distance"))
								{
									distance = (float) item["Distance"];
								}
								
								return new DealerInfoVO(vicinityId, name, address, city, distance);
							}
						}
					}
				}
			}
			return null;
		}
		
		private void changeFiltersConfig(Dictionary<String, String> args)
		{
		}
		
		/// <summary>
		/// Reads BikeId, VicinityId and CustomInfo from the page's form. A request goes out only
		/// when the proxy exists and both ids are non-empty; CustomInfo may be null. Otherwise the
		/// page gets no reply.
		/// </summary>
		private void SubmitContactDealerForm(Dictionary<String, String> args)
		{
			string bikeId = null;
			string vicinityId = null;
			string customInfo = null;
			
			if (args.ContainsKey("BikeId"))
			{
				bikeId=((string)args["BikeId"]);
				Logger.Log("BikeId:"+bikeId);
			}
			if (args.ContainsKey("VicinityId"))
			{
				vicinityId=((string)args["VicinityId"]);
				Logger.Log("VicinityId:"+vicinityId);
			}
			if (args.ContainsKey("CustomInfo"))
			{
				customInfo=((string)args["CustomInfo"]);
				Logger.Log("CustomInfo:"+customInfo);
			}
			
			WebApiProxy webApiProxy = (WebApiProxy)Facade.RetrieveProxy(WebApiProxy.NAME);
			
			if (webApiProxy != null && !string.IsNullOrEmpty(bikeId) && !string.IsNullOrEmpty(vicinityId))
			{
				webApiProxy.bikeConfigurationsEmailDealer(bikeId, vicinityId, customInfo,
					onDealerFormSubmittedSuccess,
					onDealerFormSubmittedError
				);
			}
		}
		
		/// <summary>
		/// The reply is sent from a coroutine started on ApplicationProxy, not straight from the
		/// upload callback.
		/// </summary>
		public object onDealerFormSubmittedSuccess(System.Net.UploadValuesCompletedEventArgs e)
    	{
			ApplicationProxy applicationProxy = (ApplicationProxy)Facade.RetrieveProxy(ApplicationProxy.NAME);
			applicationProxy.StartCoroutine(successContactDealer);
			return null;
		}
		
		/// <summary>
		/// Sends the page a failure reply through a coroutine, the same way the success path does.
		/// </summary>
		public object onDealerFormSubmittedError(System.Net.UploadValuesCompletedEventArgs e)
    	{
			ApplicationProxy applicationProxy = (ApplicationProxy)Facade.RetrieveProxy(ApplicationProxy.NAME);
			applicationProxy.StartCoroutine(errorContactDealer);
			return null;
		}
		
		private IEnumerator successContactDealer()
		{
			// The page gets {"success":"true"} under contactDealer, and the attempt is tracked as
			// a success.
			_WebView.SendDataToWebView("{ \"success\" : \"true\" }", "contactDealer");
			TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_CONTACT_DEALER, "success", 0.0f);
			yield return null;
		}
		
		private IEnumerator errorContactDealer()
		{
			// The page gets {"success":"false"} under contactDealer, and the attempt is tracked as
			// an error.
			_WebView.SendDataToWebView("{ \"success\" : \"false\" }", "contactDealer");
			TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_CONTACT_DEALER, "error", 0.0f);
			yield return null;
		}
		
		/// <summary>
		/// Shows the loader, then sends the request to a sender by its type argument. A type not
		/// listed here shows the loader and sends nothing.
		/// </summary>
		protected void HandleRequestsData(UniWebViewMessage aMessage)
		{
			string theType = aMessage.args["type"];
			if (theType != null)
			{
				ShowLoader(true);
				Logger.Log("WebViewMediator.HandleRequestsData theType = "+theType);
				switch (theType)
				{
					case "userData":
						getUserData();
						break;
					case "impressions":
						CheckImpressionsData();
						break;
					case "yardBuildsOverview":
						SendYardBuildsData();
						break;
					case "yardBuildsDetails":
						// The details request names the yard build by its _id argument.
						string yardBuildsId = aMessage.args["_id"];
        				SendYardBuildsDetailsData(yardBuildsId);
						break;
					case "accessoriesGallery":
						SendAccessoriesGalleryData();
						break;
					case "contactDealer":
						SubmitContactDealerForm(aMessage.args);
						break;
					case "localized":
						string view = aMessage.args["view"];
						SendLocalizedData(view);
						break;
                    case "currentCountry":
                        SendCurrentCountryName();
                        break;
				}
			}
		}

        protected void ShowLoader(bool aShow)
        {
            // Requests use the forced loading start, and the body names this mediator.
            string notification = aShow ? ApplicationNotes.LOADING_START_FORCED : ApplicationNotes.LOADING_FINISH;
            SendNotification(notification, NAME);
        }
		
		/// <summary>
		/// Marks the page as loaded and hides the loader on every completion. Only the first
		/// completion after an open applies the UI scale and sends the page to its view by hash.
		/// </summary>
		protected void OnLoadComplete(UniWebView webView, bool success, string errorMessage)
        {
            ShowLoader(false);
			_Loaded = true;
			
			if (_FirstLoad) { return; }
			
			_FirstLoad = true;
			
			if (_WebView != null && _WebView.Initialized)
			{
				_WebView.SetUIScale(DPIUtility.UIScale);
			}
			
			switch (_CurrentState.State)
			{
				case ApplicationState.FindDealers:
                    // The default code is "114", which is replaced by the profile's PublicationID
                    // when settings exist. The flag in the hash is true only when the user is
                    // logged in and the ID differs from "114".
                    string tmpStrPubCode = "114";
                    UserProfileProxy profileProxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
                    if (profileProxy != null && profileProxy.UserSettings != null)
                    {
                        tmpStrPubCode = profileProxy.UserSettings.PublicationID;
                    }
                    // Bools are added as True/False and coordinates use invariant formatting. A
                    // logged-in fix at 48.1, 11.5 gives "findDealers/True/48.1/11.5", and no fix
                    // gives "findDealers/False/0/0".
                    string goToUrl = "findDealers/" + (MessageUtility.IsLoggedIn() && tmpStrPubCode != "114") + "/" + _Latitude.ToString(System.Globalization.CultureInfo.InvariantCulture) + "/" + _Longitude.ToString(System.Globalization.CultureInfo.InvariantCulture);
					// Adds the back header once, then sets the flag back to true for the next time
					// dealers is opened from the menu.
					if (!_OpenDealersFromMenu)
					{
					  	goToUrl += "?headerbutton=back";
						_OpenDealersFromMenu = true;
					}
					_WebView.setPageHash(goToUrl);
					break;
				case ApplicationState.YardBuilt:
					_WebView.setPageHash("news");
					break;
				case ApplicationState.Register:
					_WebView.setPageHash("register");
					break;
				case ApplicationState.ForgotPassword:
					_WebView.setPageHash("forgotPassword");
					break;
				case ApplicationState.EditProfile:
					_WebView.setPageHash("editProfile");
					break;
				case ApplicationState.Impressions:
					_WebView.setPageHash("impressions");
					break;
				case ApplicationState.AccessoriesGallery:
					// With no partId stored, the hash is "accessoriesGallery/".
					_WebView.setPageHash("accessoriesGallery/" + _PartId);
					break;
			}
        }
		
		/// <summary>
		/// Results look like key:value, and only the part after the first colon is read. For
		/// example, "position:DE 48.1 11.5" splits into the key "position" and the values DE, 48.1
		/// and 11.5.
		/// </summary>
		protected void OnEvalJavaScriptFinished(UniWebView webView, string result)
        {
			Logger.Log("OnEvalJavaScriptFinished result" + result);
			
			if (result != null && !result.Equals("undefined"))
        	{
				string[] astr = result.Split(':');
				
				if (astr[0].Equals("country")){
						var theResult = astr[1];
						if (!theResult.Equals("undefined") && !theResult.Equals("null")){
							if ((_CountryCode == null || !_CountryCode.Equals(theResult)))
							{
								_CountryCode = theResult;
							}
						}
				}else if (astr[0].Equals("position"))
				{
					Logger.Log("onEvalFinished:"+result);
					string[] values = astr[1].Split(' ');
					// Needs at least a country and two coordinates. The country then comes from
					// the map, and the new position starts a dealer download, which ends the
					// polling.
					if (values.Length > 2 && !values[0].Equals("undefined") && !values[0].Equals("null"))
					{
						_ShouldGetMapPosition = false;
						_CountryCode = values[0];
						_Latitude = double.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture);
						_Longitude = double.Parse(values[2], System.Globalization.CultureInfo.InvariantCulture);
						getDealers(_CountryCode, _Latitude, _Longitude);
					}
				}else if (astr[0].Equals("dealersLastUpdateDate")){
							Logger.Log("onEvalFinished:"+result);
                    		string[] values = astr[1].Split(' ');
							// The first token is taken as a country code, mapped to a publication
							// ID and used to request the last update date. The ID stays empty if
							// LocalizationProxy is missing.
							if (values.Length > 0 && !values[0].Equals("undefined") && !values[0].Equals("null")){
								
								_CountryCode = values[0];
								Logger.Log("onEvalFinished dealersLastUpdateDate _CountryCode="+_CountryCode);
								
								string thePubId = string.Empty;
								
								LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
								if (localizationProxy != null)
								{
									thePubId = localizationProxy.GetPubIdByCountryCode(_CountryCode);
								}
								
								Logger.Log("onEvalFinished dealersLastUpdateDate _CountryCode="+thePubId);
								getDealersLastUpdateDate(thePubId);
							}
				}
			}
		}
		
		/// <summary>
		/// The country comes from the map result, while CountryID and the dealer service come from
		/// the current publication. The response is only stored by onDealersDownloadComplete.
		/// </summary>
		private void getDealers(string country, double latitude, double longitude)
		{	
			// CREATE THE Client
			if (_APIService == null)
			{
				_APIService = new APIService();
			}
			
			LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			
			_APIService.CountryID = localizationProxy.CurrentPublicationID;
			
			string service = localizationProxy.DealerService;
				
				
			_APIService.GetDealers(country, service, latitude, longitude, onDealersDownloadComplete, onErrorMessage);
			
			Logger.Log("request dealers");
		}

        /// <summary>
        /// Requests the last update date for a publication ID on the shared service. The answer is
        /// stored by onDealersLastUpdateDateDownloadComplete for Update to forward.
        /// </summary>
        private void getDealersLastUpdateDate(string country)
        {
            // CREATE THE Client
            if (_APIService == null)
            {
                _APIService = new APIService();
            }
			
			Logger.Log("WebViewMediator.getDealersLastUpdateDate "+country);

            _APIService.GetDealersLastUpdateDate(country, onDealersLastUpdateDateDownloadComplete, onErrorMessage);

            Logger.Log("request getDealersLastUpdateDate");
        }
		
		/// <summary>
		/// Sends the proxy's serialized user data to the page as userData.
		/// </summary>
		private void getUserData()
		{
			WebApiProxy webApiProxy = (WebApiProxy)Facade.RetrieveProxy(WebApiProxy.NAME);
			
			if (webApiProxy != null)
			{
				string data = webApiProxy.serialize();
				_WebView.SendDataToWebView(data, "userData");
			}
		}
		
		/// <summary>
		/// Only stores the payload. Update forwards it on a later frame, and only while the state
		/// is FindDealers.
		/// </summary>
		private void onDealersDownloadComplete(string data)
		{
			_DownloadedDealersInfo = data;
		}
		
		private void onDealersLastUpdateDateDownloadComplete(string data)
		{
			_DownloadedDealersLastUpdateDate = data;
		}
		
		/// <summary>
		/// API errors are logged and the page receives nothing.
		/// </summary>
		private void onErrorMessage(string error)
		{
			Logger.Log("API ERROR: {0}", error);
		}
		
		/// <summary>
		/// Uses the configurator's current model code. If that model already has assets they are
		/// sent; if not, the asset feed is requested unless hasLoaded is true. The
		/// ADDITIONAL_DATA_LOADED handler calls back with true once the feed arrives.
		/// </summary>
		private void CheckImpressionsData(bool hasLoaded = false)
        {
            string bikeCode = null;
			ConfiguratorProxy config = (ConfiguratorProxy)Facade.RetrieveProxy(ConfiguratorProxy.NAME);
            if (config.CurrentModelData != null && config.CurrentModelData.Code != null)
            {
                bikeCode = config.CurrentModelData.Code;
            }

			ProductDataProxy productDataProxy = (ProductDataProxy)Facade.RetrieveProxy(ProductDataProxy.NAME);

			if (productDataProxy != null && bikeCode != null)
			{
				ModelVO targetModel = productDataProxy.GetModelByCode(bikeCode);
                if (targetModel != null && targetModel.Assets != null)
                {
                    SendImpressionsData(targetModel.Assets);
                }
                else if (!hasLoaded)
                {
                    productDataProxy.LoadFeedData(FeedTypes.ASSETS, bikeCode);
                }
			}
        }
		
		/// <summary>
		/// Builds {"images":[{"url":...}],"video":[{"id":...}]}. Video assets put their URL under
		/// id, and every other asset type goes to images under url.
		/// </summary>
		private void SendImpressionsData(List<ModelAssetVO> aList)
        {
            Hashtable theData = new Hashtable();
			theData["images"] = new ArrayList();
			theData["video"] = new ArrayList();
			
			foreach (ModelAssetVO o in aList)
			{
				Hashtable item = new Hashtable(); 
				if (o.AssetType == AssetType.VIDEO)
				{
					item["id"] = o.URL;
					(theData["video"] as ArrayList).Add(item);
				}
				else
				{
					item["url"] = o.URL;
					(theData["images"] as ArrayList).Add(item);
				}
			}
			
			string data = MiniJSON.jsonEncode(theData);
			_WebView.SendDataToWebView(data, "impressions");
        }
		
		/// <summary>
		/// Sends each mapped key with its localized text. For dealer views,
		/// VIEW_DEALERS_SELECT_DEALER holds the contact or select label depending on the substate.
		/// </summary>
		private void SendLocalizedData(string aView)
		{
			LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			
			List<String> ids = _ViewLocaleMapping[aView];
			
            Hashtable data = new Hashtable();
			
			foreach(string id in ids)
			{
                data[id] = localizationProxy.GetText(id);
			}
			
			// This is a substring test, so any view name containing dealers gets the extra key.
			if (aView.Contains("dealers"))
            {
                string lastId = "VIEW_DEALERS_CONTACT_DEALER";
                if (_CurrentState != null && _CurrentState.SubState == ApplicationSubState.SelectDealer)
                {
                    lastId = "VIEW_DEALERS_SELECT_DEALER";
                }
				data["VIEW_DEALERS_SELECT_DEALER"] = localizationProxy.GetText(lastId);
			}

			string dataString = MiniJSON.jsonEncode(data);

            if (aView.Contains("impressions"))
            {
                string bikeName = string.Empty;
                ConfiguratorProxy config = (ConfiguratorProxy)Facade.RetrieveProxy(ConfiguratorProxy.NAME);
                if (config.CurrentModelData != null && config.CurrentModelData.ModelDetails.ProductName != null)
                {
                    bikeName = config.CurrentModelData.ModelDetails.ProductName.ToUpper();
                }

                // Replaces every {0} in the encoded JSON with the upper-cased product name, or an
                // empty string when there is none.
                dataString = dataString.Replace("{0}", bikeName);
            }

			_WebView.SendDataToWebView(dataString, "localized");
		}

        /// <summary>
        /// Sends {"CountryName": ...} from the localization proxy under currentCountry.
        /// </summary>
        private void SendCurrentCountryName()
        {
            LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;

            string currentCountry = localizationProxy.GetCurrentCountry();

            Hashtable data = new Hashtable
            {
                {"CountryName", currentCountry}
            };

            string dataString = MiniJSON.jsonEncode(data);

            _WebView.SendDataToWebView(dataString, "currentCountry");
        }
		
		/// <summary>
		/// Uses the cached feed when it is there. Otherwise it queues a caching loader request
		/// whose success handler parses the feed and sends the same overview.
		/// </summary>
		protected void SendYardBuildsData()
        {
			if (_DownloadedYardBuildsJSON == null)
            {
                Logger.Log("SendYardBuildsData");
                CachingLoaderProxy cachingLoaderProxy = Facade.RetrieveProxy(CachingLoaderProxy.NAME) as CachingLoaderProxy;
                cachingLoaderProxy.AddRequest(new FeedItemVO("yardbuilts",
                    FeedTypes.YARDBUILTS,
                    new FeedItemVO.LoadResultSuccess(OnYardBuildDataLoaded),
                    new FeedItemVO.LoadResultFailure(OnCachingDataLoadingFailed)
                    ));
                cachingLoaderProxy.StartLoading();
            }
            else
            {
                SendYardBuildsOverviewData();
            }
        }
		
		/// <summary>
		/// Parses the feed text and caches it for overview and details requests, then sends the
		/// overview.
		/// </summary>
		protected void OnYardBuildDataLoaded(string aId, FeedTypes aType, object aObj)
        {
            string theString = aObj.ToString();
            _DownloadedYardBuildsJSON = (ArrayList)MiniJSON.jsonDecode(theString, false);

            Logger.Log("Downloaded Yard Builds!");
            SendYardBuildsOverviewData();
        }
		
		/// <summary>
		/// Cuts each yard build down to _id, title and at most its first image. An empty result
		/// sends nothing.
		/// </summary>
		protected void SendYardBuildsOverviewData()
        {
            if (_DownloadedYardBuildsJSON != null)
            {
                ArrayList theListToSend = new ArrayList();
                foreach (Hashtable node in _DownloadedYardBuildsJSON)
                {
                    Hashtable itemToAdd = new Hashtable();
                    itemToAdd["_id"] = node["_id"];
                    itemToAdd["title"] = node["title"];
					itemToAdd["images"] = new ArrayList();

					if ((ArrayList) node["images"] != null && ((ArrayList) node["images"]).Count > 0)
                    {
                    	((ArrayList)itemToAdd["images"]).Add(((ArrayList)node["images"])[0]);
                    }

                    theListToSend.Add(itemToAdd);
                }

                if (theListToSend.Count > 0)
                {
                    string data = MiniJSON.jsonEncode(theListToSend);
                    _WebView.SendDataToWebView(data, "yardBuildsOverview");
                }
            }
        }
		
		/// <summary>
		/// Sends the first node whose _id matches, in full. The tracked page is "YardBuilt:" plus
		/// the id, recorded even when nothing matched.
		/// </summary>
		protected void SendYardBuildsDetailsData(string theId)
        {
            if (_DownloadedYardBuildsJSON != null)
            {
                foreach (Hashtable node in _DownloadedYardBuildsJSON)
                {
                    if (node["_id"].ToString().Equals(theId))
                    {
                        string data = MiniJSON.jsonEncode(node);
                        _WebView.SendDataToWebView(data, "yardBuildsDetails");
                        break;
                    }
                }

                string trackerId = ApplicationState.YardBuilt.ToString();
                TrackerUtil.TrackPage(trackerId + ":" + theId);
            }
        }

        /// <summary>
        /// Logs the failure and ends the loader shown by HandleRequestsData.
        /// </summary>
        protected void OnCachingDataLoadingFailed(string aMessage, FeedTypes aType)
        {
            Logger.Log("OnCachingDataLoadingFailed");
            Logger.Log(aMessage);
            ShowLoader(false);
        }
		
		/// <summary>
		/// Logs the failure and ends the loader.
		/// </summary>
		protected void OnDataLoadingFailed(string aMessage)
		{
			Logger.Log("OnDataLoadingFailed");
			Logger.Log(aMessage);
            ShowLoader(false);
		}
		
		/// <summary>
		/// Runs only after accessory data has downloaded and the current configuration has parts.
		/// Builds one code per part and sends the proxy's accessory data for those codes, or
		/// nothing if it returns null.
		/// </summary>
		protected void SendAccessoriesGalleryData()
        {
            ProductDataProxy productDataProxy = Facade.RetrieveProxy(ProductDataProxy.NAME) as ProductDataProxy;
            if (productDataProxy != null && productDataProxy.hasDownloadedAccessoryData)
            {
                ConfiguratorProxy configProxy = Facade.RetrieveProxy(ConfiguratorProxy.NAME) as ConfiguratorProxy;
                if (configProxy != null && configProxy.CurrentConfig != null && configProxy.CurrentConfig.Parts != null)
                {
                    List<string> partCodes = new List<string>();
                    foreach (PartVO part in configProxy.CurrentConfig.Parts)
                    {
                        string partCode = part.ID;
                        
                        // Parts with more than one color use the selected color's variation code.
                        // With three colors and index 1 selected, Colors[1].VariationPartCode is
                        // used instead of the part ID.
                        if (part.Colors != null && part.Colors.Count > 1)
                        {
                        	int currentColorIndex = part.GetSelectedColorIndex();
                        	partCode = part.Colors[currentColorIndex].VariationPartCode;
                        }
                        partCodes.Add(partCode);
                    }

                    string data = productDataProxy.GetAccessoryData(partCodes);
                    if (data != null)
                    {
                        _WebView.SendDataToWebView(data, "accessoriesGallery");
                    }
                }
            }
        }
	}
}
