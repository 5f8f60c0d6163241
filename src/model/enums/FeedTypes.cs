namespace alsanex.ralleria.model.enums
{
	/// <summary>
	/// Kind of a queued feed; it picks the feed's path and is the body of
	/// "ADDITIONAL_DATA_LOADED".
	/// </summary>
	public enum FeedTypes
	{
		SEGMENT,
		CONFIG,
		PRODUCT,
		SPECIFICATIONS,
		ASSETS,
		VIDEO,
		ACCESSORIES,
		LOCALE,
		LICENSE,
		YARDBUILTS,
		SETTINGS,
		CATEGORIES,
		LOGIC,
		COLORMAP,
		FILTERS,
		CAMERADATA,
		PHOTOTARGETS,
		BIKEMAPPING
	}
}
