/*
 * Shows a popup listing saved bike configurations when a "ShowUserConfigListPopup" notification
 * arrives, whose body must be a list of ConfigListItem. The view is built from a prefab, moved in
 * front of its siblings, wired to this mediator's click and selection callbacks, and given a
 * localized title. Picking a bike plays a sound, hides the popup and sends the chosen index as
 * "UserConfigListBikeSelected"; the "close" button only hides it.
 */
using PureMVC.Interfaces;
using System.Collections;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.view.components;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.view.mediators
{
	internal class UserConfigListMediator : BaseViewMediator
	{
		//names
		public new const string NAME = "UserConfigListMediator";

		protected UserConfigListBehavior _View;
		
		//constructor
		public UserConfigListMediator():base(NAME)
		{
			ComponentName = "UserConfigListView";
			PrefabPath = "Prefabs/Views/";
		}

		public override IEnumerable<string> ListNotificationInterests
		{
			get
			{
				return new string[]{
					"ShowUserConfigListPopup",
				};
			}
		}

		public override void HandleNotification(INotification aNotification)
		{
			switch (aNotification.Name)
			{
				case "ShowUserConfigListPopup":
					// A body of any other type throws InvalidCastException here, while a null body
					// passes the cast as null.
					ShowUserConfigListPopup((List<DealerGarageViewBehavior.ConfigListItem>)aNotification.Body);
					break;
				default:
					base.HandleNotification(aNotification);
					break;
			}
		}
		
		protected override void InstantiateComponent()
		{
			base.InstantiateComponent();
			if (_GameObject != null)
			{
				// Moving the object last among its siblings makes Unity UI draw it above them.
				_GameObject.transform.SetAsLastSibling(); 
				_View = _GameObject.GetComponentInChildren<UserConfigListBehavior>();
				if (_View != null)
				{
					_View.OnClick = OnClickHandler;
					_View.OnBikeSelected = OnBikeSelected;
					
					// These calls must follow the lookup of _View, because HandleLocaleUpdated
					// returns early while _View is null.
					HandleLocaleUpdated();
					HandleThemesUpdated();
				}
			}
		}

		protected override void HandleCloseView()
		{
			if (_View != null)
			{
				GameObject.Destroy(_View);
				_View = null;
			}
			
			base.HandleCloseView();
		}

		protected override void HandleLocaleUpdated()
		{
			LocalizationProxy LocProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			
			if (LocProxy == null || _View == null)
			{
				return;
			}
			
			// Keys are element names in the view; each value is a nested table of that element's
			// properties.
			Hashtable data = new Hashtable();
			
			// init data. we want to override all values.
			data["title"] = new Hashtable();
			((Hashtable)data["title"])["label"] = LocProxy.GetText("USER_GARAGE_TITLE", "NA");

			data["closeButton"] = new Hashtable();
			((Hashtable)data["closeButton"])["id"] = "close";
		
			if (_View != null)
			{
				_View.SetUIData(data);
			}
		}
		
		protected override void HandleThemesUpdated()
		{
			
		}
		
		protected override void HandleScreenSizeUpdated()
		{
			base.HandleScreenSizeUpdated();
		}
		
		private void ShowUserConfigListPopup(List<DealerGarageViewBehavior.ConfigListItem> configs)
		{
			InstantiateComponent();
			if (_View == null) return;

			_View.Init(configs);
			
			// Passing false keeps the view's local layout values instead of its world position.
			_View.transform.SetParent(_UI.transform, false);
			_View.transform.localScale = new Vector3(1, 1, 1);

			ShowView(true);
		}
		
		protected void OnBikeSelected(string id, int index)
		{
			// person are selecting another bike; close the popup and update the bike stage.
			SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_DONE", false));
			
			ShowView(false);
			// Only the index is forwarded; the id is not sent.
			SendNotification("UserConfigListBikeSelected", index);
		}
		
		protected void OnClickHandler(string aID)
		{
			switch(aID)
			{
				// Any id other than "close" is ignored.
				default:
					break;
				case "close":
					PlayGenericButtonSound(false);
					ShowView(false);
					break;
			}
		}
	}
}
