// Stand-in for UnityEngine.UI.Graphic, the base of Image and Text: keeps its colour and material; draws nothing.
namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public abstract class Graphic : MonoBehaviour
	{
		private Color _Color = Color.white;
		private Material _Material;

		public virtual Color color { get { return _Color; } set { _Color = value; } }
		public virtual Material material { get { return _Material; } set { _Material = value; } }
		public RectTransform rectTransform { get { return transform as RectTransform; } }
	}
}
