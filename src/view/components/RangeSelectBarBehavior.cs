/*
 * Drives a menu bar with one button per active segment, a banner carousel with one banner per
 * active segment, and a fade in and out of its item group. InstantiateRangeButtons rebuilds both
 * rows from templates. SetStartupBannerIndex then parks every banner off to the right and puts the
 * chosen one in view. While the bar is open, Update waits BannerSlideInterval seconds, slides the
 * current banner out to the left, slides the next one in from the right and selects the button
 * with the same index. SetOpen sets or starts the CanvasGroup fade that Update finishes, and every
 * button click is forwarded to OnClick with the button's id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using alsanex.ralleria.utilities.input;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components
{
    internal class RangeSelectBarBehavior : MonoBehaviour
    {
        // --------------------------------------------------------------------------
        // Consts
        // --------------------------------------------------------------------------

        private enum BANNER_STATE
        {
            /// <summary>
            /// IDLE counts down to the next slide, SLIDE_OUT moves the shown banner off to the
            /// left, and SLIDE_IN moves the next banner in from the right.
            /// </summary>
            IDLE = 0,
            SLIDE_OUT,
            SLIDE_IN,
        }

        // --------------------------------------------------------------------------
        // ScriptableObject Protocol
        // --------------------------------------------------------------------------

        public delegate void          OnMenuButtonClickType(String id);
                                                            
        // --------------------------------------------------------------------------
        // Public Var
        // --------------------------------------------------------------------------
        
        public GameObject             RangeButtonsGroup;
        public GameObject             RangeButtonTemplate;
        public GameObject             BannerGroup;
        public GameObject             BannerTemplate;
        public SmallIconButtonBehavior OpenButton;
        public SmallIconButtonBehavior CloseButton;
        public Text                   OpenLabel;
        public Text                   Title;
        public Text                   Subtitle;
        /// <summary>
        /// Faded and toggled active by SetOpen and Update; when it is null the open state still
        /// changes but nothing fades.
        /// </summary>
        public CanvasGroup            ItemsCanvasGroup;
        /// <summary>
        /// Receives the ids of the open, close and segment buttons alike.
        /// </summary>
        public OnMenuButtonClickType  OnClick;

        // --------------------------------------------------------------------------
        // Properties
        // --------------------------------------------------------------------------

        private List<GameObject>    _segmentButtons = new List<GameObject>();
        /// <summary>
        /// Banners are built in the same order as _segmentButtons, because both come from the
        /// active segments in list order, so a banner index also selects the matching button.
        /// </summary>
        private List<GameObject>    _banners        = new List<GameObject>();
        private bool                _isOpen;
        private bool                _animating;
        /// <summary>
        /// -1 means no button is selected, and SetButtonSelected ignores it.
        /// </summary>
        private int                 _selected       = -1;
        /// <summary>
        /// Alpha that Update fades toward: 1 when opening, 0 when closing.
        /// </summary>
        private float               _targetAlpha    = 1.0f;

        /// <summary>
        /// Seconds left before the next banner slide; it counts down only in IDLE and only while
        /// the bar is open.
        /// </summary>
        private float _timer;
        private int   _bannerIndex;

        /// <summary>
        /// Banner currently in view. It stays null until SetStartupBannerIndex succeeds, and while
        /// it is null the state machine cycles through its states without moving anything.
        /// </summary>
        private GameObject      _currentBanner;
        private BANNER_STATE    _bannerState;

        /// <summary>
        /// Fraction of the remaining distance covered each frame by both the fade and the slide, so
        /// their speed depends on frame rate. At 0.1 a slide from pivot x 0 to 1 leaves 0.9^n,
        /// which drops below EPS_DISTANCE after 51 frames.
        /// </summary>
        public float            Speed                   = 0.1f;
        public float            BannerSlideInterval     = 5.0f;

        /// <summary>
        /// Pivot distance at which a slide counts as finished and snaps to its end layout.
        /// </summary>
        private const float     EPS_DISTANCE            = 0.005f;

        // --------------------------------------------------------------------------
        // Behavior
        // --------------------------------------------------------------------------
        
        public void Awake()
        {
            if(OpenButton != null)
            {
                // Both buttons share one handler, so OnClick subscribers tell them apart by id.
                OpenButton.OnClick = OnButtonClick;
            }
            
            if(CloseButton != null)
            {
                CloseButton.OnClick = OnButtonClick;
            }
        }

        public void ApplyTheme()
        {
            if(OpenButton != null)
            {
                OpenButton.ApplyTheme();
            }

            if(CloseButton != null)
            {
                CloseButton.ApplyTheme();
            }

            if(OpenLabel != null)
            {
                LabelThemer labelThemer = OpenLabel.gameObject.GetComponent<LabelThemer>();
                if (labelThemer != null)
                    labelThemer.ApplyTheme();
            }

            if(Title != null)
            {
                LabelThemer labelThemer = Title.gameObject.GetComponent<LabelThemer>();
                if(labelThemer != null)
                    labelThemer.ApplyTheme();
            }
        }

        public void SetUIData(Hashtable data)
        {
            // Expects the keys "openButton", "closeButton", "openLabel", "title" and "subTitle"
            // for whichever of these fields are set.
            if (OpenButton != null)
                OpenButton.SetData((Hashtable)data["openButton"]);

            if (CloseButton != null)
                CloseButton.SetData((Hashtable)data["closeButton"]);

            // Each label entry must be a Hashtable holding a "label" string; a missing entry makes
            // the indexing throw.
            if (OpenLabel != null)
                OpenLabel.text = (String)((Hashtable)data["openLabel"])["label"];

            if (Title != null)
                Title.text = (String)((Hashtable)data["title"])["label"];
            
            if (Subtitle != null)
                Subtitle.text = (String)((Hashtable)data["subTitle"])["label"];
        }

        public void SetMenuState(bool aOpen)
        {
            // The open button shows only while the bar is closed and only with at least two
            // segment buttons, matching the rule in SetOpen.
            if(OpenButton != null)
                this.OpenButton.gameObject.SetActive(!aOpen && _segmentButtons.Count > 1);
        }

        public void InstantiateRangeButtons(List<ApplicationProxy.SEGMENT_DATA> availableSegments)
        {
            float MIN_WIDTH = 0.1f;
            float MAX_WIDTH = 0.9f;

            // If the template or the group is missing, the segment row is left as it is, but the
            // banner row below is still rebuilt.
            if(RangeButtonTemplate != null && RangeButtonsGroup != null)
            {
                this._segmentButtons.Clear();
                // Destroy takes effect at the end of the frame, so the old children are still in
                // the hierarchy while the new ones are added.
                foreach(Transform t in RangeButtonsGroup.transform)
                {
                    // The template is kept if it lives inside the group.
                    if(t.gameObject != RangeButtonTemplate)
                    {
                        GameObject.Destroy(t.gameObject);
                    }
                }

                // The template's rect supplies the y position and the size copied to each new
                // button.
                RectTransform rectTransform = RangeButtonTemplate.transform as RectTransform;

                //get num active button
                int numActiveButton = 0;
                for(int i=0; i<availableSegments.Count; i++)
                {
                    if(availableSegments[i].active)
                        numActiveButton++;
                }

                // Five slots share 0.8 of the width, so spacePerBtn is 0.16.
                float spacePerBtn = (MAX_WIDTH - MIN_WIDTH) / 5.0f;
                // Centers the row: for 3 active buttons anchorX is 0.5 - 0.24 + 0.08 = 0.34,
                // giving anchors at 0.34, 0.50 and 0.66.
                float anchorX = 0.5f - ((float)numActiveButton / 2.0f) * spacePerBtn + spacePerBtn / 2.0f;
            
                int num = 0;
                for(int i=0; i<availableSegments.Count; i++)
                {
                    if(!availableSegments[i].active)
                        continue;

                    GameObject btn = GameObject.Instantiate(RangeButtonTemplate) as GameObject;
                    btn.transform.SetParent(RangeButtonsGroup.transform);
                    btn.SetActive(true);
                    // Named with the index in availableSegments, so the names skip inactive
                    // segments while _segmentButtons is indexed by active position.
                    btn.name = "RangeButton_" + i;
                    
                    this._segmentButtons.Add(btn);
                    
                    RectTransform _rectTransform = btn.transform as RectTransform;

                    // num counts only active buttons, so inactive segments leave no gap.
                    float anchorPointX = anchorX + num * spacePerBtn;
                    _rectTransform.anchorMin = new Vector2( anchorPointX, 1.0f ); 
                    _rectTransform.anchorMax = new Vector2( anchorPointX, 1.0f );
                    _rectTransform.anchoredPosition = new Vector2( 0, rectTransform.anchoredPosition.y );
                    _rectTransform.localScale        = new Vector3( 1, 1, 1 );
                    // The anchors are a single point, so zeroing sizeDelta and then setting the
                    // size gives the button exactly the template's width and height.
                    _rectTransform.sizeDelta        = Vector2.zero;
                    _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectTransform.rect.width);
                    _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, rectTransform.rect.height);

                    BigIconButtonBehavior btnBehavior = btn.GetComponentInChildren<BigIconButtonBehavior>();
                    if(btnBehavior != null)
                    {
                        // This id is what OnClick receives for a segment button.
                        btnBehavior.ID = "_segment_" + availableSegments[i].name;
                        btnBehavior.OnClick = OnButtonClick;

                        Image icon = btnBehavior.gameObject.GetComponent<Image>();
                        if(icon != null)
                            icon.sprite = Resources.Load<Sprite>("UI/InStoreApp/RangeButtons/" + availableSegments[i].icon);
                    }

                    Text label = btn.GetComponentInChildren<Text>();
                    if(label != null)
                        label.text = availableSegments[i].label;

                    num++;
                }
            }

            if(BannerGroup != null && BannerTemplate != null)
            {
                _banners.Clear();
                foreach(Transform t in BannerGroup.transform)
                {
                    if(t.gameObject != BannerTemplate)
                    {
                        GameObject.Destroy(t.gameObject);
                    }
                }

                // Here the rect is the group's own, so every banner gets the group's full size.
                RectTransform rectTransform = BannerGroup.transform as RectTransform;

                for(int i=0; i<availableSegments.Count; i++)
                {
                    if(!availableSegments[i].active)
                        continue;

                    GameObject btn = GameObject.Instantiate(BannerTemplate) as GameObject;
                    btn.transform.SetParent(BannerGroup.transform);
                    btn.SetActive(true);
                    btn.name = "Banner_" + i;
                    
                    this._banners.Add(btn);
                    
                    RectTransform _rectTransform = btn.transform as RectTransform;

                    _rectTransform.anchorMin            = new Vector2( 0.0f, 0.0f ); 
                    _rectTransform.anchorMax            = new Vector2( 1.0f, 1.0f );
                    _rectTransform.anchoredPosition     = new Vector2(0,0);
                    _rectTransform.localScale           = new Vector3( 1, 1, 1 );
                    _rectTransform.pivot                = new Vector2(.5f, .5f);
                    _rectTransform.sizeDelta            = Vector2.zero;
                    _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectTransform.rect.width);
                    _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,   rectTransform.rect.height);

                    // The image is looked up on a child named "Banner".
                    Transform btnImageT = btn.transform.Find("Banner");
                    Image btnImage = btnImageT != null ? btnImageT.gameObject.GetComponent<Image>() : null;
                    if(btnImage != null)
                        btnImage.sprite = Resources.Load<Sprite>("UI/InStoreApp/Banners/" + availableSegments[i].banner);
                }

                // Second pass overrides the stretch layout. Anchored to the right edge with the
                // pivot on its left edge, each banner sits just outside the group on the right,
                // waiting to slide in.
                for(int i=0; i<this._banners.Count; i++)
                {
                    RectTransform _rectTransform        = this._banners[i].transform as RectTransform;
                    _rectTransform.anchorMin            = new Vector2( 1.0f, 0.0f ); 
                    _rectTransform.anchorMax            = new Vector2( 1.0f, 1.0f );
                    _rectTransform.pivot                = new Vector2(.0f, .5f);
                    _rectTransform.anchoredPosition     = new Vector2( 0, 0 );
                    _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectTransform.rect.width);
                    _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,   rectTransform.rect.height);
                    // Each call moves a banner to the front of the sibling order, so parked
                    // banners are drawn behind the others.
                    _rectTransform.SetAsFirstSibling();

                }
            }
                
            // Hide Menu Button
            this.OpenButton.gameObject.SetActive(this._segmentButtons.Count > 1);

        }

        public void SetSelectedRange(int index)
        {
            // An out-of-range index leaves the selection unchanged.
            if(index < 0 || index >= this._segmentButtons.Count)return;

            // The previous button, or -1, is deselected first so that only one indicator is
            // active.
            SetButtonSelected(this._selected, false);

            _selected = index;
            SetButtonSelected(_selected, true);
        }

        public void SetStartupBannerIndex(int index)
        {
            if(this._banners == null)
                return;

            if(this.BannerTemplate == null || this.BannerGroup == null)
                return;
            
            // An invalid index returns before the banners are re-parked, which leaves the carousel
            // as it was.
            if(index < 0 || index >= this._banners.Count)return;


            RectTransform rectTransform = this.BannerGroup.transform as RectTransform;

            // Same off-screen parking as at the end of InstantiateRangeButtons, so the startup
            // banner can be changed later.
            for(int i=0; i<this._banners.Count; i++)
            {
                RectTransform _rectTransform        = this._banners[i].transform as RectTransform;
                _rectTransform.anchorMin            = new Vector2( 1.0f, 0.0f ); 
                _rectTransform.anchorMax            = new Vector2( 1.0f, 1.0f );
                _rectTransform.pivot                = new Vector2(.0f, .5f);
                _rectTransform.anchoredPosition     = new Vector2( 0, 0 );
                _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectTransform.rect.width);
                _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,   rectTransform.rect.height);
                _rectTransform.SetAsFirstSibling();
            }

            this._bannerIndex = index;
            this._currentBanner = this._banners[index];

            if(this._currentBanner != null)
            {
                RectTransform _rectTransform        = this._currentBanner.transform as RectTransform;
                // Anchored to the left edge with a left pivot, the banner's left edge meets the
                // group's left edge and it sits in view.
                _rectTransform.anchorMin            = new Vector2( 0f, 0.0f ); 
                _rectTransform.anchorMax            = new Vector2( 0f, 1.0f );
                _rectTransform.pivot                = new Vector2(.0f, .5f);
                _rectTransform.anchoredPosition     = new Vector2( 0, 0 );
                _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectTransform.rect.width);
                _rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,   rectTransform.rect.height);
            }

            if(this._currentBanner != null)
                this._currentBanner.transform.SetAsLastSibling();
            
            this._bannerState = BANNER_STATE.IDLE;
            // The first slide comes only after a full interval of the bar being open.
            this._timer =   BannerSlideInterval;

        }

        private void SetButtonSelected(int index, bool select)
        {
            if(index >= 0 && index < this._segmentButtons.Count)
            {
                // The selection indicator is the child at "Label/ActiveImage"; buttons without it
                // are silently skipped.
                Transform indicator = this._segmentButtons[index].transform.Find("Label/ActiveImage");
                if(indicator != null)
                {
                    indicator.gameObject.SetActive(select);
                    if (select)
                    {
                        // The theme is reapplied only when the indicator is being shown.
                        SpriteThemer spriteThemer = indicator.gameObject.GetComponent<SpriteThemer>();
                        if (spriteThemer != null)
                            spriteThemer.ApplyTheme();
                    }
                }
            }
        }

        private void OnButtonClick(String id)
        {
            if(OnClick != null)
            {
                OnClick(id);
            }
        }

        public void SetOpen(bool open, bool immediately = false)
        {
            // With fewer than two segment buttons the bar is forced closed.
            open = (open && _segmentButtons.Count > 1);

            // Draws the bar above its sibling UI.
            gameObject.transform.SetAsLastSibling();

            if(immediately)
            {
                if(ItemsCanvasGroup != null)
                {
                    ItemsCanvasGroup.alpha = (open) ? 1.0f : 0.0f;
                    ItemsCanvasGroup.interactable = open;

                    // An immediate close also deactivates the group, so nothing hidden stays
                    // clickable.
                    ItemsCanvasGroup.gameObject.SetActive(open);
                }

                _animating = false;
            }
            else
            {
                _targetAlpha = (open) ? 1.0f : 0.0f;
                _animating = true;
                
                // Opening activates and enables the group at once so that the fade-in is visible.
                // Closing leaves it active and interactable until Update reaches alpha 0.
                if(ItemsCanvasGroup != null && open)
                {
                    ItemsCanvasGroup.interactable = true;
                    ItemsCanvasGroup.gameObject.SetActive(true);
                }
            }
            
            _isOpen = open;

            if(OpenButton != null)
            {
                // Hides the open button's parent while open, whereas SetMenuState and
                // InstantiateRangeButtons toggle the button itself.
                OpenButton.gameObject.transform.parent.gameObject.SetActive(!_isOpen);
            }
        }

        public bool IsOpen()
        {
            return _isOpen;
        }

        void Update()
        {
            if(_animating)
            {
                if(ItemsCanvasGroup != null)
                {
                    // From 0 to 1 at Speed 0.1 the remaining gap is 0.9^n, which falls below 0.01
                    // after 44 frames and then snaps.
                    ItemsCanvasGroup.alpha = Mathf.Lerp(ItemsCanvasGroup.alpha, _targetAlpha, Speed);

                    if(Mathf.Abs(ItemsCanvasGroup.alpha - _targetAlpha) < 0.01f)
                    {
                        ItemsCanvasGroup.alpha = _targetAlpha;
                        // _isOpen matches _targetAlpha here, because SetOpen sets them together.
                        ItemsCanvasGroup.interactable = _isOpen;
                        ItemsCanvasGroup.gameObject.SetActive(_isOpen);
                        _animating = false;
                    }
                }
                else
                {
                    // With no group there is nothing to fade, so the animation simply stops.
                    _animating = false;
                }
            }

            // The carousel runs only while the bar is open; closing it pauses both the countdown
            // and any slide midway.
            if(this._isOpen)
            {
                switch(this._bannerState)
                {
                    case BANNER_STATE.IDLE:

                        this._timer -= Time.deltaTime;
                        
                        if(this._timer <= 0)
                        {
                            this._timer         = BannerSlideInterval;
                            this._bannerState   = BANNER_STATE.SLIDE_OUT;

                            if(this._currentBanner != null)
                            {
                                // Re-anchors the shown banner to the left edge with a left pivot,
                                // the same place on screen, so that lerping the pivot from 0 to 1
                                // moves it left by its own width.
                                RectTransform rectTransform    = this._currentBanner.transform as RectTransform;
                                rectTransform.anchorMin    = new Vector2( 0.0f, 0.0f ); 
                                rectTransform.anchorMax    = new Vector2( 0.0f, 1.0f );
                                rectTransform.pivot        = new Vector2(.0f, .5f);
                                rectTransform.anchoredPosition = new Vector2( 0, 0 );
                            }
                        }
                        break;

                    case BANNER_STATE.SLIDE_OUT:

                        if(this._currentBanner != null)
                        {
                            Vector2 targetPos = new Vector2(1, .5f);
                            RectTransform rectTransform = this._currentBanner.transform as RectTransform;
                            // Moving the pivot x toward 1 while the anchor stays on the left edge
                            // shifts the banner left until its right edge meets the group's left
                            // edge.
                            rectTransform.pivot = Vector2.Lerp(rectTransform.pivot, targetPos, Speed);

                            if(Vector2.Distance(rectTransform.pivot, targetPos) <= EPS_DISTANCE)
                            {
                                // Back to the parked layout on the right and behind the others,
                                // ready for its next turn.
                                rectTransform.anchorMin            = new Vector2( 1.0f, 0.0f ); 
                                rectTransform.anchorMax            = new Vector2( 1.0f, 1.0f );
                                rectTransform.pivot                = new Vector2(.0f, .5f);
                                rectTransform.anchoredPosition     = new Vector2( 0, 0 );
                                rectTransform.SetAsFirstSibling();

                                this._bannerState = BANNER_STATE.SLIDE_IN;

                                // Wraps to 0 after the last banner; with a single banner the same
                                // one slides back in.
                                _bannerIndex = (_bannerIndex + 1) % this._banners.Count;
                                _currentBanner = this._banners[_bannerIndex];

                                if(_currentBanner != null)
                                {
                                    // The next banner is brought to the front so it draws over the
                                    // parked ones as it slides in.
                                    _currentBanner.transform.SetAsLastSibling();
                                }
                            }
                        }
                        else
                        {   
                            // Without a current banner the state moves on without animating.
                            this._bannerState = BANNER_STATE.SLIDE_IN;
                        }

                        break;

                    case BANNER_STATE.SLIDE_IN:

                        if(this._currentBanner != null)
                        {
                            Vector2 targetPos = new Vector2(1, .5f);
                            RectTransform rectTransform = this._currentBanner.transform as RectTransform;
                            // The new banner is anchored at the right edge. Lerping its pivot x
                            // from 0 to 1 moves it left until its right edge meets the group's
                            // right edge, fully in view.
                            rectTransform.pivot = Vector2.Lerp(rectTransform.pivot, targetPos, Speed);

                            if(Vector2.Distance(rectTransform.pivot, targetPos) <= EPS_DISTANCE)
                            {
                                this._bannerState   = BANNER_STATE.IDLE;
                                this._timer         = BannerSlideInterval;

                                // Selects the button with the banner's index; this does not fire
                                // OnClick.
                                this.SetSelectedRange(this._bannerIndex);
                            }
                        }
                        else
                        {
                            // Without a banner the countdown just restarts.
                            this._bannerState   = BANNER_STATE.IDLE;
                            this._timer         = BannerSlideInterval;
                        }

                        break;  
                }
            }
        }
    }
}
