/*
 * Drives the profile screen. Its three icon buttons forward their click strings through OnClick,
 * and SetUIData fills button data, the title text and themes from a Hashtable. Update copies the
 * username, email and location strings into their labels. Other code sets those strings and raises
 * needToNotifyProfileBehavior, and the labels change on the next Update, once per raise.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using alsanex.ralleria.view.components.ui_themers;


namespace alsanex.ralleria.view.components
{
    internal class ProfileViewBehavior : MonoBehaviour
    {
        public delegate void OnMenuButtonClickType(string state);
        public OnMenuButtonClickType OnClick;
        
        public BigIconButtonBehavior EditButton;
        public SmallIconButtonBehavior LogoutButton;
        public SmallIconButtonBehavior BackButton;
        public Text usernameLabel;
        public string username;
        public Text emailLabel;
        public string email;
        public Text locationLabel;
        public string location;
        
        public Image Separator;
        public Image LocationImage;
        public Image HelmetImage;

        private Text _titleLabel;
        /// <summary>
        /// When true, the next Update copies the three strings into their labels and then clears
        /// it.
        /// </summary>
        public bool needToNotifyProfileBehavior = false;

		private void Awake()
        {
            if (BackButton != null)
            {
                BackButton.OnClick = OnClickHandler;
            }
            if (EditButton != null)
            {
                EditButton.OnClick = OnClickHandler;
            }
            if (LogoutButton != null)
            {
                LogoutButton.OnClick = OnClickHandler;
            }
            
            Transform _child;
            _child = transform.Find("headerLabel");
            // Null when there is no headerLabel child with a Text, in which case SetUIData leaves
            // the title alone.
            _titleLabel = (_child != null) ? _child.gameObject.GetComponent<Text>() : null;
        }
		
		private void Update()
		{
			if (needToNotifyProfileBehavior)
			{
				// A null string leaves its label unchanged, while an empty string clears it.
				if (usernameLabel != null && username != null)
	            {
	                usernameLabel.text = username;
	            }
	            if (emailLabel != null && email!=null)
	            {
	                emailLabel.text = email;
	            }
	            if (locationLabel != null && location!=null)
	            {
	                locationLabel.text = location;
	            }
				needToNotifyProfileBehavior = false;
			}
		}

        /// <summary>
        /// Expects Hashtable values under backButton, editButton and logoutButton, and under title
        /// a Hashtable holding a string under label. A missing title throws when the header label
        /// exists, while a missing button key passes null to SetData.
        /// </summary>
        public void SetUIData(Hashtable data)
        {
            if (BackButton != null)
            { 
                BackButton.SetData((Hashtable)data["backButton"]);
                BackButton.ApplyTheme();
            }
            if (EditButton != null)
            { 
                EditButton.SetData((Hashtable)data["editButton"]);
                EditButton.ApplyTheme();
            }
            if (LogoutButton != null)
            { 
                LogoutButton.SetData((Hashtable)data["logoutButton"]);
                LogoutButton.ApplyTheme();
            }
            if (Separator != null)
            {
                SpriteThemer themer = (Separator != null) ? Separator.gameObject.GetComponent<SpriteThemer>() : null;
                if (themer != null)
                {
                    themer.ApplyTheme();
                }
            }
            if (LocationImage != null)
            {
                SpriteThemer themer = (LocationImage != null) ? LocationImage.gameObject.GetComponent<SpriteThemer>() : null;
                if (themer != null)
                {
                    themer.ApplyTheme();
                }
            }
            if (HelmetImage != null)
            {
                SpriteThemer themer = (HelmetImage != null) ? HelmetImage.gameObject.GetComponent<SpriteThemer>() : null;
                if (themer != null)
                {
                    themer.ApplyTheme();
                }
            }
            if (_titleLabel != null)
            {
                _titleLabel.text = (string)((Hashtable)data["title"])["label"];
                LabelThemer themer = (_titleLabel != null) ? _titleLabel.gameObject.GetComponent<LabelThemer>() : null;
                if (themer != null)
                {
                    themer.ApplyTheme();
                }
            }
        }

        /// <summary>
        /// All three buttons share this handler, so listeners can tell them apart only by the
        /// string each button passes.
        /// </summary>
        private void OnClickHandler(string state)
        {
            // Propagate the click up the chain
            if (OnClick != null)
            {
                OnClick(state);
            }
        }
    }
}
