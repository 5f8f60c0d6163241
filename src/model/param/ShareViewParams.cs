/*
 * Carries an image texture, its URL and a caption for sharing.
 */
using UnityEngine;

namespace alsanex.ralleria.model.param
{
	public class ShareViewParams
	{
        public Texture2D image { get; set; }
        public string imageUrl { get; set; }
        public string caption { get; set; }

		public ShareViewParams()
		{
			
		}
	}
}
