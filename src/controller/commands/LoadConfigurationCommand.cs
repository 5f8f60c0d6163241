/*
 * Loads a saved model configuration from the notification body into the scene and makes it the
 * configurator's current configuration. Execute loads the default model for the configuration's id
 * through the model loader proxy, applies color and parts to it, records the configuration and its
 * model data on the configurator proxy, and then announces the loaded model. Both proxies are
 * fetched from the facade on first use and cached in fields. LOADING_START and LOADING_FINISH
 * bracket the work once the input passes the null checks.
 */
using UnityEngine;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.logging;
using Logger = alsanex.ralleria.utilities.logging.Logger;
using alsanex.ralleria.controller.notes;

namespace alsanex.ralleria.controller.commands
{
    /// <summary>
    /// Load configuration command 
    /// </summary>
    class LoadConfigurationCommand : SimpleCommand
    {
        // The current configurator
        protected ConfiguratorProxy _ConfigProxy;
        protected ModelLoaderProxy _ModelProxy;

        /// <summary>
        /// Constructor
        /// </summary>
        public LoadConfigurationCommand()
        {
        }

        /// <summary>
        /// Getter for the configuration proxy
        /// </summary>
        protected ConfiguratorProxy ConfigProxy
        {
            get
            {
                // The facade is asked only while the field is null, so a proxy that was not found
                // is looked up again on the next access.
                if (_ConfigProxy == null)
                {
                    _ConfigProxy = (ConfiguratorProxy)Facade.RetrieveProxy(ConfiguratorProxy.NAME);
                }

                return _ConfigProxy;
            }
        }

        /// <summary>
        /// Getter for the model loader proxy
        /// </summary>
        protected ModelLoaderProxy ModelProxy
        {
            get
            {
                if (_ModelProxy == null)
                {
                    _ModelProxy = (ModelLoaderProxy)Facade.RetrieveProxy(ModelLoaderProxy.NAME);
                }

                return _ModelProxy;
            }
        }

        /// <summary>
        /// Execute command
        /// </summary>
        /// <param name="notification">Notification to execute with</param>
        public override void Execute(INotification notification)
        {
            base.Execute(notification);
           
            ModelConfigVO modelConfigVO = (ModelConfigVO)notification.Body;

            // Returns before LOADING_START is sent, so empty input never opens a loading indicator
            // that would need closing.
            if (modelConfigVO == null || modelConfigVO.ModelData == null)
            {
                Logger.Log("No configuration to load");
                return;
            }

            SendNotification(ApplicationNotes.LOADING_START, "ConfigLoadCommand");

            // Load the default model
            GameObject loadedModel = ModelProxy.LoadDefaultModel(modelConfigVO.ModelId);
            
            if (loadedModel != null)
            {
                loadedModel.name = modelConfigVO.ModelId;
                
                // Add the model color and parts
                if (modelConfigVO.ModelColor != null)
                {
                    // Color is set before AddParts runs and receives the same part list the parts
                    // step uses.
                    ModelProxy.SetModelColor(modelConfigVO.ModelColor, modelConfigVO.Parts);
                }

                if (modelConfigVO.Parts != null)
                {
                    ModelProxy.AddParts(modelConfigVO.Parts);
                    ModelProxy.CheckDependencies(modelConfigVO.Parts);
                }

                // Store the current config
                if (ConfigProxy != null)
                {
                    // Marks the loaded copy as saved and unchanged; SaveConfigurationCommand skips
                    // a garage save for a configuration in this state until something sets
                    // IsChanged.
                    modelConfigVO.IsSaved = true;
                    modelConfigVO.IsChanged = false;
                    ConfigProxy.CurrentConfig       = modelConfigVO;
                    ConfigProxy.CurrentModelData    = modelConfigVO.ModelData;
                }
                    
                // Setup complete
                SendNotification(ModelNotes.MODEL_LOADED, loadedModel);
            }

            // Sent even when no model was loaded, so the loading indicator started above is closed
            // on every path past the null checks.
            SendNotification(ApplicationNotes.LOADING_FINISH, "ConfigLoadCommand");
        }
    }
}
