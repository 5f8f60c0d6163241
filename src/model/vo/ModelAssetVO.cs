using alsanex.ralleria.model.enums;

namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// An image or video of a model's gallery. For a video, URL holds the video id.
	/// </summary>
	public class ModelAssetVO
	{
		public AssetType AssetType { get; set; }
		public string URL { get; set; }
	}
}
