using alsanex.ralleria.utilities.view;

namespace alsanex.ralleria.utilities.input
{
	/// <summary>
	/// How far a finger or the mouse must move, in pixels, before a touch counts as a drag.
	/// </summary>
	public static class TouchDragThresholdUtil
	{
		// A twentieth of an inch, about 1.3 mm on any screen.
		private const float THRESHOLD_INCHES = 0.05f;

		/// <summary>
		/// The drag threshold in pixels for this screen's DPI (the design DPI when the screen
		/// reports none).
		/// </summary>
		public static float GetPixelThreshold()
		{
			return DPIUtility.Dpi * THRESHOLD_INCHES;
		}
	}
}
