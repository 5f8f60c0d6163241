namespace alsanex.ralleria.utilities.sharing
{
	/// <summary>
	/// How a share ended; Denied means the user refused access (e.g. to the camera roll).
	/// </summary>
	public enum ShareResultStatus
	{
		Failed,
		Succeeded,
		Denied
	}
}
