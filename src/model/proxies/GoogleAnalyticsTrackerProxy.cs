/*
 * Wraps the GoogleAnalyticsV3 component found on the main camera. InitTracker must run first:
 * until it finds that component, page and event tracking do nothing, and in the editor it never
 * looks. The first page or event logged starts the session once. Event values are converted to a
 * non-negative long before logging.
 */
using alsanex.ralleria.application;

using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.view;

using PureMVC.Patterns;
using System;
using UnityEngine;



namespace alsanex.ralleria.model.proxies
{
	internal class GoogleAnalyticsTrackerProxy : Proxy
	{
		public new const string NAME = "GoogleAnalyticsTrackerProxy";
			
		public GoogleAnalyticsTrackerProxy () : base (NAME)
		{

		}
	
		private GoogleAnalyticsV3 _GoogleAnalyticsV3;
		
		private bool _SessionStarted = false;
		
		/// <summary>
		/// Skipped entirely in the editor, so tracking is silent there. The component must already
		/// be on Camera.main when this runs.
		/// </summary>
		public void InitTracker()
		{
			if(Application.isEditor)
				return;
			
			_GoogleAnalyticsV3 = Camera.main.GetComponent<GoogleAnalyticsV3>();
			
			if(_GoogleAnalyticsV3 != null) 
			{
				var lAppProxy = Facade.RetrieveProxy(ApplicationProxy.NAME) as ApplicationProxy;

				if(lAppProxy == null)
					return;

				_GoogleAnalyticsV3.bundleVersion = lAppProxy.BuildInfo.GetVersionString();

				Debug.Log("_GoogleAnalyticsV3 found; tracking ID " + _GoogleAnalyticsV3.IOSTrackingCode + " - bundleVersion: " + _GoogleAnalyticsV3.bundleVersion );
			}
			else
			{
				Debug.LogWarning("_GoogleAnalyticsV3 not found");
			}
		}

		public void TrackPage(string aScreenTitle)
		{
			if(_GoogleAnalyticsV3 == null)
				return;
			
			// _SessionStarted is shared with TrackEvent, so whichever is called first starts the
			// session and the other never starts it again.
			if(!_SessionStarted)
			{
				_SessionStarted = true;
				_GoogleAnalyticsV3.StartSession();
			}
			
			_GoogleAnalyticsV3.LogScreen(aScreenTitle);
		}
		
		public void TrackEvent(string aCategory, string aAction, string aLabel = null, float? aValue = 0)
		{
			if(_GoogleAnalyticsV3 == null)
				return;
			
			if(!_SessionStarted)
			{
				_SessionStarted = true;
				_GoogleAnalyticsV3.StartSession();
			}
			// cast/check Value param to a long
			long value = 0;

			// Null stays 0. Otherwise the value is clamped to the long range and rounded to the
			// nearest integer. For example, 3.7 becomes 4, and -2 becomes -2, which the check
			// below logs and replaces with 0.
			if (aValue != null && aValue < Int64.MinValue)
				value = Int64.MinValue;

			else if (aValue != null && aValue > Int64.MaxValue)
				value = Int64.MaxValue;

			else if(aValue != null)
				value = Convert.ToInt64(aValue.Value);
				
			if (value < 0)
			{
				Logger.LogWarning("Invalid event value {0}, it must be non-negative.", aValue);
				value = 0;
			}
			
			_GoogleAnalyticsV3.LogEvent(aCategory, aAction, aLabel, value);
		}
	}
}
