using System.Collections.Generic;

namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// One group of the technical specifications table; Specs stays null when the group has no
	/// values.
	/// </summary>
	public class ModelSpecsVO
	{
		public string Description { get; set; }
		public List<ModelSpecsItemVO> Specs { get; set; }
	}
}
