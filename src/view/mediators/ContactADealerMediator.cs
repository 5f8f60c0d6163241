/*
 * Runs the contact-a-dealer screen. It listens for location and map-selection notifications and
 * keeps the latest coordinates, dealer list and result status. The view reads that state back
 * through the delegates attached in InstantiateComponent. When the application enters
 * Configurator/ContactADealer, it fills the view with the user's local bike configs and asks for
 * nearby dealers if a location is already known; otherwise the first LocationUpdated starts the
 * request. Downloaded dealers are parsed from JSON into a list sorted by distance. Submitting
 * sends the chosen config and dealer to WebApiProxy and shows a thank-you or a Yes/No retry
 * message box.
 */
namespace alsanex.ralleria.view.mediators
{
	using System;
	using System.Net;
	using System.Collections;
	using System.Collections.Generic;

	using UnityEngine;
	using PureMVC.Interfaces;

	using alsanex.ralleria.model;
	using alsanex.ralleria.model.enums;
	using alsanex.ralleria.model.vo;
	using alsanex.ralleria.model.param;
	using alsanex.ralleria.model.proxies;
	using alsanex.ralleria.view.components;
	using alsanex.ralleria.view.components.camera;
	
	using alsanex.ralleria.utilities.view;
	using alsanex.ralleria.utilities.net;
	using alsanex.ralleria.utilities.parsers;

	/// <summary>
	/// Dealer results are not pushed to the view. While WaitForDealerData is set, the view pulls
	/// them through the OnAskForDealerData delegate, so the fields below are the only channel for
	/// that state.
	/// </summary>
	internal class ContactADealerMediator : BaseViewMediator
	{
		public new const string NAME = "ContactADealerMediator";
		
		protected ContactADealerBehavior _View;
		
		/// <summary>
		/// Null means no request has finished since the view was entered or since a new request
		/// started. An empty list means a download, parse or location failure gave no dealers. A
		/// parsed list is ordered by ascending Distance.
		/// </summary>
		private List<ContactADealerBehavior.DEALER_DATA> dealers;
		
		/// <summary>
		/// Coordinates from the last LocationUpdated. GetNearestDealers reads them, both right away
		/// and on later entries to the view.
		/// </summary>
		private double _latitude;
		private double _longitude;
		/// <summary>
		/// OnLocationReceived sets these three flags together, and every location failure handler
		/// clears all three. HandleApplicationStateUpdated needs all of them true to request
		/// dealers again.
		/// </summary>
		private bool _locationReceived;
		private bool _locationAvailable;
		
		private bool _locationEnabled;

		/// <summary>
		/// Dealer chosen on the map screen, together with its VicinityId. It stays until the view
		/// calls OnResetMapDealerData or a DealerSelectedFromMap notification with a null body
		/// arrives.
		/// </summary>
		private DealerInfoVO _mapSelectedDealer;
		
		/// <summary>
		/// State the "close" button returns to. Null falls back to Home/Default, and it is cleared
		/// after each close, so a back state serves one close only.
		/// </summary>
		private AppStateVO _backState;
		
		/// <summary>
		/// Cleared whenever the view is hidden. As a result, the first dealer_selected event after
		/// showing the view plays no sound and later ones do.
		/// </summary>
		private bool _playSelectionSound;

		private string _selectedDealerVicinityId = string.Empty;

		/// <summary>
		/// Status the view reads through OnAskForDealerData. It is reset to pending on entering the
		/// view and at each dealer request, then set by the download or location handlers.
		/// </summary>
		private ContactADealerBehavior.DEALER_RESULT _currentDealerResult;
		
		public ContactADealerMediator() : base(NAME)
		{
			this.ComponentName = "ContactADealerView";
			this.PrefabPath = "Prefabs/Views/";
		}
		
		/// <summary>
		/// Builds a fresh array on each call: the base interests plus four location notifications
		/// and two that come from the find-dealers flow.
		/// </summary>
		public override IEnumerable<string> ListNotificationInterests
		{
			get
			{
				List<string> notifications = new List<string>(base.ListNotificationInterests);
				
				notifications.Add("LocationUpdated");
				notifications.Add("LocationNotEnabled");
				notifications.Add("LocationInitializationTimeout");
				notifications.Add("LocationNotAvailable");

				notifications.Add("DealerSelectedFromMap");
				notifications.Add("ContactADealerBackStateSet");
				
				return notifications.ToArray();
			}
		}

		public override void HandleNotification(INotification aNotification)
		{
			switch (aNotification.Name)
			{
				case "LocationUpdated":
					OnLocationReceived(aNotification);
					break;
				case "LocationNotEnabled":
					OnLocationNotEnabled();
					break;
				case "LocationInitializationTimeout":
					OnLocationInitalizationTimeout();
					break;
				case "LocationNotAvailable":
					OnLocationNotAvailable();
					break;

				case "DealerSelectedFromMap":
					// The body is cast without a type check. A null body clears both the map
					// dealer and its vicinity id.
					_mapSelectedDealer = (DealerInfoVO)aNotification.Body;
					_selectedDealerVicinityId = _mapSelectedDealer != null ? _mapSelectedDealer.VicinityId : string.Empty;
					break;

				case "ContactADealerBackStateSet":
					_backState = (AppStateVO)aNotification.Body;
					break;
					
				default:
					// Every other name, including the base class interests, goes to the base
					// handler.
					base.HandleNotification(aNotification);
					break;
			}
		}

		/// <summary>
		/// After the base class creates the GameObject, this finds the behaviour among its children
		/// and hooks the four delegates the view calls back through. Locale text is then pushed at
		/// once, so a new view gets its labels without waiting for a locale notification.
		/// </summary>
		protected override void InstantiateComponent()
		{
			base.InstantiateComponent();
			
			if (_GameObject != null)
			{
				_View = _GameObject.GetComponentInChildren<ContactADealerBehavior>();
				
				if (_View != null)
				{
					_View.OnClick = new ContactADealerBehavior.OnMenuButtonClickType(OnClickHandler);
					_View.OnAskForDealerData = new ContactADealerBehavior.OnAskForDealerDataType(OnAskForDealerData);
					_View.OnResetMapDealerData = new ContactADealerBehavior.OnResetMapDealerDataType(OnResetMapDealerData);
					_View.OnAskUserEmail = new ContactADealerBehavior.OnAskUserEmailType(OnAskUserEmail);

					HandleLocaleUpdated();
					HandleThemesUpdated();
				}
			}
		}
		
		/// <summary>
		/// Destroys the behaviour component before the base close runs. Nulling _View makes the
		/// later locale and state handlers skip all view work.
		/// </summary>
		protected override void HandleCloseView()
		{
			if (_View != null)
			{
				GameObject.Destroy(_View);
				_View = null;
			}
			
			base.HandleCloseView();	
		}
		
		/// <summary>
		/// Builds one nested Hashtable keyed by UI element name and hands it to the view in a
		/// single SetUIData call. Nothing is sent if the proxy or the view is missing.
		/// </summary>
		protected override void HandleLocaleUpdated()
		{
			LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			if (localizationProxy == null || _View == null)
			{
				return;
			}
			
			Hashtable data = new Hashtable();
			
			data["closeButton"] = new Hashtable(); 
			((Hashtable)data["closeButton"])["id"] = "close";

			data["title"] = new Hashtable();
			((Hashtable)data["title"])["label"] = localizationProxy.GetText("VIEW_CONTACT_DEALER_HEADER", "NA");

			data["defaultConfigurationSelectedText"] = new Hashtable();
			((Hashtable)data["defaultConfigurationSelectedText"])["label"] = localizationProxy.GetText("VIEW_CONTACT_DEALER_DROPDOWN_SELECT_TEXT", "NA");

			data["defaultDealerSelectedText"] = new Hashtable();
			((Hashtable)data["defaultDealerSelectedText"])["label"] = localizationProxy.GetText("VIEW_CONTACT_DEALER_DROPDOWN_SELECT_DEALER", "NA");

			data["configurationListLabel"] = new Hashtable(); 
			((Hashtable)data["configurationListLabel"])["label"] = localizationProxy.GetText("VIEW_CONTACT_DEALER_CONFIGURATION_LABEL", "NA");

			data["dealerListLabel"] = new Hashtable(); 
			((Hashtable)data["dealerListLabel"])["label"] = localizationProxy.GetText("VIEW_CONTACT_DEALER_DEALER_LABEL", "NA");

			data["dealerListFindDealerItem"] = new Hashtable(); 
			((Hashtable)data["dealerListFindDealerItem"])["leftLabel"] = localizationProxy.GetText("VIEW_CONTACT_DEALER_FIND_DEALER_ITEM_LEFT", "NA");
			((Hashtable)data["dealerListFindDealerItem"])["rightLabel"] = localizationProxy.GetText("VIEW_CONTACT_DEALER_FIND_DEALER_ITEM_RIGHT", "NA");
			((Hashtable)data["dealerListFindDealerItem"])["noGPSlabel"] = localizationProxy.GetText("VIEW_CONTACT_DEALER_FIND_DEALER_ITEM_NO_GPS", "NA");

			// The three ArrayLists under actionButtons are filled in the same order, entries 0 to
			// 2. So index n of labels, customInfo and dealerMessageTexts all come from the same
			// numbered keys.
			data["actionButtons"] = new Hashtable();
			((Hashtable)data["actionButtons"])["labels"] = new ArrayList();
			((ArrayList)((Hashtable)data["actionButtons"])["labels"]).Add(localizationProxy.GetText("VIEW_CONTACT_DEALER_ACTION_BUTTON_0", "NA"));
			((ArrayList)((Hashtable)data["actionButtons"])["labels"]).Add(localizationProxy.GetText("VIEW_CONTACT_DEALER_ACTION_BUTTON_1", "NA"));
			((ArrayList)((Hashtable)data["actionButtons"])["labels"]).Add(localizationProxy.GetText("VIEW_CONTACT_DEALER_ACTION_BUTTON_2", "NA"));

			((Hashtable)data["actionButtons"])["customInfo"] = new ArrayList();
			((ArrayList)((Hashtable)data["actionButtons"])["customInfo"]).Add(localizationProxy.GetText("VIEW_CONTACT_DEALER_ACTION_0_CUSTOM_INFO", "NA"));
			((ArrayList)((Hashtable)data["actionButtons"])["customInfo"]).Add(localizationProxy.GetText("VIEW_CONTACT_DEALER_ACTION_1_CUSTOM_INFO", "NA"));
			((ArrayList)((Hashtable)data["actionButtons"])["customInfo"]).Add(localizationProxy.GetText("VIEW_CONTACT_DEALER_ACTION_2_CUSTOM_INFO", "NA"));
			
			((Hashtable)data["actionButtons"])["dealerMessageTexts"] = new ArrayList();
			((ArrayList)((Hashtable)data["actionButtons"])["dealerMessageTexts"]).Add(localizationProxy.GetText("VIEW_CONTACT_DEALER_ACTION_0_DEALER_MESSAGE", "NA"));
			((ArrayList)((Hashtable)data["actionButtons"])["dealerMessageTexts"]).Add(localizationProxy.GetText("VIEW_CONTACT_DEALER_ACTION_1_DEALER_MESSAGE", "NA"));
			((ArrayList)((Hashtable)data["actionButtons"])["dealerMessageTexts"]).Add(localizationProxy.GetText("VIEW_CONTACT_DEALER_ACTION_2_DEALER_MESSAGE", "NA"));

			data["datePlaceholders"] = new Hashtable();
			((Hashtable)data["datePlaceholders"])["day"] = localizationProxy.GetText("VIEW_CONTACT_DEALER_DATE_INPUT_DAY", "NA");
			((Hashtable)data["datePlaceholders"])["month"] = localizationProxy.GetText("VIEW_CONTACT_DEALER_DATE_INPUT_MONTH", "NA");
			((Hashtable)data["datePlaceholders"])["year"] = localizationProxy.GetText("VIEW_CONTACT_DEALER_DATE_INPUT_YEAR", "NA");

			data["submitButton"] = new Hashtable();
			((Hashtable)data["submitButton"])["id"] = "submit";
			((Hashtable)data["submitButton"])["label"] = localizationProxy.GetText("BTN_SUBMIT", "NA");

			if (_View != null)
			{
				_View.SetUIData(data);
			}
		}

		protected override void HandleThemesUpdated()
		{
		}

		/// <summary>
		/// One handler covers both entering and leaving. ShowView runs first, and IsActive
		/// afterwards chooses the branch, so a state other than Configurator/ContactADealer lands
		/// in the else branch.
		/// </summary>
		protected override void HandleApplicationStateUpdated(AppStateVO aState)
		{
			bool shouldShowView = aState.State == ApplicationState.Configurator && aState.SubState == ApplicationSubState.ContactADealer;
			ShowView(shouldShowView);
			
			if (IsActive)
			{
				List<ContactADealerBehavior.BIKE_CONFIG_DATA> configs = new List<ContactADealerBehavior.BIKE_CONFIG_DATA>();

				UserProfileProxy userProfileProxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
				ConfiguratorProxy configuratorProxy = Facade.RetrieveProxy(ConfiguratorProxy.NAME) as ConfiguratorProxy;
				
				// Stays -1 if a proxy is missing or no local config matches CurrentConfig, and
				// then the view is told to select position 0. For example, with three configs
				// where the second matches the current config's index, modelIndex becomes 1.
				int modelIndex = -1;
				if (userProfileProxy != null && configuratorProxy != null)
				{
					List<ModelConfigVO> localConfigs = userProfileProxy.GetLocalConfigs();
					
					for (int i = 0; i < localConfigs.Count; i++)
					{
						ModelConfigVO configVO = localConfigs[i];
						
						// An empty or null ModelName falls back to the default bike name for that
						// config index.
						string configName = string.IsNullOrEmpty(configVO.ModelName) ? userProfileProxy.GetDefaultBikeName(configVO.index) : configVO.ModelName;
						string imageScreenshot = userProfileProxy.GetFileForCompareScreenshot(configVO.index, configVO.index);
						// The logo path is built from the model code, so a code of X gives
						// BikeImages/Logo_X.
						string logoImage = "BikeImages/Logo_" + configVO.ModelData.Code;

						configs.Add(new ContactADealerBehavior.BIKE_CONFIG_DATA(configVO.index, configVO.Id, configName, configVO.ModelData.Code, imageScreenshot, logoImage));
						
						// Records the list position i, not configVO.index. PopulateConfigs expects
						// a position in configs.
						if (configuratorProxy.CurrentConfig != null && configVO.index == configuratorProxy.CurrentConfig.index)
						{
							modelIndex = i;
						}
					}
				}
				
				if (_View != null)
				{
					// Dropping the old list and setting WaitForDealerData makes the view wait for
					// a fresh result instead of reusing the previous one.
					this.dealers = null;
					_View.WaitForDealerData = true;
					_View.PopulateConfigs(configs, modelIndex == -1 ? 0 : modelIndex);
				}
				
				// If the location is not yet known, the result stays pending. It changes when a
				// location notification either starts GetNearestDealers or sets a failure result.
				this._currentDealerResult = ContactADealerBehavior.DEALER_RESULT.RESULT_PENDING;
				if (_locationEnabled && _locationAvailable && _locationReceived)
				{
					Debug.Log("Location available : " + _latitude + " " + _longitude);
					GetNearestDealers();
				}

				CameraMotionController motionController = Camera.main.GetComponent<CameraMotionController>();
				if (motionController) { motionController.enabled = false; }
			}
			else
			{
				// Leaving the view rearms the silent first dealer selection and stops the view
				// from waiting for dealer data.
				this._playSelectionSound = false;
				if (_View != null)
				{
					_View.WaitForDealerData = false;
				}
			}
		}

		protected override void HandleScreenSizeUpdated()
		{
			base.HandleScreenSizeUpdated();
		}

		/// <summary>
		/// Dispatches button and selection ids sent by the view. Ids not listed here are ignored.
		/// </summary>
		protected void OnClickHandler(string aID)
		{
			switch (aID)
			{
				case "close":
					this.SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_GENERIC", false));
						
					// With no back state set by ContactADealerBackStateSet, closing returns to
					// Home/Default.
					if (this._backState == null)
					{
						this._backState = new AppStateVO(ApplicationState.Home, ApplicationSubState.Default);
					}
					this.SendNotification("ReqApplicationStateChange", this._backState);
					this._backState = null;
					break;
					
				case "submit":
					this.SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_GENERIC", false));
					
					if (_View != null)
					{
						ContactADealerBehavior.BIKE_CONFIG_DATA bikeConfig = null;
						ContactADealerBehavior.DEALER_DATA dealerData = null;
						ContactADealerBehavior.CONTACT_ACTION contactAction = ContactADealerBehavior.CONTACT_ACTION.ACTION_NONE;
						string customInfo = string.Empty;
						
						_View.GetData(out bikeConfig, out dealerData, out contactAction, out customInfo);
						
						UserProfileProxy userProfileProxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
						// The chosen dealer is stored as last used before the send is attempted.
						// The next OnAskForDealerData call returns it as lastUsedDealerData.
						if (userProfileProxy != null && dealerData != null)
						{
							userProfileProxy.SetLastUsedDealer(new DealerInfoVO(dealerData.VicinityId, dealerData.Name, dealerData.Address, dealerData.City, dealerData.Distance));
						}
						
						SendDealerMessage(bikeConfig, dealerData, customInfo);
					}
					break;
					
				case "find_dealer":
					TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_CONTACT_DEALER, "findDealer", 0);
						
					this.SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_GENERIC", false));
					
					// Tells the find-dealers screen to come back here, then switches state. The
					// map choice returns through DealerSelectedFromMap.
					this.SendNotification("FindDealersBackStateSet", new AppStateVO(ApplicationState.Configurator, ApplicationSubState.ContactADealer));
					this.SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.FindDealers, ApplicationSubState.SelectDealer));
					break;
				
				case "action_selected":
					// Play a sound...
					PlayGenericButtonSound(false);
					break;
					
				// The first selection after the view opens is silent, and each one after it plays
				// the generic sound.
				case "dealer_selected":
					// Play a sound...
					if (_playSelectionSound) { PlayGenericButtonSound(false); }
					this._playSelectionSound = true;
					break;
					
				case "config_selected":
					// Play a sound...
					PlayGenericButtonSound(false);
					break;
			}
		}

		/// <summary>
		/// Sends only when WebApiProxy, a non-empty config id and a dealer with a vicinity id are
		/// all present. Otherwise it returns without showing loading or any message. The
		/// "SendDealerMessage" loading key opened here is closed by ContactDealerSuccess or
		/// ContactDealerError.
		/// </summary>
		private void SendDealerMessage(ContactADealerBehavior.BIKE_CONFIG_DATA configData, ContactADealerBehavior.DEALER_DATA dealerData, string customInfo)
		{
			// A null config gives an empty id, which blocks the send below.
			string bikeConfigID = configData != null ? configData.Id.ToString() : string.Empty;
			
			WebApiProxy webApiProxy = (WebApiProxy)Facade.RetrieveProxy(WebApiProxy.NAME);
			if (webApiProxy != null && !string.IsNullOrEmpty(bikeConfigID) && dealerData != null && !string.IsNullOrEmpty(dealerData.VicinityId))
			{
				TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_CONTACT_DEALER, "sendToDealer", 0);
					
				this.SendNotification("LoadingStart", "SendDealerMessage");
				this.SendNotification("LoadingProgressInfo", new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.CONTACT_A_DEALER, 0, false, null, null));
				
				Debug.Log("Send message to dealer " + dealerData.Name + "(" + dealerData.VicinityId + ") for bike " + bikeConfigID);
				webApiProxy.bikeConfigurationsEmailDealer(bikeConfigID, dealerData.VicinityId, customInfo, new Func<UploadValuesCompletedEventArgs, System.Object>(OnContactADealerFormSubmittedSuccess), new Func<UploadValuesCompletedEventArgs, System.Object>(OnContactADealerFormSubmittedError));
			}
		}
		
		/// <summary>
		/// Starts the dealer download for the stored coordinates under the "GetDealers" loading
		/// key, which DownloadDealersSuccess or DownloadDealersError later finish. Without a
		/// LocalizationProxy it returns early and leaves the result unchanged.
		/// </summary>
		private void GetNearestDealers()
		{
			LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			if (localizationProxy == null)
			{
				return;
			}
			
			double latitude = _latitude;
			double longitude = _longitude;
			
			this.SendNotification("LoadingStart", "GetDealers");
			this.SendNotification("LoadingProgressInfo", new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.DOWNLOAD_DEALERS, 0, false, null, null));
			
			// Reset before the request, so the view sees a null list and a pending status until a
			// callback arrives.
			dealers = null;
			_currentDealerResult = ContactADealerBehavior.DEALER_RESULT.RESULT_PENDING;

			APIService apiService = new APIService();
			apiService.CountryID = localizationProxy.CurrentPublicationID;
			apiService.GetDealers(localizationProxy.GetCurrentCountryCode(), 
				localizationProxy.DealerService, 
				latitude, 
				longitude, 
				new APIService.DownloadThread.onDownloadComplete(OnDealersDownloadComplete), 
				new APIService.DownloadThread.onDownloadError(OnDealersDownloadError));
		}
		
		/// <summary>
		/// Pull callback for the view. It copies the current state into the out parameters. The
		/// dealer list may be null (still waiting), empty (failure or no results) or sorted by
		/// distance.
		/// </summary>
		private void OnAskForDealerData(out ContactADealerBehavior.DEALER_RESULT result, out List<ContactADealerBehavior.DEALER_DATA> dealerData, out ContactADealerBehavior.DEALER_DATA lastUsedDealerData, out string selectedDealerVicinityId, out DealerInfoVO mapSelectedDealer)
		{
			result = this._currentDealerResult;
			dealerData = this.dealers;
			
			lastUsedDealerData = null;
			UserProfileProxy userProfileProxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
			if (userProfileProxy != null && userProfileProxy.UserSettings.LastUsedDealer != null)
			{
				// The last used dealer gets index -1, which keeps it apart from downloaded entries
				// numbered from 0.
				lastUsedDealerData = new ContactADealerBehavior.DEALER_DATA(-1, userProfileProxy.UserSettings.LastUsedDealer.VicinityId, userProfileProxy.UserSettings.LastUsedDealer.Name, userProfileProxy.UserSettings.LastUsedDealer.Address, userProfileProxy.UserSettings.LastUsedDealer.City, userProfileProxy.UserSettings.LastUsedDealer.Distance);
			}

			selectedDealerVicinityId = this._selectedDealerVicinityId;
			mapSelectedDealer = this._mapSelectedDealer;
		}

		/// <summary>
		/// Clears the map selection, so later OnAskForDealerData calls no longer report it.
		/// </summary>
		private void OnResetMapDealerData()
		{
			this._selectedDealerVicinityId = string.Empty;
			this._mapSelectedDealer = null;
		}
		
		/// <summary>
		/// Returns an empty string when WebApiProxy is missing.
		/// </summary>
		private void OnAskUserEmail(out string userEmail)
		{
			userEmail = string.Empty;
			
			WebApiProxy webApiProxy = Facade.RetrieveProxy(WebApiProxy.NAME) as WebApiProxy;
			if (webApiProxy != null)
			{
				userEmail = webApiProxy.getEmail();
			}	
		}
		
		/// <summary>
		/// Parses a JSON object with a "Results" array of dealer objects. Missing fields default to
		/// empty strings and zero distance.
		/// </summary>
		private void OnDealersDownloadComplete(string data)
		{
			dealers = new List<ContactADealerBehavior.DEALER_DATA>();
			dealers.Clear();
			
			// A null or empty response still ends in DownloadDealersSuccess, so the view gets
			// RESULT_OK with an empty list.
			if ((data != null) && (data != ""))
			{
				// Parse JSON string in data and populate list of dealers
				Hashtable rawData = (Hashtable)MiniJSON.jsonDecode(data, false);
				if (rawData != null)
				{
					if (rawData.ContainsKey("Results"))
					{
						ArrayList results = (ArrayList)rawData["Results"];
						if (results != null)
						{
							int count = 0;
							foreach (Hashtable dealer in results)
							{
								string vicinityID = "";
								string dealerName = "";
								string dealerAddress = "";
								string dealerCity = "";
								float dealerDistance = 0.0f;
								
								if (dealer.ContainsKey("VicinityId"))
								{
									vicinityID = (string)dealer["VicinityId"];
								}
								
								if (dealer.ContainsKey("Name"))
								{
									dealerName = (string)dealer["Name"];
								}
								
								if (dealer.ContainsKey("Address"))
								{
									dealerAddress = (string)dealer["Address"];
								}
								
								if (dealer.ContainsKey("City"))
								{
									dealerCity = (string)dealer["City"];
								}
								
								if (dealer.ContainsKey("Distance"))
								{
									dealerDistance = (float)dealer["Distance"];
								}
								
								// count is the entry's position in the server response, not its
								// place in the sorted list.
								ContactADealerBehavior.DEALER_DATA dealerData = new ContactADealerBehavior.DEALER_DATA(count, vicinityID, dealerName, dealerAddress, dealerCity, dealerDistance);
								if (dealers.Count == 0)
								{
									// The first dealer is added...
									dealers.Add(dealerData);
								}
								else
								{
									// Insertion sort on Distance: each new entry goes before the
									// first entry with a larger distance. Distances 5, 2, 7, 2
									// give [5], then [2,5], then [2,5,7], then [2,2,5,7]. Equal
									// distances keep response order.
									int index = -1;
										
									for (int i = 0; i < dealers.Count; i++)
									{
										if (dealerData.Distance < dealers[i].Distance)
										{
											index = i;
											break;
										}
									}
										
									if (index == -1)
									{
										// The distance is the major one... Let's add it into the last position...
										dealers.Add(dealerData);
									}
									else
									{
										// It's not the one with the major distance so let's put it into the right position...
										dealers.Insert(index, dealerData);
									}
								}

								count++;
							}
						}
					}
				}
			}

			Debug.Log(dealers.Count + " dealers downloaded");
			
			// RESULT_OK is set inside the coroutine, not here. Until the coroutine runs, the view
			// still reads pending even though the list is filled.
			ApplicationProxy applicationProxy = (ApplicationProxy)Facade.RetrieveProxy(ApplicationProxy.NAME);
			applicationProxy.StartCoroutine(() => DownloadDealersSuccess());
		}

		/// <summary>
		/// On error the status is set right away, and the coroutine only closes the "GetDealers"
		/// loading indicator.
		/// </summary>
		private void OnDealersDownloadError(string error)
		{
			dealers = new List<ContactADealerBehavior.DEALER_DATA>();
			dealers.Clear();
			
			_currentDealerResult = ContactADealerBehavior.DEALER_RESULT.RESULT_ERROR;
				
			ApplicationProxy applicationProxy = (ApplicationProxy)Facade.RetrieveProxy(ApplicationProxy.NAME);
			applicationProxy.StartCoroutine(() => DownloadDealersError());

			Debug.Log("Error in request to download dealers list.\n" + error);
		}
		
		/// <summary>
		/// Each location failure handler leaves an empty list and a failure status for the view. It
		/// also clears all three location flags, so dealers are not requested again until a new
		/// LocationUpdated arrives.
		/// </summary>
		private void OnLocationNotEnabled()
		{
			dealers = new List<ContactADealerBehavior.DEALER_DATA>();
			dealers.Clear();
			
			Debug.Log("LOCATION_NOT_ENABLED");
			
			this._currentDealerResult = ContactADealerBehavior.DEALER_RESULT.RESULT_NO_GPS;
			
			_locationEnabled = false;
			_locationReceived = false;
			_locationAvailable = false;
		}
		
		/// <summary>
		/// Timeout and not-available both map to RESULT_NO_LOCATION. Only not-enabled maps to
		/// RESULT_NO_GPS.
		/// </summary>
		private void OnLocationInitalizationTimeout()
		{
			dealers = new List<ContactADealerBehavior.DEALER_DATA>();
			dealers.Clear();
			
			Debug.Log("LOCATION_INITIALIZATION_TIMEOUT");
			
			this._currentDealerResult = ContactADealerBehavior.DEALER_RESULT.RESULT_NO_LOCATION;
			
			_locationEnabled = false;
			_locationReceived = false;
			_locationAvailable = false;
		}

		private void OnLocationNotAvailable()
		{
			dealers = new List<ContactADealerBehavior.DEALER_DATA>();
			dealers.Clear();
			
			Debug.Log("LOCATION_NOT_AVAILABLE");
			
			_currentDealerResult = ContactADealerBehavior.DEALER_RESULT.RESULT_NO_LOCATION;
			
			_locationEnabled = false;
			_locationReceived = false;
			_locationAvailable = false;
			
			TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_CONTACT_DEALER, "noLocation", 0);
		}
		
		/// <summary>
		/// The coordinates are stored before the request, so GetNearestDealers reads the new
		/// values. Only the first update after a reset of the flags starts a request, even when the
		/// view is hidden. Later updates only refresh the coordinates for the next entry.
		/// </summary>
		private void OnLocationReceived(INotification aNotification)
		{
			LocationVO locationVO = (LocationVO)aNotification.Body;
			
			_latitude = locationVO.Latitude;
			_longitude = locationVO.Longitude;

			Debug.Log("LOCATION_UPDATED : " + _latitude + " " + _longitude);
			
			if (!_locationReceived)
			{				
				GetNearestDealers();
			}
			
			_locationReceived = true;	
			_locationAvailable = true;
			_locationEnabled = true;
			
			TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_CONTACT_DEALER, "locationFound", 0);
		}
		
		/// <summary>
		/// A single-step coroutine: it marks the result OK and closes the "GetDealers" loading
		/// indicator.
		/// </summary>
		private IEnumerator DownloadDealersSuccess()
		{
			this._currentDealerResult = ContactADealerBehavior.DEALER_RESULT.RESULT_OK;
			this.SendNotification("LoadingFinish", "GetDealers");
			yield return null;
		}

		private IEnumerator DownloadDealersError()
		{
			this.SendNotification("LoadingFinish", "GetDealers");
			yield return null;
		}
		
		/// <summary>
		/// Success callback passed to bikeConfigurationsEmailDealer. The event args are not read.
		/// The follow-up is handed to ApplicationProxy.StartCoroutine instead of running inside the
		/// callback.
		/// </summary>
		public System.Object OnContactADealerFormSubmittedSuccess(UploadValuesCompletedEventArgs e)
		{
			Debug.Log("Contact a dealer SUCCESS");
			ApplicationProxy applicationProxy = (ApplicationProxy)Facade.RetrieveProxy(ApplicationProxy.NAME);
			applicationProxy.StartCoroutine(() => ContactDealerSuccess());

			return null;
		}
		
		/// <summary>
		/// Error callback for the same request. It also ignores the event args and hands
		/// ContactDealerError to a coroutine.
		/// </summary>
		public System.Object OnContactADealerFormSubmittedError(UploadValuesCompletedEventArgs e)
		{
			Debug.Log("Contact a dealer ERROR");
			ApplicationProxy applicationProxy = (ApplicationProxy)Facade.RetrieveProxy(ApplicationProxy.NAME);
			applicationProxy.StartCoroutine(() => ContactDealerError());
			
			return null;
		}
		
		/// <summary>
		/// Closes the send loading indicator and shows an OK-only thank-you box with no callback.
		/// The event is tracked even when no LocalizationProxy is found and no box is shown.
		/// </summary>
		private IEnumerator ContactDealerSuccess()
		{
			this.SendNotification("LoadingFinish", "SendDealerMessage");

			LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			if (localizationProxy != null)
			{
				MessageBoxParams msgboxParams = new MessageBoxParams();
				msgboxParams.Header = localizationProxy.GetText("VIEW_CONTACT_DEALER_THANKS_MESSAGE", "NA");
				msgboxParams.Body = localizationProxy.GetText("VIEW_CONTACT_DEALER_THANKS_MESSAGE_BODY", "NA");
				msgboxParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
				msgboxParams.ResizeByTextSize = true;
				msgboxParams.Callback = null;
				
				this.SendNotification("ShowMessageBox", msgboxParams);
			}
			
			TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_CONTACT_DEALER, "success", 0);
			
			yield return null;
		}
		
		/// <summary>
		/// Shows a Yes/No box whose YES button is labelled back-home and whose NO button is
		/// labelled back-to-dealer-map. OnContactDealerErrorPopupResult handles the choice.
		/// </summary>
		private IEnumerator ContactDealerError()
		{
			this.SendNotification("LoadingFinish", "SendDealerMessage");

			LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			if (localizationProxy != null)
			{
				MessageBoxParams msgboxParams = new MessageBoxParams();
				msgboxParams.Header = localizationProxy.GetText("VIEW_CONTACT_DEALER_NOTSENT_MESSAGE", "NA");
				msgboxParams.Body = localizationProxy.GetText("VIEW_CONTACT_DEALER_NOTSENT_MESSAGE_BODY", "NA");
				msgboxParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
				msgboxParams.ResizeByTextSize = true;
				msgboxParams.Callback = OnContactDealerErrorPopupResult;
				msgboxParams.ButtonLabels = new Dictionary<uint, string>();
				msgboxParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText("VIEW_CONTACT_DEALER_BACK_HOME", "NA"));
				msgboxParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText("VIEW_CONTACT_DEALER_BACK_DEALER_MAP", "NA"));
				
				this.SendNotification("ShowMessageBox", msgboxParams);
			}
			
			TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_CONTACT_DEALER, "error", 0);
			
			yield return null;
		}
		
		/// <summary>
		/// YES tracks a cancel and goes to Home/Default. NO leaves the user on this screen, and any
		/// other code is ignored.
		/// </summary>
		private void OnContactDealerErrorPopupResult(string id, uint code)
		{
			switch (code)
			{
				case MessageBoxBehavior.RESULT_YES:
					TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_CONTACT_DEALER, "cancel", 0);
					
					this.SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.Home, ApplicationSubState.Default));
					break;
					
				case MessageBoxBehavior.RESULT_NO:
					// Do nothing
					break;
			}
		}
	}
}
