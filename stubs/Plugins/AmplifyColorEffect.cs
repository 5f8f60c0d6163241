// Stand-in for Amplify Color's AmplifyColorEffect camera component (colour grading by a look-up
// texture). It keeps the texture it is given; nothing is rendered, so no image changes.
using UnityEngine;

public class AmplifyColorEffect : MonoBehaviour
{
	/// <summary>
	/// The colour look-up texture; null grades nothing.
	/// </summary>
	public Texture LutTexture;
}
