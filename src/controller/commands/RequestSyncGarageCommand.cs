/*
 * Starts a remote garage sync for the string id in the notification body and shows the matching
 * loading indicator. A logged-in dealer always forces a new fetch. If no request is started,
 * "SyncGarageComplete" is sent at once with the same id.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

using alsanex.ralleria.application;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.view;

namespace alsanex.ralleria.controller.commands
{
	public class RequestSyncGarageCommand : SimpleCommand
	{
		public RequestSyncGarageCommand ()
		{
		}
		
		public override void Execute (INotification aNote)
		{
			base.Execute (aNote);
			var lMyBMP = ( string ) aNote.Body;

			bool lResult = false;
			var lWebP = Facade.RetrieveProxy(WebApiProxy.NAME) as WebApiProxy;
			var lUserProxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;

			if(ProfileUtility.IsDealerLoggedIn())
			{
				// This runs before the null check on lUserProxy below, so it needs the user
				// profile proxy to be registered whenever a dealer is logged in.
				lUserProxy.remoteGarageAlreadyFetched = false;
			}

			if(lUserProxy != null &&  lWebP != null && lUserProxy.remoteGarageAlreadyFetched == false)
			{
				lResult = lWebP.getAllBikeConfigurations (lMyBMP);
			}

			// lResult stays false when a proxy is missing, when the garage was already fetched, or
			// when the web proxy reports it did not start the request.
			if ( lResult == false) 
			{
				SendNotification("SyncGarageComplete", lMyBMP);
				return;
			}
			
			if(ProfileUtility.IsDealerLoggedIn())
			{
				// Dealers get the configurations-list progress type starting at 0; other users get
				// the garage type with -1.
				SendNotification("LoadingProgressInfo", new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.GET_CONFIGURATIONS_LIST, 0));
			}
			else
			{
				SendNotification("LoadingProgressInfo", new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.GARAGE, -1));
			}
		}
	}
}
