/*
 * Shows a confirmation panel whose caption is built from one of two format strings. SetUIData
 * stores both strings from the "label_0" and "label_1" keys of data["caption"], and Init then
 * formats one of them. SetUIData must run before Init; otherwise both strings are still empty and
 * so is the caption.
 */
using alsanex.ralleria.view.components.ui_themers;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.view.components
{
	class EmailConfigurationSuccessBehavior : MonoBehaviour
	{
		public delegate void OnMenuButtonClickType(string id);

		public OnMenuButtonClickType OnClick;

		public Text Title;
		public Text Caption;
		public SmallIconButtonBehavior CloseButton;
		public BigIconButtonBehavior OKButton;

		/// <summary>
		/// Used for temporary accounts, with {0} as the first name, {1} as the last name and {2} as
		/// the bike model.
		/// </summary>
		string captionString_0 = string.Empty;
		/// <summary>
		/// Used for other accounts, with the bike model as {0}.
		/// </summary>
		string captionString_1 = string.Empty;

		void Start()
		{
			if (CloseButton != null)
			{
				CloseButton.OnClick = OnButtonClick;
			}

			if (OKButton != null)
			{
				OKButton.OnClick = OnButtonClick;
			}
		}

		public void Init(string firstName, string lastName, string bikeModel, bool isTemporaryAccount)
		{
			// For example, "{0} {1}: {2}" with the inputs A, B and X gives "A B: X". A placeholder
			// index beyond the supplied arguments makes string.Format throw a FormatException.
			string caption = isTemporaryAccount ? string.Format(captionString_0, firstName, lastName, bikeModel) : string.Format(captionString_1, bikeModel);

			if (Caption != null)
			{
				Caption.text = caption;
			}
		}

		public void SetUIData(Hashtable data)
		{
			if (Title != null)
			{
				Title.text = (string)((Hashtable)data["title"])["label"];
			}

			captionString_0 = (string)((Hashtable)data["caption"])["label_0"];
			captionString_1 = (string)((Hashtable)data["caption"])["label_1"];

			if (CloseButton != null)
			{
				CloseButton.SetData((Hashtable)data["closeButton"]);
				CloseButton.ApplyTheme();
			}

			if (OKButton != null)
			{
				OKButton.SetData((Hashtable)data["okButton"]);
				OKButton.ApplyTheme();
			}
		}

		void OnButtonClick(string id)
		{
			if (OnClick != null)
			{
				OnClick(id);
			}
		}
	}
}
