/*
 * Runs the startup sequence. HandleApplicationStart waits for ApplicationProxy, starts tracking,
 * announces initialization and checks the connection. CheckInternet picks the API environment and
 * either forces fallback feeds or asks WebApiProxy to probe the network. Its callbacks start
 * coroutines that set CachingLoaderProxy up for online or offline loading, and all three paths end
 * by loading the country list. On COUNTRY_DATA_LOADED, HandleCountryDataLoaded resolves a
 * publication id and requests a locale update.
 */
using alsanex.ralleria.controller.notes;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.application;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.logging;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using alsanex.ralleria.utilities.view;
using System.Collections;
using System.Net;
using alsanex.ralleria.view.components;
using System;

namespace alsanex.ralleria.controller.commands
{
	public class StartApplicationCommand : SimpleCommand
	{
		/* Proxies */
		protected LocalizationProxy _LocalizationProxy;
		protected CachingLoaderProxy _CachingLoaderProxy;
		protected ApplicationProxy _ApplicationProxy;

		public StartApplicationCommand()
			: base()
		{
		}

		/// <summary>
		/// Looked up on first use and cached for the life of this command instance; LoaderProxy and
		/// AppProxy work the same way.
		/// </summary>
		protected LocalizationProxy LocaleProxy
		{
			get
			{
				if(_LocalizationProxy == null)
				{
					_LocalizationProxy = (LocalizationProxy)Facade.RetrieveProxy("LocalizationProxy");
				}

				return _LocalizationProxy;
			}
		}

		protected CachingLoaderProxy LoaderProxy
		{
			get
			{
				if(_CachingLoaderProxy == null)
				{
					_CachingLoaderProxy = (CachingLoaderProxy)Facade.RetrieveProxy("CachingLoaderProxy");
				}

				return _CachingLoaderProxy;
			}
		}

		protected ApplicationProxy AppProxy
		{
			get
			{
				if(_ApplicationProxy == null)
				{
					_ApplicationProxy = (ApplicationProxy)Facade.RetrieveProxy("ApplicationProxy");
				}
				return _ApplicationProxy;
			}
		}
		
		
		public override void Execute(INotification aNote)
		{
			base.Execute(aNote);

			// Only these three names do anything; any other notification routed here is ignored.
			switch(aNote.Name)
			{
			case ApplicationNotes.START_APPLICATION:
				HandleApplicationStart();
				break;

			case ApplicationNotes.START_CHECK_INTERNET:
				CheckInternet();
				break;

			case ApplicationNotes.COUNTRY_DATA_LOADED:
				HandleCountryDataLoaded();
				break;
			}
		}
		
		protected void HandleApplicationStart()
		{
			// Until ApplicationProxy reports Initialized, this call only sets NotifyWhenLoaded and
			// returns; none of the later steps run.
			if(!AppProxy.Initialized)
			{
				Logger.LogWarning("Waiting for segment feed to finish loading");
				// Wait for app-segment data to load
				AppProxy.NotifyWhenLoaded = true;
				return;
			}
			
			// Start the tracker:
			GoogleAnalyticsTrackerProxy theTracker;
			theTracker = Facade.RetrieveProxy("GoogleAnalyticsTrackerProxy") as GoogleAnalyticsTrackerProxy;
			if(theTracker != null)
			{
				theTracker.InitTracker();
			}

			// Sent before the connection check; ApplicationNotes binds it to
			// ProductDataLoadedCommand.
			SendNotification(ApplicationNotes.APPLICATION_INITIALIZED);
			
			CheckInternet();
			
			if(CacheBehavior.Instance != null)
			{
				CacheBehavior.Instance.CacheActive = true;
			}
		}
		
		protected void HandleCountryDataLoaded()
		{
			UserProfileProxy theUserProfileProxy = Facade.RetrieveProxy("UserProfileProxy") as UserProfileProxy;
			// Starts from a pending switch id. It is replaced only when fallback is off, user
			// settings exist and this id is null; otherwise it is sent unchanged, possibly null or
			// empty.
			string thePubId = LocaleProxy.TrySwitchingToPubId;
			
			if(!LoaderProxy.ForceFallback)
			{
				if(theUserProfileProxy.UserSettings != null)
				{
					if(thePubId == null)
					{
						WebApiProxy theWebProxy = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;
						// Dealers get the publication for the web proxy's locale and others get
						// the one in their settings; a null or empty result falls back to the
						// system language.
						if(theWebProxy.UserType == WebApiProxy.USER_TYPE.TYPE_DEALER)
						{
							thePubId = LocaleProxy.GetPubIdByLocale(theWebProxy.Locale);
							Logger.LogWarning("HandleCountryDataLoaded: Dealer logged in. Requesting locale change: {0} - pubID: {1}", theWebProxy.Locale, thePubId);
						}
						else
						{
							thePubId = theUserProfileProxy.UserSettings.PublicationID;
						}

						//-- If publication is null, try setting to system language
						if(thePubId == null || thePubId == string.Empty)
						{
							thePubId = LocaleProxy.GetPubIdBySystemLanguage();
						}
					}
				}
			}

			Logger.Log("HandleCountryDataLoaded: {0}", thePubId);
			SendNotification(ApplicationNotes.REQUEST_LOCALE_UPDATE, thePubId);
		}
		
		protected void CheckInternet()
		{
			RalleriaApplicationFacade theFacade = (RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade);
			WebApiProxy theWebProxy = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;
			ApplicationProxy theAppProxy = Facade.RetrieveProxy("ApplicationProxy") as ApplicationProxy;

			// TEST and STAGING select the matching API environment and count as non-production;
			// any other value keeps production feeds and leaves the web proxy's environment as it
			// was.
			bool useProductionFeeds = true;
			switch (theAppProxy.BuildInfo.EnvironmentInfo)
			{
				case SERVER_ENVIRONMENT.TEST:
					useProductionFeeds = false;
					theWebProxy.Environment = WebApiProxy.API_ENVIRONMENT.TEST;
					break;

				case SERVER_ENVIRONMENT.STAGING:
					useProductionFeeds = false;
					theWebProxy.Environment = WebApiProxy.API_ENVIRONMENT.STAGING;
					break;
					
			}

			// Fallback is forced only for production feeds. With ForceFallbackFeeds set on a
			// STAGING build the connection check still runs, and the flag is applied later in
			// StartHasInternetFlow.
			if (theFacade.AppBehavior.ForceFallbackFeeds && useProductionFeeds)
			{
				//-- Bypass any checking and start the fallback feeds
				StartForceFallback();
			}
			else
			{
				SendNotification(ApplicationNotes.LOADING_PROGRESS_INFO, new LoadingProgressVO (true, LoadingProgressVO.PROGRESS_TYPE.INTERNET, 0, false, null, null));

				theWebProxy.checkInternetConnection(onInternetAvailable, onInternetUnavailable);
				
			}
		}

		protected void StartForceFallback()
		{
			Logger.Log("########## StartForceFallback #################");
			
			// Marks the loader offline and fallback-only, then loads countries without any network
			// probe.
			LoaderProxy.HasInternet = false;
			LoaderProxy.NeedsUpdate = false;
			LoaderProxy.ForceFallback = true;
			
			LocaleProxy.LoadCountryList();
		}

		// Will be called by WebApiProxy
		public object onInternetAvailable(OpenReadCompletedEventArgs e)
		{
			// The work runs as a coroutine on ApplicationProxy; the event args are not read.
			AppProxy.StartCoroutine(StartHasInternetFlow);
			
			return null;
		}

		// callback delegate function. Can't have return type other than Object.
		public object onInternetUnavailable(OpenReadCompletedEventArgs e)
		{
			AppProxy.StartCoroutine(StartNoInternetFlow);
			
			return null;
		}

		protected IEnumerator StartNoInternetFlow()
		{
			Logger.Log("########## StartNoInternetFlow #################");
			
			LoaderProxy.HasInternet = false;
			LoaderProxy.NeedsUpdate = false;
			
			LocaleProxy.LoadCountryList();
			yield return null;
		}

		protected IEnumerator StartHasInternetFlow()
		{
			Logger.Log("########## StartHasInternetFlow #################");

			RalleriaApplicationFacade theFacade = RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade;
			WebApiProxy theWebProxy = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;
			ApplicationProxy theAppProxy = Facade.RetrieveProxy("ApplicationProxy") as ApplicationProxy;

			string theFeedUrl = "http://203.0.113.10/api/";

			bool forceUpdate = false;
			bool forceFallback = theFacade.AppBehavior.ForceFallbackFeeds;

			// Every non-production build uses the staging URL and sets forceUpdate, which turns on
			// both ForceNeedsUpdated and ForceStaging below. Production asks WebApiProxy for the
			// endpoint and uses the default URL when that is null or empty.
			if (theAppProxy.BuildInfo.EnvironmentInfo != SERVER_ENVIRONMENT.PRODUCTION)
			{
				theFeedUrl = "http://203.0.113.10/api-staging/";
				forceUpdate = true;
			} else {
				theFeedUrl = theWebProxy.GetFeedEndPoint();
				
				if(theFeedUrl != null && theFeedUrl != string.Empty) {
					Logger.Log("GetFeedEndPoint: {0}", theFeedUrl);
				} else {
					theFeedUrl = "http://203.0.113.10/api/" ;
				}
			}

			LoaderProxy.ServerPath = theFeedUrl;
			LoaderProxy.ForceNeedsUpdated = forceUpdate;
			LoaderProxy.ForceStaging = forceUpdate;
			// Follows the editor flag; CheckInternet diverts production-feed builds that set it,
			// so only TEST and STAGING builds arrive here with it true.
			LoaderProxy.ForceFallback = forceFallback;
			LoaderProxy.HasInternet = true;
			LoaderProxy.NeedsUpdate = true;

        	LocaleProxy.SetAvailablePubIds = theWebProxy.GetAvailablePubIds;
			
			LocaleProxy.LoadCountryList();
			
			yield return null;
		}
	}
}
