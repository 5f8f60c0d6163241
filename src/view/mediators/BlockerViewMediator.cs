/*
 * Runs the blocker view, an overlay shown while the menu is open or a message box is up, and
 * hidden otherwise. The constructor sets the prefab location and sibling order, and
 * InstantiateComponent wires the behavior's click callback, starts the object hidden and pushes
 * its UI data. Menu-state and message-box notifications switch visibility through ShowView, and
 * clicking the close control asks for the menu to close.
 */
using PureMVC.Interfaces;
using alsanex.ralleria.controller.notes;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.view.components;

using System.Collections;
using System.Collections.Generic;

namespace alsanex.ralleria.view.mediators
{
    public class BlockerViewMediator : BaseViewMediator
    {
        public new const string NAME = "BlockerViewMediator";

        protected BaseViewBehavior _View;
        protected BlockerViewBehavior _Behavior;

        public BlockerViewMediator() 
			: base (NAME) 
		{
            ComponentName = "BlockerView";
			PrefabPath = "Prefabs/Views/";
			SiblingIndex = 3; // Below messageBox view.
		}

        public override IEnumerable<string> ListNotificationInterests
        {
            get
            {
                // ApplicationInitialized has no case of its own in HandleNotification, so it goes
                // to the base handler along with every other unlisted name.
                return new string[] 
				{ 
                    "ApplicationInitialized",
                    "MenuStateUpdated",
					ViewNotes.SHOW_MESSAGE_BOX,
					ViewNotes.CLOSE_MESSAGE_BOX,
				};
            }
        }

        public override void HandleNotification(INotification aNotification)
        {
            switch (aNotification.Name)
            {
                case "MenuStateUpdated":
                    HandleStateUpdated((MenuState)aNotification.Body);
                    break;
				case ViewNotes.SHOW_MESSAGE_BOX:
					ShowView(true);
					break;
				case ViewNotes.CLOSE_MESSAGE_BOX:
					ShowView(false);
					break;
                default:
                    base.HandleNotification(aNotification);
                    break;
            }
        }

        #region view handling

        protected override void InstantiateComponent()
        {
            base.InstantiateComponent();

            if (_GameObject != null)
            {
                _Behavior = _GameObject.GetComponentInChildren<BlockerViewBehavior>();
                if (_Behavior != null)
                {
                    _Behavior.OnClick = OnClickHandler;
                }
                // Hidden right after creation, so the overlay appears only after a notification
                // calls ShowView(true).
                _GameObject.SetActive(false);
                
				HandleLocaleUpdated();
                HandleThemesUpdated(); 
			}
        }

        protected override void HandleLocaleUpdated()
        {
            base.HandleLocaleUpdated();

			// The close control gets the id "close", which OnClickHandler matches; changing one
			// requires changing the other.
			Hashtable theData = new Hashtable();
			theData["closeButton"] = new Hashtable();
			((Hashtable)theData["closeButton"])["id"] = "close";

            if (_Behavior != null)
            {
                _Behavior.SetUIData(theData);
            }
        }

        protected void HandleStateUpdated(MenuState aState)
        {
            // Any menu state other than Open hides the view.
            ShowView(aState == MenuState.Open);
        }
		
		/// <summary>
		/// Overridden with an empty body, so this view does nothing when the base close handling
		/// would run.
		/// </summary>
		protected override void HandleCloseView()
		{
		}

        #endregion

        #region interaction handling

        protected void OnClickHandler(string aID)
        {
			PlayGenericButtonSound(false);
            switch (aID)
            {
                case "close":
					PlayGenericButtonSound(false);
                    // Only requests the close. The view is hidden later, when a MenuStateUpdated
                    // with a state other than Open arrives.
                    SendNotification("ReqMenuStateChange", MenuState.Close);
                    break;
                default :
                    break;
            }
        }

        #endregion
    }
}
