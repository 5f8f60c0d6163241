/*
 * Shows a color wheel for a part when a "ConfigShowColorWheel" notification arrives, and relays
 * the user's picks as notifications. HandlePartColor fills the wheel from the part's color VOs and
 * stores _ColorData and _CurrentParams, which both callbacks later read. Each selection change
 * sends "ConfigRequestPartColorChange"; confirming sends "ConfigRequestPartColorChangeOK", turns
 * camera input back on and hides the view. Camera input is switched off whenever the wheel is
 * shown.
 */
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.view.components;
using alsanex.ralleria.model.proxies;

namespace alsanex.ralleria.view.mediators
{
	class ColorWheelViewMediator : BaseViewMediator
	{
		public const string NAME = "ColorWheelViewMediator";
		
		/// <summary>
		/// Components
		/// </summary>
		protected ColorWheelViewBehavior _ColorWheelView;
		/// <summary>
		/// Part and part object from the last show request, reused in every change notification.
		/// </summary>
		protected ColorChangeParams _CurrentParams;
		/// <summary>
		/// Rebuilt on each show; its list order matches the wheel indices returned by
		/// GetSelectedColor.
		/// </summary>
		protected ColorWheelParams _ColorData;

		/// <summary>
		/// ColorWheelViewMediator constructor.
		/// </summary>
		public ColorWheelViewMediator() : base(NAME)
		{
			ComponentName = "ColorWheelView";
			PrefabPath = "Prefabs/Views/";
		}

		/// <summary>
		/// List Notification Interests.
		/// </summary>
		/// <returns>The enumerable list of interests.</returns>
		public override IEnumerable<string> ListNotificationInterests
		{
			get
			{
				// Adds to the base interests, so notifications the base handles still arrive and
				// fall through to base.HandleNotification.
				return new List<string>(base.ListNotificationInterests)
				{
					"ConfigShowColorWheel",
				};
			}
		}

		/// <summary>
		/// Handle notification.
		/// </summary>
		/// <param name="aNotification">A notification.</param>
		public override void HandleNotification(INotification aNotification)
		{
			string nName = aNotification.Name;

			switch (nName)
			{
				case "ConfigShowColorWheel":
					// Body is cast directly, so a body of another type throws
					// InvalidCastException; a null body passes through and is handled in
					// HandlePartColor.
					HandlePartColor ((ColorChangeParams)aNotification.Body);
					break;

				default:
					base.HandleNotification(aNotification);
					break;
			}
		}

		/// <summary>
		/// Instantiates the component.
		/// </summary>
		protected override void InstantiateComponent()
		{
			base.InstantiateComponent();

			if(_GameObject != null)
			{
				_ColorWheelView = _GameObject.GetComponentInChildren<ColorWheelViewBehavior>();
				if(_ColorWheelView != null)
				{
					// Callbacks are wired only when the behavior is found; without it the wheel
					// raises no events here.
					_ColorWheelView.OnClick = OnClickHandler;
					_ColorWheelView.OnSelectionChanged = OnColorSelectionChanged;
				}

				// Runs after the view reference is set, because HandleLocaleUpdated returns early
				// when it is null.
				HandleLocaleUpdated();
				HandleThemesUpdated();
			}
		}

		/// <summary>
		/// Handle and animated destroy the component.
		/// </summary>
		protected override void HandleCloseView()
		{
			if(_ColorWheelView != null)
			{
				UnityEngine.GameObject.Destroy(_ColorWheelView);
				_ColorWheelView = null;
			}

			base.HandleCloseView();
		}

		/// <summary>
		/// Handles the partcolor.
		/// </summary>
		/// <param name="aParams">A parameters.</param>
		protected void HandlePartColor(ColorChangeParams aParams)
		{
			// The view is shown and camera input is disabled even when aParams or the view is
			// null; the wheel is just left unpopulated.
			ShowView(true);

			// Move View To Top Of Canvas
			this._GameObject.transform.SetSiblingIndex(this._GameObject.transform.GetSiblingIndex() + 1);

			if (aParams != null && _ColorWheelView != null)
			{
				_ColorData = new ColorWheelParams();
				_CurrentParams = aParams;

				int nIndex = 0;
				// Stays 0 when no key matches; with duplicate keys the last match wins, e.g. keys
				// A, B, B with B selected gives 2.
				int nDefaultSelection = 0;
				foreach(PartColorDetailsVO nColorVO in aParams.part.Colors)
				{
					_ColorData.colors.Add(new ColorWheelParams.ColorWheelColor(nColorVO.ColorValue, nColorVO.Name, nColorVO.Key));
					
					// Find the current selection
					if(aParams.part.SelectedColorKey == nColorVO.Key)
						nDefaultSelection = nIndex;

					nIndex ++;
				}
				
				_ColorWheelView.PopulateColorWheel(_ColorData, nDefaultSelection);
			} 

			// Disable the camera input
			this.SendNotification("CameraIgnoreInput", true);
		}

		/// <summary>
		/// Handle a change in locale.
		/// </summary>
		protected override void HandleLocaleUpdated()
		{
			LocalizationProxy nLocalisationProxy = Facade.RetrieveProxy( "LocalizationProxy" ) as LocalizationProxy;
			if( nLocalisationProxy == null || _ColorWheelView == null ) 
				return;

			// Custom localise this component.
			Hashtable nData 							= new Hashtable();
			// Builds {confirmButton: {id: "confirm_color"}}, the same id OnClickHandler matches
			// on.
			nData["confirmButton"] 						= new Hashtable();
			((Hashtable)nData["confirmButton"])["id"]	= "confirm_color";

			if(_ColorWheelView != null)
				_ColorWheelView.SetUIData(nData);
		}

		/// <summary>
		/// Hanldes the colour selection being changed.
		/// </summary>
		/// <param name="index">The index.</param>
		private void OnColorSelectionChanged(int index)
		{
			if(_ColorWheelView != null)
			{
				// The index argument is not used; the selection is read back from the view and
				// used to index _ColorData.colors.
				int nIndex = _ColorWheelView.GetSelectedColor();

				this.SendNotification("ConfigRequestPartColorChange",
				                      new ColorChangeParams(_ColorData.colors[nIndex].colorKey, _CurrentParams.part, _CurrentParams.partObject));

			}
		}

		protected void OnClickHandler(string aID)
		{
			switch (aID)
			{
				case "confirm_color":
					// Requires a prior populated show; otherwise the click is ignored and the view
					// stays open.
					if(_ColorWheelView != null && _ColorData != null && _CurrentParams != null) 
					{
						int nIndex = _ColorWheelView.GetSelectedColor();

						this.SendNotification("ConfigRequestPartColorChangeOK",
						                      new ColorChangeParams(_ColorData.colors[nIndex].colorKey, _CurrentParams.part, _CurrentParams.partObject));

						// Re-enables the camera input that HandlePartColor disabled.
						this.SendNotification("CameraIgnoreInput", false);

						ShowView(false);
						PlayGenericButtonSound(false);
					}
					break;
			}
		}
	}
}
