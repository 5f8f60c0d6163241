/*
 * Runs a dealer-contact form. The owner calls SetUIData with a Hashtable of localized labels and
 * button data, and SetDealerData to fill in the dealer's details. It reads the user's entries back
 * with GetData. Close and submit clicks are forwarded by id through OnClick, which Start wires up.
 * Toggling the test-drive checkbox shows or hides the date label and date input together.
 * SetUserEMailAddress must come before SetUIData, because SetUIData is the only place the address
 * is formatted into the date label.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using alsanex.ralleria.view.components.ui;
using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components {
	internal class ContactYourDealerBehavior : MonoBehaviour {
		
		//--------------------------------------------------------------------------

		//--------------------------------------------------------------------------
		public delegate void OnMenuButtonClickType(string id);
		//--------------------------------------------------------------------------

		//--------------------------------------------------------------------------
		public OnMenuButtonClickType OnClick;

		public Text Title;
		public Text DealerLabel;
		public Text AddressLabel;
		public Text PhoneLabel;
		public Text MessageLabel;
		public Text RequestTestDriveLabel;
		public Text DealerName;
		public Text DealerAddress;
		public Text DealerPhoneNumber;
		public InputField Message;
		public Toggle RequestTestDriveCheckbox;

		/// <summary>
		/// These two are hidden by SetUIData and become visible only while the test-drive checkbox
		/// is on.
		/// </summary>
		public Text DateLabel;
		public DateInput DateInput;
		
		public SmallIconButtonBehavior CloseButton;
		public BigIconButtonBehavior SubmitButton;
		//--------------------------------------------------------------------------

		//--------------------------------------------------------------------------
		private string _dateLabelValue = string.Empty;
		/// <summary>
		/// Format text whose {0} is filled with the displayed date in GetData; it stays empty until
		/// SetUIData finds a "testRideMsg" entry.
		/// </summary>
		private string _testRideMsg = string.Empty;
		/// <summary>
		/// While this is empty, SetUIData leaves the date label's text untouched.
		/// </summary>
		private string _userEMailAddress = string.Empty;
		//--------------------------------------------------------------------------

		//--------------------------------------------------------------------------
		private void Start() {
			// Plain assignment replaces any handler already set on the button, so both buttons
			// report only through this behaviour's OnClick.
			if(CloseButton != null) {
				CloseButton.OnClick = OnButtonClickHandler;
			}

			if(SubmitButton != null) {
				SubmitButton.OnClick = OnButtonClickHandler;
			}

			if(RequestTestDriveCheckbox != null) {
				// The new value passed in is ignored; OnRequestTestDriveToggled reads isOn itself.
				RequestTestDriveCheckbox.onValueChanged.AddListener((a) => {
					OnRequestTestDriveToggled();
				});
			}
		}

		/// <param name="data">Data.</param>
		public void SetUIData(Hashtable data) {
			// Button entries are not checked with ContainsKey: a missing key makes the Hashtable
			// indexer return null, and that null is passed on to SetData.
			if(CloseButton != null) {
				CloseButton.SetData((Hashtable)data["closeButton"]);
				CloseButton.ApplyTheme();
			}

			if(SubmitButton != null) {
				SubmitButton.SetData((Hashtable)data["submitButton"]);
				SubmitButton.ApplyTheme();
			}

			// Each text label is optional and is skipped when its key is absent. A present entry
			// must be a Hashtable holding a string under "label".
			if(Title != null && data.ContainsKey("title")) {
				Title.text = (string)((Hashtable)data["title"])["label"];
			}

			if(DealerLabel != null && data.ContainsKey("dealerLabel")) {
				DealerLabel.text = (string)((Hashtable)data["dealerLabel"])["label"];
			}

			if(AddressLabel != null && data.ContainsKey("addressLabel")) {
				AddressLabel.text = (string)((Hashtable)data["addressLabel"])["label"];
			}

			if(PhoneLabel != null && data.ContainsKey("phoneLabel")) {
				PhoneLabel.text = (string)((Hashtable)data["phoneLabel"])["label"];
			}

			if(MessageLabel != null && data.ContainsKey("messageLabel")) {
				MessageLabel.text = (string)((Hashtable)data["messageLabel"])["label"];
			}

			if(RequestTestDriveLabel != null && data.ContainsKey("requestTestDriveLabel")) {
				RequestTestDriveLabel.text = (string)((Hashtable)data["requestTestDriveLabel"])["label"];
			}

			if(Message != null) {
				Transform backgroundTransform = null;

				// The message field's background is made of sibling objects named Top, Middle and
				// Bottom under the field's parent. Any piece or themer that is missing is skipped.
				backgroundTransform = Message.gameObject.transform.parent.Find("Top");
				if(backgroundTransform != null) {
					SpriteThemer themer = backgroundTransform.gameObject.GetComponent<SpriteThemer>();

					if(themer != null) {
						themer.ApplyTheme();
					}
				}

				backgroundTransform = Message.gameObject.transform.parent.Find("Middle");
				if(backgroundTransform != null) {
					SpriteThemer themer = backgroundTransform.gameObject.GetComponent<SpriteThemer>();

					if(themer != null) {
						themer.ApplyTheme();
					}
				}

				backgroundTransform = Message.gameObject.transform.parent.Find("Bottom");
				if(backgroundTransform != null) {
					SpriteThemer themer = backgroundTransform.gameObject.GetComponent<SpriteThemer>();

					if(themer != null) {
						themer.ApplyTheme();
					}
				}
			}

			if(RequestTestDriveCheckbox != null) {
				// Here the themed "Background" is a child of the checkbox itself, not a sibling.
				Transform backgroundTransform = RequestTestDriveCheckbox.gameObject.transform.Find("Background");

				if(backgroundTransform != null) {
					SpriteThemer themer = backgroundTransform.gameObject.GetComponent<SpriteThemer>();

					if(themer != null) {
						themer.ApplyTheme();
					}
				}
			}

			// Only stored at this point; the check below needs both this text and the e-mail
			// address.
			if(data.ContainsKey("dateLabel")) {
				_dateLabelValue = (string)((Hashtable)data["dateLabel"])["label"];
			}

			if(data.ContainsKey("testRideMsg")) {
				_testRideMsg = (string)((Hashtable)data["testRideMsg"])["label"];
			}

			if(DateLabel != null && !string.IsNullOrEmpty(_dateLabelValue) && !string.IsNullOrEmpty(_userEMailAddress)) {
				DateLabel.text = string.Format(_dateLabelValue, _userEMailAddress);
			}

			// Hidden whatever the checkbox's current state, so only a later toggle shows it.
			if(DateLabel != null) {
				DateLabel.gameObject.SetActive(false);
			}

			if(DateInput != null) {
				Transform backgroundTransform = null;

				// Day, Month and Year are looked up as direct children of the date input.
				backgroundTransform = DateInput.transform.Find("Day");
				if(backgroundTransform != null) {
					SpriteThemer themer = backgroundTransform.gameObject.GetComponent<SpriteThemer>();

					if(themer != null) {
						themer.ApplyTheme();
					}
				}
				
				backgroundTransform = DateInput.transform.Find("Month");
				if(backgroundTransform != null) {
					SpriteThemer themer = backgroundTransform.gameObject.GetComponent<SpriteThemer>();
					
					if(themer != null) {
						themer.ApplyTheme();
					}
				}
				
				backgroundTransform = DateInput.transform.Find("Year");
				if(backgroundTransform != null) {
					SpriteThemer themer = backgroundTransform.gameObject.GetComponent<SpriteThemer>();
					
					if(themer != null) {
						themer.ApplyTheme();
					}
				}

				// All three placeholders come from one entry; a missing sub-key passes null for
				// that part.
				if(data.ContainsKey("datePlaceholders")) {
					string day = (string)((Hashtable)data["datePlaceholders"])["day"];
					string month = (string)((Hashtable)data["datePlaceholders"])["month"];
					string year = (string)((Hashtable)data["datePlaceholders"])["year"];

					DateInput.SetPlaceholders(day, month, year);
				}

				DateInput.gameObject.SetActive(false);
			}
		}

		/// <param name="aId">Identifier.</param>
		protected void OnButtonClickHandler(string aId) {
			// With no subscriber the click is dropped.
			if(OnClick != null) {
				OnClick(aId);
			}
		}

		private void OnRequestTestDriveToggled() {
			// A missing checkbox counts as off, which hides the date controls.
			bool visible = RequestTestDriveCheckbox != null ? RequestTestDriveCheckbox.isOn : false;

			if(DateLabel != null) {
				DateLabel.gameObject.SetActive(visible);
			}
			
			if(DateInput != null) {
				DateInput.gameObject.SetActive(visible);

				if (visible) {
					// Each time the input is shown it is reset, so a date entered before it was
					// hidden is not kept.
					DateInput.Reset();
				}
			}
		}

		/// <param name="data">Data.</param>
		public void SetDealerData(ContactADealerBehavior.DEALER_DATA data) {
			// A null argument leaves the previously shown dealer text in place.
			if(data == null) {
				return;
			}

			if(DealerName != null) {
				DealerName.text = data.Name;
			}

			if(DealerAddress != null) {
				DealerAddress.text = data.Address;
			}

			if(DealerPhoneNumber != null) {
				DealerPhoneNumber.text = data.PhoneNumber;
			}
		}

		/// <param name="eMailAddress">E mail address.</param>
		public void SetUserEMailAddress(string eMailAddress) {
			// Only stored here; the date label picks it up on the next SetUIData.
			_userEMailAddress = eMailAddress;
		}

		/// <summary>
		/// Missing widgets give empty or false results. testRideMsg is built only when the checkbox
		/// is on, a date input exists and SetUIData supplied the format text. For example, "Date:
		/// {0}" becomes "Date: " plus whatever GetDisplayedDate returns.
		/// </summary>
		public void GetData(out string message, out bool requestTestRide, out string testRideMsg) {
			message = string.Empty;

			if(Message != null) {
				message = Message.text;
			}

			requestTestRide = false;

			if(RequestTestDriveCheckbox != null) {
				requestTestRide = RequestTestDriveCheckbox.isOn;
			}

			testRideMsg = string.Empty;

			if(requestTestRide && DateInput != null && !string.IsNullOrEmpty(_testRideMsg)) {
				testRideMsg = string.Format(_testRideMsg, DateInput.GetDisplayedDate());
			}
		}
		//--------------------------------------------------------------------------
	}
}
