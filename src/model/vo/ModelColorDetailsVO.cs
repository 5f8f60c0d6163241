using UnityEngine;

namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// A paint of a model. Price is what the paint adds to the model's price.
	/// </summary>
	public class ModelColorDetailsVO
	{
		public string Key { get; set; }
		public string KeywordId { get; set; }
		public string Name { get; set; }
		public Color32 ColorValue { get; set; }
		public float Price { get; set; }
	}
}
