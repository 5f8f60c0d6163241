using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.Collections.Generic;
using alsanex.ralleria.view.components.ui;
using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components {
  /// <summary>
  /// Builds a panel of expandable spec chapters. Each chapter after the first is parented under the
  /// previous chapter's ChapterContent, so opening one chapter pushes every later chapter down.
  /// </summary>
  internal class SpecsViewBehavior : MonoBehaviour {

    public delegate void OnMenuButtonClickType (string id);
    public OnMenuButtonClickType OnClick;

    public GameObject ChaptersList = null;
    public GameObject ChapterTemplate = null;
    public GameObject SpecItemTemplate = null;

    private SmallIconButtonBehavior _closeButton = null;
    private Text _title = null;
    private Text _subTitle = null;

    // ----------------------------------------------------------------
    private string _titleBaseString = string.Empty;
    /// <summary>
    /// Chapter indexes handed out by AddChapter are positions in this list. They stay valid only
    /// until Cleanup clears it.
    /// </summary>
    private List<SPEC_CHAPTER> _chapters = new List<SPEC_CHAPTER>();
    // ----------------------------------------------------------------

    // ----------------------------------------------------------------
    #region MonoBehaviour Functions
    private void Awake () {
      Transform theTransform = null;

      theTransform = transform.Find ("CloseButton");
      // Each child lookup tolerates a missing object, leaving the field null so later calls skip
      // that part.
      _closeButton = (theTransform != null) ? (theTransform.gameObject.GetComponent<SmallIconButtonBehavior> ()) : (null);
      if (_closeButton != null) {
        _closeButton.OnClick = new SmallIconButtonBehavior.OnButtonClick (OnClickHandler);
      }

      theTransform = transform.Find ("Title");
      _title = (theTransform != null) ? (theTransform.gameObject.GetComponent<Text> ()) : (null);

      theTransform = transform.Find ("Subtitle");
      _subTitle = (theTransform != null) ? (theTransform.gameObject.GetComponent<Text> ()) : (null);
    } // Awake
    #endregion
    // ----------------------------------------------------------------

    // ----------------------------------------------------------------
    /// <summary>
    /// { closeButton, title, subtitle }
    /// </summary>
    public void SetUIData (Hashtable data) {
      if (_closeButton != null) {
        // Unlike title and subtitle, the closeButton key is not checked first, so data without it
        // passes null to SetData.
        _closeButton.SetData ((Hashtable)data ["closeButton"]);
        _closeButton.ApplyTheme ();
      }

      if (_title != null && data.ContainsKey ("title")) {
        _title.text = (string) ((Hashtable)data ["title"]) ["label"];
        // The label is kept as a format string, so SetTitleForBike can later fill {0} with a bike
        // name.
        this._titleBaseString = (string) ((Hashtable)data ["title"]) ["label"];
      }

      if (_subTitle != null && data.ContainsKey ("subtitle")) {
        _subTitle.text = (string) ((Hashtable)data ["subtitle"]) ["label"];

        LabelThemer labelThemer = _subTitle.gameObject.GetComponent<LabelThemer>();
        if (labelThemer != null) {
          labelThemer.ApplyTheme ();
        }
      }
    } // SetUIData

    public void SetTitleForBike (string bikeName) {
      // With a base of "{0} specs" and bikeName "X1" this gives "X1 specs". If SetUIData never set
      // a title, the base is empty and so is the result.
      string title = string.Format (this._titleBaseString, bikeName);
      if (this._title != null) {
        this._title.text = title;
      }
    }
    // ----------------------------------------------------------------


    // ----------------------------------------------------------------
    // Event Handling and Listener Functions
    private void OnClickHandler (string id) {
      if (OnClick != null) {
        OnClick (id);
      }
    }
    // ----------------------------------------------------------------


    // ----------------------------------------------------------------
    /// <summary>
    /// Destroy all UI elements that construct the chapters
    /// </summary>
    public void Cleanup () {

      // Spec items are destroyed explicitly before their chapter, although they are parented
      // inside it.
      for (int i = 0; i < this._chapters.Count; ++i) {
        SPEC_ITEM[] chapterItems = this._chapters [i].items.ToArray ();
        for (int k = 0; k < chapterItems.Length; ++k) {
          if (chapterItems [k].gameObject) {
            GameObject.Destroy (chapterItems [k].gameObject);
          }
        }
        GameObject.Destroy (this._chapters [i].gameObject);
      }
      // Clearing the list resets chapter indexing, so the next AddChapter returns 0 and parents
      // under ChaptersList again.
      this._chapters.Clear ();
    } // Cleanup
    // ----------------------------------------------------------------


    // ----------------------------------------------------------------
    private class SPEC_ITEM {

      public string leftSideString;
      public string rightSideString;
      public GameObject gameObject;

      public SPEC_ITEM (string _leftSideString, string _rightSideString, GameObject _gameObject) {
        this.leftSideString = _leftSideString;
        this.rightSideString = _rightSideString;
        this.gameObject = _gameObject;
      }
    }
    // ----------------------------------------------------------------


    // ----------------------------------------------------------------
    private class SPEC_CHAPTER {
      public string title = string.Empty;
      public GameObject gameObject;
      public List<SPEC_ITEM> items = new List<SPEC_ITEM> ();
      public float contentHeight;
      public bool open = false;

      public SPEC_CHAPTER (string _title, GameObject _gameObject) {
        this.title = _title;
        this.gameObject = _gameObject;
      }
    }
    // ----------------------------------------------------------------


    // ----------------------------------------------------------------
    /// <summary>
    /// Create a new chapter, add it to the list of chapters, and position it accordingly.
    ///   Chapter objects are pretty lightweight - a label and two buttons
    /// </summary>
    public int AddChapter (string title) {

      if (ChapterTemplate != null && ChaptersList != null) {

        // create the chapter
        GameObject newChapter = Instantiate (ChapterTemplate) as GameObject;

        if (newChapter != null) {
          // The first chapter is anchored to the top of ChaptersList. Later ones are anchored to
          // the bottom of the previous chapter's content.
          bool isFirstChapter = (_chapters.Count == 0);

          // set the transform attributes of the chapter
          RectTransform rect = newChapter.transform as RectTransform;
          Transform parent = null;

          // if not the first chapter, need to target the ChapterContent object of the last added chapter
          if (isFirstChapter) {
            parent = ChaptersList.transform;
          } else {
            // The chain only holds if the template has a ChapterContent child. Without it, the new
            // instance is left unparented and -1 is returned.
            parent = _chapters [_chapters.Count - 1].gameObject.transform.Find ("ChapterContent");
          }

          if (parent == null) {
            return -1;
          }

          // set parent
          rect.SetParent (parent);
          newChapter.SetActive (true);

          // position it
          rect.anchorMin = new Vector2 (0, (isFirstChapter) ? (1) : (0));
          rect.anchorMax = new Vector2 (1, (isFirstChapter) ? (1) : (0));
          rect.pivot = new Vector2 (0.5f, 1f);
          rect.sizeDelta = Vector2.zero;
          rect.anchoredPosition = Vector2.zero;
          rect.localScale = new Vector3 (1f, 1f, 1f);

          // resize it according to the template's height
          rect.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, (ChapterTemplate.transform as RectTransform).rect.height);

          // fill the data
          Text label = newChapter.GetComponentInChildren<Text> ();
          if (label != null) { label.text = title; }

          // bind the expand|collapse buttons
          Transform theTransform = null;

          theTransform = newChapter.transform.Find ("ExpandButton");
          Button expandButton = (theTransform != null) ? (theTransform.gameObject.GetComponent<Button> ()) : (null);
          if (expandButton != null) {
            int chapterIndex = 0;
            // The index is captured by value at creation time. It equals this chapter's position
            // only because the chapter is appended right after, and it is never renumbered.
            chapterIndex = _chapters.Count; // need a local copy of the (current) chapter index (closure issue)
            expandButton.onClick.AddListener (
              () => {
                OnExpandChapter (chapterIndex);
              }
            );
          }

          theTransform = newChapter.transform.Find ("CollapseButton");
          Button collapseButton = (theTransform != null) ? (theTransform.gameObject.GetComponent<Button> ()) : (null);
          if (collapseButton != null) {
            int chapterIndex = 0;
            chapterIndex = _chapters.Count; // need a local copy of the (current) chapter index (closure issue)
            collapseButton.onClick.AddListener (
              () => {
                OnCollapseChapter (chapterIndex);
              }
            );
          }

          // add the chapter to the chapters list
          _chapters.Add (new SPEC_CHAPTER (title, newChapter));
        }

        // chapters are resized during each collapse|expand action or when adding new specs

        // resize the chapters list container by the height of each chapter
        float height = (float) (_chapters.Count) * (ChapterTemplate.transform as RectTransform).rect.height;
        (ChaptersList.transform as RectTransform).SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, height);

        // This also runs when Instantiate gave null and nothing was added. It then returns the
        // index of the previous chapter, or -1 if there is none.
        return _chapters.Count - 1; // return the currently added chapter to the list
      }

      return -1;
    } // AddChapter


    /// <summary>
    /// lineIndex runs from 1 to lineCount. rightSide places the item in the right column (51%–100%
    /// of the width) instead of the left one (0%–49%), leaving a 2% gap between them.
    /// </summary>
    public void AddSpecToChapter (int index, int lineIndex, int lineCount, string leftString, string rightString, bool rightSide) {
      // sanity checks
      if (index < 0 || index >= _chapters.Count) {
        return;
      }

      if (SpecItemTemplate == null) {
        return;
      }

      // instantiate the new spec item
      GameObject newSpecItem = Instantiate (SpecItemTemplate) as GameObject;

      // move it to the proper chapter's specs container
      Transform parent = _chapters [index].gameObject.transform.Find ("ChapterContent/SpecsContainer");
      // The item parents under ChapterContent/SpecsContainer. If that path is missing, parent is
      // null and the item lands at the scene root.
      newSpecItem.transform.SetParent (parent);
      newSpecItem.SetActive (true);

      // position it
      float lineHeight = (SpecItemTemplate.transform as RectTransform).rect.height;

      RectTransform rect = newSpecItem.transform as RectTransform;
      rect.anchorMin = new Vector2 ((rightSide) ? (0.51f) : (0f), 0);
      rect.anchorMax = new Vector2 ((rightSide) ? (1f) : (0.49f), 0);
      rect.pivot = new Vector2 (0.5f, 1f);
      // Items are anchored to the bottom and placed upward from it. With lineCount 3 and a 20-unit
      // line, line 1 sits at y=60 and line 3 at y=20, so their top pivots stack line 1 highest.
      rect.anchoredPosition = new Vector2 (0, ((lineCount - lineIndex + 1) * lineHeight)); // offset the anchor's position according to its line index
      rect.localScale = new Vector3 (1f, 1f, 1f);
      rect.sizeDelta = Vector2.zero;
      rect.SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, lineHeight);

      // fill the data in
      Transform theTransform = null;

      theTransform = newSpecItem.transform.Find ("LeftSideLabel");
      Text leftLabel = (theTransform != null) ? (theTransform.gameObject.GetComponent<Text> ()) : (null);
      if (leftLabel != null) {
        leftLabel.text = leftString;
      }

      theTransform = newSpecItem.transform.Find ("RightSideLabel");
      Text rightLabel = (theTransform != null) ? (theTransform.gameObject.GetComponent<Text> ()) : (null);
      if (rightLabel != null) {
        rightLabel.text = rightString;
      }

      // disable the (bottom) separator object for the last line
      if (lineIndex == lineCount) {
        theTransform = newSpecItem.transform.Find ("Separator");
        if (theTransform != null) {
          theTransform.gameObject.SetActive (false);
        }
      }
    } // AddSpecToChapter


    /// <summary>
    /// This must be called after the specs are added and before expanding the chapter. Until then
    /// contentHeight stays 0 and expanding shows nothing.
    /// </summary>
    public void UpdateChapterContentHeight (int index, int lineCount) {
      // sanity checks
      if (index < 0 || index >= _chapters.Count) {
        return;
      }

      // update the chapter content range
      float lineHeight = (SpecItemTemplate.transform as RectTransform).rect.height;
      // For example, a 20-unit line and 5 lines give 100. This is the height the chapter opens to.
      _chapters [index].contentHeight = (float) (lineHeight * lineCount);
    }


    /// <summary>
    /// Reorganizes the (top/bottom) separators of chapters according to their open state
    /// </summary>
    public void UpdateChapterSeparators () {

      if (_chapters.Count == 0) {
        return;
      }

      // in only one step, update the separators of the current chapter configuration

      for (int i = 0; i < _chapters.Count; ++i) {

        SPEC_CHAPTER chapter = _chapters [i];

        // sanity checks
        if (chapter.gameObject == null) {
          continue;
        }

        // are we updating an opened or closed chapter
        Transform theTransform = null;

        theTransform = chapter.gameObject.transform.Find ("BottomSeparator");
        if (theTransform != null) {
          // Open chapters show a bottom separator and a faint white background at alpha 20 out of
          // 255. Closed chapters hide the separator and make the background fully transparent.
          theTransform.gameObject.SetActive (chapter.open);
        }

        theTransform = chapter.gameObject.transform.Find ("Background");
        Image background = (theTransform != null) ? (theTransform.gameObject.GetComponent<Image>()) : (null);
        if (background != null) {
           background.color = (chapter.open) ? (new Color32 (255, 255, 255, 20)) : (new Color32 (255, 255, 255, 0));
        }
      }

      // the latter chapter must have its leading separator ON 
      SPEC_CHAPTER lastChapter = _chapters [_chapters.Count - 1];
      if (lastChapter.gameObject != null) {
        Transform theTransform = lastChapter.gameObject.transform.Find ("BottomSeparator");
        if (theTransform != null) {
          theTransform.gameObject.SetActive (true);
        }
      }
    } // UpdateChapterSeparators


    /// <summary>
    /// Resizes the ChaptersList according to the opened|closed state of all chapters
    /// </summary>
    private void ResizeChaptersList () {

      // sanity checks
      if (ChapterTemplate == null) {
        return;
      }

      // the chapters list container
      Transform theTransform = base.transform.Find ("Specs/Chapters");
      if (theTransform != null) {
        float height = 0f;

        // Each chapter adds its header height, and open chapters add their content height. For
        // example, two 40-unit headers with one open chapter of 100 give 180.
        foreach (SPEC_CHAPTER chapter in _chapters) {
          // offset the container by the (fixed) height of a single chapter label and buttons container
          height += (ChapterTemplate.transform as RectTransform).rect.height;

          // open chapters will always attempt to extend their height in accordance with the amount of specs it contains
          if (chapter.open) {
            height += chapter.contentHeight;
          }
        }

        // resize the chapter list container according to the content size
        (theTransform as RectTransform).SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, height);
      }
    } // ResizeChaptersList


    /// <summary>
    /// Open|expands a single spec chapter
    /// </summary>
    private void OnExpandChapter (int index) {

      Transform theTransform = null;

      // sanity checks
      if (index < 0 || index >= _chapters.Count) {
        return;
      }

      // OnClick is reached through OnClickHandler, which skips it when no listener is
      // assigned.
      OnClickHandler ("expand_chapter");

      // The open flag is set before the null check, so ResizeChaptersList still counts this
      // chapter even if its object is gone.
      _chapters[index].open = true;

      // get UI components
      GameObject chapter = _chapters [index].gameObject;
      if (chapter == null) {
        return;
      }

      // set the target's height | collapse
      theTransform = chapter.transform.Find ("ChapterContent/SpecsContainer");
      if (theTransform != null) {
        (theTransform as RectTransform).SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, _chapters[index].contentHeight);
      }

      theTransform = chapter.transform.Find ("ChapterContent");
      if (theTransform != null) {
        (theTransform as RectTransform).SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, _chapters[index].contentHeight);
      }


      // toggle expand|collapse buttons
      theTransform = chapter.transform.Find ("ExpandButton");
      if (theTransform != null) {
        theTransform.gameObject.SetActive (false);
      }

      theTransform = chapter.transform.Find ("CollapseButton");
      if (theTransform != null) {
        theTransform.gameObject.SetActive (true);
      }

      // update chapter list and specificatopms container(s) size(s)
      ResizeChaptersList ();

      // update chapters separator objects' states
      UpdateChapterSeparators ();
    } // OnExpandChapter


    /// <summary>
    /// Close|collapses a single spec chapter
    /// </summary>
    private void OnCollapseChapter (int index) {
      Transform theTransform = null;

      // sanity checks
      if (index < 0 || index >= _chapters.Count) {
        return;
      }

      // OnClick is reached through OnClickHandler here as well.
      OnClickHandler ("collapse_chapter");

      _chapters[index].open = false;

      // get UI components
      GameObject chapter = _chapters [index].gameObject;
      if (chapter == null) {
        return;
      }


      // toggle height | collapse
      theTransform = chapter.transform.Find ("ChapterContent/SpecsContainer");
      if (theTransform != null) {
        (theTransform as RectTransform).SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, 0f);
      }

      theTransform = chapter.transform.Find ("ChapterContent");
      if (theTransform != null) {
        (theTransform as RectTransform).SetSizeWithCurrentAnchors (RectTransform.Axis.Vertical, 0f);
      }


      // toggle expand|collapse buttons
      theTransform = chapter.transform.Find ("ExpandButton");
      if (theTransform != null) {
        theTransform.gameObject.SetActive (true);
      }

      theTransform = chapter.transform.Find ("CollapseButton");
      if (theTransform != null) {
        theTransform.gameObject.SetActive (false);
      }


      // update chapter list and specificatopms container(s) size(s)
      ResizeChaptersList ();

      // update chapters separator objects' states
      UpdateChapterSeparators ();
    } // OnCollapseChapter



    /// <summary>
    /// Open|expands a single spec chapter
    /// </summary>
    public void ExpandChapter (int index) {
      // Expanding from code goes through the same path as a click, so it also reports
      // "expand_chapter" to OnClick.
      OnExpandChapter (index);
    }


    /// <summary>
    /// Close|collapses a single spec chapter
    /// </summary>
    public void CollapseChapter (int index) {
      OnCollapseChapter (index);
    }
    // ----------------------------------------------------------------
  }
} // namespace
