/*
 * Drives a form panel that collects a first name, last name, email address and terms acceptance.
 * SetUIData fills the labels from a Hashtable, where each entry is itself a Hashtable holding a
 * "label" string, and then reapplies the themers on the buttons, the subtitle and the input
 * backgrounds. Start routes clicks on the close and send buttons through OnButtonClick to the
 * owner's OnClick callback. The owner reads the inputs with GetData, sets error texts with
 * SetErrorMessages and shows or hides them with SetShowErrorMessages. Each inspector reference is
 * null-checked, so an unassigned field just skips its part.
 */
using alsanex.ralleria.view.components.ui_themers;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.view.components
{
	class EmailConfigurationBehavior : MonoBehaviour
	{
		public delegate void OnMenuButtonClickType(string id);

		/// <summary>
		/// Assigned by the owner and called with the id of the pressed button; while it is null,
		/// clicks are dropped.
		/// </summary>
		public OnMenuButtonClickType OnClick;

		public Text Title;
		public Text SubTitle;
		public SmallIconButtonBehavior CloseButton;
		public BigIconButtonBehavior SendButton;
		public Text FirstNameLabel;
		public Text LastNameLabel;
		public Text EmailAddressLabel;
		public Text TermsAndConditionsLabel;
		public InputField FirstName;
		public InputField LastName;
		public InputField EmailAddress;
		public Toggle TermsAndConditionsCheckbox;

		public Text FirstNameError;
		public Text LastNameError;
		public Text EmailAddressError;
		public Text TermsAndConditionsError;

		void Start()
		{
			if (CloseButton != null)
			{
				// Plain assignment replaces any handler the button already had, so this panel
				// becomes its only listener.
				CloseButton.OnClick = OnButtonClick;
			}

			if (SendButton != null)
			{
				SendButton.OnClick = OnButtonClick;
			}
		}

		public void SetUIData(Hashtable data)
		{
			if (Title != null)
			{
				// A missing "title" entry makes the cast yield null and the inner index throw a
				// NullReferenceException; a value that is not a string throws an
				// InvalidCastException.
				Title.text = (string)((Hashtable)data["title"])["label"];
			}

			if (SubTitle != null)
			{
				SubTitle.text = (string)((Hashtable)data["subTitle"])["label"];

				// Only the subtitle has its LabelThemer reapplied after the text changes; the
				// other labels are left as they are.
				LabelThemer labelThemer = SubTitle.gameObject.GetComponent<LabelThemer>();

				if (labelThemer != null)
				{
					labelThemer.ApplyTheme();
				}
			}

			if (FirstNameLabel != null)
			{
				FirstNameLabel.text = (string)((Hashtable)data["firstNameLabel"])["label"];
			}

			if (LastNameLabel != null)
			{
				LastNameLabel.text = (string)((Hashtable)data["lastNameLabel"])["label"];
			}

			if (EmailAddressLabel != null)
			{
				EmailAddressLabel.text = (string)((Hashtable)data["emailAddressLabel"])["label"];
			}

			if (TermsAndConditionsLabel != null)
			{
				TermsAndConditionsLabel.text = (string)((Hashtable)data["termsAndConditionsLabel"])["label"];
			}

			if (CloseButton != null)
			{
				// SetData runs before ApplyTheme, so the theme is applied once the button holds
				// the new data.
				CloseButton.SetData((Hashtable)data["closeButton"]);
				CloseButton.ApplyTheme();
			}

			if (SendButton != null)
			{
				SendButton.SetData((Hashtable)data["sendButton"]);
				SendButton.ApplyTheme();
			}

			if (FirstName != null)
			{
				// The SpriteThemer is looked up on the input field's parent, not on the field
				// itself; a field with no parent throws here.
				SpriteThemer spriteThemer = FirstName.gameObject.transform.parent.gameObject.GetComponent<SpriteThemer>();

				if (spriteThemer != null)
				{
					spriteThemer.ApplyTheme();
				}
			}

			if (LastName != null)
			{
				SpriteThemer spriteThemer = LastName.gameObject.transform.parent.gameObject.GetComponent<SpriteThemer>();

				if (spriteThemer != null)
				{
					spriteThemer.ApplyTheme();
				}
			}

			if (EmailAddress != null)
			{
				SpriteThemer spriteThemer = EmailAddress.gameObject.transform.parent.gameObject.GetComponent<SpriteThemer>();

				if (spriteThemer != null)
				{
					spriteThemer.ApplyTheme();
				}
			}

			if (TermsAndConditionsCheckbox != null)
			{
				// Transform.Find looks for a child named "Background"; if there is none, the
				// checkbox is left unthemed.
				Transform background = TermsAndConditionsCheckbox.gameObject.transform.Find("Background");

				if (background != null)
				{
					SpriteThemer spriteThemer = background.gameObject.GetComponent<SpriteThemer>();

					if (spriteThemer != null)
					{
						spriteThemer.ApplyTheme();
					}
				}
			}
		}

		/// <summary>
		/// An unassigned field gives an empty string or false, which the caller cannot tell apart
		/// from an empty input.
		/// </summary>
		public void GetData(out string firstName, out string lastName, out string emailAddress, out bool termsAndConditions) {
			firstName = FirstName != null ? FirstName.text : string.Empty;
			lastName = LastName != null ? LastName.text : string.Empty;
			emailAddress = EmailAddress != null ? EmailAddress.text : string.Empty;
			termsAndConditions = TermsAndConditionsCheckbox != null ? TermsAndConditionsCheckbox.isOn : false;
		}

		/// <summary>
		/// Only sets the texts; whether they are visible is controlled by SetShowErrorMessages.
		/// </summary>
		public void SetErrorMessages(string firstNameError, string lastNameError, string emailAddressError, string termsAndConditionsError)
		{
			if (FirstNameError != null)
			{
				FirstNameError.text = firstNameError;
			}

			if (LastNameError != null)
			{
				LastNameError.text = lastNameError;
			}

			if (EmailAddressError != null)
			{
				EmailAddressError.text = emailAddressError;
			}

			if (TermsAndConditionsError != null)
			{
				TermsAndConditionsError.text = termsAndConditionsError;
			}
		}

		public void SetShowErrorMessages(bool showFirstNameError, bool showLastNameError, bool showEmailAddressError, bool showTermsAndConditionsError)
		{
			if (FirstNameError != null)
			{
				// Switches the whole label object on or off, not just its text.
				FirstNameError.gameObject.SetActive(showFirstNameError);
			}

			if (LastNameError != null)
			{
				LastNameError.gameObject.SetActive(showLastNameError);
			}

			if (EmailAddressError != null)
			{
				EmailAddressError.gameObject.SetActive(showEmailAddressError);
			}

			if (TermsAndConditionsError != null)
			{
				TermsAndConditionsError.gameObject.SetActive(showTermsAndConditionsError);
			}
		}

		/// <summary>
		/// Both buttons share this handler, so the id is the only thing that tells them apart.
		/// </summary>
		void OnButtonClick(string id)
		{
			if (OnClick != null)
			{
				OnClick(id);
			}
		}
	}
}
