/*
 * A two-position switch built from named child objects. Init finds "InputAreaButton", the two
 * labels and "CursorArea/Cursor", and routes button clicks to OnClick. OnClick flips the state,
 * calls SetState and then notifies OnToggled. SetState can snap the cursor and label colors into
 * place at once. Otherwise it only records target values, and Update eases the cursor and colors
 * toward them every frame. SetState and Update do nothing unless the cursor and both Text
 * components were found.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.view.components {
  public class ToggleButtonBehavior : MonoBehaviour {

    public delegate void OnToggledType (uint state);
    public OnToggledType OnToggled;

    public float  ToggleSpeed = 0.1f;
    public Color  OffLabelColor = new Color (1f, 1f, 1f);
    public Color  OnLabelColor = new Color (0f, 0f, 0f);

    public const uint TOGGLE_STATE_OFF = 0;
    public const uint TOGGLE_STATE_ON  = 1;

    /// <summary>
    /// Holds TOGGLE_STATE_OFF or TOGGLE_STATE_ON; SetState places the cursor for OFF only when the
    /// value is exactly OFF, and any other value is drawn at the ON side.
    /// </summary>
    private uint _state  = TOGGLE_STATE_OFF;

    private GameObject _leftSideLabel   = null;
    private GameObject _rightSideLabel  = null;
    private GameObject _inputButton     = null;
    private GameObject _cursor          = null;

    private Text _leftSideLabelCmp      = null;
    private Text _rightSideLabelCmp     = null;
    

    private string _leftSideString  = string.Empty;
    private string _rightSideString = string.Empty;

    /// <summary>
    /// The x anchor and x pivot that Update moves the cursor toward: 0 puts it at the left (off)
    /// and 1 at the right (on).
    /// </summary>
    private float _targetXAnchor    = 0f;
    private float _targetXPivot     = 0f;

    // ----------------------------------------------------------------
    /// <summary>
    /// Getter/Setter Properties
    /// </summary>
    public uint State {
      get { return this._state; }
      // The field is assigned before SetState runs, so the value is kept even when SetState
      // returns early for missing children; the cursor then slides rather than snapping.
      set { this._state = value; this.SetState (value); }
    }

    public String LeftSideString { 
      get { return this._leftSideString; }
      // Passes the cached label object; before Awake this is null, so only the string is stored
      // and no Text is changed.
      set { this._leftSideString = value; this.SetLeftSideString (value, this._leftSideLabel); }
    }

    public String RightSideString { 
      get { return this._rightSideString; }
      set { this._rightSideString = value; this.SetRightSideString (value, this._rightSideLabel); }
    }
    // ----------------------------------------------------------------


    // ----------------------------------------------------------------
    #region MonoBehaviour Functions
    private void Awake () {
      this.Init ();
    }

    private void Init () {
      // get required ui elements
      Transform theTransform = null;
      theTransform = base.transform.Find ("InputAreaButton");
      this._inputButton = (theTransform) ? (theTransform.gameObject) : (null);
      if (this._inputButton != null) {
        Button rootButton = this._inputButton.GetComponent<Button> ();
        if (rootButton != null) {
          rootButton.onClick.AddListener (() => {
            this.OnClick ();
          });
        }
      }

      theTransform = base.transform.Find ("LeftSideLabel");
      this._leftSideLabel = (theTransform) ? (theTransform.gameObject) : (null);
      if (this._leftSideLabel != null){
        this._leftSideLabelCmp = this._leftSideLabel.GetComponent<Text> ();
        if (this._leftSideLabelCmp != null) {
          // Seeds the stored string from the scene text, so the getter returns what the label
          // shows until a setter runs.
          this._leftSideString = this._leftSideLabelCmp.text;
        }
      }

      theTransform = base.transform.Find ("RightSideLabel");
      this._rightSideLabel = (theTransform) ? (theTransform.gameObject) : (null);
      if (this._rightSideLabel != null){
        this._rightSideLabelCmp = this._rightSideLabel.GetComponent<Text> ();
        if (this._rightSideLabelCmp != null) {
          this._rightSideString = this._rightSideLabelCmp.text;
        }
      }

      // After this lookup, Init calls SetState with immediately set, so the cursor starts at its
      // state's side instead of sliding there on the first frames.
      theTransform = base.transform.Find ("CursorArea/Cursor");
      this._cursor = (theTransform) ? (theTransform.gameObject) : (null);

      // setup its initial state
      this.SetState (this._state, true);
    }
    #endregion
    // ----------------------------------------------------------------

    // ----------------------------------------------------------------------
    /// <summary>
    /// Hand the caller with the game objects and their respective parents that can be affected from theming
    /// </summary>
    public void GetThemeableElements (ref GameObject frame, ref GameObject cursor) {
      // special cases since this one was originally setup on the UI, as an individual component
      cursor = this._cursor;
      // Returned through ref parameters; cursor is null if "CursorArea/Cursor" was not found,
      // while frame is always this toggle's own object.
      frame = base.gameObject;
    }
    // ----------------------------------------------------------------------


    // ----------------------------------------------------------------
    // Private utility methods (for getters/setters)
    private void SetRightSideString (String value, GameObject rightSideLabel) {
      this._rightSideString = value;
      if (rightSideLabel != null) {
        Text label = rightSideLabel.GetComponent<Text> ();
        if (label) {
          label.text = value;
        }
      }
    } // SetRightSideString

    private void SetLeftSideString (String value, GameObject leftSideLabel) {
      this._leftSideString = value;
      if (leftSideLabel != null) {
        Text label = leftSideLabel.GetComponent<Text> ();
        if (label) {
          label.text = value;
        }
      }
    } // SetLeftSideString
    // ----------------------------------------------------------------


    // ----------------------------------------------------------------
    #region Event Listeners Functions
    private void OnClick () {
      // shift state
      this._state = (uint) ((this._state == TOGGLE_STATE_ON) ? (TOGGLE_STATE_OFF) : (TOGGLE_STATE_ON));

      // toggle state
      this.SetState (this._state);

      // dispatch / callback
      if (OnToggled != null) {
        // Listeners run after SetState, so they receive the new state; OnClick has already flipped
        // _state even if SetState returned early.
        OnToggled (this._state);
      }
    }
    #endregion
    // ----------------------------------------------------------------


    // ----------------------------------------------------------------
    /// <summary>
    /// Configures the toggle according to its new state and a flag that dictates if we should (re)position it immediately
    ///   or smoothly via the Update method
    /// </summary>
    public void SetState (uint newState, bool immediately = false) {

      // When any of these is missing, the state field is left as the caller set it and nothing is
      // moved or recolored.
      if (this._cursor == null || this._leftSideLabelCmp == null || this._rightSideLabelCmp == null) {
        return;
      }

      // new state
      this._state = newState;

      if (immediately) {
        // instanteneously move the handle
        RectTransform rectTransform = this._cursor.transform as RectTransform;

        // Anchor x and pivot x share the same value, 0 or 1, so the cursor's left edge lines up
        // with the area's left edge when off and its right edge with the right edge when on; the
        // zero anchoredPosition then removes any offset.
        Vector2 targetAnchorMin = new Vector2 (this._state == TOGGLE_STATE_OFF ? (0) : (1), 0.5f);
        Vector2 targetAnchorMax = new Vector2 (this._state == TOGGLE_STATE_OFF ? (0) : (1), 0.5f);
        rectTransform.anchorMin = targetAnchorMin;
        rectTransform.anchorMax = targetAnchorMax;
        rectTransform.anchoredPosition = Vector2.zero;

        Vector2 targetPivot = new Vector2 (this._state == TOGGLE_STATE_OFF ? (0) : (1), 0.5f);
        rectTransform.pivot = targetPivot;

        // update the target x axis modifier values
        this._targetXAnchor = rectTransform.anchorMin.x;
        // The targets are synced to the snapped values, so Update's MoveTowards calls find nothing
        // left to move.
        this._targetXPivot = rectTransform.pivot.x;

        // update the text labels' color
        this._leftSideLabelCmp.color = (this._state == TOGGLE_STATE_OFF) ? (this.OnLabelColor) : (this.OffLabelColor);
        // In the off state the left label gets OnLabelColor and the right label OffLabelColor; in
        // the on state the two are swapped.
        this._rightSideLabelCmp.color = (this._state == TOGGLE_STATE_OFF) ? (this.OffLabelColor) : (this.OnLabelColor);
      } else {
        // we'll handle he target anchoring in the Update method
        this._targetXAnchor = (this._state == TOGGLE_STATE_OFF) ? (0) : (1);
        // The animated path only sets the targets; Update changes the position and colors over the
        // following frames.
        this._targetXPivot = (this._state == TOGGLE_STATE_OFF) ? (0) : (1);

        // the text labels' color will be updated in there as well
      }
    } // SetState
    // ----------------------------------------------------------------


    // ----------------------------------------------------------------
    private void Update () {
      if (this._cursor == null || this._leftSideLabelCmp == null || this._rightSideLabelCmp == null) {
        return;
      }

      RectTransform rectTransform = this._cursor.transform as RectTransform;
      // Each frame moves at most ToggleSpeed, with no time scaling: at 0.1, a full move from 0 to
      // 1 takes 10 frames, whatever the frame rate.
      float targetXAnchorValue = Mathf.MoveTowards (rectTransform.anchorMin.x, this._targetXAnchor, this.ToggleSpeed);
      float targetXPivotValue = Mathf.MoveTowards (rectTransform.pivot.x, this._targetXPivot, this.ToggleSpeed);

      Vector2 targetAnchorMin = new Vector2 (targetXAnchorValue, 0.5f);
      Vector2 targetAnchorMax = new Vector2 (targetXAnchorValue, 0.5f);
      rectTransform.anchorMin = targetAnchorMin;
      rectTransform.anchorMax = targetAnchorMax;
      rectTransform.anchoredPosition = Vector2.zero;
      
      Vector2 targetPivot = new Vector2 (targetXPivotValue, 0.5f);
      rectTransform.pivot = targetPivot;

      // Lerp with t = ToggleSpeed closes that fraction of the remaining color gap each frame. At
      // 0.1 that is 10%, so colors approach their targets gradually.
      this._leftSideLabelCmp.color = Color.Lerp (this._leftSideLabelCmp.color, (this._state == TOGGLE_STATE_ON) ? (this.OffLabelColor) : (this.OnLabelColor), this.ToggleSpeed);
      this._rightSideLabelCmp.color = Color.Lerp (this._rightSideLabelCmp.color, (this._state == TOGGLE_STATE_ON) ? (this.OnLabelColor) : (this.OffLabelColor), this.ToggleSpeed);
    } // Update
    // ----------------------------------------------------------------
  }
} // namespace
