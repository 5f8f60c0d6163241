/*
 * Shows a password popup that guards a change of application state. A "ShowCredentialsPopup"
 * notification carries the target state; the mediator builds the view, puts it on top, remembers
 * the state and shows it. On OK the entered password is validated, then checked against the stored
 * hash from the web API proxy through MD5HashUtility. A match hides the popup and requests the
 * stored state. A mismatch shows a localized message box, and failed validation shows inline error
 * labels. Close only hides the popup.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using Etcetera;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.view.components;
using alsanex.ralleria.view.mediators;
using alsanex.ralleria.utilities.md5;

namespace alsanex.ralleria.view.mediators
{
    class CredentialsViewMediator : BaseViewMediator
	{
		new public const string NAME = "CredentialsViewMediator";
		
		protected CredentialsViewBehavior _View;

		AppStateVO _nextState;

		// Constructor...
		public CredentialsViewMediator() : base(NAME)
		{
			//
			ComponentName = "CredentialsView";
			PrefabPath = "Prefabs/InStoreApp/Views/";
		}

		// Override...
		public override IEnumerable<string> ListNotificationInterests
		{
			get
			{
				// Only this notification is listed and the base list is not included, so the
				// mediator receives just this one.
				return new string[]
					{
                        "ShowCredentialsPopup",
					};
			}
		}

		// Override...
		public override void HandleNotification(INotification aNotification)
		{
			switch (aNotification.Name)
			{
                case "ShowCredentialsPopup":
					// The body must be an AppStateVO; the cast throws on any other type.
					ShowCredentialsPopup((AppStateVO) aNotification.Body);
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
                _GameObject.transform.SetAsLastSibling();

				//
				_View = _GameObject.GetComponentInChildren<CredentialsViewBehavior>();
				
				if(_View != null)
				{
					_View.OnClick = OnClickHandler;
					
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
				// Destroys only the behaviour component and clears the reference so later handlers
				// skip the view.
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
			
			Hashtable nls = new Hashtable();
			nls["closeButton"] = new Hashtable();					((Hashtable) nls["closeButton"])[TextKeys.ID]				= "close";
			nls["title"] = new Hashtable();							((Hashtable) nls["title"])[TextKeys.LABEL]					= LocalizationProxy.GetText(LocalizationVO.CREDENTIALS_VIEW_TITLE, LocalizationVO.NOT_AVAILABLE);
            nls["subTitle"] = new Hashtable();                      ((Hashtable) nls["subTitle"])[TextKeys.LABEL]	            = LocalizationProxy.GetText(LocalizationVO.CREDENTIALS_VIEW_SUBTITLE, LocalizationVO.NOT_AVAILABLE);
            nls["emailAddressLabel"] = new Hashtable();				((Hashtable) nls["emailAddressLabel"])[TextKeys.LABEL]		= LocalizationProxy.GetText(LocalizationVO.LOGIN_EMAIL, LocalizationVO.NOT_AVAILABLE);
            nls["passwordLabel"] = new Hashtable();				    ((Hashtable) nls["passwordLabel"])[TextKeys.LABEL]		    = LocalizationProxy.GetText(LocalizationVO.LOGIN_PASSWORD, LocalizationVO.NOT_AVAILABLE);
            // The id "ok" is the one OnClickHandler handles for submit.
            nls["okButton"] = new Hashtable();                      ((Hashtable) nls["okButton"])[TextKeys.ID]                  = "ok";
                                                                    ((Hashtable) nls["okButton"])[TextKeys.LABEL]               = LocalizationProxy.GetText(LocalizationVO.BTN_SUBMIT, LocalizationVO.NOT_AVAILABLE);

            if (_View != null) 
            {
				_View.SetUIData(nls);
            }
		}
		
		// Override...
		protected override void HandleThemesUpdated() 
		{
		}
		
        private void ShowCredentialsPopup(AppStateVO nextState)
		{
            // This must run first, because _View is assigned only inside InstantiateComponent; if
            // it is still null the popup is not shown and the state is not stored.
            InstantiateComponent();

            if (_View == null)
                return;

            _nextState = nextState;

			_View.Init();

            // Show the view...
            _View.transform.SetParent(_UI.transform, false);
            _View.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			ShowView(true);
		}
		
		// Override...
		protected override void HandleScreenSizeUpdated()
		{			
			base.HandleScreenSizeUpdated();
		}

        /// <summary>
        /// A zero code means valid. The email is never flagged, and an empty or null password gives
        /// passwordError 1. Codes build localization keys in OnClickHandler, so code 1 reads
        /// "IN_STORE_EMAIL_CONFIGURATION_VIEW_ERROR_1".
        /// </summary>
        private void ValidateData( string emailAddress, string password, out int emailAddressError, out int passwordError )
        {
            emailAddressError = 0;
            passwordError = 0;

            if (string.IsNullOrEmpty(password) )
            {
                passwordError += 1;
            }
        }

        protected void OnClickHandler(string aID)
		{
			switch (aID)
			{
				case "close":
					PlayGenericButtonSound(false);
					// Close hides the popup but keeps _nextState; a new "ShowCredentialsPopup"
					// replaces it.
					ShowView(false);
					break;

				case "ok":
					PlayGenericButtonSound(false);
					
					string emailAddress = string.Empty;
					string password = string.Empty;
					
                        // Validate...
                        if ( _View != null )
                        {
                            _View.GetData( out emailAddress, out password );

                            int emailAddressError = 0;
                            int passwordError = 0;

                            ValidateData( emailAddress, password, out emailAddressError, out passwordError );

                            if(emailAddressError == 0 && passwordError == 0)
                            {
                                // Clears any errors left from an earlier failed attempt before
                                // checking the password.
                                _View.SetErrorMessages( string.Empty, string.Empty );
                                _View.SetShowErrorMessages( false, false );

                                WebApiProxy apiProxy = Facade.RetrieveProxy( WebApiProxy.NAME ) as WebApiProxy;

                                if ( apiProxy == null )
                                {
                                    // Without the API proxy no check happens and the popup stays
                                    // open silently.
                                    return;
                                }

                                string storedDealerCode = string.Empty;
                                string storedPasswordHash = string.Empty;

                                apiProxy.GetStoredCredentials( out storedDealerCode, out storedPasswordHash );

                                // The typed password is checked against the stored MD5 hash rather
                                // than against a stored plain text.
                                bool verified = MD5HashUtility.CheckMD5Hash( storedPasswordHash, password );

                                // Both a match and a stored target state are needed; a correct
                                // password with no target state still shows the mismatch box.
                                if ( verified && _nextState != null )
                                {
                                    // Hide the pop-up...
                                    ShowView( false );

                                    // Go to the nextState...
                                    this.SendNotification("ReqApplicationStateChange", _nextState);
                                }
                                else
                                {
                                    // Password doesn't match
                                    LocalizationProxy localizationProxy = Facade.RetrieveProxy( LocalizationProxy.NAME ) as LocalizationProxy;

                                    if ( localizationProxy == null )
                                    {
                                        return;
                                    }

                                    MessageBoxParams mbvo = new MessageBoxParams();
                                    mbvo.ResizeByTextSize = true;
                                    mbvo.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
                                    // The box has only a body and no header or callback; OK just
                                    // closes it and leaves the popup open.
                                    mbvo.Body = localizationProxy.GetText( LocalizationVO.CREDENTIALS_VIEW_PASSWORD_DOES_NOT_MATCH, LocalizationVO.NOT_AVAILABLE );

                                    this.SendNotification("ShowMessageBox", mbvo);
                                }
                            }
                            else
                            {
                                LocalizationProxy localizationProxy = Facade.RetrieveProxy( LocalizationProxy.NAME ) as LocalizationProxy;

                                if ( localizationProxy == null )
                                {
                                    return;
                                }

                                string emailAddressErrorLabel = string.Empty;

                                if ( emailAddressError != 0 )
                                {
                                    // The error code is added to a fixed key prefix, so each code
                                    // needs its own localized entry.
                                    emailAddressErrorLabel = localizationProxy.GetText( "IN_STORE_EMAIL_CONFIGURATION_VIEW_ERROR_" + emailAddressError, LocalizationVO.NOT_AVAILABLE );
                                }

                                string passwordErrorLabel = string.Empty;

                                if ( passwordError != 0 )
                                {
                                    passwordErrorLabel = localizationProxy.GetText( "IN_STORE_EMAIL_CONFIGURATION_VIEW_ERROR_" + passwordError, LocalizationVO.NOT_AVAILABLE );
                                }

                                _View.SetErrorMessages( emailAddressErrorLabel, passwordErrorLabel );
                                // Each field's error is shown only for a non-zero code; an empty
                                // password gives (false, true).
                                _View.SetShowErrorMessages(!( emailAddressError == 0 ), ! (passwordError == 0 ) );
                            }
                        }
					break;
				default:
					break;
			}
		}
	}
}
