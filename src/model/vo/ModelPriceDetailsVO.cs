namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// Base price of a model and the price text shown with it.
	/// </summary>
	public class ModelPriceDetailsVO
	{
		public float FirstCurrencyPrice { get; set; }
		public float SecondCurrencyPrice { get; set; }
		public string Description { get; set; }
	}
}
