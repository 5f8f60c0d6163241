/*
 * Runs a "contact your dealer" screen. Dealer data and an optional return state arrive by
 * notification and are stored; when the component is built, the dealer data, the user's email and
 * localized labels are pushed into the view. Submit gathers the typed message, adding custom
 * test-ride info when requested, and asks the web API proxy to email the dealer about the current
 * bike configuration while a loading state shows. The API callbacks start coroutines on the
 * application proxy. These end the loading state, show a localized thanks or failure box and
 * record a tracking event. Confirming the thanks box returns to the bike overview.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.param;
using alsanex.ralleria.view.components;
using System.Net;
using alsanex.ralleria.utilities.view;

namespace alsanex.ralleria.view.mediators
{
    class ContactYourDealerMediator : BaseViewMediator
	{
		new public const string NAME = "ContactYourDealerMediator";
		
		protected ContactYourDealerBehavior _View;
		/// <summary>
		/// Set by "ContactYourDealerSetData". It reaches the view only inside InstantiateComponent,
		/// so data that arrives after the view is built is not shown, although submit still uses
		/// the latest value.
		/// </summary>
		ContactADealerBehavior.DEALER_DATA _dealerData;

        /// <summary>
        /// State to return to on close. It is cleared after one use, so a later close without a
        /// fresh "ContactADealerBackStateSet" falls back to BikeOverview.
        /// </summary>
        AppStateVO _backState;

        // Constructor...
        public ContactYourDealerMediator() : base(NAME)
		{
			//
			ComponentName = "ContactYourDealerView";
			PrefabPath = "Prefabs/Views/";
		}

        // Override...
        public override IEnumerable<string> ListNotificationInterests
        {
            get
            {
                // Starts from the base list so base notifications still reach the default branch
                // of HandleNotification.
                return new List<string>(base.ListNotificationInterests) {
					"ContactYourDealerSetData",
                    "ContactADealerBackStateSet"
				};
            }
        }

        // Override...
        public override void HandleNotification(INotification aNotification)
		{
			switch (aNotification.Name)
			{
				case "ContactYourDealerSetData":
					// The explicit cast throws InvalidCastException if the body is some other
					// type.
					_dealerData = (ContactADealerBehavior.DEALER_DATA) aNotification.Body;
					break;
                case "ContactADealerBackStateSet":
                    _backState = (AppStateVO)aNotification.Body;
                    break;
                default:
					base.HandleNotification(aNotification);
					break;
			}
		}

		
		// Override...
		protected override void InstantiateComponent()
		{
			base.InstantiateComponent();
			
			if(_GameObject != null)
			{
				//
				_View = _GameObject.GetComponentInChildren<ContactYourDealerBehavior>();
				
				if(_View != null)
				{
					// The view reports button ids such as "close" and "submit" back through this
					// handler.
					_View.OnClick = OnClickHandler;
                    _View.SetDealerData(_dealerData);

                    // User email address...
                    WebApiProxy apiProxy = Facade.RetrieveProxy(WebApiProxy.NAME) as WebApiProxy;
                    if (apiProxy != null)
                    {
                        // The email field is prefilled only when a WebApiProxy is registered;
                        // otherwise the view keeps its own value.
                        _View.SetUserEMailAddress(apiProxy.getEmail());
                    }
                    //
                    HandleLocaleUpdated();
					HandleThemesUpdated();
				}
			}
		}
		
		// Override...
		protected override void HandleCloseView()
		{
			if(_View != null)
			{
				// Destroys only the ContactYourDealerBehavior component; nulling the field makes
				// later locale updates and submits skip the view.
				GameObject.Destroy(_View);
				_View = null;
			}
			
			base.HandleCloseView();
		}
		
		
		// Override...
		protected override void HandleLocaleUpdated() 
		{
			LocalizationProxy LocalizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			
			if(LocalizationProxy == null || _View == null)
			{
				return;
			}
			
			// Each entry maps a view element to a sub-table keyed by TextKeys; the ID values
			// "close" and "submit" are the ids OnClickHandler switches on.
			Hashtable nls = new Hashtable();
			nls["closeButton"] = new Hashtable();					((Hashtable) nls["closeButton"])[TextKeys.ID]				= "close";
            nls["submitButton"] = new Hashtable();					((Hashtable)nls["submitButton"])[TextKeys.ID] = "submit";
            ((Hashtable)nls["submitButton"])[TextKeys.LABEL] = LocalizationProxy.GetText(LocalizationVO.BTN_SUBMIT, LocalizationVO.NOT_AVAILABLE);
            nls["title"] = new Hashtable();							((Hashtable)nls["title"])[TextKeys.LABEL] = LocalizationProxy.GetText(LocalizationVO.VIEW_CONTACT_YOUR_DEALER_HEADER, LocalizationVO.NOT_AVAILABLE);
            nls["dealerLabel"] = new Hashtable();					((Hashtable)nls["dealerLabel"])[TextKeys.LABEL] = LocalizationProxy.GetText(LocalizationVO.VIEW_CONTACT_DEALER_DEALER_LABEL, LocalizationVO.NOT_AVAILABLE);
            nls["addressLabel"] = new Hashtable();					((Hashtable)nls["addressLabel"])[TextKeys.LABEL] = LocalizationProxy.GetText(LocalizationVO.VIEW_CONTACT_YOUR_DEALER_ADDRESS_LABEL, LocalizationVO.NOT_AVAILABLE);
            nls["phoneLabel"] = new Hashtable();					((Hashtable)nls["phoneLabel"])[TextKeys.LABEL] = LocalizationProxy.GetText(LocalizationVO.VIEW_CONTACT_DEALER_DEFAULT_PHONE, LocalizationVO.NOT_AVAILABLE);
            nls["messageLabel"] = new Hashtable();					((Hashtable)nls["messageLabel"])[TextKeys.LABEL] = LocalizationProxy.GetText(LocalizationVO.VIEW_CONTACT_YOUR_DEALER_MESSAGE_LABEL, LocalizationVO.NOT_AVAILABLE);
            nls["dateLabel"] = new Hashtable();						((Hashtable)nls["dateLabel"])[TextKeys.LABEL] = LocalizationProxy.GetText(LocalizationVO.VIEW_CONTACT_DEALER_ACTION_2_CUSTOM_INFO, LocalizationVO.NOT_AVAILABLE);
            nls["testRideMsg"] = new Hashtable();					((Hashtable)nls["testRideMsg"])[TextKeys.LABEL] = LocalizationProxy.GetText(LocalizationVO.VIEW_CONTACT_DEALER_ACTION_2_DEALER_MESSAGE, LocalizationVO.NOT_AVAILABLE);
            // This one sub-table holds three placeholders (DAY, MONTH, YEAR) for the date input.
            nls["datePlaceholders"] = new Hashtable();				((Hashtable)nls["datePlaceholders"])[TextKeys.DAY] = LocalizationProxy.GetText(LocalizationVO.VIEW_CONTACT_DEALER_DATE_INPUT_DAY, LocalizationVO.NOT_AVAILABLE);
            ((Hashtable)nls["datePlaceholders"])[TextKeys.MONTH] = LocalizationProxy.GetText(LocalizationVO.VIEW_CONTACT_DEALER_DATE_INPUT_MONTH, LocalizationVO.NOT_AVAILABLE);
            ((Hashtable)nls["datePlaceholders"])[TextKeys.YEAR] = LocalizationProxy.GetText(LocalizationVO.VIEW_CONTACT_DEALER_DATE_INPUT_YEAR, LocalizationVO.NOT_AVAILABLE);
            nls["requestTestDriveLabel"] = new Hashtable();					((Hashtable)nls["requestTestDriveLabel"])[TextKeys.LABEL] = LocalizationProxy.GetText(LocalizationVO.VIEW_CONTACT_YOUR_DEALER_REQUEST_TEST_DRIVE, LocalizationVO.NOT_AVAILABLE);

            if (_View != null)
            {
                _View.SetUIData(nls);
            }
		}
		
		// Override...
		protected override void HandleThemesUpdated() 
		{
		}

        // Override...
        protected override void HandleApplicationStateUpdated(AppStateVO aState)
        {
            // The view is shown only for Configurator with substate ContactYourDealer; every other
            // state hides it.
            ShowView((aState.State == ApplicationState.Configurator) && (aState.SubState == ApplicationSubState.ContactYourDealer));

            if (IsActive)
            {
                // While the screen is active, the main camera's motion controller is switched off
                // so camera motion stays still behind the form.
                var camController = Camera.main.GetComponent<alsanex.ralleria.view.components.camera.CameraMotionController>();
                if (camController)
                    camController.enabled = false;
            }
        }
		
		// Override...
		protected override void HandleScreenSizeUpdated()
		{			
			base.HandleScreenSizeUpdated();
		}
		

		protected void OnClickHandler(string aID)
		{
            switch (aID)
			{
				case "close":
					PlayGenericButtonSound(false);
                    if (_backState != null)
                    {
                        // Sends the stored back state once, then forgets it.
                        this.SendNotification("ReqApplicationStateChange", _backState);
                        _backState = null;
                    }
                    else
                    {
                        this.SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.BikeOverview));
                    }
					break;
                case "submit":
                    PlayGenericButtonSound(false);
      
                    if (_View != null)
                    {
                        string message = string.Empty;
                        bool doTestRide = false;
                        string customTestRideInfo = string.Empty;

                        // The view supplies the message, the test-ride flag and the custom
                        // test-ride text in one call.
                        _View.GetData(out message, out doTestRide, out customTestRideInfo);

                        if (doTestRide)
                        {
                            // Example: message "Hi" with test ride on and info "Sat 10:00" becomes
                            // "Hi\nSat 10:00".
                            message += "\n" + customTestRideInfo;
                        }

                        UserProfileProxy userProfileProxy = this.Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
                        ConfiguratorProxy configuratorProxy = this.Facade.RetrieveProxy(ConfiguratorProxy.NAME) as ConfiguratorProxy;

                        // If any of these is missing, submit ends here without a loading indicator
                        // or message box.
                        if (userProfileProxy == null || configuratorProxy == null || configuratorProxy.CurrentConfig == null || _dealerData == null)
                            return;

                        string configurationId = configuratorProxy.CurrentConfig.Id.ToString();

                        WebApiProxy apiProxy = (WebApiProxy)Facade.RetrieveProxy(WebApiProxy.NAME);

                        // Nothing is sent unless the API proxy exists and both ids are non-empty;
                        // no feedback is shown in that case.
                        if (apiProxy != null && !string.IsNullOrEmpty(configurationId) && !string.IsNullOrEmpty(_dealerData.VicinityId))
                        {
                            // Track...
                            TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_CONTACT_DEALER, "sendToDealer");

                            // The key "SendDealerMessage" pairs with the "LoadingFinish" sent by
                            // both result coroutines.
                            this.SendNotification("LoadingStart", "SendDealerMessage");

                            // Notify...
                            this.SendNotification("LoadingProgressInfo", new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.CONTACT_A_DEALER, 0, false, null, null));

                            Debug.Log("Send message to dealer " + _dealerData.Name + "(" + _dealerData.VicinityId + ") for bike " + configurationId);
                            // The success and error lambdas forward the upload result to the
                            // matching handler below.
                            apiProxy.bikeConfigurationsEmailDealer(configurationId, _dealerData.VicinityId, message, (e) => OnContactADealerFormSubmittedSuccess(e), (e) => OnContactADealerFormSubmittedError(e));
                        }
                    }
                    break;
				default:
					break;
			}
		}

        /// <summary>
        /// Returns null; the caller's use of the return value is not shown here.
        /// </summary>
        public object OnContactADealerFormSubmittedSuccess(UploadValuesCompletedEventArgs e)
        {
            Debug.Log("Contact a dealer SUCCESS");

            ApplicationProxy aplicationProxy = (ApplicationProxy)Facade.RetrieveProxy(ApplicationProxy.NAME);

            // The result handling is handed to the application proxy as a coroutine rather than
            // being done inline.
            aplicationProxy.StartCoroutine(ContactDealerSuccess);

            return null;
        }

        public object OnContactADealerFormSubmittedError(UploadValuesCompletedEventArgs e)
        {
            Debug.Log("Contact a dealer ERROR");

            ApplicationProxy aplicationProxy = (ApplicationProxy)Facade.RetrieveProxy(ApplicationProxy.NAME);

            aplicationProxy.StartCoroutine(ContactDealerError);
           
            return null;
        }

        /// <summary>
        /// All work happens before the single yield, so the coroutine finishes in its first step.
        /// </summary>
        private IEnumerator ContactDealerSuccess()
        {
            this.SendNotification("LoadingFinish", "SendDealerMessage");

            LocalizationProxy localizationProxy = this.Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;

            if (localizationProxy != null)
            {
                MessageBoxParams mbvo = new MessageBoxParams();
                mbvo.Header = localizationProxy.GetText(LocalizationVO.VIEW_CONTACT_DEALER_THANKS_MESSAGE, LocalizationVO.NOT_AVAILABLE);

                mbvo.Body = localizationProxy.GetText(LocalizationVO.VIEW_CONTACT_DEALER_THANKS_MESSAGE_BODY, LocalizationVO.NOT_AVAILABLE);
                mbvo.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
                mbvo.ResizeByTextSize = true;
                // Pressing OK on the thanks box leads to OnContactDealerSuccessPopupResult.
                mbvo.Callback = OnContactDealerSuccessPopupResult;

                this.SendNotification("ShowMessageBox", mbvo);
            }

            // Track...
            TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_CONTACT_DEALER, "success");

            yield return null;
        }

        private IEnumerator ContactDealerError()
        {
            this.SendNotification("LoadingFinish", "SendDealerMessage");

            LocalizationProxy localizationProxy = this.Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;

            if (localizationProxy != null)
            {
                MessageBoxParams mbvo = new MessageBoxParams();
                mbvo.Header = localizationProxy.GetText(LocalizationVO.VIEW_CONTACT_DEALER_NOTSENT_MESSAGE, LocalizationVO.NOT_AVAILABLE);
                mbvo.Body = localizationProxy.GetText(LocalizationVO.VIEW_CONTACT_DEALER_NOTSENT_MESSAGE_BODY, LocalizationVO.NOT_AVAILABLE);
                mbvo.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
                mbvo.ResizeByTextSize = true;
                // The failure box has no callback, so the contact screen stays open for another
                // try.
                mbvo.Callback = null;

                this.SendNotification("ShowMessageBox", mbvo);
            }

            // Track...
            TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_CONTACT_DEALER, "error");

            yield return null;
        }

        /// <summary>
        /// Only code 1 changes state, to BikeOverview; any other code leaves the screen as it is.
        /// </summary>
        private void OnContactDealerSuccessPopupResult(string id, uint code)
        {
            switch (code)
            {
                case 1:
                    this.SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.BikeOverview));
                    break;
            }
        }
    }
}
