using System.Collections.Generic;

namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// A version of a model (for example with or without ABS), with its own price and colours.
	/// </summary>
	public class ModelVersionVO
	{
		public string ID { get; set; }
		public string Name { get; set; }
		public bool IsABS { get; set; }
		public float Price { get; set; }
		public List<ModelColorDetailsVO> ColorDetails { get; set; }

		public ModelVersionVO()
		{
			ColorDetails = new List<ModelColorDetailsVO>();
		}
	}
}
