/*
 * Drives a panel where the user types a transfer code. Start wires the close and transfer buttons
 * to OnClick, Init clears the field and hides the error, and SetUIData fills in the texts and
 * reapplies the themers. The owner reads the entry with GetTransferCode and reports problems with
 * SetTransferCodeError and ShowTransferCodeError.
 */
using alsanex.ralleria.view.components.ui_themers;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.view.components
{
	class EnterTransferCodeBehavior : MonoBehaviour
	{
		public delegate void OnMenuButtonClickType(string id);

		public OnMenuButtonClickType OnClick;

		public Text Title;
		public Text SubTitle;
		public SmallIconButtonBehavior CloseButton;
		public BigIconButtonBehavior TransferButton;
		public InputField TransferCode;
		public Text TransferCodeError;
		public Image Separator;

		private bool _caretPositionUpdated;

		void Start()
		{
			if (CloseButton != null)
			{
				CloseButton.OnClick = OnButtonClick;
			}

			if (TransferButton != null)
			{
				TransferButton.OnClick = OnButtonClick;
			}
		}

		public void Init()
		{
			if (TransferCode != null)
			{
				TransferCode.text = string.Empty;
			}

			// Init hides the error but keeps its old text, so a later ShowTransferCodeError(true)
			// shows that text again unless SetTransferCodeError runs first.
			ShowTransferCodeError(false);
		}

		public void SetUIData(Hashtable data)
		{
			if (Title != null)
			{
				Title.text = (string)((Hashtable)data["title"])["label"];
			}

			if (SubTitle != null)
			{
				SubTitle.text = (string)((Hashtable)data["subTitle"])["label"];

				LabelThemer labelThemer = SubTitle.gameObject.GetComponent<LabelThemer>();

				if (labelThemer != null)
				{
					labelThemer.ApplyTheme();
				}
			}

			if (CloseButton != null)
			{
				CloseButton.SetData((Hashtable)data["closeButton"]);
				CloseButton.ApplyTheme();
			}

			if (TransferButton != null)
			{
				TransferButton.SetData((Hashtable)data["transferButton"]);
				TransferButton.ApplyTheme();
			}

			if (Separator != null)
			{
				// The separator image is themed through a SpriteThemer on its own object, if it
				// has one.
				SpriteThemer spriteThemer = Separator.gameObject.GetComponent<SpriteThemer>();

				if (spriteThemer != null)
				{
					spriteThemer.ApplyTheme();
				}
			}
		}

		void OnButtonClick(string id)
		{
			if (OnClick != null)
			{
				OnClick(id);
			}
		}

		public string GetTransferCode()
		{
			// An unassigned field reads as an empty string, the same as an empty entry.
			return TransferCode != null ? TransferCode.text : string.Empty;
		}

		/// <summary>
		/// Sets the text only; visibility is handled separately by ShowTransferCodeError.
		/// </summary>
		public void SetTransferCodeError(string error)
		{
			if (TransferCodeError != null)
			{
				TransferCodeError.text = error;
			}
		}

		public void ShowTransferCodeError(bool show)
		{
			if (TransferCodeError != null)
			{
				TransferCodeError.gameObject.SetActive(show);
			}
		}

		void Update()
		{
			if (!_caretPositionUpdated)
			{
				_caretPositionUpdated = true;
			}
		}
	}
}
