/*
 * Drives a change-password panel. Start routes the close, submit and terms buttons into one
 * private handler, which forwards each button's id through the public OnClick delegate. SetUIData
 * fills the labels and button data from a nested Hashtable and reapplies their themes. GetData
 * reads both password fields, and SetErrorMessages and SetShowErrorMessages set the error texts
 * and their visibility separately. Every serialized reference is null-checked, so any of them may
 * be left unassigned in the scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components
{
    internal class ChangePasswordBehavior : MonoBehaviour
    {
        // Delegados

        public delegate void OnMenuButtonClickType(string id);

        // Miembros

        public OnMenuButtonClickType OnClick;

        /// <summary>
        /// Once Start has run, all three buttons report their clicks through OnButtonClick, each
        /// passing its own id.
        /// </summary>
        public SmallIconButtonBehavior CloseButton;
        public BigIconButtonBehavior   SubmitButton;
        public BigIconButtonBehavior   TermsAndConditionsButton;

        public InputField  Password;
        public InputField  RepeatedPassword;
        /// <summary>
        /// Error texts are written by SetErrorMessages, and their GameObjects are toggled by
        /// SetShowErrorMessages.
        /// </summary>
        public Text        PasswordError;
        public Text        RepeatedPasswordError;

        public Text Title;
        public Text SubTitle;
        public Text PasswordLabel;
        public Text RepeatPasswordLabel;
        public Text Description;

        // Métodos

        private void Start()
        {
            if (CloseButton != null)
            {
                // The assignment replaces any callback already set on the button, rather than
                // adding to it.
                CloseButton.OnClick = OnButtonClick;
            }

            if (SubmitButton != null)
            {
                SubmitButton.OnClick = OnButtonClick;
            }

            if (TermsAndConditionsButton != null)
            {
                TermsAndConditionsButton.OnClick = OnButtonClick;
            }
        }

        /// <summary>
        /// Takes no data and does nothing; all content arrives through SetUIData.
        /// </summary>
        public void Init()
        {
        }

        // Métodos públicos

        public void SetUIData(Hashtable data)
        {
            // Each text key must map to a Hashtable holding a "label" string. The lookup runs only
            // when the matching field is assigned.
            if (Title != null)
            {
                Title.text = (string)((Hashtable)data["title"])["label"];
            }

            if (SubTitle != null)
            {
                SubTitle.text = (string)((Hashtable)data["subTitle"])["label"];
                // Only the subtitle has its LabelThemer reapplied after its text changes.
                var themer = SubTitle.gameObject.GetComponent<LabelThemer>();
                if (themer != null)
                {
                    themer.ApplyTheme();
                }
            }

            if (PasswordLabel != null)
            {
                PasswordLabel.text = (string)((Hashtable)data["passwordLabel"])["label"];
            }

            if (RepeatPasswordLabel != null)
            {
                RepeatPasswordLabel.text = (string)((Hashtable)data["repeatPasswordLabel"])["label"];
            }

            if (Description != null)
            {
                Description.text = (string)((Hashtable)data["descriptionLabel"])["label"];
            }

            if (CloseButton != null)
            {
                CloseButton.SetData((Hashtable)data["closeButton"]);
                CloseButton.ApplyTheme();
            }

            if (SubmitButton != null)
            {
                SubmitButton.SetData((Hashtable)data["submitButton"]);
                SubmitButton.ApplyTheme();
            }

            if (TermsAndConditionsButton != null)
            {
                // The terms button receives its data, but unlike the close and submit buttons it
                // gets no ApplyTheme call.
                TermsAndConditionsButton.SetData((Hashtable)data["termsAndConditionsButton"]);
            }

            if (Password != null)
            {
                // The SpriteThemer is read from the input field's parent object, not from the
                // field itself.
                var themer = Password.gameObject.transform.parent.gameObject.GetComponent<SpriteThemer>();
                if (themer != null)
                {
                    themer.ApplyTheme();
                }
            }

            if (RepeatedPassword != null)
            {
                var themer = RepeatedPassword.gameObject.transform.parent.gameObject.GetComponent<SpriteThemer>();
                if (themer != null)
                {
                    themer.ApplyTheme();
                }
            }
        }

        // Métodos privados

        private void OnButtonClick(string id)
        {
            // The check skips the call when no listener has been assigned.
            if (OnClick != null)
            {
                OnClick(id);
            }
        }

        public void GetData(out string password, out string repeatedPassword)
        {
            // An unassigned field yields an empty string rather than null, so callers can compare
            // both values directly.
            password         = (Password != null) ? Password.text : string.Empty;
            repeatedPassword = (RepeatedPassword != null) ? RepeatedPassword.text : string.Empty;
        }

        public void SetErrorMessages(string passwordError, string repeatedPasswordError)
        {
            if (PasswordError != null)
            {
                // Only the text changes here; whether the message shows is set by
                // SetShowErrorMessages.
                PasswordError.text = passwordError;
            }

            if (RepeatedPasswordError != null)
            {
                RepeatedPasswordError.text = repeatedPasswordError;
            }
        }

        public void SetShowErrorMessages(bool showPasswordError, bool showRepeatedPasswordError)
        {
            if (PasswordError != null)
            {
                // Hides or shows the whole GameObject, not just the text.
                PasswordError.gameObject.SetActive(showPasswordError);
            }

            if (RepeatedPasswordError != null)
            {
                RepeatedPasswordError.gameObject.SetActive(showRepeatedPasswordError);
            }
        }
    }
}
