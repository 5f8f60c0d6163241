/*
 * Reconciles loaded product data with the asset mapping and then runs the first-startup welcome.
 * Execute does nothing until all three proxies exist and the product data proxy reports complete.
 * It then walks every model. A model with no asset map is queued for removal. Otherwise the model
 * gets the map's default color, its part categories are translated, and non-default parts that
 * have no matching configured part are dropped. An accessory tree is built for each model before
 * the queued models are removed. On first startup it sends one welcome message box, then clears
 * the flag and saves settings.
 */
using System;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;

using alsanex.ralleria.application;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;

using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.model.enums;

namespace alsanex.ralleria.controller.commands
{
	// Class: ProductDataLoadedCommand
	// Desc: After product info and asset mapping have loaded, checks for conflicts/expired models here, resolves conflicts
	internal class ProductDataLoadedCommand : SimpleCommand
	{
		public ProductDataLoadedCommand ()
		{
			
		}
		
		public override void Execute (INotification notification)
		{
			base.Execute (notification);
			var lPDP = (ProductDataProxy)Facade.RetrieveProxy (ProductDataProxy.NAME);
			var lAMP = (AssetMappingProxy)Facade.RetrieveProxy (AssetMappingProxy.NAME);
			var lLMP = (LocalizationProxy)Facade.RetrieveProxy (LocalizationProxy.NAME);
			// This guard lets the command be executed before loading has finished; it just returns
			// until the product data proxy is complete.
			if (
				lAMP == null
				|| lPDP == null
				|| lLMP == null
				|| lPDP != null && !lPDP.isComplete
			)
				return;
			
			var lModels = lPDP.GetModels (true);
			if (lModels == null)
				return;
			// Models are only collected here and removed in one call after the loop, so the model
			// collection is not changed while it is being enumerated.
			var lRemoveModels = new List<ModelVO>();
			foreach (ModelVO lM in lModels) {
				// Parts are collected per model and removed after the parts loop for the same
				// reason: lM.Parts is being enumerated while the check runs.
				var lRemoveParts = new List<PartVO>();
				var lMap = lAMP.getAssetMapOfId(lM.Code);
				if (lMap != null && lM != null)
				{
					if (lMap.DefaultColor != null) {
						lM.DefaultModelColor = lMap.DefaultColor;
						// A map color the model doesn't define falls back to the model's first
						// color key. For example, a map default of "RED" on a model whose color
						// details lack "RED" becomes ColorDetails[0].Key. If the model has no
						// color details, "RED" is kept.
						ModelColorDetailsVO lColorDetails = lM.GetModelColorOfKey(lM.DefaultModelColor);
				
						if (lColorDetails == null && lM.ColorDetails != null && lM.ColorDetails.Count > 0)
						{
							lM.DefaultModelColor = lM.ColorDetails[0].Key;
						}
					}
					if (lM.Parts != null)
					{
						foreach (PartVO lP in lM.Parts)
						{
							// The localization key is the lower-cased category, and the raw
							// category is the fallback text. A category with no translation
							// therefore shows unchanged.
							lP.PartCategoryTranslated = lLMP.GetText (lP.PartCategory.ToLower (), lP.PartCategory);
							// Default parts are always kept, even when the map has no prefab entry
							// for them; only optional parts are checked.
							if(!lP.DefaultPart)
							{
								if(!HasPrefab (lMap, lP))
								{
									lRemoveParts.Add(lP);
								}
							}
						}
					}
				} else {
					// A removed model has an empty part-removal list, so the loop below does
					// nothing for it, but MakeModelAccessoryTree is still called on it before
					// RemoveModels runs.
					Logger.LogWarning ("Model: {0} not in the asset mapping, removing model", lM.Code);
					lRemoveModels.Add(lM);
				}
				foreach (PartVO lP in lRemoveParts)
				{
					Logger.LogWarning ("Model {0} - is missing prefab for {1} - {2} - {3}", lM.Code, lP.ID, lP.PartType, lP.Name);
					lM.Parts.Remove(lP);
				}
				lPDP.MakeModelAccessoryTree(lM);
			}

			lPDP.RemoveModels(lRemoveModels);

			CheckFirstStartUp();
		}

		/// <summary>
		/// Linear scan of the map's configured parts by ID. A configured part with a null ID never
		/// matches, so a part is kept only if some non-null ID equals its own.
		/// </summary>
		protected bool HasPrefab(AssetMapVO aMap, PartVO aPart)
		{
			foreach(var lPart in aMap.ConfigParts)
			{
				if(lPart.ID != null && lPart.ID == aPart.ID )
					return true;
			}
			return false;
		}

		protected void CheckFirstStartUp()
		{
			UserProfileProxy lUPP = Facade.RetrieveProxy ( UserProfileProxy.NAME ) as UserProfileProxy;
			if(lUPP != null && lUPP.UserSettings != null && lUPP.UserSettings.FirstStartup)
			{
				// Publication ID "114" picks the international welcome text, buttons and
				// Register target; anything else gets the country text and Settings.
				ShowWelcomeNotification( lUPP.UserSettings.PublicationID == "114" );
				
				// The flag is cleared and saved right after the message is sent, so the welcome
				// appears only on the first completed load.
				lUPP.UserSettings.FirstStartup = false;
				lUPP.SaveSettings();
			}
		}

		protected void ShowWelcomeNotification(bool aIsInternational)
		{
			LocalizationProxy lLPp = Facade.RetrieveProxy( LocalizationProxy.NAME ) as LocalizationProxy;
			
			// The country is only used by the non-international body, which String.Format fills in
			// below. That localized text must therefore contain a {0} placeholder, and it must not
			// contain stray braces.
			var lCountry = lLPp.GetCurrentCountry();
			var lBody = lLPp.GetText(aIsInternational ? "WELCOME_MESSAGE_BODY_INTERNATIONAL" : "WELCOME_MESSAGE_BODY", "NA");
			
			if( !aIsInternational )
			{
				lBody = String.Format(lBody, lCountry);
				
			}
			
			var lPars = new model.param.MessageBoxParams();
			lPars.Header = lLPp.GetText(aIsInternational ? "WELCOME_MESSAGE_HEADER_INTERNATIONAL" : "WELCOME_MESSAGE_HEADER", "NA");
			lPars.Body = lBody;
			lPars.Mode = view.components.MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
			lPars.IsWelcome = true;
			lPars.ResultNotification = new Dictionary<uint, model.param.NotificationParams>();
			
			// Choosing Yes sends "ReqApplicationStateChange" with this state: Register for the
			// international text, Settings otherwise.
			var lState = new AppStateVO(aIsInternational ? ApplicationState.Register : 
							ApplicationState.Settings, 
							ApplicationSubState.Default);
			
			// The key is WelcomeMessageBoxBehavior's RESULT_YES code, which is the code that box
			// reports when its Yes button is clicked.
			lPars.ResultNotification.Add(view.components.WelcomeMessageBoxBehavior.RESULT_YES, 
				new model.param.NotificationParams("ReqApplicationStateChange", lState));
			
			lPars.ButtonLabels = new Dictionary<uint, string>();
			if( aIsInternational )
				lPars.ButtonLabels.Add(view.components.MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, 
				                       lLPp.GetText("WELCOME_MESSAGE_BTN_REGISTRATION", "NA"));
			else
				lPars.ButtonLabels.Add(view.components.MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, 
				                       lLPp.GetText("WELCOME_MESSAGE_BTN_SETTINGS", "NA"));
			// The No button carries the localized OK text and has no result notification, so it
			// only closes the box without a state change. Missing texts show "NA".
			lPars.ButtonLabels.Add(view.components.MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, 
			                       lLPp.GetText("WELCOME_MESSAGE_BTN_OK", "NA"));
			SendNotification ("ShowMessageBox", lPars);
		}
	}
}
