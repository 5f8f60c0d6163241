/*
 * Drives a welcome popup found through fixed child paths under "BackPanel/TopSection". Init stores
 * the message params, fills the title and caption, and shows and labels the close, OK, Yes and No
 * buttons according to the mode bits. It then moves the popup to the end of its siblings. A click
 * calls OnMessageBoxResult with the params' id and one of the RESULT codes. Nothing else closes
 * the popup, so the handler must do that.
 */
using UnityEngine;
using UnityEngine.EventSystems;     // Required when Using UI elements.
using UnityEngine.UI;

namespace alsanex.ralleria.view.components
{
    // Class: WelcomeMessageBoxBehavior
    // Desc: Controls behavior of welcome message box popup
	public class WelcomeMessageBoxBehavior : MonoBehaviour
	{
		/// <summary>
		/// Receives the id from the params passed to Init and the RESULT code of the clicked
		/// button.
		/// </summary>
		public delegate void OnMessageBoxResultType(string id, uint resultCode);

		public OnMessageBoxResultType OnMessageBoxResult;

		/// <summary>
		/// Result codes are separate from the mode bit flags in MessageBoxBehavior, so compare
		/// results with these constants only.
		/// </summary>
		public const uint RESULT_CLOSE = 0;
		public const uint RESULT_OK	= 1;
		public const uint RESULT_YES	= 2;
		public const uint RESULT_NO	= 3;

        /// <summary>
        /// Kept so that each result can be reported with the id of the message it belongs to.
        /// </summary>
        private MessageBoxBehavior.MESSAGE_BOX_PARAMS _data;

        /// <summary>
        /// Init the specified initData.
        /// </summary>
        /// <param name="initData">Init data.</param>
        public void Init ( MessageBoxBehavior.MESSAGE_BOX_PARAMS initData )
        {
            // Button listeners are added, not replaced, so each Init call on the same instance
            // adds one more handler per button.
            _data = initData;
            SetTitle ( initData.title );
            SetCaption ( initData.caption );
            UpdateButtonsLayout ( initData.mode, initData.buttonLabels );

            // Later siblings are drawn on top in Unity UI, so this puts the popup over other
            // children of its parent.
            gameObject.transform.SetAsLastSibling();
        }

		public void GetThemeableElements(ref GameObject title)
		{
			Transform child = null;

			// Message HeaderGO
			child = transform.Find("BackPanel/TopSection/Title");
			// Same path as SetTitle. title is set to null when that child is missing.
			title = child != null ? child.gameObject : null;
		}

		/// <summary>
		/// Sets the title.
		/// </summary>
		/// <param name="title">Title.</param>
		private void SetTitle(string title)
		{
			Transform child = null;

			// Message Header GO
            child = transform.Find ( "BackPanel/TopSection/Title" );
			// Any of these missing steps (path, object or Text component) makes the title silently
			// stay as it was.
			var lMessageTitleGO = child ? child.gameObject : null;
			
			if (lMessageTitleGO)
			{
				// Message Header Text
				var lMessageTiteText = lMessageTitleGO.GetComponent<Text>();
				
				if (lMessageTiteText)
				{
					lMessageTiteText.text = title;
				}
			}
		}

		/// <summary>
		/// Sets the caption.
		/// </summary>
		/// <param name="caption">Caption.</param>
		private void SetCaption(string caption)
		{
			// Missing path, object or Text component leaves the caption unchanged.
			Transform child = null;

			// Message Body GO
			child = transform.Find("BackPanel/TopSection/Caption");
			var lMessageBodyGO = child ? child.gameObject : null;

			if (lMessageBodyGO)
			{
				// Message Body Text
				var lMessageBodyText = lMessageBodyGO.GetComponent<Text>();
				
				if (lMessageBodyText)
				{
					lMessageBodyText.text = caption;
				}
			}
		}

		/// <summary>
		/// Updates the buttons layout.
		/// </summary>
		/// <param name="mode">Mode.</param>
		/// <param name="buttonLabels">Button labels.</param>
		private void UpdateButtonsLayout(uint mode, System.Collections.Generic.Dictionary<uint, string> buttonLabels)
		{
			// Each button is looked up independently, so a missing button just skips its block. A
			// label is set only when buttonLabels has that button's mode flag as a key.
			Transform child = null;

			// Close Button GO
			child = transform.Find("BackPanel/TopSection/CloseButton");
			var lCloseButtonGO = child ? child.gameObject : null;
			
			// Ok Button GO
			child = transform.Find("BackPanel/TopSection/ButtonArea/OKButton");
			var lOKButtonGO = child ? child.gameObject : null;
			
			// Yes Button GO
			child = transform.Find("BackPanel/TopSection/ButtonArea/YesButton");
			var lYesButtonGO = child ? child.gameObject : null;
			
			// No Button GO
			child = transform.Find("BackPanel/TopSection/ButtonArea/NoButton");
			var lNoButtonGO = child ? child.gameObject : null;

			if(lCloseButtonGO != null)
			{
				// Close Button Component
				var lCloseButton = lCloseButtonGO.GetComponent<Button>();
				if(lCloseButton)
				{
					lCloseButton.onClick.AddListener ( () => OnClose() );
				}
				
				lCloseButtonGO.SetActive ( (mode & MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_CLOSE) != 0 ); 
                if ( buttonLabels != null && buttonLabels.ContainsKey(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_CLOSE) )
				{
					child = lCloseButtonGO.transform.Find("Label");   
					var lText = child != null ? child.gameObject.GetComponent<Text>() : null;
					if(lText != null)
					{
						lText.text = buttonLabels[MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_CLOSE].ToString();
					}
				}
			}
			
			if(lOKButtonGO != null)
			{
				// Button OK Component
				var lOKButton = lOKButtonGO.GetComponent<Button>();
				if(lOKButton)
				{
					lOKButton.onClick.AddListener ( () => OnOK() );
				}
				
				lOKButtonGO.SetActive ( (mode & MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK) != 0 );
                if ( buttonLabels != null && buttonLabels.ContainsKey(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK) )
				{
					child = lOKButtonGO.transform.Find("Label");
					var lText = child != null ? child.gameObject.GetComponent<Text>() : null;
					if(lText != null)
					{
						lText.text = buttonLabels[MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK].ToString();
					}
				}
			}
			
			if(lYesButtonGO != null)
			{
				// Yes Button Component
				var lYesButton = lYesButtonGO.GetComponent<Button>();
				if(lYesButton)
				{
					lYesButton.onClick.AddListener ( () => OnYes() );
				}
				
				// Yes is shown for either the combined YES_NO bit or the YES bit alone, and No
				// below follows the same rule. The welcome sent on first startup uses YES_NO,
				// which shows both.
				lYesButtonGO.SetActive ( (mode & MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO) != 0 || (mode & MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES) != 0 );
                if ( buttonLabels != null && buttonLabels.ContainsKey(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES) )
				{
					child = lYesButtonGO.transform.Find("Label");
					var lText = child != null ? child.gameObject.GetComponent<Text>() : null;
					if(lText != null)
					{
						lText.text = buttonLabels[MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES].ToString();
					}
				}
			}
			
			if(lNoButtonGO != null)
			{
				// No Button Component
				var lNoButton = lNoButtonGO.GetComponent<Button>();
				if(lNoButton)
				{
					lNoButton.onClick.AddListener ( () => OnNo() );
				}
				
				lNoButtonGO.SetActive ( (mode & MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO) != 0 || (mode & MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO) != 0 );
                if ( buttonLabels != null && buttonLabels.ContainsKey(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO) )
				{
					child = lNoButtonGO.transform.Find("Label");
					var lText = child != null ? child.gameObject.GetComponent<Text>() : null;
					if(lText != null)
					{
						lText.text = buttonLabels[MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO].ToString();
					}
				}
			}
		}

        /// <summary>
        /// Raises the close event.
        /// </summary>
        private void OnClose ()
        {
			// Each handler maps its button to one result code, for example Yes to RESULT_YES (2).
			OnResultHandler(RESULT_CLOSE);
        }

        /// <summary>
        /// Raises the OK event.
        /// </summary>
        private void OnOK()
        {
			OnResultHandler(RESULT_OK);
        }

        /// <summary>
        /// Raises the yes event.
        /// </summary>
        private void OnYes()
        {
			OnResultHandler(RESULT_YES);
        }

        /// <summary>
        /// Raises the no event.
        /// </summary>
        private void OnNo()
        {
			OnResultHandler(RESULT_NO);
        }

		/// <summary>
		/// Raises the result handler event.
		/// </summary>
		/// <param name="returnCode">Return code.</param>
		private void OnResultHandler(uint returnCode)
		{
			// With no handler assigned, clicks are ignored and the popup stays open.
			if( OnMessageBoxResult != null )
			{
				OnMessageBoxResult ( _data.id, returnCode);
			}
		}
	}
}
