/*
 * Fades in a set of UI items, each over its own interval, then spins the first two a full turn in
 * opposite directions with eased motion. Show restarts the fade. Rotate starts another spin from
 * the current angles. StopRotation snaps every item to full opacity and halts wherever the
 * rotation is. Update runs this state machine each frame.
 */
using UnityEngine;

namespace alsanex.ralleria.view.components.ui
{
	public class EditWheelAnimation : MonoBehaviour 
	{
		/// <summary>
		/// At least two items are needed, since items 0 and 1 are rotated, and FadeInIntervals
		/// needs an entry for each item.
		/// </summary>
		public GameObject[] InteractionItems;
		public float[] FadeInIntervals;

		private CanvasGroup[] _canvasGroups;

		public float RotateSpeed 	= 0.05f;

		private enum STATE 
		{
			IDLE,
			SHOWING,
			ROTATING
		}
		private STATE _state;

		private bool _shown = true;
		public bool Shown
		{
			get { return _shown; }
			set { _shown = value; }
		}

		void Awake () 
		{
			if (InteractionItems.Length == 0) {
				return;
			}
			_canvasGroups = new CanvasGroup[InteractionItems.Length];
			for (int i = 0; i < InteractionItems.Length; i++) {
				_canvasGroups[i] = InteractionItems[i].GetComponent<CanvasGroup>();
			}
			// The fade ends when the longest interval has elapsed: intervals 0.5 and 1 give 1 s.
			for (int i = 0; i < FadeInIntervals.Length; i++) {
				if (FadeInIntervals[i] > _maxTimer) {
					_maxTimer = FadeInIntervals[i];
				}
			}
		}
		public void Show(bool show)
		{
			_shown = show;

			for (int i = 0; i < InteractionItems.Length; i++) {
				InteractionItems[i].SetActive(show);
			}
			for (int i = 0; i < _canvasGroups.Length; i++) {
				_canvasGroups[i].alpha = 0;
			}
			InteractionItems[0].transform.rotation 	= Quaternion.Euler(Vector3.zero);
			InteractionItems[1].transform.rotation 	= Quaternion.Euler(Vector3.zero);

			_state 	= show ? STATE.SHOWING : STATE.IDLE;
			_timer	= 0;
		}
		public void Rotate()
		{
			_currentRotation_0	= InteractionItems[0].transform.rotation.eulerAngles.z;
			_currentRotation_1	= InteractionItems[1].transform.rotation.eulerAngles.z;
			// The current angle comes from eulerAngles in the 0 to 360 range, so each target is
			// exactly one turn away.
			_targetRotation_0 	= _currentRotation_0 - 360;
			_targetRotation_1 	= _currentRotation_1 + 360;
			_state = STATE.ROTATING;
		}
		public void StopRotation()
		{
			for (int i = 0; i < _canvasGroups.Length; i++) {
				if (_canvasGroups[i] != null)
					_canvasGroups[i].alpha = 1;
			}
			_state = STATE.IDLE;
		}

		private float _timer;
		private float _maxTimer;
		private float _targetRotation_0;
		private float _targetRotation_1;
		private float _currentRotation_0;
		private float _currentRotation_1;
		private const float EPS_ANGLE 	= 0.2f;

		void Update () 
		{
			switch (_state) {
			case STATE.IDLE:
				break;
			case STATE.SHOWING:
				_timer += Time.deltaTime;
				for (int i = 0; i < _canvasGroups.Length; i++) {
					if (_canvasGroups[i] != null) {
						// With intervals 0.5 and 1, at 0.5 s item 0 is opaque and item 1 is at
						// half alpha.
						float alpha = Mathf.Clamp01(_timer / FadeInIntervals[i]);
						_canvasGroups[i].alpha = alpha;
					}
				}
				if (_timer >= _maxTimer) {
					_currentRotation_0	= InteractionItems[0].transform.rotation.eulerAngles.z;
					_currentRotation_1	= InteractionItems[1].transform.rotation.eulerAngles.z;
					_targetRotation_0 	= _currentRotation_0 - 360;
					_targetRotation_1 	= _currentRotation_1 + 360;
					_state 	= STATE.ROTATING;
				}
				break;
			case STATE.ROTATING:
				// Each frame covers RotateSpeed of the remaining angle, so speed depends on frame
				// rate. At 0.05, a 360-degree turn drops below EPS_ANGLE after about 147 frames.
				_currentRotation_0 = Mathf.Lerp(_currentRotation_0, _targetRotation_0, RotateSpeed);
				_currentRotation_1 = Mathf.Lerp(_currentRotation_1, _targetRotation_1, RotateSpeed);
				InteractionItems[0].transform.rotation = Quaternion.Euler(new Vector3(0, 0, _currentRotation_0));
				InteractionItems[1].transform.rotation = Quaternion.Euler(new Vector3(0, 0, _currentRotation_1));
				if (Mathf.Abs(_currentRotation_0 - _targetRotation_0) < EPS_ANGLE && 
				    Mathf.Abs(_currentRotation_1 - _targetRotation_1) < EPS_ANGLE) {
					_state = STATE.IDLE;
				}
				break;
			}
		}
	}
}
