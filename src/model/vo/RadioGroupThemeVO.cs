using UnityEngine;

namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// Look of a radio button group: colour, label and the sprites of the active and inactive
	/// button.
	/// </summary>
	public class RadioGroupThemeVO : BaseThemeVO
	{
		public ColorThemeVO colorTheme;
		public LabelThemeVO labelTheme;
		public Sprite activeSprite;
		public Sprite inactiveSprite;

		public RadioGroupThemeVO(string aId, ColorThemeVO aColorTheme, LabelThemeVO aLabelTheme, Sprite aActiveSprite, Sprite aInactiveSprite) : base(aId, ThemeType.THEME_RADIO_GROUP)
		{
			colorTheme = aColorTheme;
			labelTheme = aLabelTheme;
			activeSprite = aActiveSprite;
			inactiveSprite = aInactiveSprite;
		}
	}
}
