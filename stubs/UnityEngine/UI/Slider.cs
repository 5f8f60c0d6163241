// Stand-in for UnityEngine.UI.Slider: keeps its value within the default range 0..1; draws nothing.
namespace UnityEngine.UI
{
	public class Slider : Selectable
	{
		private float _Value;

		public float value { get { return _Value; } set { _Value = Mathf.Clamp01(value); } }
	}
}
