/*
 * Styles a view header from themes fetched through the application facade's ThemesProxy. ThemeId
 * drives the header text, and SubThemeId drives the body text. The header image is turned on or
 * off depending on whether a HeaderText is assigned.
 */
using alsanex.ralleria.application;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.view.components.ui_themers;

using UnityEngine;
using UnityEngine.UI;


namespace alsanex.ralleria.view.components
{
    public class ViewHeaderBehavior : BaseThemer
    {
		public Text HeaderText;
		public Text BodyText;
		public Image HeaderImage;

		public string SubThemeId;

		private void Awake ()
		{

		}

		public override BaseThemeVO ApplyTheme()
		{
			// With no ThemeId nothing is styled at all, including BodyText, even when SubThemeId
			// is set.
			if(ThemeId == null)
				return null;

			ThemesProxy theThemesProxy = RalleriaApplicationFacade.GetInstance().RetrieveProxy("ThemesProxy") as ThemesProxy;

			if(theThemesProxy != null)
			{
				LabelThemeVO theThemeVO = theThemesProxy.GetLabelTheme(ThemeId);

				if(theThemeVO != null)
				{
					// The frame image stays visible only when no HeaderText is assigned; assigning
					// HeaderText hides it.
					var theHeaderTextEnabled = true;

					if(HeaderText != null)
					{
						HeaderText.gameObject.SetActive (true);
						HeaderText.color = theThemeVO.colorTheme.color;
						HeaderText.fontSize = theThemeVO.fontSize;
						HeaderText.font = theThemeVO.font;

						theHeaderTextEnabled = false;
					}

					Image theFrameImage = HeaderImage;

					if(theFrameImage != null)
					{
						theFrameImage.gameObject.SetActive (theHeaderTextEnabled);
					}
				}
					
				// The value returned is this sub-theme lookup, so a valid header theme still
				// yields null if SubThemeId resolves to nothing.
				theThemeVO = theThemesProxy.GetLabelTheme(SubThemeId);

				if(theThemeVO != null)
				{
					if(BodyText != null)
					{
						BodyText.color = theThemeVO.colorTheme.color;
						BodyText.fontSize = theThemeVO.fontSize;
						BodyText.font = theThemeVO.font;
					}
				}

				return theThemeVO;
			}

			return null;
		}
    }
}
