/*
 * Runs the bike-picking list for the comparison feature, shown only in the CompareBikes state with
 * the BikeSelectionCompare substate. The CompareParams that arrive with CompareRequestSelectBike
 * say which side is being chosen. Picking with Side Both stores the left bike and sends a new
 * selection request for the right side. Picking a single side completes the request, sends
 * CompareRequest and returns to the default comparison state. backToFirstList records that the
 * right-side list was reached from a Both pick, so Back can reopen the first list instead of
 * leaving.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.view.components;
using PureMVC.Interfaces;
using UnityEngine;

namespace alsanex.ralleria.view.mediators
{
	internal class SelectBikeCompareMediator : BaseViewMediator
	{
		public SelectBikeCompareMediator() : base("SelectBikeCompareMediator")
		{
			this.ComponentName = "ComparePanelSelectBike";
			this.PrefabPath = "Prefabs/Views/";
		}

		public override IEnumerable<string> ListNotificationInterests
		{
			get
			{
				return new List<string>(base.ListNotificationInterests)
				{
					"CompareRequestSelectBike"
				};
			}
		}

		public override void HandleNotification(INotification aNotification)
		{
			if (aNotification.Name == "CompareRequestSelectBike")
			{
				// The params are kept for later activation. If the view is already visible, the
				// list is rebuilt now, which is how a Both pick switches to the right-side list.
				this.compareParams = (CompareParams)aNotification.Body;
				if (this.IsActive)
				{
					this._BikesList.CreateSelectionList(this.compareParams, this.backToFirstList);
					return;
				}
			}
			else
			{
				base.HandleNotification(aNotification);
			}
		}

		protected override void InstantiateComponent()
		{
			base.InstantiateComponent();
			if (this._GameObject != null)
			{
				this._BikesList = this._GameObject.GetComponentInChildren<SelectCompareBikeBehavior>();
				if (this._BikesList != null)
				{
					this._BikesList.OnClick = new SelectCompareBikeBehavior.OnMenuButtonClickType(this.OnSimpleButtonClicked);
					this._BikesList.OnItemClicked = new SelectCompareBikeBehavior.OnItemClickedType(this.OnBikeItemClicked);
				}
				this.HandleLocaleUpdated();
				this.HandleThemesUpdated();
			}
		}

		protected override void HandleLocaleUpdated()
		{
			base.HandleLocaleUpdated();
			if (this._BikesList == null)
			{
				return;
			}
			LocalizationProxy localizationProxy = base.Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			if (localizationProxy == null)
			{
				return;
			}
			Hashtable uiData = new Hashtable();
			uiData["backButton"] = new Hashtable();
			((Hashtable)uiData["backButton"])["id"] = "back";
			uiData["title"] = localizationProxy.GetText("COMPARE_VIEW_TITLE", "NA");
			uiData["subTitleGeneric"] = localizationProxy.GetText("COMPARE_VIEW_SUBTITLE_GENERIC", "NA");
			uiData["subTitleFirstBike"] = localizationProxy.GetText("COMPARE_VIEW_SUBTITLE_FIRST_BIKE", "NA");
			uiData["subTitleSecondBike"] = localizationProxy.GetText("COMPARE_VIEW_SUBTITLE_SECOND_BIKE", "NA");
			this._BikesList.SetUIData(uiData);
		}

		protected override void HandleApplicationStateUpdated(AppStateVO aState)
		{
			this.ShowView(aState.State == ApplicationState.CompareBikes && aState.SubState == ApplicationSubState.BikeSelectionCompare);
			if (this._BikesList != null && this.IsActive)
			{
				// Rebuilds on every activation from the last stored params.
				this._BikesList.CreateSelectionList(this.compareParams, this.backToFirstList);
			}
		}

		protected override void HandleCloseView()
		{
			if (this._BikesList != null)
			{
				// The list is cleared before the behaviour is destroyed.
				this._BikesList.ClearBikesList();
				UnityEngine.Object.Destroy(this._BikesList);
				this._BikesList = null;
			}
			base.HandleCloseView();
		}

		protected void OnBikeItemClicked(ModelConfigVO modelConfig)
		{
			this.PlayGenericButtonSound(false);
			// For example: with Side Both, picking X sets LeftBike to X and Side to Right, and the
			// re-sent request rebuilds the list. Picking Y next sets RightBike to Y, clears
			// backToFirstList, and opens the comparison.
			if (this.compareParams.Side == CompareSides.Both)
			{
				this.backToFirstList = true;
				this.compareParams.LeftBike = modelConfig;
				this.compareParams.Side = CompareSides.Right;
				this.SendNotification("CompareRequestSelectBike", this.compareParams);
				return;
			}
			if (this.compareParams.Side == CompareSides.Right)
			{
				this.compareParams.RightBike = modelConfig;
				this.backToFirstList = false;
			}
			else
			{
				// A Left pick only replaces the left bike and leaves backToFirstList as it is.
				this.compareParams.LeftBike = modelConfig;
			}
			this.SendNotification("CompareRequest", this.compareParams);
			this.SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.CompareBikes, ApplicationSubState.Default));
		}

		protected void OnSimpleButtonClicked(string aID)
		{
			// The sound plays for every id, even though only "back" has an effect.
			this.PlayGenericButtonSound(false);
			if (aID == "back")
			{
				// Back from a right list reached through a Both pick resets both bikes and shows
				// the first list again.
				if (this.compareParams.Side == CompareSides.Right && this.backToFirstList)
				{
					this.compareParams.Side = CompareSides.Both;
					this.compareParams.LeftBike = null;
					this.compareParams.RightBike = null;
					this.SendNotification("CompareRequestSelectBike", this.compareParams);
					return;
				}
				// Back from the first list, or from a right list with no right bike yet, leaves
				// for GoBackToState. Every other case, such as the left side or a right side that
				// already has a bike, returns to the comparison view.
				if ((this.compareParams.Side == CompareSides.Right && this.compareParams.RightBike == null) || this.compareParams.Side == CompareSides.Both)
				{
					this.backToFirstList = false;
					this.SendNotification("ReqApplicationStateChange", new AppStateVO(this.compareParams.GoBackToState, ApplicationSubState.Default));
					return;
				}
				this.SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.CompareBikes, ApplicationSubState.Default));
			}
		}

		public const string NAME = "SelectBikeCompareMediator";

		protected SelectCompareBikeBehavior _BikesList;

		private CompareParams compareParams;

		private bool backToFirstList;
	}
}
