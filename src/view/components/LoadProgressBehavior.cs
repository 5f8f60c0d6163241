/*
 * Holds the loading indicator's text, icon and engine image. Setting the text also reapplies the
 * theme on the engine image's SpriteThemer; ForceOpen is only a public flag here.
 */
using UnityEngine;
using UnityEngine.UI;

using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components
{
	public class LoadProgressBehavior : MonoBehaviour
	{
		public Text TextComponent;
		public GameObject IconComponent;
		public GameObject EngineImage;

		public bool ForceOpen;

		public void SetText(string aText)
		{
			if (TextComponent != null)
			{
				TextComponent.text = aText;
			}

			// The engine image's theme is refreshed on every text change, whether or not a text
			// component is assigned.
			if (EngineImage != null)
			{
				var lSpriteThemer = EngineImage.GetComponent<SpriteThemer>();
				if(lSpriteThemer != null)
			  	{
			  		lSpriteThemer.ApplyTheme();
			  	}
			}
		}

		public void ShowIcon(bool aShow)
		{
			if(IconComponent != null)
			{
				IconComponent.SetActive(aShow);
			}
		}
	}
}
