/*
 * Shows part images in one horizontal row inside a masked ScrollRect, tracking a scroll selection
 * and a separate highlighted item. Populate must run first: it turns the part numbers passed as
 * extraData into resource paths and clones the template image per part. It also sizes the list and
 * viewport and precomputes scroll extents and per-item notches. Buttons and
 * AdvanceLeft/AdvanceRight step _selected and set a normalized target that Update eases toward.
 * Finger swipes are moved by the ScrollRect itself. On release, velocity is reshaped to rest on an
 * item while Update reads _selected back from the list position.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using alsanex.ralleria.utilities.logging;

namespace alsanex.ralleria.view.components.configurator
{
    class PartsCarousel2D : BasePartsCarousel
    {
        // CurrentSelection
        protected class BIKE_PART_2D : BASE_BIKE_PART
        {
            /// <summary>
            /// Wraps one cloned carousel image; inUse and highlighted mirror the in-use dot and
            /// highlight scale that SetItemInUse and SetHighlightedItem apply to it.
            /// </summary>
            public string resImgPath;
            public GameObject carouselImg;
            public bool inUse;
            public bool highlighted;

            public BIKE_PART_2D(GameObject _bikePart, GameObject _carouselImg) : base(_bikePart)
            {
                carouselImg = _carouselImg;
                inUse = false;
                highlighted = false;
            }
        }

        /// <summary>
        /// Update acts only in SCROLLING and SNAP_TO_ITEM; in IDLE and SWIPING the ScrollRect is
        /// left to itself.
        /// </summary>
        private enum STATES
        {
            // Default state
            IDLE,
            // Movign from one itme to the next - ongoing when the scroll view is moving and velocity is low enough, or when it is actually moved by touchscreen input...
            SCROLLING,
            // User is touching the list - input swipes
            SWIPING,
            // Moving scroll view to snap directly to an item
            SNAP_TO_ITEM
        }

        /// <summary>
        /// Scale of the highlighted image, and also how many image heights tall Populate makes the
        /// viewport, so the enlarged item fits.
        /// </summary>
        private const float SELECTION_SCALE_FACTOR = 1.2f;
        /// <summary>
        /// Below this x speed, SNAP_TO_ITEM ends.
        /// </summary>
        private const float MIN_SNAP_TO_ITEM_VELOCITY = 0.0001f;
        /// <summary>
        /// Normalized distance to the target at which SCROLLING ends.
        /// </summary>
        private const float MIN_SCROLLING_STOP_DISTANCE = 0.0001f;

        // UI elements and data
        private GameObject _backButton;
        private GameObject _fwdButton;
        private Button _backButtonCmp;
        private Button _fwdButtonCmp;
        private ScrollRect _scrollRectCmp;
        private GameObject _itemList;
        private GameObject _maskedListContainer;
        private GameObject _itemImgTemplate;
        /// <summary>
        /// Starting values only: Populate replaces the count with how many whole images fit in the
        /// viewport, and the sizes with the template's rect.
        /// </summary>
        private int _itemsPerPage = 5;
        private float _imgWidth = 400;
        private float _imgHeight = 280;
        // Target scrollbar handle position
        private float _targetNormalizedPosition;
        // Number of items in the scrollable list
        private int _itemCount;
        // Defines all the possible notches in terms of a normalized position - this is, when the scroll view is snapped to a given item
        private float[] _normalizedItemNotches;
        // Defines all the possible notches in terms of the anchored position - this is, when the scroll view is snapped to a given item
        private float[] _itemNotches;
        // The extents of the scrollable area
        private float _minX;
        private float _maxX;
        // Internal state
        private STATES _state;

        private int _leftIndex;
        private int _rightIndex;

        // Public interface
        #region Unity life-cycle hooks
        /*************************************************************/
        // Prime us
        void Awake()
        {
            // Looks children up by fixed paths; a missing one stays null and the code depending on
            // it is skipped, e.g. without MaskedListContainer there is no ScrollRect and Update
            // does nothing.
            Transform meToFind = null;

            meToFind = transform.Find("BackButton");
            _backButton = meToFind != null ? meToFind.gameObject : null;
            if (_backButton != null)
            {
                _backButtonCmp = _backButton.GetComponent<Button>();
                _backButtonCmp.onClick.AddListener(() => { OnBackButton(); });
            }

            meToFind = transform.Find("ForwardButton");
            _fwdButton = meToFind != null ? meToFind.gameObject : null;
            if (_fwdButton != null)
            {
                _fwdButtonCmp = _fwdButton.GetComponent<Button>();
                _fwdButtonCmp.onClick.AddListener(() => { OnForwardButton(); });
            }

            meToFind = transform.Find("MaskedListContainer");
            _maskedListContainer = meToFind != null ? meToFind.gameObject : null;
            if (_maskedListContainer != null)
            {
                _scrollRectCmp = _maskedListContainer.GetComponent<ScrollRect>();
            }

            meToFind = transform.Find("MaskedListContainer/ItemList");
            _itemList = meToFind != null ? meToFind.gameObject : null;

            meToFind = transform.Find("MaskedListContainer/ItemList/ItemImageTemplate");
            _itemImgTemplate = meToFind != null ? meToFind.gameObject : null;
        }
        #endregion Unity life-cycle hooks

        #region Handlers for buttons and item list
        /*************************************************************/
        private void OnBackButton()
        {
            AdvanceLeft();
        }
        /*************************************************************/
        private void OnForwardButton()
        {
            AdvanceRight();
        }
        #endregion Handlers for buttons and item list

        #region Image Loading Service
        /// <summary>
        /// Maps each part number to a path under the PartImages resources folder; null gives an
        /// empty list, and Populate then builds no items.
        /// </summary>
        private ArrayList LoadImages(ArrayList partNumbers)
        {
            ArrayList resPaths = new ArrayList();
            if (partNumbers != null)
            {
                foreach (string partNumber in partNumbers)
                {
                    resPaths.Add("PartImages/" + partNumber);
                }
            }
            return resPaths;
        }
        #endregion Image Loading Service
        #region Overloaded API

        public override void Populate(List<GameObject> bikePartsBranch, int selected = 0, object extraData = null)
        {
            // Populate abstract parts collection
            base.Populate(bikePartsBranch, selected);

            // Past this check _parts is cleared and refilled with one entry per resource path, so
            // its count follows extraData rather than bikePartsBranch.
            if (_itemList == null || _itemImgTemplate == null || _maskedListContainer == null)
                return;

            _parts.Clear();

            // Load atlased sprites
            ArrayList resPaths = LoadImages(extraData != null ? (ArrayList)extraData : null);

            // Populate list of item images
            _itemCount = resPaths.Count;
            // Default item image (@1080p)
            RectTransform _itemTransform = (_itemImgTemplate.transform as RectTransform);
            // The template's rect defines every item's size.
            _imgWidth = _itemTransform.rect.width;
            _imgHeight = _itemTransform.rect.height;
            // Snap our height to the item image's dims (temporarily) - this size is something that should be left to the designer...
            (gameObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _imgHeight);

            // Resize the item list to fit all the children (in a single row)
            if (_itemList != null)
            {
                // One row wide enough for all items, e.g. 8 items of 400 give 3200.
                float width = resPaths.Count * _imgWidth;
                float height = _imgHeight;

                RectTransform _itemListTransform = (_itemList.transform as RectTransform);
                _itemListTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
                _itemListTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

                // Uses _itemsPerPage as it stands now; the viewport block below recomputes it
                // afterwards.
                float x = _imgWidth * 0.5f * ((resPaths.Count - _itemsPerPage) + 1);
                _itemListTransform.localPosition = new Vector3(x, 0, 0);

                // Just in case
                _itemListTransform.localScale = new Vector3(1, 1, 1);
            }

            // Resize the masked list container to fit _itemsPerPage children
            if (_maskedListContainer != null)
            {
                // E.g. a 2100-wide viewport with 400-wide images fits 5, and the viewport is then
                // shrunk to exactly 2000 so no partial item shows.
                RectTransform _maskedListContainerTransform = (_maskedListContainer.transform as RectTransform);
                // Don't overflow the container
                _itemsPerPage = Mathf.FloorToInt(_maskedListContainerTransform.rect.width / _imgWidth);

                float width = _itemsPerPage * _imgWidth;
                float height = _imgHeight * SELECTION_SCALE_FACTOR;

                _maskedListContainerTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
                _maskedListContainerTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);
            }

            // Instantiate item images and populate list
            if (_itemList != null)
            {
                // Get back to local component property
                RectTransform _itemListTransform = (_itemList.transform as RectTransform);

                // Inital "rendering" position
                float itemPositionX = -(_itemListTransform.rect.width * 0.5f) + _imgWidth * 0.5f;
                // Items are laid out left to right from the list's left edge: with width 3200 and
                // images of 400, the first centre is -1400 and each next one is 400 further.
                float itemPositionY = 0;

                for (int i = 0; i < resPaths.Count; i++)
                {
                    // Each clone gets the template's children, which later code searches for a
                    // Button, "SelectionBar" and "InUseDot".
                    GameObject newImg = UnityEngine.Object.Instantiate(_itemImgTemplate) as GameObject;

                    RectTransform rectTransform = newImg.transform as RectTransform;
                    rectTransform.SetParent(_itemList.transform, false);
                    rectTransform.localPosition = new Vector3(itemPositionX, itemPositionY, 0);
                    rectTransform.localScale = new Vector3(1, 1, 1);
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _imgWidth);
                    rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _imgHeight);
                    // Advance each horizontal item position
                    itemPositionX += _imgWidth;

                    // Set image content
                    Image itemImage = newImg.GetComponent<Image>();
                    if (itemImage != null)
                    {
                        try
                        {
                            // Load directly from resources folder - assumes photos have already been edited in to size
                            Sprite sprite = Resources.Load<Sprite>(resPaths[i] as string);
                            // A missing sprite falls back to PartImages/fallback; if loading
                            // throws, the catch only logs and the clone keeps the template's
                            // sprite.
                            if (sprite == null)
                                sprite = Resources.Load<Sprite>("PartImages/fallback");
                            itemImage.sprite = sprite;
                        }
                        catch (Exception e)
                        {
                            alsanex.ralleria.utilities.logging.Logger.Log("2D image for parts carousel not found: {0} : {1}", resPaths[i] as string, e);
                        }
                    }

                    newImg.name = "ItemImage_" + i;
                    newImg.SetActive(true);

                    // Bind button event
                    Button newButton = newImg.GetComponentInChildren<Button>();
                    if (newButton != null)
                    {
                        // A fresh local per iteration is captured, because C# shares one for-loop
                        // variable across iterations; capturing i would hand every listener its
                        // final value.
                        int buttonIndex = 0;
                        buttonIndex = i;
                        newButton.onClick.AddListener(() => { OnItemClicked(buttonIndex); });
                    }

                    // Create internal "model" for a collection of item images
                    _parts.Add(new BIKE_PART_2D(null, newImg));
                }

                // Compute relevant normalization
                _maxX = _imgWidth * 0.5f * (_itemCount - _itemsPerPage);
                _minX = -_maxX;

                _normalizedItemNotches = new float[_itemCount];
                _itemNotches = new float[_itemCount];

                for (int i = 0; i < _itemCount; ++i)
                {
                    // In that example the notches are 600, 200, -200, -600, -1000 …, and the
                    // normalized values are 0, 1/3, 2/3, 1, 4/3 …. Only the first count − per page
                    // + 1 items have notches inside the scroll range.
                    _normalizedItemNotches[i] = i * (1f / (_itemCount - _itemsPerPage));
                    _itemNotches[i] = _maxX - i * _imgWidth;
                }
            }

            // Set state information
            _selected = selected;
            // The window starts at the selection and spans _itemsPerPage items, cut at the last
            // item: with 8 items and 5 per page, 2 gives 2..6 and 5 gives 5..7.
            _leftIndex = _selected;
            _rightIndex = (_leftIndex + _itemsPerPage) <= _parts.Count ? (_leftIndex + _itemsPerPage - 1) : _parts.Count - 1;
            // UpdateListPosition(true) below jumps the ScrollRect to its target at once, and this
            // state then settles to IDLE in Update.
            _state = STATES.SCROLLING;
            // Update to inital state
            UpdateListPosition(true);
            UpdateButtonsState();
            SetHighlightedItem(_selected);
        }
        #endregion Overloaded API

        #region Themeable Elements Accessor
        /// <summary>
        /// Appends to the caller's lists; per item with an image, it adds that item's
        /// "SelectionBar" and "InUseDot" objects, or null where absent.
        /// </summary>
        public int GetThemeableElements(ref List<GameObject> selectionImgs, ref List<GameObject> inUseDots)
        {
            for (int i = 0; i < _parts.Count; ++i)
            {
                BIKE_PART_2D part = _parts[i] as BIKE_PART_2D;

                if (part.carouselImg != null)
                {
                    Transform selectionBarTransform = part.carouselImg.transform.Find("SelectionBar");
                    Transform inUseDotTrasform = part.carouselImg.transform.Find("InUseDot");

                    selectionImgs.Add(selectionBarTransform != null ? selectionBarTransform.gameObject : null);
                    inUseDots.Add(inUseDotTrasform != null ? inUseDotTrasform.gameObject : null);
                }
            }

            return _parts.Count;
        }
        #endregion Themeable Elements Accessor

        #region Movement controllers API
        /*************************************************************/
        public override void AdvanceLeft()
        {
            // Steps the selection and the window one item left, stopping at the first item; the
            // highlight stays where it was.
            if (_selected > 0)
                _selected--;

            _leftIndex = _selected;
            _rightIndex = (_leftIndex + _itemsPerPage) <= _parts.Count ? (_leftIndex + _itemsPerPage - 1) : _parts.Count - 1;

            // Update to inital state
            UpdateListPosition();

            // Icons update
            UpdateButtonsState();
        }
        /*************************************************************/
        public override void AdvanceRight()
        {
            // Mirror of AdvanceLeft, stopping at the last item.
            if (_selected < _parts.Count - 1)
                _selected++;

            _leftIndex = _selected;
            _rightIndex = (_leftIndex + _itemsPerPage) <= _parts.Count ? (_leftIndex + _itemsPerPage - 1) : _parts.Count - 1;

            // Update to inital state
            UpdateListPosition();

            // Icons update
            UpdateButtonsState();
        }
        /*************************************************************/
        public override int GetDisplayedSelected()
        {
            // Prefers the highlighted item, falling back to Selected when nothing is highlighted.
            for (int i = 0; i < _parts.Count; ++i)
            {
                if ((_parts[i] as BIKE_PART_2D).highlighted)
                    return i;
            }

            return Selected;
        }
        /*************************************************************/
        private void UpdateListPosition(bool immediately = false)
        {
            if (_scrollRectCmp != null)
            {
                int scrollableItems = _parts.Count - _itemsPerPage;
                // Selection maps linearly onto the scroll range: 8 items at 5 per page leave 3
                // scrollable, so 2 gives 0.667 and anything from 3 up clamps to 1. With nothing to
                // scroll the target is 0.
                _targetNormalizedPosition = scrollableItems > 0 ? Mathf.Clamp01(_selected * (1f / scrollableItems)) : 0f;

                // Without immediately, Update eases toward the target.
                if (!immediately)
                    _state = STATES.SCROLLING;
                else
                    _scrollRectCmp.horizontalNormalizedPosition = _targetNormalizedPosition;
            }
        }
        /*************************************************************/
        void UpdateButtonsState()
        {
            // Back hides at the first item; forward hides once the window's right edge is the last
            // item.
            if (_backButton != null)
                _backButton.SetActive(_selected <= 0 ? false : true);

            if (_fwdButton != null)
                _fwdButton.SetActive(_rightIndex >= (_parts.Count - 1) ? false : true);
        }
        #endregion Movement controllers API

        #region Update loop
        /*************************************************************/
        void Update()
        {
            // Every exit to IDLE happens in this state machine.
            if (_scrollRectCmp == null || _itemList == null)
                return;

            // Obtain current position to work your magic
            Vector3 currentScrollPosition = (_itemList.transform as RectTransform).localPosition;
            // Monitor in-between-states
            switch (_state)
            {
                case STATES.IDLE:
                    break;
                case STATES.SCROLLING:
                    // Closes 15% of the remaining normalized distance per frame until within
                    // MIN_SCROLLING_STOP_DISTANCE.
                    _scrollRectCmp.horizontalNormalizedPosition = Mathf.Lerp(
                        _scrollRectCmp.horizontalNormalizedPosition,
                        _targetNormalizedPosition,
                        0.15f);
                    if (Mathf.Abs(_scrollRectCmp.horizontalNormalizedPosition - _targetNormalizedPosition) < MIN_SCROLLING_STOP_DISTANCE)
                    {
                        _state = STATES.IDLE;
                    }
                    break;
                case STATES.SWIPING:
                    break;
                case STATES.SNAP_TO_ITEM:
                    // In this state, we need to be constantly checking whether it's allright to move over to "IDLE" - this is, we reached a notch
                    float position = currentScrollPosition.x - _minX + _imgWidth * 0.5f;
                    // Reads the selection back from the list position during inertia. With 8
                    // items, 5 per page, width 400 and _minX -600: x 600 gives 1400/400 = 3.5,
                    // floored to 3, and 8−3−5 = 0. x 200 gives 2.5 → 1, and x -600 gives 0.5 → 3.
                    // The half-width shift rounds to the nearest item.
                    _selected = Mathf.FloorToInt(position / _imgWidth);
                    _selected = Mathf.Clamp(_itemCount - _selected - _itemsPerPage, 0, _parts.Count - 1);
                    _leftIndex = _selected;
                    _rightIndex = (_leftIndex + _itemsPerPage) <= _parts.Count ? (_leftIndex + _itemsPerPage - 1) : _parts.Count - 1;
                    UpdateButtonsState();
                    // The snap ends once the ScrollRect's x speed is nearly zero; _selected keeps
                    // the item derived on that last frame.
                    if (Mathf.Abs(_scrollRectCmp.velocity.x) < MIN_SNAP_TO_ITEM_VELOCITY)
                    {
                        _state = STATES.IDLE;
                    }
                    break;
                default:
                    break;
            }

            // This carousel always reports full alpha, every frame.
            float alpha = 1f;
            if (OnUINeedsUpdate != null)
                OnUINeedsUpdate(alpha);
        }
        /*************************************************************/
        private float FindNeareastNotch(float position, out int index)
        {
            // Linear scan of _itemNotches; on ties the first wins, and with no items it returns 0
            // with index -1.
            float minimumDistance = float.PositiveInfinity;
            float nearestPosition = 0.0f;
            index = -1;

            // Find distance from current normalized position to each "notch" - this can be further optimized by
            // caching distances (they do not change), but let's leave it for now
            for (int i = 0; i < _itemCount; ++i)
            {
                float distance = Mathf.Abs(_itemNotches[i] - position);
                if (distance < minimumDistance)
                {
                    minimumDistance = distance;
                    nearestPosition = _itemNotches[i];
                    index = i;
                }
            }

            return nearestPosition;
        }
        /*************************************************************/
        private void AdjustSpeedForSnapToItem()
        {
            // Reshapes the release velocity so the ScrollRect's own deceleration ends on a notch.
            // It models speed as v·r^t, with r the decelerationRate and t in seconds, and treats
            // motion as ending when speed reaches 1.
            float deltaTime = 0.0f;

            if (_scrollRectCmp == null || _itemList == null)
                return;

            Vector2 currentVelocity = _scrollRectCmp.velocity;
            float currentSpeed = Mathf.Abs(currentVelocity.x);
            float decelerationRate = _scrollRectCmp.decelerationRate;

            // t = log_r(1/v) is the time for speed v to decay to 1, and the distance covered is
            // v(r^t − 1)/ln r. E.g. v 1000 and r 0.135 (ln r ≈ −2.0): t ≈ 3.45, r^t = 0.001,
            // distance ≈ 1000·0.999/2.0 ≈ 499.
            deltaTime = 1.0f / currentSpeed;
            float framesSimulated = Mathf.Log(deltaTime) / Mathf.Log(decelerationRate);
            float calculatedDistance = currentSpeed * ((Mathf.Pow(decelerationRate, framesSimulated) - 1) / Mathf.Log(decelerationRate));

            // The predicted rest point is the current x plus that distance in the velocity's
            // direction. It is shifted back by one frame's movement, clamped to the scroll range
            // and snapped to the nearest notch, then the frame shift is added back.
            Vector2 nextFrameScrollPosition = (_itemList.transform as RectTransform).localPosition;
            nextFrameScrollPosition.x += calculatedDistance * Mathf.Sign(currentVelocity.x);
            // Calculate next frame position
            nextFrameScrollPosition.x -= currentVelocity.x * Time.deltaTime;
            // Clamp to valid range
            nextFrameScrollPosition.x = Mathf.Clamp(nextFrameScrollPosition.x, _minX, _maxX);
            // Find nearest notch for the next frame position
            int nearestNotchIndex = -1;
            // The final step inverts the distance formula with the same t, giving the speed whose
            // decay covers exactly the distance from the current x to that notch. That speed
            // replaces the x velocity and y velocity is zeroed.
            float nearestNotchPosition = FindNeareastNotch(nextFrameScrollPosition.x, out nearestNotchIndex);
            // Add already calculated distance value to compensate for the delta velocity substraction
            nearestNotchPosition += currentVelocity.x * Time.deltaTime;
            // Calculate distance to nearest notch
            float distanceToTarget = nearestNotchPosition - (_itemList.transform as RectTransform).localPosition.x;
            // Back-calculate an updated velocity to achieve the required distance between next frame and the nearest _normalizedItemNotches value
            float alteredSpeed = distanceToTarget * Mathf.Log(decelerationRate) / (Mathf.Pow(decelerationRate, framesSimulated) - 1);

            // Set speed
            _scrollRectCmp.velocity = new Vector2(alteredSpeed, 0.0f);
        }
        /*************************************************************/
        public void OnBeginSwipe()
        {
            // While swiping, Update leaves the ScrollRect alone, so the scroll easing doesn't
            // fight the finger.
            _state = STATES.SWIPING;
        }
        /*************************************************************/
        public void OnEndSwipe()
        {
            if (_scrollRectCmp == null)
                return;

            // Switches Update to reading the selection from the list position; the velocity is
            // adjusted once, at release.
            _state = STATES.SNAP_TO_ITEM;
            AdjustSpeedForSnapToItem();
        }

        #endregion

        #region Part controller API - Vitals
        /*************************************************************/
        private void SetHighlightedItem(int index)
        {
            // Deselect other
            for(int i = 0; i < _parts.Count; ++i)
            {
                // Only the item at index is highlighted; an out-of-range index clears every
                // highlight but is still reported through OnSelectionChanged.
                BIKE_PART_2D part = _parts[i] as BIKE_PART_2D;

                if (part.carouselImg != null)
                {
                    // Enable/Disable highlighted area
                    if (i == index)
                        part.highlighted = true;
                    else
                        part.highlighted = false;

                    // Pop up/Pop down transform
                    if (part.highlighted)
                    {                        
                        // The enlarged item fits because Populate made the viewport
                        // SELECTION_SCALE_FACTOR image heights tall; moving it to last sibling
                        // makes it draw over its neighbours, as later UI siblings render on top.
                        part.carouselImg.transform.localScale = new Vector3(SELECTION_SCALE_FACTOR, SELECTION_SCALE_FACTOR, SELECTION_SCALE_FACTOR);        
                        // Push up in depth
                        part.carouselImg.transform.SetAsLastSibling();
                    }
                    else
                    {
                        part.carouselImg.transform.localScale = new Vector3(1, 1, 1);
                    }

                    // Update graphics
                    Transform selectionBarTransform = part.carouselImg.transform.Find("SelectionBar");
                    GameObject selectionBarObj = selectionBarTransform != null ? selectionBarTransform.gameObject : null;
                    if (selectionBarObj != null)
                    {
                        selectionBarObj.SetActive(part.highlighted);
                    }
                }
            }

            if (OnSelectionChanged != null)
                OnSelectionChanged(index);
        }
        /*************************************************************/
        private int GetHighlightedItem()
        {
            // Returns -1 when nothing is highlighted.
            for (int i = 0; i < _parts.Count; ++i)
            {
                BIKE_PART_2D part = _parts[i] as BIKE_PART_2D;
                if (part.highlighted)
                    return i;
            }

            return -1;
        }
        /*************************************************************/
        public void SetItemInUse(int index, bool inUse)
        {
            // Ignores indexes outside the list; records the flag and shows or hides the item's
            // "InUseDot" child to match.
            if (index < 0 || index > _parts.Count - 1)
                return;

            BIKE_PART_2D part = _parts[index] as BIKE_PART_2D;
            part.inUse = inUse;

            if (part.carouselImg != null)
            {
                Transform inUseDotTransform = part.carouselImg.transform.Find("InUseDot");
                GameObject inUseDotObj = inUseDotTransform != null ? inUseDotTransform.gameObject : null;
                if (inUseDotObj != null)
                {
                    inUseDotObj.SetActive(inUse);
                }
            }
        }
        #endregion Part controller API - Vitals

        #region Part controller API - Movement
        /*************************************************************/
        private void OnItemClicked(int index)
        {
            // A click changes the highlight and raises OnSelectionChanged, but neither scrolls the
            // list nor changes _selected.
            if (_itemList == null)
                return;

            // First set as selected
            SetHighlightedItem(index);
        }
        #endregion Part controller API - Movement
    }
}
