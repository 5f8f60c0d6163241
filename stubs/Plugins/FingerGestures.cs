// Stand-in for the FingerGestures plug-in's static FingerGestures class: the move threshold, the
// list of touches it tracks, and the finger and gesture events the app subscribes to. There is no
// touch device here: the host's touch and swipe commands move one finger (Host.Finger), from which
// this raises what the plug-in would: finger down, a drag once the finger has moved past the
// threshold (begin, a move each step, end), finger up, and a tap when it went up without dragging.
using System;
using System.Collections.Generic;
using UnityEngine;

public static class FingerGestures
{
	/// <summary>
	/// Direction of a swipe. The app only carries the value along and names no direction, so none
	/// is declared here.
	/// </summary>
	public enum SwipeDirection
	{
	}

	/// <summary>
	/// Distance in pixels a finger must move before it counts as moving.
	/// </summary>
	public static float GlobalMoveThreshold;

	// The host's finger: where it went down, when, where it was last, whether it is dragging.
	private static Vector2 _DownPosition, _LastPosition;
	private static float _DownTime;
	private static bool _Dragging;
	private static readonly List<Vector2> _Touches = new List<Vector2>();

	static FingerGestures()
	{
		Host.Finger = (aPhase, aPosition) =>
		{
			switch (aPhase)
			{
				case TouchPhase.Began:
					_DownPosition = _LastPosition = aPosition;
					_DownTime = Time.time;
					_Dragging = false;
					_Touches.Add(aPosition);
					if (OnFingerDown != null) OnFingerDown(0, aPosition);
					break;
				case TouchPhase.Moved:
					if (!_Dragging && (aPosition - _DownPosition).magnitude > GlobalMoveThreshold)
					{
						_Dragging = true;
						if (OnDragBegin != null) OnDragBegin(aPosition, _DownPosition);
					}
					if (_Dragging && OnDragMove != null) OnDragMove(aPosition, aPosition - _LastPosition);
					_LastPosition = _Touches[0] = aPosition;
					break;
				case TouchPhase.Ended:
					_Touches.Clear();
					if (_Dragging && OnDragEnd != null) OnDragEnd(aPosition);
					if (OnFingerUp != null) OnFingerUp(0, aPosition, Time.time - _DownTime);
					if (!_Dragging && OnFingerTap != null) OnFingerTap(0, aPosition, 1);
					if (!_Dragging && OnTap != null) OnTap(aPosition, 1);
					break;
			}
		};
	}

	/// <summary>
	/// Positions of the fingers currently down: the host's finger while it is down.
	/// </summary>
	public static readonly IList<Vector2> Touches = _Touches.AsReadOnly();

#pragma warning disable 0067 // no touch device: only the host's finger above raises any of these
	// finger: (finger index, position[, time or tap count])
	public static event Action<int, Vector2> OnFingerDown;
	public static event Action<int, Vector2, float> OnFingerUp;
	public static event Action<int, Vector2> OnFingerStationaryBegin;
	public static event Action<int, Vector2, float> OnFingerStationary;
	public static event Action<int, Vector2, float> OnFingerStationaryEnd;
	public static event Action<int, Vector2, int> OnFingerTap;

	// one finger: (position, start / delta / direction, velocity / tap count)
	public static event Action<Vector2, Vector2> OnDragBegin;
	public static event Action<Vector2, Vector2> OnDragMove;
	public static event Action<Vector2> OnDragEnd;
	public static event Action<Vector2> OnLongPress;
	public static event Action<Vector2, SwipeDirection, float> OnSwipe;
	public static event Action<Vector2, int> OnTap;

	// two fingers: (position 1, position 2[, delta])
	public static event Action<Vector2, Vector2> OnPinchBegin;
	public static event Action<Vector2, Vector2, float> OnPinchMove;
	public static event Action<Vector2, Vector2> OnPinchEnd;
	public static event Action<Vector2, Vector2> OnRotationBegin;
	public static event Action<Vector2, Vector2, float> OnRotationMove;
	public static event Action<Vector2, Vector2, float> OnRotationEnd;

	// two fingers moving together: same shapes as the one-finger gestures
	public static event Action<Vector2, Vector2> OnTwoFingerDragBegin;
	public static event Action<Vector2, Vector2> OnTwoFingerDragMove;
	public static event Action<Vector2> OnTwoFingerDragEnd;
	public static event Action<Vector2> OnTwoFingerLongPress;
	public static event Action<Vector2, SwipeDirection, float> OnTwoFingerSwipe;
	public static event Action<Vector2, int> OnTwoFingerTap;
#pragma warning restore 0067
}
