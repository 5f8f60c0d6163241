using alsanex.ralleria.application;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.utilities.sharing;
using alsanex.ralleria.view.components.camera;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections;
using System.IO;
using UnityEngine;
using Logger = alsanex.ralleria.utilities.logging.Logger;

namespace alsanex.ralleria.controller.commands
{

	/// <summary>
	/// Take a screenshot and share it with the device share intent (Android).
	/// Body is expected to be of type string that is the path to the bike logo image.
	/// </summary>
	public class ShareImageCommand : SimpleCommand
	{
		private string _bikeLogoPath  = string.Empty;

		public ShareImageCommand() : base()
		{
		}
		
		public override void Execute ( INotification aNote )
		{
			Logger.Log("Start sharing image");
		    // Body must be a string or the cast throws. The path is kept in a field for the
		    // coroutine.
		    _bikeLogoPath = (string)aNote.Body;

			RalleriaApplicationFacade theApplicationFacade = RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade;
			// Runs on the application MonoBehaviour because commands cannot start coroutines
			// themselves.
			theApplicationFacade.AppBehavior.StartCoroutine(ShareImage());
			TrackerUtil.TrackEvent(TrackerUtil.CAT_SHARE, TrackerUtil.ACTION_IMAGE, null, 0f); // Add GA tracking
		}

		/// <summary>
		/// Used in the SharedImage command. We need to yield this method, as taking a screenshot can not be done in the middle of the frame.
		/// </summary>
		public IEnumerator ShareImage()
		{
			// Reading the screen is only valid after rendering has finished for this frame.
			yield return new WaitForEndOfFrame();
		    float theMaxWidth = 2048;
            float theWidth = Screen.width;
            float theHeight = Screen.height;

			Logger.Log("Screen resolution {0}x{1}", theWidth, theHeight);
            if (theWidth > theMaxWidth)
            {
                // Keeps the aspect ratio: 2560x1440 becomes 2048x1152.
                theHeight /= theWidth / theMaxWidth;
                theWidth = theMaxWidth;
            }

		    Logger.Log("Taking screenshot at {0}x{1}", (int)theWidth, (int)theHeight);
            Texture2D screenTexture = CameraScreenShotController.TakeScreenShotForSharing((int)theWidth, (int)theHeight);
            // Let's add what we need onto the screenshot
            {
                string ralleriaLogoPath = "UI/Share/appLogo";
                string appleLogoPath = "UI/Share/appleLogo";
                string googleLogoPath = "UI/Share/googleLogo";
                CameraScreenShotController.AddBikeAndApplicationLogosToScreenshot(ref screenTexture,_bikeLogoPath, ralleriaLogoPath, appleLogoPath, googleLogoPath);
            }
            // Without the localization proxy, nothing is saved or shared, but the screenshot has
            // already been taken.
            LocalizationProxy theLocalizationProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;
			if (theLocalizationProxy != null)
			{
				string theTitle = theLocalizationProxy.GetText("CONFIGURATOR_SHARE_TITLE", "NA");
				
				// Write texture to storage before sharing
				string theTempImagePath = Path.Combine(Application.persistentDataPath, "shared.png");
			    // Each share overwrites the same file.
			    CameraScreenShotController.SaveTexture2DToFile(screenTexture, theTempImagePath);

				// Android
				string theIntentPopupTitle = theLocalizationProxy.GetText("CONFIGURATOR_SHARE_ANDROID_POPUP_TITLE", "NA");
				IntentShare.StartIntentActivity(theTempImagePath, theIntentPopupTitle, theTitle, null);
		
            }
        }
    }
}
