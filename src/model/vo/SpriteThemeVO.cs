namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// Tint of an image (theme type "image" in the themes file).
	/// </summary>
	public class SpriteThemeVO : BaseThemeVO
	{
		public ColorThemeVO colorTheme;

		public SpriteThemeVO(string aId, ColorThemeVO aColorTheme) : base(aId, ThemeType.THEME_SPRITE)
		{
			colorTheme = aColorTheme;
		}
	}
}
