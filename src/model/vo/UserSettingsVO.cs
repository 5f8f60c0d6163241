using System.Collections.Generic;

namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// The user's settings as stored in settings.json. The constructor gives the first-start
	/// values: audio, hints and notifications on, no publication chosen yet ("").
	/// </summary>
	public class UserSettingsVO
	{
		/// <summary>
		/// How the configurator lists parts; stored as 0 (wheel) or 1 (list).
		/// </summary>
		public enum EDIT_MODE
		{
			EDIT_MODE_WHEEL,
			EDIT_MODE_LIST,
			BASIC = EDIT_MODE_WHEEL,
			EXPERT = EDIT_MODE_LIST
		}

		/// <summary>
		/// Stored as 0 (metric) or 1 (imperial).
		/// </summary>
		public enum UNITS
		{
			METRIC,
			IMPERIAL
		}

		public EDIT_MODE EditMode { get; set; }
		public UNITS Units { get; set; }
		public bool ShowHints { get; set; }
		public bool AudioOn { get; set; }
		public bool FirstConfiguration { get; set; }
		public bool FirstStartup { get; set; }
		public bool ReceiveNotifications { get; set; }
		public Dictionary<string, bool> TutorialsShown { get; set; }
		public DealerInfoVO LastUsedDealer { get; set; }
		public string LoginData { get; set; }
		public string PublicationID { get; set; }
		public string PublicationLastModDate { get; set; }

		public UserSettingsVO()
		{
			EditMode = EDIT_MODE.EDIT_MODE_WHEEL;
			Units = UNITS.METRIC;
			ShowHints = true;
			AudioOn = true;
			FirstConfiguration = true;
			FirstStartup = true;
			ReceiveNotifications = true;
			TutorialsShown = new Dictionary<string, bool>();
			LastUsedDealer = null;
			LoginData = null;
			PublicationID = string.Empty;
			PublicationLastModDate = string.Empty;
		}
	}
}
