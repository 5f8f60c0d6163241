namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// Names and texts of a model. ProductModelYear is 0 when the feed gives no year.
	/// </summary>
	public class ModelDetailsVO
	{
		public string ProductModelCode { get; set; }
		public int ProductModelYear { get; set; }
		public string ProductName { get; set; }
		public string ProductNameShort { get; set; }
		public string OverviewHeader { get; set; }
		public string IntroShort { get; set; }
		public string ProductStoryHeader { get; set; }
		public string Disclaimer { get; set; }
	}
}
