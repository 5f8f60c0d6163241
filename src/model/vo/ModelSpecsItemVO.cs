using System.Collections.Generic;

namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// One row of the technical specifications: a label and its values.
	/// </summary>
	public class ModelSpecsItemVO
	{
		public string Label { get; set; }
		public List<string> Values { get; set; }
	}
}
