namespace alsanex.ralleria.model.enums
{
	/// <summary>
	/// Whether the main menu is open or closed.
	/// </summary>
	public enum MenuState
	{
		Open,
		Close
	}
}
