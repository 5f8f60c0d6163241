/*
 * Drives the settings screen and keeps it in step with the rest of the application. It shows the
 * screen only in the Settings application state. When the view is created, its click, country and
 * toggle callbacks are wired and the build version is shown. When the view starts, it fills
 * localized labels, themes, the country list and the user's current settings, in that order.
 * Clicks and toggles update the user profile, application segments or product proxy and send
 * notifications. A country change is not applied at once: the chosen publication ID is held in
 * _NewPubId and sent as "RequestLocaleUpdate" only when the view closes.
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
using alsanex.ralleria.view.components;
using UnityEngine;

namespace alsanex.ralleria.view.mediators
{
    class SettingsViewMediator : BaseViewMediator
    {
        public new const string NAME = "SettingsMediator";
        protected SettingsViewBehavior _SettingsView;
        /// <summary>
        /// Publication ID picked in the country list but not yet applied; null means nothing is
        /// pending. OnCountryChanged sets it, and HandleCloseView sends and clears it.
        /// </summary>
        protected String _NewPubId;

        public SettingsViewMediator() : base(NAME)
        {
            ComponentName = "SettingsView";
            PrefabPath = "Prefabs/Views/";
        }

        //-------------------------
        // Create and destroy component
        //-------------------------
        protected override void InstantiateComponent()
        {
            base.InstantiateComponent();
            // If the base call produced no GameObject, no callbacks are wired and the version
            // label is not set.
            if (_GameObject != null)
            {
                _SettingsView = _GameObject.GetComponentInChildren<SettingsViewBehavior>();
                if (_SettingsView != null)
                {
                    // The callbacks are assigned rather than added, so a new instantiation
                    // replaces any earlier handlers.
                    _SettingsView.OnClick = OnClickHandler;
                    _SettingsView.OnCountrySelectionChanged = OnCountryChanged;
                    _SettingsView.OnButtonToggled = OnButtonToggled;

                    ApplicationProxy theApplicationProxy = Facade.RetrieveProxy(ApplicationProxy.NAME) as ApplicationProxy;
                    // The version string is set once, at creation; HandleLocaleUpdated does not
                    // touch it.
                    string theVersionNumber = theApplicationProxy.BuildInfo.GetVersionString();
                    _SettingsView.SetVersionNumber(theVersionNumber);
                }
            }
        }

        protected override void HandleCloseView()
        {
            // Order matters: drop the behaviour, flush any pending country change, then let the
            // base close the view. If the locale request leads back into HandleLocaleUpdated, the
            // null _SettingsView makes it return early.
            if (_SettingsView != null)
            {
                // Only the SettingsViewBehavior component is destroyed here, not its GameObject.
                UnityEngine.Object.Destroy(_SettingsView);
                _SettingsView = null;
            }

            if(_NewPubId != null)
            {
                SendNotification("RequestLocaleUpdate", _NewPubId);
                // Cleared so that a later close does not resend the same locale request.
                _NewPubId = null;
            }

            base.HandleCloseView();
        }

        //-------------------------
        // Update and populate UI
        //-------------------------
        protected override void HandleLocaleUpdated()
        {
            base.HandleLocaleUpdated();
            // The locale can change while the settings view does not exist, and then there is
            // nothing to fill.
            if (_SettingsView == null)
            {
                return;
            }
            LocalizationProxy theLocalizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
            // Each key names a UI element and maps to a Hashtable holding "id" (the string later
            // passed to OnClickHandler), "label", or "leftSideLabel"/"rightSideLabel" for
            // two-sided toggles. The ids "close" and "reset_tutorials" must match the cases in
            // OnClickHandler.
            Hashtable theMap = new Hashtable();
            theMap["closeButton"] = new Hashtable();
            (theMap["closeButton"] as Hashtable)["id"] = "close";
            theMap["resetTutorialsButton"] = new Hashtable();
            (theMap["resetTutorialsButton"] as Hashtable)["id"] = "reset_tutorials";
            (theMap["resetTutorialsButton"] as Hashtable)["label"] = theLocalizationProxy.GetText("SETTINGS_RESET_TUTORIALS_BUTTON", "NA");
            theMap["title"] = new Hashtable();
            (theMap["title"] as Hashtable)["label"] = theLocalizationProxy.GetText("SETTINGS_TITLE", "NA");
            theMap["subtitle"] = new Hashtable();
            (theMap["subtitle"] as Hashtable)["label"] = theLocalizationProxy.GetText("SETTINGS_SUBTITLE", "NA");
            theMap["notificationsLabel"] = new Hashtable();
            (theMap["notificationsLabel"] as Hashtable)["label"] = theLocalizationProxy.GetText("SETTINGS_NOTIFICATIONS", "NA");
            theMap["tutorialsLabel"] = new Hashtable();
            (theMap["tutorialsLabel"] as Hashtable)["label"] = theLocalizationProxy.GetText("SETTINGS_RESET_TUTORIALS_LABEL", "NA");
            theMap["audioLabel"] = new Hashtable();
            (theMap["audioLabel"] as Hashtable)["label"] = theLocalizationProxy.GetText("SETTINGS_AUDIO_LABEL", "NA");
            theMap["countryLabel"] = new Hashtable();
            (theMap["countryLabel"] as Hashtable)["label"] = theLocalizationProxy.GetText("SETTINGS_COUNTRY", "NA");
            theMap["selectRangesLabel"] = new Hashtable();
            (theMap["selectRangesLabel"] as Hashtable)["label"] = theLocalizationProxy.GetText("IN_STORE_SETTINGS_VIEW_SELECT_RANGES", "NA");
            // Both toggle buttons use the same yes/no texts, yes on the left and no on the right.
            theMap["notificationsToggleButton"] = new Hashtable();
            (theMap["notificationsToggleButton"] as Hashtable)["leftSideLabel"] = theLocalizationProxy.GetText("MESSAGE_BOX_YES", "NA");
            (theMap["notificationsToggleButton"] as Hashtable)["rightSideLabel"] = theLocalizationProxy.GetText("MESSAGE_BOX_NO", "NA");
            theMap["audioToggleButton"] = new Hashtable();
            (theMap["audioToggleButton"] as Hashtable)["leftSideLabel"] = theLocalizationProxy.GetText("MESSAGE_BOX_YES", "NA");
            (theMap["audioToggleButton"] as Hashtable)["rightSideLabel"] = theLocalizationProxy.GetText("MESSAGE_BOX_NO", "NA");
            _SettingsView.SetUIData(theMap);
        }

        /// <summary>
        /// There is no null check on _SettingsView; the only call is from OnStartView, after its
        /// check.
        /// </summary>
        protected void HandleCountryDataLoaded()
        {
            LocalizationProxy theProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
            List<string> theNamesList = theProxy.GetCountryNamesList();
            _SettingsView.PopulateCountriesList(theNamesList);
        }

        protected override void HandleApplicationStateUpdated(AppStateVO aState)
        {
            // Any state other than Settings hides the view.
            ShowView(aState.State == ApplicationState.Settings);
        }

        protected override void OnStartView()
        {
            // Labels, themes and the country list are filled before UpdateUI, so the country index
            // it receives points into a list that is already populated.
            if (IsActive && _SettingsView != null && IsActive)
            {
                HandleLocaleUpdated();
                HandleThemesUpdated();
                HandleCountryDataLoaded();

                // get the latest user settings in once pot as opposed to listening to 3 messages
                var userProxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
                var localisationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
                WebApiProxy theWebApiProxy = Facade.RetrieveProxy(WebApiProxy.NAME) as WebApiProxy;
                if (userProxy != null && localisationProxy != null && theWebApiProxy != null)
                {
                    // The current publication is turned into a list index, the reverse of the
                    // GetPubIdByIndex lookup in OnCountryChanged.
                    int theIndex = localisationProxy.GetIndexByPubId(localisationProxy.CurrentPublicationID);
                    
                    // The last argument is true for every user type except dealer.
                    _SettingsView.UpdateUI(userProxy.UserSettings.ReceiveNotifications, // Notification settings
                        userProxy.UserSettings.AudioOn, // Audio settings
                        theIndex, // Countries
                        theWebApiProxy.UserType != WebApiProxy.USER_TYPE.TYPE_DEALER);
                }
            }
        }

        //-------------------------
        // Handle button click
        //-------------------------
        protected void OnClickHandler(string aID)
        {
            // The sound plays before the switch, so even unrecognised ids make a click sound.
            PlayGenericButtonSound(false);
            switch (aID)
            {
                case "close":
                    if (_SettingsView != null)
                    {
                        _SettingsView.CloseCountriesList();
                    }
                    // Going to Home makes HandleApplicationStateUpdated hide this view.
                    SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.Home, ApplicationSubState.Default));
                    break;
                case "reset_tutorials":
                    UserProfileProxy theUserProfileProxy =  Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
                    if (theUserProfileProxy == null)
                    {
                        return;
                    }
                    // Tutorials are reset right away. The message box that follows has only an OK
                    // button and no callback, so it just informs the user.
                    theUserProfileProxy.ResetTutorials();

                    // inform user with message box
                    LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
                    if (localizationProxy == null)
                    {
                        return;
                    }
                    MessageBoxParams temp = new MessageBoxParams();
                    temp.Body = localizationProxy.GetText("SETTINGS_RESET_TUTORIALS_QUESTION", "NA");
                    temp.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
                    temp.ResizeByTextSize = true;
                    temp.ID = "reset_tutorials";
                    temp.Callback = null;
                    SendNotification("ShowMessageBox", temp);
                    break;
            }
        }

        protected void OnCountryChanged(int index)
        {
            PlayGenericButtonSound(false);
            ProductDataProxy theProductProxy = Facade.RetrieveProxy(ProductDataProxy.NAME) as ProductDataProxy;
            if (theProductProxy == null)
            {
                return;
            }
            // License codes are cleared on every country selection, even when the current country
            // is picked again.
            theProductProxy.LicenseCodes = new List<string>();
            
            LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
            if (localizationProxy != null)
            {
                string pubId = localizationProxy.GetPubIdByIndex(index);
                // Picking the current publication sets nothing. For example, if the list index
                // maps back to CurrentPublicationID, _NewPubId keeps its old value.
                if (pubId != localizationProxy.CurrentPublicationID)
                {
                    _NewPubId = pubId;
                    // The new ID is sent only when HandleCloseView runs, not here.
                    ShowView(false);
                    SendNotification("PlaySound", new SoundPlayParams("NOTIFICATIONS_YES", false));
                }
            }
        }

        protected void OnButtonToggled(string buttonName, int index, bool on)
        {
            // Every toggle plays this sound, including unrecognised button names.
            SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_WHEEL_LIST", false));
            switch (buttonName)
            {
                case "notifications":
                    UserProfileProxy theUserProfileProxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
                    if (theUserProfileProxy != null)
                    {
                        theUserProfileProxy.UserSettings.ReceiveNotifications = on;
                        // Each preference change is saved straight away.
                        theUserProfileProxy.SaveSettings();
                    }
                    break;
                case "audio":
                    UserProfileProxy theUserProfileProxy2 = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
                    if (theUserProfileProxy2 != null)
                    {
                        theUserProfileProxy2.UserSettings.AudioOn = on;
                        theUserProfileProxy2.SaveSettings();
                    }
                    // Sent even when the user profile proxy is missing, so audio listeners still
                    // react.
                    SendNotification("AudioOptionChanged", on);
                    break;
                case "segment_button":
                    ApplicationProxy theApplicationProxy = Facade.RetrieveProxy(ApplicationProxy.NAME) as ApplicationProxy;
                    // Out-of-range indexes are ignored. With 3 segments, index 3 changes nothing,
                    // yet settings are still saved and the range bar is still reloaded.
                    if (theApplicationProxy != null && index >= 0 && index < theApplicationProxy.Segments.Count)
                    {
                        theApplicationProxy.Segments[index].active = on;    
                    }

                    UserProfileProxy theUserProfileProxy3 = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
                    if (theUserProfileProxy3 != null)
                    {
                        theUserProfileProxy3.SaveSettings();
                    }
                    SendNotification("RangeSelectBarReload", null);
                    break;
            }
        }
    }    
}
