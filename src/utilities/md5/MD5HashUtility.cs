using System;
using System.Security.Cryptography;
using System.Text;

namespace alsanex.ralleria.utilities.md5
{
	/// <summary>
	/// Checks a text against a stored MD5 hash written as hexadecimal digits.
	/// </summary>
	public static class MD5HashUtility
	{
		/// <summary>
		/// True when the MD5 hash of aPlain (UTF-8) equals aHash; the case of the hex digits
		/// does not matter.
		/// </summary>
		/// <param name="aHash">The stored hash, 32 hex digits.</param>
		/// <param name="aPlain">The text to check.</param>
		public static bool CheckMD5Hash(string aHash, string aPlain)
		{
			if(string.IsNullOrEmpty(aHash) || aPlain == null)
			{
				return false;
			}

			using(MD5 theMD5 = MD5.Create())
			{
				byte[] theBytes = theMD5.ComputeHash(Encoding.UTF8.GetBytes(aPlain));
				string theHex = BitConverter.ToString(theBytes).Replace("-", string.Empty);
				return string.Equals(theHex, aHash.Trim(), StringComparison.OrdinalIgnoreCase);
			}
		}
	}
}
