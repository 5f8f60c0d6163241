/*
 * Shows a row of 3D bike models as a horizontally sliding carousel driven by touch input. Populate
 * places one slot per bike code along the spacing vector read from the "Distancer" child in Awake,
 * and Update eases the carousel toward a target position that swipes and selection changes set. A
 * long enough swipe commits a neighbouring bike, wrapping at both ends. When the carousel nears
 * that slot, Update freezes movement and input and raises OnRequestModel. The freeze lasts until
 * SetCurrentModel receives a model whose name matches a bike code. Taps on the current model raise
 * OnModelClicked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.input;
using alsanex.ralleria.model.vo;

namespace alsanex.ralleria.view.components.configurator
{
    public class BikesCarousel : MonoBehaviour
    {
        public delegate void OnSelectionChagedType();
        public delegate void OnUINeedsUpdateType(float value);
        public delegate void OnModelLoadRequestType(string model);
        public delegate void OnModelClickedType();
        public delegate void OnModelMovementStoppedType();

        /// <summary>
        /// Raised when a different bike becomes the selection, either by a committed swipe or by
        /// SetCurrentModel with aInitPosition set.
        /// </summary>
        public OnSelectionChagedType OnSelectionChanged;
        /// <summary>
        /// Receives a 0..1 value on each frame Update runs: 1 when the carousel sits on the
        /// selected slot, falling to 0 as it moves away.
        /// </summary>
        public OnUINeedsUpdateType OnUINeedsUpdate;

        /************************************************************************************/
        // Subscribe to this event to handle actual loading of 3D bike models
        // Reason: The model database (individual asset files) is handled outside of this class
        public OnModelLoadRequestType OnRequestModel;
        /// <summary>
        /// Raised by HandleEndTouch when a tap hits the current model or one of its children; a
        /// touch with drag movement in between is not a tap.
        /// </summary>
        public OnModelClickedType OnModelClicked;
        /// <summary>
        /// Raised the first frame the carousel's x comes within 0.0003 of its target while the
        /// trigger flag is armed.
        /// </summary>
        public OnModelMovementStoppedType OnModelMovementStopped;
        /************************************************************************************/

        public float ChangeSelectionLimit = 0.2f;   // How fast a finger needs to move to change selection (percentage from screen width)
        /// <summary>
        /// Fraction of the remaining distance covered per frame by the Lerp in Update; 0.3 closes
        /// 30% of the gap each frame.
        /// </summary>
        public float Speed = 0.3f;
        /// <summary>
        /// Scales the fade distance: the fade value reaches 0 at AlphaSpeed times the length of one
        /// bike spacing away from the selected slot.
        /// </summary>
        public float AlphaSpeed = 0.1f;
        /// <summary>
        /// Spacing between neighbouring bikes, taken from the "Distancer" child's local position;
        /// it stays zero if that child is missing, which puts every slot at the same place.
        /// </summary>
        private Vector3 _bikeOffset = Vector3.zero;
        /// <summary>
        /// While set, Update, HandleBeginSwipe and both touch handlers return early; it is set just
        /// before a load request and cleared only by SetCurrentModel.
        /// </summary>
        private bool _waitForLoadedBike = false;
        /// <summary>
        /// Index of the bike whose load is pending until the carousel reaches it, or -1 when none.
        /// </summary>
        private int _indexToLoad = -1;
        /// <summary>
        /// Starts armed and is re-armed by ChangeSelection; Update clears it after firing, so the
        /// movement-stopped event fires once per change.
        /// </summary>
        private bool _triggerMovementStoppedEvent = true;
        /// <summary>
        /// True between a touch start and its end unless a drag update came in, so only taps are
        /// tested as clicks.
        /// </summary>
        private bool _touchStarted = false;
        private GameObject _currentModel;

        protected int _selected;
        /// <summary>
        /// Setting this also retargets the carousel to the matching slot; out-of-range values are
        /// stored but leave the target unchanged.
        /// </summary>
        public int Selected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                SetSelection(_selected);
            }
        }

        protected Vector2 _startSwipePosition = Vector2.zero;
        protected Vector2 _currentSwipePosition = Vector2.zero;
        protected Vector2 _diffSwipePosition = Vector2.zero;

        /// <summary>
        /// One entry per bike: its list index, its model code (compared with loaded GameObject
        /// names) and its local offset inside the carousel.
        /// </summary>
        class BIKE_DATA
        {
            public int ID;
            public string model;
            public Vector3 relPosition = Vector3.zero;
        }

        List<BIKE_DATA> _bikes = new List<BIKE_DATA>();
        /// <summary>
        /// World position at Awake; slot targets are measured from here, so the selected bike's
        /// slot lines up with it.
        /// </summary>
        Vector3 _startupPosition = Vector3.zero;
        /// <summary>
        /// Carousel position when the current swipe began, the base that drag offsets are added to.
        /// </summary>
        Vector3 _startPosition = Vector3.zero;
        /// <summary>
        /// Position the carousel eases toward in Update.
        /// </summary>
        Vector3 _targetPosition = Vector3.zero;

        void Awake()
        {
            Transform meToFind = transform.Find("Distancer");
            GameObject meObj = meToFind != null ? meToFind.gameObject : null;

            if(meObj != null)
            {
                _bikeOffset = meObj.transform.localPosition;
            }

            _startupPosition = transform.position;
        }

        public void Populate(List<ModelVO> bikes)
        {
            // Appends to any existing entries; with spacing d, bike i lies at i·d, e.g. the third
            // bike at 2·d.
            for (int i = 0; i < bikes.Count; ++i)
            {
                BIKE_DATA data = new BIKE_DATA();

                data.ID = i;
                data.model = bikes[i].Code;
                // We assume all bikes are horizontally aligned
                data.relPosition = (float)i * _bikeOffset;

                _bikes.Add(data);
            }
        }

        public void SetCurrentModel(GameObject aModel, bool aInitPosition = false)
        {
            // Stored even when no bike code matches the name; in that case nothing else changes
            // and a pending freeze stays in force.
            _currentModel = aModel;

            foreach (BIKE_DATA data in _bikes)
            {
                // Bikes are matched by comparing the GameObject name with the bike code, so a
                // loaded model must carry its code as its name.
                if (data.model == aModel.name)
                {
                    _selected = data.ID;

                    // Parenting the model under the carousel makes it follow the carousel's eased
                    // position.
                    aModel.transform.parent = this.transform;
                    aModel.transform.localPosition = data.relPosition;
                    aModel.transform.localRotation = Quaternion.Euler(0f, 0f, 0f);
                    aModel.SetActive(true);

                    SetSelection(_selected);

                    // With aInitPosition the carousel jumps straight to the slot instead of easing
                    // there.
                    if(aInitPosition)
                    {
                        transform.position = _targetPosition;

                        // Inform listeners that a new model is displayed
                        if (OnSelectionChanged != null)
                            OnSelectionChanged();
                    }

                    // Clearing both fields ends the freeze set in Update, re-enabling touch input
                    // and movement.
                    _indexToLoad = -1;
                    _waitForLoadedBike = false;

                    break;
                }
            }
        }

        // Note: serial HD model loading is assumed - hence the _waitForLoadedBike flag
        private void LoadModel(int index)
        {
            // Raises OnRequestModel with the bike's code and ignores indexes outside the list. The
            // freeze set before this call ends only when SetCurrentModel later gets a matching
            // model.
            if (index < 0 || index >= _bikes.Count)
                return;

            // See notes on the _OnRequestModel event
            if (OnRequestModel != null)
                OnRequestModel(_bikes[index].model);
        }

        public virtual void OnEnable()
        {
            // Unsubscribing first keeps repeated enables from binding the handlers twice; it also
            // drops drag handlers left bound by an unfinished swipe.
            OnDisable();
            // Bind
            InputController.Instance.BeginDrag += this.HandleBeginSwipe;
            InputController.Instance.BeginTouch += this.HandleBeginTouch;
            InputController.Instance.EndTouch += this.HandleEndTouch;
        }

        protected virtual void OnDisable()
        {
            // Unbind (Safe)
            InputController.Instance.BeginDrag -= this.HandleBeginSwipe;
            InputController.Instance.Drag -= this.HandleSwipe;
            InputController.Instance.EndDrag -= this.HandleEndSwipe;
            InputController.Instance.BeginTouch -= this.HandleBeginTouch;
            InputController.Instance.EndTouch -= this.HandleEndTouch;
        }

        #region SWIPE_HANDLERS
        /***********************************************************/
        protected virtual void HandleBeginSwipe(object aSender, MonoTouchEventArgs aTouch)
        {
            // Drag and EndDrag are bound only for the duration of a swipe, and the carousel's
            // current position is recorded as the base for drag offsets.
            if (_waitForLoadedBike)
                return;

            aTouch.Use();
            InputController.Instance.Drag.Add(this.HandleSwipe, 1);
            InputController.Instance.EndDrag.Add(this.HandleEndSwipe, 1);
            _startSwipePosition = aTouch.Position;

            _startPosition = transform.position;
        }
        /***********************************************************/
        protected virtual void HandleSwipe(object aSender, MonoTouchEventArgs aTouch)
        {
            aTouch.Use();

            // Any drag movement turns the current touch into a swipe, so HandleEndTouch won't
            // treat it as a tap.
            _touchStarted = false;

            // Get swipe delta
            _currentSwipePosition = new Vector2(aTouch.Position.x, aTouch.Position.y);
            _diffSwipePosition = _currentSwipePosition - _startSwipePosition;

            // Moves half a spacing per screen width of finger travel, with direction from the x
            // sign; e.g. 200 px on a 1000 px screen gives 0.2 × 0.5 = 0.1 spacings. The length
            // includes vertical travel.
            Vector3 offset = (_diffSwipePosition.magnitude / Screen.width) * (_bikeOffset * 0.5f) * Mathf.Sign(_diffSwipePosition.x);
            _targetPosition = _startPosition + offset;
        }
        /***********************************************************/
        protected virtual void HandleEndSwipe(object aSender, MonoTouchEventArgs aTouch)
        {
            aTouch.Use();

            InputController.Instance.Drag -= this.HandleSwipe;
            InputController.Instance.EndDrag -= this.HandleEndSwipe;


            _currentSwipePosition = new Vector2(aTouch.Position.x, aTouch.Position.y);
            _diffSwipePosition = _currentSwipePosition - _startSwipePosition;

            // With the default limit 0.2, a swipe of at least a fifth of screen width commits. A
            // rightward swipe selects the previous bike and any other the next, including zero x,
            // since Mathf.Sign(0) is 1. Shorter swipes snap back to the current slot.
            if ((_diffSwipePosition.magnitude / Screen.width) >= ChangeSelectionLimit)
                ChangeSelection((int)(Mathf.Sign(_diffSwipePosition.x) > 0 ? -1 : 1));
            else
                SetSelection(_selected);
        }
        #endregion SWIPE_HANDLERS

        #region TOUCH_HANDLERS
        /***********************************************************/
        protected virtual void HandleBeginTouch(object aSender, MonoTouchEventArgs aTouch)
        {
            if (_waitForLoadedBike)
                return;
            aTouch.Use();
            _touchStarted = true;
        }
        /***********************************************************/
        protected virtual void HandleEndTouch(object aSender, MonoTouchEventArgs aTouch)
        {
            if (_waitForLoadedBike)
                return;

            aTouch.Use();
            // Only a tap that never became a drag, with a current model set, is tested against the
            // scene.
            if (_touchStarted && _currentModel != null)
            {
                // Test if we've clicked on the model
                Ray ray = Camera.main.ScreenPointToRay(aTouch.Position);
                RaycastHit hit;
                if (Physics.Raycast(ray, out hit))
                {
                    bool hitBike = false;

                    // Walks up from the hit collider's transform, so a hit on any child of the
                    // current model counts.
                    Transform tr = hit.transform;

                    while (tr != null)
                    {
                        if (tr == _currentModel.transform)
                        {
                            hitBike = true;
                            break;
                        }
                        tr = tr.parent;
                    }

                    // Inform parent component
                    if (hitBike && OnModelClicked != null)
                        OnModelClicked();
                }
            }

            _touchStarted = false;
        }
        #endregion TOUCH_HANDLERS

        /// <summary>
        /// Steps the selection with wraparound. E.g. with 5 bikes, _selected 0 and amount -1:
        /// (0-1)%5 is -1, so _selected becomes 5 and (5-1)%5 gives 4, the last bike; from 4 with
        /// +1, 5%5 gives 0.
        /// </summary>
        private void ChangeSelection(int amount)
        {
            bool activateOverflowFlag = false;
            int oldSelected = _selected;
            // Restrict selection
            int select = _selected + amount;
            activateOverflowFlag = select < 0 || (select >= _bikes.Count);

            // C# % keeps the sign of the dividend, so a negative sum is lifted by one list length
            // before the modulo.
            if ((_selected + amount) % _bikes.Count < 0)
                _selected += _bikes.Count;

            _selected = Mathf.Clamp((_selected + amount) % _bikes.Count, 0, _bikes.Count - 1);

            // New bike
            if (_selected != oldSelected)
            {
                // On wraparound the carousel jumps next to the new slot instead of crossing the
                // whole row. E.g. wrapping 0→4 with amount -1 puts it at startup minus 5.5
                // spacings, while the target is 4.5.
                if (activateOverflowFlag)
                {
                    transform.position = _startupPosition - (float)(_selected - amount) * _bikeOffset + (float)amount * (_bikeOffset * 0.5f);
                }
                // Needed for movement loop
                _targetPosition = _startupPosition - (float)_selected * _bikeOffset + (float)amount * (_bikeOffset * 0.5f);

                // The target above is only halfway to the new slot; the load fires once the
                // carousel gets there, and SetCurrentModel then retargets the exact slot.
                _indexToLoad = _selected;

                // Inform listeners that a new model is displayed
                if (OnSelectionChanged != null)
                    OnSelectionChanged();

                _triggerMovementStoppedEvent = true;
            }
            // Same bike - snap back to... uh... selection :P
            else
            {
                // Reached with a single bike, where the modulo returns the same index.
                SetSelection(_selected);
            }
        }

        #region Selection overload
        private void SetSelection(int index)
        {
            // Puts slot index on the startup position, e.g. index 3 targets startup minus three
            // spacings.
            if (index < 0 || index >= _bikes.Count)
                return;

            _targetPosition = _startupPosition - (float)index * _bikeOffset;
        }
        #endregion Selection overload

        public void Cleanup()
        {
        }

        /// <summary>
        /// While frozen for a load the carousel doesn't move and no fade value is sent.
        /// </summary>
        void Update()
        {
            // Locked to wait for active bike model to be loaded
            if (_waitForLoadedBike)
                return;

            // Location lerping
            transform.position = Vector3.Lerp(transform.position, _targetPosition, Speed);

            // Movement stopped - notify
            if (System.Math.Abs(transform.position.x - _targetPosition.x) < 0.0003f && _triggerMovementStoppedEvent)
            {
                if (OnModelMovementStopped != null)
                    OnModelMovementStopped();

                _triggerMovementStoppedEvent = false;
            }

            // Check if we have moved to trigger custom bike load
            if (_indexToLoad != -1)
            {
                // The freeze set here makes Update return early from the next frame on, so each
                // change produces one load request.
                if (System.Math.Abs(transform.position.x - _targetPosition.x) < 0.01f)
                {
                    _waitForLoadedBike = true;
                    LoadModel(_indexToLoad);
                }
            }

            Vector3 position = _startupPosition - (float)_selected * _bikeOffset;
            // E.g. spacing length 2 and AlphaSpeed 0.1: alpha is 1 on the slot, 0.5 at 0.1 away
            // and 0 from 0.2 on. With the default, the halfway target from ChangeSelection yields
            // 0, and alpha rises only while easing onto the exact slot after the load.
            float alpha = 1f - (transform.position - position).magnitude / (_bikeOffset.magnitude * AlphaSpeed);
            alpha = Mathf.Clamp01(alpha);

            if (OnUINeedsUpdate != null)
                OnUINeedsUpdate(alpha);
        }
    }
}
