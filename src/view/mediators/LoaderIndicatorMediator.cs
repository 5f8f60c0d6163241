using alsanex.ralleria.application;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.view.components;
using alsanex.ralleria.utilities.logging;


using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections;
using UnityEngine;
using Logger = alsanex.ralleria.utilities.logging.Logger;


using System.Collections.Generic;
using alsanex.ralleria.view.mediators;
namespace alsanex.ralleria.view.mediators
{
    public class LoaderIndicatorMediator : Mediator
    {
        public new const string NAME = "LoaderIndicatorMediator";

        //--------------------------------------
        //  VARIABLES
        //--------------------------------------
        bool _IsShowing = false;
		bool _IsShowingAndroid = false;
		protected LoadProgressBehavior _ProgressView;
		protected GameObject _LoadProgress;
		protected GameObject _UI;
		
        //PROXIES
        protected LocalizationProxy _LocalizationProxy;

        private AndroidJavaClass _AndroidUtils;

        //--------------------------------------
        //  GETTERS & SETTERS
        //--------------------------------------
        protected LocalizationProxy LocaleProxy
        {
            get
            {
                if (_LocalizationProxy == null)
                {
                    _LocalizationProxy = (LocalizationProxy)Facade.RetrieveProxy("LocalizationProxy");
                }
                return _LocalizationProxy;
            }
        }

        //--------------------------------------
        //  PUBLIC METHODS
        //--------------------------------------
        public LoaderIndicatorMediator() : base(NAME)
        {
        }



        public override void OnRegister()
        {

            base.OnRegister();
#if UNITY_ANDROID && !UNITY_EDITOR
            AndroidJNI.AttachCurrentThread();
            using (AndroidJavaClass javaClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                using (AndroidJavaObject jo = javaClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {

                    try
                    {
                        //native android calls
                        _AndroidUtils = new AndroidJavaClass("com.alsanex.ralleria.utils.Utils");
                        _AndroidUtils.CallStatic("setContext", jo);
                    }
                    catch(UnityException e)
                    {
                        Logger.Log("Could not initialize android utils:" + e);
                    }

                }
            }
#endif
        }

        //--------------------------------------
        //  EVENT HANDLERS
        //--------------------------------------
        // this is how the mediator is able to react to events

        public override IEnumerable<string> ListNotificationInterests
        {
            get
            {
                return new[] {
			       "LoadingStart",
			       "LoadingFinish", 
			       "LoadingProgressInfo",
			       "LoadingStartForced",
                   "ApplicationInitialized"
		       };
            }
        }

        public override void HandleNotification(INotification aNotification)
        {

            switch (aNotification.Name)
            {
				case "ApplicationInitialized":
					_UI = GameObject.Find("UI");
				break;
                case "LoadingStart":
                    Show();
                    break;
                case "LoadingStartForced":
                    Show(true);
                    break;
                case "LoadingFinish":
                    Hide();
                    break;
                case "LoadingProgressInfo":
                    HandleProgress((LoadingProgressVO)aNotification.Body);
                break;
			}
        }

		protected void HandleProgress( LoadingProgressVO aInfo ){
			if (aInfo.Show){
				if(_LoadProgress==null){
					_LoadProgress = Object.Instantiate( Resources.Load("Prefabs/Components/ProgressLoaderInfoView") ) as GameObject ;
					if(_LoadProgress!=null){
						_ProgressView = _LoadProgress.GetComponent<LoadProgressBehavior>();
						_ProgressView.ShowIcon(true);
						if(_UI!=null){
							_LoadProgress.transform.SetParent(_UI.transform, false);
							_LoadProgress.transform.SetAsLastSibling();
						}
					}
				}

				if(_ProgressView!=null){
					_ProgressView.SetText(GetText(aInfo));
					_ProgressView.ForceOpen = aInfo.ForceOpen;
				}


				//always make sure the android thing is closed whenever a progress is sent
				
				if(_AndroidUtils!=null && _IsShowingAndroid){
					_IsShowingAndroid = false;
					_AndroidUtils.CallStatic("stopProgressDialog");
				}
			}else{
				if(_ProgressView!=null){
					_ProgressView.ForceOpen = false;
				}
				RemoveProgress(true);
			}
		}

		protected string GetText( LoadingProgressVO aInfo){
			string progressText = "Please wait...";
			string localeString = null;
			switch(aInfo.Type){
				case LoadingProgressVO.PROGRESS_TYPE.INTERNET:
					progressText = LocaleProxy.GetText("LOADING_INDICATOR_INTERNET", "Checking Internet connection...");
				break;
				case LoadingProgressVO.PROGRESS_TYPE.FEED:
					localeString = LocaleProxy.GetText("LOADING_INDICATOR_FEEDS", "Hold on, updating information.\n{0}% done...");
					progressText = string.Format(localeString, aInfo.Progress.ToString());
				break;
				case LoadingProgressVO.PROGRESS_TYPE.GARAGE:
					localeString = LocaleProxy.GetText("LOADING_INDICATOR_GARAGE", "Preparing your garage.\n{0}% done...");
					if(aInfo.Progress>=0){
						progressText = string.Format(localeString, aInfo.Progress.ToString());
					}else{
						int newLineIndex = localeString.IndexOf('\n');
						if(newLineIndex!=-1){
							progressText = localeString.Remove(newLineIndex);
						}
					}
				break;
				case LoadingProgressVO.PROGRESS_TYPE.GPS: progressText = LocaleProxy.GetText("VIEW_DEALERS_WAIT_FOR_SIGNAL_MESSAGE", "Trying to find GPS location..."); break;
				case LoadingProgressVO.PROGRESS_TYPE.CONTACT_A_DEALER: progressText = LocaleProxy.GetText("VIEW_CONTACT_A_DEALER_SEND_DATA", "Sending data...\nPlease wait"); break;
				case LoadingProgressVO.PROGRESS_TYPE.DOWNLOAD_DEALERS: progressText = LocaleProxy.GetText("VIEW_CONTACT_A_DEALER_DOWNLOAD_DEALERS", "Retrieving dealers list...\nPlease wait"); break;
				case LoadingProgressVO.PROGRESS_TYPE.UPDATE_FAVOURITE_CONFIGS: progressText = LocaleProxy.GetText("IN_STORE_LOADING_INDICATOR_UPDATE_FAVOURITES", "Updating favourite bikes.\nPlease wait…"); break;
				case LoadingProgressVO.PROGRESS_TYPE.LOGIN:
				case LoadingProgressVO.PROGRESS_TYPE.GENERATE_TRANSFER_CODE:
				case LoadingProgressVO.PROGRESS_TYPE.ENTER_TRANSFER_CODE:
				case LoadingProgressVO.PROGRESS_TYPE.EMAIL_CONFIGURATION:
				case LoadingProgressVO.PROGRESS_TYPE.DOWNLOAD_DEALER_INFO:
				case LoadingProgressVO.PROGRESS_TYPE.CHANGE_PASSWORD:
				case LoadingProgressVO.PROGRESS_TYPE.GET_CONFIGURATIONS_LIST:
					progressText = LocaleProxy.GetText("IN_STORE_LOADING_INDICATOR_PLEASE_WAIT", "Please wait...");
				break;
			}

			return progressText;
			
		}

		protected void RemoveProgress(bool aForceClose=false){
			if(_LoadProgress!=null){
				if((_ProgressView!=null && !_ProgressView.ForceOpen) || aForceClose){
					Object.Destroy(_LoadProgress);
					_ProgressView = null;
					_LoadProgress = null;
				}
			}
		}

 		// Show loader
        protected void Show(bool aForced=false)
        {
            if (_IsShowing)
                return;

            _IsShowing = true;



            if (aForced){

                if(_AndroidUtils!=null) 
                {
					_IsShowingAndroid = true;
					_AndroidUtils.CallStatic("startProgressDialog");  
				}
            }else{
                ShowAndroidIndicator();
            }
        }

        protected void ShowAndroidIndicator(){
            RalleriaApplicationFacade facade = RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade;
            facade.AppBehavior.StartCoroutine(ShowAndroidIndicatorDelayed());
        }

        protected IEnumerator ShowAndroidIndicatorDelayed(){
            yield return new WaitForSeconds(0.1f);
            if(_IsShowing && _ProgressView == null && _AndroidUtils!=null) 
            {
                _IsShowingAndroid = true;
                _AndroidUtils.CallStatic("startProgressDialog");  
            }
        }

		protected void Hide()
		{
			
			if (!_IsShowing)
				return;
			
			_IsShowing = false;

			RalleriaApplicationFacade facade = RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade;

			facade.AppBehavior.StartCoroutine(HideLoader());
			if (_ProgressView != null)
				facade.AppBehavior.StartCoroutine(HideProgress());
        }

        protected IEnumerator HideLoader()
        {
			yield return null;
			if(_AndroidUtils!=null && _IsShowingAndroid)
			{
				_IsShowingAndroid = false;
				_AndroidUtils.CallStatic("stopProgressDialog");
			}
        }

        protected IEnumerator HideProgress()
        {
            yield return new WaitForSeconds(0.3f);

			if (!_IsShowing && _ProgressView != null)
			{
				RemoveProgress();
			}
        }
        
	}

}
