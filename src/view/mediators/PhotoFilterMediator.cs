/*
 * Mediates the photo filter screen and the colour-grading effect on the main camera. A
 * "PhotoModeBikeSet" notification records the bike slot. Instantiation wires the view's callbacks,
 * pushes localized labels and the theme, and caches the camera's AmplifyColorEffect. Entering the
 * PhotoFilters state shows the view, sets the bike logo and name, selects filter 0, stops camera
 * motion and enables the effect. Filter picks then swap the effect's LUT texture. Closing disables
 * the effect and clears the LUT, while the done and back buttons turn into share and state-change
 * notifications.
 */
using UnityEngine;
using PureMVC.Interfaces;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.param;
using alsanex.ralleria.view.components;
using alsanex.ralleria.view.components.camera;

using System.Collections;
using System.Collections.Generic;

namespace alsanex.ralleria.view.mediators
{
    class PhotoFilterMediator : BaseViewMediator
    {
        public new const string NAME = "PhotoFilterMediator";

		protected PhotoFilterBehavior _PhotoFilterView;
		protected AmplifyColorEffect _filterEffectCmp;

        /// <summary>
        /// Stays -1 until a "PhotoModeBikeSet" notification arrives, and is passed as-is to
        /// GetBikeName.
        /// </summary>
        int       _slotIndex  = -1;
		/// <summary>
		/// Refreshed each time the PhotoFilters state is entered; "done" falls back to it when
		/// ConfiguratorProxy is missing.
		/// </summary>
		string    _bikeLogoPath = string.Empty;

        public PhotoFilterMediator(): base(NAME)
        {
            // Default name for IMenu child class
            ComponentName = "PhotoFilterView";
            // Default prefab path for IMenu child class
            PrefabPath = "Prefabs/Views/"; 
        }

        public override IEnumerable<string> ListNotificationInterests
        {
            get
            {
                // Extends the base interests rather than replacing them, so notifications the base
                // handles still reach base.HandleNotification.
                return new List<string>(base.ListNotificationInterests)
                {
                    "PhotoModeBikeSet"
                };
            }
        }

        public override void HandleNotification(INotification aNotification)
        {
            switch (aNotification.Name)
            {
                   
                case "PhotoModeBikeSet":
                    // Body is unboxed straight to int; any other body type throws
                    // InvalidCastException.
                    _slotIndex = (int)aNotification.Body;
				break;

                default:
                    base.HandleNotification(aNotification);
                    break;
                    
            }
        }
        
        protected override void InstantiateComponent()
        {
            base.InstantiateComponent();

			if (_GameObject != null) {
				_PhotoFilterView = _GameObject.GetComponentInChildren<PhotoFilterBehavior> ();

				if (_PhotoFilterView != null)
				{
					_PhotoFilterView.OnClick = OnClickHandler;
					_PhotoFilterView.OnApplyFilter = OnApplyFilter;
				}
				
				// Runs here because earlier locale or theme updates returned early while the view
				// was still null.
				HandleLocaleUpdated();
				HandleThemesUpdated();
				
				// Cached once per instantiation; when the camera lacks this effect, filter
				// selection and enabling silently do nothing.
				_filterEffectCmp = Camera.main.GetComponent<AmplifyColorEffect>();
			}
        }
        
        protected override void HandleCloseView()
        {
			if(_PhotoFilterView != null)
			{
				// Destroys only the PhotoFilterBehavior component; the GameObject itself is left
				// to base.HandleCloseView.
				GameObject.Destroy (_PhotoFilterView);
				
				_PhotoFilterView = null;
			}

			if(_filterEffectCmp != null)
			{
				// Disabling the effect and dropping the LUT leaves the main camera rendering
				// unfiltered after the screen closes.
				_filterEffectCmp.enabled = false;
				_filterEffectCmp.LutTexture = null;
				_filterEffectCmp = null;
			}
			
            base.HandleCloseView();
        }
        
        protected override void HandleLocaleUpdated()
        {
            base.HandleLocaleUpdated();
            
            if (_PhotoFilterView == null) return;
            
            var theLocalisationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
            
            // Check for null ref
            if (theLocalisationProxy == null) return;
            
            if (theLocalisationProxy != null)
            {
                // Translations not ready yet
                if (!theLocalisationProxy.isComplete) return;
            }
            
            // Builds doneButton with an id and a label, backButton with an id only, and
            // filterNames as five label entries from PHOTO_FILTER_0 through PHOTO_FILTER_4, using
            // "NA" as the default text.
            Hashtable theDataHashtable = new Hashtable();
            theDataHashtable["doneButton"] = new Hashtable();
            ((Hashtable)theDataHashtable["doneButton"])["id"] = "done";
			((Hashtable)theDataHashtable["doneButton"])["label"] = theLocalisationProxy.GetText("CONFIGURATOR_DONE", "NA");
			
			theDataHashtable["backButton"] = new Hashtable();
			((Hashtable)theDataHashtable["backButton"])["id"] = "back";
			
			theDataHashtable["filterNames"] = new ArrayList();

			for(int i = 0; i < 5; i++)
			{
				Hashtable theHashtable = new Hashtable();
				theHashtable["label"] = theLocalisationProxy.GetText("PHOTO_FILTER_" + i, "NA");

				((ArrayList)theDataHashtable["filterNames"]).Add(theHashtable);
			}
			
            _PhotoFilterView.SetUIData(theDataHashtable);
        }
        
        protected override void HandleThemesUpdated()
        {
            if (_PhotoFilterView != null)
            {
                _PhotoFilterView.ApplyTheme();
            }
        }
        
        protected override void HandleApplicationStateUpdated(AppStateVO aState)
        {
            // Called on every state change, so any state other than PhotoFilters hides the view;
            // the setup below runs only while active.
            ShowView(aState.State == ApplicationState.PhotoFilters);
			
			if (IsActive && _PhotoFilterView != null)
			{
				var theLocalizationProxy = (LocalizationProxy)Facade.RetrieveProxy("LocalizationProxy");

				// A missing proxy returns early, before camera motion is stopped and the effect
				// enabled.
				if(theLocalizationProxy == null) return;
				
				var theProfileProxy = (UserProfileProxy)Facade.RetrieveProxy("UserProfileProxy");
				
				if(theProfileProxy == null) return;

				var theConfiguratorProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");
				
				if(theConfiguratorProxy == null) return;

				bool theBikeNameSetFlag = false;
				string theBikeName = theProfileProxy.GetBikeName(_slotIndex, ref theBikeNameSetFlag);

				_bikeLogoPath = theConfiguratorProxy.CurrentConfig.GetBikeLogoPath();

				_PhotoFilterView.SetBikeLogo(Resources.Load<Sprite>(_bikeLogoPath), theBikeName); 
				// Index 0 is the unfiltered choice in OnApplyFilter.
				_PhotoFilterView.SetSelectedFilter(0);

				CameraMotionController theCameraMotion = Camera.main.GetComponent<CameraMotionController>();
				
				if (theCameraMotion != null)
				{
					theCameraMotion.enabled = false;
				}
				
				if(_filterEffectCmp != null)
				{
					_filterEffectCmp.enabled = true;
				}
			}
        }

		protected void OnApplyFilter(int index)
		{
			if(_filterEffectCmp != null)
			{
				SendNotification ("PlaySound", new SoundPlayParams ("PHOTO_MODE_SELECT_FILTER", false));

				// Index 0 clears the LUT; other indices load filter_(index-1), e.g. index 1 loads
				// filter_0 and index 3 loads filter_2. The sound plays only when the effect
				// exists.
				if(index == 0)
				{
					_filterEffectCmp.LutTexture = null;
				}
				else
				{
					_filterEffectCmp.LutTexture = Resources.Load<Texture>("Segments/Current/Resources/Data/photoFilters/filter_" + (index -1)); 
				}
			}
		}

        protected void OnClickHandler(string aID)
        {
            //Sound
            PlayGenericButtonSound(false);

			switch (aID)
            {
				case "done":
					
					var theConfiguratorProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");
					
					// The share path defaults to the logo path cached on state entry and is
					// replaced by the share logo path whenever ConfiguratorProxy is available.
					var theSharePath = _bikeLogoPath;

					if (theConfiguratorProxy != null)
					{
						theSharePath = theConfiguratorProxy.CurrentConfig.GetShareBikeLogoPath();
					}
				
					SendNotification ("RequestShareImage", theSharePath);
				break;
				
				case "back":

					// The back notification is sent before the request to move to the PhotoStudio
					// state.
					SendNotification ("PhotoModeBackFromFilters", null);

					SendNotification ("ReqApplicationStateChange", new AppStateVO(ApplicationState.PhotoStudio, ApplicationSubState.Default));
				break;

				// Any other ID gets only the button sound.
				default:

				break;
            }
        }
    }
}
