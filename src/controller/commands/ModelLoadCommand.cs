/*
 * Loads the 3D model for a model code. Execute looks the code up in ProductDataProxy and shows a
 * forced loading screen unless loading for a screenshot. It then hands LoadModel to the host
 * MonoBehaviour, since a command cannot run coroutines. LoadModel waits a frame, builds the model,
 * stores its data on the configurator and announces it, and always ends with LOADING_FINISH and a
 * tracking event.
 */
using alsanex.ralleria.application;
using alsanex.ralleria.controller.notes;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.logging;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections;
using UnityEngine;
using Logger = alsanex.ralleria.utilities.logging.Logger;

namespace alsanex.ralleria.controller.commands
{
	class ModelLoadCommand : SimpleCommand
	{
		public ModelLoadCommand()
			: base()
		{
		}

		public override void Execute(INotification notification)
		{
			base.Execute(notification);

			string theModelCode = (string)notification.Body;
			// True only when the notification name is CONFIG_REQUEST_LOAD_FOR_SCREENSHOT; any
			// other name loads with the loading screen.
			bool isConfigScreenshot = (notification.Name == ApplicationNotes.CONFIG_REQUEST_LOAD_FOR_SCREENSHOT);

			ProductDataProxy theProductData = (ProductDataProxy)Facade.RetrieveProxy("ProductDataProxy");
			ModelVO theModelVO = theProductData.GetModelByCode(theModelCode, 0);

			// An unknown code returns before LOADING_START_FORCED, so neither loading notification
			// is sent for it.
			if (theModelVO == null)
			{
				Logger.Log("ModelVO data of {0} is unknown!", theModelCode);
				return;
			}

			if (!isConfigScreenshot)
			{
				SendNotification(ApplicationNotes.LOADING_START_FORCED, "ModelLoadCommand");
			}

			RalleriaApplicationFacade theFacade = (RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade);
			theFacade.AppBehavior.StartCoroutine(LoadModel(theModelVO, isConfigScreenshot));
		}

		protected IEnumerator LoadModel(ModelVO aModel, bool aLoadForScreenshot = false)
		{
			yield return null;
			
			ModelLoaderProxy theModelProxy = (ModelLoaderProxy)Facade.RetrieveProxy("ModelLoaderProxy");
			GameObject theTestModel = theModelProxy.LoadDefaultModel(aModel.Code, true);

			// Screenshot loads wait one extra frame after the model is built.
			if (aLoadForScreenshot)
			{
				yield return null;
			}

			// A null model still reaches LOADING_FINISH and the tracking call; only the name,
			// configurator data and ModelLoaded are skipped.
			if (theTestModel != null)
			{
				theTestModel.name = aModel.Code;
				ConfiguratorProxy theConfigProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");
				if (theConfigProxy != null)
				{
					theConfigProxy.CurrentModelData = aModel;
				}
				SendNotification("ModelLoaded", theTestModel);
			}

			SendNotification(ApplicationNotes.LOADING_FINISH, "ModelLoadCommand");
			alsanex.ralleria.utilities.view.TrackerUtil.TrackEvent(utilities.view.TrackerUtil.CAT_BIKE, utilities.view.TrackerUtil.ACTION_CHANGE, aModel.Code, 0.0f);
		}
	}
}
