/*
 * Drives a change-password popup. A "ShowChangePasswordPopup" notification instantiates the view,
 * wires its button callback and fills it with localized text, and the submit button validates the
 * two fields before asking WebApiProxy to change the temporary account's password. Each web
 * request is bracketed by LoadingStart and LoadingFinish notifications under a shared key, and its
 * completion or error callback hands the follow-up to a coroutine started on ApplicationProxy. A
 * successful change shows a message box whose OK result, like the close button, hides the popup
 * and fetches the bike configurations list. From that list the most recently modified dealer
 * configuration is remembered and, if one exists, sent on in a ShowFirstLoginWelcomePopup
 * notification.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using PureMVC.Interfaces;
using alsanex.ralleria.controller;
using alsanex.ralleria.view.components;
using alsanex.ralleria.model.vo;
using DownloadThread = alsanex.ralleria.utilities.net.APIService.DownloadThread;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.param;
using alsanex.ralleria.utilities.parsers;

namespace alsanex.ralleria.view.mediators
{
	/// <summary>
	/// Change password.
	/// </summary>
	internal class ChangePasswordMediator : BaseViewMediator
	{
		public const string NAME = "ChangePasswordMediator";
	
		/// <summary>
		/// Behavior component
		/// </summary>
		protected ChangePasswordBehavior _View;

		/// <summary>
		/// Id and product name of the newest dealer configuration found by
		/// GetLastDealerConfiguredBike; -1 and empty mean none was found, which suppresses the
		/// welcome popup.
		/// </summary>
		private int _lastDealerConfiguredBikeId = -1;
		private string _lastDealerConfiguredBikeModel = string.Empty;
		/// <summary>
		/// Filled by the terms link download and read by the coroutine that opens it.
		/// </summary>
		private string _termsAndConditionsURL = string.Empty;
		
		/// <summary>
		/// Constructor
		/// </summary>
		public ChangePasswordMediator() :base(NAME)
		{
			ComponentName = "ChangePasswordView";
			
			PrefabPath = "Prefabs/Views/";
		}
		
		/// <summary>
		/// Retrieves the notifications this mediator wants to listen to.
		/// </summary>
		/// <returns>an <c>IEnumerable(string)</c> listing the interests.</returns>
		override public IEnumerable<string> ListNotificationInterests
		{
			get
			{
				// Returns a fresh array instead of extending base.ListNotificationInterests, so
				// this mediator registers for this single notification only.
				return new string[]
				{
					"ShowChangePasswordPopup"
				};
			}
		}
		
		/// <summary>
		/// Notification Handling
		/// </summary>
		/// <param name="aNotification">A notification.</param>
		public override void HandleNotification(INotification aNotification)
		{
			switch(aNotification.Name)
			{
				case "ShowChangePasswordPopup":
				{
					ShowChangePasswordPopup();
					
				}break;

				default:
				{
					base.HandleNotification(aNotification);
					
				}break;
			}
		}
		
		/// <summary>
		/// Instantiates and sets up the component behavior.
		/// </summary>
		protected override void InstantiateComponent()
		{
			base.InstantiateComponent();
			
			if(_GameObject != null)
			{
				// the _GameObject might be attached to something
				// in the scene (which does sometimes happen)
				// and we don't want that, so forcing it to be
				// positioned last. in other words, a top-level component
				_GameObject.transform.SetAsLastSibling();
				
				// get the component behavior so we can hook
				// up event handlers and stuff
				_View = _GameObject.GetComponentInChildren<ChangePasswordBehavior>();
				
				if(_View != null)
				{
					// The ids routed to OnClickHandler are the ones set in HandleLocaleUpdated:
					// close, submit and terms_and_conditions.
					_View.OnClick = new ChangePasswordBehavior.OnMenuButtonClickType(OnClickHandler);
					
					// Locale and theme are applied only once the behavior is found, since both
					// need _View.
					HandleLocaleUpdated();
					HandleThemesUpdated();
				}
			}
		}

		/// <summary>
		/// Closes and disposes the view
		/// </summary>
		override protected void HandleCloseView()
		{
			if(_View != null)
			{
				MonoBehaviour.Destroy(_View);
				_View = null;
			}
			
			// call the super class to handle the cleanup of the object
			base.HandleCloseView();
		}

		protected override void HandleLocaleUpdated ()
		{
			LocalizationProxy locale = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			// Returns without building data while the view doesn't exist; InstantiateComponent
			// calls this again once it does.
			if(locale == null || _View == null)
			{
				return;
			}
			
			Hashtable data = new Hashtable();

			data["title"] = new Hashtable();
			((Hashtable)data["title"])["label"] = locale.GetText("CHANGE_PASSWORD_VIEW_TITLE","NA");
			data["subTitle"] = new Hashtable();
			((Hashtable)data["subTitle"])["label"] = locale.GetText("CHANGE_PASSWORD_VIEW_SUBTITLE","NA");
			data["passwordLabel"] = new Hashtable();
			((Hashtable)data["passwordLabel"])["label"] = locale.GetText("LOGIN_PASSWORD","NA");
			data["repeatPasswordLabel"] = new Hashtable();
			((Hashtable)data["repeatPasswordLabel"])["label"] = locale.GetText("CHANGE_PASSWORD_VIEW_REPEAT_PASSWORD","NA");
			data["descriptionLabel"] = new Hashtable();
			((Hashtable)data["descriptionLabel"])["label"] = locale.GetText("CHANGE_PASSWORD_VIEW_DESCRIPTION", "NA");
			// The terms and close entries carry only an id and no label, so their visible text is
			// not set from here.
			data["termsAndConditionsButton"] = new Hashtable();
			((Hashtable)data["termsAndConditionsButton"])["id"] = "terms_and_conditions";
			// This generic password error text comes from an in-store email key; the per-field
			// messages set on submit use CHANGE_PASSWORD_VIEW_ERROR_n keys instead.
			data["passwordError"] = new Hashtable();
			((Hashtable)data["passwordError"])["label"] = locale.GetText("IN_STORE_EMAIL_CONFIGURATION_VIEW_ERROR_1","NA");
			data["closeButton"] = new Hashtable();
			((Hashtable)data["closeButton"])["id"] = "close";
			data["submitButton"] = new Hashtable();
			((Hashtable)data["submitButton"])["id"] = "submit";
			((Hashtable)data["submitButton"])["label"] = locale.GetText("BTN_SUBMIT","NA");
			
			if(_View != null)
			{
				_View.SetUIData(data);
			}
		}
		
		/// <summary>
		/// Handler for when the theme changes
		/// </summary>
		override protected void HandleThemesUpdated()
		{
		}
		
		/// <summary>
		/// Displays the Change Password Popup
		/// </summary>
		private void ShowChangePasswordPopup()
		{
			//Instantiate the View
			InstantiateComponent();
			
			// InstantiateComponent runs on every request for the popup; if no behavior is found,
			// nothing is parented or shown.
			if(_View == null)
			{
				return;
			}
			
			//Init with global values
			_View.Init();
			// Passing false keeps the view's local position, rotation and scale relative to the UI
			// root rather than preserving its world placement; the scale is then forced to 1 on
			// all axes.
			_View.transform.SetParent(_UI.transform, false);
			_View.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			
			//Show the View
			ShowView(true);
		}
		
		/// <summary>
		/// Handle Screen size updated
		/// </summary>
		protected override void HandleScreenSizeUpdated ()
		{					
			base.HandleScreenSizeUpdated ();
		}

		/**
		 * 	Function to validate data 
		 */
		private void ValidateData(string password, string repeatedPassword, out int passwordError, out int repeatedPasswordError)
		{
			// Error codes are 0 for no error, 1 for an empty field and 2 when the repeat differs.
			// The mismatch check runs only when both fields are non-empty: an empty password with
			// repeat "abc" gives 1 and 0, while "abc" and "abd" gives 0 and 2.
			passwordError = 0;
			repeatedPasswordError = 0;

			//***PASSWORD***
			if (string.IsNullOrEmpty (password))
			{
				passwordError = 1;
			}
			
			//***REPEATED PASSWORD***
			if (string.IsNullOrEmpty (repeatedPassword))
			{
				repeatedPasswordError = 1;
			}
			else if (passwordError == 0 && repeatedPasswordError == 0 && password.CompareTo(repeatedPassword) != 0)
			{
				repeatedPasswordError = 2;
			}
		}

		/// <summary>
		/// Handler for when the close button is clicked
		/// </summary>
		protected void OnClickHandler(string aID)
		{
			switch(aID)
			{
				case "close":
				{
					// play the generic button sound ignoring the notification
					PlayGenericButtonSound(false);

					ShowView(false);
					// Closing also triggers the configurations fetch, the same follow-up as
					// confirming the success message.
					GetConfigurationsList();

				}break;

				case "submit":
				{
					PlayGenericButtonSound(false);

					if(_View != null)
					{
						string password = string.Empty;
						string repeatedPassword = string.Empty;

						_View.GetData(out password, out repeatedPassword);

						int passwordError = 0;
						int repeatedPasswordError = 0;
						// Both values come from the view's input fields; only the returned codes
						// decide whether the request is sent.
						ValidateData (password, repeatedPassword, out passwordError, out repeatedPasswordError);

						if (passwordError == 0 && repeatedPasswordError == 0)
						{
							//View data with empty data
							_View.SetErrorMessages(string.Empty, string.Empty);

							//Hide all error message
							_View.SetShowErrorMessages(false, false);

							//Show loading
							SendNotification("LoadingStart", "ChangePassword");
							// The loading overlay opens before the request and is closed by the
							// success or error coroutine under the same "ChangePassword" key.
							SendNotification("LoadingProgressInfo", new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.CHANGE_PASSWORD, 0, false, null, null));

							//WebApiProxy reference
							WebApiProxy webApiProxy = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;
							if(webApiProxy == null)
							{
								return;
							}

							//Change temporary user password
							Debug.Log ("Change password for temporary account");
							// Only the first field is sent; the repeated value serves just the
							// local match check.
							webApiProxy.ChangeTemporaryUserPassword(password,new DownloadThread.onDownloadComplete(OnChangePasswordCompleted), new DownloadThread.onDownloadError(OnChangePasswordError));
						}
						else
						{
							LocalizationProxy locale = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
							if(locale == null)
							{
								return;
							}

							// The code is appended to the key, so code 2 reads
							// CHANGE_PASSWORD_VIEW_ERROR_2; a zero code leaves that field's
							// message empty and hidden.
							string passwordErrorMsg = (passwordError == 0) ? string.Empty : locale.GetText("CHANGE_PASSWORD_VIEW_ERROR_"+passwordError,"NA");
							string repeatedPasswordErrorMsg = (repeatedPasswordError == 0) ? string.Empty : locale.GetText("CHANGE_PASSWORD_VIEW_ERROR_"+repeatedPasswordError,"NA");

							//Set the error messages
							_View.SetErrorMessages(passwordErrorMsg, repeatedPasswordErrorMsg);
							
							//Hide/Display all error message
							_View.SetShowErrorMessages(!(passwordError == 0), !(repeatedPasswordError == 0));
						}
					}
				}break;

				case "terms_and_conditions":
				{
					WebApiProxy webApiProxy = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;
					if(webApiProxy != null)
					{
						// The "GetTermsAndConditionsList" key is closed by either terms coroutine;
						// the progress info reuses the change-password progress type.
						SendNotification("LoadingStart", "GetTermsAndConditionsList");
					
						SendNotification("LoadingProgressInfo", new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.CHANGE_PASSWORD, 0, false, null, null));
					
						//Get the list
						webApiProxy.GetTermsAndConditionsLinks(new DownloadThread.onDownloadComplete(OnTermsAndConditionsLinksDownloadCompleted),
						                                       new DownloadThread.onDownloadError(OnTermsAndConditionsLinksDownloadError));
					}
				}break;

				default:
					break;
			}
		}

		/**
		 *  Callback function with response to Request URL call 
		 */
		private void OnChangePasswordCompleted(string data)
		{	
			Debug.Log( "Change password request completed : \n" + data + "\n" );
			// Success requires a Hashtable whose "request" value converts to 200; a missing key or
			// another code sends the "message" text, or an empty string, to the error path. A
			// response that doesn't decode to a Hashtable skips these checks and reaches the
			// success coroutine.
			Hashtable hashtable = (Hashtable)MiniJSON.jsonDecode(data, false);
			if(hashtable != null)
			{
				bool requestResult = false;
				if(hashtable.ContainsKey("request"))
				{
					int requestCode = Convert.ToInt32(hashtable["request"]);
					requestResult = (requestCode == 200);
				}
				else
				{
					requestResult = false;
				}

				if(!requestResult)
				{
					string errorMsg = hashtable.ContainsKey("message") ? (string)hashtable["message"] : string.Empty;
					OnChangePasswordError(errorMsg);
					return;
				}
			}

			ApplicationProxy applicationProxy = (ApplicationProxy)Facade.RetrieveProxy("ApplicationProxy");
			// The follow-up work runs in a coroutine started on ApplicationProxy rather than
			// inline in the download callback.
			applicationProxy.StartCoroutine(ChangePasswordSuccess);
		}
		
		/**
		 *  Callback function with error to Request Login Profile 
		 */
		private void OnChangePasswordError(string error)
		{	
			Debug.Log( "Error in request to change password\n" + error + "\n" );
			ApplicationProxy applicationProxy = (ApplicationProxy)Facade.RetrieveProxy("ApplicationProxy");
			// Transport errors and non-200 responses both end here and show the same localized
			// error box, with no callback.
			applicationProxy.StartCoroutine(ChangePasswordError);
		}

		IEnumerator ChangePasswordSuccess()
		{
			//Tell we are done
			SendNotification("LoadingFinish", "ChangePassword");

			LocalizationProxy locale = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			if(locale == null)
			{
				yield return null;
			}
			
			//Display one more message box
			MessageBoxParams theParams = new MessageBoxParams();
			theParams.Body = locale.GetText("CHANGE_PASSWORD_SUCCESS",	"NA");
			theParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
			theParams.ResizeByTextSize = true;
			// Only this box has a callback; its result decides whether the popup closes and the
			// configurations are fetched.
			theParams.Callback = new MessageBoxBehavior.OnMessageBoxResultType(OnChangePasswordSuccessPopupResult);
			SendNotification("ShowMessageBox", theParams);
			
			yield return null;
		}
		
		IEnumerator ChangePasswordError()
		{
			//Tell we are done
			SendNotification("LoadingFinish", "ChangePassword");
			
			LocalizationProxy locale = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			if(locale == null)
			{
				yield return null;
			}
			
			//Display one more message box
			MessageBoxParams theParams = new MessageBoxParams();
			theParams.Body = locale.GetText("CHANGE_PASSWORD_ERROR",	"NA");
			theParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
			theParams.ResizeByTextSize = true;
			theParams.Callback = null;
			SendNotification("ShowMessageBox", theParams);
			
			yield return null;
		}
		
		private void OnTermsAndConditionsLinksDownloadCompleted(string data)
		{	
			ApplicationProxy applicationProxy = (ApplicationProxy)Facade.RetrieveProxy("ApplicationProxy");
			
			// Cleared first so that a failed lookup never reopens a previous link.
			_termsAndConditionsURL = string.Empty;
			
			LocalizationProxy locale = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			if(locale != null)
			{
				Hashtable result = (Hashtable)MiniJSON.jsonDecode(data, false);
				// The response maps publication ids to links, and the entry for
				// locale.CurrentPublicationID is taken. When any step fails the URL stays empty,
				// but the success coroutine still runs.
				if(result != null && result.ContainsKey(locale.CurrentPublicationID))
				{
					_termsAndConditionsURL = (string)result[locale.CurrentPublicationID];
				}
			}
			
			applicationProxy.StartCoroutine(TermsAndConditionsLinksDownloadSuccess);
		}
		
		/**
		 *  Callback function with error to Request Login Profile 
		 */
		private void OnTermsAndConditionsLinksDownloadError(string error)
		{	
			ApplicationProxy applicationProxy = (ApplicationProxy)Facade.RetrieveProxy("ApplicationProxy");
			applicationProxy.StartCoroutine(TermsAndConditionsLinksDownloadError);
		}
		
		IEnumerator TermsAndConditionsLinksDownloadSuccess()
		{
			SendNotification("LoadingFinish", "GetTermsAndConditionsList");
			
			Application.OpenURL(_termsAndConditionsURL);
			
			yield return null;
		}
		
		IEnumerator TermsAndConditionsLinksDownloadError()
		{
			SendNotification("LoadingFinish", "GetTermsAndConditionsList");
			
			yield return null;
		}
		
		private void OnChangePasswordSuccessPopupResult(string id, uint code)
		{
			// Any result code other than 1 leaves the popup open and skips the fetch.
			if(code != 1)
			{
				return;
			}

			ShowView(false);
			GetConfigurationsList();
		}

		private void GetConfigurationsList()
		{
			WebApiProxy webApiProxy = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;
			
			if(webApiProxy != null)
			{
				// Opened here and closed by GetBikeConfigurationsSuccess or
				// GetBikeConfigurationsError.
				SendNotification("LoadingStart", "GetBikeConfigurations");
				SendNotification("LoadingProgressInfo", new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.GET_CONFIGURATIONS_LIST, 0, false, null, null));
				
				//Get the list
				Debug.Log ("Get bike configurations list");
				webApiProxy.GetBikeConfigurations(new DownloadThread.onDownloadComplete(OnGetBikeConfigurationsCompleted),
				                                  new DownloadThread.onDownloadError(OnGetBikeConfigurationsError));
			}
		}
		
		private void OnGetBikeConfigurationsCompleted(string data)
		{	
			Debug.Log( "Get bike configurations completed : \n" + data + "\n" );
			
			// The response must decode to a JSON array; anything else goes to the error path. A
			// decoded array overwrites both remembered fields even when no dealer entry matches.
			ArrayList list = MiniJSON.jsonDecode(data, false) as ArrayList;
			if(list != null)
			{
				//GetLastList
				GetLastDealerConfiguredBike(list, out _lastDealerConfiguredBikeId, out _lastDealerConfiguredBikeModel);
			}
			else
			{
				OnGetBikeConfigurationsError(string.Empty);
				return;
			}
			ApplicationProxy applicationProxy = (ApplicationProxy)Facade.RetrieveProxy("ApplicationProxy");
			applicationProxy.StartCoroutine(GetBikeConfigurationsSuccess);
		}

		private void GetLastDealerConfiguredBike(ArrayList configList, out int id, out string modelName)
		{
			// lastDate starts at now but is replaced by the first qualifying entry, since id == -1
			// forces that branch; later entries win only with a strictly later date.
			DateTime lastDate = DateTime.Now;
			id = -1;
			modelName = string.Empty;

			ProductDataProxy productProxy = Facade.RetrieveProxy("ProductDataProxy") as ProductDataProxy;
			if(productProxy == null)
			{
				return;
			}

			// Only entries that have a "dealer" key and a model code that ProductDataProxy
			// resolves are counted. For example, two such entries dated two days apart give the
			// later one's id; with equal dates, the earlier-listed entry is kept.
			foreach (Hashtable item in configList)
			{
				if(item.Contains("dealer"))
				{
					int theId = Convert.ToInt32(item["id"]);
					string theModel = (string)item["model"];
					DateTime modDate = DateTime.Parse((string)item["lastModDate"]);
					
					// The resolved model supplies its ProductName, which is what gets remembered
					// instead of the raw code.
					ModelVO modelVO = productProxy.GetModelByCode(theModel, 0);
					if(modelVO != null)
					{
						if(id == -1)
						{
							id = theId;
							modelName = modelVO.ModelDetails.ProductName;
							lastDate = modDate;
						}
						else if(modDate.CompareTo(lastDate) > 0)
						{
							id = theId;
							modelName = modelVO.ModelDetails.ProductName;
							lastDate = modDate;
						}
					}
				}
			}
		}

		private void OnGetBikeConfigurationsError(string error)
		{	
			Debug.Log( "Error getting bike configurations list \n" + error + "\n" );
			ApplicationProxy applicationProxy = (ApplicationProxy)Facade.RetrieveProxy("ApplicationProxy");
			applicationProxy.StartCoroutine(GetBikeConfigurationsError);
		}
		
		IEnumerator GetBikeConfigurationsSuccess()
		{
			SendNotification("LoadingFinish", "GetBikeConfigurations");
			
			if(_lastDealerConfiguredBikeId != -1)
			{
				// The body joins id and product name with a semicolon, so id 42 becomes "42;"
				// followed by the name.
				SendNotification("ShowFirstLoginWelcomePopup", _lastDealerConfiguredBikeId + ";" + _lastDealerConfiguredBikeModel);
			}
			
			yield return null;
		}
		
		IEnumerator GetBikeConfigurationsError()
		{
			SendNotification("LoadingFinish", "GetBikeConfigurations");
			
			yield return null;
		}
	}
}
