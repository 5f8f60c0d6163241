using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using alsanex.ralleria.utilities.parsers;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.param;
using alsanex.ralleria.view.components;
using alsanex.ralleria.controller.notes;

namespace alsanex.ralleria.view.mediators
{
	/// <summary>
	/// EmailConfigurationSuccessMediator class.<br/>
	/// Mediator for the email configuration success popup.<br/>
	/// Extends the BaseViewMediator class.<br/>
	/// This handles user input on the success popup.<br/>
	/// </summary>
	class EmailConfigurationSuccessMediator : BaseViewMediator
	{
		/// <summary>
		/// NAME constant.<br/>
		/// The Mediator name.
		/// </summary>
		public new const string NAME = "EmailConfigurationSuccessMediator";

		// Properties
		/// <summary>
		/// The reference to the EmailConfigurationSuccessBehavior.
		/// </summary>
		protected EmailConfigurationSuccessBehavior _View;

		/// <summary>
		/// Constructor.
		/// </summary>
		public EmailConfigurationSuccessMediator()
			: base(NAME)
		{
			// ComponentName and PrefabPath together name the prefab that the base class loads.
			ComponentName = "EmailConfigurationSuccessView";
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
					ViewNotes.SHOW_EMAIL_CONFIGURATION_SUCCESS_POPUP
				};
			}
		}
		
		/// <summary>
		/// Handle incoming messages
		/// </summary>
		/// <param name="aNotification"> "EmailConfigurationSuccessMediator"</param>
		public override void HandleNotification(PureMVC.Interfaces.INotification aNotification)
		{
			switch (aNotification.Name)
			{
				case ViewNotes.SHOW_EMAIL_CONFIGURATION_SUCCESS_POPUP:
				{
					// A direct cast: a body that is not EmailConfigurationSuccessParams throws,
					// and a null body fails in Init.
					EmailConfigurationSuccessParams data = (EmailConfigurationSuccessParams)aNotification.Body;
					ShowEmailConfigurationSuccessPopup(data);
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
		/// Instantiates the EmailConfigurationSuccessBehavior from the prefabs into the screen.
		/// </summary>
		protected override void InstantiateComponent()
		{
			base.InstantiateComponent();
			
			if (_GameObject != null)
			{
				// Moving to the back of the list will draw it last and place it on top of all other views
				_GameObject.transform.SetAsLastSibling();
				
				// Get the component!
				_View = _GameObject.GetComponentInChildren<EmailConfigurationSuccessBehavior>();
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
				// Destroys the behaviour component, and nulling _View makes later locale updates
				// no-ops until the popup is shown again.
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
			// Locale changes can arrive while the popup is closed; with no view there is nothing
			// to relabel.
			if (localizationProxy == null || _View == null){ return; }
			
			Hashtable uiData = new Hashtable();
			
			uiData["title"] = new Hashtable();
			(uiData["title"] as Hashtable)["label"] = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_SUCCESS_TITLE", "NA");
			
			uiData["caption"] = new Hashtable();
			(uiData["caption"] as Hashtable)["label_0"] = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_SUCCESS_CAPTION", "NA");
			(uiData["caption"] as Hashtable)["label_1"] = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_SUCCESS_CAPTION_2", "NA");
			
			uiData["closeButton"] = new Hashtable();
			(uiData["closeButton"] as Hashtable)["id"] = "close";
			
			uiData["okButton"] = new Hashtable();
			(uiData["okButton"] as Hashtable)["id"] = "ok";
			(uiData["okButton"] as Hashtable)["label"] = localizationProxy.GetText("MESSAGE_BOX_OK", "NA");
			
			if (_View != null){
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
		/// Show the email configuration success popup.
		/// </summary>
		private void ShowEmailConfigurationSuccessPopup(EmailConfigurationSuccessParams data)
		{
			// Instantiate the component
			InstantiateComponent();
			
			// If the prefab has no EmailConfigurationSuccessBehavior, the params are dropped and
			// no popup is shown.
			if (_View == null) { return; }

			// Init runs before the popup is reparented and shown, so it opens already filled with
			// the shopper's name, the model and the account flag.
			_View.Init(data.FirstName, data.LastName, data.BikeModel, data.IsTemporaryAccount);
			
			// Set the parent of the behavior's parent, the _GameObject to the _UI object
			_View.transform.SetParent(_UI.transform, false);
			
			// Update the scale to ensure that it is the correct value: 1, 1, 1
			_View.transform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			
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
		/// Handler for whenever a button with a callback is clicked.<br/>
		/// This function is assigned to the Behavior delegate callback property so that functionality
		/// can be executed from users' input.
		/// </summary>
		/// <param name="aID">string: a constant value of the button's ID.</param>
		protected void OnClickHandler(string aID)
		{
			switch (aID)
			{
				// Close and OK do the same thing: both only hide this popup.
				case "close":
				{
					// Play generic sound
					PlayGenericButtonSound();
					
					// Close EmailConfigurationSuccessView
					ShowView(false);
					break;
				}
				case "ok":
				{
					// Play generic sound
					PlayGenericButtonSound();
					
					// Go back
					ShowView(false);
					break;
				}
				default:
				{
					break;
				}
			}
		}
	}
}
