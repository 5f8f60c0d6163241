using alsanex.ralleria.model.proxies;

namespace alsanex.ralleria.utilities.view
{
	/// <summary>
	/// Tells which kind of account is signed in. The checks never refresh an expired access token,
	/// so they never block.
	/// </summary>
	public static class ProfileUtility
	{
		/// <summary>
		/// True when a user (not a dealer) is signed in.
		/// </summary>
		public static bool IsUserLoggedIn()
		{
			return WebApiProxy.isLoggedIn(false) && WebApiProxy.Instance.UserType == WebApiProxy.USER_TYPE.TYPE_USER;
		}

		/// <summary>
		/// True when a dealer is signed in.
		/// </summary>
		public static bool IsDealerLoggedIn()
		{
			return WebApiProxy.isLoggedIn(false) && WebApiProxy.Instance.UserType == WebApiProxy.USER_TYPE.TYPE_DEALER;
		}
	}
}
