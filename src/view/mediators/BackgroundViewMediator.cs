/*
 * Shows or hides the shared background view as the application state changes. The view is
 * instantiated when the application initializes. On each state update, the view is hidden in the
 * configurator, bike select, bike overview, photo studio and photo filter states. On the first
 * transition it is moved ahead of its siblings. The home background is enabled only in the Init
 * state.
 */
using alsanex.ralleria.model.vo;
using alsanex.ralleria.view.components;
using alsanex.ralleria.model.enums;

namespace alsanex.ralleria.view.mediators
{
    public class BackgroundViewMediator : BaseViewMediator
    {
        public new const string NAME = "BackgroundViewMediator";
        /// <summary>
        /// Found lazily on the first state update that has a GameObject, then cached for later
        /// updates.
        /// </summary>
        protected BlockingBackgroundBehavior _View;

        public BackgroundViewMediator() : base(NAME)
        {
            ComponentName = "BackgroundView";
            PrefabPath = "Prefabs/Views/";
        }

        protected override void HandleApplicationInitialized()
        {
            // Created here, at initialization, because state updates do nothing while _GameObject
            // is null.
            InstantiateComponent();
        }

        protected override void HandleApplicationStateUpdated(AppStateVO aState)
        {
            if (_GameObject != null)
            {
                if (_View == null)
                {
                    _View = _GameObject.GetComponentInChildren<BlockingBackgroundBehavior>();
                }
                // Visible in every state except the five listed.
                _GameObject.SetActive(aState.State != ApplicationState.Configurator && 
                    aState.State != ApplicationState.BikeSelect &&
                    aState.State != ApplicationState.BikeOverview &&
                    aState.State != ApplicationState.PhotoStudio && 
                    aState.State != ApplicationState.PhotoFilters);

                // A previous state of None marks the first transition after start-up, so the
                // reorder happens only once.
                if (aState.PreviousState.State == ApplicationState.None) // if start up, set as first sibling
                {
                    _GameObject.transform.SetAsFirstSibling();
                }
                if (_View != null)
                {
                    // Any visible state other than Init turns the home background off.
                    _View.EnableHomeBackground(aState.State == ApplicationState.Init);
                }
            }
        }

    }
}
