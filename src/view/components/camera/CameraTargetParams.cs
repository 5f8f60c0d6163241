/*
 * Holds per-target camera settings: initial distance and attitude, distance and pitch ranges, and
 * flags locking distance, yaw or pitch; the constructor sets every field, with all three locks
 * defaulting to false.
 */
using UnityEngine;

namespace alsanex.ralleria.view.components.camera
{
	public class CameraTargetParams : MonoBehaviour
	{
		public bool LockedDistance;
		public bool LockedYaw;
		public bool LockedPitch;

		public Vector3 InitialAltitude = new Vector3(0, 0, 0);
		public float InitialDistance = 3;

		public float MinDistance = .5f;
		public float MaxDistance = 10f;
		
		public float MinPitch = -20f;
		public float MaxPitch = 80f;

		public CameraTargetParams (float initDist, Vector3 initAlt, float minDist, float maxDist, float minPitch, float maxPitch, bool lockedDist = false, bool lockedYaw = false, bool lockedPitch = false)
		{
			InitialDistance = initDist;
			InitialAltitude = initAlt;
			MinDistance = minDist;
			MaxDistance = maxDist;
			MinPitch = minPitch;
			MaxPitch = maxPitch;
			LockedDistance = lockedDist;
			LockedYaw = lockedYaw;
			LockedPitch = lockedPitch;
		}
	}
}
