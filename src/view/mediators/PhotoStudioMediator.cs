/*
 * Connects the photo studio view component to the rest of the app through PureMVC notifications
 * and proxies. Incoming notifications record the bike slot in use, the state that Back returns to,
 * and whether the intro overlay should be skipped. Entering the PhotoStudio state fills the angle
 * and lighting wheels, adds photo lighting, sets the bike logo and name, and either shows the
 * overlay or starts the tutorials. Leaving for any state other than PhotoFilters removes the
 * lighting and turns mobile shaders back on if entry had turned them off. View callbacks are wired
 * in InstantiateComponent and turn user actions into sounds, camera target changes, state change
 * requests and a saved bike name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.view.components;
using alsanex.ralleria.view.components.camera;
using PureMVC.Interfaces;
using UnityEngine;
using alsanex.ralleria.application;

namespace alsanex.ralleria.view.mediators
{
	internal class PhotoStudioMediator : BaseViewMediator
	{
		public PhotoStudioMediator() : base("PhotoStudioMediator")
		{
			this.ComponentName = "PhotoStudioView";
			this.PrefabPath = "Prefabs/Views/";
		}

		public override IEnumerable<string> ListNotificationInterests
		{
			get
			{
				return new List<string>(base.ListNotificationInterests)
				{
					"PhotoModeBikeSet", "PhotoModeBackStateSet", "PhotoModeBackFromFilters"
				};
			}
		}

		public override void HandleNotification(INotification aNotification)
		{
			string name = aNotification.Name;
			if (name == "PhotoModeBikeSet")
			{
				// The body must be a boxed int. The slot stays -1 until this arrives, and it is
				// used both to read and to save the bike name.
				this._slotIndex = (int)aNotification.Body;
				return;
			}
			if (name == "PhotoModeBackStateSet")
			{
				// This value is stored as is and sent unchanged when Back is pressed.
				this._backState = (AppStateVO)aNotification.Body;
				return;
			}
			if (name != "PhotoModeBackFromFilters")
			{
				base.HandleNotification(aNotification);
				return;
			}
			// Clearing the flag makes the next PhotoStudio entry skip the overlay and keep the
			// camera controller enabled. That entry then sets the flag back to true, so only one
			// entry is affected.
			this._showOverlay = false;
		}

		protected override void InstantiateComponent()
		{
			base.InstantiateComponent();
			if (this._GameObject != null)
			{
				// Searches the instantiated prefab's children for the behaviour. The callback
				// wiring and the UI data below depend on finding it.
				this._PhotoStudioView = this._GameObject.GetComponentInChildren<PhotoStudioBehavior>();
				if (this._PhotoStudioView != null)
				{
					this._PhotoStudioView.OnClick = new PhotoStudioBehavior.OnMenuButtonClickType(this.OnClickHandler);
					this._PhotoStudioView.OnEditWheelsStateChange = new PhotoStudioBehavior.OnEditWheelsStateChangeType(this.OnEditWheelsStateChange);
					this._PhotoStudioView.OnPhotoAngleChanged = new PhotoStudioBehavior.OnPhotoAngleChangedType(this.OnPhotoAngleChanged);
					this._PhotoStudioView.OnPhotoLightingAngleChanged = new PhotoStudioBehavior.OnPhotoLightingAngleChangedType(this.OnPhotoLightingChanged);
					this._PhotoStudioView.OnPhotoClicked = new PhotoStudioBehavior.OnPhotoClickedType(this.OnPhotoClicked);
					this._PhotoStudioView.OnBikeNameEdited = new PhotoStudioBehavior.OnBikeNameEditedType(this.OnBikeNameEdited);
				}
				// Pushes the localized texts as soon as the view exists. HandleLocaleUpdated
				// returns early while _PhotoStudioView is null.
				this.HandleLocaleUpdated();
				this.HandleThemesUpdated();
			}
		}

		protected override void HandleCloseView()
		{
			if (this._PhotoStudioView != null)
			{
				// Only the behaviour component is destroyed here. Clearing the reference makes the
				// later null checks in other handlers skip their view calls.
				UnityEngine.Object.Destroy(this._PhotoStudioView);
				this._PhotoStudioView = null;
			}
			base.HandleCloseView();
		}

		protected override void HandleLocaleUpdated()
		{
			base.HandleLocaleUpdated();
			if (this._PhotoStudioView == null)
			{
				return;
			}
			LocalizationProxy localizationProxy = base.Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			// Builds a nested Hashtable keyed by UI element name. The button ids "back" and
			// "start" come back through OnClickHandler.
			Hashtable uiData = new Hashtable();
			uiData["backButton"] = new Hashtable();
			((Hashtable)uiData["backButton"])["id"] = "back";
			uiData["overlayStartButton"] = new Hashtable();
			((Hashtable)uiData["overlayStartButton"])["id"] = "start";
			((Hashtable)uiData["overlayStartButton"])["label"] = localizationProxy.GetText("PHOTO_STUDIO_VIEW_OVERLAY_GET_STARTED", "NA");
			uiData["overlayTitle"] = localizationProxy.GetText("PHOTO_STUDIO_VIEW_OVERLAY_TITLE", "NA");
			uiData["overlaySubtitle"] = localizationProxy.GetText("PHOTO_STUDIO_VIEW_OVERLAY_SUB_TITLE", "NA");
			uiData["tutorials"] = new ArrayList();
			((ArrayList)uiData["tutorials"]).Add(localizationProxy.GetText("TUTORIAL_PHOTO_MODE_CAMERA", "NA"));
			((ArrayList)uiData["tutorials"]).Add(localizationProxy.GetText("TUTORIAL_PHOTO_MODE_LIGHTING", "NA"));
			uiData["tutorialButton_0"] = new Hashtable();
			((Hashtable)uiData["tutorialButton_0"])["id"] = "close_tutorial_0";
			uiData["tutorialButton_1"] = new Hashtable();
			((Hashtable)uiData["tutorialButton_1"])["id"] = "close_tutorial_1";
			this._PhotoStudioView.SetUIData(uiData);
		}

		protected override void HandleThemesUpdated()
		{
		}

		protected override void HandleApplicationStateUpdated(AppStateVO aState)
		{
			// The view is shown only in PhotoStudio. The PhotoFilters check lets a move to filters
			// keep the photo lighting and the shader setting.
			this.ShowView(aState.State == ApplicationState.PhotoStudio);
			bool isPhotoFilters = aState.State == ApplicationState.PhotoFilters;
			if (this._PhotoStudioView != null)
			{
				if (this.IsActive)
				{
					// If any proxy is missing, the setup below is abandoned, and the view stays
					// shown but is not populated.
					LocalizationProxy localizationProxy = (LocalizationProxy)base.Facade.RetrieveProxy("LocalizationProxy");
					if (localizationProxy == null)
					{
						return;
					}
					CameraDataProxy cameraDataProxy = (CameraDataProxy)base.Facade.RetrieveProxy("CameraDataProxy");
					if (cameraDataProxy == null)
					{
						return;
					}
					UserProfileProxy userProfileProxy = (UserProfileProxy)base.Facade.RetrieveProxy("UserProfileProxy");
					if (userProfileProxy == null)
					{
						return;
					}
					ModelLoaderProxy modelLoaderProxy = (ModelLoaderProxy)base.Facade.RetrieveProxy("ModelLoaderProxy");
					if (modelLoaderProxy == null)
					{
						return;
					}
					ConfiguratorProxy configuratorProxy = (ConfiguratorProxy)base.Facade.RetrieveProxy("ConfiguratorProxy");
					if (configuratorProxy == null)
					{
						return;
					}
					CameraMotionController cameraController = Camera.main.GetComponent<CameraMotionController>();
					if (cameraController != null)
					{
						// Camera orbiting stays off while the overlay is up; the Start button
						// turns it on again.
						cameraController.enabled = !this._showOverlay;
					}
					RalleriaApplicationFacade ralleriaApplicationFacade = RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade;
					// The flag is sticky. After a trip to PhotoFilters, UseMobileShaders is
					// already false when the view is re-entered, so OR-ing keeps the record that
					// the setting must be restored later.
					this._hasShaderFallback = this._hasShaderFallback || ralleriaApplicationFacade.AppBehavior.UseMobileShaders;
					if (this._hasShaderFallback)
					{
						ralleriaApplicationFacade.AppBehavior.UseMobileShaders = false;
					}
					// Builds one placeholder row per photo target, with every value empty, so in
					// effect the wheels receive only a count. For example, 4 targets give 4 rows.
					// The same list feeds both wheels.
					List<Hashtable> angleItems = new List<Hashtable>();
					int photoTargetsCount = cameraDataProxy.GetPhotoTargetsCount();
					for (int i = 0; i < photoTargetsCount; i++)
					{
						angleItems.Add(new Hashtable
						{
							{
								"category",
								string.Empty
							},
							{
								"partTypes",
								null
							},
							{
								"partCount",
								0
							},
							{
								"parts",
								string.Empty
							},
							{
								"edited",
								false
							}
						});
					}
					this._PhotoStudioView.PopulatePhotoAnglesEditWheel(angleItems);
					this._PhotoStudioView.PopulateLightingAnglesEditWheel(angleItems);
					this._PhotoStudioView.AddPhotoLighting(true, modelLoaderProxy.CurrentBike);
					bool isDefaultName = false;
					// The default-name flag returned here is not used.
					string bikeName = userProfileProxy.GetBikeName(this._slotIndex, ref isDefaultName);
					string bikeLogoPath = configuratorProxy.CurrentConfig.GetBikeLogoPath();
					this._PhotoStudioView.SetBikeLogo(Resources.Load<Sprite>(bikeLogoPath), bikeName);
					// With the flag true, the overlay is shown and the tutorials wait for Start.
					// Otherwise the overlay is hidden, the tutorial advances straight away, and
					// the flag is re-armed for the next entry.
					if (this._showOverlay)
					{
						this._PhotoStudioView.ShowOverlay(true);
						return;
					}
					this._PhotoStudioView.ShowOverlay(false);
					this._showOverlay = true;
					if (this._PhotoStudioView != null)
					{
						this._PhotoStudioView.AdvanceNextTutorial();
						return;
					}
				}
				else if (!isPhotoFilters)
				{
					// This branch runs on any state update while the view is inactive, except one
					// for PhotoFilters. It removes the lighting and restores mobile shaders only
					// if this mediator had turned them off.
					this._PhotoStudioView.AddPhotoLighting(false, null);
					if (this._hasShaderFallback)
					{
						RalleriaApplicationFacade ralleriaApplicationFacade = RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade;
						ralleriaApplicationFacade.AppBehavior.UseMobileShaders = true;
						this._hasShaderFallback = false;
					}
				}
			}
		}

		protected override void HandleScreenSizeUpdated()
		{
			base.HandleScreenSizeUpdated();
		}

		protected void OnClickHandler(string aID)
		{
			// A null id or an unknown id is ignored.
			if (aID != null)
			{
				if (!(aID == "back"))
				{
					if (!(aID == "start"))
					{
						return;
					}
					// Start plays a sound, re-enables the camera controller, hides the overlay and
					// begins the tutorial sequence. _showOverlay is left unchanged.
					this.SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_GENERIC", false));
					CameraMotionController cameraController = Camera.main.GetComponent<CameraMotionController>();
					if (cameraController != null)
					{
						cameraController.enabled = true;
					}
					if (this._PhotoStudioView != null)
					{
						this._PhotoStudioView.ShowOverlay(false);
						this._PhotoStudioView.AdvanceNextTutorial();
						return;
					}
				}
				else
				{
					if (this._PhotoStudioView != null)
					{
						this._PhotoStudioView.CloseCurrentTutorial();
					}
					this.PlayGenericButtonSound(false);
					// Sends whatever PhotoModeBackStateSet provided; if that notification never
					// arrived, the body is null.
					this.SendNotification("ReqApplicationStateChange", this._backState);
					return;
				}
			}
		}

		protected void OnEditWheelsStateChange(EditWheelBehavior.STATE aState)
		{
			// Camera input is ignored whenever an edit wheel is in any state other than IDLE, so
			// dragging a wheel does not also move the camera.
			this.SendNotification("CameraIgnoreInput", aState != EditWheelBehavior.STATE.IDLE);
		}

		protected void OnPhotoAngleChanged(int index)
		{
			this.SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_WHEEL_ROTATE", false));
			// Index 0 is treated as the starting angle. Turning to any other index closes the
			// current tutorial and advances to the next one.
			if (index != 0 && this._PhotoStudioView != null)
			{
				this._PhotoStudioView.CloseCurrentTutorial();
				this._PhotoStudioView.AdvanceNextTutorial();
			}
			CameraDataProxy cameraDataProxy = (CameraDataProxy)base.Facade.RetrieveProxy("CameraDataProxy");
			if (cameraDataProxy == null)
			{
				return;
			}
			CameraTargetVO photoTargetByIndex = cameraDataProxy.GetPhotoTargetByIndex(index);
			if (photoTargetByIndex != null)
			{
				// A camera target change is sent only when the proxy returns a non-null target for
				// the index.
				this.SendNotification("CameraTargetChange", photoTargetByIndex);
			}
		}

		protected void OnPhotoLightingChanged(float angle)
		{
			// The lighting tutorial advances only once the angle passes 20. For example, 15 leaves
			// the tutorial open, while 25 closes it and advances.
			if (angle > 20f && this._PhotoStudioView != null)
			{
				this._PhotoStudioView.CloseCurrentTutorial();
				this._PhotoStudioView.AdvanceNextTutorial();
			}
		}

		protected void OnPhotoClicked()
		{
			if (this._PhotoStudioView != null)
			{
				this._PhotoStudioView.CloseCurrentTutorial();
			}
			this.SendNotification("PlaySound", new SoundPlayParams("PHOTO_MODE_TAKE_PICTURE", false));
			// Going to PhotoFilters is the case in which HandleApplicationStateUpdated keeps the
			// lighting and the shader setting.
			this.SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.PhotoFilters, ApplicationSubState.Default));
		}

		protected void OnBikeNameEdited(string bikeName)
		{
			if (bikeName == null)
			{
				return;
			}
			UserProfileProxy userProfileProxy = base.Facade.RetrieveProxy("UserProfileProxy") as UserProfileProxy;
			bool isDefaultName = false;
			string shownName = userProfileProxy.GetBikeName(this._slotIndex, ref isDefaultName);
			// Skips the save when the incoming text matches the shown name exactly. The check runs
			// before trimming, so a name differing only in surrounding spaces is still saved.
			if (shownName == bikeName)
			{
				return;
			}
			// Trimming happens after the comparison, so a name made only of spaces becomes empty
			// and fails the length check below.
			bikeName = bikeName.Trim();
			if (userProfileProxy != null && bikeName != null && bikeName != null && bikeName.Length > 0)
			{
				// Loads the slot's saved configuration, renames it, marks it changed and saves it,
				// then uploads it as JSON if a WebApiProxy is registered. If no configuration is
				// stored for the slot, nothing is saved.
				ModelConfigVO modelConfigVO = userProfileProxy.LoadConfigurationFromFile(this._slotIndex);
				if (modelConfigVO == null)
				{
					return;
				}
				modelConfigVO.ModelName = bikeName;
				modelConfigVO.IsChanged = true;
				userProfileProxy.SaveConfiguration(modelConfigVO, this._slotIndex, true);
				WebApiProxy webApiProxy = base.Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;
				if (webApiProxy != null)
				{
					webApiProxy.saveBikeConfiguration(this._slotIndex, userProfileProxy.ModelConfigToJSON(modelConfigVO, false), 0, null);
					return;
				}
			}
		}

		public const string NAME = "PhotoStudioMediator";

		protected PhotoStudioBehavior _PhotoStudioView;

		private AppStateVO _backState;

		/// <summary>
		/// True while this mediator has turned mobile shaders off and still owes turning them back
		/// on.
		/// </summary>
		private bool _hasShaderFallback;

		/// <summary>
		/// Starts true, so the first entry shows the overlay.
		/// </summary>
		private bool _showOverlay = true;

		private int _slotIndex = -1;
	}
}
