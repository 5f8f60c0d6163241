using UnityEngine;

namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// Look of a button: its colour, its label and the sprites of the normal and pressed state.
	/// </summary>
	public class ButtonThemeVO : BaseThemeVO
	{
		public ColorThemeVO colorTheme;
		public LabelThemeVO labelTheme;
		public Sprite defaultStateSprite;
		public Sprite pressedStateSprite;

		public ButtonThemeVO(string aId, ColorThemeVO aColorTheme, LabelThemeVO aLabelTheme, Sprite aDefaultStateSprite, Sprite aPressedStateSprite) : base(aId, ThemeType.THEME_BUTTON)
		{
			colorTheme = aColorTheme;
			labelTheme = aLabelTheme;
			defaultStateSprite = aDefaultStateSprite;
			pressedStateSprite = aPressedStateSprite;
		}
	}
}
