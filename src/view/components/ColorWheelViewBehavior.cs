/*
 * Hosts the color wheel together with a confirm button and a color name label, and relays their
 * events to its owner. Awake finds the children by path and subscribes to the wheel's selection
 * callback. PopulateColorWheel stores the color list and hands it to the wheel, whose callback
 * then sets the uppercase name label and is forwarded through OnSelectionChanged. Confirm clicks
 * pass through OnClick unchanged.
 */
using System;
using System.Collections;
using alsanex.ralleria.model.vo;
using UnityEngine;

using UnityEngine.UI;

using alsanex.ralleria.view.components.ui_themers;
using alsanex.ralleria.model.param;


namespace alsanex.ralleria.view.components
{
    internal class ColorWheelViewBehavior : MonoBehaviour
    {
        public delegate void OnMenuButtonClickType(string id);
        public OnMenuButtonClickType OnClick;
        
        public delegate void OnSelectionChangedType(int index);
        public OnSelectionChangedType OnSelectionChanged;

        // Object cache
        private GameObject _colorWheel;
        private ColorWheelBehavior _colorWheelCmp;

        private GameObject _confirmButton;
        private SmallIconButtonBehavior _confirmButtonCmp;

        private GameObject _colorNameLabel;
        private Text _colorNameLabelCmp;

        private ColorWheelParams _colorData;
        
        
        private void Awake()
        {
            Transform _child = null;

            // Color wheel
            _child = transform.Find("ColorWheel");
            _colorWheel = (_child != null) ? _child.gameObject : null;
            if (_colorWheel != null)
            {
                _colorWheelCmp = _colorWheel.GetComponent<ColorWheelBehavior>();
                // Subscribed in Awake, before any PopulateColorWheel call, so the first selection
                // raised by SetColorData already reaches the label.
                _colorWheelCmp.OnSelectionChanged = OnColorSelectionChanged;
            }
            
            // Confirm button
            _child = transform.Find("ColorWheel/ConfirmButton");
            _confirmButton = (_child != null) ? _child.gameObject : null;
            if (_confirmButton != null)
            {
                _confirmButtonCmp = _confirmButton.GetComponent<SmallIconButtonBehavior>();
                if (_confirmButtonCmp != null)
                {
                    _confirmButtonCmp.OnClick = OnButtonClickHandler;
                }
            }

            // Color Name Label
            _child = transform.Find("ColorWheel/ColorIndicator/Separator/ColorNameLabel");
            _colorNameLabel = (_child != null) ? _child.gameObject : null;
            if (_colorNameLabel != null)
            {
                _colorNameLabelCmp = _colorNameLabel.GetComponent<Text>();
            }
        }

        public void SetUIData(Hashtable data)
        {
            if (_confirmButtonCmp != null)
            {
                // A missing "confirmButton" key makes the Hashtable return null, and SetData then
                // receives that null.
                _confirmButtonCmp.SetData((Hashtable)data["confirmButton"]);
            }
        }

        public void PopulateColorWheel(ColorWheelParams colorData, int selected)
        {
            // Stored before SetColorData runs, because that call raises the selection callback
            // synchronously and OnColorSelectionChanged ignores it while _colorData is null.
            _colorData = colorData;
            
            if (_colorWheel != null)
            {
                // Activating the object does not run the wheel's Start immediately; SetColorData
                // calls Start itself when it has not run yet.
                _colorWheel.SetActive(true);
            }

            if (_colorWheelCmp != null)
            {
                _colorWheelCmp.SetColorData(colorData, selected);
            }
        }

        public void ApplyTheme()
        {
            BaseThemer _themer = _confirmButton.GetComponent<BaseThemer>();
            if (_themer != null)
            {
                _themer.ApplyTheme();
            }
        }
        
        // EVENT HANDLING //
        void OnColorSelectionChanged(int index)
        {
            if (_colorData != null)
            {
                // An index outside the list is dropped without updating the label or notifying
                // listeners.
                if (index < 0 || index >= _colorData.colors.Count) return;
                
                if (_colorNameLabelCmp != null)
                {
                    _colorNameLabelCmp.text = _colorData.colors[index].colorName.ToUpper();
                }

                if (OnSelectionChanged != null)
                {
                    OnSelectionChanged(index);
                }
            }
        }
        
        protected void OnButtonClickHandler(string id)
        {
            if (OnClick != null)
            {
                OnClick(id);
            }
        }
        
        public int GetSelectedColor()
        {
            // Returns -1 when Awake found no wheel component, otherwise the wheel's current slice
            // index.
            return (_colorWheelCmp != null) ? _colorWheelCmp.Selected : -1;
        }
    }
}
