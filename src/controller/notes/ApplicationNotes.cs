/*
 * Holds the notification names shared across the application as string constants and binds some of
 * them to command classes. Register is called from the facade's InitializeController, and each
 * RegisterCommand ties one name to a command type. Several names share a type, so those commands
 * must branch on the notification name, as StartApplicationCommand does. Names not listed in
 * Register get no command from this class.
 */
using alsanex.ralleria.controller.commands;
using PureMVC.Interfaces;

namespace alsanex.ralleria.controller.notes
{
	public class ApplicationNotes
	{
		/* Startup and common */
		public const string START_APPLICATION = "StartApplication";
		/// <summary>
		/// Bound to StartApplicationCommand together with COUNTRY_DATA_LOADED; both go through the
		/// same Execute switch.
		/// </summary>
		public const string START_CHECK_INTERNET = "StartInternetCheck";
		/// <summary>
		/// Sent by StartApplicationCommand once ApplicationProxy is initialized, before the
		/// internet check.
		/// </summary>
		public const string APPLICATION_INITIALIZED = "ApplicationInitialized";
		public const string REQUEST_APPLICATION_STATE_CHANGE = "ReqApplicationStateChange";
		public const string REQUEST_MENU_STATE_CHANGE = "ReqMenuStateChange";
		public const string APPLICATION_STATE_UPDATED = "ApplicationStateUpdated";
		public const string MENU_STATE_UPDATED = "MenuStateUpdated";

		/// <summary>
		/// The body is the publication id chosen by StartApplicationCommand, which may be null.
		/// </summary>
		public const string REQUEST_LOCALE_UPDATE = "RequestLocaleUpdate";
		public const string LOCALE_UPDATED = "LocaleUpdated";
		public const string LOCALE_DATA_LOADED = "LocaleDataLoaded";
		/// <summary>
		/// StartApplicationCommand handles this by resolving a publication id and then sending
		/// REQUEST_LOCALE_UPDATE.
		/// </summary>
		public const string COUNTRY_DATA_LOADED = "CountryDataLoaded";

		public const string THEMES_UPDATED = "ThemesUpdated";
		public const string CAMERA_DATA_LOADED = "CameraDataLoaded";

		public const string CAMERA_TARGET_CHANGE = "CameraTargetChange";
		public const string SELECTED_PARTTYPES_UPDATED = "SelectedPartTypesUpdated";

		/// <summary>
		/// Sent without a body by the facade whenever MainBehaviour's resize polling sees a new
		/// width or height.
		/// </summary>
		public const string SCREEN_SIZE_CHANGED = "ScreenSizeChanged";
		public const string CAMERA_IGNORE_INPUT = "CameraIgnoreInput";

		/* Share */
		public const string REQUEST_SHARE_IMAGE = "RequestShareImage";

		/* Model & Config Commands */
		public const string BIKE_FILTER_SELECT = "BikeFilterSelect";
		public const string BIKE_GARAGE_SELECT = "BikeGarageSelect";
		public const string BIKE_SELECT_INDEX = "BikeSelectIndex";

		public const string PHOTO_MODE_BIKE_SET = "PhotoModeBikeSet";
		public const string PHOTO_MODE_BACK_STATE_SET = "PhotoModeBackStateSet";

		public const string CONFIGURATOR_BACK_STATE_SET = "ConfiguratorBackStateSet";
		public const string CONFIG_REQUEST_START_CONFIGURATOR = "ConfigRequestStartConfigurator";
		public const string CONFIG_REQUEST_ADD_PART = "ConfigRequestAddPart";
		public const string CONFIG_REQUEST_ADD_PART_DONE = "ConfigRequestAddPartDone";
		public const string CONFIG_REQUEST_ADD_PART_BACK = "ConfigRequestAddPartBack";
		public const string CONFIG_REQUEST_REMOVE_PART = "ConfigRequestRemovePart";
		public const string CONFIG_CONFIRM_CHANGE_PART = "ConfigConfirmChangePart";
		public const string CONFIG_CANCEL_CHANGE_PART = "ConfigCancelChangePart";
		public const string CONFIG_CHANGED = "ConfigChanged";
		public const string CONFIG_REQUEST_SAVE = "ConfigRequestSave";
		public const string CONFIG_REQUEST_SAVE_COMPLETE = "ConfigRequestSaveComplete";
		public const string CONFIG_REQUEST_LOAD = "ConfigRequestLoad";
		/// <summary>
		/// ModelLoadCommand compares the incoming name with this value to skip the forced loading
		/// screen and wait one extra frame.
		/// </summary>
		public const string CONFIG_REQUEST_LOAD_FOR_SCREENSHOT = "ConfigRequestLoadForScreenShot";
		public const string CONFIG_SAVED = "ConfigSaved";
		public const string CONFIG_NEW_CURRENT_CONFIG = "ConfigNewCurrentConfig";
		public const string CONFIG_SHOW_CONFIRM_MESSAGE = "ConfigShowConfirmMessage";
		public const string CONFIG_REQUEST_PART_COLOR_CHANGE_OK = "ConfigRequestPartColorChangeOK";
		public const string CONFIG_REQUEST_PART_COLOR_CHANGE = "ConfigRequestPartColorChange";
		public const string CONFIG_REQUEST_BIKE_COLOR_CHANGE = "ConfigRequestBikeColorChange";
		public const string CONFIG_EDIT_PARTS = "ConfigEditParts";
		public const string CONFIG_SHOW_COLOR_WHEEL = "ConfigShowColorWheel";
		public const string CONFIGURATION_UPDATED = "ConfigurationUpdated";
		public const string CONFIGURATOR_RESET_EDIT_WHEEL = "ConfiguratorResetEditWheel";

		/* Login Commands */
		public const string LOGIN_STATUS = "LoginStatus";
		public const string SAVE_STATUS_COMPLETE = "SaveStatusComplete";

		/* Ghosting Commands */
		public const string REQUEST_GHOSTING_EFFECT = "RequestGhostingEffect";
		public const string GHOSTING_EFFECT_CHANGED = "GhostingEffectChanged";
		public const string GHOSTING_EFFECT_COMPLETE = "GhostingEffectComplete";

		/* Compare Commands */
		public const string COMPARE_REQUEST_SELECT_BIKE = "CompareRequestSelectBike";
		public const string COMPARE_REQUEST = "CompareRequest";
		
		/* Loading */
		public const string LOADING_START = "LoadingStart";
		/// <summary>
		/// ModelLoadCommand sends these two with its own class name as the body; for screenshot
		/// loads it sends only LOADING_FINISH.
		/// </summary>
		public const string LOADING_START_FORCED = "LoadingStartForced";
		public const string LOADING_FINISH = "LoadingFinish";
		/// <summary>
		/// StartApplicationCommand sends a LoadingProgressVO of type INTERNET under this name
		/// before probing the connection.
		/// </summary>
		public const string LOADING_PROGRESS_INFO = "LoadingProgressInfo";
		
		/* Product Data Loading */
		public const string PRODUCT_DATA_LOADED = "PRODUCT_DATA_LOADED";
		public const string ADDITIONAL_DATA_LOADED = "ADDITIONAL_DATA_LOADED";
		public const string PRODUCT_DATA_COMPLETE = "PRODUCT_DATA_COMPLETE";
		
		/* Dealer Commands */
		public const string FIND_DEALERS_BACK_STATE_SET = "FindDealersBackStateSet";
		public const string CONTACT_A_DEALER_BACK_STATE_SET = "ContactADealerBackStateSet";
		public const string CONTACT_YOUR_DEALER_SET_DATA = "ContactYourDealerSetData";

		/* Sync Garage */
		public const string REQUEST_SYNCH_GARAGE = "RequestSyncGarage";
		public const string SYNCH_GARAGE_COMPLETE = "SyncGarageComplete";

		/* First Login Choice */
		public const string LOGIN_STATUS_COMPLETE = "LoginStatusComplete";

		/* Sounds */
		public const string AUDIO_OPTION_CHANGED = "AudioOptionChanged";
		public const string PLAY_SOUND = "PlaySound";
		public const string STOP_ALL_SOUNDS = "StopAllSounds";

		/* Dealer Search */
		public const string LOCATION_UPDATED = "LocationUpdated";
		public const string LOCATION_NOT_ENABLED = "LocationNotEnabled";
		public const string LOCATION_INITIALIZATION_TIMEOUT = "LocationInitializationTimeout";
		public const string LOCATION_NOT_AVAILABLE = "LocationNotAvailable";
		public const string DEALER_SELECTED_FROM_MAP = "DealerSelectedFromMap";

		public const string LOGIN_USER_TYPE_CHANGED = "LoginUserTypeChanged";

		public const string USER_CONFIG_LIST_BIKE_SELECTED = "UserConfigListBikeSelected";
		public const string RANGE_SELECT_BAR_UPDATED = "RangeSelectBarUpdated";

		public const string BIKE_TRANSFERED = "BikeTransfered";

		public const string SET_FIRST_LOGIN_BIKE = "SetFirstLoginBike";

		public const string RELOAD_DEALER_GARAGE = "ReloadDealerGarage";

		public static void Register(IFacade facade)
		{
			// The facade sends this name with the MainBehaviour as body, and it runs
			// StartUpCommand.
			facade.RegisterCommand (START_APPLICATION, typeof(StartUpCommand));
			facade.RegisterCommand (REQUEST_APPLICATION_STATE_CHANGE, typeof(SetApplicationStateCommand));
			facade.RegisterCommand (REQUEST_MENU_STATE_CHANGE, typeof(SetMenuStateCommand));
			facade.RegisterCommand (REQUEST_SHARE_IMAGE, typeof(ShareImageCommand));
			// Three color names share ColorChangeCommand and the six part names below share
			// ChangePartCommand, so each command tells requests apart by name.
			facade.RegisterCommand (CONFIG_REQUEST_BIKE_COLOR_CHANGE, typeof(ColorChangeCommand));
			facade.RegisterCommand (CONFIG_REQUEST_PART_COLOR_CHANGE, typeof(ColorChangeCommand));
			facade.RegisterCommand (CONFIG_REQUEST_PART_COLOR_CHANGE_OK, typeof(ColorChangeCommand));
			facade.RegisterCommand (CONFIG_REQUEST_ADD_PART, typeof(ChangePartCommand));
			facade.RegisterCommand (CONFIG_REQUEST_ADD_PART_DONE, typeof(ChangePartCommand));
			facade.RegisterCommand (CONFIG_REQUEST_ADD_PART_BACK, typeof(ChangePartCommand));
			facade.RegisterCommand (CONFIG_REQUEST_REMOVE_PART, typeof(ChangePartCommand));
			facade.RegisterCommand (CONFIG_CONFIRM_CHANGE_PART, typeof(ChangePartCommand));
			facade.RegisterCommand (CONFIG_CANCEL_CHANGE_PART, typeof(ChangePartCommand));
			facade.RegisterCommand (CONFIG_REQUEST_START_CONFIGURATOR, typeof(StartConfiguratorCommand));
			// The save request and its completion go to the same command.
			facade.RegisterCommand (CONFIG_REQUEST_SAVE, typeof(SaveConfigurationCommand));
			facade.RegisterCommand (CONFIG_REQUEST_SAVE_COMPLETE, typeof(SaveConfigurationCommand));
			// Both load names reach LoadConfigurationCommand; the screenshot name is also the one
			// ModelLoadCommand checks.
			facade.RegisterCommand (CONFIG_REQUEST_LOAD, typeof(LoadConfigurationCommand));
			facade.RegisterCommand (CONFIG_REQUEST_LOAD_FOR_SCREENSHOT, typeof(LoadConfigurationCommand));
			// APPLICATION_INITIALIZED and PRODUCT_DATA_LOADED both run ProductDataLoadedCommand.
			facade.RegisterCommand (APPLICATION_INITIALIZED, typeof(ProductDataLoadedCommand));
			facade.RegisterCommand (PRODUCT_DATA_LOADED, typeof(ProductDataLoadedCommand));
			facade.RegisterCommand (COUNTRY_DATA_LOADED, typeof(StartApplicationCommand));
			facade.RegisterCommand (START_CHECK_INTERNET, typeof(StartApplicationCommand));
			// The locale request and LOCALE_DATA_LOADED share ChangeLocaleCommand.
			facade.RegisterCommand (REQUEST_LOCALE_UPDATE, typeof(ChangeLocaleCommand));
			facade.RegisterCommand (LOCALE_DATA_LOADED, typeof(ChangeLocaleCommand));
			facade.RegisterCommand (REQUEST_SYNCH_GARAGE, typeof(RequestSyncGarageCommand));
			facade.RegisterCommand (LOGIN_STATUS_COMPLETE, typeof(LoginStatusCompleteCommand));
		}
	}
}
