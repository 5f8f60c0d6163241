/*
 * Controls the bike range filter screen, which is shown only in the BikeSelect state with the
 * BikeFilter substate. Each activation disables the camera controller and fills the bike carousel
 * from ProductDataProxy. It then marks each license button active or inactive and shows one filter
 * button per distinct filter index. Localized texts are pushed only after localization has
 * finished loading. Picking a bike or pressing close both return to the default BikeSelect state;
 * picking a bike first sends the chosen index as BikeFilterSelect.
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

namespace alsanex.ralleria.view.mediators
{
	internal class RangeOverviewMediator : BaseViewMediator
	{
		public RangeOverviewMediator() : base("RangeOverviewMediator")
		{
			this.ComponentName = "RangeOverviewView";
			this.PrefabPath = "Prefabs/Views/";
		}

		protected override void InstantiateComponent()
		{
			base.InstantiateComponent();
			if (this._GameObject != null)
			{
				this._behavior = this._GameObject.GetComponentInChildren<RangeOverviewBehavior>();
				if (this._behavior != null)
				{
					this._behavior.OnClick = new RangeOverviewBehavior.OnMenuButtonClick(this.OnButtonClick);
					this._behavior.OnItemClicked = new RangeOverviewBehavior.OnItemClickedType(this.OnBikeItemClicked);
					this._behavior.OnSelectionChanged = new RangeOverviewBehavior.OnChanged(this.OnSelectionChanged);
				}
				this.HandleLocaleUpdated();
				this.HandleThemesUpdated();
			}
		}

		protected override void HandleCloseView()
		{
			if (this._behavior != null)
			{
				UnityEngine.Object.Destroy(this._behavior);
				this._behavior = null;
			}
			base.HandleCloseView();
		}

		protected override void HandleApplicationStateUpdated(AppStateVO aState)
		{
			// The view is active only for the BikeFilter substate of BikeSelect.
			this.ShowView(aState.State == ApplicationState.BikeSelect && aState.SubState == ApplicationSubState.BikeFilter);
			if (this.IsActive)
			{
				CameraMotionController cameraController = Camera.main.GetComponent<CameraMotionController>();
				// Unity's bool conversion is false both for null and for a destroyed component.
				// The controller is not turned back on anywhere in this class.
				if (cameraController)
				{
					cameraController.enabled = false;
				}
				this.InitializeBikesCarousel();
			}
		}

		/// <summary>
		/// Fills the carousel first, then the license and filter data, all from the same
		/// ProductDataProxy. Nothing happens if the behaviour or the proxy is missing.
		/// </summary>
		private void InitializeBikesCarousel()
		{
			if (this._behavior == null)
			{
				return;
			}
			ProductDataProxy productDataProxy = base.Facade.RetrieveProxy("ProductDataProxy") as ProductDataProxy;
			if (productDataProxy == null)
			{
				return;
			}
			if (this._behavior != null)
			{
				this._behavior.InstantiateBikesCarousel(productDataProxy);
			}
			this.SetLicenseData();
			this.SetFilterData();
		}

		protected void SetLicenseData()
		{
			ProductDataProxy productDataProxy = base.Facade.RetrieveProxy("ProductDataProxy") as ProductDataProxy;
			// A fixed map from license code to button index. Each code lands in exactly one of the
			// two lists. For example, if LicenseCodes holds only "A2", the active list gets 2 and
			// the inactive list gets 0, 1 and 3.
			Dictionary<string, int> licenseMapping = new Dictionary<string, int>();
			licenseMapping["A"] = 0;
			licenseMapping["A1"] = 1;
			licenseMapping["A2"] = 2;
			licenseMapping["AM"] = 3;
			List<int> activeLicences = new List<int>();
			List<int> inactiveLicences = new List<int>();
			foreach (KeyValuePair<string, int> keyValuePair in licenseMapping)
			{
				string key = keyValuePair.Key;
				int value = keyValuePair.Value;
				if (productDataProxy.LicenseCodes.Contains(key))
				{
					activeLicences.Add(value);
				}
				else
				{
					inactiveLicences.Add(value);
				}
			}
			this._behavior.SetLicenseMapping(licenseMapping);
			this._behavior.SetLicenceVisibility(activeLicences, inactiveLicences);
		}

		protected void SetFilterData()
		{
			ProductDataProxy productDataProxy = base.Facade.RetrieveProxy("ProductDataProxy") as ProductDataProxy;
			if (productDataProxy == null)
			{
				return;
			}
			if (this._behavior == null)
			{
				return;
			}
			List<int> filterTypes = new List<int>();
			// Duplicate indices are dropped, keeping the first-seen order, so filters sharing an
			// index produce one button. For example, indices 0, 1, 1, 2 give [0, 1, 2]. Button
			// positions are updated after visibility is set.
			foreach (ModelFilterVO modelFilterVO in productDataProxy.ModelFilterMap)
			{
				if (!filterTypes.Contains(modelFilterVO.Index))
				{
					filterTypes.Add(modelFilterVO.Index);
				}
			}
			this._behavior.SetFiltersVisibility(filterTypes);
			this._behavior.UpdateFilterButtonsPosition();
		}

		protected override void HandleLocaleUpdated()
		{
			base.HandleLocaleUpdated();
			if (this._behavior == null)
			{
				return;
			}
			LocalizationProxy localizationProxy = base.Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			ProductDataProxy productDataProxy = base.Facade.RetrieveProxy("ProductDataProxy") as ProductDataProxy;
			// Returns until localization is complete; a later locale update fills in the texts.
			if (localizationProxy == null || (localizationProxy != null && !localizationProxy.isComplete))
			{
				return;
			}
			Hashtable uiData = new Hashtable();
			uiData["headerText"] = new Hashtable();
			((Hashtable)uiData["headerText"])["label"] = localizationProxy.GetText("BIKE_FILTER_TITLE", "NA");
			uiData["headerBody"] = new Hashtable();
			((Hashtable)uiData["headerBody"])["label"] = localizationProxy.GetText("BIKE_FILTER_CAPTION", "NA");
			uiData["licenseLabel"] = new Hashtable();
			((Hashtable)uiData["licenseLabel"])["label"] = localizationProxy.GetText("BIKE_FILTER_LICENCE", "NA");
			uiData["engineLabel"] = new Hashtable();
			((Hashtable)uiData["engineLabel"])["label"] = localizationProxy.GetText("BIKE_FILTER_ENGINE", "NA");
			uiData["powerLabel"] = new Hashtable();
			((Hashtable)uiData["powerLabel"])["label"] = localizationProxy.GetText("BIKE_FILTER_POWER", "NA");
			uiData["ccLabel"] = new Hashtable();
			((Hashtable)uiData["ccLabel"])["label"] = localizationProxy.GetText("BIKE_FILTER_CC", "NA");
			uiData["iPopup"] = new Hashtable();
			((Hashtable)uiData["iPopup"])["label"] = localizationProxy.GetText("BIKE_FILTER_I_POPUP", "NA");
			uiData["engineButtons"] = new Hashtable();
			((Hashtable)uiData["engineButtons"])["labels"] = new ArrayList();
			// Adds one engine label per filter entry without removing duplicates, passing each
			// filter's label both as the key and as the second argument.
			foreach (ModelFilterVO modelFilterVO in productDataProxy.ModelFilterMap)
			{
				((ArrayList)((Hashtable)uiData["engineButtons"])["labels"]).Add(localizationProxy.GetText(modelFilterVO.Label, modelFilterVO.Label));
			}
			uiData["closeButton"] = new Hashtable();
			((Hashtable)uiData["closeButton"])["id"] = "close";
			this._behavior.SetUIData(uiData);
		}

		protected override void HandleThemesUpdated()
		{
			base.HandleThemesUpdated();
			if (this._behavior == null)
			{
				return;
			}
			this._behavior.ApplyTheme();
		}

		private void OnSelectionChanged(string aId)
		{
			// The selected id is ignored; only a sound plays.
			this.SendNotification("PlaySound", new SoundPlayParams("PHOTO_MODE_SELECT_FILTER", false));
		}

		private void OnBikeItemClicked(int index)
		{
			this.PlayGenericButtonSound(true);
			// PureMVC delivers notifications synchronously, so the chosen index is handled before
			// the state change request is sent.
			this.SendNotification("BikeFilterSelect", index);
			this.SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.BikeSelect, ApplicationSubState.Default));
		}

		private void OnButtonClick(string id)
		{
			if (id == "close")
			{
				this.PlayGenericButtonSound(false);
				this.SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.BikeSelect, ApplicationSubState.Default));
				return;
			}
		}

		public const string NAME = "RangeOverviewMediator";

		protected RangeOverviewBehavior _behavior;
	}
}
