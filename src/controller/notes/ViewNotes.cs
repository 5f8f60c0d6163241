/*
 * Holds the notification names that views, mediators and commands exchange, and binds the
 * configurator-editor ones to a command. Senders and listeners match these strings exactly.
 * Register ties the six wheel-category and editor-part notes to ConfiguratorFlowCommand. The
 * popup, message-box, web-view and other names are only defined here and are handled by whatever
 * listens for them.
 */
using PureMVC.Interfaces;

namespace alsanex.ralleria.controller.notes
{
    public class ViewNotes
	{
        /// <summary>
        /// Other code also uses some of these values as literals, such as "ShowMessageBox" in
        /// SetApplicationStateCommand. Changing a value here does not update those senders, and
        /// they would stop matching their listeners.
        /// </summary>
        public const string SHOW_MESSAGE_BOX = "ShowMessageBox";
        public const string CLOSE_MESSAGE_BOX = "CloseMessageBox";
        public const string SHOW_WEB_VIEW = "ShowWebView";
        public const string HIDE_WEB_VIEW = "HideWebView";
        public const string SHOW_SHARE_POPUP = "ShowSharePopup";
        public const string SHOW_ENTER_TRANSFER_CODE_POPUP = "ShowEnterTransferCodePopup";
		public const string SHOW_EMAIL_CONFIGURATION_POPUP = "ShowEmailConfigurationPopup";
		public const string SHOW_EMAIL_CONFIGURATION_SUCCESS_POPUP = "ShowEmailConfigurationSuccessPopup";
        public const string SHOW_GENERATE_TRANSFER_CODE_POPUP = "GenerateTransferCodePopup";
        public const string SHOW_CREDENTIALS_POPUP = "ShowCredentialsPopup";
        public const string SHOW_CHANGE_PASSWORD_POPUP = "ShowChangePasswordPopup";
		public const string SHOW_FIRST_LOGIN_WELCOME_POPUP = "ShowFirstLoginWelcomePopup";
		public const string SHOW_USER_CONFIG_LIST_POPUP = "ShowUserConfigListPopup";
        public const string RANGE_SELECT_BAR_RELOAD = "RangeSelectBarReload";
        public const string EDIT_WHEEL_CATEGORY_CHANGE = "EditWheelCategoryChange";
        public const string EDIT_WHEEL_CATEGORY_SELECTED = "EditWheelCategorySelected";
        public const string EDITOR_PART_TYPE_CHANGE = "EditorPartTypeChange";
        public const string EDITOR_PART_TYPE_SELECTED = "EditorPartTypeSelected";
        public const string EDITOR_GO_BACK = "EditorGoBack";
        public const string EDITOR_DONE_EDIT_PARTS = "EditorDoneEditParts";
		public const string PHOTO_MODE_BACK_FROM_FILTERS = "PhotoModeBackFromFilters";
        public const string MENU_TOUCH_INPUT = "MenuTouchInput";

        public ViewNotes() { } 

        /// <summary>
        /// Must run against the facade before any of these six notes is sent, or they reach no
        /// command. The PureMVC controller creates a new ConfiguratorFlowCommand for each such
        /// notification, and that command tells the six apart by notification name.
        /// </summary>
        public static void Register(IFacade facade)
        {
			facade.RegisterCommand(EDIT_WHEEL_CATEGORY_CHANGE, typeof(alsanex.ralleria.controller.commands.ConfiguratorFlowCommand));
			facade.RegisterCommand(EDIT_WHEEL_CATEGORY_SELECTED, typeof(alsanex.ralleria.controller.commands.ConfiguratorFlowCommand));
			facade.RegisterCommand(EDITOR_PART_TYPE_CHANGE, typeof(alsanex.ralleria.controller.commands.ConfiguratorFlowCommand));
			facade.RegisterCommand(EDITOR_PART_TYPE_SELECTED, typeof(alsanex.ralleria.controller.commands.ConfiguratorFlowCommand));
			facade.RegisterCommand(EDITOR_GO_BACK, typeof(alsanex.ralleria.controller.commands.ConfiguratorFlowCommand));
			facade.RegisterCommand(EDITOR_DONE_EDIT_PARTS, typeof(alsanex.ralleria.controller.commands.ConfiguratorFlowCommand));
		}
    }
}
