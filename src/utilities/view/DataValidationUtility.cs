using System.Text.RegularExpressions;

namespace alsanex.ralleria.utilities.view
{
	/// <summary>
	/// Checks of values the user types in.
	/// </summary>
	public static class DataValidationUtility
	{
		// One "@", no spaces, and a dot in the domain part with text on both sides.
		private static readonly Regex _EmailPattern = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s.]+$");

		/// <summary>
		/// True when aAddress has the form name@domain.tld.
		/// </summary>
		public static bool IsValidEmailAddress(string aAddress)
		{
			return !string.IsNullOrEmpty(aAddress) && _EmailPattern.IsMatch(aAddress);
		}
	}
}
