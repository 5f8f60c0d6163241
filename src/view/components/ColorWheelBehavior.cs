/*
 * Drives a circular color picker whose palette image is a sprite built from a ColorWheelParams
 * color list and split into equal slices that the user spins by dragging. SetColorData must run
 * before any drag or rotating frame, because the slice math reads _colorData. The drag handlers
 * turn finger angles into a target rotation. Update eases the palette toward that target every
 * frame and, while rotating, works out which slice sits at the top, snaps to it and raises
 * OnSelectionChanged. When the drag ends, the target snaps back to the selected slice's center.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using alsanex.ralleria.model.param;


namespace alsanex.ralleria.view.components
{
    internal class ColorWheelBehavior : MonoBehaviour,
    IBeginDragHandler, IEndDragHandler, IDragHandler 
    {
        // DELEGATE
        public delegate void OnSelectionChangedType(int index);
        /// <summary>
        /// Raised with the slice index after SetColorData, and again each time a drag carries the
        /// wheel into another slice.
        /// </summary>
        public OnSelectionChangedType OnSelectionChanged;

        /// <summary>
        /// IDLE only eases toward the target; ROTATING is entered by OnBeginDrag and also
        /// recomputes the selected slice every frame.
        /// </summary>
        private enum STATES
        {
            IDLE,
            ROTATING
        }
        
        /// <summary>
        /// Read together with ColorsTexSize only when SetColorData builds the palette sprite, so
        /// changing either has no effect until that method runs again.
        /// </summary>
        public float InnerRadius = 0.2f;
        public int ColorsTexSize = 256;
        /// <summary>
        /// Lerp fraction applied once per frame: at 0.2 each Update closes 20% of the remaining
        /// angle, so how fast the wheel settles depends on frame rate.
        /// </summary>
        public float Speed = 0.2f;

        private ColorWheelParams _colorData;

        private int _selected;
        public int Selected
        {
            get { return _selected; }
        }
        
        private GameObject _colorPalette;
        private Image _colorPaletteImg;
        private GameObject _colorSelection;
        private Image _colorSelectionImg;

        private Quaternion _currentRotation = Quaternion.identity;
        private Quaternion _targetRotation = Quaternion.identity;
        private STATES _state;

        /// <summary>
        /// Finger angle, in degrees from the rect's up axis, that drag deltas are measured from;
        /// Update moves it to the current finger angle whenever the selection changes.
        /// </summary>
        private float _initialToolRotation;
        private float _currentToolRotation;
        /// <summary>
        /// Wheel z angle that the finger delta is subtracted from: taken from the palette at drag
        /// start and reset to a slice center on each selection change.
        /// </summary>
        private float _initialRotation;

        //Start is called before the first frame update
        private bool _hasStarted;
        /// <summary>
        /// Caches the two children and their Image components; a missing child leaves its fields
        /// null, and every later use checks them. SetColorData also calls this, so a component that
        /// has not started yet still finds its children.
        /// </summary>
        private void Start()
        {
            Transform _child = null;

            // Color Palette
            _child = transform.Find("ColorPalette");
            _colorPalette = (_child != null) ? _child.gameObject : null;
            if (_colorPalette != null)
            {
                _colorPaletteImg = _colorPalette.GetComponent<Image>();
            }

            // Color Selection (Circle indicator)
            _child = transform.Find("ColorSelection");
            _colorSelection = (_child != null) ? _child.gameObject : null;
            if (_colorSelection != null)
            {
                _colorSelectionImg = _colorSelection.GetComponent<Image>();
            }

            _hasStarted = true;
        }

        // Sets the wheel data. Creates the color wheel texture
        public void SetColorData(ColorWheelParams colorData, int aSelected = 0)
        {
            _colorData = colorData;

            if (!_hasStarted)
            {
                Start();
            }
            
            //Generate the color wheel texture from the list of colors
            if (_colorPaletteImg != null)
            {
                var colors = new List<Color32>();
                foreach (ColorWheelParams.ColorWheelColor c in _colorData.colors)
                {
                    colors.Add(c.colorValue);
                }
                // The sprite is rebuilt on every call, so a new color list replaces the previous
                // image.
                _colorPaletteImg.sprite = utilities.math.ColorWheelTexture.CreateColorsTexture(colors, ColorsTexSize, InnerRadius);
            }

            // Set the initial rotation
            if (_colorPalette != null)
            {
                // Current and target start at the palette's present angle, so nothing eases from
                // an old target before SetSelection positions the wheel.
                _currentRotation = _colorPalette.transform.localRotation;
                _targetRotation = _colorPalette.transform.localRotation;
            }
            
            if (_colorSelectionImg != null && _selected < _colorData.colors.Count)
            {
                // This uses the previous _selected, before SetSelection runs, and only while it
                // is still within the new color list.
                _colorSelectionImg.color = _colorData.colors[_selected].colorValue;
            }
            
            // An out-of-range aSelected leaves _selected and the rotation unchanged, and the
            // callback below still reports the old index.
            SetSelection(aSelected);
            
            if (OnSelectionChanged != null)
            {
                OnSelectionChanged(_selected);
            }

            // Ends any drag in progress, so Update only eases toward the chosen slice.
            _state = STATES.IDLE;
        }

        /// <summary>
        /// A slice index maps to the angle index * 360 / count: with 8 colors, index 3 gives 135
        /// degrees. Current and target are set equal and applied at once, so the wheel jumps there
        /// instead of easing.
        /// </summary>
        void SetSelection(int index)
        {
            if (index < 0 || index >= _colorData.colors.Count) return;
            
            _selected = index;

            float wheelDivision = 360.0f / _colorData.colors.Count;
            float value = GetNormalizedAngle(_selected * wheelDivision);
            _currentRotation = Quaternion.Euler(0f, 0f, value);
            _targetRotation = _currentRotation;
            
            if (_colorPalette != null)
            {
                _colorPalette.transform.localRotation = _currentRotation;
            }
            
            if (_colorSelectionImg != null)
            {
                _colorSelectionImg.color = _colorData.colors[_selected].colorValue;
            }
        }
        
        
        // Update is called once per frame
        void Update()
        {
            switch (_state)
            {
                case STATES.ROTATING:
                    // Finds the slice at the top; adding half a slice centers each band on its
                    // slice angle. With 4 colors (90-degree slices), z = 100 becomes 145 and gives
                    // slice 1, while z = 350 becomes 395 % 360 = 35 and gives slice 0.
                    float it = GetNormalizedAngle(_currentRotation.eulerAngles.z);
                    
                    float wheelDivision = 360.0f / _colorData.colors.Count;
                    float _half = wheelDivision * 0.5f;
                    it += _half;
                    it %= 360.0f;
                    
                    int i = Mathf.FloorToInt(it / wheelDivision);
                    
                    if (i != _selected)
                    {
                        _selected = i;
                        
                        float value = GetNormalizedAngle(_selected * wheelDivision) ;

                        // Snaps the target to the new slice center and restarts the drag origin at
                        // the current finger angle. Later OnDrag moves are then measured from that
                        // center, so the wheel clicks into each slice it enters.
                        _targetRotation = Quaternion.Euler(0f, 0f, value);
                        
                        _initialRotation = GetNormalizedAngle(value) ;
                        _initialToolRotation = _currentToolRotation;
                        
                        if (_colorSelectionImg != null)
                        {
                            _colorSelectionImg.color = _colorData.colors[_selected].colorValue;
                        }
                        
                        if (OnSelectionChanged != null)
                        {
                            OnSelectionChanged(_selected);
                        }
                    }
                    
                    // Quaternion.Lerp takes the shorter way round, so easing from 350 to 10
                    // degrees turns through 20 degrees, not 340.
                    _currentRotation = Quaternion.Lerp(_currentRotation, _targetRotation, Speed);
                    
                    if (_colorPalette != null)
                    {
                        _colorPalette.transform.localRotation = _currentRotation;
                    }

                    break;
                case STATES.IDLE:
                    _currentRotation = Quaternion.Lerp(_currentRotation, _targetRotation, Speed);
                    
                    if (_colorPalette != null)
                    {
                        _colorPalette.transform.localRotation = _currentRotation;
                    }
                    break;
            }
        }
        
        /// <summary>
        /// Adds 360 once and then takes the remainder, so inputs from -360 upward map into [0,
        /// 360): -30 gives 330 and 400 gives 40.
        /// </summary>
        float GetNormalizedAngle(float value)
        {
            float _value = value;
            if (_value < 0) _value += 360;
            return _value % 360;
        }
        
        
        
        
        // EVENT HANDLERS // 
        public void OnBeginDrag(PointerEventData eventData)
        {
            if (_colorPalette)
            {
                // Only drags that start inside this rect begin rotating; passing a null camera
                // fits a Screen Space Overlay canvas.
                if (RectTransformUtility.RectangleContainsScreenPoint(gameObject.transform as RectTransform, eventData.position, null)) 
                {
                    Vector2 localPos = Vector2.zero;
                    RectTransformUtility.ScreenPointToLocalPointInRectangle(gameObject.transform as RectTransform, eventData.position, null, out localPos);
                    
                    // Atan2(x, y) instead of (y, x) measures the angle from the up axis, growing
                    // clockwise: a finger straight to the right of center gives 90.
                    float _initialFingerLocation = Mathf.Atan2(localPos.x, localPos.y) * (180 / Mathf.PI);
                    _initialToolRotation = GetNormalizedAngle(_initialFingerLocation);
                    
                    _initialRotation = _colorPalette.transform.localRotation.eulerAngles.z;
                    
                    _state = STATES.ROTATING;
                }
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_state != STATES.ROTATING) return;

            if (_colorPalette)
            {
                Vector2 localPos = Vector2.zero;
                RectTransformUtility.ScreenPointToLocalPointInRectangle(gameObject.transform as RectTransform, eventData.position, null, out localPos);
                
                float angleInc = Mathf.Atan2(localPos.x, localPos.y) * (180 / Mathf.PI);
                _currentToolRotation = GetNormalizedAngle(angleInc);

                // Subtracting the finger delta makes the wheel follow the finger, because Unity's
                // positive z rotation is counter-clockwise while the finger angle grows clockwise.
                // When the finger crosses the up axis the delta jumps by 360, which still yields
                // the same quaternion.
                float _inc = (_currentToolRotation - _initialToolRotation);
                float _r = _initialRotation - _inc;
                _targetRotation = Quaternion.Euler(0f, 0f, _r);
            }
        }

        /// <summary>
        /// Snaps the target back to the center of the selected slice, and Update then eases there
        /// in IDLE. This runs even when OnBeginDrag did not start rotating.
        /// </summary>
        public void OnEndDrag(PointerEventData eventData)
        {
            _state = STATES.IDLE;
            
            float wheelDivision = 360.0f / _colorData.colors.Count;
            float value = GetNormalizedAngle(_selected * wheelDivision);
            _targetRotation = Quaternion.Euler(0f, 0f, value);
        }
    }
}
