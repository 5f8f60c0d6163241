/*
 * Drives a share dialog: Awake looks up the title, subtitle, image, caption and button children by
 * path and wires their click events, Init and SetUIData fill in the image, caption and labels, and
 * VisibleShareButtons hides share buttons and places the rest. Pressing a share or download button
 * reports a SHARE_RESULT through OnResult and then hides the view through the animator and canvas
 * group. The close button only reports CLOSE, and the garage button's id is passed on through
 * OnClick. Init creates a sprite that Cleanup destroys once the image is no longer needed.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace alsanex.ralleria.view.components
{
	class ShareViewBehavior : MonoBehaviour
	{
		/// <summary>
		/// Input for Init: the texture to show as the shared image and its caption text; Init reads
		/// img's width and height, so img must be non-null when the image child exists.
		/// </summary>
		public class SHARE_VIEW_PARAMS
		{
			public Texture2D img;
			public string caption = string.Empty;

			public SHARE_VIEW_PARAMS(Texture2D _img, string _caption)
			{
				img = _img;
				caption = _caption;
			}
		}

		public delegate void OnMenuButtonClickType(string id);
		public delegate void OnResultType(ShareViewBehavior.SHARE_RESULT resultCode);

		public enum SHARE_RESULT
		{
			CLOSE,
			FACEBOOK,
			TWITTER,
			EMAIL,
			DOWNLOAD
		};

		/// <summary>
		/// If no handler is attached, the share and download buttons still hide the view and the
		/// close button does nothing.
		/// </summary>
		public ShareViewBehavior.OnResultType OnResult;
		/// <summary>
		/// Receives the id that the garage button hands to OnButtonClick.
		/// </summary>
		public ShareViewBehavior.OnMenuButtonClickType OnClick;

		/// <summary>
		/// Each GameObject and component pair is filled in Awake; a pair stays null when its child
		/// path is missing.
		/// </summary>
		GameObject _title;
		Text _titleCmp;
		GameObject _subtitle;
		Text _subtitleCmp;

		GameObject _shareImg;
		Image _shareImgCmp;

		GameObject _caption;
		Text _captionCmp;

		GameObject _closeButton;
		SmallIconButtonBehavior _closeButtonCmp;
		GameObject _backToMyGarageButton;
		BigIconButtonBehavior _backToMyGarageButtonCmp;

		GameObject _facebookButton;
		Button _facebookButtonCmp;
		GameObject _twitterButton;
		Button _twitterButtonCmp;
		GameObject _emailButton;
		Button _emailButtonCmp;
		GameObject _downloadButton;
		Button _downloadButtonCmp;

		/// <summary>
		/// Both are optional; Start and Show skip whichever component is absent.
		/// </summary>
		Animator _animator = null;
		CanvasGroup _canvasGroup = null;

        private void Start()
        {
            this._animator = this.GetComponent<Animator>();
            this._canvasGroup = this.GetComponent<CanvasGroup>();
            // Start runs after Awake, so the view begins with the animator's Show flag off while
            // the canvas group still accepts input.
            if (this._animator)
                this._animator.SetBool("Show", false);
            if ((bool)(UnityEngine.Object)this._canvasGroup)
                this._canvasGroup.blocksRaycasts = this._canvasGroup.interactable = true;
        }

		/// <summary>
		/// 「Unity」Awake
		/// </summary>
		void Awake()
		{
			// Paths are relative to this object; Transform.Find returns null for a missing child,
			// which leaves the field and its component null instead of failing.
			Transform temp = null;
			temp = transform.Find("ContentPanel/Title");
			_title = temp != null ? temp.gameObject : null;
			if (_title != null)
			{
				_titleCmp = _title.GetComponent<Text>();
			}
			temp = transform.Find("ContentPanel/Subtitle");
			_subtitle = temp != null ? temp.gameObject : null;
			if (_subtitle != null)
			{
				_subtitleCmp = _subtitle.GetComponent<Text>();
			}

			temp = transform.Find("ContentPanel/SharedImageContainer/SharedImage");
            _shareImg = temp != null ? temp.gameObject : null;
			if (_shareImg != null)
            {
				_shareImgCmp = _shareImg.GetComponent<Image>();
			}

			temp = transform.Find("ContentPanel/Caption");
			_caption = temp != null ? temp.gameObject : null;
			if (_caption)
            {
				_captionCmp = _caption.GetComponent<Text>();
			}

			temp = transform.Find("CloseButton");
			_closeButton = temp != null ? temp.gameObject : null;
			if (_closeButton != null)
			{
				_closeButtonCmp = _closeButton.GetComponent<SmallIconButtonBehavior>();
				// The small icon button calls back with an id, which OnClose ignores and turns
				// into a CLOSE result.
				_closeButtonCmp.OnClick = OnClose;
			}

			temp = transform.Find("ContentPanel/ButtonArea/GarageButtonBackground/BackToMyGarageButton");
			_backToMyGarageButton = temp != null ? temp.gameObject : null;
			if (_backToMyGarageButton != null)
			{
				_backToMyGarageButtonCmp = _backToMyGarageButton.GetComponent<BigIconButtonBehavior>();
				// The garage button's id goes to OnClick rather than OnResult.
				_backToMyGarageButtonCmp.OnClick = OnButtonClick;
			}

			temp = transform.Find("ContentPanel/ButtonArea/FacebookButton");
			_facebookButton = temp != null ? temp.gameObject : null;
			if (_facebookButton != null)
			{
				_facebookButtonCmp = _facebookButton.GetComponent<Button>();
				// Share buttons use the standard UI Button event; each handler reports its result
				// and then hides the view.
				_facebookButtonCmp.onClick.AddListener(() => { this.OnFacebook(); });
			}
			temp = transform.Find("ContentPanel/ButtonArea/TwitterButton");
			_twitterButton = temp != null ? temp.gameObject : null;
			if (_twitterButton != null)
			{
				_twitterButtonCmp = _twitterButton.GetComponent<Button>();
				_twitterButtonCmp.onClick.AddListener(() => { this.OnTwitter(); });
			}
			temp = transform.Find("ContentPanel/ButtonArea/EMailButton");
			_emailButton = temp != null ? temp.gameObject : null;
			if (_emailButton)
			{
				_emailButtonCmp = _emailButton.GetComponent<Button>();
				_emailButtonCmp.onClick.AddListener(() => { this.OnEMail(); });
			}

			temp = transform.Find("ContentPanel/ButtonArea/DownloadButton");
			_downloadButton = temp != null ? temp.gameObject : null;
			if (_downloadButton != null)
			{
				_downloadButtonCmp = _downloadButton.GetComponent<Button>();
				_downloadButtonCmp.onClick.AddListener(() => { this.OnDownload(); });
			}
		}

		public void Init(SHARE_VIEW_PARAMS data)
        {
			// Only components found in Awake are updated, but data itself must be non-null.
			if (_captionCmp != null)
            {
				_captionCmp.text = data.caption;
			}

			if (_shareImgCmp != null)
            {
				// Each call makes a new sprite covering the whole texture with a centred pivot;
				// Cleanup destroys only the sprite currently assigned.
				_shareImgCmp.sprite = Sprite.Create(data.img, new Rect(0, 0, data.img.width, data.img.height), new Vector2(0.5f, 0.5f));
			}
		}

        /// <summary>
        /// シェアボタンの表示を切り替え、表示数に応じてレイアウトを決める
        /// </summary>
        /// <param name="showFacebookBtn">Facebookボタン表示フラグ</param>
        /// <param name="showTwitterBtn">Twitterボタン表示フラグ</param>
        /// <param name="showEmailBtn">Emailボタン表示フラグ</param>
        public void VisibleShareButtons(bool showFacebookBtn, bool showTwitterBtn, bool showEmailBtn)
        {
            // Starts at four for Facebook, Twitter, Email and Download; Download is always
            // counted, so the result ranges from 1 to 4. Buttons are only deactivated here, never
            // reactivated, and the three share buttons must exist.
            int visibleNum = 4;
            //ボタン非表示
            if (showFacebookBtn == false)
            {
                _facebookButton.SetActive(showFacebookBtn);
                visibleNum -= 1;
            }

            if (showTwitterBtn == false)
            {
                _twitterButton.SetActive(showTwitterBtn);
                visibleNum -= 1;
            }

            if (showEmailBtn == false)
            {
                _emailButton.SetActive(showEmailBtn);
                visibleNum -= 1;
            }

            //表示しているボタン数によってレイアウトを決める。
            switch (visibleNum)
            {
                // Only Download remains, so it is centred.
                case 1:
                    RectTransform rt = _downloadButton.transform as RectTransform;
                    rt.anchoredPosition = Vector2.zero;
                    rt.anchorMin = new Vector2(0.5f, 0.5f);
                    rt.anchorMax = new Vector2(0.5f, 0.5f);
                    rt.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    break;
                // Exactly one share button is visible; the later checks override the Facebook
                // default, so rt1 ends on the visible one. Example: Facebook false, Twitter true,
                // Email false gives 4 - 1 - 1 = 2, and Twitter goes to 0.35 with Download at 0.65.
                case 2:
                    RectTransform rt1 = _facebookButton.transform as RectTransform;
                    if (showTwitterBtn)
                    {
                        rt1 = _twitterButton.transform as RectTransform;

                    }
                    if (showEmailBtn)
                    {
                        rt1 = _emailButton.transform as RectTransform;

                    }
                    rt1.anchoredPosition = Vector2.zero;
                    rt1.anchorMin = new Vector2(0.35f, 0.5f);
                    rt1.anchorMax = new Vector2(0.35f, 0.5f);
                    rt1.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    RectTransform downRt1 = _downloadButton.transform as RectTransform;
                    downRt1.anchoredPosition = Vector2.zero;
                    downRt1.anchorMin = new Vector2(0.65f, 0.5f);
                    downRt1.anchorMax = new Vector2(0.65f, 0.5f);
                    downRt1.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    break;
                // Two share buttons remain, placed at 0.25 and 0.5 with Download at 0.75; the
                // default pair Twitter and Email applies when Facebook is the hidden one, and the
                // branches swap in Facebook when Twitter or Email is hidden.
                case 3:
                    RectTransform temptransR2 = _twitterButton.transform as RectTransform;
                    RectTransform rt2 = _emailButton.transform as RectTransform;
                    if (showTwitterBtn == false)
                    {
                        temptransR2 = _facebookButton.transform as RectTransform;
                        rt2 = _emailButton.transform as RectTransform;

                    }
                    else if(showEmailBtn == false)
                    {
                        temptransR2 = _facebookButton.transform as RectTransform;
                        rt2 = _twitterButton.transform as RectTransform;
                    }
                    temptransR2.anchoredPosition = Vector2.zero;
                    temptransR2.anchorMin = new Vector2(0.25f, 0.5f);
                    temptransR2.anchorMax = new Vector2(0.25f, 0.5f);
                    temptransR2.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    rt2.anchoredPosition = Vector2.zero;
                    rt2.anchorMin = new Vector2(0.5f, 0.5f);
                    rt2.anchorMax = new Vector2(0.5f, 0.5f);
                    rt2.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    RectTransform downRt2 = _downloadButton.transform as RectTransform;
                    downRt2.anchoredPosition = Vector2.zero;
                    downRt2.anchorMin = new Vector2(0.75f, 0.5f);
                    downRt2.anchorMax = new Vector2(0.75f, 0.5f);
                    downRt2.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    break;
                // With all four visible, the positions set in the scene are left unchanged.
                default:
                    break;
            }
        }

		/// <summary>
		/// Expects title and subTitle entries, each a Hashtable with a label string, and a
		/// backToMyGarageButton entry passed to the button as is. Hashtable returns null for a
		/// missing key, so a missing entry makes the label lookup throw when the matching component
		/// exists.
		/// </summary>
		public void SetUIData(Hashtable data)
        {
			if (_titleCmp != null)
            {
				Hashtable titleData = (Hashtable)data["title"];
				_titleCmp.text = (string)titleData["label"];
			}

			if (_subtitleCmp != null)
            {
				Hashtable subTitleData = (Hashtable)data["subTitle"];
				_subtitleCmp.text = (string)subTitleData["label"];
			}

			if (_backToMyGarageButtonCmp != null)
			{
				_backToMyGarageButtonCmp.SetData((Hashtable)data["backToMyGarageButton"]);
			}
		}

		/// <summary>
		/// Hands out objects for external styling through ref parameters; the garage value is the
		/// button's parent background object. Both the close and garage buttons must have been
		/// found, or this throws.
		/// </summary>
		public void GetThemeableElements(ref GameObject title, ref GameObject subtitle, ref GameObject closeButton, ref GameObject garageButtonBackground)
		{
			title = _title;
			subtitle = _subtitle;
			closeButton = _closeButtonCmp.gameObject;
			garageButtonBackground = _backToMyGarageButtonCmp.transform.parent.gameObject;
		}

		/// <summary>
		/// Drives the animator's Show flag and sets raycast blocking and interactability together,
		/// so a hidden view stops receiving clicks.
		/// </summary>
		void Show(bool show)
        {
			if (this._animator)
				this._animator.SetBool("Show", show);

			if ((bool)(UnityEngine.Object)this._canvasGroup)
				this._canvasGroup.blocksRaycasts = this._canvasGroup.interactable = show;
		}

		public void Cleanup()
		{
			// Destroys the sprite made in Init; DestroyImmediate removes it at once rather than at
			// the end of the frame.
			if (_shareImgCmp != null && _shareImgCmp.sprite != null)
			{
				DestroyImmediate(_shareImgCmp.sprite);
			}
		}

        // View event handling...
        private void OnClose(string id)
        {
			// Close reports CLOSE but does not call Show, so hiding is left to the OnResult
			// handler.
			if (OnResult != null)
            {
				OnResult(ShareViewBehavior.SHARE_RESULT.CLOSE);
            }
		}

        private void OnFacebook()
        {
			// The result is reported before hiding, so the handler runs while the view is still
			// interactive.
			if (OnResult != null)
            {
				OnResult(ShareViewBehavior.SHARE_RESULT.FACEBOOK);
			}
			Show(false);
		}

        private void OnTwitter()
        {
			if (OnResult != null)
            {
				OnResult(ShareViewBehavior.SHARE_RESULT.TWITTER);
			}
			Show(false);
		}

        private void OnEMail()
        {
			if (OnResult != null)
            {
				OnResult(ShareViewBehavior.SHARE_RESULT.EMAIL);
			}
			Show(false);
		}

        private void OnDownload()
        {
			if (OnResult != null)
            {
				OnResult(ShareViewBehavior.SHARE_RESULT.DOWNLOAD);
            }
			Show(false);
		}

        private void OnButtonClick(string buttonId)
        {
			if (OnClick != null)
            {
				OnClick(buttonId);
            }
		}
	}
}
