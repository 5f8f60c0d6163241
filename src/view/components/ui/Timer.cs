/*
 * A countdown that calls OnTimerTick once per Interval seconds, passing the decremented Count, and
 * stops after the tick that brings Count to 0 or below. For example, Count 3 and Interval 3 give
 * ticks of 2, 1 and 0 at about 3, 6 and 9 seconds. Run resets only the timer and not Count. After
 * Stop sets Count to 0, a later Run fires a single tick with -1.
 */
using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.view.components.ui {
  internal class Timer : MonoBehaviour {

    public int Count = 1;
    public float Interval = 3f;

    private float timer = 0f;
    private bool  running = false;

    public delegate void OnTimerTickType (int count);
    public OnTimerTickType OnTimerTick;

    // ----------------------------------------------------------------
    // Public methods

    public void Run () {
      timer = Interval;
      running = true;
    }

    public void Stop () {
      running = false;
      timer = 0f;
      Count = 0;
    }
    // ----------------------------------------------------------------


    // ----------------------------------------------------------------
    // MonoBehaviour methods

    private void Update () {
      if (running) {
        timer -= Time.deltaTime;
        if (timer <= 0) {

          Count -= 1;

          // invoke the tick method handler
          if (OnTimerTick != null) {
            OnTimerTick (Count);
          }

          // restart count if we haven't finished yet
          if (Count > 0) {
            timer = Interval;
          } else {
            timer = 0f;
            running = false;
          }
        } // Interval has passed
      } // running
    } // Update

    // ----------------------------------------------------------------
  } // class Timer
} // namespace
