namespace alsanex.ralleria.model.enums
{
	/// <summary>
	/// The part of a screen that is shown. Default is the screen's first part; None is no
	/// sub-state. SetApplicationStateCommand leaves both out of the tracked page name.
	/// </summary>
	public enum ApplicationSubState
	{
		Default,
		None,
		ContactADealer,
		BikeSelectionCompare,
		BikeSpecs,
		BikeFilter,
		PartConfigurator,
		ContactYourDealer,
		SelectDealer,
		TrackingRide,
		RideOverview
	}
}
