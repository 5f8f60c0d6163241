/*
 * Keeps the application's current state and sub-state plus the menu state as a PureMVC proxy,
 * starting at Init/Default with the menu closed, and sends a notification only when a value
 * actually changes.
 */
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.vo;
using PureMVC.Patterns;
namespace alsanex.ralleria.model.proxies
{
	public class ApplicationStateProxy : Proxy
	{
		public const string NAME = "ApplicationStateProxy";

		// application state
		protected AppStateVO _AppState = new AppStateVO(ApplicationState.Init
			, ApplicationSubState.Default);
		public AppStateVO State
		{
			get { return _AppState; }
		}
		// menu state
		protected MenuState _MenuState = MenuState.Close;
		public MenuState MenuState
		{
			get { return _MenuState; }
		}

		public ApplicationStateProxy() : base(NAME)
		{

		}

		// Application State
		public bool isStateChanged(AppStateVO aState)
		{
			bool state = false;
			// Only State and SubState are compared, so a differing PreviousState alone does not
			// count as a change.
			if (aState.State != _AppState.State || aState.SubState != _AppState.SubState) return true; //previos state will not be checked
			return state;
		}
		public void SetState(AppStateVO aState)
		{
			// The passed object becomes the stored state and gets its PreviousState set, so the
			// caller's reference is shared.
			if (isStateChanged(aState))
			{
				// set previous state
				aState.PreviousState = new AppStateVO(_AppState.State, _AppState.SubState);
				// set destination state
				_AppState = aState;
				// send notification
				SendNotification("ApplicationStateUpdated", aState);
			}
		}

		// MenuState
		public void SetMenuState(MenuState aState)
		{
			// Setting the current menu state again sends nothing.
			if (aState != _MenuState)
			{
				_MenuState = aState;
				SendNotification("MenuStateUpdated", aState);
			}
		}
	}
}
