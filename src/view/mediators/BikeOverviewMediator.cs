/*
 * Drives the bike overview screen: it loads its view, wires the view's click and rename callbacks
 * to this mediator, and reacts to PureMVC notifications. The garage slot index arrives through
 * "BikeGarageSelect" and should be set before the state switches to BikeOverview, because entering
 * that state loads the slot's saved configuration, or the configurator's current one, and pushes
 * it to the view. Button ids from the view are routed through OnClickHandler, which mostly sends
 * sound, back-state and state-change notifications. Deletion and login prompts come back through
 * the two message-box result callbacks. The dealer lookup is asynchronous and finishes in
 * coroutines started on ApplicationProxy.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using PureMVC.Interfaces;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.utilities.parsers;
using UnityEngine;
using alsanex.ralleria.view.components.camera;
using alsanex.ralleria.view.components.ui;
using alsanex.ralleria.model.param;
using alsanex.ralleria.view.components;

namespace alsanex.ralleria.view.mediators
{
    class BikeOverviewMediator : BaseViewMediator
    {
        /// <summary>
        /// `new` hides the base NAME, so this mediator is registered under its own name.
        /// </summary>
        public new const string NAME = "BikeOverviewMediator";

        /// <summary>
        /// View component taken from the instantiated prefab. It stays null until
        /// InstantiateComponent finds it, so every handler that touches the view checks it first.
        /// </summary>
        protected BikeOverviewBehavior _BikeOverview;

        /// <summary>
        /// Garage slot shown on this screen. It is 0 until a "BikeGarageSelect" arrives, and it is
        /// used for loading, renaming, deleting, sharing and comparing.
        /// </summary>
        private int _slotIndex;
        
        /// <summary>
        /// Dealer details written by OnDownloadDealerInfoCompleted and read later by the
        /// DownloadDealerSuccess coroutine, which sends them on.
        /// </summary>
        private alsanex.ralleria.view.components.ContactADealerBehavior.DEALER_DATA _dealerData;

        /// <summary>
        /// Becomes true once a "BikeTransfered" notification arrives; nothing in this class sets it
        /// back to false.
        /// </summary>
        private bool _isTransferedBike;

        public BikeOverviewMediator()
            : base(NAME)
        {
            // Name and folder of the view prefab, fixed here for the base mediator to use when it
            // builds the view.
            ComponentName = "BikeOverviewView";
            PrefabPath = "Prefabs/Views/";
        }

        protected override void InstantiateComponent()
        {
            // The base call creates _GameObject, so it must run before the component lookup below.
            base.InstantiateComponent();

            if (_GameObject != null)
            {
                // Searches the object and its children; the result is null if no
                // BikeOverviewBehavior is present.
                _BikeOverview = _GameObject.GetComponentInChildren<BikeOverviewBehavior>();

                if (_BikeOverview != null)
                {
                    // From here on, buttons report back as id strings, and the name field reports
                    // edits, to this mediator.
                    _BikeOverview.OnClick = OnClickHandler;
                    _BikeOverview.OnBikeNameEdited = OnBikeNameEdited;
                }

                // Fills the labels at once, so the view does not wait for a locale notification to
                // show its text.
                HandleLocaleUpdated();
                HandleThemesUpdated();
            }
        }

        public override IEnumerable<string> ListNotificationInterests
        {
            get
            {
                // Copies the base interests and appends two of this class's own, so the base still
                // receives everything it asked for.
                return new List<string>(base.ListNotificationInterests)
				{
		            "BikeGarageSelect",
					"BikeTransfered"
				};
            }
        }

        public override void HandleNotification(INotification aNotification)
        {
            switch (aNotification.Name)
            {
                case "BikeGarageSelect":
                    // Unboxes the body; a body that is not an int throws InvalidCastException.
                    _slotIndex = (int)aNotification.Body;
                    break;

				case "BikeTransfered":
					_isTransferedBike = true;
					break;
						
                default:
                    // Every other notification, including those the base registered for, goes to
                    // the base handler.
                    base.HandleNotification(aNotification);
                    break;
            }
        }

        protected override void HandleLocaleUpdated()
        {
            base.HandleLocaleUpdated();

            // The view may not exist yet; InstantiateComponent calls this method again once the
            // lookup is done.
            if (_BikeOverview == null)
            {
                return;
            }

            LocalizationProxy proxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;

			if(proxy == null)
				return;
            
            // Builds one Hashtable per UI element: "id" is the string the view sends back on click
            // and must match a case label in OnClickHandler, such as "generate_transfer_code", and
            // "label" is localized text. The close button gets an id only; the configured-by label
            // gets text only.
            System.Collections.Hashtable data = new System.Collections.Hashtable();

            data["closeButton"] = new System.Collections.Hashtable();
            ((System.Collections.Hashtable)data["closeButton"])["id"] = "close";

            data["shareButton"] = new System.Collections.Hashtable();
            ((System.Collections.Hashtable)data["shareButton"])["id"] = "share";
            ((System.Collections.Hashtable)data["shareButton"])["label"] = proxy.GetText("BIKE_OVERVIEW_SHARE", "NA");

            data["editButton"] = new System.Collections.Hashtable();
            ((System.Collections.Hashtable)data["editButton"])["id"] = "edit";
            ((System.Collections.Hashtable)data["editButton"])["label"] = proxy.GetText("BIKE_OVERVIEW_EDIT", "NA");

            data["compareButton"] = new System.Collections.Hashtable();
            ((System.Collections.Hashtable)data["compareButton"])["id"] = "compare";
            ((System.Collections.Hashtable)data["compareButton"])["label"] = proxy.GetText("BIKE_OVERVIEW_COMPARE", "NA");

            data["generateTransferCodeButton"] = new System.Collections.Hashtable();
            ((System.Collections.Hashtable)data["generateTransferCodeButton"])["id"] = "generate_transfer_code";
            ((System.Collections.Hashtable)data["generateTransferCodeButton"])["label"] = proxy.GetText("IN_STORE_CTA_BUTTONS_GENERATE_TRANSFER_CODE", "NA");

            data["deleteButton"] = new System.Collections.Hashtable();
            ((System.Collections.Hashtable)data["deleteButton"])["id"] = "delete";
            ((System.Collections.Hashtable)data["deleteButton"])["label"] = proxy.GetText("BIKE_OVERVIEW_DELETE", "NA");

            data["findDealerButton"] = new System.Collections.Hashtable();
            ((System.Collections.Hashtable)data["findDealerButton"])["id"] = "find_dealer";
            ((System.Collections.Hashtable)data["findDealerButton"])["label"] = proxy.GetText("AFTER_CONFIGURATOR_FIND_DEALER", "NA");

            data["contactYourDealer"] = new System.Collections.Hashtable();
            ((System.Collections.Hashtable)data["contactYourDealer"])["id"] = "contact_your_dealer";
            ((System.Collections.Hashtable)data["contactYourDealer"])["label"] = proxy.GetText("BIKE_OVERVIEW_CONTACT_YOUR_DEALER", "NA");

            data["configuredByLabel"] = new System.Collections.Hashtable();
            ((System.Collections.Hashtable)data["configuredByLabel"])["label"] = proxy.GetText("BIKE_OVERVIEW_CONFIGURED_BY", "NA");

            // The whole table reaches the view in a single call.
            _BikeOverview.SetUIData(data);
        }

        protected override void HandleThemesUpdated()
        {
            // Adds nothing beyond the base behaviour.
            base.HandleThemesUpdated();
        }

        protected override void HandleApplicationStateUpdated(AppStateVO aState)
        {
            // Runs on every state change: the view is shown only for BikeOverview, and the loading
            // below runs only while it exists and is active.
            ShowView(aState.State == ApplicationState.BikeOverview);

            if (_BikeOverview != null && IsActive)
            {
                UserProfileProxy proxy = Facade.RetrieveProxy("UserProfileProxy") as UserProfileProxy;

                // Prefers the configuration saved for the selected slot and falls back to the
                // configurator's current one when the slot gives null.
                ModelConfigVO config = proxy.LoadConfigurationFromFile(_slotIndex);

                if (config == null)
                {
                    ConfiguratorProxy configProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");

                    if (configProxy != null)
                    {
                        config = configProxy.CurrentConfig;
                    }
                }

                // With no configuration at all, the view stays visible but is not filled.
                if (config == null)
                {
                    return;
                }

                // Sends the dealer flag and dealer name to the view. Then ConfigRequestLoad hands
                // the same configuration on to the rest of the app.
                _BikeOverview.UpdateUI(config.IsDealerConfig, config.DealerInfo.Name);
                SendNotification("ConfigRequestLoad", config);

                // Runs after the load request, with the same slot index.
                _BikeOverview.InitializeBikeOverview(_slotIndex);

                // A missing component yields null, which the Unity object bool check treats as
                // false, so the enabling is skipped.
                CameraMotionController controller = Camera.main.GetComponent<CameraMotionController>();

                if (controller)
                {
                    controller.enabled = true;
                }
            }
        }

        /// <summary>
        /// Rename callback from the view. It saves the new name locally first and then uploads the
        /// configuration.
        /// </summary>
        protected void OnBikeNameEdited(string bikeName)
        {
            if (bikeName == null)
            {
                return;
            }

            UserProfileProxy proxy = Facade.RetrieveProxy("UserProfileProxy") as UserProfileProxy;
            
            bool found = false;
            
            // Compares the raw text with the stored name before trimming. For example, stored
            // "Trail" and typed "Trail " are not equal, so the name is trimmed back to "Trail" and
            // saved again.
            string oldName = proxy.GetBikeName(_slotIndex, ref found);
            
            if (oldName == bikeName)
            {
                return;
            }
            
            bikeName = bikeName.Trim();

            // Whitespace-only input such as "   " trims to length 0 and is ignored.
            if (proxy != null && bikeName != null && bikeName.Length > 0)
            {
                // Reloads the slot from file, so only the name differs from what is saved.
                ModelConfigVO config = proxy.LoadConfigurationFromFile(_slotIndex);

                if (config == null)
                {
                    return;
                }
                
                config.ModelName = bikeName;
                // Marks the configuration as changed before it is written back to the same slot.
                config.IsChanged = true;
                proxy.SaveConfiguration(config, _slotIndex, true);

                WebApiProxy webProxy = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;

                if (webProxy != null)
                {
                    // Uploads the JSON of the renamed configuration for the same slot.
                    webProxy.saveBikeConfiguration(_slotIndex, proxy.ModelConfigToJSON(config, false), 0, null);
                }
            }
        }

        /// <summary>
        /// Result of the delete confirmation. Only Yes acts; Close, No and unknown codes do
        /// nothing.
        /// </summary>
        private void OnDeleteMessageBoxResult(string id, uint code)
        {
            switch (code)
            {
                case MessageBoxBehavior.RESULT_CLOSE:

                    break;

                case MessageBoxBehavior.RESULT_NO:
                    break;

                case MessageBoxBehavior.RESULT_YES:


                    WebApiProxy apiProxy = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;

                    if (apiProxy != null)
                    {
                        // The delete request names MyGarage as the state to return to, uses the
                        // GARAGE save action and sets DeleteConfig, then is sent with the current
                        // slot index.
                        SaveConfigurationParams param = new SaveConfigurationParams(null, new AppStateVO(ApplicationState.MyGarage, ApplicationSubState.Default), null, SaveConfigurationParams.SAVE_ACTION.GARAGE);

                        param.DeleteConfig = true;

                        apiProxy.deleteBikeConfiguration(_slotIndex, param);
                    }

                    // Recorded whenever Yes is chosen, whether or not the web proxy was found.
                    TrackerUtil.TrackEvent(TrackerUtil.CAT_BIKE, TrackerUtil.ACTION_DELETE, null, 0f);
					
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Result of the login prompts. Yes requests the Login state carrying MyGarage as its
        /// NextState; the other codes leave the user on this screen.
        /// </summary>
        private void OnContactDealerMessageBoxResult(string id, uint code)
        {
            switch (code)
            {
                case MessageBoxBehavior.RESULT_CLOSE:

                    break;

                case MessageBoxBehavior.RESULT_NO:
                    break;

                case MessageBoxBehavior.RESULT_YES:

                    AppStateVO state = new AppStateVO(ApplicationState.Login, ApplicationSubState.Default);

                    state.NextState = new AppStateVO(ApplicationState.MyGarage, ApplicationSubState.Default);

                    SendNotification("ReqApplicationStateChange", state);

                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Routes view clicks by id. The user profile proxy is fetched once for all cases, and the
        /// generic button sound is played with true before any case runs.
        /// </summary>
        protected void OnClickHandler(string aID)
        {
            UserProfileProxy userProfileProxy = Facade.RetrieveProxy("UserProfileProxy") as UserProfileProxy;

            PlayGenericButtonSound(true);

            switch (aID)
            {
                case "close":
                    {
                        // Close, contact_your_dealer and the initial call each play the generic
                        // sound; close and contact_your_dealer play it again with false.
                        PlayGenericButtonSound(false);

                        SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.MyGarage, ApplicationSubState.Default));

                        break;
                    }

                case "find_dealer":
                    {
                        // find_dealer reads the publication ID from the profile, so it stops when
                        // that proxy is absent.
                        if (userProfileProxy == null)
                        {
                            return;
                        }

                        SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_GENERIC", false));

                        // The publication ID stays "114" when no user settings exist.
                        string publicationID = "114";

                        if (userProfileProxy.UserSettings != null)
                        {
                            publicationID = userProfileProxy.UserSettings.PublicationID;
                        }

                        // Logged in with another ID: both back states point to this screen, and
                        // the configuration is saved with Configurator/ContactADealer as the state
                        // that follows. Logged out with "114": the "114" check comes first, so the
                        // OK box is shown, not the login prompt.
                        if (MessageUtility.IsLoggedIn() && publicationID != "114")
                        {
                            SendNotification("FindDealersBackStateSet", new AppStateVO(ApplicationState.BikeOverview, ApplicationSubState.Default));
                            SendNotification("ContactADealerBackStateSet", new AppStateVO(ApplicationState.BikeOverview, ApplicationSubState.Default));

                            SendNotification("ConfigRequestSave", new SaveConfigurationParams(null, new AppStateVO(ApplicationState.Configurator, ApplicationSubState.ContactADealer), null, SaveConfigurationParams.SAVE_ACTION.GARAGE));
                        }
                        else
                        {
                            if (publicationID == "114")
                            {
                                LocalizationProxy localizationProxy1 = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;

                                if (localizationProxy1 == null)
                                {
                                    return;
                                }

                                alsanex.ralleria.model.param.MessageBoxParams param1 = new alsanex.ralleria.model.param.MessageBoxParams();
                                param1.Body = localizationProxy1.GetText("CONTACT_DEALER_INTERNATIONAL_SETTING", "NA");
                                param1.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
                                param1.ResizeByTextSize = true;
                                // No callback, so the OK button only closes the box.
                                param1.Callback = null;

                                SendNotification("ShowMessageBox", param1);
                            }
                            else
                            {
                                // Reached only when the ID is not "114" and the user is logged
                                // out; Yes in the prompt leads to login.
                                if (!MessageUtility.IsLoggedIn())
                                {
                                    LocalizationProxy localizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;

                                    if (localizationProxy == null)
                                    {
                                        return;
                                    }

                                    alsanex.ralleria.model.param.MessageBoxParams param = new alsanex.ralleria.model.param.MessageBoxParams();
                                    param.Body = localizationProxy.GetText("CONTACT_DEALER_NOT_LOGGED_IN", "NA");
                                    param.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
                                    param.ResizeByTextSize = true;
                                    param.Callback = OnContactDealerMessageBoxResult;
                                    param.ButtonLabels = new Dictionary<uint, string>();
                                    param.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText("MESSAGE_BOX_LOGIN", "NA"));
                                    param.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText("MESSAGE_BOX_CANCEL", "NA"));

                                    SendNotification("ShowMessageBox", param);
                                }
                            }
                        }

                        break;
                    }

                // contact_your_dealer, unlike find_dealer, does not check userProfileProxy for
                // null before reading UserSettings.
                case "contact_your_dealer":
                    {
                        PlayGenericButtonSound(false);

                        string publicationID = "114";

                        if (userProfileProxy.UserSettings != null)
                        {
                            publicationID = userProfileProxy.UserSettings.PublicationID;
                        }

                        // Logged in: starts the dealer lookup. Otherwise the user gets the same
                        // login prompt as find_dealer.
                        if (MessageUtility.IsLoggedIn())
                        {
                            WebApiProxy webApiProxy = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;

                            ConfiguratorProxy confProxy = Facade.RetrieveProxy("ConfiguratorProxy") as ConfiguratorProxy;

                            if (webApiProxy == null || confProxy == null)
                            {
                                return;
                            }

                            // The back state is set before leaving. The loading key
                            // "GetDealerInfo" must match the "LoadingFinish" sent by both
                            // coroutines, or the overlay stays open.
                            SendNotification("ContactADealerBackStateSet", new AppStateVO(ApplicationState.BikeOverview, ApplicationSubState.Default));
                            SendNotification("LoadingStart", "GetDealerInfo");
                            SendNotification("LoadingProgressInfo", new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.ENTER_TRANSFER_CODE, 0, false, null, null));

                            Debug.Log("Get dealer info for vicinity ID " + confProxy.CurrentConfig.DealerInfo.VicinityId + " with publication ID " + publicationID);
                            // The vicinity ID comes from the configurator's current configuration,
                            // not from the slot file. The result arrives in one of the two
                            // callbacks below.
                            webApiProxy.GetDealerInfo(confProxy.CurrentConfig.DealerInfo.VicinityId, publicationID, OnDownloadDealerInfoCompleted, OnDownloadDealerInfoError);
                        }
                        else
                        {
                            if (!MessageUtility.IsLoggedIn())
                            {
                                LocalizationProxy localizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;

                                if (localizationProxy == null)
                                {
                                    return;
                                }

                                alsanex.ralleria.model.param.MessageBoxParams param = new alsanex.ralleria.model.param.MessageBoxParams();
                                param.Body = localizationProxy.GetText("CONTACT_DEALER_NOT_LOGGED_IN", "NA");
                                param.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
                                param.ResizeByTextSize = true;
                                param.Callback = OnContactDealerMessageBoxResult;
                                param.ButtonLabels = new Dictionary<uint, string>();
                                param.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText("MESSAGE_BOX_LOGIN", "NA"));
                                param.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText("MESSAGE_BOX_CANCEL", "NA"));

                                SendNotification("ShowMessageBox", param);
                            }
                        }

                        break;
                    }

                case "share":
                    {
                        SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_GENERIC", false));

                        // Photo mode is told which slot to show and where to return before the
                        // state switches.
                        SendNotification("PhotoModeBikeSet", _slotIndex);
                        SendNotification("PhotoModeBackStateSet", new AppStateVO(ApplicationState.BikeOverview, ApplicationSubState.Default));
                        SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.PhotoStudio, ApplicationSubState.Default));
                        break;
                    }

                case "edit":
                    {
                        SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_GENERIC", false));

                        // Sends no configuration itself. The last one passed along is the
                        // ConfigRequestLoad sent when the overview was entered.
                        SendNotification("ConfiguratorBackStateSet", new AppStateVO(ApplicationState.BikeOverview, ApplicationSubState.Default));
                        SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.Configurator, ApplicationSubState.Default));
						
						TrackerUtil.TrackEvent(TrackerUtil.CAT_BIKE, TrackerUtil.ACTION_EDIT, null, 0f);

                        break;
                    }

                case "compare":
                    {
                        // The bike on this screen becomes LeftBike, and Side Right marks the other
                        // bike as the one still to pick; GoBackToState returns here afterwards.
                        CompareParams param = new CompareParams();
                        param.Side = CompareSides.Right;
                        ModelConfigVO config = userProfileProxy.LoadConfigurationFromFile(_slotIndex);

                        param.LeftBike = config;
                        param.GoBackToState = ApplicationState.BikeOverview;

                        SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_GENERIC", false));
                        SendNotification("CompareRequestSelectBike", param);
                        SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.CompareBikes, ApplicationSubState.BikeSelectionCompare));

                        break;
                    }

                case "generate_transfer_code":
                    {
                        // A logged-out user gets the login prompt; its Yes, handled by
                        // OnContactDealerMessageBoxResult, goes to Login with MyGarage next.
                        if (!MessageUtility.IsLoggedIn())
                        {
                            LocalizationProxy localizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;

                            if (localizationProxy == null)
                            {
                                return;
                            }

                            alsanex.ralleria.model.param.MessageBoxParams param = new alsanex.ralleria.model.param.MessageBoxParams();
                            param.Body = localizationProxy.GetText("BIKE_OVERVIEW_TRANSFER_CODE_NOT_LOGGED_IN", "NA");
                            param.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
                            param.ResizeByTextSize = true;
                            param.Callback = OnContactDealerMessageBoxResult;
                            param.ButtonLabels = new Dictionary<uint, string>();
                            param.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText("MESSAGE_BOX_LOGIN", "NA"));
                            param.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText("MESSAGE_BOX_CANCEL", "NA"));

                            SendNotification("ShowMessageBox", param);
                        }
                        else
                        {
                            // A logged-in user goes straight to the transfer-code popup, with no
                            // body.
                            SendNotification("GenerateTransferCodePopup", null);
                        }

                        break;
                    }

                case "delete":
                    {
						SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_GENERIC", false));
						
                        LocalizationProxy localizationProxy2 = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;

                        if (localizationProxy2 == null)
                        {
                            return;
                        }

                        // The found flag is not checked. The returned name is what goes into the
                        // message.
                        bool found = false;
                        string bikeName = userProfileProxy.GetBikeName(_slotIndex, ref found);                        

                        alsanex.ralleria.model.param.MessageBoxParams param2 = new alsanex.ralleria.model.param.MessageBoxParams();
                        string body = localizationProxy2.GetText("BIKE_OVERVIEW_DELETE_CONFIRM", "NA");
                        // The name replaces the {0} placeholder of the localized text. Text
                        // without a placeholder is shown unchanged, and text with {1} or higher
                        // throws FormatException.
                        param2.Body = string.Format(body, bikeName);
                        param2.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
                        param2.ResizeByTextSize = true;
                        // Nothing is deleted until Yes comes back through
                        // OnDeleteMessageBoxResult.
                        param2.Callback = OnDeleteMessageBoxResult;

                        SendNotification("ShowMessageBox", param2);

                        break;
                    }
            }
        }

        /// <summary>
        /// Success callback of the dealer lookup. It parses the response, fills _dealerData, and
        /// leaves the notifications to a coroutine.
        /// </summary>
        private void OnDownloadDealerInfoCompleted(string data)
        {
            Debug.Log("Get dealer info successfull : \n" + data + "\n");

            ConfiguratorProxy configProxy = Facade.RetrieveProxy("ConfiguratorProxy") as ConfiguratorProxy;


            // MiniJSON returns a Hashtable for a JSON object. A response that does not decode to
            // an object takes the error path, which finishes the loading overlay.
            System.Collections.Hashtable results = (System.Collections.Hashtable)MiniJSON.jsonDecode(data, false);
            
            // A missing proxy, a missing current configuration or an unreadable response all take
            // the error path, so the loading overlay still closes.
            if (configProxy == null || configProxy.CurrentConfig == null || results == null)
            {
                OnDownloadDealerInfoError("Dealer info could not be read");
                return;
            }
            
            _dealerData = new ContactADealerBehavior.DEALER_DATA();

            // Each field falls back to an empty string when its key is absent.
            string address = results.ContainsKey("Address") ? (string)results["Address"] : string.Empty;
            string zipCode = results.ContainsKey("ZipCode") ? (string)results["ZipCode"] : string.Empty;
            string city = results.ContainsKey("City") ? (string)results["City"] : string.Empty;

            // The dealer name comes from the current configuration; the response supplies only
            // contact details.
            _dealerData.Name = configProxy.CurrentConfig.DealerInfo.Name;
            _dealerData.PhoneNumber = results.ContainsKey("Telephone") ? (string)results["Telephone"] : string.Empty;
            // Joins the parts as "Address\nZip City": "A", "Z" and "C" give "A\nZ C", and all
            // three missing give "\n ".
            _dealerData.Address = address + "\n" + zipCode + " " + city;            
            _dealerData.VicinityId = results.ContainsKey("VicinityId") ? (string)results["VicinityId"] : string.Empty;

            ApplicationProxy appProxy = (ApplicationProxy)Facade.RetrieveProxy("ApplicationProxy");
            // The coroutine reads _dealerData, so the fields above must be filled before it
            // starts.
            appProxy.StartCoroutine(DownloadDealerSuccess);
        }

        /// <summary>
        /// Error callback. It only logs and closes the overlay, so the user stays on the overview.
        /// </summary>
        private void OnDownloadDealerInfoError(string error)
        {
            Debug.Log("Error in request to get dealer info\n" + error + "\n");

            ApplicationProxy appProxy = (ApplicationProxy)Facade.RetrieveProxy("ApplicationProxy");
            appProxy.StartCoroutine(DownloadDealerError);
        }

        /// <summary>
        /// All three notifications go out when the coroutine first runs; the trailing yield only
        /// makes the method an iterator. Closing the overlay comes first, then the data, then the
        /// state change.
        /// </summary>
        private IEnumerator DownloadDealerSuccess()
        {
            SendNotification("LoadingFinish", "GetDealerInfo");

            SendNotification("ContactYourDealerSetData", _dealerData);

            // The dealer data must be sent before this state switch.
            SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.Configurator, ApplicationSubState.ContactYourDealer));

            yield return null;
        }

        private IEnumerator DownloadDealerError()
        {
            // Uses the same "GetDealerInfo" key as the matching "LoadingStart".
            SendNotification("LoadingFinish", "GetDealerInfo");

            yield return null;
        }
    }
}
