/*
 * Orbits the camera around a focus point from drag and pinch input and reports taps as selections.
 * Drag handlers change yaw x and pitch y and set needsInputUpdate; LateUpdate then clamps them
 * into targetRotation, eases currentRotation, currentDistance and currentCameraPosition toward
 * their targets, places the camera and aims it with LookAt. Pinch handlers store a per-event delta
 * that LateUpdate averages into distance. Move and end handlers are attached only when a gesture
 * begins and removed when it ends. SetCameraTarget replaces angles, zoom and limits from a
 * Hashtable.
 */
using alsanex.ralleria.view.components;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using alsanex.ralleria.utilities.input;
using alsanex.ralleria.utilities.math;
using alsanex.ralleria.utilities;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.parsers;

namespace alsanex.ralleria.view.components.camera
{
	public class CameraMotionController : MonoBehaviour {

		public delegate void OnSelectDelegate(Vector2 position);
		public delegate void OnInteractType();

		// default to platform
		public InputMode InputMode = InputMode.Mouse;

		// angles
		public float x = 0.0f;
		public float y = 0.0f;
		public float z = 0.0f;

		/// <summary>
		/// A range from 0 or below to 360 or above makes ClampAngle leave yaw unbounded.
		/// </summary>
		public Vector2 rotXLimits = new Vector2 (0.0f, 360.0f); // 0 to 360
		public Vector2 rotYLimits = new Vector2 (-5.0f, 90.0f); // -5 to 90 to prevent showing floor
		public Vector2 zoomLimits = new Vector2 (2.5f, 5.0f);
		public Vector2 zoomRange = new Vector2 (1.3f, 5.0f); // t-axis / zoom at which closeup shift starts
		public float distance = 4.0f;
		public Vector3 cameraPosition = new Vector3 (0, 0, 0);

		// dev params
		public bool liveUpdate = false;
		public bool resetLimits = false;

		// smoothing parameters
		private float updateSpeed		= 0.4f;
		/// <summary>
		/// Smoothed distance used for placement; outside pinching it closes updateSpeed (0.4) of
		/// the gap each frame, e.g. 4 toward 3 gives 3.6.
		/// </summary>
		private float currentDistance 	= 4;

		private Vector3 currentCameraPosition = new Vector3 (0, 0, 0);

		// the targets
		private Quaternion targetRotation;
		private Quaternion currentRotation;
		/// <summary>
		/// Set by drags so the next LateUpdate rebuilds targetRotation from x and y.
		/// </summary>
		private bool needsInputUpdate	= false;
		private Vector3 targetAtt = new Vector3 (0,0,0);

		/// <summary>
		/// Set from SetCameraTarget data; when true, LateUpdate reaches its targets in one frame
		/// and pinch zoom is ignored.
		/// </summary>
		private bool isLockedMode;

		// pinch speed
		private float pinchDelta = 0.0f;
		/// <summary>
		/// Smooths pinch zoom over recent frames and is cleared at each pinch start.
		/// </summary>
		private FloatAverage pinchSpeedAverage = new FloatAverage(5, 1.0f);

		// input state machine
		private enum TouchState
		{
			Idle,
			Zooming,
			Dragging
		}
		private TouchState touchState = TouchState.Idle;

		// disable rotation when interacting with ui items
		private Dictionary<string, GameObject> _excludeInputAreas = new Dictionary<string, GameObject>();

		private bool ignoreInput = false;

		public OnSelectDelegate OnSelect;
		public OnInteractType OnRotate;
		public OnInteractType OnZoom;

		public ArrayList CurrentPartTypes;

		/// <summary>
		/// Frame countdown set from outside; while above zero, taps do not select, and Update
		/// lowers it by one per frame.
		/// </summary>
		public float postponeSelect = 0;

		#region lifecycle
		public void Awake() {
			// On PC the inspector's InputMode is used; any other platform forces touch.
			if(Platform.GetPlatform() == Platform.PC) {
				InputController.Instance.SetInputMode(InputMode);
			} else {
				InputController.Instance.SetInputMode(InputMode.Touch);
			}
		}

		public void Update() {
			if(postponeSelect > 0) {
				postponeSelect--;
			}
		}

		protected void OnEnable() {
			// Only gesture starts and taps are subscribed here; per-gesture handlers are added
			// when a gesture begins.
			InputController.Instance.BeginPinch 	+= HandleBeginPinch;
			InputController.Instance.BeginDrag 		+= HandleBeginDrag;
			InputController.Instance.Tap			+= HandleTap;
		}

		protected void OnDisable() {
			// Removes every handler, including ones left attached by a gesture still in progress.
			InputController.Instance.BeginPinch 	-= HandleBeginPinch;
			InputController.Instance.Pinch 			-= HandlePinch;
			InputController.Instance.EndPinch 		-= HandleEndPinch;
			InputController.Instance.Drag 			-= HandleDrag;
			InputController.Instance.EndDrag 		-= HandleEndDrag;
			InputController.Instance.BeginDrag 		-= HandleBeginDrag;
			InputController.Instance.Tap 			-= HandleTap;
		}
		#endregion

		void Start () {
			x 			= transform.eulerAngles.y;
			// Pitch starts mid-range, e.g. -5..90 gives 42.5, and distance mid-zoom, e.g. 2.5..5
			// gives 3.75.
			y 			= rotYLimits.x + (rotYLimits.y-rotYLimits.x)*0.5f;
			z 			= 0.0f;
			distance 	= (zoomLimits.x + zoomLimits.y) * 0.5f;

			liveUpdate = false;
			
			// Make the rigid body not change rotation
			if( rigidbody )
			{
				rigidbody.freezeRotation = true;
			}
		}
		
		void LateUpdate () {

			if(needsInputUpdate || liveUpdate){
				UpdateCameraOrientation();
				needsInputUpdate = false;
			}
			if(liveUpdate){
				if(Input.GetKeyDown(KeyCode.Space)){
					
					// With liveUpdate on, Space logs the current pose as JSON, with each limit
					// pair set to the current value.
					Hashtable root = new Hashtable();
					Hashtable camdata = new Hashtable();
					camdata["position"] = new ArrayList{currentCameraPosition.x, currentCameraPosition.y, currentCameraPosition.z};
					camdata["attitude"] = new ArrayList{x, y, z};
					camdata["rotXLimits"] = new ArrayList{x, x};
					camdata["rotYLimits"] = new ArrayList{y, y};
					camdata["zoom"] = distance;
					camdata["zoomLimits"] = new ArrayList{distance, distance};
					camdata["locked"] = false;
					root["data"] = camdata;
					root["views"] = new ArrayList();
					// A single part type goes under partTypes and several under categoryTypes; the
					// other key gets an empty list.
					root["partTypes"] = (CurrentPartTypes != null && CurrentPartTypes.Count == 1? CurrentPartTypes : new ArrayList());
					root["categoryTypes"] = (CurrentPartTypes != null && CurrentPartTypes.Count > 1? CurrentPartTypes : new ArrayList());
					root["default"] = false;
					string json = MiniJSON.jsonEncode(root);
					Logger.Log(json);
				}
				if(resetLimits){
					rotXLimits = new Vector2(-1, 360);
					rotYLimits = new Vector2(-1, 90);
					zoomLimits = new Vector2(0.5f, 10.0f);
					resetLimits = false;
				}
			}

			// Locked mode uses 1, so the slerp and lerps below land on their targets in the same
			// frame.
			float delta = isLockedMode ? 1.0f : updateSpeed;
			if(touchState == TouchState.Zooming && !isLockedMode) {
				pinchSpeedAverage.Add(pinchDelta);
				pinchDelta = 0;
				// While pinching, distance follows the averaged delta directly and currentDistance
				// copies it without easing, e.g. 4 minus 0.2 gives 3.8, kept inside zoomLimits.
				currentDistance = distance = Mathf.Clamp(distance - pinchSpeedAverage.Value, zoomLimits.x, zoomLimits.y);
			} else {
				currentDistance += (distance-currentDistance) * delta;
			}
			currentRotation = Quaternion.Slerp(currentRotation, targetRotation, delta);

			currentCameraPosition = Vector3.Lerp(currentCameraPosition, cameraPosition, delta);

			// camera position
			Vector3 position = currentRotation * new Vector3(0, 0, -currentDistance) + currentCameraPosition;

			// camera offset
			float offset = 0;
			// The closeup shift applies only when the focus point has no horizontal offset.
			if(cameraPosition.x == 0 && cameraPosition.z == 0) {
				// t is 1 at or inside zoomRange.x and 0 at or beyond zoomRange.y; with 1.3..5 and
				// currentDistance 3.15, t is 0.5 and position.x grows by 12.5%.
				float t = Mathf.Clamp(1-(currentDistance-zoomRange.x)/(zoomRange.y-zoomRange.x), 0.0f, 1.0f);
				position.x *= 1 + 0.25f * t;

				// calculate the attenuation based on the pitch, used to scale the aim target a bit along the x axis, so preview is more visible
				float attenPitch = currentRotation.eulerAngles.x;
				// Euler angles come back in 0..360; pitches above 270 become negative, e.g. 350
				// becomes -10, so the clamp below treats them as under 20.
				if(attenPitch > 270) {
					attenPitch -= 360;
				}
				float attenYaw = currentRotation.eulerAngles.y;
				// The sideways aim shift is the x of a 0.75 backward vector turned by yaw, full at
				// pitch 20 or lower and fading to zero at 80.
				offset = (Quaternion.Euler(0, attenYaw, 0) * new Vector3(0, 0, -0.75f)).x * (1.0f-Mathf.Clamp((attenPitch - 20)/60, 0.0f, 1.0f));

				// scale with zoom level
				offset *= t;
			}
			// camera target
			Vector3 aimTarget = new Vector3(offset, 0, 0) + currentCameraPosition;

			transform.position = position;
			transform.LookAt(aimTarget);
		}
		
		#region angle functions

		private void UpdateCameraOrientation(bool interpolate = true)
		{	
			// Yaw goes through ClampAngle so full-circle limits leave it free; pitch always gets a
			// plain clamp.
			x = ClampAngle (x, rotXLimits.x, rotXLimits.y);
			y = Mathf.Clamp(y, rotYLimits.x, rotYLimits.y);	
			// z acts as a zoom offset taken off distance once in CopyParams; here distance is clamped to zoomLimits.
			distance = Mathf.Clamp(distance, zoomLimits.x, zoomLimits.y);
			// Set camera rotation
			Quaternion targetRotation = Quaternion.Euler(y, x, 0);
			
			// Interpolate
			if(!interpolate)
			{
				// Without interpolation the camera jumps at once instead of being eased by
				// LateUpdate.
				currentRotation = targetRotation;
			}
			
			this.targetRotation = targetRotation;
		}

		public void SetCameraTarget(Hashtable aTarget)
		{
			if(aTarget != null)
			{
				CopyParams(aTarget);
				UpdateCameraOrientation();
				needsInputUpdate = false;
			}
		}

		public void SetIgnoreInput(bool value) {
			ignoreInput = value;
		}

		private void CopyParams(Hashtable data)
		{
			// Each key must be present with the cast type; the zoom has the attitude's z
			// subtracted, e.g. Zoom 4 and z 0.5 give distance 3.5.
			isLockedMode = (bool)data["IsLocked"];
			cameraPosition = (Vector3)data["CameraPosition"];
			targetAtt = (Vector3)data["Attitude"];
			x = targetAtt.x;
			y = targetAtt.y;
			z = targetAtt.z;
			distance = (float)data["Zoom"] - z;
			rotXLimits = (Vector2)data["RotXLimits"];
			rotYLimits = (Vector2)data["RotYLimits"];
			zoomLimits = (Vector2)data["ZoomLimits"];
		}
		
		// Clamp angle between the given values
		public static float ClampAngle (float angle, float min, float max) 
		{
			// Limits spanning the whole circle return the angle unchanged, so yaw can grow past
			// 360 from drags.
			if(min <= 0f && max >= 360f){
				return angle;
			}
			if (angle < min) {
				angle = min;
			}
			if (angle > max) {
				angle = max;
			}
			return angle;
		}
		#endregion

		#region input handling
		private void HandleBeginPinch(object aSender, MultiTouchEventArgs aTouch)
		{
			aTouch.Use ();
			// Resets so a new pinch starts without leftover zoom speed.
			pinchDelta = 0;
			pinchSpeedAverage.Clear();
			touchState = TouchState.Zooming;
			InputController.Instance.Pinch.Add(HandlePinch, 1);
			InputController.Instance.EndPinch.Add(HandleEndPinch, 1);
		}
		
		private void HandlePinch(object aSender, MultiTouchEventArgs aTouch)
		{	
			if(ignoreInput) {
				return;
			}
			
			aTouch.Use();

			float scale = 0.01f;
			// Only the latest delta is kept until LateUpdate consumes it, e.g. 20 becomes 0.2.
			pinchDelta = aTouch.Delta * scale;
			
			if(OnZoom != null) {
				OnZoom();
			}
		}
		
		private void HandleEndPinch(object aSender, MultiTouchEventArgs aTouch)
		{
			aTouch.Use ();
			InputController.Instance.Pinch 		-= HandlePinch;
			InputController.Instance.EndPinch 	-= HandleEndPinch;
			touchState = TouchState.Idle;
		}
		
		private void HandleTap(object aSender, MonoTouchEventArgs aTouch)
		{
			// Taps over excluded areas, during the countdown, while input is ignored or with no
			// listener are dropped; only then is the event consumed.
			if(IsInExcludeInputAreas(aTouch.Position) || postponeSelect > 0 || ignoreInput || OnSelect == null) {
				return;
			}
			
			aTouch.Use();
			OnSelect(aTouch.Position);
		}
		
		private void HandleBeginDrag(object aSender, MonoTouchEventArgs aTouch)
		{
			// Drags starting over an excluded area neither rotate nor attach move handlers.
			if(IsInExcludeInputAreas(aTouch.Position)) {
				return;
			}
			
			aTouch.Use ();
			touchState = TouchState.Dragging;
			InputController.Instance.Drag.Add(HandleDrag, 1);
			InputController.Instance.EndDrag.Add(HandleEndDrag, 1);
		}
		
		private void HandleDrag(object aSender, MonoTouchEventArgs aTouch)
		{
			if(ignoreInput) {
				return;
			}
			
			aTouch.Use();
			// Yaw speed scales with zoom: a delta of 10 at currentDistance 5 with zoomRange.y 5
			// turns 5 degrees, at 2.5 only 2.5; deltas are capped at 60.
			x += Mathf.Clamp(aTouch.Delta.x, -60f, 60f) * (.5f * (currentDistance / zoomRange.y));
			// Pitch moves a quarter of the vertical delta, e.g. -2.5 for 10, and is clamped later
			// in UpdateCameraOrientation.
			y -= Mathf.Clamp(aTouch.Delta.y, -60f, 60f) * 0.25f;
			needsInputUpdate = true;
			if(OnRotate != null) {
				OnRotate();
			}
		}
		
		private void HandleEndDrag(object aSender, MonoTouchEventArgs aTouch)
		{
			aTouch.Use ();
			InputController.Instance.Drag 	-= HandleDrag;
			InputController.Instance.EndDrag 	-= HandleEndDrag;
			touchState = TouchState.Idle;
		}
		#endregion

		#region interaction area exclusion functions
		public void AddExcludeInputArea(string name, GameObject gameObject){
			// Adding an existing name replaces its object.
			if(_excludeInputAreas.ContainsKey(name)){
				_excludeInputAreas.Remove(name);
			}
			_excludeInputAreas.Add(name, gameObject);
		}
		public void RemoveExcludeInputArea(string name){
			if(_excludeInputAreas.ContainsKey(name)){
				_excludeInputAreas.Remove(name);
			}
		}
		public bool IsInExcludeInputAreas(Vector2 point){
			foreach(KeyValuePair<string, GameObject> entry in _excludeInputAreas) {
				RectTransform rect = entry.Value.transform as RectTransform;
				// A null camera tests the point in screen space; each area's transform is taken as
				// a RectTransform.
				if(RectTransformUtility.RectangleContainsScreenPoint(rect, point, null)) {
					return true;
				}
			}
			return false;
		}
		public void RemoveAllExcludeInputAreas(){
			_excludeInputAreas.Clear();
		}
		#endregion
	}
}
