using System.Collections.Generic;

namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// A range filter button: its index, its label key and the codes of the models it shows.
	/// </summary>
	public class ModelFilterVO
	{
		public int Index { get; set; }
		public string Label { get; set; }
		public List<string> ModelCodes { get; set; }
	}
}
