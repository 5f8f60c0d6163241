namespace alsanex.ralleria.utilities.input
{
	/// <summary>
	/// The kinds of input the gesture controller is set up for; InputController.SetInputMode
	/// also takes them by name.
	/// </summary>
	public enum InputMode
	{
		Mouse,
		Touch,
		W7Touch
	}
}
