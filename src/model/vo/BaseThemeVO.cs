namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// A named look from the themes file; type says which kind of theme the object is.
	/// </summary>
	public abstract class BaseThemeVO
	{
		public enum ThemeType
		{
			THEME_COLOR,
			THEME_LABEL,
			THEME_BUTTON,
			THEME_RADIO_GROUP,
			THEME_SPRITE
		}

		public string id;
		public ThemeType type;

		protected BaseThemeVO(string aId, ThemeType aType)
		{
			id = aId;
			type = aType;
		}
	}
}
