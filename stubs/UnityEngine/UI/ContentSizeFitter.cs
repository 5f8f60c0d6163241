// Stand-in for UnityEngine.UI.ContentSizeFitter: the code only finds and destroys it; nothing is laid out.
namespace UnityEngine.UI
{
	public class ContentSizeFitter : MonoBehaviour
	{
	}
}
