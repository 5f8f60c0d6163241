/*
 * Base for carousels of bike parts: it keeps the part list and selected index and declares
 * selection, update and relocation callbacks. Swipes go through InputController: enabling
 * subscribes to drag start and touches, a drag start adds the drag and drag-end handlers and
 * records the start point, each drag updates the offset from it, and the drag end removes those
 * handlers. Every handler marks its event as used.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.view.components.configurator;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.controller.commands;
using alsanex.ralleria.model.param;
using alsanex.ralleria.application;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.input;

namespace alsanex.ralleria.view.components.configurator
{		
	abstract class BasePartsCarousel : MonoBehaviour
	{
		public delegate void OnSelectionChangedType(int index);
		public OnSelectionChangedType OnSelectionChanged;
		
		public delegate void OnUINeedsUpdateType(float value);
		public OnUINeedsUpdateType OnUINeedsUpdate;
		
		public delegate void OnUINeedsRelocationType(Vector2 screenPosition);
		public OnUINeedsRelocationType OnUINeedsRelocation;
		
		public abstract void AdvanceLeft();
		public abstract void AdvanceRight();
		
		protected List<GameObject>	_bikePartsBranch;
		
		protected	int				_selected = -1;
		
		protected	ArrayList		_parts = new ArrayList();
		
		public int					Selected
			{get {return _selected;}}
		
		public int					PartCount
			{get {return _parts.Count;}}
			
		/// <summary>
		/// Requires Selected to be a valid index into _parts; at the initial -1 the ArrayList
		/// indexer throws.
		/// </summary>
		public GameObject			SelectedBikePart
		{
			get {return ( (BASE_BIKE_PART) _parts[_selected] ).bikePart;}
		}
		
		public abstract int			GetDisplayedSelected();

		protected class BASE_BIKE_PART
		{
			public GameObject	bikePart;
			
			public BASE_BIKE_PART(GameObject _bikePart)
			{
				bikePart = _bikePart;
			}
		}
		
		protected Vector2			_startSwipePosition = Vector2.zero;
		protected Vector2			_currentSwipePosition = Vector2.zero;
		/// <summary>
		/// Current drag point minus the start point, e.g. start (100, 200) and current (40, 210)
		/// give (-60, 10).
		/// </summary>
		protected Vector2			_diffSwipePosition = Vector2.zero;
		 
		
			
		protected virtual void OnEnable()
		{
			InputController.Instance.BeginDrag		+= HandleBeginSwipe;
			InputController.Instance.BeginTouch		+= HandleBeginTouch;
			InputController.Instance.EndTouch		+= HandleEndTouch;
		}

		/// <summary>
		/// Also removes the drag handlers, so a swipe still in progress when the component is
		/// disabled leaves none attached.
		/// </summary>
		protected virtual void OnDisable()
		{
			InputController.Instance.BeginDrag		-= HandleBeginSwipe;
			InputController.Instance.Drag			-= HandleSwipe;
			InputController.Instance.EndDrag		-= HandleEndSwipe;
			InputController.Instance.BeginTouch 	-= HandleBeginTouch;
			InputController.Instance.EndTouch		-= HandleEndTouch;
		}
		
		// Touch Handlers
		protected virtual void HandleBeginTouch(object aSender, MonoTouchEventArgs aTouch)
		{
			aTouch.Use();
		}
		
		protected virtual void HandleEndTouch(object aSender, MonoTouchEventArgs aTouch)
		{
			aTouch.Use();
		}
		
		protected virtual void HandleBeginSwipe(object aSender, MonoTouchEventArgs aTouch)
		{	
			aTouch.Use();
			
			InputController.Instance.Drag.Add(HandleSwipe, 1);
			InputController.Instance.EndDrag.Add(HandleEndSwipe, 1);
			
			_startSwipePosition = aTouch.Position;
		}
		
		protected virtual void HandleSwipe(object aSender, MonoTouchEventArgs aTouch)
		{	
			aTouch.Use();
			
			_currentSwipePosition = new Vector2(aTouch.Position.x, aTouch.Position.y);
			_diffSwipePosition = _currentSwipePosition - _startSwipePosition;
		}
		
		protected virtual void HandleEndSwipe(object aSender, MonoTouchEventArgs aTouch)
		{
			aTouch.Use();	
	
			InputController.Instance.Drag -= HandleSwipe;
			InputController.Instance.EndDrag -= HandleEndSwipe;
		}

		/// <summary>
		/// The base keeps only the branch list; selected and extraData are left to overriding
		/// classes.
		/// </summary>
		public virtual void Populate(List<GameObject> bikePartsBranch, int selected, object extraData = null)
		{
				
			_bikePartsBranch = bikePartsBranch;
		}
		
		/// <summary>
		/// Empties the part list and drops the branch reference without destroying any GameObject.
		/// </summary>
		public virtual void Cleanup()
		{
			_parts.Clear();
			
			if (_bikePartsBranch != null)
			{
				_bikePartsBranch = null;
			}
		}
	}
}
