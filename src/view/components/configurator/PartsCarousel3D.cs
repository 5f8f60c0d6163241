/*
 * Lays out bike parts in a row along a horizontal direction turned by the orientation yaw, and
 * slides the whole carousel object so that the selected part rests where the carousel first stood.
 * Populate reparents the parts under this object and records their world positions. UpdatePosition
 * re-lays them when orientation, spacing or the UI offset change, and Update eases the carousel
 * toward a target position each frame. Swipes drag it and, on release, snap back or step the
 * selection by one, while Update reports a fading UI alpha and the selected part's viewport
 * position.
 */
using UnityEngine;
using System.Collections.Generic;
using alsanex.ralleria.utilities.input;

namespace alsanex.ralleria.view.components.configurator
{
	class PartsCarousel3D : BasePartsCarousel
	{
		/// <summary>
		/// Holds the first renderer found in the part's hierarchy and the part's world position at
		/// populate time, which UpdatePosition turns into an offset from the carousel.
		/// </summary>
		protected class BIKE_PART_3D : BasePartsCarousel.BASE_BIKE_PART
		{
			public Renderer renderer = null;
			public Vector3 initPos = Vector3.zero;
			
			public BIKE_PART_3D(GameObject _bikePart, Vector3 _initPos)
				:base(_bikePart)
			{
				this.initPos = _initPos;
			}
		}

		public float orientation = 0.0f;
		public float spacing = 0.7f;
		public float speed = 0.2f;
		public float swipeSensitivity = 0.5f;
		public float selectionSensitivity = 0.2f;
		public float uiAlphaSensitivity = 0.5f;
		public Vector2 swipeAreaMin = new Vector2(0.0f, 0.0f);
		public Vector2 swipeAreaMax = new Vector2(1.0f, 1.0f);
		public Vector3 centerOffsetForUI = new Vector3 (0.0f, 0.0f, 0.0f);
		
		/// <summary>
		/// Last applied layout values, compared in UpdatePosition so that parts are re-laid only
		/// when the public fields change.
		/// </summary>
		private float _spacing = 0.0f;
		private float _orientation = 0.0f;
		private float _offset = 0.0f;
		private Vector3 _centerOffsetForUI = Vector3.zero;
		private Vector3 _dir = Vector3.zero;
		private Vector3 _initialPosition = Vector3.zero;
		private Vector3 _startPosition = Vector3.zero;
		private Vector3 _targetPosition = Vector3.zero;
		private Rect _swipeArea = new Rect();
		/// <summary>
		/// Starts at -1, outside the clamped 0..1 range, so the first computed alpha is always
		/// reported.
		/// </summary>
		private float _oldUIAlpha = -1.0f;
		private Vector2 _oldScreenPos = new Vector2();
		private bool _swipeActive = false;
		
		public PartsCarousel3D()
		{
		}

		public override void Populate(List<GameObject> bikePartsBranch, int selected = 0, System.Object extraData = null)
		{
			base.Populate(bikePartsBranch, selected);
			
			_parts.Clear();
			foreach(GameObject bikePart in bikePartsBranch)
			{
				BIKE_PART_3D newBikePart = new BIKE_PART_3D(bikePart, bikePart.transform.position);

				Renderer renderer = FindRenderer(bikePart);
				if (renderer != null)
					newBikePart.renderer = renderer;
				
				bikePart.transform.SetParent(gameObject.transform);
				
				_parts.Add(newBikePart);
			}
			
			_initialPosition = gameObject.transform.position;
			
			_selected = (selected != -1) ? selected : 0;
			// NaN compares unequal to everything, so the following UpdatePosition cannot
			// early-return and always lays the parts out.
			_orientation = float.NaN;
			UpdatePosition();
			
			// With spacing 0.7, orientation 0 and selection 2, the target is the initial position
			// minus (1.4, 0, 0), which brings part 2 to where part 0 started.
			_targetPosition = _initialPosition-_dir*spacing*_selected;
		}
		
		protected void UpdatePosition()
		{
			if (orientation == _orientation &&
			    spacing == _spacing &&
			    centerOffsetForUI == _centerOffsetForUI)
				return;
			
			_orientation = orientation;
			_spacing = spacing;
			_centerOffsetForUI = centerOffsetForUI;
			// Yawing (1, 0, 0) by 90 degrees gives (0, 0, -1), so orientation picks the row
			// direction in the horizontal plane.
			_dir = Quaternion.Euler(0.0f, orientation, 0.0f) * new Vector3(1.0f, 0.0f, 0.0f);
			
			for(int i=0;i<_parts.Count;i++)
			{
				GameObject bikePart = ((BIKE_PART_3D)_parts[i]).bikePart;
				Vector3 initPos = ((BIKE_PART_3D)_parts[i]).initPos;
				Vector3 offset = initPos-gameObject.transform.position;
				
				bikePart.transform.localPosition = i*spacing*_dir + offset;
			}
			
			gameObject.transform.position = _initialPosition-_dir*spacing*_selected;
			
			// Converts the normalized min/max corners into a pixel rectangle against the current
			// screen size.
			_swipeArea = new Rect(swipeAreaMin.x*Screen.width, swipeAreaMin.y*Screen.height, (swipeAreaMax.x-swipeAreaMin.x)*Screen.width, (swipeAreaMax.y-swipeAreaMin.y)*Screen.height);
		}
		
		protected Renderer FindRenderer(GameObject aObject)
		{
			Renderer renderer = null;
			
			if (aObject != null)
			{
				renderer = aObject.GetComponent<Renderer>();
				
				if (renderer != null)
					return renderer;
					
				// Depth-first search that returns the first renderer found.
				foreach(Transform child in aObject.transform)
				{
					renderer = FindRenderer(child.gameObject);
			
					if (renderer != null)
						return renderer;
				}
			}
			
			return renderer;
		}

		protected override void HandleBeginSwipe(object aSender, MonoTouchEventArgs aTouch)
		{
			// A touch that starts outside the area is ignored until the swipe ends.
			_swipeActive = _swipeArea.Contains(aTouch.Position);
			if (_swipeActive)
			{
				base.HandleBeginSwipe(aSender, aTouch);
				
				_startPosition = gameObject.transform.position;
			}
		}

		protected override void HandleSwipe(object aSender, MonoTouchEventArgs aTouch)
		{
			if (!_swipeActive)
				return;
			
			base.HandleSwipe(aSender, aTouch);
			
			// Drag is measured against half the screen width, e.g. 250 px on a 1000 px screen with
			// sensitivity 0.5 and spacing 0.7 gives 0.5 × 0.35 = 0.175 units.
			_offset = (_diffSwipePosition.x/(Screen.width>>1))*(swipeSensitivity*spacing);
			
			if (_selected < 0 || _selected > _parts.Count-1)
				return;
			
			_targetPosition = _startPosition+_dir*_offset;
			
			gameObject.transform.position = _targetPosition;
		}

		protected override void HandleEndSwipe(object aSender, MonoTouchEventArgs aTouch)
		{
			if (!_swipeActive)
				return;
			_swipeActive = false;
			
			base.HandleEndSwipe(aSender, aTouch);
			
			if (_selected < 0 || _selected > _parts.Count-1)
				return;
			
			// With selectionSensitivity 0.2 and spacing 0.7, drags shorter than 0.14 units snap
			// back without changing the selection.
			if (Mathf.Abs(_offset) < selectionSensitivity*spacing)
			{
				_targetPosition = _startPosition;
			}
			else
			{
				if (Mathf.Sign(_offset) > 0.0f)
				{
					AdvanceLeft();
				}
				else
				{
					AdvanceRight();
				}
				
				_targetPosition = _initialPosition-_dir*spacing*_selected;
			}
		}

		public override void AdvanceLeft()
		{
			if (_selected > 0)
				_selected--;
			
			// Fires even when the selection is already at an end and did not change.
			if (OnSelectionChanged != null)
				OnSelectionChanged(_selected);
		}
		
		public override void AdvanceRight()
		{
			if (_selected < _parts.Count-1)
				_selected++;
			
			if (OnSelectionChanged != null)
				OnSelectionChanged(_selected);
		}

		public override int GetDisplayedSelected()
		{
			return Selected;
		}
		
		private Vector2 GetPositionForUI()
		{
			// Falls back to the viewport centre.
			if (_selected < 0 || _selected >= _parts.Count)
				return new Vector2(0.5f, 0.5f);

			Renderer renderer = ((BIKE_PART_3D)_parts[_selected]).renderer;
			
			if (renderer == null)
				return new Vector2(0.5f, 0.5f);
			
			// Adds the carousel's displacement from the selected part's resting position, then
			// normalizes by the camera's pixel size to 0..1.
			Vector3 pos = Camera.main.WorldToScreenPoint(renderer.bounds.center+_centerOffsetForUI+(gameObject.transform.position-_initialPosition+_dir*spacing*_selected));
			
			return new Vector2(pos.x/Camera.main.pixelWidth, pos.y/Camera.main.pixelHeight);
		}
		
		private void Update()
		{
			UpdatePosition();
			
			// A fixed lerp fraction per frame closes, e.g., 20% of the remaining gap each frame,
			// so the easing depends on frame rate.
			gameObject.transform.position = Vector3.Lerp(gameObject.transform.position, _targetPosition, speed);
			
			Vector3 targetPos = _initialPosition-_dir*spacing*_selected;
			
			if (OnUINeedsUpdate != null)
			{
				float dist = (targetPos-gameObject.transform.position).magnitude;
				
				// Alpha is 1 at rest and reaches 0 at uiAlphaSensitivity × spacing, e.g. 0.35
				// units; at 0.175 units it is 0.5.
				float newUIAlpha = Mathf.Clamp01(1.0f-(dist/(uiAlphaSensitivity*spacing)));

				if (newUIAlpha != _oldUIAlpha)
				{
					_oldUIAlpha = newUIAlpha;

					OnUINeedsUpdate(newUIAlpha);
				}
			}

			// Relocation is only sent while the UI is at least partly visible.
			if (OnUINeedsRelocation != null && _oldUIAlpha > 0.0f)
			{
				Vector2 pos = GetPositionForUI();
				
				if (pos != _oldScreenPos)
				{
					_oldScreenPos = pos;
					
					OnUINeedsRelocation(pos);
				}
			}
		}
	}
}
