/*
 * Mediates the main menu screen: shows it only while the application state is Home, fills its
 * three buttons and header with localized text and theme, and turns clicks into sound, sync and
 * state-change notifications. The "configure" and "garage" clicks do not change state themselves.
 * They send REQUEST_SYNCH_GARAGE with an id such as "MainViewMediator_configure", and when
 * SYNCH_GARAGE_COMPLETE carries that id back, HandleGarageSyncComplete either requests the next
 * state or opens a message box. OnMessageBoxResult then maps each box id and button code to a
 * state change. The middle button acts as "ride" for TYPE_USER and as "enter_transfer_code" for
 * every other user type.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using PureMVC.Patterns;
using PureMVC.Interfaces;

using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.view.components;
using alsanex.ralleria.controller.notes;

namespace alsanex.ralleria.view.mediators
{
	public class MainViewMediator : BaseViewMediator
	{
		/// <summary>
		/// Hides the inherited NAME so the mediator registers under this name; it is also the
		/// prefix of the sync ids built in OnClickHandler.
		/// </summary>
		public new const string NAME = "MainViewMediator";


		// Protected Variables

		protected MainViewBehavior						_MainView;
		/// <summary>
		/// Header, main view and background are found under _GameObject at build time and released
		/// in HandleCloseView.
		/// </summary>
		protected ViewHeaderBehavior					_Header;
		protected BackgroundViewBehavior				_Background;


		public MainViewMediator() : base(NAME)
		{
			// Used both to find an existing scene object and as the prefab file name.
			ComponentName	= "MainView";
			PrefabPath		= "Segments/Current/Resources/Prefabs/Views/";
		}
		
		
		public override IEnumerable<string> ListNotificationInterests
		{
			get
			{
				// The collection initializer appends two names to the five from the base, for
				// seven notifications in all.
				return new List<string>(base.ListNotificationInterests)
				{
					ApplicationNotes.SYNCH_GARAGE_COMPLETE,
					ApplicationNotes.LOGIN_USER_TYPE_CHANGED
				};
			}
		}
		
		
		public override void HandleNotification(INotification aNotification)
		{
			switch (aNotification.Name)
			{
				// The body is expected to be the sync id string that OnClickHandler sent.
				case ApplicationNotes.SYNCH_GARAGE_COMPLETE :
					HandleGarageSyncComplete((String) aNotification.Body);
					break;
				
				case ApplicationNotes.LOGIN_USER_TYPE_CHANGED :
					HandleUserTypeChanged((WebApiProxy.USER_TYPE) aNotification.Body);
					break;
				default :
					base.HandleNotification(aNotification);
					break;
			}
		}
		
		
		// Protected Methods
		
		protected override void InstantiateComponent()
		{
			// The base call must come first, because it sets _GameObject and _BaseView, which the
			// rest of this method reads.
			base.InstantiateComponent();
			
			if (_GameObject != null)
			{
				if (_BaseView != null)
				{
					_BaseView.UseAnimator = true;
				}
				
				_Header				= _GameObject.GetComponentInChildren<ViewHeaderBehavior>();
				_MainView			= _GameObject.GetComponentInChildren<MainViewBehavior>();
				_Background			= _GameObject.GetComponentInChildren<BackgroundViewBehavior>();
				
				
				
				if (_MainView != null)
				{
					_MainView.OnClick = OnClickHandler;
					
					// A newly built view is given its text and theme at once rather than waiting
					// for the next LOCALE_UPDATED or THEMES_UPDATED notification.
					HandleLocaleUpdated();
					HandleThemesUpdated();
				}
			}
		}
		
		
		/// <summary>
		/// The child components are cleared before the base destroys the GameObject, so no
		/// reference to them outlives the view.
		/// </summary>
		protected override void HandleCloseView()
		{
			if (_Header != null)
			{
				UnityEngine.Object.Destroy(_Header);
				_Header = null;
			}
			
			if (_MainView != null)
			{
				UnityEngine.Object.Destroy(_MainView);
				_MainView = null;
			}
			
			if (_Background != null)
			{
				UnityEngine.Object.Destroy(_Background);
				_Background = null;
			}

			
			base.HandleCloseView();
		}



		protected override void HandleLocaleUpdated()
		{
			// Returns without change until both the view and the header exist; this is why the
			// call in InstantiateComponent comes after _Header is assigned.
			LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			
			if (localizationProxy == null
			    || _MainView		== null
			    || _Header			== null)
			{
				return;
			}
			
			WebApiProxy wepApiProxy = Facade.RetrieveProxy(WebApiProxy.NAME) as WebApiProxy;
			
			if (wepApiProxy == null)
				return;
			
			// Each button's data carries the id that OnClickHandler switches on, an icon name and
			// a localized label.
			_MainView.ConfigureButton.SetData(new Hashtable{{"id", "configure"}, {"icon", "Configure"}, {"label", localizationProxy.GetText("MAIN_MENU_CONFIGURE_BIKE")}});
			
			_MainView.TrackRideButton.SetData(new Hashtable{{"id", "ride"}, 	  {"icon", "Ride"}, {"label", localizationProxy.GetText("MAIN_MENU_FIND_DEALER")}});
			
			_MainView.MyGarageButton.SetData(new Hashtable{{"id", "garage"}, {"icon", "MyGarage"}, {"label", localizationProxy.GetText("MAIN_MENU_MY_GARAGE")}});
			
			
			// Any user type other than TYPE_USER turns the middle button into the transfer-code
			// entry, with id "enter_transfer_code" that OnClickHandler handles.
			if (wepApiProxy.UserType == WebApiProxy.USER_TYPE.TYPE_USER)
			{
				// Ride
				_MainView.TrackRideButton.SetData(new Hashtable{{"id", "ride"}, {"icon", "Ride"}, {"label", localizationProxy.GetText("MAIN_MENU_FIND_DEALER")}});
				
				// My Garage
				_MainView.MyGarageButton.SetData(new Hashtable{{"id", "garage"}, {"icon", "MyGarage"}, {"label", localizationProxy.GetText("MAIN_MENU_MY_GARAGE")}});
				
				// The Image and Button are both needed; if either is missing, the text is still
				// set but the sprites stay as they are.
				UnityEngine.UI.Image 	image  = _MainView.TrackRideButton.gameObject.GetComponent< UnityEngine.UI.Image  >();
				UnityEngine.UI.Button 	button = _MainView.TrackRideButton.gameObject.GetComponent< UnityEngine.UI.Button >();
				
				if(image != null && button != null)
				{
					// Only the idle and pressed sprites are set; highlighted and disabled are set
					// to null.
					image.sprite = Resources.Load<Sprite>("UI/Buttons/BigIcons/Dealers_idle");
					// Makes the button's sprite swap act on this image.
					button.targetGraphic = image;
					UnityEngine.UI.SpriteState spriteState = new UnityEngine.UI.SpriteState();
					spriteState.pressedSprite = Resources.Load<Sprite>("UI/Buttons/BigIcons/dealersPress");
					spriteState.highlightedSprite = null;
					spriteState.disabledSprite = null;
					button.spriteState = spriteState;
					button.interactable = true;
				}
			}
			else
			{
				// enter transfer code

				_MainView.TrackRideButton.SetData(new Hashtable{{"id", "enter_transfer_code"}, {"icon", "Ride"}, {"label", localizationProxy.GetText("IN_STORE_MAIN_MENU_TRANSFER_CODE", "NA")}});

				string secondString = string.Empty;

				secondString = localizationProxy.GetText("MAIN_MENU_MY_GARAGE", "NA");

				// My Garage
				_MainView.MyGarageButton.SetData(new Hashtable{{"id", "garage"}, {"icon", "MyGarage"}, {"label", secondString }});



				UnityEngine.UI.Image 	image  = _MainView.TrackRideButton.gameObject.GetComponent< UnityEngine.UI.Image  >();
				UnityEngine.UI.Button 	button = _MainView.TrackRideButton.gameObject.GetComponent< UnityEngine.UI.Button >();
				
				if(image != null && button != null)
				{
					image.sprite = Resources.Load<Sprite>("UI/Buttons/BigIcons/transferCode_mainView_idle");
					button.targetGraphic = image;
					UnityEngine.UI.SpriteState spriteState = new UnityEngine.UI.SpriteState();
					spriteState.pressedSprite = Resources.Load<Sprite>("UI/Buttons/BigIcons/transferCode_mainView_pressed");
					spriteState.highlightedSprite = null;
					spriteState.disabledSprite = null;
					button.spriteState = spriteState;
					button.interactable = true;
				}
			}

			// Title
			_Header.HeaderText.text 		= localizationProxy.GetText("VIEW_MAIN_MT_HEADER");
			
			//Description
			_Header.BodyText.text 			= localizationProxy.GetText("VIEW_MAIN_MT_BODY");
		}
		
		
		protected override void HandleThemesUpdated()
		{
			// The header is optional here, but the main view's three buttons are required.
			if (_MainView == null)
				return;
			
			_MainView.ConfigureButton.ApplyTheme();
			
			_MainView.TrackRideButton.ApplyTheme();

			_MainView.MyGarageButton.ApplyTheme();

			if (_Header != null)
			{
				_Header.ApplyTheme();
			}
		}
		
		
		protected override void HandleApplicationStateUpdated(AppStateVO aState)
		{
			
			// Any state other than Home hides the view, which leads to its destruction once the
			// hide animation ends.
			ShowView(aState.State == ApplicationState.Home);
			
			// IsActive is true only when the state just became Home, so the cache flag and the
			// sound are applied only on entry to Home.
			if (IsActive)
			{
				if(CacheBehavior.Instance != null) CacheBehavior.Instance.CacheActive = true;

				this.SendNotification( ApplicationNotes.PLAY_SOUND, new SoundPlayParams("BIKE_SELECT_CHANGE_SELECTION"));
			}
		}
		
		
		protected override void HandleScreenSizeUpdated()
		{
			if (_Background != null)
			{
				// Only the background reacts to screen size changes.
				_Background.UpdateScale();
			}
		}
		
		
		// Private Methods
		
		private void HandleGarageSyncComplete(string aType = null)
		{

			Logger.Log("HandleGarageSyncComplete {0}", aType);
									
			// Without the localization proxy, the method returns before any branch, including the
			// plain state change for "configure".
			LocalizationProxy localizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			if (localizationProxy == null)
			{
				return;
			}
			switch(aType)
			{

			// Order matters: a user with one configured bike who is not logged in is asked to log
			// in before the full-garage check is made. Only when neither case applies does the app
			// move to RangeSelect.
			case "MainViewMediator_configure":
				if(MessageUtility.HasOneConfiguredBike() && !MessageUtility.IsLoggedIn() )
				{
					MessageBoxParams messageBoxParams = new MessageBoxParams();
					messageBoxParams.Body   = localizationProxy.GetText("GARAGE_SECOND_BIKE_NOT_LOGGED_IN_2", "NA");
					messageBoxParams.Mode   = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
					messageBoxParams.ButtonLabels = new Dictionary<uint, string>();
					messageBoxParams.ResizeByTextSize = true;
					
					
					messageBoxParams.ID = "second_bike_not_logged_in";
					messageBoxParams.Callback = OnMessageBoxResult;
					messageBoxParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText("LOGIN_OR_REGISTER", "NA"));
					messageBoxParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText("MESSAGE_BOX_OK", "NA"));
					
					this.SendNotification(ViewNotes.SHOW_MESSAGE_BOX, messageBoxParams);
				}
				else if(MessageUtility.IsGarageFull())
				{
				 	MessageBoxParams messageBoxParams = new MessageBoxParams();
					// 512 is passed as the format argument of the localized GARAGE_FULL text.
					messageBoxParams.Body   = string.Format(localizationProxy.GetText("GARAGE_FULL", "NA"), 512);
					messageBoxParams.Mode   = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
					messageBoxParams.ButtonLabels = new Dictionary<uint, string>();
					messageBoxParams.ResizeByTextSize = true;
					
					
					messageBoxParams.ID = "garage_full";
					messageBoxParams.Callback = OnMessageBoxResult;
					messageBoxParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText("MESSAGE_BOX_MY_GARAGE", "NA"));
					messageBoxParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText("MESSAGE_BOX_OK"));
					
					this.SendNotification(ViewNotes.SHOW_MESSAGE_BOX, messageBoxParams);
				}
				else
				{
					this.SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO(ApplicationState.RangeSelect));
				}
				break;
			
			case "MainViewMediator_garage":
				if(MessageUtility.IsGarageEmpty())
				{
					MessageBoxParams messageBoxParams = new MessageBoxParams();
		
					// The logged-in state picks both the body text and the box id, and the id in
					// turn picks which branch OnMessageBoxResult takes.
					string garageMessageBoxBody = MessageUtility.IsLoggedIn() ? "NO_BIKE_CONFIGURED_QUESTION_LOGGED_IN" : "NO_BIKE_CONFIGURED_QUESTION_2";
					messageBoxParams.Body = localizationProxy.GetText(garageMessageBoxBody, "NA");
					messageBoxParams.Mode   = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
					messageBoxParams.ResizeByTextSize = true;
					
					messageBoxParams.ID = MessageUtility.IsLoggedIn() ? "empty_garage_logged_in" : "empty_garage_not_logged_in";
					messageBoxParams.Callback = OnMessageBoxResult;
					
					// Custom labels are set only for a user who is not logged in; a logged-in user
					// gets the box without ButtonLabels.
					if(!MessageUtility.IsLoggedIn())
					{

						messageBoxParams.ButtonLabels = new Dictionary<uint, string>();
						
						messageBoxParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText("MESSAGE_BOX_LOGIN", "NA"));
						messageBoxParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText("MESSAGE_BOX_SKIP", "NA"));
					}
					
					this.SendNotification(ViewNotes.SHOW_MESSAGE_BOX, messageBoxParams);
				}
				else
				{
					if(ProfileUtility.IsDealerLoggedIn())
					{
						ApplicationStateProxy appStateProxy = Facade.RetrieveProxy( ApplicationStateProxy.NAME ) as ApplicationStateProxy;
						// A dealer who is already in MyGarage gets RELOAD_DEALER_GARAGE before the
						// state change request, so the garage is reloaded even though the state
						// itself stays the same.
						if(appStateProxy != null &&  appStateProxy.State.State == ApplicationState.MyGarage)
						{
							this.SendNotification(ApplicationNotes.RELOAD_DEALER_GARAGE);	
						}
					}
					this.SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO(ApplicationState.MyGarage));

				}
				break;
			}
		}

		private void HandleUserTypeChanged(WebApiProxy.USER_TYPE userType)
		{
		}

		/// <summary>
		/// Any id or button code not listed here is ignored, and the message box closes without a
		/// state change.
		/// </summary>
		private void OnMessageBoxResult(string id, uint code)
		{
			switch(id)
			{
				case "empty_garage_logged_in":
				{
					// For a logged-in user with an empty garage, Yes starts a configuration in
					// RangeSelect and No returns to Home.
					switch(code)
					{
						case MessageBoxBehavior.RESULT_NO:
							this.SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO(ApplicationState.Home));
							break;
						case MessageBoxBehavior.RESULT_YES:
							this.SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO(ApplicationState.RangeSelect));
							break;
					}
					break;
				}

				case "empty_garage_not_logged_in":
				{
					switch(code)
					{
						case MessageBoxBehavior.RESULT_NO:
							this.SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO(ApplicationState.RangeSelect));
							break;
						case MessageBoxBehavior.RESULT_YES:
							this.SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO(ApplicationState.Login));


							break;
					}
					break;
				}

				// Compares against the literal code 1 rather than a named result constant.
				case "garage_almost_full":
				{
					if(code == 1)
					{
						this.SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO(ApplicationState.RangeSelect));
					}	
					break;
				}
				case "second_bike_not_logged_in":
				{
					switch(code)
					{
					case MessageBoxBehavior.RESULT_YES:
					{
						// NextState asks that Profile follow a successful login.
						AppStateVO appStateVO = new AppStateVO( ApplicationState.Login );
						appStateVO.NextState = new AppStateVO(ApplicationState.Profile);
						this.SendNotification( ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, appStateVO );
						break;
					}
					case MessageBoxBehavior.RESULT_NO:
						
						this.SendNotification( ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO( ApplicationState.MyGarage ) );
						break;
					}
					
					break;
				}
				// The same id is used by both "configure" after sync and the transfer-code click,
				// so both full-garage prompts end the same way.
				case "garage_full" :
				{
					switch(code)
					{
					case MessageBoxBehavior.RESULT_YES:
						this.SendNotification( ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO( ApplicationState.MyGarage ) );
						break;
					case MessageBoxBehavior.RESULT_NO:
						this.SendNotification( ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO( ApplicationState.Home ) );
						break;
					}
					
					break;
				}
			}
		}

		#region Event Handlers
		
		protected void OnClickHandler(string aID)
		{
			switch (aID)
			{
				case "configure":
				{
					this.SendNotification(ApplicationNotes.PLAY_SOUND, new SoundPlayParams("MAIN_MENU_BUILD_MY_BIKE"));
					
					// Produces ids such as "MainViewMediator_configure" and
					// "MainViewMediator_garage", the exact strings HandleGarageSyncComplete
					// switches on.
					this.SendNotification(ApplicationNotes.REQUEST_SYNCH_GARAGE, NAME + "_" + aID);
					break;
				}
				
				case "ride":
				{
					this.SendNotification(ApplicationNotes.PLAY_SOUND, new SoundPlayParams("MAIN_MENU_TRACK_MY_RIDE"));
					
					// Unlike configure and garage, ride changes state at once without a garage
					// sync.
					this.SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO(ApplicationState.FindDealers));
					break;
				}
				case "garage":
				{
					this.SendNotification(ApplicationNotes.PLAY_SOUND, new SoundPlayParams("MAIN_MENU_MY_GARAGE"));
					this.SendNotification(ApplicationNotes.REQUEST_SYNCH_GARAGE, NAME + "_" + aID);
					break;
				}

				case "enter_transfer_code":
				{
					// check garage is not full
					if(MessageUtility.IsGarageFull())
					{
						LocalizationProxy localizationProxy = Facade.RetrieveProxy( LocalizationProxy.NAME ) as LocalizationProxy;
						if (localizationProxy == null)
						{
							// No sound or popup is produced when the proxy is missing.
							return;
						}


						MessageBoxParams messageBoxParams = new MessageBoxParams();
						messageBoxParams.Body   = string.Format(localizationProxy.GetText("GARAGE_FULL", "NA"), 512);
						messageBoxParams.Mode   = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
						messageBoxParams.ButtonLabels = new Dictionary<uint, string>();
						messageBoxParams.ResizeByTextSize = true;

						messageBoxParams.ID = "garage_full";
						messageBoxParams.Callback = OnMessageBoxResult;
						messageBoxParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText("MESSAGE_BOX_MY_GARAGE", "NA"));
						messageBoxParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText("MESSAGE_BOX_OK"));

						this.SendNotification(ViewNotes.SHOW_MESSAGE_BOX, messageBoxParams);
					}
					else
					{
						this.SendNotification(ApplicationNotes.PLAY_SOUND, new SoundPlayParams("MAIN_MENU_TRACK_MY_RIDE"));
						this.SendNotification(ViewNotes.SHOW_ENTER_TRANSFER_CODE_POPUP);
						
					}
					
					break;
				}

				default:
					break;
			}
		}
		#endregion
	}
}
