namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// A position fix from the location service, the body of "LocationUpdated". The flag says the
	/// fix came from the service; nothing reads it back.
	/// </summary>
	public class LocationVO
	{
		public double Latitude { get; set; }
		public double Longitude { get; set; }

		public LocationVO(double aLatitude, double aLongitude, bool aFromService)
		{
			Latitude = aLatitude;
			Longitude = aLongitude;
		}
	}
}
