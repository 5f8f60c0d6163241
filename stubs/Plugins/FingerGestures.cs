// Stand-in for the FingerGestures plug-in's static FingerGestures class: the move threshold, the
// list of touches it tracks, and the finger and gesture events the app subscribes to. There is no
// touch device here: only the host's touch command (Host.FingerTap) raises a one-finger tap (finger
// down, up, tap); no touch stays tracked.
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

	static FingerGestures()
	{
		Host.FingerTap = aPosition =>
		{
			if (OnFingerDown != null) OnFingerDown(0, aPosition);
			if (OnFingerUp != null) OnFingerUp(0, aPosition, 0.1f);
			if (OnFingerTap != null) OnFingerTap(0, aPosition, 1);
			if (OnTap != null) OnTap(aPosition, 1);
		};
	}

	/// <summary>
	/// Positions of the fingers currently down: none, with no touch device.
	/// </summary>
	public static readonly IList<Vector2> Touches = new List<Vector2>().AsReadOnly();

#pragma warning disable 0067 // no touch device: only the tap above raises any of these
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
