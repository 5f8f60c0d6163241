/*
 * Shows a horizontal bar of equal-width color swatches built from a ColorWheelParams list, with a
 * framed indicator over the selected swatch, and fades itself in and out. Assigning ColorData
 * rebuilds the swatches by cloning a child template and places the indicator there. Setting
 * Selected or ending a touch over the bar moves the indicator, and only touch-driven changes raise
 * OnColorChanged with the new color key. Show picks a fade state that Update advances each frame.
 * Awake must run before ColorData is set, since it finds the template and indicator children.
 */
using System;
using System.Collections.Generic;
using alsanex.ralleria.model.param;
using alsanex.ralleria.utilities.input;

using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.view.components
{
	internal class ColorSelectBar : MonoBehaviour 
	{
		/// <summary>
		/// Receives the colorKey of the newly selected color; it is raised only from touch input
		/// and only when the index actually changes.
		/// </summary>
		public delegate void OnColorChagedType(string colorKey);
		public OnColorChagedType OnColorChanged;

		public enum STATE
		{
			ACTIVE,
			HIDDEN,
			HIDING,
			SHOWING
		}
		private STATE _state = STATE.HIDDEN;
		public STATE state { get { return _state; } }

		/// <summary>
		/// Frame thickness in pixels of the selection indicator, also added to its width and height
		/// so the frame reaches past the swatch edges.
		/// </summary>
		private const int SELECTION_WIDTH = 6;

		private GameObject _colorItemTemplate;
		private GameObject _colorSelection;
		private Image _colorSelectionCmp;

		private CanvasGroup 		_canvasGroup;
		private ColorWheelParams 	_colorData;
		public ColorWheelParams ColorData
		{
			get { return _colorData; }
			set { SetColorData(value); }
		}
		/// <summary>
		/// Destroys the old swatches, lays out one per color, then sizes the indicator around the
		/// current _selected slot and rebuilds its frame sprite at that size. _selected is left as
		/// it was, so the indicator keeps its index across data changes.
		/// </summary>
		private void SetColorData(ColorWheelParams colorData)
		{
			_colorData = colorData;
			// remove color items first
			foreach (ColorItem colorItem in _colors) {
				if (colorItem.colorItemGameObject != null) {
					Destroy(colorItem.colorItemGameObject);
				}
			}
			_colors.Clear(); 

			// Each swatch gets an equal fraction of the bar width, so 5 colors give 0.2. An empty
			// list falls back to 1 to avoid dividing by zero.
			_colorItemWidth = colorData.colors.Count > 0 ? 1f / colorData.colors.Count : 1f;

			int index = 0;
			foreach (ColorWheelParams.ColorWheelColor color in colorData.colors) {
				ColorItem colorItem = AddColorItem(color, index, _colorItemWidth);
				_colors.Add(colorItem);
				index++;
			}

			int selectionWidth 	= 0;
			int selectionHeight = 0;
			// update selected color
			if (_colorSelection != null) {
				RectTransform colorSelectionTransform = (RectTransform)(_colorSelection.transform);
				// Anchors the indicator at the centre of the selected slot: with width 0.2 and
				// _selected 2, x is 0.4 + 0.1 = 0.5.
				colorSelectionTransform.anchorMin 		= new Vector2(_colorItemWidth * _selected + _colorItemWidth * 0.5f, 0.5f);
				colorSelectionTransform.anchorMax 		= new Vector2(_colorItemWidth * _selected + _colorItemWidth * 0.5f, 0.5f);
				colorSelectionTransform.anchoredPosition= new Vector2(0, 0);
				// Indicator size in pixels: a 300-wide bar with 5 colors gives 300 * 0.2 + 6 = 66
				// wide.
				selectionWidth = (int)(((RectTransform)(transform)).rect.width * _colorItemWidth) + SELECTION_WIDTH;
				selectionHeight= (int)((RectTransform)(transform)).rect.height + SELECTION_WIDTH;
				colorSelectionTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, selectionWidth);
				colorSelectionTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, selectionHeight);
				// Moving it last makes it draw above the swatches that were just instantiated.
				_colorSelection.transform.SetAsLastSibling();
			}

			if (_colorSelectionCmp != null) {
				_colorSelectionCmp.sprite = BuildSelectionTexture((int)selectionWidth, (int)selectionHeight, SELECTION_WIDTH);
			}
		}
		/// <summary>
		/// Builds an opaque white frame selectionWidth pixels thick around a transparent interior,
		/// filling rows bottom to top, with index marking the start of each row. For width 66,
		/// columns 0 to 5 and 61 to 65 are opaque.
		/// </summary>
		private Sprite BuildSelectionTexture(int width, int height, int selectionWidth)
		{
			Texture2D texture 	= new Texture2D(width, height, TextureFormat.RGBA32, false);
			Color32[] pixels 	= new Color32[width * height];

			int index = 0;
			for (int y = 0; y < height; y++) {
				for (int x = 0; x < width; x++) {
					if (x < selectionWidth ||
					    x > width - selectionWidth ||
					    y < selectionWidth ||
					    y > height - selectionWidth) {
						pixels[index + x] = new Color32(255, 255, 255, 255);
					} else {
						pixels[index + x] = new Color32(255, 255, 255, 0);
					}
				}
				index += width;
			}
			texture.SetPixels32(pixels);
			// Uploads the pixels without mipmaps and marks the texture no longer readable, which
			// drops its CPU-side copy.
			texture.Apply(false, true);
			return Sprite.Create(texture, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f));
		}


		private List<ColorItem> 	_colors = new List<ColorItem>();
		private float 				_colorItemWidth = 1;
		/// <summary>
		/// Clones the hidden template child, parents it to the bar and anchors it to slot index,
		/// spanning index*width to (index+1)*width horizontally and the full height. A zero
		/// sizeDelta makes it fill exactly that anchor span. Returns null when there is no
		/// template.
		/// </summary>
		private ColorItem AddColorItem(ColorWheelParams.ColorWheelColor color, int index, float width) 
		{
			if (_colorItemTemplate == null) {
				return null;
			}

			GameObject itemGo 		= Instantiate(_colorItemTemplate) as GameObject;
			itemGo.SetActive(true);

			RectTransform itemRect 	= itemGo.transform as RectTransform;
			itemRect.SetParent(transform);

			itemRect.anchorMin 			= new Vector2(index * width, 0);
			itemRect.anchorMax			= new Vector2((index + 1) * width, 1);
			itemRect.sizeDelta 			= new Vector2(0, 0);
			itemRect.localScale 		= new Vector3(1, 1, 1);
			itemRect.localRotation 		= Quaternion.identity;
			itemRect.anchoredPosition 	= new Vector2(0, 0);

			Image itemImageCmp	= itemGo.GetComponent<Image>();
			if (itemImageCmp != null) {
				itemImageCmp.color 	= color.colorValue;
			}
			// The name label is optional; a missing ColorName child or Text component just leaves
			// the name unset.
			Transform itemTextTransform	= itemGo.transform.Find("ColorName");
			Text itemTextCmp	= itemTextTransform != null ? itemTextTransform.gameObject.GetComponent<Text>() : null;
			if (itemTextCmp != null) {
				itemTextCmp.text	= color.colorName;
			}

			return new ColorItem(itemGo, itemImageCmp, itemTextCmp);
		}
		private class ColorItem
		{
			public GameObject colorItemGameObject;
			public Text colorNameCmp;
			public Image colorImageCmp;

			public ColorItem(GameObject _colorItemGameObject, Image _colorImageCmp, Text _colorNameCmp)
			{
				colorItemGameObject = _colorItemGameObject;
				colorNameCmp = _colorNameCmp;
				colorImageCmp = _colorImageCmp;
			}
		}

		private int 	_selected;
		public int Selected
		{
			get { return _selected; }
			set { SetSelection(value); }
		}
		/// <summary>
		/// Out-of-range indices are ignored, leaving the selection unchanged, and _colorData must
		/// already be assigned. Only the indicator anchor moves, since its size depends on the item
		/// width, not the index.
		/// </summary>
		private void SetSelection(int index, bool aUserChange = false)
		{
			int prevSelected = _selected;

			if (index < 0 || index >= _colorData.colors.Count) {
				return;
			}
			_selected = index;

			if (_colorSelection != null) {
				RectTransform colorSelectionTransform = (RectTransform)(_colorSelection.transform);
				colorSelectionTransform.anchorMin = new Vector2(_colorItemWidth * _selected + _colorItemWidth * 0.5f, 0.5f);
				colorSelectionTransform.anchorMax = new Vector2(_colorItemWidth * _selected + _colorItemWidth * 0.5f, 0.5f);
				colorSelectionTransform.anchoredPosition = new Vector2(0, 0);
			}

			// The public Selected setter passes false, so changes made from code never raise
			// OnColorChanged.
			if (aUserChange) {
				if (prevSelected != _selected && OnColorChanged != null) {
					OnColorChanged(_colorData.colors[_selected].colorKey);
				}
			}
		}

		private float _timer;
		private const float ALPHA_ANIM_TIMER = 0.2f;

		//--------------------------------------------------------------------------

		void Awake() 
		{
			Transform tr = null;
			tr = transform.Find("ColorItem");
			_colorItemTemplate = (tr != null) ? tr.gameObject : null;
			tr = transform.Find("SelectionIndicator");
			_colorSelection = (tr != null) ? tr.gameObject : null;
			if (_colorSelection != null) {
				_colorSelectionCmp = _colorSelection.GetComponent<Image>();
			}
			_canvasGroup = GetComponent<CanvasGroup>();
			// Starting transparent lets the first Show fade in from zero.
			_canvasGroup.alpha = 0;
		}

		protected virtual void OnEnable()
		{
			// Paired with OnDisable, so the bar ignores touches once Update deactivates it after a
			// fade-out.
			InputController.Instance.EndTouch += HandleEndTouch;
		}

		protected virtual void OnDisable()
		{
			InputController.Instance.EndTouch -= HandleEndTouch;
		}

		/// <summary>
		/// Converts a touch released inside the bar into a slot index. A null camera treats the
		/// point as screen space for an overlay canvas.
		/// </summary>
		void HandleEndTouch (object aSender, MonoTouchEventArgs aTouch)
		{
			if (RectTransformUtility.RectangleContainsScreenPoint((RectTransform)(transform), aTouch.Position, null)) {
				Vector2 localPosition 					= Vector2.zero;
				RectTransformUtility.ScreenPointToLocalPointInRectangle(
					((RectTransform)(transform)), 
					aTouch.Position, 
					null, 
					out localPosition
				);
				float halfWidth		= ((RectTransform)(transform)).rect.width * 0.5f;
				// Shifting by half the width turns the pivot-relative x into a distance from the
				// left edge, which assumes a centred pivot. For width 300 and local x 50: 200 /
				// 300 = 0.667, divided by 0.2 gives 3.33, floored to slot 3.
				float itemPos 		= localPosition.x + halfWidth;
				float normalItemPos	= itemPos / ((RectTransform)(transform)).rect.width;
				int selected 		= Mathf.FloorToInt(normalItemPos / _colorItemWidth);
				SetSelection(selected, true);
			}
		}

		//--------------------------------------------------------------------------

		public void Show(bool show, bool isListMode, float overviewMenuWidth) {
			// Resetting the timer means a hide started during a fade-in begins from full opacity,
			// and a show started during a fade-out begins from zero.
			_state 	= show ? STATE.SHOWING : STATE.HIDING;
			_timer	= 0;

			if (show) {
				RectTransform rt = (RectTransform)(gameObject.transform);
				// In list mode the bar is shifted left by half the overview menu width.
				rt.anchoredPosition = isListMode ? new Vector2(-overviewMenuWidth*0.5f, 0) : new Vector2(0, 0);
			}

			if (show) {
				// Hiding does not deactivate the object here; Update does that once alpha reaches
				// zero.
				gameObject.SetActive(true);
			}
		}

		void Update () 
		{
			switch (_state) {
			case STATE.ACTIVE:
			case STATE.HIDDEN:
				break;
			case STATE.SHOWING:
				_timer 		+= Time.deltaTime;
				// Alpha rises linearly over ALPHA_ANIM_TIMER seconds, so after 0.1 s it is 0.5.
				float alpha = Mathf.Clamp01(_timer / ALPHA_ANIM_TIMER);
				if (_canvasGroup != null) {
					_canvasGroup.alpha = alpha;
				}
				if (alpha >= 1) {
					_state = STATE.ACTIVE;
				}
				break;
			case STATE.HIDING:
				_timer 			+= Time.deltaTime;
				float alpha2 	= Mathf.Clamp01(1 - (_timer / ALPHA_ANIM_TIMER));
				if (_canvasGroup != null) {
					_canvasGroup.alpha 	= (alpha2);
				}
				if (alpha2 <= 0) {
					gameObject.SetActive(false);
					_state 			= STATE.HIDDEN;
				}
				break;
			}
		}

	}
}
