/*
 * Slides a UI panel between an open and a closed position. SetState records a target, either an
 * anchored position in ByOffset mode or a pivot x value otherwise, and Update moves the
 * RectTransform a step toward it each frame. Awake captures the starting anchored position as the
 * open position, then applies the inspector's initial state without animation.
 */
using UnityEngine;

namespace alsanex.ralleria.view.components
{
	/// <summary>
	/// スライドアニメーションを行う。
	/// </summary>
	class SlideAnimation : MonoBehaviour
	{
		/// <summary>
		/// スライド方向
		/// </summary>
		public enum MODE
		{
			MODE_LEFT_TO_RIGHT,
			MODE_RIGHT_TO_LEFT
		};

		/// <summary>
		/// スライドモード(縦横)
		/// </summary>
		public bool Vertical = false;
        /// <summary>
        /// Open uses the position recorded in Awake in offset mode, or the mode's open pivot;
        /// closed uses -Offset or the opposite pivot.
        /// </summary>
        public enum STATES
		{
			STATE_OPEN,
			STATE_CLOSED
		};

		/// <summary>
		/// スライド状態
		/// </summary>
		public STATES _state;

        /// <summary>
		/// スライド方式
		/// XPivotで移動させる方式の場合はfalse
		/// </summary>
        public bool ByOffset = true;
		/// <summary>
		/// スライド移動量(ピクセル)
		/// </summary>
		public float Offset = 215;
		/// <summary>
		/// スライド移動速度
		/// </summary>
		public float Speed = 0.2f;
		/// <summary>
		/// スライド方向
		/// </summary>
		public MODE _mode = MODE.MODE_RIGHT_TO_LEFT;

		/// <summary>
		/// Targets written by SetState and read by Update; only the one matching ByOffset is used.
		/// </summary>
		Vector2 _targetAnchoredPosition = Vector2.zero;
		float _targetXPivot;

		/// <summary>
		/// Open position in offset mode, captured before the first SetState so that call can read
		/// it.
		/// </summary>
		Vector2 _initialPosition = Vector2.zero;

        /// <summary>
        /// 初期化
        /// </summary>
        private void Awake()
        {
            this._initialPosition = (this.gameObject.transform as RectTransform).anchoredPosition;

            SetState(this._state, true);
        }

        /// <summary>
        /// 状態を変更する
        /// </summary>
        /// <param name="state"></param>
        /// <param name="immediately"></param>
        /// <remarks>
        /// 状態を変更すると移動先を変更する
        /// 更新はUpdate関数で補間をする
        /// </remarks>
        public void SetState(STATES state, bool immediately = false)
		{
			this._state = state;

            RectTransform rt = this.gameObject.transform as RectTransform;

            if (immediately)
			{
                if (this.ByOffset)
                {
                    if (!this.Vertical)
                    {
                        // Closed is always -Offset on the slide axis, whatever _mode is, while the
                        // other axis keeps its current value; with Offset 215, closed puts x at
                        // -215.
                        Vector2 ap = new Vector2(this._state == STATES.STATE_OPEN ? _initialPosition.x : -this.Offset, rt.anchoredPosition.y);
                        rt.anchoredPosition = ap;
                        // Setting the target as well keeps Update from pulling the panel back.
                        this._targetAnchoredPosition = ap;
                    }
                    else
                    {
                        Vector2 ap = new Vector2(rt.anchoredPosition.x, this._state == STATES.STATE_OPEN ? _initialPosition.y : -this.Offset);
                        rt.anchoredPosition = ap;
                        this._targetAnchoredPosition = ap;
                    }
                }
                else if (this._mode == MODE.MODE_RIGHT_TO_LEFT)
				{
					// Anchored position is reset to zero so the pivot alone sets placement: pivot
					// 1 puts the right edge on the anchor, pivot 0 the left edge, shifting the
					// panel by its width.
					rt.pivot = new Vector2(this._state == STATES.STATE_OPEN ? 1 : 0, rt.pivot.y);
					rt.anchoredPosition = Vector2.zero;
					this._targetXPivot = this._state == STATES.STATE_OPEN ? 1 : 0;
				}
				else if (this._mode == MODE.MODE_LEFT_TO_RIGHT)
				{
					rt.pivot = new Vector2(this._state == STATES.STATE_OPEN ? 0 : 1, rt.pivot.y);
					rt.anchoredPosition = Vector2.zero;
					this._targetXPivot = this._state == STATES.STATE_OPEN ? 0 : 1;
				}
			}
			else
			{
                // Without immediately, only the target changes and Update animates toward it.
                if(this.ByOffset)
                {
                    if (!this.Vertical)
                    {
                        this._targetAnchoredPosition = new Vector2(this._state == STATES.STATE_OPEN ? _initialPosition.x : -this.Offset, rt.anchoredPosition.y);
                    }
                    else
                    {
                        this._targetAnchoredPosition = new Vector2(rt.anchoredPosition.x, this._state == STATES.STATE_OPEN ? _initialPosition.y : -this.Offset);
                    }
                }
                else
                {
                    if (this._mode == MODE.MODE_RIGHT_TO_LEFT)
                    {
                        this._targetXPivot = this._state == STATES.STATE_OPEN ? 1 : 0;
                    }
                    else if (this._mode == MODE.MODE_LEFT_TO_RIGHT)
                    {
                        this._targetXPivot = this._state == STATES.STATE_OPEN ? 0 : 1;
                    }
                }
			}
		}

        /// <summary>
        /// 更新
        /// </summary>
        private void Update()
        {
            RectTransform rt = this.gameObject.transform as RectTransform;

            if (this.ByOffset)
            {
                // Moves a Speed fraction of the remaining distance each frame, so motion eases out
                // and depends on frame rate: from 0 toward -215 with Speed 0.2 it reaches -43
                // after one frame and -77.4 after two.
                rt.anchoredPosition = Vector2.Lerp(rt.anchoredPosition, this._targetAnchoredPosition, Speed);
            }
            else
            {
                // Moves pivot x by at most Speed per frame and stops exactly on the target; with
                // Speed 0.2 a full swing from 0 to 1 takes five frames.
                float x = Mathf.MoveTowards(rt.pivot.x, this._targetXPivot, Speed);
                rt.pivot = new Vector2(x, rt.pivot.y);
                rt.anchoredPosition = Vector2.zero;
            }
		}
	}
}
