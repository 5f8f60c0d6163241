using UnityEngine;

namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// Colour, font and font size of a text.
	/// </summary>
	public class LabelThemeVO : BaseThemeVO
	{
		public ColorThemeVO colorTheme;
		public Font font;
		public int fontSize;

		public LabelThemeVO(string aId, ColorThemeVO aColorTheme, Font aFont, int aFontSize) : base(aId, ThemeType.THEME_LABEL)
		{
			colorTheme = aColorTheme;
			font = aFont;
			fontSize = aFontSize;
		}
	}
}
