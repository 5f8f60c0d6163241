/*
 * Drives the main navigation menu: it keeps the data for the menu buttons, binds the menu
 * component's buttons and callbacks, and turns clicks into PureMVC notifications such as
 * state-change requests, sounds and garage sync requests. Clicks on the garage and configure
 * buttons do not change state directly: they send RequestSyncGarage with a tag, and the
 * SyncGarageComplete handler switches on that tag to either show a message box or request the next
 * state. Message box answers come back through OnMessageBoxResult and are routed by the box ID.
 * Login states reported through OnLoginStatusChanged drive the loading overlay, the error boxes
 * and the login-dependent button labels. InstantiateComponent must set _Menu before
 * HandleApplicationInitialized binds the data, and most handlers do nothing while _Menu is null.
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
using alsanex.ralleria.view.mediators;
using alsanex.ralleria.utilities.view;

using PureMVC.Interfaces;
using UnityEngine;
using UnityEngine.UI;
using Logger = alsanex.ralleria.utilities.logging.Logger;

namespace alsanex.ralleria.view.mediators {
	/// <summary>
	/// Mediator for the main menu view; it overrides the BaseViewMediator hooks for instantiation,
	/// initialization, locale, theme and application state.
	/// </summary>
	public class MainMenuMediator : BaseViewMediator {
		/// <summary>
		/// Hides the base NAME so this mediator registers under its own key; it is also the body of
		/// the loader notifications sent by ShowLoader.
		/// </summary>
		public new const string  NAME				= "MainMenuMediator";
		/// <summary>
		/// Component found on the instantiated prefab; stays null if the prefab lacks a
		/// MainMenuBehavior.
		/// </summary>
		protected MainMenuBehavior  _Menu			= null;
		/// <summary>
		/// Each entry holds "type" (matches clicks and label updates), "label" (a localization key,
		/// not display text) and "state" (the ApplicationState to request).
		/// </summary>
		protected List<Hashtable>  _ButtonData		= null;
		
		
		/// <summary>
		/// ComponentName and PrefabPath are read by the base class when it instantiates the view.
		/// </summary>
		public MainMenuMediator( ) : base( NAME ) {
			this.ComponentName		= "MainMenuView";
			this.PrefabPath			= "Prefabs/Components/";
			this._ButtonData		= new List<Hashtable>();
			// The order of the entries is the order handed to the menu component in SetData.
			this._ButtonData.Add( new Hashtable() {
				{ "type", "Home" },
				{ "label", "MAIN_MENU_HOME" },
				{ "state", ApplicationState.Home }
			} );
			
			this._ButtonData.Add( new Hashtable() {
				{ "type", "Bike" },
				{ "label", "MAIN_MENU_CONFIGURE_BIKE" },
				{ "state", ApplicationState.RangeSelect }
			} );
			
			this._ButtonData.Add( new Hashtable() {
				{ "type", "Garage" },
				{ "label", "MAIN_MENU_MY_GARAGE" },
				{ "state", ApplicationState.MyGarage }
			} );
			
			this._ButtonData.Add( new Hashtable() {
				{ "type", "Dealer" },
				{ "label", "MAIN_MENU_FIND_DEALER" },
				{ "state", ApplicationState.FindDealers }
			} );
			
			// This News entry is removed by RemoveYardBuilt in every app segment except
			// SportHeritage.
			this._ButtonData.Add( new Hashtable() {
				{ "type", "News" },
				{ "label", "MAIN_MENU_YARD_BUILTS" },
				{ "state", ApplicationState.YardBuilt }
			} );
		}
		
		/// <summary>
		/// Copies the base interests and appends five names through the collection initializer, so
		/// base notifications keep reaching this mediator.
		/// </summary>
		public override IEnumerable<string>  ListNotificationInterests {
			get {
				return new List<string>( base.ListNotificationInterests ) {
					"MenuStateUpdated",
					"LoginStatus",
					"SyncGarageComplete",
					"SaveStatusComplete",
					"MenuTouchInput"
				};
			}
		}
		
		/// <summary>
		/// Each body is cast to the type this mediator expects; a sender that uses another type
		/// causes an InvalidCastException here. Names not listed fall through to the base handler.
		/// </summary>
		public override void HandleNotification( INotification aNotification ) {
			switch( aNotification.Name ) {
				case "MenuStateUpdated":
					HandleMenuStateChange( ( MenuState )aNotification.Body );
				break;
				case "LoginStatus":
					// The notification Type carries the login type string, which HandleLogin
					// stores only when it is non-null.
					HandleLogin( ( LoginState )aNotification.Body, aNotification.Type );
				break;
				case "SaveStatusComplete":
					HandleSaveStatusComplete( ( SaveConfigurationParams )aNotification.Body );
				break;
				case "MenuTouchInput":
					HandleMenuTouchInput( ( Vector2 )aNotification.Body );
				break;
				case "SyncGarageComplete":
					HandleGarageSyncComplete( ( string )aNotification.Body );
				break;
				default:
				base.HandleNotification( aNotification );
				break;
			}
		}
		
		/// <summary>
		/// The base call creates _GameObject. Each OnClick is assigned, replacing any earlier
		/// delegate, only when that button exists on the component.
		/// </summary>
		protected override void InstantiateComponent( ) {
			base.InstantiateComponent();		
			if( this._GameObject != null ) {
				this._Menu = this._GameObject.GetComponent<MainMenuBehavior>();
				if( this._Menu != null ) {
					if( this._Menu.CloseButton != null ) {
						this._Menu.CloseButton.OnClick = new SmallIconButtonBehavior.OnButtonClick( this.OnCloseClick );
					}
					
					if( this._Menu.OpenButton != null ) {
						this._Menu.OpenButton.OnClick = new SmallIconButtonBehavior.OnButtonClick( this.OnOpenClick );
					}
					
					if( this._Menu.LoginButton != null ) {
						this._Menu.LoginButton.OnClick = new SmallIconButtonBehavior.OnButtonClick( this.OnLoginClick );
					}
					
					if( this._Menu.SettingsButton != null ) {
						this._Menu.SettingsButton.OnClick = new SmallIconButtonBehavior.OnButtonClick( this.OnSettingsClick );
					}
					
					// These two delegates give the component a path back into this mediator for
					// login and save changes.
					this._Menu.LoginChanged = new MainMenuBehavior.OnLoginChanged( OnLoginStatusChanged );
					this._Menu.SaveStatusChanged = new MainMenuBehavior.OnSaveStatusChanged( OnSaveStatusChanged );
				}
			}
		}
		
		/// <summary>
		/// Order matters: RemoveYardBuilt runs before SetData so a removed button is never built,
		/// and HandleRestoreLoginState runs before HandleLocaleUpdated so the login-dependent
		/// labels are computed after the saved login data is loaded.
		/// </summary>
		protected override void HandleApplicationInitialized() {
			base.HandleApplicationInitialized();
			this.ShowView( true );
			
			if( this._Menu != null && this._ButtonData != null ) {
				_Menu.OnClick = new MainMenuBehavior.OnMenuButtonClick( this.OnButtonClick );
				this._Menu.OnStateUpdate = new MainMenuBehavior.OnMenuStateUpdate( this.onStateUpdate );
				RemoveYardBuilt();
				this._Menu.SetData( this._ButtonData );
				HandleRestoreLoginState();
				
				HandleLocaleUpdated();
			}
		}

		protected void RemoveYardBuilt() {
			// True for any segment other than SportHeritage. For example, segment "SportHeritage"
			// returns early and keeps all five buttons, while any other segment ends up with four.
			var isAvailable = RalleriaApplicationFacade.APP_SEGMENT_NAME != "SportHeritage";
			if ( !isAvailable ) {
				return;
			}

			// -1 marks "not found"; only the first News entry is removed, and the removal happens
			// after the loop so the list is not changed while it is being indexed.
			var indexToRemove = -1;
			for( int i = 0; i < _ButtonData.Count; i++ ) {
				Hashtable button = this._ButtonData[ i ];
				if( button.ContainsKey( "type" ) && ( ( string )button[ "type" ] == "News" ) ) {
					indexToRemove = i;
					break;
				}
			}
			
			if( indexToRemove != -1 && isAvailable ) {
				this._ButtonData.RemoveAt( indexToRemove );
			}
		}

		private void RemoveButtonsWithWebViews() {
			var indexToRemove = -1;
			for( int i = 0; i < _ButtonData.Count; i++ ) {
				Hashtable button = this._ButtonData[ i ];
				if( button.ContainsKey( "type" ) && ( ( string )button[ "type" ] == "News" ) ) {
					indexToRemove = i;
					break;
				}
			}

			if( indexToRemove != -1 ) {
				this._ButtonData.RemoveAt( indexToRemove );
			}
		}

		/// <summary>
		/// Returns quietly if either proxy is missing; null LoginData means no saved session, so
		/// nothing is deserialized.
		/// </summary>
		protected void HandleRestoreLoginState() {
			var userProfileProxy = Facade.RetrieveProxy( UserProfileProxy.NAME ) as UserProfileProxy;
			if( userProfileProxy == null )
				return;
			
			var webApiProxy = Facade.RetrieveProxy( WebApiProxy.NAME ) as WebApiProxy;
			if( webApiProxy == null )
				return;
			
			if( userProfileProxy.UserSettings.LoginData != null ) {
				webApiProxy.deserialize( userProfileProxy.UserSettings.LoginData );
			}
		}

		/// <summary>
		/// Sets the login button label to the profile or login key, then rewrites menu slots by
		/// type. For a logged-in dealer, the Garage slot is relabelled and the Dealer and
		/// TransferCode slots both get TransferCode content. For a plain user, TransferCode is
		/// turned back into Find Dealer and Garage is restored. With nobody logged in, the slots
		/// are left as they are. _ButtonData itself is never changed here.
		/// </summary>
		protected void HandleLoginUpdated() {
			LocalizationProxy localizationProxy = Facade.RetrieveProxy( LocalizationProxy.NAME ) as LocalizationProxy;
			if( localizationProxy == null )
				return;
			
			if( this._Menu != null && this._Menu.LoginButton != null ) {
				var isLogged = WebApiProxy.isLoggedIn( false );
				this._Menu.LoginButton.SetData(
				new Hashtable( ) {
					{ "id", "Login" },
					{ "label", localizationProxy.GetText( isLogged ? "MAIN_MENU_MY_PROFILE" : "MAIN_MENU_LOGIN", "NA" ) }
				} );
			}

			if (_Menu != null) {				
				if (ProfileUtility.IsDealerLoggedIn()) {
					var item = string.Empty;
					item = localizationProxy.GetText( "MAIN_MENU_MY_GARAGE", "NA" );
					_Menu.SetMenuButtonData("Garage", new Hashtable() {
						{ "type", "Garage" },
						{ "label", item },
						{ "state", ApplicationState.MyGarage }
					});

					_Menu.SetMenuButtonData("Dealer", new Hashtable() {
						{ "type", "TransferCode" },
						{ "label", localizationProxy.GetText( "IN_STORE_MAIN_MENU_TRANSFER_CODE", "NA" ) }
					});
					
					_Menu.SetMenuButtonData("TransferCode", new Hashtable() {
						{ "type", "TransferCode" },
						{ "label", localizationProxy.GetText( "IN_STORE_MAIN_MENU_TRANSFER_CODE", "NA" ) }
					});
				} else if (ProfileUtility.IsUserLoggedIn()){
					_Menu.SetMenuButtonData("TransferCode", new Hashtable() {
						{ "type", "Dealer" },
						{ "label", localizationProxy.GetText( "MAIN_MENU_FIND_DEALER", "NA" ) },
						{ "state", ApplicationState.FindDealers }
					});

					_Menu.SetMenuButtonData("Garage", new Hashtable() {
						{ "type", "Garage" },
						{ "label", localizationProxy.GetText( "MAIN_MENU_MY_GARAGE", "NA" ) },
						{ "state", ApplicationState.MyGarage }
					});
				}
			}
		}
		
		/// <summary>
		/// Always sends one of the two notifications, so a false argument actively ends a loader
		/// rather than doing nothing.
		/// </summary>
		private void ShowLoader( bool aShow ) {
			var type = aShow ? "LoadingStart" : "LoadingFinish";
			SendNotification( type, NAME );
		}
		
		/// <summary>
		/// Returns early if the proxy, the component or the data is missing. Labels are resolved
		/// from the keys in _ButtonData on every locale change.
		/// </summary>
		protected override void HandleLocaleUpdated(  ) {
			LocalizationProxy localizationProxy = Facade.RetrieveProxy( LocalizationProxy.NAME ) as LocalizationProxy;
			if ( localizationProxy == null || _Menu == null || this._ButtonData == null ) {
				return;
			}

			foreach(Hashtable button in this._ButtonData ) {
				var label = localizationProxy.GetText( (string)button[ "label" ], "NA" );
				_Menu.UpdateButtonLabelByType( (string)button[ "type" ], label );
			}
			
			if( this._Menu.SettingsButton != null ) {
				this._Menu.SettingsButton.SetData(
					new Hashtable( ) {
					{ "id", "Settings" },
					{ "label", localizationProxy.GetText( "MAIN_MENU_SETTINGS", "NA" ) }
				} );
			}
			
			// Runs last so the login-dependent labels overwrite the generic ones just written by
			// UpdateButtonLabelByType.
			HandleLoginUpdated();
		}
		
		protected override void HandleThemesUpdated() {
			if( this._Menu != null )
				this._Menu.HandleThemesUpdated();
		}
		
		/// <summary>
		/// Every state change first requests that the menu close. The menu button is hidden in
		/// Configurator, PhotoStudio, CompareBikes, BikeOverview and PhotoFilters, and in
		/// BikeSelect only for the BikeFilter and BikeSpecs substates. For example, BikeSelect with
		/// the Default substate still shows it.
		/// </summary>
		protected override void HandleApplicationStateUpdated( AppStateVO aState ) {
			if( this._Menu != null ) {
				this.OnCloseClick( null );
				var hiddenState = aState.State == ApplicationState.Configurator ||
					aState.State == ApplicationState.PhotoStudio ||
					aState.State == ApplicationState.CompareBikes ||
					aState.State == ApplicationState.BikeOverview ||
					aState.State == ApplicationState.PhotoFilters ||
					( aState.State == ApplicationState.BikeSelect && aState.SubState == ApplicationSubState.BikeFilter ) ||
					( aState.State == ApplicationState.BikeSelect && aState.SubState == ApplicationSubState.BikeSpecs );	
				bool show = !hiddenState;
				
				this._Menu.ShowMenuButton( show );
			}
		}
		
		
		/// <summary>
		/// TransferCode is handled before the loop because no _ButtonData entry has that type; it
		/// only exists in the menu through SetMenuButtonData.
		/// </summary>
		protected void OnButtonClick( string aButtonType ) {
			if( aButtonType == "TransferCode" ) {
				this.OnCloseClick( null );
				if (MessageUtility.IsGarageFull()) {
					LocalizationProxy localizationProxy = Facade.RetrieveProxy( LocalizationProxy.NAME ) as LocalizationProxy;
					
					if ( localizationProxy == null ) {
						return;
					}
					
					var messageParams = new MessageBoxParams();
					// string.Format puts 512 into the {0} placeholder of the localized text.
					messageParams.Body = string.Format( localizationProxy.GetText( "GARAGE_FULL", "NA" ), 512);
					messageParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
					messageParams.ButtonLabels = new Dictionary<uint, string>();
					messageParams.ResizeByTextSize = true;
					// This ID is what OnMessageBoxResult switches on to route the answer.
					messageParams.ID = "garage_full";
					messageParams.Callback = new MessageBoxBehavior.OnMessageBoxResultType( OnMessageBoxResult );
					messageParams.ButtonLabels.Add( MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText( "MESSAGE_BOX_MY_GARAGE", "NA" ) );
					messageParams.ButtonLabels.Add( MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText( "MESSAGE_BOX_OK", "NA" ) );
							
					SendNotification( "ShowMessageBox", messageParams );
				} else {
					this.SendNotification( "PlaySound", new SoundPlayParams("MAIN_MENU_TRACK_MY_RIDE", false));
					this.SendNotification( "ShowEnterTransferCodePopup" );
				}
				
				return;
			}
			
			// The first entry whose type matches closes the menu and returns; an unknown type does
			// nothing. Garage and Bike clicks send a RequestSyncGarage tag instead of changing
			// state, and HandleGarageSyncComplete acts on that tag.
			foreach( Hashtable button in this._ButtonData ) {
				if( aButtonType == ( string )button[ "type" ] ) {
					this.OnCloseClick( null );
					if( ( ApplicationState )button[ "state" ] == ApplicationState.MyGarage ) {
						SendNotification( "PlaySound", new SoundPlayParams("MAIN_MENU_MY_GARAGE", false));
						//garage
						
						SendNotification( "RequestSyncGarage", "MainMenuMediator_garage");
					} else if( ( ApplicationState )button[ "state" ] == ApplicationState.RangeSelect ) {
						SendNotification( "PlaySound", new SoundPlayParams("MAIN_MENU_BUILD_MY_BIKE", false));

						SendNotification( "RequestSyncGarage", "MainMenuMediator_configure");
					} else if( ( ApplicationState )button[ "state" ] == ApplicationState.CommunityMainPage ) {
						SendNotification( "PlaySound", new SoundPlayParams("MAIN_MENU_TRACK_MY_RIDE", false));
						SendNotification( "ReqApplicationStateChange", new AppStateVO( (ApplicationState)button[ "state" ], ApplicationSubState.Default ) );
					} else {
						SendNotification( "PlaySound", new SoundPlayParams("MAIN_MENU_GENERIC", false));
						SendNotification( "ReqApplicationStateChange", new AppStateVO( (ApplicationState)button[ "state" ], ApplicationSubState.Default ) );
					}
					
					return;
				}
			}
		}

		/// <summary>
		/// Only the two MainMenuMediator tags are handled; null or any other tag does nothing.
		/// </summary>
		private void HandleGarageSyncComplete( string aType = null ) {
			LocalizationProxy localizationProxy = Facade.RetrieveProxy( LocalizationProxy.NAME ) as LocalizationProxy;
			
			if ( localizationProxy == null ) {
				return;
			}
			

			switch ( aType )
			{
				// Checked in order: one configured bike while logged out, then a full garage, and
				// only otherwise a move to RangeSelect.
				case "MainMenuMediator_configure":

				// if the user is not LoggedIn and has a bike configure already
				if (MessageUtility.HasOneConfiguredBike() && !MessageUtility.IsLoggedIn())
				{
					var messageParams = new MessageBoxParams();
					messageParams.Body = localizationProxy.GetText( "GARAGE_SECOND_BIKE_NOT_LOGGED_IN_2", "NA" );
					messageParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
					messageParams.ButtonLabels = new Dictionary<uint, string>();
					messageParams.ResizeByTextSize = true;
					messageParams.ID = "second_bike_not_logged_in";
					messageParams.Callback = new MessageBoxBehavior.OnMessageBoxResultType( OnMessageBoxResult );
					messageParams.ButtonLabels.Add( MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText( "LOGIN_OR_REGISTER", "NA" ) );
					messageParams.ButtonLabels.Add( MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText( "MESSAGE_BOX_OK", "NA" ) );
							
					SendNotification( "ShowMessageBox", messageParams );

					
				}
				else if (MessageUtility.IsGarageFull())
				{
					var messageParams = new MessageBoxParams();
					messageParams.Body = string.Format( localizationProxy.GetText( "GARAGE_FULL", "NA" ), 512);
					messageParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
					messageParams.ButtonLabels = new Dictionary<uint, string>();
					messageParams.ResizeByTextSize = true;
					messageParams.ID = "garage_full";
					messageParams.Callback = new MessageBoxBehavior.OnMessageBoxResultType( OnMessageBoxResult );
					messageParams.ButtonLabels.Add( MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText( "MESSAGE_BOX_MY_GARAGE", "NA" ) );
					messageParams.ButtonLabels.Add( MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText( "MESSAGE_BOX_OK", "NA" ) );
							
					SendNotification( "ShowMessageBox", messageParams );
				}
				else
				{
					SendNotification( "ReqApplicationStateChange", new AppStateVO( ApplicationState.RangeSelect, ApplicationSubState.Default ) );
				}
				break;
				
				case "MainMenuMediator_garage":
				// The empty-garage text and box ID depend on login. Custom button labels are set
				// only when logged out, so a logged-in user sees the box's own labels.
				if (MessageUtility.IsGarageEmpty())
				{
					
					var messageParams = new MessageBoxParams();
					var dump = MessageUtility.IsLoggedIn() ? "NO_BIKE_CONFIGURED_QUESTION_LOGGED_IN" : "NO_BIKE_CONFIGURED_QUESTION_2";
					messageParams.Body = localizationProxy.GetText( dump, "NA" );
					messageParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
					messageParams.ResizeByTextSize = true;
					messageParams.ID = MessageUtility.IsLoggedIn() ? "empty_garage_logged_in" : "empty_garage_not_logged_in";
					
					messageParams.Callback = new MessageBoxBehavior.OnMessageBoxResultType( OnMessageBoxResult );
					if (!MessageUtility.IsLoggedIn())
					{
						messageParams.ButtonLabels = new Dictionary<uint, string>();
						messageParams.ButtonLabels.Add( MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText( "MESSAGE_BOX_LOGIN", "NA" ) );
						messageParams.ButtonLabels.Add( MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText( "MESSAGE_BOX_SKIP", "NA" ) );
					}

							
					SendNotification( "ShowMessageBox", messageParams );
				}
				else 
				{
					// A dealer already in MyGarage also gets ReloadDealerGarage. MyGarage is then
					// requested in every non-empty case.
					if (ProfileUtility.IsDealerLoggedIn()) {
						var appStateProxy = Facade.RetrieveProxy( ApplicationStateProxy.NAME ) as ApplicationStateProxy;

						if (appStateProxy != null && appStateProxy.State.State == ApplicationState.MyGarage) {
							SendNotification( "ReloadDealerGarage" );
						}
					}

					SendNotification( "ReqApplicationStateChange", new AppStateVO( ApplicationState.MyGarage, ApplicationSubState.Default ) );
				}
				break;
			}
		}

		/// <summary>
		/// Only stores the flag and data on the component; the SaveStatusChanged delegate wired in
		/// InstantiateComponent is the path back into OnSaveStatusChanged.
		/// </summary>
		protected void HandleSaveStatusComplete( SaveConfigurationParams aParams ) {
			this._Menu.saveStatusChanged = true;
			this._Menu.saveData = aParams;
		}
		
		/// <summary>
		/// loginType is only overwritten by a non-null type, so an earlier type survives a
		/// notification without one.
		/// </summary>
		protected void HandleLogin( LoginState returnStatus, string type ) {
			this._Menu.loginStatusChanged = true;
			this._Menu.loginStatus = returnStatus;
			if (type != null) {
				_Menu.loginType = type;
			}
		}
		
		/// <summary>
		/// Logs either the model id or "No ModelData", then forwards only non-null params as
		/// ConfigRequestSaveComplete.
		/// </summary>
		protected void OnSaveStatusChanged( SaveConfigurationParams aParams ) {
			Logger.Log( "MainMenuMediator.OnSaveStatusChanged: " + (aParams != null && aParams.ModelConfigVO != null ? "ModelId: " + aParams.ModelConfigVO.ModelId : "No ModelData" ) );
			if ( aParams == null ) {
				return;
			}
			this.SendNotification( "ConfigRequestSaveComplete", aParams );
		}
		
		/// <summary>
		/// The state checks are independent ifs, and showLoader starts false. The final ShowLoader
		/// call always sends one loader notification: for example, LOGIN_ASYNC_CALL_IN_PROGRESS
		/// leads to LoadingStart, while LOGIN_SUCCESSFUL and USER_REGENERATE_NEXT_BIKE lead to
		/// LoadingFinish.
		/// </summary>
		protected void OnLoginStatusChanged( LoginState aState, string aType ) {
			Logger.Log( "MainMenuMediator.OnLoginStatusChanged: {0} - type: {1}", aState, aType );
			UserProfileProxy userProfileProxy = Facade.RetrieveProxy( UserProfileProxy.NAME ) as UserProfileProxy;
			bool showLoader = false;
			
			LocalizationProxy localizationProxy = Facade.RetrieveProxy( LocalizationProxy.NAME ) as LocalizationProxy;
			if ( localizationProxy == null )
				return;
			

			if ( aState == LoginState.USER_REGENERATE_START_ALL_BIKES || aState ==  LoginState.USER_REGENERATE_NEXT_BIKE ) {
				if ( aState == LoginState.USER_REGENERATE_START_ALL_BIKES )
					showLoader = true;
				
				userProfileProxy.StartRegenerateAllScreenshots(  );
			}

			
			if ( aState == LoginState.LOGIN_ALREADY_LOGGED_IN  ) {
				WebApiProxy webApiProxy = Facade.RetrieveProxy(WebApiProxy.NAME) as WebApiProxy;
				if (webApiProxy != null) {
					webApiProxy.onAccessTokenRegeneration();
				}
				HandleLoginUpdated();
			}
			
			if ( aState == LoginState.LOGIN_BAD_COMBINATION_EMAIL_PASSWORD || aState == LoginState.LOGIN_TIMEOUT ) {
				var messageParams = new MessageBoxParams();
				messageParams.ResizeByTextSize = true;
				messageParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
				// The enum name is the localization key. For example, LOGIN_TIMEOUT looks up
				// "LOGIN_TIMEOUT". Pressing OK leads to Login through OnMessageBoxFailedResult.
				messageParams.Body = localizationProxy.GetText(aState.ToString(), "NA");
				messageParams.Callback = new MessageBoxBehavior.OnMessageBoxResultType( OnMessageBoxFailedResult );

				if (messageParams.Body != null)
				SendNotification( "ShowMessageBox", messageParams );
			}

			// Clears the flag so the remote garage is marked as not fetched after logout.
			if ( aState ==  LoginState.LOGIN_SUCCESSFUL_LOGGED_OUT  ) {
				userProfileProxy.remoteGarageAlreadyFetched = false;
				HandleLoginUpdated();
			}
			
			if ( aState == LoginState.LOGIN_SUCCESSFUL|| aState == LoginState.USER_PROFILE_FETCHED ) {
				SendNotification( "LoginStatusComplete", aState );
				showLoader = false;
				HandleLoginUpdated();
				if ( aState == LoginState.LOGIN_SUCCESSFUL ) {
					TrackerUtil.TrackEvent( TrackerUtil.CAT_USER, TrackerUtil.ACTION_LOGIN );
				}
			}
			
			if ( aState ==  LoginState.LOGIN_ASYNC_CALL_IN_PROGRESS) {
				showLoader = true;
			}
			
			if ( aState == LoginState.NONE) {
				showLoader = false;
			}
			
			// Ends regeneration: it marks the garage as fetched, clears loginType, reports
			// progress at 100 and re-sends SyncGarageComplete with aType. This mediator listens
			// for that notification too, so HandleGarageSyncComplete runs again with the same
			// type.
			if ( aState == LoginState.USER_REGENERATE_END_ALL_BIKES ) {
				showLoader = false;
				userProfileProxy.remoteGarageAlreadyFetched = true;
				
				_Menu.loginType = null;
				SendNotification( "LoadingProgressInfo", 
				                 new LoadingProgressVO(false, LoadingProgressVO.PROGRESS_TYPE.GARAGE, 100, false));
				
				SendNotification( "SyncGarageComplete", aType); 
			}
			
			ShowLoader( showLoader );
		}
		
		/// <summary>
		/// Any value other than MenuState.Open closes the menu.
		/// </summary>
		protected void HandleMenuStateChange( MenuState aState ) {
			bool open = aState == MenuState.Open;
			this._Menu.SetState( open );
			PlayGenericButtonSound(false);
		}
		
		protected void HandleMenuTouchInput( Vector2 aInput ) {
			if( this._Menu != null ) {
				this._Menu.HandleClickOnPosition( aInput );
			}
		}
		

		protected void onStateUpdate( bool aOpen ) {

		}
		
		/// <summary>
		/// Only OK acts, by requesting Login; NO and any other code do nothing.
		/// </summary>
		private void OnMessageBoxFailedResult ( string id, uint code ) {
			switch( code ) {
				case MessageBoxBehavior.RESULT_NO:
				break;
				case MessageBoxBehavior.RESULT_OK:
				this.SendNotification( "ReqApplicationStateChange", new AppStateVO(ApplicationState.Login, ApplicationSubState.Default) );
				break;
			}
		}

		/// <summary>
		/// Routes by box ID and then by button code; any combination not listed does nothing.
		/// </summary>
		private void OnMessageBoxResult( string id, uint code ) {
			switch( id ) {
				//first bike
				case "empty_garage_logged_in":
				
				switch( code ) {
					case MessageBoxBehavior.RESULT_NO:
						this.SendNotification( "ReqApplicationStateChange", new AppStateVO(ApplicationState.Home, ApplicationSubState.Default) );
						break;
					case MessageBoxBehavior.RESULT_YES:
						this.SendNotification( "ReqApplicationStateChange", new AppStateVO(ApplicationState.RangeSelect, ApplicationSubState.Default) );
						break;
				}
				break;
				
				// A logged-out user with an empty garage can log in (YES) or skip straight to
				// building a bike (NO).
				case "empty_garage_not_logged_in":
				
				switch( code ) {
					case MessageBoxBehavior.RESULT_NO:
					this.SendNotification( "ReqApplicationStateChange", new AppStateVO(ApplicationState.RangeSelect, ApplicationSubState.Default) );
					break;
					case MessageBoxBehavior.RESULT_YES:
					this.SendNotification( "ReqApplicationStateChange", new AppStateVO( ApplicationState.Login, ApplicationSubState.Default ) );
					break;
			}
			break;
				
			case "garage_almost_full":
				switch( code ) {
					case MessageBoxBehavior.RESULT_OK:
						this.SendNotification( "ReqApplicationStateChange", new AppStateVO(ApplicationState.RangeSelect, ApplicationSubState.Default) );
						break;
				}
				break;
			
			//not logged in but tried to configure a new bike
			case "second_bike_not_logged_in":
				
				switch( code ) {
					case MessageBoxBehavior.RESULT_YES:
						// The Login request carries Profile as its NextState.
						var appState = new AppStateVO( ApplicationState.Login, ApplicationSubState.Default );
						appState.NextState =   new AppStateVO( ApplicationState.Profile, ApplicationSubState.Default );
						this.SendNotification( "ReqApplicationStateChange", appState );
					break;
					case MessageBoxBehavior.RESULT_NO:
						this.SendNotification( "ReqApplicationStateChange", new AppStateVO( ApplicationState.MyGarage, ApplicationSubState.Default ) );
					break;
				}
			break;
			
			// YES opens the garage and NO returns Home, matching the labels MESSAGE_BOX_MY_GARAGE
			// and MESSAGE_BOX_OK.
			case "garage_full":
				switch( code ) {
					case MessageBoxBehavior.RESULT_YES:
						this.SendNotification( "ReqApplicationStateChange", new AppStateVO( ApplicationState.MyGarage, ApplicationSubState.Default ) );
						break;
					case MessageBoxBehavior.RESULT_NO:
						this.SendNotification( "ReqApplicationStateChange", new AppStateVO( ApplicationState.Home, ApplicationSubState.Default ) );
						break;
				}
				break;
			}
		}
		
		
		
		/// <summary>
		/// Only requests the change; the component's open state is set in HandleMenuStateChange
		/// when MenuStateUpdated arrives.
		/// </summary>
		protected void OnCloseClick( string aID ) {
			this.SendNotification( "ReqMenuStateChange", MenuState.Close );
		}
		
		protected void OnOpenClick( string aID ) {
			this.SendNotification( "ReqMenuStateChange", MenuState.Open );
		}
		
		/// <summary>
		/// Loading is started and then finished in both branches before the state request. A
		/// logged-in user goes to Profile, anyone else goes to Login.
		/// </summary>
		protected void OnLoginClick( string aID ) {
			this.OnCloseClick( null );
			PlayGenericButtonSound( false );
			
			this.SendNotification( "LoadingStart", "Login" );
			this.SendNotification( "LoadingProgressInfo", new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.LOGIN));
			if ( WebApiProxy.isLoggedIn(true) )
			{
				this.SendNotification( "LoadingFinish", "Login" );
				this.SendNotification( "ReqApplicationStateChange", new AppStateVO( ApplicationState.Profile, ApplicationSubState.Default ) );
			}
			else
			{
				this.SendNotification( "LoadingFinish", "Login" );
				this.SendNotification( "ReqApplicationStateChange", new AppStateVO( ApplicationState.Login, ApplicationSubState.Default ) );
			}
		}

		/// <summary>
		/// Closes the menu and plays the button sound before requesting the Settings state.
		/// </summary>
		protected void OnSettingsClick( string aID ) {
			this.OnCloseClick( null );
			PlayGenericButtonSound( false );
			this.SendNotification( "ReqApplicationStateChange", new AppStateVO( ApplicationState.Settings, ApplicationSubState.Default ) );
		}
		
		
	}
}
