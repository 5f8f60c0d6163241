/*
 * Drives a panel with two states: before a code exists, it shows the subtitle and the generate
 * button, and afterwards it shows the layer holding the code and its validity. SetShowCode
 * switches between the two, and Init resets the panel to the first state. SetUIData fills the
 * static labels and reapplies the themers on the code container and value labels. The owner
 * handles the generate click through OnClick, writes the result with SetTransferCodeAndValidity
 * and then calls SetShowCode(true) to reveal it.
 */
using alsanex.ralleria.view.components.ui_themers;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.view.components
{
	class GenerateTransferCodeBehavior : MonoBehaviour
	{
		public delegate void OnMenuButtonClickType(string id);

		public OnMenuButtonClickType OnClick;

		public Text Title;
		public Text SubTitle;
		public SmallIconButtonBehavior CloseButton;
		public BigIconButtonBehavior GenerateTransferCodeButton;

		public Text TransferCodeSubTitle;
		public GameObject TransferCodeLayer;
		public GameObject TransferCodeContainer;
		public Text TransferCode;
		public Text TransferCodeValidityLabel;
		public Text TransferCodeValidity;

		void Start()
		{
			if (CloseButton != null)
			{
				CloseButton.OnClick = OnButtonClick;
			}

			if (GenerateTransferCodeButton != null)
			{
				GenerateTransferCodeButton.OnClick = OnButtonClick;
			}
		}

		public void Init()
		{
			SetShowCode(false);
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
			}

			if (CloseButton != null)
			{
				CloseButton.SetData((Hashtable)data["closeButton"]);
				CloseButton.ApplyTheme();
			}

			if (GenerateTransferCodeButton != null)
			{
				GenerateTransferCodeButton.SetData((Hashtable)data["generateTransferCodeButton"]);
				GenerateTransferCodeButton.ApplyTheme();
			}

			if (TransferCodeSubTitle != null)
			{
				// The key reads "transferCodeSubtitle", with a lowercase "s"; Hashtable string
				// keys are case-sensitive, so the data must match it exactly.
				TransferCodeSubTitle.text = (string)((Hashtable)data["transferCodeSubtitle"])["label"];
			}

			if (TransferCodeValidityLabel != null)
			{
				TransferCodeValidityLabel.text = (string)((Hashtable)data["transferCodeValidityLabel"])["label"];
			}

			if (TransferCodeContainer != null)
			{
				// The container's SpriteThemer is reapplied, if it has one.
				SpriteThemer spriteThemer = TransferCodeContainer.gameObject.GetComponent<SpriteThemer>();

				if (spriteThemer != null)
				{
					spriteThemer.ApplyTheme();
				}
			}

			if (TransferCode != null)
			{
				LabelThemer labelThemer = TransferCode.gameObject.GetComponent<LabelThemer>();

				if (labelThemer != null)
				{
					labelThemer.ApplyTheme();
				}
			}

			if (TransferCodeValidity != null)
			{
				LabelThemer labelThemer = TransferCodeValidity.gameObject.GetComponent<LabelThemer>();

				if (labelThemer != null)
				{
					labelThemer.ApplyTheme();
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

		/// <summary>
		/// The layer and the other two objects always take opposite states: SetShowCode(true) turns
		/// the layer on and hides the subtitle and the generate button, and false does the reverse.
		/// </summary>
		public void SetShowCode(bool show)
		{
			if (TransferCodeLayer != null)
			{
				TransferCodeLayer.SetActive(show);
			}

			if (SubTitle != null)
			{
				SubTitle.gameObject.SetActive(!show);
			}

			if (GenerateTransferCodeButton != null)
			{
				GenerateTransferCodeButton.gameObject.SetActive(!show);
			}
		}

		/// <summary>
		/// Only the texts change; visibility stays as SetShowCode last left it.
		/// </summary>
		public void SetTransferCodeAndValidity(string code, string validity)
		{
			if (TransferCode != null)
			{
				TransferCode.text = code;
			}

			if (TransferCodeValidity != null)
			{
				TransferCodeValidity.text = validity;
			}
		}
	}
}
