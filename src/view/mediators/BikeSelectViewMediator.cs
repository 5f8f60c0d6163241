using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Interfaces;
using alsanex.ralleria.controller;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.view.components;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.view.components.camera;
using alsanex.ralleria.utilities.memory;
using alsanex.ralleria.model.param;

namespace alsanex.ralleria.view.mediators
{
	/// <summary>
	/// Bike select view mediator.
	/// </summary>
	internal class BikeSelectViewMediator : BaseViewMediator
	{
		public const string NAME = "BikeSelectViewMediator";
		
		protected BikeSelectViewBehavior _behavior;
		protected GameObject _CurrentModel;

		private int _toSelect;
		private string _requestedModel;

		/// <summary>
		/// Constructor
		/// </summary>
		public BikeSelectViewMediator() :base(NAME)
		{
			ComponentName = "BikeSelectView";
			
			PrefabPath = "Prefabs/Views/";
		}

		/// <summary>
		/// Retrieves the notifications this mediator wants to listen to.
		/// </summary>
		/// <returns>an <c>IEnumerable(string)</c> listing the interests.</returns>
		override public IEnumerable<string> ListNotificationInterests
		{
			get
			{
				var list = new List<string>(base.ListNotificationInterests);

				list.Add("BikeFilterSelect");
				list.Add("ModelLoaded");
				list.Add("RangeSelectBarUpdated");

				return list;
			}
		}

		/// <summary>
		/// Notification Handling
		/// </summary>
		/// <param name="aNotification">the notification.</param>
		public override void HandleNotification(INotification aNotification)
		{
			switch(aNotification.Name)
			{
				case "ModelLoaded":
				{
					HandleModelLoaded((GameObject)aNotification.Body);

				}break;

				case "BikeFilterSelect":
				{
					int choosenModelIndex = (int)aNotification.Body;

					// The index is stored even when there is no behavior yet, so that the next
					// carousel build can apply it.
					_toSelect = choosenModelIndex;

					if(_behavior != null)
					{
						_behavior.Selected = _toSelect;
					}
					
				}break;

				case "RangeSelectBarUpdated":
				{
					if(_behavior != null)
					{
						// The body is true while the range bar is in use, so carousel swiping is
						// disabled during that time and enabled again afterwards.
						_behavior.EnableCarouselInput(!(bool) aNotification.Body);
					}
	
				}break;

				default:
				{
					base.HandleNotification(aNotification);

				}break;
			}
		}

		/// <summary>
		/// Instantiates and sets up the component behavior.
		/// </summary>
		protected override void InstantiateComponent()
		{
			// base class handles instantiation of this behavior component			
			base.InstantiateComponent();
			
			if(_GameObject != null)
			{
				// this next step is very important:
				// get the component behavior because we need to setup with all required beavior members and callbacks
				_behavior = _GameObject.GetComponentInChildren<BikeSelectViewBehavior>();
				
				if(_behavior != null)
				{
					// Both callbacks are wired before the locale and theme handlers run, because
					// those handlers return early when there is no behavior.
					_behavior.OnClick = new BikeSelectViewBehavior.OnMenuButtonClickType(OnButtonClick);
					_behavior.OnRequestModel = new BikeSelectViewBehavior.OnModelLoadRequest(OnRequestModel);
				}

				// initialize some stuff
			
				HandleLocaleUpdated();
				HandleThemesUpdated();
			}
			
		}

		/// <summary>
		/// Handles deactivating the view replacing
		/// it with the default view
		/// </summary>
		override protected void HandleCloseView()
		{
			if(_behavior != null)
			{
				_behavior.Cleanup();

				MonoBehaviour.Destroy(_behavior);
				_behavior = null;
			}
			
			// Only the reference is dropped here; the model object itself is not destroyed by this
			// method.
			_CurrentModel = null;

			// call the super class to handle the cleanup of the object
			base.HandleCloseView();
		}

		/// <summary>
		/// Handles the application state updated.
		/// </summary>
		/// <param name="aState">A state.</param>
		override protected void HandleApplicationStateUpdated(AppStateVO aState)
		{
			// checking if this view is supposed to be shown
			ShowView(	aState.State == ApplicationState.BikeSelect &&
			            aState.SubState != ApplicationSubState.BikeFilter &&
			            aState.SubState != ApplicationSubState.BikeSpecs);

			// The camera, carousel and tutorial are set up only when the view is actually shown,
			// so state changes that hide the view leave the camera alone.
			if(IsActive)
			{
				CameraMotionController cameraMotion = Camera.main.GetComponent<CameraMotionController>();
				if(cameraMotion != null)
				{
					cameraMotion.enabled = true;
				}
			
				InitializeBikesCarousel();

				if(_behavior != null)
				{
					_behavior.EnableCarouselInput(true);
					// The tutorial hint at slot 0 is shown again on every activation until the
					// close button hides it.
					_behavior.SetShowTutorial(0, true);
				}
			}
		}

		
		/// <summary>
		/// Instantiates menu items and sets them up
		/// on the behavior.
		/// </summary>
		private void InitializeBikesCarousel()
		{
			if(_behavior == null)
			{
				return;
			}
			
			ProductDataProxy productDataProxy = Facade.RetrieveProxy("ProductDataProxy") as ProductDataProxy;
			if(productDataProxy == null)
			{
				return;
			}

			ApplicationProxy applicationProxy = Facade.RetrieveProxy("ApplicationProxy") as ApplicationProxy;
			if(applicationProxy == null)
			{
				return;
			}
			
			// now build the menu items
			if(_behavior != null && productDataProxy.CurrentSegment.Models.Count > 0)
			{
				// The carousel is rebuilt on every activation, and the remembered index is
				// restored afterwards, so the view returns to the bike last picked through
				// overview, specs, gallery or configure.
				_behavior.InstantiateBikesCarousel(productDataProxy.CurrentSegment.Models,applicationProxy.PremiereBikes);
				if(_toSelect >= productDataProxy.CurrentSegment.Models.Count)
				{
					_toSelect = 0;
				}
				_behavior.Selected = _toSelect;
				// _toSelect survives segment changes, so an index from a longer segment is reset
				// to the first model above. When the list is empty this block is skipped and no
				// load is requested.
				OnRequestModel(productDataProxy.CurrentSegment.Models[_toSelect].Code);
			}
		}
		
		/// <summary>
		/// Handles the locale updated.
		/// </summary>
		override protected void HandleLocaleUpdated()
		{
			
			base.HandleLocaleUpdated ();
			
			if(_behavior == null)
			{
				return;
			}
			
			LocalizationProxy language = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			
			Hashtable data = new Hashtable();
			data["configureButton"] = new Hashtable();
			((Hashtable)data["configureButton"])["id"] = "configure";
			((Hashtable)data["configureButton"])["label"] = language.GetText("BTN_CONFIGURE_BIKE","NA");
			data["viewSpecsButton"] = new Hashtable();
			((Hashtable)data["viewSpecsButton"])["id"] = "view_specs";
			((Hashtable)data["viewSpecsButton"])["label"] = language.GetText("BIKE_SELECT_VIEW_SPECS","NA");
			data["galleryButton"] = new Hashtable();
			((Hashtable)data["galleryButton"])["id"] = "gallery";
			((Hashtable)data["galleryButton"])["label"] = language.GetText("BIKE_SELECT_GALLERY","NA");
			data["overviewButton"] = new Hashtable();
			((Hashtable)data["overviewButton"])["id"] = "overview";
			data["tutorialButton"] = new Hashtable();
			((Hashtable)data["tutorialButton"])["id"] = "close_tutorial";
			data["tutorials"] = new ArrayList();
			((ArrayList)data["tutorials"]).Add(language.GetText("TUTORIAL_BIKE_SELECT","NA"));
			_behavior.SetUIData(data);
		}
		
		override protected void HandleThemesUpdated()
		{
			
			base.HandleThemesUpdated ();
			
			if(_behavior == null)
			{
				return;
			}
			
			_behavior.ApplyTheme();
		}
		
		protected void HandleModelLoaded(GameObject aModel)
		{
			// Models that arrive while the view is hidden are ignored and never become
			// _CurrentModel, so the low-memory unload never destroys them.
			if(_behavior == null || !IsActive)
			{
				return;
			}

			_CurrentModel = aModel;

			_behavior.SetCurrentModel(aModel, false);

			SendNotification("PlaySound", new SoundPlayParams("BIKE_SELECT_CHANGE_SELECTION", false));
		}
		
		private void OnRequestModel(string aModel)
		{
			// A repeat request for the model already requested skips the low-memory unload and
			// goes straight to a load notification. Only a change of code pays the cost of the
			// unload.
			if(_requestedModel != aModel)
			{
				_requestedModel = aModel;

				//Se o dispositivo for low memory - Destroi o modelo atual se ele existir antes de carregar o novo
				if(Memory.LowMemoryDevice)
				{
					// On a low-memory device the new model is loaded only after the coroutine has
					// destroyed the current one and reclaimed memory, so the old and new models
					// are never held in memory together. The coroutine runs on the behavior, so it
					// stops if the behavior is destroyed before the load is sent.
					_behavior.StartCoroutine(LazyStart());

					return;
				}
			}

			SendNotification("ModelLoad", _requestedModel);
		}

		IEnumerator LazyStart ()
		{
			// The model that "ModelLoaded" last delivered is destroyed here. The field stays set,
			// so a second request before the next load hands an already destroyed object to
			// Destroy.
			UnityEngine.Object.Destroy(_CurrentModel);

			// Waiting to the end of the frame lets Destroy take effect before collection runs.
			// Destroy is deferred, so collecting earlier would find the model still referenced.
			yield return new WaitForEndOfFrame();
			GC.Collect ();
			// The managed collection comes first, so that assets held only by managed references
			// are already unreachable when the unused-asset unload scans.
			Resources.UnloadUnusedAssets();

			// This short pause gives the asynchronous unload time to progress before the next
			// model starts loading.
			yield return new WaitForSeconds(0.1f);


			// The load reads the field at this point, not at the start. A newer request that
			// arrives during the wait therefore wins, and both coroutines send the latest code.
			SendNotification("ModelLoad", _requestedModel);
		}

		
		void OnSelectionChanged()
		{
			SendNotification("PlaySound", new SoundPlayParams("BIKE_SELECT_CHANGE_SELECTION", false));
			
		}
		
		private void OnButtonClick(string id)
		{
			bool playButtonSound = true;

			switch(id)
			{
				case "close_tutorial":
				{
					if(_behavior != null)
					{
						_behavior.SetShowTutorial(0, false);
					}

				}break;

				case "configure":
				{
					if(_behavior != null)
					{
						// The selection is read before Cleanup, because Cleanup may tear down the
						// carousel that reports it.
						_toSelect = _behavior.GetSelectedBikeIndex();
						
						_behavior.Cleanup();

						_behavior.SetShowTutorial(0, false);
					}

					// Startign configurator, reset wheel rotation on 3d model for all future loadings
					SendNotification("PlaySound", new SoundPlayParams("BIKE_SELECT_BUILD_MY_BIKE", false));
					// The wheel reset is sent before the configurator starts, so that the
					// configurator's first model load already sees it.
					SendNotification ("ConfiguratorResetEditWheel");
					// The configurator's back action returns to the default sub-state of bike
					// select.
					SendNotification ("ConfiguratorBackStateSet", new AppStateVO(ApplicationState.BikeSelect,ApplicationSubState.Default));
					SendNotification ("ConfigRequestStartConfigurator");
					// The build-my-bike sound replaces the generic click for this button only.
					playButtonSound = false;
					
				}break;

				case "overview":
				{
					//Salvando o modelo selecionado para caso voltemos pra esse state, se manter o modelo carregado
					_toSelect = _behavior.GetSelectedBikeIndex();
					
					SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.BikeSelect, ApplicationSubState.BikeFilter));

				}break;

				case "view_specs":
				{
					if(_behavior != null)
					{
						int selectedBike = _behavior.GetSelectedBikeIndex();
						
						_toSelect = selectedBike;
						
						SendNotification("BikeSelectIndex", selectedBike);
						SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.BikeSelect, ApplicationSubState.BikeSpecs));
					}

				}break;

				case "gallery":
				{
					int selectedBike = _behavior.GetSelectedBikeIndex();
					
					_toSelect = selectedBike;
						
					SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.Impressions, ApplicationSubState.Default));
					
				}break;
			}

			if(playButtonSound)
			{
				// play the generic button sound ignoring the notification
				PlayGenericButtonSound(false);
			}
		}
		
	}
}
