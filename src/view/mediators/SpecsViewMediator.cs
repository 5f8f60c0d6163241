/*
 * Drives the bike specifications screen. It records the bike index chosen elsewhere, shows the
 * view only in the BikeSelect state's BikeSpecs substate, and fills it from the product data
 * proxy. When the current model has no specs yet, it asks the proxy to load the SPECIFICATIONS
 * feed. The ADDITIONAL_DATA_LOADED notification for that feed then brings it back to populate the
 * view. Close clicks request a return to the default BikeSelect state, while chapter expand and
 * collapse clicks only play a sound.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;

using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.view.components;

namespace alsanex.ralleria.view.mediators 
{       
/**
  * Mediator
  */
	class SpecsViewMediator : BaseViewMediator 
	{
		public new const 	string 				NAME		= "SpecsMediator";
		
		protected			SpecsViewBehavior 	_SpecsView;
		
		/// <summary>
		/// Stays -1 until a BikeSelectIndex notification arrives; while it is negative, entering
		/// the specs state does not look up or load specs.
		/// </summary>
		private 			int 				_selectedBikeIndex = -1;
        
        public SpecsViewMediator()
			: base(NAME) 
		{
            ComponentName 	= "SpecsView";
			PrefabPath 		= "Prefabs/Views/";
        }
        
        public override IEnumerable<string> ListNotificationInterests 
        {
		    get {	return new List<string>(base.ListNotificationInterests)
		            {
		            	"BikeSelectIndex",
		            	"ADDITIONAL_DATA_LOADED"
		            };
		        }
		}

		public override void HandleNotification(INotification aNotification) 
		{
			switch (aNotification.Name) 
			{
				case "BikeSelectIndex":
					_selectedBikeIndex = (int)aNotification.Body;
					break;
					
				case "ADDITIONAL_DATA_LOADED":
					// Passes true so that, if the loaded feed still left Specs null, no second
					// load is requested.
					if(IsActive && (FeedTypes)aNotification.Body == FeedTypes.SPECIFICATIONS)
						CheckSpecsLoaded(true);
					break;

				default:
					base.HandleNotification(aNotification);
					break;
			}
		}

		#region IInjectable Methods
		protected override void	InstantiateComponent()
		{
			base.InstantiateComponent();
			
			if(_GameObject != null)
			{
				// Click events from the view come back through OnClickHandler. The locale and
				// theme handlers run once here to fill the freshly built view.
				_SpecsView				= _GameObject.GetComponentInChildren<SpecsViewBehavior>();
				if(_SpecsView != null)
					_SpecsView.OnClick	= OnClickHandler;							
				
				HandleLocaleUpdated		();
				HandleThemesUpdated		();
			}
		}
		#endregion	

		#region Update Methods
		protected override void	HandleCloseView()
		{
			if(_SpecsView != null)
			{
				// Destroys only the SpecsViewBehavior component and clears the reference, so later
				// handlers return early.
				GameObject.Destroy(_SpecsView);
				_SpecsView				= null;
			}
			
			base.HandleCloseView		();
		}
		
		protected override void	HandleLocaleUpdated()
		{	
			base.HandleLocaleUpdated();
			
			if(_SpecsView == null) return;
			
			LocalizationProxy localizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			
			Hashtable modelData				= new Hashtable();
			
			modelData["closeButton"] 		= new Hashtable();
			((Hashtable)modelData["closeButton"])["id"]							= "close";
			
			modelData["title"] 				= new Hashtable();
			((Hashtable)modelData["title"])["label"]								= localizationProxy.GetText("SPECS_TITLE", "NA");
			
			modelData["subtitle"] 			= new Hashtable();
			((Hashtable)modelData["subtitle"])["label"]							= localizationProxy.GetText("SPECS_SUBTITLE", "NA");
			
			_SpecsView.SetUIData(modelData);
		}
		
		protected override void	HandleThemesUpdated()
		{	
			base.HandleThemesUpdated();
		}

		protected override void	HandleApplicationStateUpdated(AppStateVO aState)
		{
			// ShowView runs first so that IsActive reflects the new state before the specs check.
			ShowView(aState.State == ApplicationState.BikeSelect && aState.SubState == ApplicationSubState.BikeSpecs);
			
			if(IsActive && _SpecsView != null)
			{
				if(_selectedBikeIndex < 0) return;
				
				CheckSpecsLoaded();
			}
		}
		
		/// <summary>
		/// Looks up the selected model in the proxy's current segment and uses its specs if
		/// present. Otherwise it requests them by model code, unless hasLoaded says a load already
		/// finished.
		/// </summary>
		protected void CheckSpecsLoaded(bool hasLoaded = false)
		{
			ProductDataProxy dataProxy	= Facade.RetrieveProxy("ProductDataProxy") as ProductDataProxy;
			if(dataProxy == null) return;

			ModelVO modelVO				= dataProxy.CurrentSegment.Models[_selectedBikeIndex];
			if(modelVO.Specs != null)
				PopulateSpecs(modelVO.Specs, modelVO.ModelDetails.ProductName);
			else if(!hasLoaded)
				dataProxy.LoadFeedData(FeedTypes.SPECIFICATIONS, modelVO.Code);
		}
		
		protected void PopulateSpecs(List<ModelSpecsVO> aSpecs, string aName)
		{
			_SpecsView.Cleanup();
			
			_SpecsView.SetTitleForBike(aName);
			
			foreach(ModelSpecsVO spec in aSpecs)
			{
				int chapterID = _SpecsView.AddChapter(spec.Description);
				
				if(chapterID != -1)
				{
					// The division is integer, so the rounding changes nothing. With 5 items
					// totalSize is 2: i = 0..2 go to the first column with list indices 0..2, and
					// i = 3 and 4 go to the second with indices 0 and 1.
					int totalSize = Mathf.RoundToInt(spec.Specs.Count / 2);
					
					//iterate through sub specs
					int i = 0;
					foreach(ModelSpecsItemVO item in spec.Specs)
					{
						bool headingSwitch	= i > totalSize;
						int listIndex		= !headingSwitch ? i : i - totalSize - 1;
						
						string valueString = string.Empty;
						
						int count	= 0;
						// Joins the item's values with newlines, with none after the last.
						foreach(string value in item.Values)
						{
							valueString += value;
							
							if(count != item.Values.Count-1)
								valueString += "\n";
								
							count++;
						}
						
						_SpecsView.AddSpecToChapter(chapterID, listIndex, totalSize, item.Label, valueString, i > totalSize);
						
						i++;
					}
					
					// The height uses totalSize+1 rows, the length of the first column, which is
					// the longer one.
					_SpecsView.UpdateChapterContentHeight	(chapterID, totalSize+1);
					_SpecsView.UpdateChapterSeparators		();
					
					// Runs after each chapter is added, so the first chapter ends up expanded.
					_SpecsView.ExpandChapter				(0);
				}
			}
		}

		protected override void	HandleScreenSizeUpdated()
		{
			base.HandleScreenSizeUpdated();
		}
		#endregion
		
		#region Handlers
		protected void OnClickHandler(string aID)
		{
			switch(aID)
			{
                case "close":
					// play sounds
                	PlayGenericButtonSound		(false);
					
					// Leaving is requested as an application state change, carrying BikeSelect
					// with the Default substate.
					SendNotification			("ReqApplicationStateChange", new AppStateVO(ApplicationState.BikeSelect, ApplicationSubState.Default));
					break;
				
				case "expand_chapter":
                	PlayGenericButtonSound		(false);
					break;
					
				case "collapse_chapter":
                	PlayGenericButtonSound		(false);
					break;
				
				default:
					break;
			}
		}
		#endregion
	}
}
