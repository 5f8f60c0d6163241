using System.Collections.Generic;

namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// One product segment from the segment feed. Models and Parts stay null until the segment and
	/// the accessories feed fill them; out-of-stock models are kept apart.
	/// </summary>
	public class SegmentVO
	{
		public string Key { get; set; }
		public int ID { get; set; }
		public string Title { get; set; }
		public string Headline { get; set; }
		public List<ModelVO> Models { get; set; }
		public List<ModelVO> OutOfStockModels { get; set; }
		public List<PartVO> Parts { get; set; }

		public SegmentVO()
		{
			OutOfStockModels = new List<ModelVO>();
		}
	}
}
