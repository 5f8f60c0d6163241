namespace alsanex.ralleria.utilities.sharing
{
	/// <summary>
	/// The outcome of a share: its status and, where the service gives one, the published URL.
	/// </summary>
	public class ShareResultVO
	{
		public string PublishedUrl;
		public ShareResultStatus Status = ShareResultStatus.Failed;
	}
}
