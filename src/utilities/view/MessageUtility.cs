using alsanex.ralleria.application;
using alsanex.ralleria.model.proxies;

namespace alsanex.ralleria.utilities.view
{
	/// <summary>
	/// The sign-in and garage checks that decide which message box a screen shows. Without the
	/// profile proxy the garage counts as empty.
	/// </summary>
	public static class MessageUtility
	{
		/// <summary>
		/// True when any account, user or dealer, is signed in. An expired access token is not
		/// refreshed here.
		/// </summary>
		public static bool IsLoggedIn()
		{
			return WebApiProxy.isLoggedIn(false);
		}

		/// <summary>
		/// True when no bike is stored in the garage.
		/// </summary>
		public static bool IsGarageEmpty()
		{
			return GetStoredBikeCount() == 0;
		}

		/// <summary>
		/// True when every garage slot holds a bike, so no new one can be stored.
		/// </summary>
		public static bool IsGarageFull()
		{
			UserProfileProxy lProxy = GetUserProfileProxy();
			return lProxy != null && lProxy.GetNextAvailableConfigurationSlot() < 0;
		}

		/// <summary>
		/// True when a bike is already stored, which is as many as a signed-out user may keep.
		/// </summary>
		public static bool HasOneConfiguredBike()
		{
			return GetStoredBikeCount() >= 1;
		}

		private static int GetStoredBikeCount()
		{
			UserProfileProxy lProxy = GetUserProfileProxy();
			return lProxy != null ? lProxy.GetStoredConfigurationCount() : 0;
		}

		private static UserProfileProxy GetUserProfileProxy()
		{
			return RalleriaApplicationFacade.GetInstance().RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
		}
	}
}
