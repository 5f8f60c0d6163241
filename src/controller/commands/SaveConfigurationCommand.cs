/*
 * Saves the current or given model configuration into a garage slot of the user profile, sends it
 * to the web API, and then renders garage screenshots before moving to the next application state.
 * Execute handles two notifications: a save request, which picks a slot and calls
 * SaveConfiguration, and a save-complete, which calls HandleSaveComplete. SaveConfiguration stores
 * the configuration locally, serialises it to JSON, and either hands it to the web API proxy and
 * returns, or completes at once. HandleSaveComplete runs a studio camera whose completion callback
 * leads to OnAllScreenshotsCompleted and FinishComplete, which requests the state change and
 * invokes the caller's OnCompleted. The params object is kept in a field so these later callbacks
 * can read it.
 */
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.view.components;
using alsanex.ralleria.view.components.camera;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.memory;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;
using Object = UnityEngine.Object;
using Logger = alsanex.ralleria.utilities.logging.Logger;
using alsanex.ralleria.controller.notes;

namespace alsanex.ralleria.controller.commands
{
    /// <summary>
    /// Save configuration command
    /// </summary>
    class SaveConfigurationCommand : SimpleCommand
    {
        /// <summary>
        /// Set on each Execute from the notification body and read by every later step, including
        /// camera callbacks that run after Execute has returned.
        /// </summary>
        private SaveConfigurationParams saveParams;

        /// <summary>
        /// Constructor
        /// </summary>
        public SaveConfigurationCommand()
            : base()
        {
        }

        /// <summary>
        /// Execute command
        /// </summary>
        /// <param name="notification">Notification to execute with</param>
        public override void Execute(INotification notification)
        {
            base.Execute(notification);
            
            saveParams = (SaveConfigurationParams)notification.Body;
            if (saveParams == null)
                return;

            ConfiguratorProxy configuratorProxy = (ConfiguratorProxy)Facade.RetrieveProxy(ConfiguratorProxy.NAME);
            UserProfileProxy userProfileProxy = (UserProfileProxy)Facade.RetrieveProxy(UserProfileProxy.NAME);

            // Falls back to the configurator's current configuration; if both are null, nothing is
            // saved.
            if (saveParams.ModelConfigVO == null)
                saveParams.ModelConfigVO = configuratorProxy.CurrentConfig;

            if (saveParams.ModelConfigVO == null)
                return;

            Logger.LogWarning("SaveConfigurationCommand: " + notification.Name);

            switch(notification.Name)
            {
                case ApplicationNotes.CONFIG_REQUEST_SAVE:

                    // config is new, changed or needs saving
                    if (!saveParams.ModelConfigVO.IsSaved || saveParams.ModelConfigVO.IsChanged || saveParams.SaveAction != SaveConfigurationParams.SAVE_ACTION.GARAGE)
                    {
                        // config is already saved
                        if (saveParams.ModelConfigVO.index != -1)
                        {
                            saveParams.ConfigUpdated = true;
                            SaveConfiguration(saveParams.ModelConfigVO.index);
                            return;
                        }
                        else
                        {
                            saveParams.ConfigUpdated = false;
                            // GetNextAvailableConfigurationSlot may return -1, which
                            // SaveConfiguration reports as a full garage.
                            SaveConfiguration(userProfileProxy.GetNextAvailableConfigurationSlot());
                        }
                    }
                    else
                    {
                        Logger.Log("Configuration not changed");
                        OnAllScreenshotsCompleted();
                    }

                break;

                // The completion notification carries its own params object; HandleSaveComplete
                // runs with the default aSentToAPI of true, so that object's SaveSuccessful flag
                // decides between error and success.
                case ApplicationNotes.CONFIG_REQUEST_SAVE_COMPLETE:
                    HandleSaveComplete();
                break;
            }
        }

        /// <summary>
        /// Stores the configuration in slotIndex, then sends it to the web API or finishes
        /// immediately. The slot is created first if it does not exist, and the configuration's
        /// index is set before both the local save and the JSON conversion, so all three agree on
        /// the slot.
        /// </summary>
        private void SaveConfiguration(int slotIndex)
        {
            // Get proxies
            UserProfileProxy userProfileProxy = (UserProfileProxy)Facade.RetrieveProxy(UserProfileProxy.NAME);
            Logger.Log("Configuration: {0} changed and needs saving", new object[] {slotIndex});

            // Check to see if there is an empty slot
            if (slotIndex == -1)
            {
                Logger.Log("No more spots available in the garage!");
                ShowErrorMessage();
            }
            else
            {

                // Get profile proxy
                UserProfileProxy profileProxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
                if (profileProxy == null)
                    return;

                // Check to see if the use is logged in and the slot is 8 or greater,
                // this means that it's an online profile slot and not local
                if (ProfileUtility.IsUserLoggedIn() && slotIndex >= UserProfileProxy.MAX_GARAGE_CONFIGS)
                {

                    // replace oldest bike with new bike
                    int oldestSlot = profileProxy.GetOldestConfigurationInGarage();

                    // For a logged-in user whose slot lies at or past MAX_GARAGE_CONFIGS, the
                    // oldest configuration is moved into that slot and the new one takes the freed
                    // slot; for example, with oldest slot 2 and slotIndex 9, slot 2's
                    // configuration moves to 9 and the new configuration is saved into 2.
                    profileProxy.MoveConfiguration(oldestSlot, slotIndex);
                    Logger.Log("Moving config " + oldestSlot + " to slot " + slotIndex);
                    Logger.Log("New config will be added to slot " + oldestSlot);

                    // Override that index
                    slotIndex = oldestSlot;
                }

                bool sendToAPI = true;

                // The API call is skipped only for a configuration that is saved, unchanged,
                // already indexed and saved as a garage action; in that case completion runs
                // locally through HandleSaveComplete(false).
                if (saveParams.ModelConfigVO.IsSaved && !saveParams.ModelConfigVO.IsChanged && saveParams.ModelConfigVO.index != -1 && saveParams.SaveAction == SaveConfigurationParams.SAVE_ACTION.GARAGE)
                    sendToAPI = false;

                // Turn on loading
                SendNotification(ApplicationNotes.LOADING_START, "SaveConfigurationCommand");

                // Check if the slot exists
                if (!userProfileProxy.IsConfiguration(slotIndex))
                    userProfileProxy.AddEmptyConfiguration(slotIndex);

                // Written before the local save and the JSON conversion so both record the chosen
                // slot, including a slot taken over from the oldest configuration above.
                saveParams.ModelConfigVO.index = slotIndex;

                // Save local VO
                userProfileProxy.SaveConfiguration(saveParams.ModelConfigVO, slotIndex);
                
                if (saveParams.ModelConfigVO != null)
                    TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_SAVE, saveParams.ModelConfigVO.ModelName, saveParams.ModelConfigVO.index);

                Logger.Log("SaveConfigurationCommand.SaveConfiguration() theConfig.IsSaved " + saveParams.ModelConfigVO.IsSaved);
                Logger.Log("SaveConfigurationCommand.SaveConfiguration() theConfig.IsChanged " + saveParams.ModelConfigVO.IsChanged);
                Logger.Log("SaveConfigurationCommand.SaveConfiguration() sendToAPI " + sendToAPI);
                Logger.Log("SaveConfigurationCommand.SaveConfiguration() save action " + saveParams.SaveAction);

                // A null JSON string ends the save with an error, after closing the loading
                // indicator.
                string theJson = userProfileProxy.ModelConfigToJSON(saveParams.ModelConfigVO, false);

                if (theJson != null)
                {
                    WebApiProxy webApiProxy = Facade.RetrieveProxy(WebApiProxy.NAME) as WebApiProxy;

                    // When the web API proxy is not found, only an error is logged and the flow
                    // still reaches HandleSaveComplete(false) below.
                    if (webApiProxy == null)
                        Logger.LogError("Something went wrong with webApiProxy");
                    else if (sendToAPI)
                    {
                        SendNotification(ApplicationNotes.LOADING_PROGRESS_INFO, new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.GARAGE, 0, true));
                        // Returns right after the request with the loading indicator still on;
                        // nothing further runs in this method for an API save.
                        webApiProxy.saveBikeConfiguration(slotIndex, theJson, (int)saveParams.SaveAction, saveParams);
                        return;
                    }
                }
                else
                {
                    Logger.LogError("Something went wrong with saving bike configuration");
                    SendNotification(ApplicationNotes.LOADING_FINISH, "SaveConfigurationCommand");
                    ShowErrorMessage();
                    return;
                }

                // Local completion: passing false skips the SaveSuccessful check in
                // HandleSaveComplete.
                HandleSaveComplete(false);
            }
        }

        /// <summary>
        /// Posts the configuration to the web API without choosing or creating a local slot: it
        /// sets the configuration's index, serialises it and sends it, or shows an error if JSON
        /// conversion returns null.
        /// </summary>
        private void SaveInStoreDealerConfiguration(int slotIndex)
        {
            // Turn on loading
            SendNotification(ApplicationNotes.LOADING_START, "SaveConfigurationCommand");

            UserProfileProxy userProfileProxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
            WebApiProxy webApiProxy = Facade.RetrieveProxy(WebApiProxy.NAME) as WebApiProxy;

            if (userProfileProxy == null || webApiProxy == null)
            {
                return;
            }

            if (saveParams.ModelConfigVO != null)
            {
                saveParams.ModelConfigVO.index = slotIndex;
                TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_SAVE, saveParams.ModelConfigVO.ModelName, saveParams.ModelConfigVO.index);
                string theJson = userProfileProxy.ModelConfigToJSON(saveParams.ModelConfigVO, false);

                if (theJson != null)
                {
                    SendNotification(ApplicationNotes.LOADING_PROGRESS_INFO, new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.GARAGE, 0, true));
                    webApiProxy.saveBikeConfiguration(slotIndex, theJson, (int)saveParams.SaveAction, saveParams);
                }
                else
                {
                    Logger.LogError("Something went wrong with saving bike configuration");
                    ShowErrorMessage();
                }
            }
        }

        protected void HandleSaveComplete(bool aSentToAPI = true)
        {
            // A failed API save stops here with an error message; local-only completions pass
            // false and are never treated as failed.
            if (aSentToAPI && !saveParams.SaveSuccessful)
            {
                SendNotification(ApplicationNotes.LOADING_FINISH, "SaveConfigurationCommand");
                ShowErrorMessage();
                return;
            }

            // A delete request skips the local re-save and the screenshots and goes straight to
            // the state change.
            if (saveParams != null && saveParams.DeleteConfig)
            {
                FinishComplete();
                return;
            }

            var profileProxy = Facade.RetrieveProxy(UserProfileProxy.NAME) as UserProfileProxy;
            // For garage saves into a real slot, the configuration is marked unchanged and stored
            // again so the local copy matches what was sent.
            if (saveParams != null && saveParams.SaveAction == SaveConfigurationParams.SAVE_ACTION.GARAGE && saveParams.ModelConfigVO != null && saveParams.ModelConfigVO.index != -1)
            {
                saveParams.ModelConfigVO.IsChanged = false;
                profileProxy.SaveConfiguration(saveParams.ModelConfigVO, saveParams.ModelConfigVO.index);
            }
            
            // if it's dealer logged and skip local garage, just finish request since screenshots are already generateds
            if (ProfileUtility.IsDealerLoggedIn() && saveParams.SkipLocalGarage)
            {
                OnAllScreenshotsCompleted();
            }
            else
            {

                // Generate garage screenshots for all bikes that don't have them yet
                GameObject studioGO = Object.Instantiate(Resources.Load("Segments/Current/Resources/Prefabs/Environments/StudioSetup", typeof(GameObject))) as GameObject;
                // The studio prefab is loaded from Resources and instantiated; if it or its
                // CameraStudioController is missing, no screenshot runs and no completion callback
                // fires.
                if (studioGO != null)
                {

                    CameraStudioController camera = studioGO.GetComponent<CameraStudioController>();
                
                    if (camera != null)
                    {
                        // Low-memory devices wider than 1024 pixels render screenshots at 0.5; all
                        // others at 0.75.
                        float screenshotmultplier = (Memory.LowMemoryDevice && Screen.width > 1024) ? 0.5f : 0.75f;
                        camera.screenshotMultplier = screenshotmultplier;
                        // The camera destroys the model on close only when the next state does not
                        // show it (the photo studio and the configurator do).
                        camera.destroyModelOnClose = saveParams.NextStateVO != null && saveParams.NextStateVO.State != ApplicationState.PhotoStudio && saveParams.NextStateVO.State != ApplicationState.Configurator;
                        // With GenerateScreenshots set, the camera's completion requests the next
                        // bike's screenshots instead of finishing the save.
                        if (saveParams != null && saveParams.GenerateScreenshots)
                            camera.OnAllScreenshotsCompleted = GenerateNextBikeScreenshots;
                        else
                            camera.OnAllScreenshotsCompleted = OnAllScreenshotsCompleted;

                        // contains counts configurations still flagged as changed, and max is the
                        // count recorded when screenshot generation started, raised to at least 1.
                        int contains = profileProxy.GetAmountOfChangedConfigs();
                        int max = System.Math.Max(1, profileProxy.startAmountOfChangedScreenshots);

                        // Above 7 changed configurations the remaining count is re-based on
                        // MAX_GARAGE_CONFIGS, and max is then capped at MAX_GARAGE_CONFIGS.
                        if(contains > 7) contains = UserProfileProxy.MAX_GARAGE_CONFIGS - (max - contains);
                        max = System.Math.Min(max, UserProfileProxy.MAX_GARAGE_CONFIGS);
                        int progress = 50;

                        if (max > 1)
                        {
                            // Progress is the finished share of the starting count; for example,
                            // max 4 and contains 1 give (4 - 1) / 4 * 100 = 75, and the spinner
                            // stays on because 75 is below 100. With max 1 the progress stays at
                            // 50.
                            progress = (int)(((float)(max - contains) / max) * 100f);
                        }

                        // Start screenshot loading spinner
                        SendNotification(ApplicationNotes.LOADING_PROGRESS_INFO, new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.GARAGE, progress, (progress < 100)));
                        // Starts the camera on the saved slot; the OnAllScreenshotsCompleted
                        // callback assigned above continues the flow.
                        camera.Run(saveParams.ModelConfigVO.index);
                    }
                }
            }
        }

        /// <summary>
        /// Show error message
        /// </summary>
        protected void ShowErrorMessage()
        {
            // Stop screenshot loading spinner
            SendNotification(ApplicationNotes.LOADING_PROGRESS_INFO, new LoadingProgressVO(false, LoadingProgressVO.PROGRESS_TYPE.GARAGE, 0, false));

            // Get localization proxy
            LocalizationProxy locProxy = Facade.RetrieveProxy(LocalizationProxy.NAME) as LocalizationProxy;

            // Check to see if we have the localization loaded
            if (locProxy == null)
                return;

            // Bind notification to localized message
            MessageBoxParams notifyParams = new MessageBoxParams();
            // Body text comes from the localization proxy under the LOGIN_UNSUCCESSFUL key; the
            // box has only an OK button and no callback.
            notifyParams.Body = locProxy.GetText("LOGIN_UNSUCCESSFUL", "NA");
            notifyParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
            notifyParams.ResizeByTextSize = true;
            notifyParams.Callback = null;

            SendNotification(ViewNotes.SHOW_MESSAGE_BOX, notifyParams);
        }

        /// <summary>
        /// Generate next screenshots of bikes for the gallery if configuration was changed 
        /// </summary>
        protected void GenerateNextBikeScreenshots()
        {
            Logger.Log("GenerateNextBikeScreenshots()");
            // Hands the next bike to the login flow via LOGIN_STATUS; this path does not call
            // FinishComplete.
            SendNotification(ApplicationNotes.LOGIN_STATUS, LoginState.USER_REGENERATE_NEXT_BIKE);
            
            TrackerUtil.TrackEvent(TrackerUtil.CAT_BIKE, TrackerUtil.ACTION_SCREENSHOT, null, 0f);
        }

        /// <summary>
        /// Handle when take all screenshots is completed
        /// </summary>
        protected void OnAllScreenshotsCompleted()
        {
            Logger.Log("OnAllScreenshotsCompleted");
            SendNotification(ApplicationNotes.LOADING_PROGRESS_INFO, new LoadingProgressVO(false, LoadingProgressVO.PROGRESS_TYPE.GARAGE, 0, false));
            SendNotification(ApplicationNotes.LOADING_FINISH, "SaveConfigurationCommand");
            // ConfigUpdated is true when an existing slot was overwritten and false when a new
            // slot was used.
            SendNotification(ApplicationNotes.CONFIGURATION_UPDATED, saveParams.ConfigUpdated);
            
            if (saveParams.NextStateVO != null && saveParams.NextStateVO.State == ApplicationState.PhotoStudio)
            {
                ConfiguratorProxy configuratorProxy = (ConfiguratorProxy)Facade.RetrieveProxy(ConfiguratorProxy.NAME);
                if(configuratorProxy != null)
                {
                    // For the photo studio, the current configuration's slot is selected as the
                    // bike and the configurator is set as the state to return to, before
                    // FinishComplete requests the state change.
                    SendNotification(ApplicationNotes.PHOTO_MODE_BIKE_SET, configuratorProxy.CurrentConfig.index);
                    SendNotification(ApplicationNotes.PHOTO_MODE_BACK_STATE_SET, new AppStateVO(ApplicationState.Configurator));
                }
            }
            
            TrackerUtil.TrackEvent(TrackerUtil.CAT_BIKE, TrackerUtil.ACTION_SCREENSHOT, null, 0f);

            FinishComplete();
        }

        /// <summary>
        /// Finish the service
        /// </summary>
        protected void FinishComplete()
        {
            if (saveParams.NextStateVO != null)
            {
                Logger.Log("FinishComplete() Go to next state: " + saveParams.NextStateVO.State);
                
                // Dealers going to the garage also get a garage sync request, sent before the
                // state change.
                if (saveParams.NextStateVO.State == ApplicationState.MyGarage && ProfileUtility.IsDealerLoggedIn())
                    SendNotification(ApplicationNotes.REQUEST_SYNCH_GARAGE, "MainViewMediator_garage");

                SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, saveParams.NextStateVO);
            }

            // The caller's callback runs last, after any state change request.
            if (saveParams.OnCompleted != null)
                saveParams.OnCompleted();
        }
    }
}
