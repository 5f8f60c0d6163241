namespace alsanex.ralleria.model.enums
{
	/// <summary>
	/// The kind of a model's gallery asset.
	/// </summary>
	public enum AssetType
	{
		IMAGE,
		VIDEO
	}
}
