/*
 * Static shortcuts that look up the analytics tracker proxy in the application facade and forward
 * page and event tracking to it. They do nothing if that proxy is not registered. They also hold
 * the category and action strings that events are logged with.
 */
using alsanex.ralleria.application;
using alsanex.ralleria.model.proxies;


namespace alsanex.ralleria.utilities.view
{
	internal class TrackerUtil
	{
		public TrackerUtil(){}
		
		// event vars
		public static string CAT_LANG = "Language";								// category
		/// <summary>
		/// These are public static fields, not constants, so any assignment changes the text of
		/// every later event that uses them.
		/// </summary>
		public static string CAT_CONFIG = "Configuration";							// category
		public static string CAT_SHARE = "Share";									// category
		public static string CAT_BIKE = "Bike";										// category
		public static string CAT_PART = "Part";									// category
		public static string CAT_FEED = "Feed";										// category
		public static string CAT_USER = "User";										// category
		public static string CAT_TUTORIALS = "Tutorials";							// category
			
		/// <summary>
		/// Action strings are logged together with one of the category strings above.
		/// </summary>
		public static string ACTION_SET = "set";									// action
		public static string ACTION_ADD = "add";									// action
		public static string ACTION_EDIT = "edit";									// action
		public static string ACTION_REMOVE = "remove";								// action
		public static string ACTION_CHANGE = "change";								// action
		public static string ACTION_UPDATE = "update";								// action
		public static string ACTION_DELETE = "delete";								// action
		public static string ACTION_RESET = "reset";								// action
		public static string ACTION_SAVE = "save";									// action
		public static string ACTION_CONTACT_DEALER = "contactdealer";				// action
		public static string ACTION_LOAD = "load";									// action
		public static string ACTION_LOGIN = "login";								// action
		public static string ACTION_LOGOUT = "logout";								// action
		public static string ACTION_IMAGE = "image";								// action	
		public static string ACTION_COLOR = "color";								// action	
		public static string ACTION_SCREENSHOT = "screenshot";						// action	
		public static string ACTION_CONFIGURATOR_LIST_MODE = "configurator_list_mode"; // action
		public static string ACTION_CONFIGURATOR_WHEEL_MODE = "configurator_wheel_mode"; // action

		/// <summary>
		/// The value is passed on unchanged; the tracker proxy turns null into 0, rounds and clamps
		/// it, and replaces negatives with 0.
		/// </summary>
		public static void TrackEvent(string aCategory, string aAction, string aLabel = null, float? aValue = 0)
		{
			var lProxy = RalleriaApplicationFacade.GetInstance ().RetrieveProxy (GoogleAnalyticsTrackerProxy.NAME) as GoogleAnalyticsTrackerProxy;
			if (lProxy == null)
				return;
			
			lProxy.TrackEvent (aCategory, aAction, aLabel, aValue);
		}
		
		/// <summary>
		/// Page views also start the analytics session if no event has started it yet.
		/// </summary>
		public static void TrackPage(string aScreenTitle)
		{
			var lProxy = RalleriaApplicationFacade.GetInstance ().RetrieveProxy (GoogleAnalyticsTrackerProxy.NAME) as GoogleAnalyticsTrackerProxy;
			if (lProxy == null)
				return;
			
			lProxy.TrackPage (aScreenTitle);
			
			return;
		}
	}
}
