/*
 * Routes FingerGestures callbacks, keyboard input and screen size changes to ordered event
 * handlers on one controller object that is created on first use. Raw finger down, up and
 * stationary callbacks raise their events at once. Recognised gestures are instead wrapped as
 * typed, deferred actions in a buffer. At the start of each Update the buffer is filtered so that
 * competing gestures don't both fire, run unless a Unity GUI control has recently held the mouse,
 * and then emptied. SetInputMode swaps the child object loaded for the current input device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using alsanex.ralleria.utilities.logging;
using UnityEngine;

namespace alsanex.ralleria.utilities.input
{
    public class InputController : MonoBehaviour {
        protected enum GestureType {
            NonBlocking,
            SingleDrag,
            SingleLongPress,
            SingleSwipe,
            SingleTap,
            TwoFingerDrag,
            TwoFingerLongPress,
            TwoFingerSwipe,
            TwoFingerTap,
            Pinch,
            Rotate
        }

        /// <summary>
        /// This field is static, so every controller shares the current mode, and SetInputMode
        /// overwrites it.
        /// </summary>
        public static InputMode InputMode = InputMode.Mouse;

        /// <summary>
        /// Pairs a gesture category with a closure that raises the matching event later, so the
        /// buffer can filter by type before anything fires.
        /// </summary>
        protected class Gesture {
            public readonly GestureType Type;
            public readonly Action Invoke;

            public Gesture( GestureType aType, Action aAction ) {
                Type = aType;
                Invoke = aAction;
            }
        }

        #region singleton code
        private static InputController _Instance;
        public static InputController Instance {
            get {
                // On first access this creates a GameObject carrying this component; Unity runs
                // Awake during AddComponent, so the gesture subscriptions exist before the
                // instance is returned.
                return _Instance ?? (_Instance = new GameObject( "Input Controller" ).AddComponent<InputController>() );
            }
        }
        #endregion

        /// <summary>
        /// Set while a Unity GUI control holds the mouse and for a short time after; while it is
        /// set, buffered gestures are discarded.
        /// </summary>
        private bool _IsMouseUsedByUnityGUI;
        private float _IsMouseUsedByUnityGUITime;

        public bool TextfieldHasFocus { get; set; }

        public bool IsAltActive { get { return Input.GetKey( KeyCode.LeftAlt ) || Input.GetKey( KeyCode.RightAlt ); } }
        public bool IsControlActive { get { return Input.GetKey( KeyCode.LeftControl ) || Input.GetKey( KeyCode.RightControl ); } }
        public bool IsShiftActive { get { return Input.GetKey( KeyCode.LeftShift ) || Input.GetKey( KeyCode.RightShift ); } }

        /// <summary>
        /// Adds keys so that Update raises BeginKey and EndKey for them too; a passed key that is
        /// already observed is first dropped from the new list so it isn't tracked twice.
        /// </summary>
        public void AddKey(params KeyCode[] aKeys) {
            var keys = new List<KeyCode>(aKeys);

            for ( int i = 0, iMax = _ObservedKeys.Length; i < iMax; ++i ) {
                if ( keys.Contains(_ObservedKeys[i]) ) {
                    keys.Remove( _ObservedKeys[i] );
                }
            }
            // New keys are written to the tail of the arrays. For example, with the 15 default
            // keys, AddKey(F1, F2) puts F1 at index 15 and F2 at 16, each marked not pressed.
            Array.Resize(ref _ObservedKeys, _ObservedKeys.Length + keys.Count);
            Array.Resize(ref _ActiveKeys, _ObservedKeys.Length + keys.Count);

            for ( int i = 0, iMax = keys.Count; i < iMax; ++i ) {
                _ObservedKeys[_ObservedKeys.Length-iMax+i] = keys[i];
                _ActiveKeys[_ObservedKeys.Length-iMax+i] = false;
            }
        }

        /// <summary>
        /// Keys checked for press and release every frame; _ActiveKeys holds the pressed state of
        /// the key at the same index.
        /// </summary>
        private KeyCode[] _ObservedKeys = {
            KeyCode.LeftShift, KeyCode.LeftAlt, KeyCode.LeftControl, KeyCode.RightShift, KeyCode.RightAlt, KeyCode.RightControl,
            KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.PageUp, KeyCode.PageDown, KeyCode.RightCommand, KeyCode.LeftCommand, KeyCode.Delete
        };
        private bool[] _ActiveKeys = new bool[15];
        /// <summary>
        /// Screen size seen by the previous Update, compared every frame to detect a resize.
        /// </summary>
        private Vector2 _LastScreenSize = new Vector2(Screen.width,Screen.height);
        private List<Gesture> _Gestures = new List<Gesture>();

        #region event declarations

        #region single touch / mouse gestures
        /// <summary>
        /// Awake raises BeginTouch, EndTouch and the three stationary events straight from the raw
        /// callbacks, bypassing the buffer and the GUI check; the drag, long press, swipe and tap
        /// events go through the buffer.
        /// </summary>
        public OrderedEventHandler<MonoTouchEventArgs> BeginTouch = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> MoveTouch = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> EndTouch = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> BeginStationaryTouch = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> StationaryTouch = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> EndStationaryTouch = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> BeginDrag = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> Drag = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> EndDrag = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> LongPress = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> Swipe = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> Tap = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> SecondaryTap = new OrderedEventHandler<MonoTouchEventArgs>();
        #endregion

        #region multi touch / one mouse gestures
        /// <summary>
        /// Delta is 0 on BeginPinch, EndPinch and BeginRotate, while EndRotate carries the delta
        /// passed to its end callback.
        /// </summary>
        public OrderedEventHandler<MultiTouchEventArgs> BeginPinch = new OrderedEventHandler<MultiTouchEventArgs>();
        public OrderedEventHandler<MultiTouchEventArgs> Pinch = new OrderedEventHandler<MultiTouchEventArgs>();
        public OrderedEventHandler<MultiTouchEventArgs> EndPinch = new OrderedEventHandler<MultiTouchEventArgs>();
        public OrderedEventHandler<MultiTouchEventArgs> BeginRotate = new OrderedEventHandler<MultiTouchEventArgs>();
        public OrderedEventHandler<MultiTouchEventArgs> Rotate = new OrderedEventHandler<MultiTouchEventArgs>();
        public OrderedEventHandler<MultiTouchEventArgs> EndRotate = new OrderedEventHandler<MultiTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> BeginTwoFingerDrag = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> TwoFingerDrag = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> EndTwoFingerDrag = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> LongTwoFingerPress = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> TwoFingerSwipe = new OrderedEventHandler<MonoTouchEventArgs>();
        public OrderedEventHandler<MonoTouchEventArgs> TwoFingerTap = new OrderedEventHandler<MonoTouchEventArgs>();
        #endregion

        #region combined keyboard & general
        public OrderedEventHandler<UIResizeEventArgs> Resize = new OrderedEventHandler<UIResizeEventArgs>();
        public OrderedEventHandler<UIKeyEventArgs> GetChar = new OrderedEventHandler<UIKeyEventArgs>();
        public OrderedEventHandler<UIKeyEventArgs> BeginKey = new OrderedEventHandler<UIKeyEventArgs>();
        public OrderedEventHandler<UIKeyEventArgs> EndKey = new OrderedEventHandler<UIKeyEventArgs>();
        #endregion
        #endregion

        /// <summary>
        /// Parses the name case-insensitively, so "touch" selects InputMode.Touch; an unknown name
        /// makes Enum.Parse throw ArgumentException, which is logged as a warning and leaves the
        /// mode unchanged.
        /// </summary>
        public void SetInputMode(string aMode) {
            try {
                SetInputMode( (InputMode) Enum.Parse( typeof(InputMode), aMode, true ) );
            } catch ( ArgumentException e ) {
                Logger.LogWarning( "Trying to set inputmode to unknown mode {0}, causing exception {1}", aMode, e );
            }
        }

        public void SetInputMode(InputMode aMode) {
            // Treats the first child as the previous mode's object. Destroy takes effect at the
            // end of the frame, so for that frame the old child still exists next to the new one.
            if ( transform.childCount > 0 ) {
                Destroy( transform.GetChild(0).gameObject );
            }

            InputMode = aMode;

            GameObject inputController = null;
            switch ( InputMode ) {
                case InputMode.Mouse:
                default:
                    inputController = Instantiate(Resources.Load("Mouse Gestures")) as GameObject;
                    break;
                case InputMode.Touch:
                    inputController = Instantiate(Resources.Load("TouchScreen Gestures")) as GameObject;
                    break;
                case InputMode.W7Touch:
                    inputController = Instantiate(Resources.Load("W7Touch Gestures")) as GameObject;
                    break;
            }

            // Parenting the new object under this one lets the next SetInputMode call find it as a
            // child and destroy it.
            inputController.transform.parent = gameObject.transform;
            inputController.name = InputMode.ToString();
        }

        /// <summary>
        /// Marks the mouse as taken and restarts the timeout, so gestures are discarded until OnGUI
        /// clears the flag.
        /// </summary>
        public void SetMouseUsedByUnityGUI() {
            _IsMouseUsedByUnityGUI = true;
            _IsMouseUsedByUnityGUITime = Time.time;
        }

        protected void Awake() {
            FingerGestures.GlobalMoveThreshold = TouchDragThresholdUtil.GetPixelThreshold();

            // Raw finger events fire at once with the finger index. The gesture callbacks below
            // only queue closures that capture their arguments, and these fire in the next
            // EvaluateEventBuffer call with an Id of -1.
            FingerGestures.OnFingerDown+= ( i, pos ) => BeginTouch.Invoke(this, new MonoTouchEventArgs(i, pos) );
            FingerGestures.OnFingerUp+= ( i, pos, t ) => EndTouch.Invoke(this, new MonoTouchEventArgs(i, pos, t) );
            FingerGestures.OnFingerStationaryBegin+= ( i, pos ) => BeginStationaryTouch.Invoke(this, new MonoTouchEventArgs(i, pos) );
            FingerGestures.OnFingerStationary+= ( i, pos, t ) => StationaryTouch.Invoke(this, new MonoTouchEventArgs(i, pos, t) );
            FingerGestures.OnFingerStationaryEnd+= ( i, pos, t ) => EndStationaryTouch.Invoke(this, new MonoTouchEventArgs(i, pos, t) );
            FingerGestures.OnDragBegin+= ( pos, start ) => _Gestures.Add( new Gesture( GestureType.SingleDrag, () => BeginDrag.Invoke(this, new MonoTouchEventArgs( -1, pos, null, null, start) ) ) );
            FingerGestures.OnDragMove+= ( pos, d ) => _Gestures.Add( new Gesture( GestureType.SingleDrag, () => Drag.Invoke(this, new MonoTouchEventArgs(-1, pos, d) ) ) );
            FingerGestures.OnDragEnd+= ( pos ) => _Gestures.Add( new Gesture( GestureType.SingleDrag, () => EndDrag.Invoke(this, new MonoTouchEventArgs( -1, pos ) ) ) );
            FingerGestures.OnLongPress+= ( pos ) => _Gestures.Add( new Gesture( GestureType.SingleLongPress, () => LongPress.Invoke(this, new MonoTouchEventArgs( -1, pos ) ) ) );
            FingerGestures.OnSwipe+= ( pos, dir, s ) => _Gestures.Add( new Gesture( GestureType.SingleSwipe,() => Swipe.Invoke(this, new MonoTouchEventArgs(-1, pos, dir, s) ) ) );
            // A per-finger tap is also queued as SingleTap, so the filters in EvaluateEventBuffer
            // can drop it; when it runs, HandleTap decides whether it becomes a SecondaryTap.
            FingerGestures.OnFingerTap+= ( i, pos, count ) => _Gestures.Add( new Gesture( GestureType.SingleTap, () => HandleTap( i, pos, count ) ) );
            FingerGestures.OnTap+= ( pos, count ) => _Gestures.Add( new Gesture( GestureType.SingleTap, () => Tap.Invoke(this, new MonoTouchEventArgs(-1, pos, null, count) ) ) );
            FingerGestures.OnPinchBegin+= ( pos1, pos2 ) => _Gestures.Add( new Gesture( GestureType.Pinch, () => BeginPinch.Invoke(this, new MultiTouchEventArgs(pos1, pos2) ) ) );
            FingerGestures.OnPinchMove+= ( pos1, pos2, d ) => _Gestures.Add( new Gesture( GestureType.Pinch, () => Pinch.Invoke(this, new MultiTouchEventArgs(pos1, pos2, d) ) ) );
            FingerGestures.OnPinchEnd+= ( pos1, pos2 ) => _Gestures.Add( new Gesture( GestureType.Pinch, () => EndPinch.Invoke(this, new MultiTouchEventArgs(pos1, pos2) ) ) );
            FingerGestures.OnRotationBegin+= ( pos1, pos2 ) => _Gestures.Add( new Gesture( GestureType.Rotate, () => BeginRotate.Invoke(this, new MultiTouchEventArgs(pos1, pos2) ) ) );
            FingerGestures.OnRotationMove+= ( pos1, pos2, d ) => _Gestures.Add( new Gesture( GestureType.Rotate, () => Rotate.Invoke(this, new MultiTouchEventArgs(pos1, pos2, d) ) ) );
            FingerGestures.OnRotationEnd+= ( pos1, pos2, d ) => _Gestures.Add( new Gesture( GestureType.Rotate, () => EndRotate.Invoke(this, new MultiTouchEventArgs(pos1, pos2, d) ) ) );
            FingerGestures.OnTwoFingerDragBegin+= ( pos, start ) => _Gestures.Add( new Gesture( GestureType.TwoFingerDrag, () => BeginTwoFingerDrag.Invoke(this, new MonoTouchEventArgs( -1, pos, null, 0, start) ) ) );
            FingerGestures.OnTwoFingerDragMove+= ( pos, d ) => _Gestures.Add( new Gesture( GestureType.TwoFingerDrag, () => TwoFingerDrag.Invoke(this, new MonoTouchEventArgs( -1, pos, d ) ) ) );
            FingerGestures.OnTwoFingerDragEnd+= ( pos ) => _Gestures.Add( new Gesture( GestureType.TwoFingerDrag, () => EndTwoFingerDrag.Invoke(this, new MonoTouchEventArgs( -1, pos ) ) ) );
            FingerGestures.OnTwoFingerLongPress+= ( pos ) => _Gestures.Add( new Gesture( GestureType.TwoFingerLongPress, () => LongTwoFingerPress.Invoke(this, new MonoTouchEventArgs( -1, pos ) ) ) );
            FingerGestures.OnTwoFingerSwipe+= ( pos, dir, s ) => _Gestures.Add( new Gesture( GestureType.TwoFingerSwipe, () => TwoFingerSwipe.Invoke(this, new MonoTouchEventArgs( -1, pos, dir, s ) ) ) );
            FingerGestures.OnTwoFingerTap+= ( pos, count ) => _Gestures.Add( new Gesture( GestureType.TwoFingerTap, () => TwoFingerTap.Invoke(this, new MonoTouchEventArgs( -1, pos, null, count ) ) ) );
        }

        protected void Update() {
            // The buffer is evaluated first, so gestures queued since the previous evaluation fire
            // before this frame's resize and key events.
            EvaluateEventBuffer();

            var curScreenSize = new Vector2( Screen.width, Screen.height );
            if ( _LastScreenSize != curScreenSize ) {
                // Resize fires once per change, with the new size, because the stored size is then
                // updated.
                if ( Resize != null ) Resize.Invoke( this, new UIResizeEventArgs(curScreenSize) );
                _LastScreenSize = curScreenSize;
            }

            // Raises GetChar for each character typed this frame, casting the character's code
            // directly to KeyCode.
            for ( int i = 0, iMax = Input.inputString.Length; i < iMax; ++i ) {
                GetChar.Invoke(this, new UIKeyEventArgs( (KeyCode)Input.inputString[i] ) );
            }

            // If a key is pressed while already marked active, EndKey is raised first, so
            // listeners never see two begins without an end. A release raises EndKey only after a
            // begin was raised.
            for ( int i = 0, iMax = _ObservedKeys.Length; i < iMax; ++i ) {
                if ( Input.GetKeyDown( _ObservedKeys[i] ) ) {
                    if ( _ActiveKeys[i] ) EndKey.Invoke( this, new UIKeyEventArgs( _ObservedKeys[i] ) );
                    BeginKey.Invoke(this, new UIKeyEventArgs(_ObservedKeys[i]));
                    _ActiveKeys[i] = true;
                } else if ( _ActiveKeys[i] && Input.GetKeyUp( _ObservedKeys[i] ) ) {
                    EndKey.Invoke(this, new UIKeyEventArgs(_ObservedKeys[i]));
                    _ActiveKeys[i] = false;
                }
            }
        }
        protected void OnGUI() {
            // OnGUI runs several times per frame, so the timeout is checked only on Layout events.
            // For example, if the mouse is released at 10.0 s, the flag clears on the first Layout
            // after 10.25 s.
            if ( _IsMouseUsedByUnityGUI && Event.current.type == EventType.Layout && Time.time - _IsMouseUsedByUnityGUITime > 0.25f ) {
                _IsMouseUsedByUnityGUI = false;
            }

            // A nonzero hotControl means a GUI control has the mouse, so the timestamp keeps
            // renewing while the control is held.
            if ( GUIUtility.hotControl != 0 ) SetMouseUsedByUnityGUI();
        }

        protected void EvaluateEventBuffer() {
            // A two-finger tap first drops all single taps, then a two-finger long press drops
            // single long presses, then any remaining single tap drops single long presses. For
            // example, SingleTap plus SingleLongPress fires only the tap. The remaining gestures
            // fire in queue order.
            if ( !_IsMouseUsedByUnityGUI ) {

                if ( _Gestures.Find( g => g.Type == GestureType.TwoFingerTap ) != null ) {
                    _Gestures.RemoveAll(g => g.Type == GestureType.SingleTap );
                }
                if ( _Gestures.Find( g => g.Type == GestureType.TwoFingerLongPress ) != null ) {
                    _Gestures.RemoveAll(g => g.Type == GestureType.SingleLongPress );
                }
                if ( _Gestures.Find( g => g.Type == GestureType.SingleTap ) != null ) {
                    _Gestures.RemoveAll(g => g.Type == GestureType.SingleLongPress );
                }
                _Gestures.ForEach( g => g.Invoke() );
            }
            // The buffer is cleared whether or not it ran, so gestures made while the GUI held the
            // mouse are dropped rather than delayed.
            _Gestures.Clear();
        }


        /// <summary>
        /// Raises SecondaryTap only if FingerGestures still reports at least one touch when the
        /// buffer is evaluated; otherwise the per-finger tap is ignored.
        /// </summary>
        protected void HandleTap( int index, Vector2 pos, int count ) {
            if ( FingerGestures.Touches.Count > 0 ) {
                SecondaryTap.Invoke( this, new MonoTouchEventArgs( index, pos, null, count) );
            }
        }
    }
}
