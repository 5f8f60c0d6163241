namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// Server set a build talks to; segment_data gives it as 0, 1 or 2 in this order.
	/// </summary>
	public enum SERVER_ENVIRONMENT
	{
		PRODUCTION,
		STAGING,
		TEST
	}
}
