/*
 * Runs an e-mail and password form. Start routes Close and OK clicks by id to OnClick. SetUIData
 * fills in the texts and themes the buttons and subtitle, and Init clears both fields and hides
 * both error texts. GetData returns what was typed. The owner sets error wording with
 * SetErrorMessages and shows or hides it with SetShowErrorMessages, so showing an error takes both
 * calls.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components {

	internal class CredentialsViewBehavior : MonoBehaviour {
		
		//--------------------------------------------------------------------------

		//--------------------------------------------------------------------------
		public delegate void OnMenuButtonClickType(string id);
		//--------------------------------------------------------------------------

		//--------------------------------------------------------------------------
		public OnMenuButtonClickType OnClick;

		public SmallIconButtonBehavior CloseButton;
		public BigIconButtonBehavior OKButton;
		public Text Title;
		public Text SubTitle;
		public InputField EmailAddress;
		public InputField Password;
		public Text EmailAddressLabel;
		public Text PasswordLabel;
		public Text EmailAddressError;
		public Text PasswordError;
		//--------------------------------------------------------------------------

		//--------------------------------------------------------------------------
		private void Start() {
			if(CloseButton != null) {
				// Assignment replaces any handler on the buttons, so all clicks arrive through
				// OnButtonClick.
				CloseButton.OnClick = OnButtonClick;
			}

			if(OKButton != null) {
				OKButton.OnClick = OnButtonClick;
			}
		}

		/// <summary>
		/// Only the fields are emptied and the errors hidden; error wording set earlier stays on
		/// the hidden labels.
		/// </summary>
		public void Init() {
			if(EmailAddress != null) {
				EmailAddress.text = string.Empty;
			}

			if(Password != null) {
				Password.text = string.Empty;
			}

			if(EmailAddressError != null) {
				EmailAddressError.gameObject.SetActive(false);
			}

			if(PasswordError != null) {
				PasswordError.gameObject.SetActive(false);
			}
		}

		/// <param name="data">Data.</param>
		public void SetUIData(Hashtable data) {
			// No ContainsKey checks are made here, so each label key is required. A missing entry
			// yields null, and the following ["label"] lookup then throws.
			if(Title != null) {
				Title.text = (string)((Hashtable)data["title"])["label"];
			}

			if(SubTitle != null) {
				SubTitle.text = (string)((Hashtable)data["subTitle"])["label"];

				// The subtitle's theme is applied after its text is set; a subtitle without a
				// LabelThemer keeps its default look.
				LabelThemer themer = SubTitle.gameObject.GetComponent<LabelThemer>();
				if(themer != null) {
					themer.ApplyTheme();
				}
			}

			if(CloseButton != null) {
				CloseButton.SetData((Hashtable)data["closeButton"]);
				CloseButton.ApplyTheme();
			}
			
			if(OKButton != null) {
				OKButton.SetData((Hashtable)data["okButton"]);
				OKButton.ApplyTheme();
			}

			if(EmailAddressLabel != null) {
				EmailAddressLabel.text = (string)((Hashtable)data["emailAddressLabel"])["label"];
			}

			if(PasswordLabel != null) {
				PasswordLabel.text = (string)((Hashtable)data["passwordLabel"])["label"];
			}
		}

		/// <param name="id">Identifier.</param>
		private void OnButtonClick(string id) {
			if(OnClick != null) {
				OnClick(id);
			}
		}

		public void GetData(out string emailAddress, out string password) {
			// A missing field reads as an empty string rather than null.
			emailAddress = EmailAddress != null ? EmailAddress.text : string.Empty;
			password = Password != null ? Password.text : string.Empty;
		}

		/// <param name="emailAddressError">Email address error.</param>
		/// <param name="passwordError">Password error.</param>
		public void SetErrorMessages(string emailAddressError, string passwordError) {
			// Only the wording changes; visibility is left as it was.
			if(EmailAddressError != null) {
				EmailAddressError.text = emailAddressError;
			}

			if(PasswordError != null) {
				PasswordError.text = passwordError;
			}
		}

		/// <param name="showEmailAddressError">If set to <c>true</c> show email address error.</param>
		/// <param name="showPasswordError">If set to <c>true</c> show password error.</param>
		public void SetShowErrorMessages(bool showEmailAddressError, bool showPasswordError) {
			// Each flag controls its own label, so one error can be shown while the other stays
			// hidden.
			if(EmailAddressError != null) {
				EmailAddressError.gameObject.SetActive(showEmailAddressError);
			}

			if(PasswordError != null) {
				PasswordError.gameObject.SetActive(showPasswordError);
			}
		}
		//--------------------------------------------------------------------------
	}
}
