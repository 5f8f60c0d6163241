/*
 * Wraps a child button named "CloseButton" so that its clicks reach this component's OnClick
 * subscribers with the button's id, and hands that button its configuration from a Hashtable.
 * Awake must run first to find and wire the button; if the child or its BigIconButtonBehavior is
 * missing, SetUIData and clicks do nothing.
 */
using System;
using System.Collections;
using UnityEngine;
using alsanex.ralleria.utilities.input;

namespace alsanex.ralleria.view.components
{
    public class BlockerViewBehavior : MonoBehaviour
    {
        // --------------------------------------------------------------------------
        // ScriptableObject Protocol
        // --------------------------------------------------------------------------

        public delegate void                    OnMenuButtonClickType(String id);
                                                
        // --------------------------------------------------------------------------
        // Properties
        // --------------------------------------------------------------------------

        private BigIconButtonBehavior           _closeButton;

        public OnMenuButtonClickType            OnClick;

        // --------------------------------------------------------------------------
        // Behavior
        // --------------------------------------------------------------------------
        
        void Awake()
        {
            Transform btnT = null;
                            
            btnT = this.transform.Find("CloseButton");
            // Stays null when the child or its component is absent, and the other methods check
            // for that before use.
            this._closeButton = (btnT != null) ? btnT.gameObject.GetComponent<BigIconButtonBehavior>() : null;
            if (_closeButton != null)
                _closeButton.OnClick = OnClickHandler;
        }

        public void SetUIData(Hashtable data)
        {
            // When the button exists, data must be non-null and its "closeButton" value must be a
            // Hashtable or absent, otherwise the indexing or the cast throws.
            if(_closeButton != null)
                _closeButton.SetData((Hashtable)data["closeButton"]);
        }
        // --------------------------------------------------------------------------
        // Event Handler
        // --------------------------------------------------------------------------
        
        private void OnClickHandler(String id)
        {
            // With no subscriber the click is dropped.
            if(OnClick != null)
            {
                OnClick(id);
            }
        }
    }
}
