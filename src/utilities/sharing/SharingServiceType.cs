namespace alsanex.ralleria.utilities.sharing
{
	/// <summary>
	/// Where a screenshot is shared to.
	/// </summary>
	public enum SharingServiceType
	{
		None,
		Facebook,
		Twitter,
		Email,
		CameraRoll
	}
}
