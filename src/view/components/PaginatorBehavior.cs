/*
 * Draws a row of evenly spaced marker dots with a cursor over one of them, to show a position out
 * of a count. Init finds the CursorArea children, rebuilds one dot per position by cloning the
 * MarkerDot template, then places the cursor. The two properties call back into this setup, so
 * setting PositionCount also resets the cursor to position 0. Dots and cursor are both placed by
 * horizontal anchors at position/(count-1) across CursorArea.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

namespace alsanex.ralleria.view.components
{
	public class PaginatorBehavior : MonoBehaviour 
	{
		public int PositionCount
		{
			get { return _positionCount; }
			// Rebuilds the dots and moves the cursor back to 0 on every assignment, even of the
			// same value.
			set { _positionCount = value; Init(value,0); }
		}

		public int CurrentPosition
		{
			get { return _currentPosition; }
			set { _currentPosition = value; SetCursorPosition(value); }
		}

		private int _currentPosition;
		private GameObject _markerDot;
		private GameObject _cursorArea;
		private GameObject _cursor;

		private int _positionCount = 10;
		ArrayList _markerDots = new ArrayList();


		public void Init( int count, int index )
		{
			_positionCount = count;
			_currentPosition = index;

			Transform t = null;
			t = this.transform.Find("CursorArea");
			_cursorArea = t != null ? t.gameObject : null;
			t = this.transform.Find("CursorArea/MarkerDot");
			_markerDot = t != null ? t.gameObject : null;
			t = this.transform.Find("CursorArea/Cursor");
			_cursor = t != null ? t.gameObject : null;

			AddMarkerDots();
			SetCursorPosition(_currentPosition);
		}

		/// <summary>
		/// Appends the current dots to the caller's list without clearing it, hands back the cursor
		/// object, and returns the number of dots.
		/// </summary>
		public int GetThemeableElements( ref List<GameObject> markers, ref GameObject cursor )
		{
			foreach( GameObject marker in _markerDots )
			{
				markers.Add( marker );
			}

			cursor = _cursor;

			return _markerDots.Count;
		}

		void AddMarkerDots()
		{
			// With no template, or a count of zero or less, the old dots are left in place.
			if( !_cursorArea || !_markerDot )
				return;

			if( _positionCount <= 0 )
				return;

			for( int i=0; i<_markerDots.Count; i++ )
			{
				GameObject go = (GameObject)_markerDots[i];
				Destroy(go);
			}

			_markerDots.Clear();

			for( int i=0; i<_positionCount; i ++ )
			{
				GameObject go = Instantiate(_markerDot) as GameObject;
				go.transform.SetParent( _cursorArea.transform, false );
				// Moving each clone to the front keeps the dots drawn beneath the existing
				// children of CursorArea, such as the cursor, since later siblings render on top.
				go.transform.SetAsFirstSibling();

				if( go != null )
				{
					Image im = go.GetComponent<Image>();
					if( im != null )
					{
						im.rectTransform.sizeDelta = Vector2.zero;
						im.rectTransform.anchoredPosition = Vector2.zero;

						// Dot i is anchored at i/(count-1); with 5 dots that gives 0, 0.25, 0.5,
						// 0.75, 1. With count 1 the single dot sits at 0.
						im.rectTransform.anchorMin = new Vector2(_positionCount > 1 ? i*(1.0f/(float)(_positionCount-1)) : 0.0f,0.0f);
						im.rectTransform.anchorMax = new Vector2(_positionCount > 1 ? i*(1.0f/(float)(_positionCount-1)) : 0.0f,1.0f);
						// Width comes from the template, so all dots share its width, while their
						// height fills the area through the 0 to 1 vertical anchors.
						im.rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _markerDot.GetComponent<Image>().rectTransform.rect.width);
					}

					_markerDots.Add( go );
					go.SetActive(true);
				}
			}
		}

		void SetCursorPosition( int position )
		{
			if( !_cursor )
				return;
			
			// Out-of-range positions leave the cursor where it was; with 5 positions, position 3
			// gives anchor 3 × 0.25 = 0.75.
			if( position < 0 || position > (_positionCount-1) )
				return;

			_currentPosition = position;

			Image im = _cursor.GetComponent<Image>();
			if( im != null )
			{
				im.rectTransform.anchoredPosition = Vector2.zero;
				im.rectTransform.anchorMin = new Vector2(_positionCount > 1 ? _currentPosition*(1.0f/(float)(_positionCount-1)) : 0.0f,0.0f);
				im.rectTransform.anchorMax = new Vector2(_positionCount > 1 ? _currentPosition*(1.0f/(float)(_positionCount-1)) : 0.0f,1.0f);
			}
		}


	}
}
