/*
 * One feed request. ID and Type choose the path, the loader fills URL and Content, and then it
 * calls OnSuccess with the content or OnFailure with a message.
 */
using UnityEngine;
using alsanex.ralleria.model.enums;

namespace alsanex.ralleria.model.vo
{
	public class FeedItemVO
	{
		public FeedItemVO( string aId, FeedTypes aType, LoadResultSuccess aSuccess, LoadResultFailure aFailure )
		{
			ID = aId;
			Type = aType;
			OnSuccess = aSuccess;
			OnFailure = aFailure;
		}

		public string ID { get; set; }
		public FeedTypes Type { get; set; }
		public string URL { get; set; }
		public LoadResultSuccess OnSuccess { get; set; }
		public LoadResultFailure OnFailure { get; set; }
		public string Content { get; set; }

		/// <summary>
		/// The loader passes the content string as data.
		/// </summary>
		public delegate void LoadResultSuccess (string id, FeedTypes type, object data);
		public delegate void LoadResultFailure (string errorMessage, FeedTypes type);
	}
}
