namespace alsanex.ralleria.model.vo
{
	/// <summary>
	/// Keys of the text tables the views hand to their web pages.
	/// </summary>
	public class TextKeys
	{
		public const string ID = "id";
		public const string LABEL = "label";
		public const string DAY = "day";
		public const string MONTH = "month";
		public const string YEAR = "year";
	}
}
