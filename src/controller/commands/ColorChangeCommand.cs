/*
 * Handles a color change request for the whole bike or for one part. It applies the color to the
 * loaded model and stores the new color key in the current configuration when it differs. On a
 * change, it flags the configuration unsaved and changed, broadcasts ConfigChanged and records
 * tracking events.
 */
using PureMVC.Patterns;
using PureMVC.Interfaces;

using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.param;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.model.proxies;

using UnityEngine;

namespace alsanex.ralleria.controller.commands
{
	public class ColorChangeCommand : SimpleCommand
	{
		public ColorChangeCommand()
		{
		}

		override public void Execute(INotification aNote)
		{
			base.Execute(aNote);

			// Any notification name other than the bike one takes the part path.
			bool isBikeRequest = aNote.Name == "ConfigRequestBikeColorChange";
			ColorChangeParams vo = (ColorChangeParams)aNote.Body;
			ConfiguratorProxy configuratorProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");
			ModelLoaderProxy modelLoaderProxy = (ModelLoaderProxy)Facade.RetrieveProxy("ModelLoaderProxy");

			// Missing proxies, configuration or body end the command silently.
			if (configuratorProxy == null || configuratorProxy.CurrentConfig == null || modelLoaderProxy == null || vo == null)
				return;

			bool configurationChanged = false;

			if (isBikeRequest) //bike request
			{
				
				// The color is applied before the comparison, so the model is recolored even when
				// the key is unchanged.
				modelLoaderProxy.SetModelColor(vo.colorKey, configuratorProxy.CurrentConfig.Parts);

				if (configuratorProxy.CurrentConfig.ModelColor != vo.colorKey)
				{
					configuratorProxy.CurrentConfig.ModelColor = vo.colorKey;
					configurationChanged = true;
					modelLoaderProxy.CheckDependencies(configuratorProxy.CurrentConfig.Parts);
				}
			} else { // part request
					
				modelLoaderProxy.SetPartPreviewColor(vo.colorKey, vo.part, vo.partObject);

				// With a null part only the preview is recolored; nothing is stored or broadcast.
				if (vo.part != null && vo.part.SelectedColorKey != vo.colorKey) {
					vo.part.SelectedColorKey = vo.colorKey;
					PartVO part = configuratorProxy.getPartConfigured (vo.part.ID);
					if (part != null) {
						part.SelectedColorKey = vo.colorKey;
					} 
					configurationChanged = true;
				}
			}



			if (configurationChanged) {
				configuratorProxy.CurrentConfig.IsSaved = false;
				configuratorProxy.CurrentConfig.IsChanged = true;

				SendNotification ("ConfigChanged", configuratorProxy.CurrentConfig);

				if (isBikeRequest) {
					TrackerUtil.TrackEvent (TrackerUtil.CAT_BIKE, TrackerUtil.ACTION_COLOR, vo.colorKey, 0f);
				}
			}

			// Part tracking depends only on this name, so it fires even when nothing changed.
			if (aNote.Name == "ConfigRequestPartColorChangeOK") {
				TrackerUtil.TrackEvent (TrackerUtil.CAT_PART, TrackerUtil.ACTION_COLOR, vo.colorKey, 0f);
			}
		
		}
	}
}
