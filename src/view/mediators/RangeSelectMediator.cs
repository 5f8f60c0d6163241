/*
 * Mediates the range-select view: in the RangeSelect state it shows the view, wires the
 * bike-button callback and fills the localized label. A chosen button is mapped through
 * ApplicationProxy.RangeButtons to the first model of the current segment whose Code matches. On a
 * match the view is hidden and the index is kept in _SelectedBikeIndex, which HandleCloseView
 * turns into a sound, a BikeFilterSelect and a change to the BikeSelect state; with no match a
 * localized message box is shown instead.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using alsanex.ralleria.view.components;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.param;
using alsanex.ralleria.utilities.logging;

namespace alsanex.ralleria.view.mediators
{
	public class RangeSelectMediator : BaseViewMediator
	{
		#region public members

		public new const string NAME = "RangeSelectMediator";
		#endregion
		
		#region protected fields
		
		protected RangeSelectViewBehavior _RangeView;
		protected BackgroundViewBehavior _Background;

		/// <summary>
		/// -1 means no bike chosen; HandleCloseView sends the selection notifications only for a
		/// real index and resets it afterwards.
		/// </summary>
		protected int _SelectedBikeIndex = -1;
		
		#endregion
		
		
		public RangeSelectMediator() : base(NAME)
		{
			ComponentName = "RangeSelectView";
			PrefabPath = "Segments/Current/Resources/Prefabs/Views/";
		}
		
		#region protected functions

		protected override void InstantiateComponent()
		{
			base.InstantiateComponent();
			
			if(_GameObject != null)
			{
				_RangeView = _GameObject.GetComponentInChildren<RangeSelectViewBehavior>();
				if(_RangeView != null) {
					_RangeView.OnBikeSelected = OnBikeSelected;
				}
				
				_Background = _GameObject.GetComponentInChildren<BackgroundViewBehavior>();
				
				// _RangeView was null before this point, so earlier locale updates returned early
				// and the label is filled here.
				HandleLocaleUpdated();
			}
		}

		protected override void HandleCloseView()
		{
			if(_RangeView != null){
				GameObject.Destroy(_RangeView);
				_RangeView = null;
			}
			if(_Background != null){
				GameObject.Destroy(_Background);
				_Background = null;
			}

			// The filter is sent before the state change, so the BikeSelect state starts with the
			// chosen model index.
			if(_SelectedBikeIndex != -1) {
                SendNotification("PlaySound", new SoundPlayParams("BIKE_OVERVIEW_SELECT_BIKE", false));
				SendNotification("BikeFilterSelect", _SelectedBikeIndex);
				SendNotification("ReqApplicationStateChange", new model.vo.AppStateVO(model.enums.ApplicationState.BikeSelect, model.enums.ApplicationSubState.Default));
			}
			_SelectedBikeIndex = -1;
			
			base.HandleCloseView();
		}

		protected override void HandleApplicationStateUpdated (model.vo.AppStateVO aState)
		{
			// The view is shown only in the RangeSelect state and hidden in every other.
			ShowView(aState.State == model.enums.ApplicationState.RangeSelect);
			
			if(IsActive && CacheBehavior.Instance != null) {
				CacheBehavior.Instance.CacheActive = true;
			}
		}
		
		protected override void HandleLocaleUpdated ()
		{
			base.HandleLocaleUpdated ();

			LocalizationProxy locProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			if(locProxy == null ||	_RangeView == null) {
				return;
			}

			Hashtable ht = new Hashtable();
			ht["selectBikeLabel"] = locProxy.GetText("RANGE_SELECT_BIKE", "NA");
			_RangeView.SetUIData(ht);
		}

		protected override void HandleScreenSizeUpdated ()
		{
			if(_Background != null){
				_Background.UpdateScale();
			}
		}
		#endregion





		void OnMessageBoxResult(string id, uint code) {
			switch(id) {
				case "bike_not_available_your_country":
					switch(code) {
						case 1:
							break;
					}
					break;
			}
		}

		protected void OnBikeSelected(int index) {
			string bikeName = string.Empty;
			ProductDataProxy dataProxy = Facade.RetrieveProxy("ProductDataProxy") as ProductDataProxy;
			if(dataProxy == null) {
				return;
			}

			ApplicationProxy appProxy= Facade.RetrieveProxy("ApplicationProxy") as ApplicationProxy;
			if( appProxy == null){
				return;
			}

			// Selection waits until product data is complete; earlier clicks are only logged.
			if(!dataProxy.isComplete) {
				Logger.Log("Data not yet loaded..");
				return;
			}

			// The first model of the segment that belongs to the family is picked.
			_SelectedBikeIndex = -1;
			// Scanning follows model order, so the first segment model with any matching code
			// wins; e.g. codes {A, B} against models [X, B, A] give index 1.
			for(int i=0; i<dataProxy.CurrentSegment.Models.Count && _SelectedBikeIndex == -1; i++) {
				for(int j=0; j<appProxy.RangeButtons[index].Count; j++) {
					bikeName = appProxy.RangeButtons[index][j];
					if(bikeName == dataProxy.CurrentSegment.Models[i].Code) {
						_SelectedBikeIndex = i;
						break;
					}
				}
			}


			// None of the range's codes exists in the current segment, so the user is told instead
			// of the view closing.
			if(_SelectedBikeIndex == -1) {
				LocalizationProxy locProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
				if(locProxy == null) {
					return;
				}
				
				MessageBoxParams msg = new MessageBoxParams ();
				msg.Body = locProxy.GetText ("BIKE_NOT_AVAILABLE_YOUR_COUNTRY", "NA");
				msg.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
				msg.ButtonLabels = new Dictionary<uint, string> ();
				msg.ResizeByTextSize = true;
				msg.ID = "bike_not_available_your_country";
				msg.Callback = OnMessageBoxResult;
				msg.ButtonLabels.Add (MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK, locProxy.GetText ("MESSAGE_BOX_OK", "NA"));
				SendNotification ("ShowMessageBox", msg);
			}
			else {
				ShowView(false);
			}
		}
	}
}
