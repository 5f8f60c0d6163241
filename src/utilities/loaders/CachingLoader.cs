using System;
using UnityEngine;

namespace alsanex.ralleria.utilities.loaders
{
	/// <summary>
	/// Loads a text file bundled with the application (a TextAsset in Resources) and hands its
	/// text to the caller at once, before Load returns.
	/// </summary>
	public static class CachingLoader
	{
		/// <summary>
		/// Loads the bundled text resource aName. On success aOnLoaded gets the id, the resource
		/// name and the text; when there is no such text resource aOnError gets a message.
		/// </summary>
		/// <param name="aId">The caller's id of the request, passed back to aOnLoaded.</param>
		/// <param name="aName">The resource path, without extension.</param>
		/// <param name="aOnLoaded">Called with (id, resource name, text).</param>
		/// <param name="aOnError">Called with a message when the resource is missing.</param>
		public static void Load(string aId, string aName, Action<string, string, object> aOnLoaded, Action<string> aOnError)
		{
			TextAsset theAsset = Resources.Load(aName) as TextAsset;
			if(theAsset == null || theAsset.text == null)
			{
				if(aOnError != null)
				{
					aOnError(string.Format("CachingLoader: no text resource \"{0}\" for \"{1}\"", aName, aId));
				}
				return;
			}

			if(aOnLoaded != null)
			{
				aOnLoaded(aId, aName, theAsset.text);
			}
		}
	}
}
