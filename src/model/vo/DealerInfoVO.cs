namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// A dealer as the user last chose it; stored in the settings as the last used dealer.
	/// </summary>
	public class DealerInfoVO
	{
		public string VicinityId { get; set; }
		public string Name { get; set; }
		public string Address { get; set; }
		public string City { get; set; }
		public float Distance { get; set; }

		public DealerInfoVO(string aVicinityId, string aName, string aAddress, string aCity, float aDistance)
		{
			VicinityId = aVicinityId;
			Name = aName;
			Address = aAddress;
			City = aCity;
			Distance = aDistance;
		}
	}
}
