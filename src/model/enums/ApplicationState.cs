namespace alsanex.ralleria.model.enums
{
	/// <summary>
	/// The screen the application shows. The name is also the tracked page name, so members are
	/// spelled as the pages are tracked. Init is the state before the first screen; None is no
	/// state at all.
	/// </summary>
	public enum ApplicationState
	{
		None,
		Init,
		Home,
		MyGarage,
		RangeSelect,
		BikeSelect,
		Configurator,
		Login,
		BikeOverview,
		FindDealers,
		CompareBikes,
		Profile,
		PhotoStudio,
		YardBuilt,
		PhotoFilters,
		Register,
		Impressions,
		ForgotPassword,
		EditProfile,
		AccessoriesGallery,
		Settings,
		CommunityMainPage
	}
}
