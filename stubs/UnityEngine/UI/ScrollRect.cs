// Stand-in for UnityEngine.UI.ScrollRect: keeps its normalized positions; a set velocity decays each
// frame by decelerationRate as Unity's inertia does. No content is moved (nothing is laid out).
namespace UnityEngine.UI
{
	[RequireComponent(typeof(RectTransform))]
	public class ScrollRect : MonoBehaviour
	{
		private float _HorizontalNormalizedPosition;
		private float _VerticalNormalizedPosition;
		private Vector2 _Velocity;
		private float _DecelerationRate = 0.135f;

		public float horizontalNormalizedPosition { get { return _HorizontalNormalizedPosition; } set { _HorizontalNormalizedPosition = value; } }
		public float verticalNormalizedPosition { get { return _VerticalNormalizedPosition; } set { _VerticalNormalizedPosition = value; } }
		public Vector2 velocity { get { return _Velocity; } set { _Velocity = value; } }
		public float decelerationRate { get { return _DecelerationRate; } set { _DecelerationRate = value; } }

		private void LateUpdate()
		{
			float factor = Mathf.Pow(_DecelerationRate, Time.deltaTime);
			_Velocity = new Vector2(Decay(_Velocity.x, factor), Decay(_Velocity.y, factor));
		}

		private static float Decay(float aSpeed, float aFactor)
		{
			aSpeed *= aFactor;
			return Mathf.Abs(aSpeed) < 1f ? 0f : aSpeed;
		}
	}
}
