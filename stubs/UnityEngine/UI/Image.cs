// Stand-in for UnityEngine.UI.Image: keeps its sprite and fill amount; draws nothing.
namespace UnityEngine.UI
{
	public class Image : Graphic
	{
		private Sprite _Sprite;
		private float _FillAmount = 1f;

		public Sprite sprite { get { return _Sprite; } set { _Sprite = value; } }

		/// <summary>Share of the image drawn when filled, kept within 0..1.</summary>
		public float fillAmount { get { return _FillAmount; } set { _FillAmount = Mathf.Clamp01(value); } }
	}
}
