/*
 * Plays one uniform scale pulse on its GameObject: it grows from the scale it had when Run was
 * called to a peak and back again over Duration seconds, then notifies OnAnimationCompleted. Run
 * records the starting scale and arms the state. Each Update advances the timer and rescales until
 * the timer reaches Duration. The following frame returns to idle and fires the callback.
 */
using UnityEngine;
using System;

namespace alsanex.ralleria.view.components
{
    internal class BlinkAnimation : MonoBehaviour
    {
        // --------------------------------------------------------------------------
        // ScriptableObject Protocol
        // --------------------------------------------------------------------------
        
        public delegate void            OnAnimationCompletedType();
                                        
        // --------------------------------------------------------------------------
        // Static data
        // --------------------------------------------------------------------------

        private enum                    STATES
        {
            IDLE = 0,
            RUNNING,
        }
        
        // --------------------------------------------------------------------------
        // Properties
        // --------------------------------------------------------------------------

        public OnAnimationCompletedType OnAnimationCompleted;

        /// <summary>
        /// Starts as IDLE, the enum's default value, so nothing animates until Run is called.
        /// </summary>
        private STATES                  _state;
        private float                   _timer;
        public float                    Duration = 0.2f;
        public float                    Amplitude = 1.2f;
        
        private float                   _currentScalingValue = 1.0f;
        private float                   _startScaleValue = 1.0f;
        
        // --------------------------------------------------------------------------
        // Behavior
        // --------------------------------------------------------------------------
        
        void Awake()
        {
            
        }

        public void Run()
        {
           // A call during a running pulse is ignored and does not restart it.
           if(_state != STATES.IDLE)
              return;

            // Only x is read, and y and z are overwritten with the same value, so a non-uniform
            // scale ends up uniform.
            _startScaleValue = gameObject.transform.localScale.x;
            _state = STATES.RUNNING;
            
            _currentScalingValue = _startScaleValue;
            _timer = 0;
        }

        void Update()
        {
            if(_state == STATES.IDLE)
                return;

            if(_timer < Duration)
            {
                _timer += Time.deltaTime;
                // Clamping makes the last frame land exactly on Duration, where the sine is back
                // to about zero and the scale returns to the start value.
                _timer = Mathf.Clamp(_timer, 0, Duration);

                float delta = Mathf.Sin((_timer / Duration) * Mathf.PI);
                delta = Mathf.Abs(delta);
                // The peak is start plus |Amplitude - start|. With start 1.0 and Amplitude 1.2 the
                // scale reaches 1.2 at the midpoint, but start 1.5 with Amplitude 1.2 peaks at
                // 1.8, because the absolute difference always grows the object.
                _currentScalingValue = _startScaleValue + (delta * System.Math.Abs(Amplitude - _startScaleValue));

                gameObject.transform.localScale = new Vector3(_currentScalingValue, _currentScalingValue, _currentScalingValue);
            }
            else
            {
                // Reached on the frame after the clamp, so the callback runs one frame after the
                // final scale is set; with Duration 0 it fires on the first Update.
                _state = STATES.IDLE;

                if(OnAnimationCompleted != null)
                {
                    OnAnimationCompleted();
                }
            }
        }
    }
}
