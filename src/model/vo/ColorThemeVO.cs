using UnityEngine;

namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// A colour and the colour used in its place on an inverted (pressed or selected) background.
	/// </summary>
	public class ColorThemeVO : BaseThemeVO
	{
		public Color color;
		public Color invertColor;

		public ColorThemeVO(string aId, Color aColor, Color aInvertColor) : base(aId, ThemeType.THEME_COLOR)
		{
			color = aColor;
			invertColor = aInvertColor;
		}
	}
}
