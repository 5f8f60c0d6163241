/*
 * Decides how a requested application state change is applied. Execute reads an AppStateVO from
 * the notification body and stops if the state proxy is absent or reports no change. It then sorts
 * the target state into one of three needs: a Unity-side connection check, a web-view connection
 * check, or loaded product model data. Missing model data shows a localized error box and aborts
 * the change. A needed connection check stores the note, shows a loading indicator and hands
 * control to WebApiProxy callbacks, which run coroutines on ApplicationProxy to finish the switch
 * or report that there is no connection. Otherwise SetState applies the state at once and records
 * a tracked page name.
 */
using PureMVC.Interfaces;
using System.Collections;
using System.Net;

namespace alsanex.ralleria.controller.commands
{
	public class SetApplicationStateCommand : PureMVC.Patterns.SimpleCommand
	{
        /// <summary>
        /// Keeps the triggering notification between Execute and the asynchronous internet-check
        /// callbacks, which read the target state back from its Body; it is set only when a check
        /// is started.
        /// </summary>
        private INotification _Note;

		public SetApplicationStateCommand() { }
		
		public override void Execute(INotification aNote)
		{
			base.Execute(aNote);
			
			// The body is cast directly, so a notification whose body is not an AppStateVO throws
			// here instead of being ignored.
			alsanex.ralleria.model.vo.AppStateVO theState = (alsanex.ralleria.model.vo.AppStateVO)aNote.Body;
			alsanex.ralleria.model.proxies.ApplicationStateProxy proxy = (alsanex.ralleria.model.proxies.ApplicationStateProxy)Facade.RetrieveProxy(alsanex.ralleria.model.proxies.ApplicationStateProxy.NAME);
			
			if (proxy == null) return;
			// Requesting the current state again does nothing: no checks, no loading indicator and
			// no tracking.
			if (!proxy.isStateChanged(theState)) return;

			bool requiresUnityWebService = false;
			bool requiresUniWebService = false;
			bool loadsModelData = false;
			
			// Each state sets at most one of the three flags, and states not listed set none and
			// go straight to SetState. For example, CommunityMainPage with sub-state RideOverview
			// needs the Unity check, while CommunityMainPage with any other sub-state is applied
			// immediately.
			switch (theState.State)
			{
			case alsanex.ralleria.model.enums.ApplicationState.CommunityMainPage:
				if (theState.SubState == alsanex.ralleria.model.enums.ApplicationSubState.RideOverview ||
					theState.SubState == alsanex.ralleria.model.enums.ApplicationSubState.TrackingRide)
				{
					requiresUnityWebService = true;
				}
				break;
			case alsanex.ralleria.model.enums.ApplicationState.YardBuilt:
			case alsanex.ralleria.model.enums.ApplicationState.FindDealers:
			case alsanex.ralleria.model.enums.ApplicationState.AccessoriesGallery:
			case alsanex.ralleria.model.enums.ApplicationState.Impressions:
			case alsanex.ralleria.model.enums.ApplicationState.EditProfile:
			case alsanex.ralleria.model.enums.ApplicationState.ForgotPassword:
				requiresUniWebService = true;
				break;
			case alsanex.ralleria.model.enums.ApplicationState.Login:
			case alsanex.ralleria.model.enums.ApplicationState.Profile:
			case alsanex.ralleria.model.enums.ApplicationState.Register:
				requiresUnityWebService = true;
				break;
			case alsanex.ralleria.model.enums.ApplicationState.MyGarage:
			case alsanex.ralleria.model.enums.ApplicationState.RangeSelect:
			case alsanex.ralleria.model.enums.ApplicationState.Configurator:
				loadsModelData = true;
				break;
			}
			
			// Model data is checked before connectivity, so MyGarage, RangeSelect and Configurator
			// never start an internet check. A null result from GetModels(false) aborts the change
			// and leaves the current state in place.
			if (loadsModelData)
			{
				alsanex.ralleria.model.proxies.ProductDataProxy dataProxy = Facade.RetrieveProxy(alsanex.ralleria.model.proxies.ProductDataProxy.NAME) as alsanex.ralleria.model.proxies.ProductDataProxy;
				if (dataProxy.GetModels(false) == null)
				{
					alsanex.ralleria.model.proxies.LocalizationProxy locProxy = (alsanex.ralleria.model.proxies.LocalizationProxy)Facade.RetrieveProxy(alsanex.ralleria.model.proxies.LocalizationProxy.NAME);
					alsanex.ralleria.model.param.MessageBoxParams theParams = new alsanex.ralleria.model.param.MessageBoxParams();
					theParams.Header = locProxy.GetText("DATA_ERROR_HEADER", "NA");
					theParams.Body = locProxy.GetText("NO_MODEL_DATA_ERROR", "NA");
					theParams.Mode = alsanex.ralleria.view.components.MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
					theParams.ResizeByTextSize = true;
					// "ShowMessageBox" equals ViewNotes.SHOW_MESSAGE_BOX, so BlockerViewMediator
					// also shows its overlay when this box opens.
					SendNotification("ShowMessageBox", theParams);
					return;
				}
			}


            if (requiresUnityWebService || requiresUniWebService)
            {
                _Note = aNote;
                // This LoadingStart is matched by a LoadingFinish in showMessage and in both
                // changeState coroutines, all tagged INTERNET_CHECK.
                SendNotification("LoadingStart", "INTERNET_CHECK");
                alsanex.ralleria.model.proxies.WebApiProxy theProxy = (alsanex.ralleria.model.proxies.WebApiProxy)Facade.RetrieveProxy(alsanex.ralleria.model.proxies.WebApiProxy.NAME);
                // If WebApiProxy is not registered, execution continues to SetState below and the
                // state is applied without a connection check.
                if (theProxy != null)
                {
                    if (requiresUnityWebService)
                    {
                        theProxy.checkInternetConnection(onInternetAvailableForUnity, onInternetUnavailable);
                    }
                    else if (requiresUniWebService)
                    {
                        theProxy.checkInternetConnection(onInternetAvailableForUniWebView, onInternetUnavailable);
                    }
                    // Returning here leaves the state change entirely to the callbacks; Execute
                    // itself never applies it on this path.
                    return;
                }
            }
			
			SetState(theState);
		}

        /// <summary>
        /// Applies a state through ApplicationStateProxy and then reports it to TrackerUtil; a null
        /// state is ignored.
        /// </summary>
        private void SetState(alsanex.ralleria.model.vo.AppStateVO aState)
        {
			if (aState == null) return;

            alsanex.ralleria.model.proxies.ApplicationStateProxy newProxy = (alsanex.ralleria.model.proxies.ApplicationStateProxy)Facade.RetrieveProxy(alsanex.ralleria.model.proxies.ApplicationStateProxy.NAME);
            newProxy.SetState(aState);

            // When the proxy's PreviousState and the new state are both Configurator, the change
            // is applied but no page is tracked.
            if (newProxy.State != null && newProxy.State.PreviousState != null &&
                aState.State == alsanex.ralleria.model.enums.ApplicationState.Configurator &&
                newProxy.State.PreviousState.State == alsanex.ralleria.model.enums.ApplicationState.Configurator)
            {
                return;
            }
            
			// The page name is the state name, plus ':' and the sub-state when the sub-state is
			// neither None nor Default. For example, CommunityMainPage with TrackingRide is
			// tracked as "CommunityMainPage:TrackingRide".
			string state = aState.State.ToString();
            
			if (aState.SubState != alsanex.ralleria.model.enums.ApplicationSubState.None && aState.SubState != alsanex.ralleria.model.enums.ApplicationSubState.Default)
			{
				state += ":" + aState.SubState.ToString();
			}
            
			alsanex.ralleria.utilities.view.TrackerUtil.TrackPage(state);
        }

        /// <summary>
        /// Both coroutines close the loading indicator and apply the state stored in _Note; they
        /// differ only in which availability callback starts them.
        /// </summary>
        private IEnumerator changeStateForUnity()
        {
            SendNotification("LoadingFinish", "INTERNET_CHECK");
            SetState((alsanex.ralleria.model.vo.AppStateVO)_Note.Body);
            yield return null;
        }

        private IEnumerator changeStateForUniWebView()
        {
            SendNotification("LoadingFinish", "INTERNET_CHECK");
            SetState((alsanex.ralleria.model.vo.AppStateVO)_Note.Body);
            yield return null;
        }

        /// <summary>
        /// These are the callbacks handed to WebApiProxy.checkInternetConnection. The event args
        /// are not read and the return value is always null. Each one starts its follow-up as a
        /// coroutine on ApplicationProxy.
        /// </summary>
        public object onInternetAvailableForUniWebView(OpenReadCompletedEventArgs e)
        {
            alsanex.ralleria.model.proxies.ApplicationProxy theProxy = (alsanex.ralleria.model.proxies.ApplicationProxy)Facade.RetrieveProxy(alsanex.ralleria.model.proxies.ApplicationProxy.NAME);
            theProxy.StartCoroutine(changeStateForUniWebView);
            return null;
        }

        public object onInternetAvailableForUnity(OpenReadCompletedEventArgs e)
        {
            alsanex.ralleria.model.proxies.ApplicationProxy theProxy = (alsanex.ralleria.model.proxies.ApplicationProxy)Facade.RetrieveProxy(alsanex.ralleria.model.proxies.ApplicationProxy.NAME);
            theProxy.StartCoroutine(changeStateForUnity);
            return null;
        }

        /// <summary>
        /// This is the failure path: the state stays unchanged and showMessage displays a localized
        /// no-connection box instead.
        /// </summary>
        public object onInternetUnavailable(OpenReadCompletedEventArgs e)
        {
            alsanex.ralleria.model.proxies.ApplicationProxy theProxy = (alsanex.ralleria.model.proxies.ApplicationProxy)Facade.RetrieveProxy(alsanex.ralleria.model.proxies.ApplicationProxy.NAME);
            theProxy.StartCoroutine(showMessage);
            return null;
        }

        private IEnumerator showMessage()
        {
			SendNotification("LoadingFinish", "INTERNET_CHECK");

            alsanex.ralleria.model.proxies.LocalizationProxy proxy = (alsanex.ralleria.model.proxies.LocalizationProxy)Facade.RetrieveProxy(alsanex.ralleria.model.proxies.LocalizationProxy.NAME);
			alsanex.ralleria.model.param.MessageBoxParams theParams = new alsanex.ralleria.model.param.MessageBoxParams();
			theParams.Header = proxy.GetText("NO_INTERNET_CONNECTION_HEADER", "NA");
			theParams.Body = proxy.GetText("NO_INTERNET_CONNECTION", "NA");
			theParams.Mode = alsanex.ralleria.view.components.MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
			theParams.ResizeByTextSize = true;
			SendNotification("ShowMessageBox", theParams);

            yield return null;
        }
    }
}
