/*
 * Drives the garage screen, which shows the signed-in user's saved bike configurations and lets
 * the user open, rename, compare, favourite and sort them. InstantiateComponent picks a dealer or
 * user prefab from the WebApiProxy user type and wires the view's callbacks into this mediator.
 * OnStartView then fills labels, disables the main camera's motion controller and loads whichever
 * garage view exists. Data comes from the profile, localization, product and web API proxies, and
 * changes go back out as PureMVC notifications, profile saves and web requests. State shared
 * between calls includes a pending first-login bike id, the per-list sort settings and the
 * favourite changes collected before they are sent.
 */
using System.Collections;
using System.Collections.Generic;
using System;
using UnityEngine;

using Etcetera.Extensions;
 #pragma warning disable 0618
using PureMVC.Interfaces;
using PureMVC.Patterns;
using alsanex.ralleria.utilities;
using alsanex.ralleria.model;
using alsanex.ralleria.view.components;
using alsanex.ralleria.application;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.view.components.camera;
using alsanex.ralleria.model.param;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.utilities.parsers;
using alsanex.ralleria.utilities.net;
using alsanex.ralleria.controller.notes;


namespace alsanex.ralleria.view.mediators
{
    /// <summary>
    /// Mediator registered under NAME; only one of the two garage behaviours is expected to be
    /// found, depending on the prefab chosen in InstantiateComponent, so every use of either view
    /// is null-guarded.
    /// </summary>
    class GarageViewMediator : BaseViewMediator 
    {
        public new const string
            NAME = "GarageMediator";


        /// <summary>
        /// Configuration id received through SET_FIRST_LOGIN_BIKE; -1 means nothing is pending, and
        /// HandleApplicationStateUpdated resets it to -1 after one use.
        /// </summary>
        private int _firstLoginBikeId = -1;

        /// <summary>
        /// Set only when the loaded prefab contains the matching behaviour; both are cleared again
        /// in HandleCloseView.
        /// </summary>
        protected GarageViewBehavior       _UserGarageView     = null;
        protected DealerGarageViewBehavior _DealerGarageView   = null;

        /// <summary>
        /// Parallel lists filled by the update_favourites button: entry i of the indices pairs with
        /// entry i of the values, and UpdateFavouriteConfigs reads them in that pairing.
        /// </summary>
        private List<int>  favouriteConfigIndices = null;
        private List<bool> favouriteConfigValues  = null;


        /// <summary>
        /// Remembered so LoadDealerGarage can reopen the same list after a reload instead of always
        /// returning to the dealer list.
        /// </summary>
        private DealerGarageViewBehavior.ConfigListType _lastActiveListType = DealerGarageViewBehavior.ConfigListType.TYPE_DEALER;
        private Dictionary<DealerGarageViewBehavior.ConfigListType, OrderSettings> _orderSettings = null; //[ConfigListType] [orderIndex, orderDirection]


        public GarageViewMediator()
            : base(NAME)
        {
            // Default prefab name; InstantiateComponent replaces it for dealer and user types, and
            // any other user type keeps this value.
            ComponentName = "GarageView";
            PrefabPath = "Prefabs/Views/";

            //Order settings
            if (_orderSettings == null)
            {
                // Only the two real list types get entries; ConfigListType.TYPE_INIT is mapped to
                // TYPE_DEALER in SetDealerListType before any lookup.
                _orderSettings = new Dictionary<DealerGarageViewBehavior.ConfigListType, OrderSettings>();

                // Each list keeps its own sort state, so switching between the dealer and customer
                // lists restores that list's last ordering.
                _orderSettings.Add(DealerGarageViewBehavior.ConfigListType.TYPE_DEALER,    new OrderSettings());
                _orderSettings.Add(DealerGarageViewBehavior.ConfigListType.TYPE_CUSTOMERS, new OrderSettings());
            }
        }


        /// <summary>
        /// Mutable sort state for one list; the entry object stays in the dictionary and only its
        /// fields are overwritten.
        /// </summary>
        private class OrderSettings 
        {
            /// <summary>
            /// Index into the order-by options built in LoadDealerGarage as name, model, date, so
            /// the default 2 is the third of those entries.
            /// </summary>
            public int orderIndex     = 2;
            public int orderDirection = -1;
        }


        #region Notifications handling
        
        /// <summary>
        /// Returns a collection of notifications which this mediator is interested in
        /// </summary>
        public override IEnumerable<string> ListNotificationInterests
        {
            // A new list is built on every read, made from the base interests plus the four garage
            // notes handled below.
            get
            {
                return new List<string>(base.ListNotificationInterests)
                {
                    ApplicationNotes.USER_CONFIG_LIST_BIKE_SELECTED
                    , ApplicationNotes.BIKE_TRANSFERED
                    , ApplicationNotes.SET_FIRST_LOGIN_BIKE
                    ,ApplicationNotes.RELOAD_DEALER_GARAGE
                };
            }
        }

        /// <summary>
        /// Handles notifications sent through PureMVC pipeline
        /// </summary>
        /// <param name="note">Notification to handle</param>
        public override void HandleNotification(INotification note)
        {
            // Bodies are cast directly, so each note must carry the shown type: an int for bike
            // selection and first-login bike, a string for a transferred bike.
            switch (note.Name)
            {
                case ApplicationNotes.USER_CONFIG_LIST_BIKE_SELECTED:
                    {
                        // No button id comes with this note, so an empty id is passed;
                        // OnBikeSelected uses only the index.
                        OnBikeSelected("", (int)note.Body);
                    }
                    break;

                case ApplicationNotes.BIKE_TRANSFERED:
                    {
                        HandleBikeTransfer((string)note.Body);
                    }
                    break;

                case ApplicationNotes.SET_FIRST_LOGIN_BIKE:
                    {
                        // Only stored here; the bike is opened on the next application state
                        // update.
                        _firstLoginBikeId = (int)note.Body;
                    }
                    break;

                case ApplicationNotes.RELOAD_DEALER_GARAGE:
                    {
                        // Rebuilds the dealer lists, order options and loading notification; it
                        // does nothing when the user view is the one loaded.
                        LoadDealerGarage();
                    }
                    break;

                default:
                    // Any other interest, such as those from the base list, falls through to the
                    // base handler.
                    base.HandleNotification(note);
                    break;
            }
        }

        #endregion

        #region Abstract BaseViewMediator implementation

        /// <summary>
        /// Instatiates and initializes the main view for this mediator
        /// </summary>
        protected override void InstantiateComponent()
        {
            // Without the web API proxy no component is created at all, and both view fields stay
            // null.
            WebApiProxy webapiProxy = Facade.RetrieveProxy(WebApiProxy.NAME) as WebApiProxy;
            if(webapiProxy == null)
            {
                return;
            }
            // ComponentName must be set before base.InstantiateComponent below, since that call
            // runs with whatever name is current at that point.
            if (webapiProxy.UserType == WebApiProxy.USER_TYPE.TYPE_DEALER) 
            {
                ComponentName = "DealerGarageView";
            }
            else if(webapiProxy.UserType == WebApiProxy.USER_TYPE.TYPE_USER)
            {
                ComponentName = "GarageView";
            }
            base.InstantiateComponent();

            if (_GameObject != null)
            {
                // Both lookups run on the same object; the one whose behaviour is missing from the
                // prefab stays null.
                _UserGarageView     = _GameObject.GetComponentInChildren<GarageViewBehavior>();
                _DealerGarageView   = _GameObject.GetComponentInChildren<DealerGarageViewBehavior>();


                if (_UserGarageView != null)
                {
                    // User view callbacks: clicks, selecting a bike and editing a bike's name.
                    _UserGarageView.OnClick                 = OnClickHandler;
                    _UserGarageView.OnBikeSelected          = OnBikeSelected;
                    _UserGarageView.OnBikeNameEdited        = OnBikeNameEdited;
                }

                if (_DealerGarageView != null)
                {
                    // Dealer view callbacks: clicks, selecting a bike, choosing a sort option and
                    // toggling a favourite; favourite toggles are only sent later through the
                    // update_favourites button.
                    _DealerGarageView.OnClick               = OnClickHandler;
                    _DealerGarageView.OnBikeSelected        = OnBikeSelected;
                    _DealerGarageView.OnOrderByOptionSelected = OnOrderByOptionSelected;
                    _DealerGarageView.OnConfigToggleFavorite = OnConfigToggleFavorite;
                }
            }
        }

        /// <summary>
        /// Handle instructions to close view
        /// </summary>
        protected override void HandleCloseView()
        {
            if (_UserGarageView != null)
            {
                // Destroys the behaviour components, not their game object; the reference is
                // cleared so later null checks skip the view.
                GameObject.Destroy(_UserGarageView);
                _UserGarageView = null;
            }

            if (_DealerGarageView != null)
            {
                GameObject.Destroy(_DealerGarageView);
                _DealerGarageView = null;
            }

            
            // Re-enables the camera motion controller that OnStartView disabled while the garage
            // was shown.
            CameraMotionController cmc = Camera.main.GetComponent<CameraMotionController>();
            if (cmc)
            {
                cmc.enabled = true;
            }
            
            base.HandleCloseView();
        }

        /// <summary>
        /// Handle notification about updated language
        /// </summary>
        protected override void HandleLocaleUpdated()
        {
            base.HandleLocaleUpdated();

            // No view means nothing to label, so the proxy lookups and table building are skipped.
            if (_UserGarageView == null && _DealerGarageView == null)
            {
                return;
            }

            LocalizationProxy localizationProxy = (LocalizationProxy)Facade.RetrieveProxy(LocalizationProxy.NAME);
            WebApiProxy       webApiProxy       = (WebApiProxy)      Facade.RetrieveProxy(WebApiProxy.NAME);


            if (localizationProxy == null || webApiProxy == null)
	        {
                return;
	        }

            //Create a structure for data to populate
            Hashtable dataHash = new Hashtable();

            // One table is built and passed to whichever view exists; each entry is keyed by
            // element name and holds an id for click routing and, where present, a localized
            // label.
            dataHash["compareButton"]                      = new Hashtable();
            ((Hashtable)dataHash["compareButton"])["id"]   = "compare";

            dataHash["addNewBikeButton"]                   = new Hashtable();
            ((Hashtable)dataHash["addNewBikeButton"])["id"]    = "add_new_bike";
            ((Hashtable)dataHash["addNewBikeButton"])["label"] = localizationProxy.GetText("GARAGE_ADD_NEW_BIKE", "NA");

            dataHash["updateFavouritesButton"]                      = new Hashtable();
            ((Hashtable)dataHash["updateFavouritesButton"])["id"]   = "update_favourites";
            ((Hashtable)dataHash["updateFavouritesButton"])["label"] = localizationProxy.GetText("DEALER_GARAGE_UPDATE_FAVOURITES", "NA");

            dataHash["moreConfigsButton"]                  = new Hashtable();
            ((Hashtable)dataHash["moreConfigsButton"])["id"]   = "more_configs";
            ((Hashtable)dataHash["moreConfigsButton"])["label"] = localizationProxy.GetText("GARAGE_MORE_CONFIGURATIONS", "NA");


            dataHash["dealerConfigsButton"]                = new Hashtable();
            ((Hashtable)dataHash["dealerConfigsButton"])["id"]   = "dealer_configs_button";
            ((Hashtable)dataHash["dealerConfigsButton"])["label"] = localizationProxy.GetText("GARAGE_MY_BIKES", "NA");

            dataHash["customersConfigsButton"]                = new Hashtable();
            ((Hashtable)dataHash["customersConfigsButton"])["id"]   = "customers_configs_button";
            ((Hashtable)dataHash["customersConfigsButton"])["label"] = localizationProxy.GetText("DEALER_GARAGE_CUSTOMERS_BIKES", "NA");

            dataHash["tutorialButton"]                     = new Hashtable();
            ((Hashtable)dataHash["tutorialButton"])["id"]  = "close_tutorial";

            dataHash["tutorials"]                          = new ArrayList();
            ((ArrayList)dataHash["tutorials"]).Add(localizationProxy.GetText("TUTORIAL_GARAGE", "NA"));

            // Title uses the dealer name in upper case when the web API has one, otherwise the
            // localized dealer garage title.
            dataHash["title"]                              = new Hashtable();
            ((Hashtable)dataHash["title"])["label"]        = string.IsNullOrEmpty(webApiProxy.DealerName) ? localizationProxy.GetText("DEALER_GARAGE_TITLE", "NA") : webApiProxy.DealerName.ToUpper();

            dataHash["favouritesLabel"]                    = new Hashtable();
            ((Hashtable)dataHash["favouritesLabel"])["label"] = localizationProxy.GetText("DEALER_GARAGE_FAVORITES_SELECTED", "NA");

            dataHash["accessoryLabel"]                     = new Hashtable();
            ((Hashtable)dataHash["accessoryLabel"])["label"] = localizationProxy.GetText("DEALER_GARAGE_ACCESSORIES", "NA");

            dataHash["configuredAtDealer"] = new Hashtable();
            ((Hashtable)dataHash["configuredAtDealer"])["label"] = localizationProxy.GetText("GARAGE_CONFIGURED_AT_DEALER", "NA");

            if (_UserGarageView != null)
            {
                _UserGarageView.SetUIData(dataHash);
            }

            if (_DealerGarageView != null)
            {
                _DealerGarageView.SetUIData(dataHash);
            }
        }

        /// <summary>
        /// Builds the two dealer lists from the locally stored configurations; called only from
        /// LoadDealerGarage, after its check that the dealer view is present.
        /// </summary>
        private void PopulateConfigLists()
        {

            //Prepare structure for user garage bikes values
            UserProfileProxy   userProxy   = (UserProfileProxy)   Facade.RetrieveProxy(UserProfileProxy.NAME);
            ProductDataProxy   productData = (ProductDataProxy)   Facade.RetrieveProxy(ProductDataProxy.NAME);            
            LocalizationProxy  localizationProxy = (LocalizationProxy)  Facade.RetrieveProxy(LocalizationProxy.NAME);


            if (userProxy == null || productData == null || localizationProxy == null)
            {
                return;
            }

            List<DealerGarageViewBehavior.ConfigListItem> dealerConfigItems = new List<DealerGarageViewBehavior.ConfigListItem>();
            List<DealerGarageViewBehavior.ConfigListItem> customerConfigItems = new List<DealerGarageViewBehavior.ConfigListItem>();


            // Each stored configuration ends up in exactly one list, chosen by IsUserConfig.
            List<ModelConfigVO> configList = userProxy.GetLocalConfigs();

            for (int i = 0; i < configList.Count; i++)
            {
                ModelConfigVO mCfg = configList[i];

                DealerGarageViewBehavior.ConfigListItem listItem = new DealerGarageViewBehavior.ConfigListItem(mCfg.index);
                // An empty model name falls back to the profile's default name for that slot
                // index.
                listItem.ConfigName = string.IsNullOrEmpty(mCfg.ModelName) ? userProxy.GetDefaultBikeName(mCfg.index) : mCfg.ModelName;
                listItem.CustomerName = mCfg.UserInfo.FirstName + " " + mCfg.UserInfo.LastName;

                listItem.APIDate = mCfg.LastModDate;

                // A missing modification date is replaced with the current time, so every item in
                // this method gets a parsed, formatted date.
                if (string.IsNullOrEmpty(listItem.APIDate))
                {
                    listItem.APIDate = DateTime.Now.ToString();
                }


                // Formats as day without leading zero, full month name and four-digit year in the
                // current culture; the raw string stays in APIDate.
                listItem.Date = string.IsNullOrEmpty(listItem.APIDate) ? string.Empty : DateTime.Parse(listItem.APIDate).ToString("d MMMM yyyy");
                listItem.ModelName = mCfg.ModelData != null ? mCfg.ModelData.ModelDetails.ProductName : string.Empty;
                listItem.AccesssoryCount = mCfg.Parts.Count;
                listItem.Price = mCfg.GetPrice(true);

                // Both favourite fields start equal; the view compares them later when asked for
                // changed favourites.
                listItem.OldIsFavorite = mCfg.IsFavorite;
                listItem.IsFavourite = mCfg.IsFavorite;

                // User configurations go to the customers list, all others to the dealer list.
                if (mCfg.IsUserConfig)
                {
                    customerConfigItems.Add(listItem);
                }
                else
                {
                    dealerConfigItems.Add(listItem);
                }
            }


            _DealerGarageView.PopulateConfigLists(dealerConfigItems, customerConfigItems);
        }

        /// <summary>
        /// Sends the favourite changes collected by the update_favourites button; the indices and
        /// values lists must already be filled, since this method reads them without creating them.
        /// </summary>
        protected void UpdateFavouriteConfigs()
        {
             
            UserProfileProxy   userProxy = (UserProfileProxy)  Facade.RetrieveProxy(UserProfileProxy.NAME);
            WebApiProxy        webApi    = (WebApiProxy)       Facade.RetrieveProxy(WebApiProxy.NAME);


            if (webApi == null || userProxy == null)
            {
                return;
            }

            // When the login check fails, nothing is changed locally or remotely.
            if (!WebApiProxy.isLoggedIn(true))
            {
                return;
            }

            for (int i = 0; i < favouriteConfigIndices.Count; ++i)
            {
                // Indices whose configuration cannot be loaded are skipped without updating either
                // store.
                ModelConfigVO mCfg = userProxy.LoadConfigurationFromFile(favouriteConfigIndices[i]);

                if (mCfg != null)
                {
                    Debug.Log("Set favourite flag to " + favouriteConfigValues[i] + " for config ID " + mCfg.Id);

                    // The local flag is written first, then the web request is started; a failed
                    // request is only logged, so the local flag keeps the new value.
                    userProxy.UpdateFavouriteFlag(favouriteConfigIndices[i], favouriteConfigValues[i]);
                    webApi.UpdateFavouriteFlag(mCfg.Id, favouriteConfigValues[i], OnUpdateFavouriteConfigCompleted, OnUpdateFavouriteConfigError);
                }
            }
        }

        /// <summary>
        /// Web request callbacks only log the server response or error text.
        /// </summary>
        private void OnUpdateFavouriteConfigCompleted(string data)
        {
            Debug.Log("Set favourite flag for configuration successfull : \n" + data + "\n");
        }

        private void OnUpdateFavouriteConfigError(string error)
        {
            Debug.Log("Error in request to set favourite configuration flag\n" + error + "\n");
        }

        /// <summary>
        /// Handle notification about updated state
        /// </summary>
        /// <param name="aState">New state</param>
        protected override void HandleApplicationStateUpdated(AppStateVO aState)
        {
            // A pending first-login bike is resolved by id to its slot index; if no configuration
            // has that id, index stays -1 and no navigation starts.
            if (_firstLoginBikeId != -1)
            {
                int index = -1;
                UserProfileProxy userProfileProxy = (UserProfileProxy)Facade.RetrieveProxy(UserProfileProxy.NAME);
                if (userProfileProxy != null)
                {
                    ModelConfigVO mcfg = userProfileProxy.GetConfigById(_firstLoginBikeId);
                    if (mcfg != null)
                    {
                        index = mcfg.index;
                    }
                }

                // Cleared before navigating so the bike opens only once, even when the lookup
                // failed.
                _firstLoginBikeId = -1;

                if (index != -1)
                {
                    RalleriaApplicationFacade facade = RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade;
                    // The coroutine runs on the application behaviour, so it does not depend on
                    // this mediator's view object.
                    facade.AppBehavior.StartCoroutine(GoToBikeOverview(index));
                }
            }

            // The view is shown only in the MyGarage state and hidden in every other state.
            ShowView(aState.State == ApplicationState.MyGarage);
        }

        /// <summary>
        /// Handle component fully ready and started
        /// </summary>
        protected override void OnStartView()
        {
            // Setup runs only while the mediator is active; the locale and theme handlers fill
            // labels and styles before the garages load.
            if (IsActive)
            {
                HandleLocaleUpdated();
                HandleThemesUpdated();

                //activate cache behavior
                if (CacheBehavior.Instance != null)
                {
                    CacheBehavior.Instance.CacheActive = true;
                }

                // Camera motion is turned off while the garage is shown and turned back on in
                // HandleCloseView.
                CameraMotionController cmc = Camera.main.GetComponent<CameraMotionController>();
                if (cmc)
                {
                    cmc.enabled = false;
                }
            

                if (_UserGarageView != null)
                {
                    // Registered before LoadGarage below, so the view's completion callback is in
                    // place when loading starts.
                    _UserGarageView.OnGarageLoaded = OnGarageLoaded;

                    UserProfileProxy profileProxy = (UserProfileProxy)Facade.RetrieveProxy(UserProfileProxy.NAME);
                    // The garage tutorial appears once per profile: the shown flag is set and
                    // saved right away.
                    if (!profileProxy.WasTutorialShown("TUTORIAL_GARAGE"))
                    {
				        _UserGarageView.SetShowTutorial(0, true);
                        profileProxy.SetTutorialShown("TUTORIAL_GARAGE", true);

                        profileProxy.SaveSettings();


					}
                }

                // Each loader checks its own view, so with one prefab loaded only one of these
                // calls does any work.
                LoadUserGarage();
                LoadDealerGarage();
            }
        }


        /// <summary>
        /// Shows the extra-configurations count and button, and shows the configured-at-dealer
        /// element only for a logged-in user, before starting the view's load.
        /// </summary>
        private void LoadUserGarage()
        {
            if (_UserGarageView != null)
            {
                UserProfileProxy   userProxy   = (UserProfileProxy)   Facade.RetrieveProxy(UserProfileProxy.NAME);

                int moreConfigCount = userProxy.GetCountOfMoreConfigurations();
                _UserGarageView.SetMoreConfigCount(moreConfigCount);
                // The more-configs button appears only when the count is above zero.
                _UserGarageView.ShowMoreConfigsButton(moreConfigCount > 0);
                _UserGarageView.ShowConfiguredAtDealer(ProfileUtility.IsUserLoggedIn());

                _UserGarageView.LoadGarage();
            }
        }

        /// <summary>
        /// Also runs on RELOAD_DEALER_GARAGE, so it rebuilds the order options and lists from
        /// scratch each time.
        /// </summary>
        private void LoadDealerGarage()
        {
            if (_DealerGarageView != null)
            {
                LocalizationProxy  localizationProxy = (LocalizationProxy)Facade.RetrieveProxy(LocalizationProxy.NAME);

                if (localizationProxy == null)
                {
                    return;
                }

                //set order list
                List<string> orderOptions = new List<string>();
                // The order of these three entries is what OrderSettings.orderIndex counts into.
                orderOptions.Add(localizationProxy.GetText("DEALER_GARAGE_ORDER_BY_NAME",  "NA"));
                orderOptions.Add(localizationProxy.GetText("DEALER_GARAGE_ORDER_BY_MODEL", "NA"));
                orderOptions.Add(localizationProxy.GetText("DEALER_GARAGE_ORDER_BY_DATE", "NA"));

                string orderByText = localizationProxy.GetText("DEALER_GARAGE_ORDER_BY", "NA");
                _DealerGarageView.PopulateOrderByList(orderByText, orderOptions);


                // Set before the lists are filled, so the view can resize the items built by the
                // next call.
                _DealerGarageView.NeedsListItemsResize = true;

                //populate config lists
                PopulateConfigLists();

                // Reapplies the last active list and its saved sort settings to the newly filled
                // lists.
                SetDealerListType(_lastActiveListType);


                //finish loading
                SendNotification(ApplicationNotes.LOADING_FINISH, "GarageLoadCommand");
            }
        }

        /// <summary>
        /// Handle screen size update
        /// </summary>
        protected override void HandleScreenSizeUpdated()
        {
            // No garage-specific work on resize; only the base handling runs.
            base.HandleScreenSizeUpdated();   
        }

        #endregion


        #region Garage UI events handling

       
        /// <summary>
        /// Called by the user garage view when it has loaded; ends the loading state first, then
        /// frees unused assets and runs garbage collection if the profile proxy exists.
        /// </summary>
        protected void OnGarageLoaded()
        {
            SendNotification(ApplicationNotes.LOADING_FINISH, "GarageLoadCommand");
            
            UserProfileProxy userProfileProxy = (UserProfileProxy)Facade.RetrieveProxy(UserProfileProxy.NAME);
            if (userProfileProxy == null)
            {
                return;
            }

            Resources.UnloadUnusedAssets();
            GC.Collect();
        }

        /// <summary>
        /// Start new configuration - bike selected from list
        /// </summary>
        /// <param name="index">Selected bike configuration index</param>
        protected void OnBikeSelected(string id, int index)
        {
            if (_UserGarageView != null)
            {
                // Selecting any bike hides the garage tutorial.
                _UserGarageView.SetShowTutorial(0, false);
            }

            UserProfileProxy userProfileProxy = (UserProfileProxy)Facade.RetrieveProxy(UserProfileProxy.NAME);
            
            if(userProfileProxy == null)
            {
                return;
            }

            ApplicationProxy appProxy = (ApplicationProxy)Facade.RetrieveProxy(ApplicationProxy.NAME);
            if (appProxy == null)
            {
                return;
            }

            ModelConfigVO mCfg = userProfileProxy.LoadConfigurationFromFile(index);

            if(mCfg == null)
            {
                return;
            }

            // A bike moved to another segment is not opened; a message is shown instead, keyed by
            // the model code, e.g. code "abc" gives the key "ABC_OPEN_CONFIG_NOTIFICATION".
            if (appProxy.BikeWasMovedToAnotherSegment(mCfg.ModelData.Code))
            {
                LocalizationProxy localizationProxy = (LocalizationProxy)Facade.RetrieveProxy(LocalizationProxy.NAME);
                if (localizationProxy == null)
                {
                    return;
                }

                string notificationLocKey = mCfg.ModelData.Code.ToUpper() + "_OPEN_CONFIG_NOTIFICATION";
                MessageBoxParams mbParams = new MessageBoxParams();
                mbParams.Body = localizationProxy.GetText(notificationLocKey, "NA");
                mbParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
                mbParams.ResizeByTextSize = true;
                SendNotification(ViewNotes.SHOW_MESSAGE_BOX, mbParams);
            }
            else
            {
                // Plays the sound and forces the loading state before the delayed switch to the
                // bike overview.
                SendNotification(ApplicationNotes.PLAY_SOUND, new SoundPlayParams("CONFIGURATOR_DONE"));

                SendNotification(ApplicationNotes.LOADING_START_FORCED, NAME);

                RalleriaApplicationFacade facade = RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade;
                facade.AppBehavior.StartCoroutine(GoToBikeOverview(index));
            }
        }

        /// <summary>
        /// Writes a transferred configuration into the slot numbered MAX_GARAGE_CONFIGS and opens
        /// it.
        /// </summary>
        private void HandleBikeTransfer(string configData)
        {
            Debug.Log("Handle bike transfered\n" + configData);

            UserProfileProxy userProfileProxy = (UserProfileProxy)Facade.RetrieveProxy(UserProfileProxy.NAME);
            if (userProfileProxy != null)
            {
                // The decoded table only checks that the body parses as JSON; the conversion below
                // uses the raw string.
                Hashtable configDataTable = (Hashtable)MiniJSON.jsonDecode(configData, false);
                if (configDataTable == null)
                {
                    return;
                }

                int index = UserProfileProxy.MAX_GARAGE_CONFIGS;
                // The previous configuration is read before deleting, so it can be restored if the
                // conversion fails.
                ModelConfigVO previousCfg = userProfileProxy.LoadConfigurationFromFile(index);
                userProfileProxy.DeleteConfiguration(index, true, true);

                // The slot is recreated empty before the conversion fills it.
                userProfileProxy.AddEmptyConfiguration(index);

                ModelConfigVO mCfg = userProfileProxy.JSONToModelConfigVO(index, configData);

                // If conversion fails after the delete, the previous configuration of slot 8 is
                // saved back over the empty one.
                if (mCfg == null)
                {
                    if (previousCfg != null)
                    {
                        userProfileProxy.SaveConfiguration(previousCfg, index);
                    }
                    return;
                }

                userProfileProxy.SaveConfiguration(mCfg, index);


                SendNotification(ApplicationNotes.LOADING_START_FORCED, NAME);
                RalleriaApplicationFacade facade = RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade;
                facade.AppBehavior.StartCoroutine(GoToBikeOverview(index));

            
            }   
        }

        /// <summary>
        /// The short delay lets the loading state take effect before navigation; the bike is
        /// selected before the state change so the overview opens with that bike.
        /// </summary>
        protected IEnumerator GoToBikeOverview(int aIndex)
        {
            yield return new WaitForSeconds(0.15f);


            SendNotification(ApplicationNotes.BIKE_GARAGE_SELECT, aIndex);

            SendNotification                                    (
                                                                ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE,
                                                                new AppStateVO(
                                                                            ApplicationState.BikeOverview
                                                                            , ApplicationSubState.Default
                                                                            )
                                                                );
        }

        /// <summary>
        /// Edit bike name - handle notification about editing bike name
        /// </summary>
        protected void OnBikeNameEdited(int index, string bikeName)
        {
            if (bikeName == null)
            {
                return;
            }

            UserProfileProxy userProfileProxy = (UserProfileProxy)Facade.RetrieveProxy(UserProfileProxy.NAME);
            bool bikeNameIsDefined = false;
            // The stored name is compared before trimming, so a name differing only in spaces,
            // e.g. "Bike " against "Bike", passes this check and is saved trimmed.
            string previousBikeName = userProfileProxy.GetBikeName(index, ref bikeNameIsDefined);

            //if name was changed to same thing, ignore
            if (previousBikeName == bikeName)
            {
                return;
            }

            // After trimming, a name of only spaces becomes empty and is ignored by the next
            // check.
            bikeName = bikeName.Trim();

            if (userProfileProxy != null && bikeName != null && bikeName != null && bikeName.Length > 0)
            {
                ModelConfigVO mCfg = userProfileProxy.LoadConfigurationFromFile(index);

                if(mCfg == null)
                {
                    return;
                }
                
                mCfg.ModelName = bikeName;
                // Marked as changed before saving, and the same configuration is then sent as JSON
                // to the web API when that proxy exists.
                mCfg.IsChanged = true;
                userProfileProxy.SaveConfiguration(mCfg, index);

                WebApiProxy webApiProxy = (WebApiProxy)Facade.RetrieveProxy(WebApiProxy.NAME);
                if (webApiProxy != null)
                {
                    webApiProxy.saveBikeConfiguration(index, userProfileProxy.ModelConfigToJSON(mCfg, false));
                }

            }
        }

        /// <summary>
        /// Callback for the add_new_bike message boxes, told apart by the ID set on each box.
        /// </summary>
        private void OnMessageBoxResult(string id, uint code)
        {
            switch (id)
            {
                case "second_bike_not_logged_in":
                    // Any code other than 2 closes the box without a state change.
                    if (code != 2)
                    {
                        break;
                    }

                    // Goes to login first, with the profile screen queued as the state after it.
                    AppStateVO loginState = new AppStateVO(ApplicationState.Login, ApplicationSubState.Default);
                    loginState.NextState = new AppStateVO(ApplicationState.Profile, ApplicationSubState.Default);
                    this.SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, loginState);
                    break;

                // The garage-full box only needs acknowledging, so no action follows.
                case "garage_full":
                    break;
            }
        }

        /// <summary>
        /// Saves the view's current sort index and direction for the active list; the index
        /// argument is not used, and the view is read instead.
        /// </summary>
        protected void OnOrderByOptionSelected(int index)
        {
            if (_DealerGarageView == null)
            {
                return;
            }

            PlayGenericButtonSound();

            //save current order
            if (_orderSettings != null && _orderSettings.ContainsKey(_DealerGarageView.GetActiveList()))
            {
                _orderSettings[_DealerGarageView.GetActiveList()].orderDirection = _DealerGarageView.GetOrderDir();
                _orderSettings[_DealerGarageView.GetActiveList()].orderIndex = _DealerGarageView.GetOrderIndex();
            }
        }

        protected void SetDealerListType(DealerGarageViewBehavior.ConfigListType aType)
        {
            if (_DealerGarageView == null)
            {
                return;
            }

            //force type 1 for first selection
            if (aType == DealerGarageViewBehavior.ConfigListType.TYPE_INIT)
            {
                aType = DealerGarageViewBehavior.ConfigListType.TYPE_DEALER;
            }

            //load order settings
            if (_orderSettings != null && _orderSettings.ContainsKey(aType))
            {
                _DealerGarageView.SetOrderSettings(_orderSettings[aType].orderIndex, _orderSettings[aType].orderDirection);
                _DealerGarageView.SetActiveList(aType);
            }

            //save last type
            _lastActiveListType = aType;
        }

        /// <summary>
        /// Only plays a sound; the view keeps the toggled state until update_favourites collects
        /// it.
        /// </summary>
        protected void OnConfigToggleFavorite(int index)
        {
            PlayGenericButtonSound();
        }

        #endregion


        #region Button handling

        /// <summary>
        /// Routes clicks from both views by the ids set in HandleLocaleUpdated; unknown ids are
        /// ignored.
        /// </summary>
        protected void OnClickHandler(string aID)
        {
            switch (aID)
            {
               case "close_tutorial":
                {
                    if(_UserGarageView != null)
                    {
                        _UserGarageView.SetShowTutorial(0, false);
                    }
                }
                break;

                case "compare":
                {
                    if(_UserGarageView != null)
                    {
                        _UserGarageView.SetShowTutorial(0, false);
                    }

                    // Compares both sides and returns to the garage afterwards; the compare
                    // parameters are sent before the state change request.
                    CompareParams cp = new CompareParams();
                    cp.Side = CompareSides.Both;
                    cp.GoBackToState = ApplicationState.MyGarage;
                    PlayGenericButtonSound();


                    SendNotification("CompareRequestSelectBike", cp);

                    SendNotification
                                (
                                    ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, 
                                    new AppStateVO(ApplicationState.CompareBikes, ApplicationSubState.BikeSelectionCompare)
                                );

                }
                break;

                case "add_new_bike":
                {
                    SendNotification                                    (
                                                                        ApplicationNotes.PLAY_SOUND, 
                                                                        new SoundPlayParams("MAIN_MENU_BUILD_MY_BIKE")
                                                                        );
                    
                    if(_UserGarageView != null)
                    {
                        _UserGarageView.SetShowTutorial(0, false);
                    }
                    
                    LocalizationProxy localizationProxy = (LocalizationProxy)Facade.RetrieveProxy(LocalizationProxy.NAME);

                    if(localizationProxy == null)
                    {
                        break;
                    }

                    // Three outcomes: a logged-out user who already has one bike gets a login
                    // prompt, a full garage gets a notice, and anyone else goes to bike selection.
                    if (MessageUtility.HasOneConfiguredBike() && !MessageUtility.IsLoggedIn())
                    {
                        MessageBoxParams mbParams = new MessageBoxParams();
                        mbParams.Body = localizationProxy.GetText("GARAGE_SECOND_BIKE_NOT_LOGGED_IN_2", "NA");
                        mbParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
                        mbParams.ButtonLabels = new Dictionary<uint, string>();
                        mbParams.ResizeByTextSize = true;
                        mbParams.ID = "second_bike_not_logged_in";
                        mbParams.Callback = OnMessageBoxResult;
                        
                        mbParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES,  localizationProxy.GetText("LOGIN_OR_REGISTER", "NA"));
                        mbParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText("MESSAGE_BOX_OK", "NA"));


                        SendNotification(ViewNotes.SHOW_MESSAGE_BOX, mbParams);
                    }
                    else if (MessageUtility.IsGarageFull())
                    {
                        MessageBoxParams mbParams = new MessageBoxParams();
                        // The localized text is formatted with the number 512 as its single
                        // argument.
                        mbParams.Body = string.Format(localizationProxy.GetText("GARAGE_FULL", "NA"), 512);
                        mbParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
                        mbParams.ButtonLabels = new Dictionary<uint, string>();
                        mbParams.ResizeByTextSize = true;
                        mbParams.ID = "garage_full"; 
                        mbParams.Callback = OnMessageBoxResult;

                        mbParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK, localizationProxy.GetText("MESSAGE_BOX_OK", "NA"));


                        SendNotification(ViewNotes.SHOW_MESSAGE_BOX, mbParams);
                    }
                    else
                    {
                        AppStateVO newState = new AppStateVO
                            (
                                ApplicationState.BikeSelect
                                , ApplicationSubState.Default
                            );

                        SendNotification
                                        (
                                            ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE
                                            ,
                                            newState
                                        );
                    }
                }
                break;

                // Builds items for the configurations that SplitConfigurations puts in the second
                // list and shows them in a popup.
                case "more_configs":
                {
                    PlayGenericButtonSound();

                    UserProfileProxy userProfileProxy     = (UserProfileProxy)      Facade.RetrieveProxy(UserProfileProxy.NAME);
                    LocalizationProxy localizationProxy   = (LocalizationProxy)     Facade.RetrieveProxy(LocalizationProxy.NAME);
                    ProductDataProxy productDataProxy     = (ProductDataProxy)      Facade.RetrieveProxy(ProductDataProxy.NAME);

                    if (userProfileProxy == null || localizationProxy == null || productDataProxy == null)
                    {
                        break;
                    }

                    //Prepare structure for user garage bikes values
                    List<DealerGarageViewBehavior.ConfigListItem> listItems = new List<DealerGarageViewBehavior.ConfigListItem>();


                    List<ModelConfigVO> mainConfigs = new List<ModelConfigVO>();
                    List<ModelConfigVO> moreConfigs = new List<ModelConfigVO>();

                    userProfileProxy.SplitConfigurations(ref mainConfigs, ref moreConfigs);


                    for (int i = 0; i < moreConfigs.Count; i++)
                    {
                        ModelConfigVO mCfg = moreConfigs[i];

                        DealerGarageViewBehavior.ConfigListItem listItem = new DealerGarageViewBehavior.ConfigListItem(mCfg.index);
                        listItem.ConfigName = string.IsNullOrEmpty(mCfg.ModelName) ? userProfileProxy.GetDefaultBikeName(mCfg.index) : mCfg.ModelName;
                        listItem.CustomerName = mCfg.UserInfo.FirstName + " " + mCfg.UserInfo.LastName;
                        listItem.APIDate = mCfg.LastModDate;
                        // Unlike PopulateConfigLists there is no current-time fallback here; an
                        // empty date string gives an empty Date.
                        listItem.Date = string.IsNullOrEmpty(listItem.APIDate) ? string.Empty : DateTime.Parse(listItem.APIDate).ToString("d MMMM yyyy");
                        listItem.ModelName = mCfg.ModelData != null ? mCfg.ModelData.ModelDetails.ProductName : string.Empty;
                        listItem.AccesssoryCount = mCfg.Parts.Count;
                        listItem.Price = mCfg.GetPrice(true);

                        listItem.OldIsFavorite = mCfg.IsFavorite;
                        listItem.IsFavourite = mCfg.IsFavorite;

                        // Dealer name is added only for these popup items.
                        listItem.DealerName = mCfg.DealerInfo.Name;


                        listItems.Add(listItem);
                    }

                    SendNotification(ViewNotes.SHOW_USER_CONFIG_LIST_POPUP, listItems);
                }
                break;


                case "dealer_configs_button":
                {
                    PlayGenericButtonSound();
                    SetDealerListType(DealerGarageViewBehavior.ConfigListType.TYPE_DEALER);
                }
                break;

                case "update_favourites":
                {
                    // New lists each time, so changes from an earlier press are never sent again.
                    favouriteConfigIndices  = new List<int>();
                    favouriteConfigValues   = new List<bool>();

                    if(_DealerGarageView != null)
                    {
                        // The view fills both lists by ref; the proxy and web updates run only
                        // when something changed, and then the view updates its own favourite
                        // state.
                        _DealerGarageView.GetChangedFavouriteConfigs(ref favouriteConfigIndices, ref favouriteConfigValues);

                        if (favouriteConfigIndices.Count > 0)
                        {
                            UpdateFavouriteConfigs();
                            _DealerGarageView.UpdateFavouriteConfigs();
                        }
                    }
                }
                break;

                case "customers_configs_button":
                {
                    PlayGenericButtonSound();
                    SetDealerListType(DealerGarageViewBehavior.ConfigListType.TYPE_CUSTOMERS);
                }
                break;
                   
                default: break;
            }
        }

        #endregion
    }
}
