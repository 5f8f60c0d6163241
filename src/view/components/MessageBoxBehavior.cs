/*
 * Drives one modal message box prefab: Init caches the named child sections, writes the title,
 * caption and optional image, and shows or hides the Close, OK, Yes and No buttons from a bit mask
 * of button flags. Each button click becomes a RESULT_* code, which is passed with the box id to
 * whatever handler is assigned to OnMessageBoxResult; the box never hides itself. When resizing is
 * requested, Init hides the top section and Update counts down over three frames, re-showing it
 * and then calling ResizeByContent, which shrinks each section to its text and stacks the sections
 * vertically. GetThemeableElements hands out the sections cached by Init, so it only returns
 * non-null objects after Init has run.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using alsanex.ralleria.view.components.ui_themers;

/*
 * About the anchors and parents
 * 
 *             BackPanel (resizable)
 *                   |
 *            MessageBoxView
 *                   |
 * TopSection --- Resizable container in terms of texts, 
 *                can be resized and hidden, will be hidden by default
 *        |
 *  TitleSection --- Title of the window
 *        |
 * CaptionSection -- Caption of the window, includes all texts
 *        |
 *    ButtonArea --- Button Area module
 *        |
 *     YesButton --- Modal Yes button
 *        |
 *      NoButton --- Modal No button
 *        | 
 *    OKButton --- OK button
 *        |
 *  CloseButton --- Close button
 * 
 */

namespace alsanex.ralleria.view.components
{
	public class MessageBoxBehavior : MonoBehaviour 
	{
        /// <summary>
        /// Receives the id given in the init data and one of the RESULT_* codes below.
        /// </summary>
        public delegate void OnMessageBoxResultType(string id, uint resultCode);
        /// <summary>
        /// Assigned by the owner after Init; while it is null, OnResultHandler ignores clicks.
        /// </summary>
        public OnMessageBoxResultType OnMessageBoxResult;

        /// <summary>
        /// Init-time settings for one box; the mediator builds it from a MessageBoxParams request.
        /// </summary>
        public struct MESSAGE_BOX_PARAMS
        {
            /// <summary>
            /// Button flags are distinct bits combined with |; for example, mode 6 (OK | YES_NO)
            /// shows OK, Yes and No and hides Close.
            /// </summary>
            public static uint BUTTONS_CLOSE    = 1;
            public static uint BUTTONS_OK       = 2;
            /// <summary>
            /// YES_NO alone enables both Yes and No, while YES and NO each enable a single button,
            /// so mode 8 shows only Yes.
            /// </summary>
            public static uint BUTTONS_YES_NO   = 4;
            public static uint BUTTONS_YES      = 8;
            public static uint BUTTONS_NO       = 16;

            public string title;
            public string caption;
            public uint mode;
            /// <summary>
            /// Null leaves the Image child as the prefab has it; a sprite is assigned to it and the
            /// child is activated.
            /// </summary>
            public Sprite imgSprite;
            /// <summary>
            /// True starts the three-frame deferred resize that Update drives.
            /// </summary>
            public bool resize;
            public string id;
            /// <summary>
            /// Optional; keys are BUTTONS_* flags, and each value replaces the text of that
            /// button's Label child.
            /// </summary>
            public Dictionary<uint, string> buttonLabels;
            public MESSAGE_BOX_PARAMS(string title, string caption, uint mode,
                Sprite imgSprite, bool resize, string id, Dictionary<uint, string> buttonLabels = null)
            {
                this.title = title;
                this.caption = caption;
                this.mode = mode;
                this.imgSprite = imgSprite;
                this.resize = resize;
                this.id = id;
                this.buttonLabels = buttonLabels;
            }
        }

        /// <summary>
        /// Result codes are numbered separately from the button flags: Close reports 0 even though
        /// its flag is 1.
        /// </summary>
        public const uint RESULT_CLOSE  = 0;
        public const uint RESULT_OK     = 1;
        public const uint RESULT_YES    = 2;
        public const uint RESULT_NO     = 3;

        private MESSAGE_BOX_PARAMS _data;
        /// <summary>
        /// Frame countdown read by Update: 3 after a resizing Init, and 0 means no pending work.
        /// </summary>
        private int _updateSizeOnNextFrame = 0;

        /// <summary>
        /// Cached by Init from fixed child paths; each stays null if its path is absent, and the
        /// code below checks for that.
        /// </summary>
        private GameObject _topSection;
        private GameObject _titleSection;
        private GameObject _captionSection;
        private GameObject _buttonArea;
        private GameObject _title;
        private GameObject _caption;

        /// <summary>
        /// Must run before GetThemeableElements, since that method only returns the references
        /// cached here.
        /// </summary>
        public void Init(MESSAGE_BOX_PARAMS initData)
        {
            _data           = initData;

            Transform tr    = null;

            tr              = transform.Find("BackPanel/TopSection");
            _topSection     = tr ? tr.gameObject : null;

            tr              = transform.Find("BackPanel/TopSection/TitleSection");
            _titleSection   = tr ? tr.gameObject : null;

            tr              = transform.Find("BackPanel/TopSection/CaptionSection");
            _captionSection = tr ? tr.gameObject : null;

            tr              = transform.Find("BackPanel/TopSection/ButtonArea");
            _buttonArea     = tr ? tr.gameObject : null;

            // Title and Caption are looked up under their cached sections, so a missing section
            // also leaves its text reference null.
            tr              = _titleSection   ? _titleSection.transform.Find("Title")      : null;
            _title          = tr ? tr.gameObject : null;

            tr              = _captionSection ? _captionSection.transform.Find("Caption")  : null;
            _caption        = tr ? tr.gameObject : null;
            
            SetTitle(initData.title);
            SetCaption(initData.caption);
            SetImage(initData.imgSprite);

            UpdateButtonsLayout(initData.mode, initData.buttonLabels);

            // The top section is hidden until it is sized; Update re-shows it on the next frame
            // and runs ResizeByContent one frame after that.
            if (initData.resize)
            {
                _updateSizeOnNextFrame  = 3;

                if (_topSection != null)
                {
                    _topSection.SetActive(false);
                }
            }

            // Moves this object to the end of its parent's child list, and Unity UI draws later
            // siblings above earlier ones.
            gameObject.transform.SetAsLastSibling();
        }

        /// <summary>
        /// Returns the references cached by Init through ref parameters so the caller can apply
        /// themers; any of them can be null.
        /// </summary>
        public void GetThemeableElements(ref GameObject topSection, ref GameObject titleSection, ref GameObject captionSection, ref GameObject buttonArea, ref GameObject title, ref GameObject caption)
        {
            topSection      = _topSection;
            titleSection    = _titleSection;
            captionSection  = _captionSection;
            buttonArea      = _buttonArea;
            title           = _title;
            caption         = _caption;
        }

		//
		// Modules control

		private void SetTitle(string title)
		{
            // Searches the full path again rather than using _title; a missing Title object or
            // Text component leaves the text unchanged.
            Transform tr = transform.Find("BackPanel/TopSection/TitleSection/Title");
            GameObject go = tr ? tr.gameObject : null;
            if (go)
            {
                Text text = go.GetComponent<Text>();
                if (text)
                {
                    text.text = title;
                }
            }
		}

        private void SetCaption(string caption)
        {
            // Same lookup pattern as SetTitle; the caption string is written as given once the
            // Text component exists.
            Transform tr = transform.Find("BackPanel/TopSection/CaptionSection/Caption");
            GameObject go = tr ? tr.gameObject : null;
            if (go)
            {
                Text text = go.GetComponent<Text>();
                if (text)
                {
                    text.text = caption;
                }
            }
        }

        private void SetImage(Sprite sprite)
        {
            Transform tr = transform.Find("BackPanel/TopSection/Image");
            GameObject imgGo = tr ? tr.gameObject : null;
            // The Image child is only touched when a sprite is given; with null it keeps its
            // prefab state, active or not.
            if (imgGo && sprite != null)
            {
                Image image = imgGo.GetComponent<Image>();
                if (image)
                {
                    image.sprite = sprite;
                }

                imgGo.SetActive(true);
            }
        }

        /// <summary>
        /// Update calls this one frame after the top section is re-shown, so the text heights it
        /// reads come from an active hierarchy.
        /// </summary>
        private void ResizeByContent()
        {
            if (_topSection != null)
            {
                _topSection.SetActive(true);
            }

            // Stacking below needs all three sections; if any is missing, the box keeps its prefab
            // layout apart from the re-activation above.
            if (_titleSection == null || _captionSection == null || _buttonArea == null)
            {
                return;
            }

            // A null or empty title collapses its section to height 0, which moves the caption up
            // to the top.
            if (_data.title == null || _data.title.Length == 0)
            {
                // Hide title section if there is no text

                RectTransform tit = _titleSection.transform as RectTransform;
                var vskip = tit.rect.height;
                tit.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
            }
            else
            {
                // Title resizing

                Transform tr = _title ? _title.transform : null;
                Text gt = tr ? tr.gameObject.GetComponent<Text>() : null;
                if (gt != null)
                {
                    // The section takes the height of its Text rect; for example, a title rect 40
                    // high makes the section 40 high.
                    float h = (gt.gameObject.transform as RectTransform).rect.height;
                    (_titleSection.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);
                }
            }

            // The caption follows the same rule: empty text gives height 0, otherwise the section
            // takes the Text rect height.
            if (_data.caption == null || _data.caption.Length == 0)
            {
                // Hide caption section if there is no text

                RectTransform cap = _captionSection.transform as RectTransform;
                var vskip = cap.rect.height;
                cap.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, 0);
            }
            else
            {
                // Caption resizing

                Transform tr = _caption ? _caption.transform : null;
                Text gt = tr ? tr.gameObject.GetComponent<Text>() : null;
                if (gt != null)
                {
                    float h = (gt.gameObject.transform as RectTransform).rect.height;
                    (_captionSection.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, h);
                }
            }

            // Shrunk caption sections to their texts, let's place them now one under another

            float tHeight = (_titleSection.transform    as RectTransform).rect.height;
            // Sections are stacked downward: with a title of 40 and a caption of 120, the caption
            // sits at y -40 and the button area at y -160.
            float cHeight = (_captionSection.transform  as RectTransform).rect.height;
            (_captionSection.transform  as RectTransform).anchoredPosition = new Vector2(0, -tHeight               );
            (_buttonArea.transform      as RectTransform).anchoredPosition = new Vector2(0, -(tHeight + cHeight)    );

            // The total is the top section's own height plus its three sections, for example 300 +
            // 40 + 120 + 60 = 520.
            float height = 0;

            if (_topSection     != null)
            {
                height += (_topSection.transform        as RectTransform).rect.height;
            }
            if (_titleSection   != null)
            {
                height += (_titleSection.transform      as RectTransform).rect.height;
            }
            if (_captionSection != null)
            {
                height += (_captionSection.transform    as RectTransform).rect.height;
            }
            if (_buttonArea     != null)
            {
                height += (_buttonArea.transform        as RectTransform).rect.height;
            }

            // Shifts the top section up by half the total, rounded, so a total of 520 places it at
            // y 260.
            if (_topSection != null)
            {
                (_topSection.transform as RectTransform).localPosition = new Vector3(0, Mathf.RoundToInt(height * 0.5f), 0);
            }
        }

		/// <summary>
		/// For each button found by path, this adds a click listener, sets visibility from mode,
		/// and overrides the label when buttonLabels has the matching flag key.
		/// </summary>
		private void UpdateButtonsLayout(uint mode, Dictionary<uint, string> buttonLabels)
		{
            Transform tr    = null;

            tr              = transform.Find("BackPanel/TopSection/CloseButton");
            GameObject btnClose = tr ? tr.gameObject : null;

            tr              = transform.Find("BackPanel/TopSection/ButtonArea/OKButton");
            GameObject btnOK = tr ? tr.gameObject : null;

            tr              = transform.Find("BackPanel/TopSection/ButtonArea/YesButton");
            GameObject btnYes = tr ? tr.gameObject : null;

            tr              = transform.Find("BackPanel/TopSection/ButtonArea/NoButton");
            GameObject btnNo = tr ? tr.gameObject : null;

            if (btnClose != null)
            {
                Button button = btnClose.GetComponent<Button>();
                if (button)
                {
                    button.onClick.AddListener(
                        () => {
                            OnClose();
                        }
                    );
                }

                // Visible only when the CLOSE bit (1) is set in mode.
                btnClose.SetActive((mode & MESSAGE_BOX_PARAMS.BUTTONS_CLOSE) != 0);

                // A null dictionary or a missing key keeps the prefab's label text.
                if (buttonLabels != null && buttonLabels.ContainsKey(MESSAGE_BOX_PARAMS.BUTTONS_CLOSE))
                {
                    tr              = btnClose.transform.Find("Label");
                    Text text       = tr ? tr.gameObject.GetComponent<Text>() : null;
                    if (text != null)
                    {
                        text.text   = buttonLabels[MESSAGE_BOX_PARAMS.BUTTONS_CLOSE];
                    }
                }
            }
            if (btnOK != null)
            {
                Button button = btnOK.GetComponent<Button>();
                if (button)
                {
                    button.onClick.AddListener(
                        () => {
                            OnOK();
                        }
                    );
                }

                // The OK bit is 2, so a mode of 1 shows Close alone.
                btnOK.SetActive((mode & MESSAGE_BOX_PARAMS.BUTTONS_OK) != 0);

                if (buttonLabels != null && buttonLabels.ContainsKey(MESSAGE_BOX_PARAMS.BUTTONS_OK))
                {
                    tr              = btnOK.transform.Find("Label");
                    Text text       = tr ? tr.gameObject.GetComponent<Text>() : null;
                    if (text != null)
                    {
                        text.text   = buttonLabels[MESSAGE_BOX_PARAMS.BUTTONS_OK];
                    }
                }
            }
            if (btnYes != null)
            {
                Button button = btnYes.GetComponent<Button>();
                if (button)
                {
                    button.onClick.AddListener(
                        () => {
                            OnYes();
                        }
                    );
                }

                // Either the YES_NO bit (4) or the YES bit (8) shows Yes, so mode 4 and mode 8
                // both show it.
                btnYes.SetActive((mode & MESSAGE_BOX_PARAMS.BUTTONS_YES_NO) != 0 
                    || (mode & MESSAGE_BOX_PARAMS.BUTTONS_YES) != 0);

                // The label key is BUTTONS_YES even when YES_NO is what made the button visible.
                if (buttonLabels != null && buttonLabels.ContainsKey(MESSAGE_BOX_PARAMS.BUTTONS_YES))
                {
                    tr              = btnYes.transform.Find("Label");
                    Text text       = tr ? tr.gameObject.GetComponent<Text>() : null;
                    if (text != null)
                    {
                        text.text   = buttonLabels[MESSAGE_BOX_PARAMS.BUTTONS_YES];
                    }
                }
            }
            if (btnNo != null)
            {
                Button button = btnNo.GetComponent<Button>();
                if (button)
                {
                    button.onClick.AddListener(
                        () => {
                            OnNo();
                        }
                    );
                }

                // Mirrors the Yes button: bit 4 or bit 16 shows it, and its label key is
                // BUTTONS_NO.
                btnNo.SetActive( (mode & MESSAGE_BOX_PARAMS.BUTTONS_YES_NO) != 0
                    || (mode & MESSAGE_BOX_PARAMS.BUTTONS_NO) != 0);

                if (buttonLabels != null && buttonLabels.ContainsKey(MESSAGE_BOX_PARAMS.BUTTONS_NO))
                {
                    tr              = btnNo.transform.Find("Label");
                    Text text       = tr ? tr.gameObject.GetComponent<Text>() : null;
                    if (text != null)
                    {
                        text.text   = buttonLabels[MESSAGE_BOX_PARAMS.BUTTONS_NO];
                    }
                }
            }
		}

        //
        // Reactors

        private void OnClose()
        {
            OnResultHandler(RESULT_CLOSE);
        }

        private void OnOK()
        {
            OnResultHandler(RESULT_OK);
        }

        private void OnYes()
        {
            OnResultHandler(RESULT_YES);
        }

        private void OnNo()
        {
            OnResultHandler(RESULT_NO);
        }

        /// <summary>
        /// All four button handlers end here with their RESULT_* code; the id comes from the init
        /// data that Init stored.
        /// </summary>
        private void OnResultHandler(uint returnCode)
        {
            if (OnMessageBoxResult != null)
            {
                OnMessageBoxResult(_data.id, returnCode);
            }
        }

        /// <summary>
        /// Counts down from the 3 set by Init: the first frame (3 to 2) re-shows the top section,
        /// the second (2 to 1) runs ResizeByContent, and the third (1 to 0) does nothing and ends
        /// the countdown.
        /// </summary>
        void Update()
        {
            if (_updateSizeOnNextFrame > 0)
            {
                _updateSizeOnNextFrame  -= 1;

                if (_updateSizeOnNextFrame == 2)
                {
                    if (_topSection != null)
                    {
                        _topSection.SetActive(true);
                    }
                }
                else
                if (_updateSizeOnNextFrame == 1)
                {
                    ResizeByContent();
                }
            }
        }
	}
}
