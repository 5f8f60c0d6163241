/*
 * Handles two locale notifications, both keyed by a publication ID taken from the notification
 * body. "RequestLocaleUpdate" switches the caching loader and the localization proxy to a new ID.
 * When a non-default ID is requested while offline, it first parks the ID and starts an internet
 * check. "LocaleDataLoaded" saves the ID and its last-modified date to the user settings and sets
 * the web API locale. It then tracks the language event and flags the loader for a refresh when
 * the date changed. Finally it notifies the app, returns to the Home state and reloads product
 * feed data.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.view;

namespace alsanex.ralleria.controller.commands
{
	class ChangeLocaleCommand : SimpleCommand
	{
		public ChangeLocaleCommand() 
		{
		}

		public override void Execute( INotification notification )
		{
			base.Execute( notification );

			string pubId = (string) notification.Body;
			// A null or empty body falls back to the loader's default publication ID, so both
			// handlers always receive a non-empty ID.
			if(pubId == null || pubId == string.Empty)
			{
				pubId = CachingLoaderProxy.DEFAULT_PUBLICATION_ID;
			}

			// Any other notification name is ignored.
			switch( notification.Name )
			{
			case "RequestLocaleUpdate":
				HandleLocaleUpdate( pubId );
				break;
			case "LocaleDataLoaded":
				HandleLocaleLoaded( pubId );
				break;
			}
		}

		protected void HandleLocaleUpdate( string aPubId )
		{
			LocalizationProxy localeProxy = (LocalizationProxy) Facade.RetrieveProxy(LocalizationProxy.NAME);
			CachingLoaderProxy cachingLoader = (CachingLoaderProxy) Facade.RetrieveProxy( CachingLoaderProxy.NAME );

			// A repeat of the current ID, or an ID the localization proxy does not know, changes
			// nothing.
			if( localeProxy.CurrentPublicationID != aPubId && localeProxy.HasPubId(aPubId) )
			{
				// The default ID never waits for the check. If an ID is already parked in
				// TrySwitchingToPubId, this branch is skipped and the switch happens at once.
				if(aPubId != CachingLoaderProxy.DEFAULT_PUBLICATION_ID && !cachingLoader.HasInternet && localeProxy.TrySwitchingToPubId == null)
				{
					//we switch only if we check the internet first
					Logger.Log("Switching language needs internet, so check it first");
					localeProxy.TrySwitchingToPubId = aPubId;
					SendNotification( "StartInternetCheck" );
					return;
				}

				// Both proxies are set together so that loader URLs and localization data refer to
				// the same publication.
				cachingLoader.PublicationID = aPubId;
				localeProxy.CurrentPublicationID = aPubId;
			}
		}

		protected void HandleLocaleLoaded( string aPubId )
		{
			LocalizationProxy localeProxy = (LocalizationProxy) Facade.RetrieveProxy(LocalizationProxy.NAME);
			UserProfileProxy userProfile = (Facade.RetrieveProxy( UserProfileProxy.NAME ) as UserProfileProxy );
			CachingLoaderProxy cachingLoader = (Facade.RetrieveProxy( CachingLoaderProxy.NAME ) as CachingLoaderProxy );
			ProductDataProxy productProxy = (Facade.RetrieveProxy( ProductDataProxy.NAME ) as ProductDataProxy );
			WebApiProxy webAPIProxy = (Facade.RetrieveProxy( WebApiProxy.NAME ) as WebApiProxy );

			// we compare last modified date to set needs update flag
			string oldLastMod = userProfile.UserSettings.PublicationLastModDate;
			string newLastMod = localeProxy.GetLastModDateByPubId( aPubId );

			//analytics check
			bool firstPubId = userProfile.UserSettings.PublicationID == string.Empty;
			bool diffPubId = userProfile.UserSettings.PublicationID != aPubId;

			//save param for next check
			userProfile.UserSettings.PublicationID = aPubId;
			userProfile.UserSettings.PublicationLastModDate = newLastMod;
			// Saved before tracking, so the next load compares against this ID and date.
			userProfile.SaveSettings();

			webAPIProxy.Locale = localeProxy.GetLocaleByPubId( aPubId ); // set it on startup

			// The first ever ID sends a "set" event, a later different ID sends a "change" event,
			// and reloading the same ID sends neither.
			if ( firstPubId ) // handles sending first language on App start
			{
				TrackerUtil.TrackEvent(TrackerUtil.CAT_LANG, TrackerUtil.ACTION_SET, aPubId, 0.0f);
			}
			else if( diffPubId ) // sends Language Changed
			{
				TrackerUtil.TrackEvent(TrackerUtil.CAT_LANG, TrackerUtil.ACTION_CHANGE, aPubId, 0.0f);
			}

			Logger.Log( "HandleLocaleLoaded: {0} - old lastMod: {1} - new lastMod: {2}", aPubId, oldLastMod, newLastMod );

			// we need to load content if locale feed was updated
			cachingLoader.NeedsUpdate = oldLastMod != newLastMod;

			// Sent before the state change and the feed load, so listeners switch language before
			// Home is shown and products reload.
			SendNotification( "LocaleUpdated", aPubId ); // app stuff to change
			SendNotification( "ReqApplicationStateChange", new AppStateVO(ApplicationState.Home, ApplicationSubState.Default) );
			productProxy.LoadFeedData ();
		}
		
	}
	
}
