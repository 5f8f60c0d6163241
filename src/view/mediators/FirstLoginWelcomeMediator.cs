/*
 * Shows a welcome popup after a first login and lets the player either open their bike or go to
 * the home screen. SHOW_FIRST_LOGIN_WELCOME_POPUP carries a string holding a bike id and a model
 * name. ShowFirstLoginWelcomePopup parses that string, keeps both parts in fields, fills the
 * localized title with the user's first and last name from WebApiProxy and the caption with the
 * model name, then shows the view. Both buttons close the popup. "show_bike" then sends the stored
 * id with SET_FIRST_LOGIN_BIKE and requests a garage sync, and "go_to_home" requests a change to
 * the Home state.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;

using Etcetera;
using alsanex.ralleria;

using alsanex.ralleria.model;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.proxies;

using alsanex.ralleria.view.components;
using alsanex.ralleria.controller.notes;

namespace alsanex.ralleria.view.mediators
{
	class FirstLoginWelcomeMediator : BaseViewMediator
	{
		public new const string NAME = "FirstLoginWelcomeMediator";

		// Internal
		protected FirstLoginWelcomeBehavior _View;
		/// <summary>
		/// Taken from the first field of the notification body and sent with SET_FIRST_LOGIN_BIKE.
		/// It stays -1 until a popup has been shown.
		/// </summary>
		private int _bikeId = -1;
		private string _bikeModelName = string.Empty;

		// --------------------------------------------------------------------------
		/// <summary>
		/// Constructor.
		/// </summary>
		public FirstLoginWelcomeMediator() : base(NAME)
		{
			ComponentName = "FirstLoginWelcomeView";
			PrefabPath = "Prefabs/Views/";
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Get the list of notifications this mediator is interested in.
		/// </summary>
		public override IEnumerable<string> ListNotificationInterests
		{
			get
			{
				return new[]
				{
					ViewNotes.SHOW_FIRST_LOGIN_WELCOME_POPUP
				};
			}
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Handle all notifications this mediator is interested in.
		/// </summary>
		public override void HandleNotification(INotification aNotification)
		{
			switch (aNotification.Name)
			{
				case ViewNotes.SHOW_FIRST_LOGIN_WELCOME_POPUP:
					ShowFirstLoginWelcomePopup((string)aNotification.Body);
					break;

				default:
					base.HandleNotification(aNotification);
					break;
			}
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Instantiate the component.
		/// </summary>
		protected override void InstantiateComponent()
		{
			base.InstantiateComponent();

			if (_GameObject != null)
			{
				// Moves the popup to the end of its parent's child list, so that it draws on top
				// of its siblings.
				_GameObject.transform.SetAsLastSibling();

				_View = _GameObject.GetComponentInChildren<FirstLoginWelcomeBehavior>();
				if (_View != null)
				{
					// Clicks come back from the view as string ids. The ids are set in
					// HandleLocaleUpdated and matched in OnClickHandler.
					_View.OnClick = OnClickHandler;

					HandleLocaleUpdated();
					HandleThemesUpdated();
				}
			}
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Handle closing the view.
		/// </summary>
		protected override void HandleCloseView()
		{
			if (_View != null)
			{
				Object.Destroy(_View);
				_View = null;
			}

			// Base class handling.
			base.HandleCloseView();
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Handle locale updated event.
		/// </summary>
		protected override void HandleLocaleUpdated()
		{
			LocalizationProxy theLocalization = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			
			if ((theLocalization == null) || (_View == null))
				return;
			
			Hashtable aData = new Hashtable();
			
			// These ids must match the cases in OnClickHandler, or the buttons do nothing.
			aData["showBikeButton"] = new Hashtable();
			((Hashtable)aData["showBikeButton"])["id"] = "show_bike";
			((Hashtable)aData["showBikeButton"])["label"] = theLocalization.GetText("FIRST_LOGIN_WELCOME_VIEW_SHOW_MY_BIKE", "NA");

			aData["goToHomeButton"] = new Hashtable();
			((Hashtable)aData["goToHomeButton"])["id"] = "go_to_home";
			((Hashtable)aData["goToHomeButton"])["label"] = theLocalization.GetText("FIRST_LOGIN_WELCOME_VIEW_GO_TO_HOME", "NA");

			if (_View != null)
				_View.SetUIData(aData);
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Handle theme updated event.
		/// </summary>
		protected override void HandleThemesUpdated()
		{

		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// Show first login welcome popup.
		/// </summary>
		private void ShowFirstLoginWelcomePopup(string bikeData)
		{
			InstantiateComponent();

			LocalizationProxy theLocalization = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			WebApiProxy theWebApi = Facade.RetrieveProxy(WebApiProxy.NAME) as WebApiProxy;

			// InstantiateComponent runs first, so _View is already assigned when this check runs.
			// If any dependency is missing, the popup is not shown and the fields keep their
			// previous values.
			if ((theLocalization == null) || (theWebApi == null) || (_View == null))
				return;

			string title = theLocalization.GetText("FIRST_LOGIN_WELCOME_VIEW_TITLE", "NA");
			string caption = theLocalization.GetText("FIRST_LOGIN_WELCOME_VIEW_CAPTION_0", "NA");
			// The body is read as id;modelName, so "12;Alpha" gives _bikeId 12 and _bikeModelName
			// "Alpha". A body with no ';' or a non-numeric first field throws here.
			string[] bikeInfo = bikeData.Split(';');
			_bikeId = System.Convert.ToInt32(bikeInfo[0]);
			_bikeModelName = bikeInfo[1];

			// The localized texts are used as format strings: the title's first placeholder gets
			// the full name and the caption's first placeholder gets the model name.
			title = System.String.Format(title, theWebApi.getFirstName() + " " + theWebApi.getLastName());
			caption = System.String.Format(caption, _bikeModelName);

			_View.Init(title, caption);

			// Passing false keeps the prefab's local layout values when it is reparented under the
			// UI root, and the scale is reset to 1.
			_View.transform.SetParent(_UI.transform, false);
			_View.transform.localScale = new Vector3(1f, 1f, 1f);

			ShowView(true);
		}

		// --------------------------------------------------------------------------
		/// <summary>
		/// On screen size changed.
		/// </summary>
		protected override void HandleScreenSizeUpdated()
		{
			// Base class logic.
			base.HandleScreenSizeUpdated();
		}

		#region Handlers
		// --------------------------------------------------------------------------
		/// <summary>
		/// On menu button click handler.
		/// </summary>
		protected void OnClickHandler(string aID)
		{
			switch (aID)
			{
				case "show_bike":
				{
					PlayGenericButtonSound(false);
					ShowView(false);

					// Sends the id stored when the popup was shown, then asks for the garage to be
					// synchronised.
					SendNotification(ApplicationNotes.SET_FIRST_LOGIN_BIKE, _bikeId);
					SendNotification(ApplicationNotes.REQUEST_SYNCH_GARAGE, "MainViewMediator_garage");
				}
				break;

				case "go_to_home":
				{
					PlayGenericButtonSound(false);
					ShowView(false);
					// Leaves the bike unset and switches the application to the Home state.
					SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO(ApplicationState.Home));
				}
				break;

				default:
				break;
			}
		}
		#endregion
	}
}
