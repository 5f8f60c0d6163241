/*
 * Shows a welcome panel with two buttons whose clicks are passed on to OnClick. The title and
 * caption come from Init's arguments, not from the data Hashtable; SetUIData only configures and
 * themes the two buttons.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.view.components
{
	class FirstLoginWelcomeBehavior : MonoBehaviour
	{
		public delegate void OnMenuButtonClickType(string id);

		public OnMenuButtonClickType OnClick;

		public Text Title;
		public Text Caption;
		public BigIconButtonBehavior ShowBikeButton;
		public BigIconButtonBehavior GoToHomeButton;

		void Start()
		{
			if (ShowBikeButton != null)
			{
				// Both buttons share OnButtonClick, so the owner tells them apart by the id it
				// receives.
				ShowBikeButton.OnClick = OnButtonClick;
			}

			if (GoToHomeButton != null)
			{
				GoToHomeButton.OnClick = OnButtonClick;
			}
		}

		public void Init(string title, string caption)
		{
			if (Title != null)
			{
				Title.text = title;
			}

			if (Caption != null)
			{
				Caption.text = caption;
			}
		}

		public void SetUIData(Hashtable data)
		{
			if (ShowBikeButton != null)
			{
				ShowBikeButton.SetData((Hashtable)data["showBikeButton"]);
				ShowBikeButton.ApplyTheme();
			}

			if (GoToHomeButton != null)
			{
				GoToHomeButton.SetData((Hashtable)data["goToHomeButton"]);
				GoToHomeButton.ApplyTheme();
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
