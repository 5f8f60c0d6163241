using PureMVC.Interfaces;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.view.components;
using alsanex.ralleria.model.param;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

namespace alsanex.ralleria.view.mediators
{
	/// <summary>
	/// This class, Profile View Mediator, is responsible for displaying the data of the user's profile and handling its actions.
	/// </summary>
	class ProfileViewMediator : BaseViewMediator
	{
		//---------------------------------------
		// PUBLIC CONSTS 
		//---------------------------------------
		
		
		public new const string NAME = "ProfileViewMediator";
		
		//--------------------------------------
		// PROTECTED VARIABLES
		//--------------------------------------
		
		
		
		/// <summary>
		/// The ProfileViewScreen component for which this behavior is responsible.
		/// </summary>
		protected ProfileViewBehavior _ProfileView;
		

		
		//--------------------------------------
		// CONSTRUCTOR
		//--------------------------------------
		/// <summary>
		/// Constructs a new instance of ProfileViewMediator
		/// </summary>
		public ProfileViewMediator() :
			base( NAME )
		{
			ComponentName = "ProfileView";
			PrefabPath = "Prefabs/Views/";
		}
		
		
		//--------------------------------------
		// GETTERS / SETTERS
		//--------------------------------------
		
		/// <summary>
		/// List all <c>INotification name</c> values this mediator will respond to.
		/// <P>
		/// Derived classes can override this method to
		/// implement their own <c>INotification</c> interests
		/// localized as strings, numbers, or your custom enums.
		/// */
		/// </summary>
		public override IEnumerable<string> ListNotificationInterests
		{
			get
			{
				List<string> lInterests = new List<string>(base.ListNotificationInterests);
				lInterests.Add( "LoginStatusComplete");
				return lInterests;
			}
		}
		
		
		//--------------------------------------
		// PUBLIC METHODS
		//--------------------------------------
		
		/// <summary>
		/// Handle <c>INotification's</c> dispatched by the facade that this mediator is interested in.
		/// </summary>
		/// <param name="aNotification">The notification associated with this mediator.</param>
		public override void HandleNotification(INotification aNotification)
		{

			switch (aNotification.Name)
			{
				
				case "LoginStatusComplete":
					HandleLogin((LoginState)aNotification.Body);
				break;

				default:
					base.HandleNotification(aNotification);
					break;
			}

		}
		
		
		//--------------------------------------
		// PROTECTED METHODS
		//--------------------------------------
		
		protected override void InstantiateComponent()
		{
			base.InstantiateComponent();
			
			// The view reference and click handler must be set before the locale and theme
			// refresh, since HandleLocaleUpdated returns early while _ProfileView is null.
			if (_GameObject != null)
			{
				_ProfileView = _GameObject.GetComponentInChildren<ProfileViewBehavior>();
				if (_ProfileView != null)
				{
					 
					_ProfileView.OnClick = OnClickHandler;
				}

				HandleLocaleUpdated ();
				HandleThemesUpdated ();
			
			}
		}
		
		protected override void HandleCloseView()
		{
			if (_ProfileView != null)
			{
				// Destroy is given the behaviour component, not its GameObject; the reference is
				// cleared first so later locale or login updates skip the view before the base
				// close runs.
				Object.Destroy(_ProfileView);
				_ProfileView = null;
			}
			
			base.HandleCloseView();
		}
		
		
		/// <summary>
		/// Handles all Locale Updated responsibilities
		/// </summary>
		protected override void HandleLocaleUpdated()
		{
			base.HandleLocaleUpdated();
			
			if (_ProfileView == null)
				return;
			
			// The result is used without a null check, unlike in OnClickHandler.
			LocalizationProxy lLocalizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;

			// The ids set here are the strings OnClickHandler switches on ("back", "edit_profile",
			// "logout"); changing one here needs the matching case changed too.
			Hashtable lUIData = new Hashtable();
			
			lUIData["backButton"] = new Hashtable();
			(lUIData["backButton"] as Hashtable)["id"] = "back";

			lUIData["editButton"] = new Hashtable();
			(lUIData["editButton"] as Hashtable)["id"] = "edit_profile";
			(lUIData["editButton"] as Hashtable)["label"] = lLocalizationProxy.GetText("PROFILE_EDIT");
			
			lUIData["title"] = new Hashtable();
			(lUIData["title"] as Hashtable)["label"] = lLocalizationProxy.GetText("PROFILE_TITLE");

			lUIData["logoutButton"] = new Hashtable();
			(lUIData["logoutButton"] as Hashtable)["id"] = "logout";
			
			_ProfileView.SetUIData(lUIData);
		}
		
		/// <summary>
		/// Handles all Theme Updated responsibilities
		/// </summary>
		protected override void HandleThemesUpdated()
		{
		}
		
		/// <summary>
		/// Handles all Application State Updated responsibilities
		/// </summary>
		/// <param name="aState">The ApplicationStateVO.</param>
		protected override void HandleApplicationStateUpdated(AppStateVO aState)
		{
			// Showing the view first matters, because IsActive is read straight after it and the
			// profile is requested only when this state made the view active.
			ShowView( aState.State == ApplicationState.Profile );
			if (IsActive) {
				WebApiProxy model = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;
				if (model != null) {
					model.getProfile();
				}
			}
		}
		
		/// <summary>
		/// Reacts only while this view is active, so a login result broadcast during another screen
		/// does not fill this one or raise the password popup.
		/// </summary>
		protected void HandleLogin(LoginState returnStatus)
		{
			Logger.Log ("In ProfileViewMediator.HandleLogin is {0}", returnStatus);
			if (!IsActive) return;
			// NO_INTERNET_CONNECTION is handled like a fetched profile, so whatever the proxy
			// already holds is shown when offline.
			if ((returnStatus == LoginState.USER_PROFILE_FETCHED) || (returnStatus == LoginState.NO_INTERNET_CONNECTION))
			{
				WebApiProxy lProxy = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;
				if ((lProxy != null) && (_ProfileView!= null))
				{
					_ProfileView.needToNotifyProfileBehavior = true;
					// End users see their own name; any other user type sees the dealer name.
					// Location reads getLocation in both branches.
					_ProfileView.username = lProxy.UserType == WebApiProxy.USER_TYPE.TYPE_USER ? lProxy.getName() : lProxy.DealerName;
					_ProfileView.email = lProxy.getEmail();
					_ProfileView.location = lProxy.UserType == WebApiProxy.USER_TYPE.TYPE_USER ? lProxy.getLocation() : lProxy.getLocation();

					// Only temporary end-user accounts are asked to change their password, and
					// only after the fields above are filled, so the popup opens over a populated
					// profile.
					if ((lProxy.UserType == WebApiProxy.USER_TYPE.TYPE_USER) && (lProxy.IsTempAccount))
					{
						SendNotification("ShowChangePasswordPopup");
					}
				}

			}
		}
		
		
		
		/// <summary>
		/// Codes 3 and anything unrecognised do nothing; code 1 returns to Home.
		/// </summary>
		private void OnMessageBoxSuccessResult(uint code)
		{
			switch (code)
			{
				case 3:
					break;
				case 1:
					SendNotification("ReqApplicationStateChange",new AppStateVO(ApplicationState.Home, ApplicationSubState.Default));
					break;
				default:
					break;
			}
		}

		/// <summary>
		/// Callback for the logout confirmation box. Only code 2 acts; every other code, including
		/// 3, closes the box with no logout. The proxy is looked up only as a presence check, and
		/// the logout itself goes through WebApiProxy.Instance.
		/// </summary>
		void OnLogoutClick(string id, uint code)
		{
			switch (code) {
			case 3:
				break;
			case 2:
				WebApiProxy lProxy = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;
				if (lProxy == null) return;
				// Analytics tracking and the move to Home happen only when logout returns
				// LOGIN_SUCCESSFUL_LOGGED_OUT; any other state leaves the user on this screen with
				// no event recorded.
				LoginState loginState = WebApiProxy.Instance.logout();
				
				//check to see if the logout was successful
				if (loginState == LoginState.LOGIN_SUCCESSFUL_LOGGED_OUT)
				{
					TrackerUtil.TrackEvent(TrackerUtil.CAT_USER,TrackerUtil.ACTION_LOGOUT);
					SendNotification("ReqApplicationStateChange",new AppStateVO(ApplicationState.Home, ApplicationSubState.Default));
				}

				break;
			default:
				break;
			}

		}

		
		
		
		/// <summary>
		/// HANDLE VIEW INTERACTIONS
		/// </summary>
		/// <param name="aID">Click Event ID.</param>
		protected void OnClickHandler(string aID)
		{
			// The button sound plays for every id, even ones with no matching case.
			PlayGenericButtonSound(false);
			switch (aID)
			{
				case "back":
					SendNotification("ReqApplicationStateChange",new AppStateVO(ApplicationState.Home, ApplicationSubState.Default));
					break;
				case "logout":
					LocalizationProxy lLocalizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
					if (lLocalizationProxy == null) return;
					MessageBoxParams poParams = new MessageBoxParams();
					poParams.Body = lLocalizationProxy.GetText("LOGOUT_CONFIRMATION");
					poParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
					poParams.ResizeByTextSize = true;
					// Logout happens only after the user confirms, through OnLogoutClick.
					poParams.Callback = OnLogoutClick;
					SendNotification ("ShowMessageBox", poParams);
					break;
				case "edit_profile":
					SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.EditProfile, ApplicationSubState.Default));
					break;
				
			}
		}
		
		
		
		
	}
}
