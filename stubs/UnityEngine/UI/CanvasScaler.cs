// Stand-in for UnityEngine.UI.CanvasScaler: keeps the scale factor (1 until set); scales nothing.
namespace UnityEngine.UI
{
	public class CanvasScaler : MonoBehaviour
	{
		private float _ScaleFactor = 1f;

		public float scaleFactor { get { return _ScaleFactor; } set { _ScaleFactor = value; } }
	}
}
