/*
 * Bundles a camera pose, its rotation and zoom limits, a lock flag and carousel layout values,
 * exchanged between presets and the camera controller.
 */
using UnityEngine;

namespace alsanex.ralleria.model.vo
{
	public class CameraTargetVO
	{
		/// <summary>
		/// Carousel settings; they change only when a preset has a carousel block, otherwise these
		/// initialisers apply.
		/// </summary>
		public float orientation = 0;
		public float spacing = 0.7f;
		public Vector2 swipeAreaMin = new Vector2(0, 0);
		public Vector2 swipeAreaMax = new Vector2(1, 1);
		public Vector3 centerOffset = new Vector3(0, 0, 0);

		public CameraTargetVO()
		{
			CameraPosition 	= new Vector3();
			Attitude 		= new Vector3();
			Zoom 			= 0.0f;
			Fov 			= 38.7f;
			RotXLimits 		= new Vector2();
			RotYLimits 		= new Vector2();
			ZoomLimits 		= new Vector2();
			IsLocked 		= false;
		}

		/// <summary>
		/// Leaves Fov at 0 and the carousel fields at their initialisers.
		/// </summary>
		public CameraTargetVO(Vector3 cameraPosition, Vector3 att, float zoom, Vector2 rotXLimits, Vector2 rotYLimits, Vector2 zoomLimits, bool isLocked = false)
		{
			CameraPosition 	= cameraPosition;
			Attitude 		= att;
			Zoom 			= zoom;
			RotXLimits 		= rotXLimits;
			RotYLimits 		= rotYLimits;
			ZoomLimits 		= zoomLimits;
			IsLocked 		= isLocked;
		}

		public Vector3 CameraPosition { get; set; }
		public Vector3 Attitude { get; set; }
		public float Zoom { get; set; }
		public float Fov { get; set; }
		public Vector2 ZoomLimits { get; set; }
		public Vector2 RotXLimits { get; set; }
		public Vector2 RotYLimits { get; set; }
		public bool IsLocked { get; set; }

		/// <summary>
		/// Builds an independent copy. The Unity vectors are structs and are copied by value, and
		/// the object initialiser restores Fov and the carousel fields that the seven-argument
		/// constructor leaves at their defaults.
		/// </summary>
		public CameraTargetVO Clone()
		{
			return new CameraTargetVO (CameraPosition, Attitude, Zoom, RotXLimits, RotYLimits, ZoomLimits, IsLocked)
			{
				Fov = Fov,
				orientation = orientation,
				spacing = spacing,
				swipeAreaMin = swipeAreaMin,
				swipeAreaMax = swipeAreaMax,
				centerOffset = centerOffset
			};
		}
	}
}
