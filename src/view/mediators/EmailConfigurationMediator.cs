/*
 * Drives the popup that emails the current bike configuration. A SHOW_EMAIL_CONFIGURATION_POPUP
 * notification builds the view and pushes localized labels into it, and the view reports button
 * ids back through OnClickHandler. On "send", the form fields are checked into numeric error
 * codes. Failures become localized messages shown beside the fields, while a valid form goes to
 * the web API with the current configuration id and locale. Both the completion and error paths
 * end in a coroutine that sends LOADING_FINISH, matching the LOADING_START sent before the
 * request.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using alsanex.ralleria.utilities.parsers;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.param;
using alsanex.ralleria.view.components;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.controller.notes;

namespace alsanex.ralleria.view.mediators
{
	/// <summary>
	/// EmailConfigurationMediator class.<br/>
	/// Mediator for the email configuration popup.<br/>
	/// Extends the BaseViewMediator class.<br/>
	/// This handles user input and sends the current configuration by email.<br/>
	/// </summary>
	class EmailConfigurationMediator : BaseViewMediator
	{
		/// <summary>
		/// NAME constant.<br/>
		/// The Mediator name.
		/// </summary>
		public new const string NAME = "EmailConfigurationMediator";

		// Properties
		/// <summary>
		/// The reference to the EmailConfigurationBehavior.
		/// </summary>
		protected EmailConfigurationBehavior _View;


		/// <summary>
		/// Reset to false on every valid send and set only from an "isTemporary" entry in a
		/// successful response.
		/// </summary>
		private bool _isTemporaryAccount;
		/// <summary>
		/// Product name of the configured model, captured on send so the success popup can show it
		/// after the request finishes.
		/// </summary>
		private string _bikeModel = string.Empty;
		/// <summary>
		/// First and last name are kept between send and completion, because the completion
		/// callback receives only the raw response text.
		/// </summary>
		private string _firstName = string.Empty;
		private string _lastName = string.Empty;


		/// <summary>
		/// Constructor.
		/// </summary>
		public EmailConfigurationMediator()
			: base(NAME)
		{
			ComponentName = "EmailConfigurationView";
			PrefabPath = "Prefabs/Views/";
		}
		
		/// <summary>
		/// Register for Interests.
		/// </summary>
		/// <returns>array of notifcation names</returns>
		public override IEnumerable<string> ListNotificationInterests
		{
			get
			{
				return new[]
				{
					ViewNotes.SHOW_EMAIL_CONFIGURATION_POPUP
				};
			}
		}
		
		/// <summary>
		/// Handle incoming messages
		/// </summary>
		/// <param name="aNotification"> "EmailConfigurationMediator"</param>
		public override void HandleNotification(PureMVC.Interfaces.INotification aNotification)
		{
			switch (aNotification.Name)
			{
				case ViewNotes.SHOW_EMAIL_CONFIGURATION_POPUP:
				{
					ShowEmailConfigurationPopup();
					break;
				}
				default:
				{
					base.HandleNotification(aNotification);
					break;
				}
			}
		}
		
		// Handlers
		/// <summary>
		/// Instantiates the behavior component.<br/>
		/// Instantiates the EmailConfigurationBehavior from the prefabs into the screen.
		/// </summary>
		protected override void InstantiateComponent()
		{
			base.InstantiateComponent();
			
			// If the base call produced no object, nothing below runs and _View keeps its previous
			// value.
			if (_GameObject != null)
			{
				// Moving to the back of the list will draw it last and place it on top of all other views
				_GameObject.transform.SetAsLastSibling();
				
				// Get the component!
				_View = _GameObject.GetComponentInChildren<EmailConfigurationBehavior>();
				// The click handler and labels are wired only once the behavior is found; callers
				// test _View for null afterwards to detect a failed instantiation.
				if (_View != null)
				{
					// Set the delegate callback to call this class's function "OnClick"
					_View.OnClick = OnClickHandler;
					
					// Update the text!
					HandleLocaleUpdated();
					
					// Update theme
					HandleThemesUpdated();
				}
			}
		}
		
		/// <summary>
		/// Handler to close the view and remove the reference to the display component.
		/// </summary>
		protected override void HandleCloseView()
		{
			if (_View != null)
			{
				// Only the behavior component is destroyed here; the base handler then does its
				// own close work.
				GameObject.Destroy(_View);
				_View = null;
			}
			
			base.HandleCloseView();
		}
		
		/// <summary>
		/// Handler for locale change.<br/>
		/// Feeds the language strings to the behavior using SetUIData(hashtable).
		/// </summary>
		protected override void HandleLocaleUpdated()
		{
			LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			// Without the proxy or a view there is nothing to fill, which is why
			// InstantiateComponent calls this only after _View is set.
			if (localizationProxy == null || _View == null) { return; }
			
			// Each key names a view element and maps to a nested table of its properties: "label"
			// holds localized text with "NA" as the fallback, and "id" is the string the view
			// passes back to OnClickHandler.
			Hashtable uiData = new Hashtable();
			
			uiData["title"] = new Hashtable();
			(uiData["title"] as Hashtable)["label"] = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_VIEW_TITLE", "NA");
			
			uiData["subTitle"] = new Hashtable();
			(uiData["subTitle"] as Hashtable)["label"] = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_VIEW_SUBTITLE", "NA");
			
			// The id must match the "close" case in OnClickHandler.
			uiData["closeButton"] = new Hashtable();
			(uiData["closeButton"] as Hashtable)["id"] = "close";
			
			uiData["firstNameLabel"] = new Hashtable();
			(uiData["firstNameLabel"] as Hashtable)["label"] = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_VIEW_FIRST_NAME", "NA");
			
			uiData["lastNameLabel"] = new Hashtable();
			(uiData["lastNameLabel"] as Hashtable)["label"] = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_VIEW_LAST_NAME", "NA");
			
			uiData["emailAddressLabel"] = new Hashtable();
			(uiData["emailAddressLabel"] as Hashtable)["label"] = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_VIEW_EMAILADDRESS", "NA");
			
			uiData["termsAndConditionsLabel"] = new Hashtable();
			(uiData["termsAndConditionsLabel"] as Hashtable)["label"] = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_VIEW_READ_ACCEPT", "NA");
			
			// The id must match the "send" case in OnClickHandler; the label reuses the
			// contact-dealer submit button's text key.
			uiData["sendButton"] = new Hashtable();
			(uiData["sendButton"] as Hashtable)["id"] = "send";
			(uiData["sendButton"] as Hashtable)["label"] = localizationProxy.GetText("VIEW_CONTACT_DEALER_SUBMIT_BUTTON", "NA");
			
			if (_View != null) {
				_View.SetUIData(uiData);
			}
		}

		/// <summary>
		/// Handler for themes update.
		/// </summary>
		protected override void HandleThemesUpdated()
		{
		}

		/// <summary>
		/// Show the email configuration popup.
		/// </summary>
		private void ShowEmailConfigurationPopup()
		{
			// Instantiate the component
			InstantiateComponent();
			
			// _View is null when the prefab or behavior could not be found, and the popup is then
			// not shown.
			if (_View == null) { return; }
			
			// Set the parent of the behavior's parent, the _GameObject to the _UI object
			_View.transform.SetParent(_UI.transform, false);
			
			// Update the scale to ensure that it is the correct value: 1, 1, 1
			_View.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);

			// The popup opens with all four field errors hidden, in the order first name, last
			// name, email and terms that SetShowErrorMessages also receives later.
			_View.SetShowErrorMessages(false, false, false, false);
			
			// Show the popup
			ShowView(true);
		}


		/// <summary>
		/// Handler for Screen Size update. 
		/// </summary>
		protected override void HandleScreenSizeUpdated()
		{
			base.HandleScreenSizeUpdated();
		}


		/// <summary>
		/// Returns one code per field, where zero means valid: 1 for an empty name or email, 2 for
		/// a non-empty email that DataValidationUtility rejects, and 3 for unaccepted terms.
		/// OnClickHandler uses the codes as suffixes of the localized error keys.
		/// </summary>
		private void ValidateData(string firstName, string lastName, string emailAddress, bool termsAndConditions,
			out int firstNameError, out int lastNameError, out int emailAddressError, out int termsAndConditionsError)
		{
			firstNameError = 0;
			lastNameError = 0;
			emailAddressError = 0;
			termsAndConditionsError = 0;

			if (string.IsNullOrEmpty(firstName)) { firstNameError = 1; }
			if (string.IsNullOrEmpty(lastName)) { lastNameError = 1; }

			// The format is checked only for a non-empty address, so an empty address reports 1
			// and never 2.
			if (string.IsNullOrEmpty(emailAddress)) { emailAddressError = 1; }
			else if (!DataValidationUtility.IsValidEmailAddress(emailAddress)) { emailAddressError = 2; }

			if (termsAndConditions == false) { termsAndConditionsError = 3; }
		}

		/// <summary>
		/// Handler for whenever a button with a callback is clicked.<br/>
		/// This function is assigned to the Behavior delegate callback property so that functionality
		/// can be executed from users' input.
		/// </summary>
		/// <param name="aID">string: a constant value of the button's ID.</param>
		protected void OnClickHandler(string aID)
		{
			switch (aID)
			{
				case "close":
				{
					// Play generic sound
					PlayGenericButtonSound();
					
					// Close EmailConfiguration Popup
					ShowView(false);
					break;
				}
				case "send":
				{
					// Play generic sound
					PlayGenericButtonSound();

					string firstname = string.Empty;
					string lastname = string.Empty;
					string email = string.Empty;
					bool termsandconditions = true;

					if (_View != null)
					{
						_View.GetData(out firstname, out lastname, out email, out termsandconditions);

						int firstNameError = 0;
						int lastNameError = 0;
						int emailAddressError = 0;
						int termsAndConditionsError = 0;

						ValidateData(firstname, lastname, email, termsandconditions, out firstNameError, out lastNameError, out emailAddressError, out termsAndConditionsError);

						// All four codes must be zero before anything is sent; otherwise the else
						// branch shows a message for each failing field.
						if (firstNameError == 0 && lastNameError == 0 && emailAddressError == 0 && termsAndConditionsError == 0)
						{
							// Clears and hides any messages left from an earlier failed attempt.
							_View.SetErrorMessages(string.Empty, string.Empty, string.Empty, string.Empty);
							_View.SetShowErrorMessages(false, false, false, false);

							ConfiguratorProxy configuratorProxy = Facade.RetrieveProxy(ConfiguratorProxy.NAME) as ConfiguratorProxy;
							WebApiProxy webApiProxy = Facade.RetrieveProxy(WebApiProxy.NAME) as WebApiProxy;
							UserProfileProxy userProfileProxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
							ProductDataProxy productProxy = Facade.RetrieveProxy(ProductDataProxy.NAME) as ProductDataProxy;
							LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;

							// A missing proxy, current configuration or model ends the send
							// without output. This happens before the loading indicator starts, so
							// no LOADING_FINISH is owed.
							if (configuratorProxy == null ||
								webApiProxy == null ||
								userProfileProxy == null ||
								productProxy == null) { return; }

							if (configuratorProxy.CurrentConfig == null) { return; }
							// The model is looked up by the configuration's ModelId only to get
							// the product name for the success popup.
							ModelVO bikeModelVO = productProxy.GetModelByCode(configuratorProxy.CurrentConfig.ModelId);
							if (bikeModelVO == null) { return; }

							_bikeModel = bikeModelVO.ModelDetails.ProductName;
							_firstName = firstname;
							_lastName = lastname;

							_isTemporaryAccount = false;

							// Starts the loading indicator; EmailConfigurationSuccess and
							// EmailConfigurationError each send the matching LOADING_FINISH with
							// the same "EmailConfiguration" tag.
							SendNotification(ApplicationNotes.LOADING_START, "EmailConfiguration");
							SendNotification(ApplicationNotes.LOADING_PROGRESS_INFO, new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.EMAIL_CONFIGURATION, 0));

							int configId = configuratorProxy.CurrentConfig.Id;
							// The locale sent to the API is derived from the current publication
							// id.
							string locale = localizationProxy.GetLocaleByPubId(localizationProxy.CurrentPublicationID);

							Debug.Log("E-mail configuration " + configId + " (" + _bikeModel + ") to " + email + "(" + firstname + " " + lastname + "/" + locale + ")");

							// The outcome arrives through the two callbacks:
							// OnEmailConfigurationCompleted with the response text, or
							// OnEmailConfigurationError with an error string.
							webApiProxy.EmailConfiguration(firstname, lastname, email, configId, locale, OnEmailConfigurationCompleted, OnEmailConfigurationError);
						}
						else
						{
							LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
							// Without localization the messages cannot be built, so the click ends
							// with nothing shown.
							if (localizationProxy == null){ break; }

							string firstNameMessage = string.Empty;
							// The error code selects the key. For example, an invalid email gives
							// code 2 and the key IN_STORE_EMAIL_CONFIGURATION_VIEW_ERROR_2, and
							// unaccepted terms give code 3 and the key ending in _ERROR_3.
							if (firstNameError != 0) { firstNameMessage = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_VIEW_ERROR_" + firstNameError, "NA"); }

							string lastNameMessage = string.Empty;
							if (lastNameError != 0) { lastNameMessage = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_VIEW_ERROR_" + lastNameError, "NA"); } 

							string emailAddressMessage = string.Empty;
							if (emailAddressError != 0) { emailAddressMessage = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_VIEW_ERROR_" + emailAddressError, "NA"); };

							string termsAndConditionsMessage = string.Empty;
							if (termsAndConditionsError != 0) { termsAndConditionsMessage = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_VIEW_ERROR_" + termsAndConditionsError, "NA"); };

							_View.SetErrorMessages(firstNameMessage, lastNameMessage, emailAddressMessage, termsAndConditionsMessage);

							// Only fields with a nonzero code show their message.
							_View.SetShowErrorMessages(firstNameError != 0, lastNameError != 0, emailAddressError != 0, termsAndConditionsError != 0);
						}
					}
					break;
				}
				default:
				{
					break;
				}
			}
		}



		/// <summary>
		/// Counts the request as successful only when the decoded JSON has a "request" value equal
		/// to 200. Any other value, or a missing key, goes to OnEmailConfigurationError with the
		/// response's "message" text or an empty string.
		/// </summary>
		private void OnEmailConfigurationCompleted(string data)
		{
			Debug.Log("Email configuration request completed : \n" + data + "\n");

			Hashtable table = (Hashtable)MiniJSON.jsonDecode(data);

			if (table != null)
			{
				bool requestSuccess = false;

				if (table.ContainsKey("request"))
				{
					// Convert.ToInt32 accepts whatever numeric type the JSON decoder produced; for
					// example, 200 means success and 500 means failure.
					int request = System.Convert.ToInt32(table["request"]);
					requestSuccess = (request == 200);
				}
				else
				{
					requestSuccess = false;
				}

				if (requestSuccess == false)
				{
					string message = table.ContainsKey("message") ? (string)(table["message"]) : string.Empty;
					OnEmailConfigurationError(message);
					return;
				}
				else
				{
					// isTemporary
					if (table.ContainsKey("isTemporary")) { 
						// The value must decode as a boolean or the cast throws; without the key,
						// the flag stays false from the send.
						_isTemporaryAccount = (bool)table["isTemporary"]; 
					}
				}
			}


			// Reached after a 200 response, and also when the response did not decode to a table,
			// since the checks above are skipped in that case.
			ApplicationProxy applicationProxy = (ApplicationProxy)Facade.RetrieveProxy (ApplicationProxy.NAME);
			applicationProxy.StartCoroutine(EmailConfigurationSuccess);
		}

		/// <summary>
		/// Also called from OnEmailConfigurationCompleted for a non-200 response, so transport
		/// errors and rejected requests end in the same message box.
		/// </summary>
		private void OnEmailConfigurationError(string error)
		{
			Debug.Log("Error in request to email configuration\n" + error + "\n");

			ApplicationProxy applicationProxy = (ApplicationProxy)Facade.RetrieveProxy (ApplicationProxy.NAME);
			applicationProxy.StartCoroutine(EmailConfigurationError);
		}

		/// <summary>
		/// Ends the loading indicator, closes the form and hands the values stored at send time to
		/// the success popup through a notification.
		/// </summary>
		private IEnumerator EmailConfigurationSuccess()
		{
			SendNotification(ApplicationNotes.LOADING_FINISH, "EmailConfiguration");

			// Close EmailConfiguration Popup
			ShowView(false);

			EmailConfigurationSuccessParams popupParams = new EmailConfigurationSuccessParams();
			popupParams.BikeModel = _bikeModel;
			popupParams.FirstName = _firstName;
			popupParams.LastName = _lastName;
			popupParams.IsTemporaryAccount = _isTemporaryAccount;

			SendNotification(ViewNotes.SHOW_EMAIL_CONFIGURATION_SUCCESS_POPUP, popupParams);

			yield return null;
		}

		/// <summary>
		/// Ends the loading indicator first, so it is cleared even when the localization proxy is
		/// missing and no message box appears.
		/// </summary>
		private IEnumerator EmailConfigurationError()
		{
			SendNotification(ApplicationNotes.LOADING_FINISH, "EmailConfiguration");
			
			LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			
			if (localizationProxy == null){ yield break; }
			
			MessageBoxParams theParams = new MessageBoxParams();
			theParams.Body = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_ERROR", "NA");
			// A single OK button with no callback; the form is not closed on this path, so it
			// stays open for another attempt.
			theParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
			theParams.ResizeByTextSize = true;
			theParams.Callback = null;
			
			SendNotification(ViewNotes.SHOW_MESSAGE_BOX, theParams);

			yield return null;
		}
	}
}
