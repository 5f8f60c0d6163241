/*
 * Describes a loading-indicator request: show or hide, which operation it is for, a progress
 * number, whether to force it open, and optional text and icon.
 */
using System;

namespace alsanex.ralleria.model.vo
{
	public class LoadingProgressVO
	{
		public enum PROGRESS_TYPE
		{
			/// <summary>
			/// Values start at 0 and follow declaration order, so inserting a member shifts every
			/// value after it.
			/// </summary>
			INTERNET = 0,
			FEED,
			GARAGE,
			GENERAL,
			GPS,
			CONTACT_A_DEALER,
			DOWNLOAD_DEALERS,
			LOGIN,
			GENERATE_TRANSFER_CODE,
			ENTER_TRANSFER_CODE,
			EMAIL_CONFIGURATION,
			UPDATE_FAVOURITE_CONFIGS,
			DOWNLOAD_DEALER_INFO,
			CHANGE_PASSWORD,
			GET_CONFIGURATIONS_LIST
		}

		public string Icon { get; set; }
		public string Text { get; set; }
		public PROGRESS_TYPE Type { get; set; }
		public bool Show { get; set; }
		public bool ForceOpen { get; set; }
		/// <summary>
		/// The shown callers pass 0 for the dealer configuration list and -1 for the garage sync.
		/// </summary>
		public int Progress { get; set; }

		public LoadingProgressVO(bool aShow, PROGRESS_TYPE aType, int aProgress = 0, bool aForceOpen = false, string aText = null, string aIcon = null)
		{
			Text = aText;
			Show = aShow;
			Type = aType;
			Icon = aIcon;
			Progress = aProgress;
			ForceOpen = aForceOpen;
		}
	}
}
