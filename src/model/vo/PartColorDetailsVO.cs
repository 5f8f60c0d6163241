using UnityEngine;

namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// A colour variation of a part; each variation has its own part code and price.
	/// </summary>
	public class PartColorDetailsVO
	{
		public string Key { get; set; }
		public int KeywordId { get; set; }
		public string Name { get; set; }
		public string Image { get; set; }
		public string VariationPartCode { get; set; }
		public float VariationPrice { get; set; }
		public bool IsMainVariation { get; set; }
		public Color32 ColorValue { get; set; }
	}
}
