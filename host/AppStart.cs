// Does Unity's part of starting the app: creates the scene objects the app's code looks up, then
// adds MainBehaviour to a GameObject, as loading the app's scene would. The host and the tests
// start the program through it.
using alsanex.ralleria.view.components;
using alsanex.ralleria.view.components.camera;
using UnityEngine;
using UnityEngine.UI;

namespace RalleriaHost
{
	public static class AppStart
	{
		/// <summary>
		/// Clears the engine and starts the app afresh; frames are the caller's to run.
		/// </summary>
		public static MainBehaviour Start()
		{
			Host.Reset();

			// The root the views are parented under (GameObject.Find("UI")).
			GameObject theUI = new GameObject("UI");
			theUI.AddComponent<RectTransform>();
			theUI.AddComponent<CanvasScaler>();

			// The main camera with the components the code gets from Camera.main.
			GameObject theCamera = new GameObject("Main Camera");
			theCamera.tag = "MainCamera";
			theCamera.AddComponent<Camera>();
			theCamera.AddComponent<CacheBehavior>();
			theCamera.AddComponent<GoogleAnalyticsV3>();
			theCamera.AddComponent<AmplifyColorEffect>();
			theCamera.AddComponent<CameraMotionController>();

			// The showroom: found by type; the ghosting settings are inspector values, one for each
			// GhostingBehavior.EFFECT_TYPE: the global ghost fades, a part selection keeps its parts solid.
			GameObject theEnvironment = new GameObject("Environment");
			theEnvironment.AddComponent<EnvironmentBehavior>();
			GhostingBehavior theGhosting = theEnvironment.AddComponent<GhostingBehavior>();
			theGhosting.SettingTypes = new AssetProject.GhostingSettings[] { new AssetProject.GhostingSettings(), new AssetProject.GhostingSettings { GhostAlpha = 1f } };

			// The web view's holder, found by type.
			new GameObject("UniWebView").AddComponent<UniWebViewBehavior>();

			// The script Unity starts, with its inspector fields at their defaults.
			return new GameObject("Main").AddComponent<MainBehaviour>();
		}
	}
}
