namespace alsanex.ralleria.model.enums
{
	/// <summary>
	/// Pseudo part types of the edit wheel; their names go into part type lists next to real part
	/// types.
	/// </summary>
	public enum PartTypes
	{
		CATEGORY_SELECT,
		COLOR_CHANGE
	}
}
