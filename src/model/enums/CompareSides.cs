namespace alsanex.ralleria.model.enums
{
	/// <summary>
	/// Which bike of a comparison is being chosen; Both means neither is chosen yet.
	/// </summary>
	public enum CompareSides
	{
		Left,
		Right,
		Both
	}
}
