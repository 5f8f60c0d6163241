/*
 * Main-menu component. At Awake it finds the BigIconButtonBehavior under each of three assigned
 * button objects and routes all their clicks through one handler. That handler passes the button's
 * id on through OnClick.
 */
using UnityEngine;

namespace alsanex.ralleria.view.components
{
    public class MainViewBehavior : MonoBehaviour {

        // Button Prefabs
        public GameObject MyGarageBtn;
        public GameObject TrackRideBtn;
        public GameObject ConfigureBikeBtn;
        // Buttons
        public OnMenuButtonClick OnClick;
        public BigIconButtonBehavior MyGarageButton { get; set; }
        public BigIconButtonBehavior TrackRideButton { get; set; }
        public BigIconButtonBehavior ConfigureButton { get; set; }
        /// <summary>
        /// Receives the id that the clicked BigIconButtonBehavior passes to its own OnClick.
        /// </summary>
        public delegate void OnMenuButtonClick(string state);

        void Awake()
        {
            if (MyGarageBtn != null)
            {
                // GetComponentInChildren searches the button object itself and then its
                // descendants.
                MyGarageButton = MyGarageBtn.GetComponentInChildren<BigIconButtonBehavior>();
                MyGarageButton.OnClick = OnButtonClickHandler;
            }

            if (TrackRideBtn != null)
            {
                TrackRideButton = TrackRideBtn.GetComponentInChildren<BigIconButtonBehavior>();
                TrackRideButton.OnClick = OnButtonClickHandler;
            }

            if (ConfigureBikeBtn != null)
            {
                ConfigureButton = ConfigureBikeBtn.GetComponentInChildren<BigIconButtonBehavior>();
                ConfigureButton.OnClick = OnButtonClickHandler;
            }
        }

        protected void OnButtonClickHandler(string aId)
        {
            // Without a listener, the click is dropped.
            if (OnClick != null)
            {
                OnClick(aId);
            }
        }
    }
}
