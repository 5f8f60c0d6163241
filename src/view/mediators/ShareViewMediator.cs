/*
 * Shows a share popup when a "ShowSharePopup" notification arrives and forwards the user's choice
 * to an IOSSharing service. The popup is created on demand. The incoming ShareViewParams are kept
 * in _Params for the result handler and the share coroutine. Locale updates show only the share
 * buttons whose services are available, fill the labels and apply themers. A chosen service is
 * shared in a coroutine hosted by the application behaviour, between LoadingStart and
 * LoadingFinish notifications. A successful camera-roll save ends with a confirmation message box.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using alsanex.ralleria.application;
using alsanex.ralleria.model;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities;
using alsanex.ralleria.utilities.sharing;
using alsanex.ralleria.view.components;
using alsanex.ralleria.view.components.ui_themers;
using PureMVC.Interfaces;
using UnityEngine;
using Logger = alsanex.ralleria.utilities.logging.Logger;
namespace alsanex.ralleria.view.mediators
{
    class ShareViewMediator : BaseViewMediator
    {
        public new const string NAME = "ShareViewMediator";

        protected ShareViewBehavior _SharePopup;
        /// <summary>
        /// Created with the view; used for availability checks and for the share itself.
        /// </summary>
        protected IOSSharing _SharingService;
        /// <summary>
        /// The most recent popup parameters; OnSharePopupResult and AsynchronousShare read the
        /// image URL from here.
        /// </summary>
        protected ShareViewParams _Params;
        
        public ShareViewMediator() : base(NAME)
        {
            ComponentName = "ShareView";
            PrefabPath = "Prefabs/Views/";
        }

        //-------------------------
        // Pure MVC overrides
        //-------------------------
        public override IEnumerable<string> ListNotificationInterests
        {
            get
            {
                // This mediator listens for one notification only.
                return new string[]
                {
                    "ShowSharePopup"
                };
            }
        }

        public override void HandleNotification(INotification aNotification)
        {
            switch (aNotification.Name)
            {
                case "ShowSharePopup":
                    // The body is cast directly, so senders must pass a ShareViewParams.
                    ShowSharePopup((ShareViewParams)aNotification.Body);
                    break;
            }
        }

        //-------------------------
        // Create and destroy component
        //-------------------------
        protected override void InstantiateComponent()
        {
            base.InstantiateComponent();

            if (_GameObject != null)
            {
                // Looked up on the root object itself, not in its children.
                _SharePopup = _GameObject.GetComponent<ShareViewBehavior>();
                _SharePopup.OnClick = OnButtonClick;
                
                // Must exist before HandleLocaleUpdated, which asks it which services are
                // available.
                _SharingService = new IOSSharing();

                // Labels, button visibility and themes are applied right after creation, so the
                // popup is filled before it is shown.
                HandleLocaleUpdated();
                HandleThemesUpdated();
            }
        }

        protected override void HandleCloseView()
        {
            if (_SharePopup != null)
            {
                // Only the ShareViewBehavior component is destroyed, not its GameObject.
                UnityEngine.Object.Destroy(_SharePopup);
                _SharePopup = null;
            }

            base.HandleCloseView();
        }


        protected override void HandleLocaleUpdated()
        {
            base.HandleLocaleUpdated();
            if (_SharePopup == null)
            {
                return;
            }

            // set button visibility
            SharingServiceType theService = SharingServiceType.Facebook;
            // Facebook, Twitter and Email availability are checked on every locale update; the
            // camera-roll button is not controlled here.
            bool theFBAvailable = _SharingService.IsAvailable(theService);
            theService = SharingServiceType.Twitter;
            bool theTwitterAvailable = _SharingService.IsAvailable(theService);
            theService = SharingServiceType.Email;
            bool theEmailAvailable = _SharingService.IsAvailable(theService);
            _SharePopup.VisibleShareButtons(theFBAvailable, theTwitterAvailable, theEmailAvailable);

            LocalizationProxy theProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
            Hashtable theMap = new Hashtable();
            // Title
            theMap["title"] = new Hashtable();
            (theMap["title"] as Hashtable)["label"] = theProxy.GetText("CONFIGURATOR_SHARE_MAIN_TITLE", "NA");
            // Subtitle
            theMap["subTitle"] = new Hashtable();
            (theMap["subTitle"] as Hashtable)["label"] = theProxy.GetText("CONFIGURATOR_SHARE_MAIN_SUBTITLE", "NA");
            // Back To My Garage button
            theMap["backToMyGarageButton"] = new Hashtable();
            (theMap["backToMyGarageButton"] as Hashtable)["label"] = theProxy.GetText("CONFIGURATOR_SHARE_BACK_TO_MY_GARAGE", "NA");
            (theMap["backToMyGarageButton"] as Hashtable)["id"] = "back_to_my_garage";

            // theming
            GameObject theTitle = null;
            GameObject theSubTitle = null;
            GameObject theBackButton = null;
            GameObject theAlphaBkg = null;
            // The elements come back through ref parameters; any left null are skipped below.
            _SharePopup.GetThemeableElements(ref theTitle, ref theSubTitle, ref theBackButton, ref theAlphaBkg);
            if (theTitle != null)
            {
                LabelThemer theThemer = theTitle.GetComponent<LabelThemer>();
                if (theThemer != null)
                {
                    theThemer.ApplyTheme();
                }
            }
            if (theSubTitle != null)
            {
                LabelThemer theThemer = theSubTitle.GetComponent<LabelThemer>();
                if (theThemer != null)
                {
                    theThemer.ApplyTheme();
                }
            }
            if (theBackButton != null)
            {
                // The back button is themed through its own behaviour rather than a separate
                // themer component.
                SmallIconButtonBehavior theThemer = theBackButton.gameObject.GetComponent<SmallIconButtonBehavior>();
                if (theThemer != null)
                {
                    theThemer.ApplyTheme();
                }
            }
            if (theAlphaBkg != null)
            {
                SpriteThemer theThemer = theAlphaBkg.GetComponent<SpriteThemer>();
                if (theThemer != null)
                {
                    theThemer.ApplyTheme();
                }
            }

            // Apply all
            _SharePopup.SetUIData(theMap);
        }

        /// <summary>
        /// Empty, and it does not call the base, so theme updates do nothing here; theming is done
        /// inside HandleLocaleUpdated.
        /// </summary>
        protected override void HandleThemesUpdated()
        {
        }

        //-------------------------
        // Share popup
        //-------------------------
        private void ShowSharePopup(ShareViewParams data)
        {
            // lazy instantiate
            InstantiateComponent();
            // InstantiateComponent runs on every request, so the click handler and the sharing
            // service are reassigned each time the popup is asked for.
            if (_SharePopup == null)
            {
                return;
            }

            // Stored before the popup can report a result, because OnSharePopupResult reads it.
            _Params = data;
            ShareViewBehavior.SHARE_VIEW_PARAMS theParams = new ShareViewBehavior.SHARE_VIEW_PARAMS(data.image, data.caption);
            _SharePopup.Init(theParams);
            _SharePopup.OnResult = OnSharePopupResult;
            // Placed under _UI, keeping its local placement (worldPositionStays is false), and
            // given unit scale.
            _SharePopup.transform.SetParent(_UI.transform, false);
            _SharePopup.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
            ShowView(true);
        }

        private void OnSharePopupResult(ShareViewBehavior.SHARE_RESULT resultCode)
        {
            Logger.Log("Share popup result : " + resultCode);
            // This sound plays for every result, close included.
            PlayGenericButtonSound(true);
            // Without an image URL, nothing is shared and the view is simply hidden.
            if (_SharingService == null || _Params.imageUrl == null)
            {
                Logger.Log("Sharing service not initialized or image Url is null {0}", _Params.imageUrl);
                ShowView(false);
                return;
            }

            SharingServiceType theService = SharingServiceType.None;
            switch (resultCode)
            {
                case ShareViewBehavior.SHARE_RESULT.FACEBOOK:
                    theService = SharingServiceType.Facebook;
                    break;
                case ShareViewBehavior.SHARE_RESULT.TWITTER:
                    theService = SharingServiceType.Twitter;
                    break;
                case ShareViewBehavior.SHARE_RESULT.EMAIL:
                    theService = SharingServiceType.Email;
                    break;
                case ShareViewBehavior.SHARE_RESULT.DOWNLOAD:
                    theService = SharingServiceType.CameraRoll;
                    break;
                case ShareViewBehavior.SHARE_RESULT.CLOSE:
                // Close and unknown results only hide the view; theService stays None, so no share
                // starts.
                default:
                    ShowView(false);
                    break;
            }

            if (theService != SharingServiceType.None)
            {
                // An unavailable service returns before Cleanup, so the popup stays as it is.
                if (!_SharingService.IsAvailable(theService))
                {
                    Logger.Log("Sharing service {0} not available", theService.ToString());
                    return;
                }

                // The mediator cannot run coroutines itself, so the application's behaviour hosts
                // the share.
                var theAppFacade = RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade;
                theAppFacade.AppBehavior.StartCoroutine(AsynchronousShare(theService, _Params.imageUrl));
            }
            // Reached after a share has started or after the view was hidden for close.
            _SharePopup.Cleanup();
        }

        //-------------------------
        // Share popup button click
        //-------------------------
        private void OnButtonClick(string id)
        {
            switch(id)
            {
                case "back_to_my_garage":
                    PlayGenericButtonSound(false);
                    SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.MyGarage, ApplicationSubState.Default));
                    ShowView(false);
                    break;
                case "close":
                    PlayGenericButtonSound(false);
                    ShowView(false);
                    break;
            }
        }

        public IEnumerator AsynchronousShare(SharingServiceType aService, string aLocalScreenshotFilename)
        {
            // Tagged with NAME so that the LoadingFinish below pairs with this start.
            SendNotification("LoadingStart", NAME);

            LocalizationProxy theProxy = (LocalizationProxy)Facade.RetrieveProxy(LocalizationProxy.NAME);
            string theTitle = theProxy.GetText("CONFIGURATOR_SHARE_TITLE", "NA");
            // Services other than Email get the generic share title and an empty message.
            string theMessage = string.Empty;
            if (aService == SharingServiceType.Email)
            {
                theTitle = theProxy.GetText("CONFIGURATOR_SHARE_MAIL_TITLE", "NA");
                theMessage = theProxy.GetText("CONFIGURATOR_SHARE_MAIL_MESSAGE", "NA");
            }

            ShareResultVO theShareResultVO = new ShareResultVO();
            // The callback writes into theShareResultVO, which is read only after the enumerator
            // has run to the end.
            IEnumerator theShareEnumerator = _SharingService.Share(aService, _Params.imageUrl, null, "RalleriaSharedGarage",
                theTitle, theMessage, delegate(string aPublishedUrl, ShareResultStatus aShareResultStatus)
                {
                    theShareResultVO.PublishedUrl = aPublishedUrl;
                    theShareResultVO.Status = aShareResultStatus;
                });
            // Each value the inner enumerator yields is yielded again, so the hosting coroutine
            // waits exactly as the share does. If the callback never fires, Status keeps its
            // default value.
            while (theShareEnumerator.MoveNext())
            {
                yield return theShareEnumerator.Current;
            }

            SendNotification("LoadingFinish", NAME);

            Logger.Log("Share complete {0}", theShareResultVO.Status);

            // inform user with message box
            if (aService == SharingServiceType.CameraRoll && theShareResultVO.Status == ShareResultStatus.Succeeded)
            {
                MessageBoxParams theParams = new MessageBoxParams();
                theParams.Header = string.Empty;
                theParams.Body = theProxy.GetText("CONFIGURATOR_SHARE_CAMERAROLL_SAVED", "NA");
                theParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
                theParams.ResizeByTextSize = true;
                SendNotification("ShowMessageBox", theParams);

            }
        }
    }
}
