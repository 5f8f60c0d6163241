/*
 * Runs a login screen. Awake sends the sign-in, register and forgot-password buttons through one
 * handler to OnClick, and finds the title, subtitle and input placeholder texts by child path.
 * SetUIData fills those buttons and texts from a Hashtable and applies their themes.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components
{
	internal class LoginViewBehavior : MonoBehaviour {
		public BigIconButtonBehavior SignInButton;
		
		public Text EmailAddressWarning;
		public Text PasswordWarning;
		
		public BigIconButtonBehavior RegisterButton;
		public BigIconButtonBehavior ForgotPasswordButton;
		public InputField UserNameEditBox;
		public InputField PasswordEditBox;

		/// <summary>
		/// Raised with the id of whichever button was pressed; the ids come from the button data
		/// passed to SetUIData.
		/// </summary>
		public delegate void OnMenuButtonClickType(string state);
		public OnMenuButtonClickType OnClick;

		private Text _title								= null;
		private Text _subTitle							= null;
		private Text _emailLabel						= null;
		private Text _passwordLabel						= null;


		void Awake()
		{
			if (SignInButton != null)
			{
				SignInButton.OnClick = OnButtonClick;
			}

			if (RegisterButton != null)
			{
				RegisterButton.OnClick = OnButtonClick;
			}

			if (ForgotPasswordButton != null)
			{
				ForgotPasswordButton.OnClick = OnButtonClick;
			}

			Transform trans = null;
			trans = transform.Find("Title");
			_title = trans != null ? trans.gameObject.GetComponent<Text>() : null;

			trans = transform.Find("Title/Subtitle");
			_subTitle = trans != null ? trans.gameObject.GetComponent<Text>() : null;

			// The placeholder texts of the two input fields serve as the email and password
			// labels.
			trans = transform.Find("UserNameEditBox/Placeholder");
			_emailLabel = trans != null ? trans.gameObject.GetComponent<Text>() : null;
			trans = transform.Find("PasswordEditBox/Placeholder");
			_passwordLabel = trans != null ? trans.gameObject.GetComponent<Text>() : null;
		}


		/// <summary>
		/// The button keys are cast without a check. The title, subtitle, email_label and
		/// password_label entries are optional, and each one is a table with a "label" string.
		/// </summary>
		public void SetUIData(Hashtable data)
		{
			if (SignInButton != null)
			{
				SignInButton.SetData((Hashtable)data["signInButton"]);
				SignInButton.ApplyTheme();
			}

			if (RegisterButton != null)
			{
				RegisterButton.SetData((Hashtable)data["registerButton"]);
				RegisterButton.ApplyTheme();
			}

			if (ForgotPasswordButton != null)
			{
				ForgotPasswordButton.SetData((Hashtable)data["forgotPasswordButton"]);
				ForgotPasswordButton.ApplyTheme();
				// Iterating a Transform visits only its direct children, so deeper SpriteThemers
				// are not themed here.
				foreach (Transform child in ForgotPasswordButton.transform)
				{
					SpriteThemer sprite = child.gameObject.GetComponent<SpriteThemer>();
					if (sprite != null)
					{
						sprite.ApplyTheme();
					}
				}
			}


			if ((_title != null) && data.ContainsKey("title"))
			{
				_title.text = (string)((Hashtable)data["title"])["label"];
			}
			if ((_subTitle != null) && data.ContainsKey("subtitle"))
			{
				_subTitle.text = (string)((Hashtable)data["subtitle"])["label"];
				LabelThemer titleTheme = _subTitle.gameObject.GetComponent<LabelThemer>();
				if (titleTheme != null)
				{
					titleTheme.ApplyTheme();
				}
			}
			if ((_emailLabel != null) && data.ContainsKey("email_label"))
			{
				_emailLabel.text = (string)((Hashtable)data["email_label"])["label"];
			}
			
			if ((_passwordLabel != null) && data.ContainsKey("password_label"))
			{
				_passwordLabel.text = (string)((Hashtable)data["password_label"])["label"];
			}
		}

		protected void OnButtonClick(string id)
		{
			if (OnClick != null)
				OnClick(id);
		}
	}
}
