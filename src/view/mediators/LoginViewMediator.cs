/*
 * Runs the login screen. It turns the view's button clicks into validation and login calls on
 * WebApiProxy. It reports each LoginState by marking the input fields in red or by showing a
 * message box. After a successful login it moves the app to the next state. When login reports an
 * async call in progress, nothing is shown here; a later LoginStatusComplete notification delivers
 * a state to the same onMessageLogin path. If the next state is MyGarage, a garage sync is
 * requested under NAME. The matching SyncGarageComplete reply then either opens an empty-garage
 * prompt or goes to MyGarage, and message box answers return through callbacks keyed by box ID and
 * result code.
 */
using System.Collections;
using System.Collections.Generic;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.view.components;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.view;
using PureMVC.Interfaces;
using UnityEngine;
using UnityEngine.UI;
using Etcetera;
using Logger = alsanex.ralleria.utilities.logging.Logger;
using MESSAGE_BOX_PARAMS = alsanex.ralleria.view.components.MessageBoxBehavior.MESSAGE_BOX_PARAMS;

namespace alsanex.ralleria.view.mediators
{
    class LoginViewMediator : BaseViewMediator
    {
        /// <summary>
        /// Hides the base NAME. It is also the tag sent with RequestSyncGarage and compared in
        /// HandleGarageSyncComplete, so this mediator reacts only to syncs it requested.
        /// </summary>
        new public const string NAME = "LoginViewMediator";

        protected LoginViewBehavior _LoginView;

        public LoginViewMediator():base(NAME)
        {
            ComponentName = "LogInView";
            PrefabPath = "Prefabs/Views/";
        }

        public override IEnumerable<string> ListNotificationInterests
        {
            get
            {
                // Builds on the base list instead of replacing it, so notifications the base
                // mediator handles still reach the default branch of HandleNotification.
                return new List<string>(base.ListNotificationInterests) { "SyncGarageComplete", "LoginStatusComplete" };
            }
        }

        /// <summary>
        /// Where to go after a successful login. It is set by HandleApplicationStateUpdated and
        /// read when the success message box is confirmed, and it stays null until a state update
        /// has arrived.
        /// </summary>
        protected AppStateVO nextState;

        public LoginState closeLoadingIndicator;

        public override void HandleNotification(INotification aNotification)
        {
            switch (aNotification.Name)
            {
                case "SyncGarageComplete":
                    {
                        // The body is cast to string and names the mediator that requested the
                        // sync. HandleGarageSyncComplete drops any name other than NAME.
                        HandleGarageSyncComplete((string)aNotification.Body);
                        break;
                    }
                case "LoginStatusComplete":
                    {
                        // The body must be a LoginState, or the cast throws. These results go
                        // through the same handler as the synchronous results from OnClickHandler.
                        onMessageLogin((LoginState)aNotification.Body);
                        break;
                    }
                default:
                    base.HandleNotification(aNotification);
                    break;
            }
        }

        protected override void InstantiateComponent()
        {
            base.InstantiateComponent();

            if (_GameObject != null)
            {
                // If the prefab has no LoginViewBehavior, no click handler is attached and no
                // labels are set. Later handlers then see a null view and return early.
                _LoginView = _GameObject.GetComponent<LoginViewBehavior>();

                if (_LoginView != null)
                {
                    _LoginView.OnClick = OnClickHandler;

                    // Fills in the labels right after the view is created, so it does not wait for
                    // the next locale change.
                    HandleLocaleUpdated();
                    HandleThemesUpdated();
                }
            }
        }

        protected override void HandleCloseView()
        {
            if (_LoginView != null)
            {
                // Destroys only the LoginViewBehavior component, then clears the reference so
                // later notifications skip the view, before the base close logic runs.
                Object.Destroy(_LoginView);
                _LoginView = null;
            }

            base.HandleCloseView();
        }

        protected override void HandleLocaleUpdated()
        {
            LocalizationProxy proxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
            // With no proxy or no view the labels are left as they are. No error is raised.
            if (proxy == null || _LoginView == null) return;

            // Each element gets a nested table with a "label" entry. Buttons also get an "id",
            // which is the string OnClickHandler later receives as aID ("sign_in", "register",
            // "forgot_password").
            Hashtable data = new Hashtable();
            data["title"] = new Hashtable();
            ((Hashtable)data["title"])["label"] = proxy.GetText("LOGIN_TITLE", "NA");

            data["subtitle"] = new Hashtable();
            ((Hashtable)data["subtitle"])["label"] = proxy.GetText("LOGIN_SUBTITLE", "NA");

            data["email_label"] = new Hashtable();
            ((Hashtable)data["email_label"])["label"] = proxy.GetText("LOGIN_EMAIL", "NA");

            data["password_label"] = new Hashtable();
            ((Hashtable)data["password_label"])["label"] = proxy.GetText("LOGIN_PASSWORD", "NA");

            data["signInButton"] = new Hashtable();
            ((Hashtable)data["signInButton"])["id"] = "sign_in";
            ((Hashtable)data["signInButton"])["label"] = proxy.GetText("LOGIN_SIGN_IN", "NA");

            data["registerButton"] = new Hashtable();
            ((Hashtable)data["registerButton"])["id"] = "register";
            ((Hashtable)data["registerButton"])["label"] = proxy.GetText("LOGIN_REGISTER", "NA");

            data["forgotPasswordButton"] = new Hashtable();
            ((Hashtable)data["forgotPasswordButton"])["id"] = "forgot_password";
            ((Hashtable)data["forgotPasswordButton"])["label"] = proxy.GetText("LOGIN_FORGOT_PASSWORD", "NA");

            if (_LoginView != null)
            {
                _LoginView.SetUIData(data);
            }
        }

        protected override void HandleThemesUpdated()
        {
            if (_LoginView == null) return;
        }

        protected override void HandleApplicationStateUpdated(AppStateVO aState)
        {
            // Shows the view only for the Login state and hides it for every other state. The next
            // state is still recorded either way.
            ShowView(aState.State == ApplicationState.Login);

            // With no follow-up state, a successful login leads to Profile. For example, the
            // "second_bike_not_logged_in" YES answer requests Login with NextState RangeSelect, so
            // confirming the login box then goes to RangeSelect.
            if (aState.NextState == null)
            {
                nextState = new AppStateVO(ApplicationState.Profile);
            }
            else
            {
                nextState = aState.NextState;
            }
        }

        /// <summary>
        /// Callback for a failed login box. OK requests the Login state again, and NO leaves the
        /// screen as it is.
        /// </summary>
        private void OnMessageBoxFailedResult(string id, uint code)
        {
            switch (code)
            {
                case MessageBoxBehavior.RESULT_NO:
                    break;
                case MessageBoxBehavior.RESULT_OK:
                    {
                        SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.Login));
                        break;
                    }
            }
        }

        void HandleGarageSyncComplete(string aType = null)
        {
            // Logs every completion, including those from other requesters, before the name check
            // filters them out.
            Logger.Log("HandleGarageSyncComplete {0}", aType);

            if (aType != NAME)
            {
                return;
            }

            LocalizationProxy localizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;

            if (localizationProxy == null)
            {
                return;
            }

            // An empty garage opens a YES/NO prompt, and any other garage goes straight to
            // MyGarage.
            if (MessageUtility.IsGarageEmpty())
            {
                MessageBoxParams p = new MessageBoxParams();
                // The login status picks both the text key and the box ID. For example, when not
                // logged in the ID is "empty_garage_not_logged_in", which OnMessageBoxResult
                // routes differently from the logged-in ID.
                string msg = MessageUtility.IsLoggedIn() ? "NO_BIKE_CONFIGURED_QUESTION_LOGGED_IN" : "NO_BIKE_CONFIGURED_QUESTION_2";
                p.Body = localizationProxy.GetText(msg, "NA");
                p.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
                p.ResizeByTextSize = true;
                p.ID = MessageUtility.IsLoggedIn() ? "empty_garage_logged_in" : "empty_garage_not_logged_in";
                p.Callback = OnMessageBoxResult;
                
                // Only the logged-out prompt relabels its buttons: YES shows the MESSAGE_BOX_LOGIN
                // text and NO shows MESSAGE_BOX_SKIP. The logged-in prompt keeps the labels of its
                // mode.
                if (!MessageUtility.IsLoggedIn())
                {
                    p.ButtonLabels = new Dictionary<uint,string>();
                    p.ButtonLabels.Add(MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText("MESSAGE_BOX_LOGIN", "NA"));
                    p.ButtonLabels.Add(MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText("MESSAGE_BOX_SKIP", "NA")); 
                }

                SendNotification("ShowMessageBox", p);
            }
            else
            {
                SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.MyGarage));
            }
        }
        /// <summary>
        /// Dispatches first on box ID, then on result code. An ID or code not listed here does
        /// nothing.
        /// </summary>
        void OnMessageBoxResult(string id, uint code)
        {
            switch (id)
            {
                case "empty_garage_logged_in":
                    {
                        switch (code)
                        {
                            case MessageBoxBehavior.RESULT_NO:
                                SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.Home));
                                break;
                            case MessageBoxBehavior.RESULT_YES:
                                SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.RangeSelect));
                                break;
                        }
                        break;
                    }
                case "empty_garage_not_logged_in":
                    {
                        // The answers here follow the relabeled buttons: YES ("login") goes back
                        // to Login, and NO ("skip") continues to RangeSelect without logging in.
                        switch (code)
                        {
                            case MessageBoxBehavior.RESULT_NO:
                                SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.RangeSelect));
                                break;
                            case MessageBoxBehavior.RESULT_YES:
                                SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.Login));
                                break;
                        }
                        break;
                    }
                case "garage_almost_full":
                    {
                        switch (code)
                        {
                            case MessageBoxBehavior.RESULT_OK:
                                {
                                    SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.RangeSelect));   
                                    break;
                                }
                        }
                        break;
                    }
                case "second_bike_not_logged_in":
                    {
                        switch (code)
                        {
                            case MessageBoxBehavior.RESULT_YES:
                                // The NextState is stored as nextState by
                                // HandleApplicationStateUpdated once Login is active, so after a
                                // confirmed login the user lands in RangeSelect.
                                AppStateVO vo = new AppStateVO(ApplicationState.Login);
                                vo.NextState = new AppStateVO(ApplicationState.RangeSelect);
                                SendNotification("ReqApplicationStateChange", vo);
                                break;
                            case MessageBoxBehavior.RESULT_NO:
                                SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.Home));
                                break;
                        }
                        break;
                    }
                case "garage_full":
                    {
                        switch (code)
                        {
                            case MessageBoxBehavior.RESULT_YES:
                                SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.MyGarage));
                                break;
                        }
                        break;
                    }
            }
        }
        /// <summary>
        /// Callback for the success box. Only OK acts, and the route depends on nextState, which
        /// must already be set by HandleApplicationStateUpdated.
        /// </summary>
        private void OnMessageBoxSuccessResult(string id, uint code)
        {
            switch (code)
            {
                case MessageBoxBehavior.RESULT_NO:
                    break;
                case MessageBoxBehavior.RESULT_OK:
                    {
                        if (nextState.State == ApplicationState.MyGarage)
                        {
                            // Does not change state directly. It asks for a garage sync tagged
                            // with NAME, and the reply comes back through
                            // HandleGarageSyncComplete.
                            SendNotification("RequestSyncGarage", NAME);
                        }
                        else if (nextState.State == ApplicationState.FindDealers)
                        {
                            // The back state for FindDealers is sent before the state change
                            // request.
                            SendNotification("FindDealersBackStateSet", new AppStateVO(ApplicationState.Home));
                            SendNotification("ReqApplicationStateChange", nextState);    
                        }
                        else
                        {
                            SendNotification("ReqApplicationStateChange", nextState);
                        }
                        break;
                    }
            }
        }

        protected void onMessageLogin(LoginState loginStatusCode)
        {
            Logger.Log("LoginViewMediator.onMessageLogin " + loginStatusCode);
            // Results arriving while the view is inactive are logged and otherwise ignored.
            if (!IsActive)
            {
                return;
            }
            Logger.Log("in LoginViewMediator.onMessageLogin is: {0}", loginStatusCode);
            Color defaultColor = Color.white;
            Color errorColor = Color.red;
            bool emailEmptyOrInvalid = false;
            bool passwordEmptyOrInvalid = false;

            // Clears the red marks and warnings from any earlier attempt before the new status is
            // applied. This happens even if the localization proxy then turns out to be missing.
            _LoginView.UserNameEditBox.GetComponent<Image>().color = defaultColor;
            _LoginView.EmailAddressWarning.gameObject.SetActive(false);
            _LoginView.PasswordEditBox.GetComponent<Image>().color = defaultColor;
            _LoginView.PasswordWarning.gameObject.SetActive(false);

            LocalizationProxy Localization = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
            if (Localization == null) return;
            

            // Maps each validation status onto the two field flags. The combined statuses set both
            // flags.
            if (loginStatusCode == LoginState.LOGIN_VALIDATION_EMPTY_EMAIL ||
                loginStatusCode == LoginState.LOGIN_VALIDATION_INVALID_EMAIL)
            {

                emailEmptyOrInvalid = true;
            }
            if (loginStatusCode == LoginState.LOGIN_VALIDATION_EMPTY_PASSWORD ||
                loginStatusCode == LoginState.LOGIN_VALIDATION_INVALID_PASSWORD)
            {

                passwordEmptyOrInvalid = true;
            }
            if (loginStatusCode == LoginState.LOGIN_VALIDATION_EMPTY_EMAIL_PASSWORD ||
                loginStatusCode == LoginState.LOGIN_VALIDATION_INVALID_EMAIL_EMPTY_PASSWORD)
            {

                emailEmptyOrInvalid = true;
                passwordEmptyOrInvalid = true;
            }

            if (emailEmptyOrInvalid)
            {
                // Splits the combined status into one key per field. INVALID_EMAIL_EMPTY_PASSWORD
                // shows the INVALID_EMAIL text under the email field and the EMPTY_PASSWORD text
                // under the password field, while EMPTY_EMAIL_PASSWORD shows its own combined text
                // under both.
                LoginState status = loginStatusCode;
                if (loginStatusCode == LoginState.LOGIN_VALIDATION_INVALID_EMAIL_EMPTY_PASSWORD)
                {
                    status = LoginState.LOGIN_VALIDATION_INVALID_EMAIL;
                }
                // The enum member name is used as the localization key.
                _LoginView.EmailAddressWarning.text = Localization.GetText(status.ToString(), "NA");
                _LoginView.UserNameEditBox.GetComponent<Image>().color = errorColor;
                _LoginView.EmailAddressWarning.gameObject.SetActive(true);
            }
            if (passwordEmptyOrInvalid)
            {
                LoginState status = loginStatusCode;
                if (loginStatusCode == LoginState.LOGIN_VALIDATION_INVALID_EMAIL_EMPTY_PASSWORD)
                {
                    status = LoginState.LOGIN_VALIDATION_EMPTY_PASSWORD;
                }
                _LoginView.PasswordWarning.text = Localization.GetText(status.ToString(), "NA");
                _LoginView.PasswordEditBox.GetComponent<Image>().color = errorColor;
                _LoginView.PasswordWarning.gameObject.SetActive(true);
            }

            // Field validation errors end here, with no LoadingFinish and no message box.
            // OnClickHandler sends LoadingFinish itself before it passes a validation result in.
            if (emailEmptyOrInvalid || passwordEmptyOrInvalid)
            {
                return;
            }

            MessageBoxParams msgParam = new MessageBoxParams();
            msgParam.ResizeByTextSize = true;
            msgParam.Mode = MESSAGE_BOX_PARAMS.BUTTONS_OK;
            // The box text is looked up by the status name, the same way as the field warnings.
            msgParam.Body = Localization.GetText(loginStatusCode.ToString(), "NA");
            // Sent for every non-validation status, including the intermediate ones that show no
            // box below.
            SendNotification("LoadingFinish", "Login");
            // Success, or an existing login, clears both fields and wires the callback that
            // follows nextState. Every other status gets the failure callback, whose OK reopens
            // Login.
            if (loginStatusCode == LoginState.LOGIN_ALREADY_LOGGED_IN ||
                loginStatusCode == LoginState.LOGIN_SUCCESSFUL)
            {

                msgParam.Callback = OnMessageBoxSuccessResult;

                _LoginView.UserNameEditBox.text = string.Empty;
                _LoginView.PasswordEditBox.text = string.Empty;
            }
            else
            {
                msgParam.Callback = OnMessageBoxFailedResult;

            }
            // Intermediate and progress statuses never open a box. For example, LOGIN_SUCCESSFUL
            // shows one with the success callback, and USER_REGENERATE_NEXT_BIKE only ends
            // loading.
            if (msgParam.Body != null && !(loginStatusCode == LoginState.USER_PROFILE_FETCHED ||
                loginStatusCode == LoginState.LOGIN_ASYNC_CALL_IN_PROGRESS ||
                loginStatusCode == LoginState.LOGIN_SUCCESSFUL_LOGGED_OUT ||
                loginStatusCode == LoginState.USER_REGENERATE_START_ALL_BIKES ||
                loginStatusCode == LoginState.USER_REGENERATE_NEXT_BIKE ||
                loginStatusCode == LoginState.USER_REGENERATE_END_ALL_BIKES ||
                loginStatusCode == LoginState.LOGIN_SUCCESSFUL_VALIDATION))
                SendNotification("ShowMessageBox", msgParam);


        }

        protected void OnClickHandler(string aID)
        {
            PlayGenericButtonSound();

            switch (aID)
            {
                case "close":
                    PlayGenericButtonSound();
                    SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.Home));
                    break;
                case "sign_in":
                    PlayGenericButtonSound();
                    if (_LoginView != null)
                    {
                        // If either edit box is missing, the click does nothing.
                        if (_LoginView.UserNameEditBox != null && _LoginView.PasswordEditBox != null)
                        {
                            string username = _LoginView.UserNameEditBox.text;
                            string password = _LoginView.PasswordEditBox.text;
                            WebApiProxy WebApi = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;
                            // Returns before any loading indicator is started, so a missing proxy
                            // leaves no indicator behind.
                            if (WebApi == null) return;
                            SendNotification("LoadingStart", "Login");
                            SendNotification("LoadingProgressInfo", new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.LOGIN));
                            LoginState validation = WebApi.validate(username, password);
                            // Login is called only when validation passes and no user is logged
                            // in. If validation passes while a user is already logged in, the else
                            // branch passes LOGIN_SUCCESSFUL_VALIDATION on, which clears the
                            // warnings but shows no box.
                            if (validation == LoginState.LOGIN_SUCCESSFUL_VALIDATION &&
                        !WebApiProxy.isLoggedIn())
                            {
                                LoginState logInState = WebApi.login(username, password);
                                // For an async call the loading indicator stays up, and the
                                // outcome must come back through the LoginStatusComplete
                                // notification.
                                if (logInState != LoginState.LOGIN_ASYNC_CALL_IN_PROGRESS)
                                {
                                    onMessageLogin(logInState);
                                }
                            }
                            else
                            {
                                // Ends loading before reporting the validation result, because
                                // onMessageLogin returns early for field errors and never sends
                                // LoadingFinish itself.
                                SendNotification("LoadingFinish", "Login");
                                onMessageLogin(validation);
                            }
                        }
                    }
                    break;
                case "forgot_password":
                    PlayGenericButtonSound();
                    // This ID and "register" match the button IDs that HandleLocaleUpdated
                    // assigns.
                    SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.ForgotPassword));
                    break;
                case "register":
                    PlayGenericButtonSound();
                    SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.Register));
                    break;
            }
        }
        
    }
}
