using System;
using System.Security.Cryptography;
using System.Text;

namespace alsanex.ralleria.utilities.md5
{
	/// <summary>
	/// MD5 hashes written as hexadecimal digits: made from a text, and a text checked against one.
	/// </summary>
	public static class MD5HashUtility
	{
		/// <summary>
		/// The MD5 hash of aPlain (UTF-8), as 32 upper-case hex digits.
		/// </summary>
		public static string GetMD5Hash(string aPlain)
		{
			using(MD5 theMD5 = MD5.Create())
			{
				byte[] theBytes = theMD5.ComputeHash(Encoding.UTF8.GetBytes(aPlain));
				return BitConverter.ToString(theBytes).Replace("-", string.Empty);
			}
		}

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

			return string.Equals(GetMD5Hash(aPlain), aHash.Trim(), StringComparison.OrdinalIgnoreCase);
		}
	}
}
