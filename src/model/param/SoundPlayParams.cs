/*
 * Holds a sound name and a random flag that defaults to false.
 */
namespace alsanex.ralleria.model.param
{
	internal class SoundPlayParams
	{
		public string sndName;
		public bool random;

		public SoundPlayParams(string _sndName, bool _random = false)
		{
			sndName = _sndName;
			random = _random;
		}
	}
}
