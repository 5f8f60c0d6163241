/*
 * Fires OnTimerInterval after every Interval seconds without user input, once Run has been called.
 * Update counts the timer down and reloads it after each firing. Any key press reloads the full
 * interval, and so do touch-start and drag-start events from InputController that arrive while the
 * component is enabled.
 */
using UnityEngine;
using alsanex.ralleria.utilities.input;

namespace alsanex.ralleria.view.components
{
    internal class RangeSelectBarTimerBehavior : MonoBehaviour
    {
        // --------------------------------------------------------------------------
        // ScriptableObject Protocol
        // --------------------------------------------------------------------------

        public delegate void     OnTimerIntervalType();

        // --------------------------------------------------------------------------
        // Properties
        // --------------------------------------------------------------------------
        
        public OnTimerIntervalType  OnTimerInterval;

        private float               _timer;
        /// <summary>
        /// False until Run is called, and Update does nothing until then.
        /// </summary>
        private bool                _running;
        
        public float                Interval = 60.0f;

        // --------------------------------------------------------------------------
        // Behavior
        // --------------------------------------------------------------------------
        
        public void Awake()
        {
            this._timer = 0;
            this._running = false;
        }

        protected virtual void OnEnable()
        {
            // Subscribe to events
            InputController.Instance.BeginDrag += HandleBeginSwipe;
            // Subscribed only while enabled, and OnDisable removes the same handlers, so repeated
            // enable and disable cycles don't stack subscriptions.
            InputController.Instance.BeginTouch += HandleBeginTouch;
        }

        protected virtual void OnDisable()
        {
            // Unsubscribe
            InputController.Instance.BeginDrag -= HandleBeginSwipe;
            InputController.Instance.BeginTouch -= HandleBeginTouch;
        }

        public void Run()
        {
            // Calling Run again restarts the countdown from the full interval.
            this._timer = Interval;
            this._running = true;
        }

        public void Reset()
        {
            // Only reloads the countdown; it does not start a timer that Run hasn't started.
            this._timer = Interval;
        }
        
        // --------------------------------------------------------------------------
        // ScriptableObject Events
        // --------------------------------------------------------------------------

        void Update()
        {
            if(this._running)
            {
                // With Interval 60 the callback fires after 60 seconds without input, then again
                // every 60 seconds while input stays absent.
                this._timer -= Time.deltaTime;

                if(this._timer <= 0)
                {
                    if(OnTimerInterval != null)
                    {
                        OnTimerInterval();
                    }

                    // Any overshoot from the last frame is dropped rather than carried into the
                    // next interval.
                    this._timer = Interval;
                }

                // Checked after expiry, so a key press on the firing frame doesn't cancel that
                // callback; it only restarts the next interval.
                if(Input.anyKeyDown)
                {
                    this.Reset();
                }

            }
        }

        // --------------------------------------------------------------------------
        // Event Handler
        // --------------------------------------------------------------------------

        protected virtual void HandleBeginTouch(object aSender, MonoTouchEventArgs aTouch) 
        {
            this.Reset();
        }

        protected virtual void HandleBeginSwipe(object aSender, MonoTouchEventArgs aTouch) 
        {
            this.Reset();
        }    
    }
}
