/*
 * Carries the name, bike model and temporary-account flag for the email configuration success
 * step.
 */
namespace alsanex.ralleria.model.param
{
	class EmailConfigurationSuccessParams
	{
		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string BikeModel { get; set; }
		public bool IsTemporaryAccount { get; set; }

		public EmailConfigurationSuccessParams()
		{

		}
	}
}
