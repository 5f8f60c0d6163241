/*
 * Connects ShowMessageBox notifications to the message box views: each request is either queued or
 * used to instantiate a plain or welcome box prefab, which gets default localized button labels,
 * is initialized, themed and shown. The box's result comes back through OnMessageResult, which
 * plays sounds, re-enables camera input, calls the request's callback, sends any notification
 * mapped to the result code and hides the view. On close, HandleCloseView destroys the box
 * behaviour and, if requests are waiting, starts a short coroutine that shows the oldest one.
 * _callback and _resultNotification belong to the box currently displayed.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;	
using PureMVC.Patterns;	
using UnityEngine;
using alsanex.ralleria.model.param;
using alsanex.ralleria.view.components;
using alsanex.ralleria.view.components.ui_themers;
using alsanex.ralleria.model.proxies;

namespace alsanex.ralleria.view.mediators
{	
	/// <summary>
	/// Shows one message box at a time. Requests that arrive while it is visible or closing are
	/// queued and shown in arrival order after it closes.
	/// </summary>
	public class MessageBoxMediator : BaseViewMediator
	{
		//a unique name
		public const string NAME = "MessageBoxMediator";

        /// <summary>
        /// Only one of _Box and _WelcomeBox is set per shown request, depending on IsWelcome;
        /// HandleCloseView clears both.
        /// </summary>
        protected MessageBoxBehavior _Box;
        protected WelcomeMessageBoxBehavior _WelcomeBox;
        /// <summary>
        /// The request being shown; InstantiateComponent reads it to pick the prefab, so it must be
        /// set before that call.
        /// </summary>
        protected MessageBoxParams _Params;

		private MessageBoxBehavior.OnMessageBoxResultType _callback;
        private Dictionary<uint, NotificationParams> _resultNotification;

		/// <summary>
		/// Requests are appended at the end and ShowNextMessage takes index 0, which keeps arrival
		/// order.
		/// </summary>
		private List<MessageBoxParams> _MessageQueue = new List<MessageBoxParams>();
		
		public MessageBoxMediator( ) : base( NAME )
		{
            // Default prefab name; InstantiateComponent replaces it for each request.
            ComponentName   = "MessageBoxView";
            PrefabPath      = "Prefabs/Views/";
		}
		
		public override IEnumerable<string> ListNotificationInterests
		{
			get 
			{
				// Only this notification is handled; HandleNotification ignores any other name.
				return new [] 
				{ 
					"ShowMessageBox",
				};
			}
		}

		public override void HandleNotification (INotification aNotification)
		{
			switch (aNotification.Name)
			{
				case "ShowMessageBox":
					// The body must be a MessageBoxParams, otherwise the cast throws
					// InvalidCastException.
					HandleShowMessage((MessageBoxParams)aNotification.Body);
					break;
			}
		}
        
		protected override void InstantiateComponent() 
		{
            // A welcome request selects WelcomeMessageBoxView; anything else, including a null
            // _Params, selects MessageBoxView.
            if (_Params != null && _Params.IsWelcome)
            {
                ComponentName = "WelcomeMessageBoxView";
            }
            else
            {
                ComponentName = "MessageBoxView";
            }

            base.InstantiateComponent();

            // Fetches the behaviour that matches the chosen prefab; if the prefab lacks it, the
            // field stays null and HandleShowMessage stops early.
            if (_Params != null && _Params.IsWelcome)
            {
                _WelcomeBox = _GameObject.GetComponent<WelcomeMessageBoxBehavior>();
            }
            else
            {
                _Box = _GameObject.GetComponent<MessageBoxBehavior>();
            }
		}

        protected override void HandleCloseView()
        {
            if (_WelcomeBox)
            {
                // Destroy on a component removes only that behaviour, not its GameObject.
                MonoBehaviour.Destroy(_WelcomeBox);
                _WelcomeBox = null;
            }

            if (_Box)
            {
                MonoBehaviour.Destroy(_Box);
                _Box = null;
            }

            base.HandleCloseView();

            // Display another queued message if it awaits
            if (_MessageQueue.Count > 0)
            {
                // The next request is shown from a coroutine hosted by ApplicationProxy, not
                // directly from the close path.
                ApplicationProxy appProxy = (ApplicationProxy)Facade.RetrieveProxy( "ApplicationProxy" );
                appProxy.StartCoroutine(ShowNextMessage);
            }
        }

        protected IEnumerator ShowNextMessage()
        {
            // A 0.2 second pause between one box closing and the next one appearing.
            yield return new WaitForSeconds(0.2f);

            // The request is shown before it is removed: if the view still counts as active or
            // instantiated, HandleShowMessage appends it to the tail, so removing the head moves
            // it to the back.
            HandleShowMessage(_MessageQueue[0]);
            _MessageQueue.RemoveAt(0);

            yield return null;
        }

		protected void HandleShowMessage(MessageBoxParams aParams)
		{
			// While a box is visible or still closing the request is only queued. Its callback and
			// result notification fire once the box is shown and answered.
			if (IsActive || IsInstantiated)
			{
                // Queue further messages when there alreas a message box displayed

                // PAY ATTENTION:
                // It can be a reason of miscorrect behaviour when a caller waits for a callback before do something.
                // In this case a caller have to use ResultNotification instead
                _MessageQueue.Add(aParams);

				return;
			}

            // Stored before InstantiateComponent because that method reads IsWelcome from it.
            _Params                                                     = aParams;

			InstantiateComponent();

            // If no behaviour or no _UI is found, the request is dropped without being queued and
            // its callback is never stored.
            if ((_Box == null && _WelcomeBox == null) || _UI == null)
            {
				return;
			}

            // Kept for OnMessageResult; the next shown request replaces them.
            _callback                                                   = aParams.Callback;
            _resultNotification                                         = aParams.ResultNotification;

            // Apply default button labels if there no alt. ones in params

            LocalizationProxy localProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
            if (localProxy != null)
            {
                // Defaults go into the caller's own dictionary object, and only for OK, Yes and
                // No, so Close keeps its prefab label unless the caller gave one; without a
                // LocalizationProxy the labels stay as given, possibly null.
                if (aParams.ButtonLabels == null)
                {
                    aParams.ButtonLabels                                = new Dictionary<uint, string>();
                }

                if (!aParams.ButtonLabels.ContainsKey(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK))
                {
                    aParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK,  localProxy.GetText("MESSAGE_BOX_OK", "NA"));
                }

                if (!aParams.ButtonLabels.ContainsKey(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES))
                {
                    aParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localProxy.GetText("MESSAGE_BOX_YES", "NA"));
                }

                if (!aParams.ButtonLabels.ContainsKey(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO))
                {
                    aParams.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localProxy.GetText("MESSAGE_BOX_NO", "NA"));
                }
            }

            // The image sprite is passed as null, so SetImage leaves the box's image child
            // unchanged.
            var mb                                                      = new MessageBoxBehavior.MESSAGE_BOX_PARAMS(
				aParams.Header,
				aParams.Body,
				aParams.Mode,
				null,
                aParams.ResizeByTextSize, aParams.ID,
                aParams.ButtonLabels
			);

            if (_Box != null)
            {
                _Box.Init(mb);
                // Assigned after Init; Init raises no result itself, so no click can be missed.
                _Box.OnMessageBoxResult                                     = OnMessageResult;

                // Parented under _UI keeping local values (worldPositionStays false), with scale
                // forced to 1.
                _Box.transform.SetParent(_UI.transform, false);
                _Box.transform.localScale                                   = new Vector3(1f, 1f, 1f);
            }

            if (_WelcomeBox != null)
            {
                _WelcomeBox.Init(mb);
                _WelcomeBox.OnMessageBoxResult                              = OnMessageResult;

                _WelcomeBox.transform.SetParent(_UI.transform, false);
                _WelcomeBox.transform.localScale                            = new Vector3(1f, 1f, 1f);
            }

            // Disable the camera input while the message box is displayed
            SendNotification("CameraIgnoreInput", true);

            // Set a theme specific icons & element color schemes
            // Here is an appliance of the generically specialiesed objects - SpriteThemer & LabelThemer
            if (_Box != null)
            {
                GameObject topSection = null;
                GameObject titleSection = null;
                GameObject captionSection = null;
                GameObject buttonArea = null;
                GameObject title = null;
                GameObject caption = null;

                // Sections that come back null, or that have no themer component, are skipped one
                // by one.
                _Box.GetThemeableElements(ref topSection, ref titleSection, ref captionSection, ref buttonArea, ref title, ref caption);

                if (topSection)
                {
                    SpriteThemer themer = topSection.GetComponent<SpriteThemer>();
                    if (themer) themer.ApplyTheme();
                }
                if (titleSection)
                {
                    SpriteThemer themer = titleSection.GetComponent<SpriteThemer>();
                    if (themer) themer.ApplyTheme();
                }
                if (captionSection)
                {
                    SpriteThemer themer = captionSection.GetComponent<SpriteThemer>();
                    if (themer) themer.ApplyTheme();
                }
                if (buttonArea)
                {
                    SpriteThemer themer = buttonArea.GetComponent<SpriteThemer>();
                    if (themer) themer.ApplyTheme();
                }
                if (title)
                {
                    LabelThemer themer = title.GetComponent<LabelThemer>();
                    if (themer) themer.ApplyTheme();
                }
                if (caption)
                {
                    LabelThemer themer = caption.GetComponent<LabelThemer>();
                    if (themer) themer.ApplyTheme();
                }
            }

            if (_WelcomeBox != null)
            {
                GameObject caption = null;
                // The welcome box only exposes its caption for theming.
                _WelcomeBox.GetThemeableElements(ref caption);

                if (caption)
                {
                    LabelThemer label = caption.GetComponent<LabelThemer>();
                    if (label) label.ApplyTheme();
                }
            }

			// Shown only after Init and theming have run.
			ShowView(true);
		}

		/// <summary>
		/// aMode is a RESULT_* code (0 Close, 1 OK, 2 Yes, 3 No), not a button flag.
		/// </summary>
		protected void OnMessageResult(string id, uint aMode)
		{
			//send notification
            SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_GENERIC", false));
            SendNotification("CloseMessageBox", null);

            // Re-enable the camera input now that the message box is closed
            SendNotification("CameraIgnoreInput", false);

            // OK and Yes share the positive sound, and No and Close share the negative one; any
            // other code plays neither.
            if (aMode == MessageBoxBehavior.RESULT_OK || aMode == MessageBoxBehavior.RESULT_YES)
            {
                SendNotification("PlaySound", new SoundPlayParams("NOTIFICATIONS_YES", false));
            }
            else
            if (aMode == MessageBoxBehavior.RESULT_NO || aMode == MessageBoxBehavior.RESULT_CLOSE)
            {
                SendNotification("PlaySound", new SoundPlayParams("NOTIFICATIONS_NO", false));
            }

			if (_callback != null)
			{
				// The callback receives the request's ID and the result code, for example 2 when
				// Yes was clicked.
				_callback(id, aMode);
			}

            // ResultNotification is keyed by result code, so a Yes answer sends the entry stored
            // under 2 if there is one.
            if (_resultNotification != null && _resultNotification.ContainsKey(aMode))
            {
                SendNotification(_resultNotification[aMode].Name, _resultNotification[aMode].Body);
            }

			// The view is hidden last, so the callback and the notification run while the box
			// still exists.
			ShowView(false);			
		}
	}
}
