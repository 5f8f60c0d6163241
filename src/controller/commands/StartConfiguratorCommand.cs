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
using alsanex.ralleria.controller.notes;

namespace alsanex.ralleria.controller.commands
{
    /// <summary>
    /// Start configurator command
    /// </summary>
    class StartConfiguratorCommand : SimpleCommand
    {
        #region Constructor and methods

        /// <summary>
        /// Constructor
        /// </summary>
        public StartConfiguratorCommand()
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
            
            ModelConfigVO modelConfigVO = (ModelConfigVO)notification.Body;

            // Get proxy
            ConfiguratorProxy configProxy = (ConfiguratorProxy)Facade.RetrieveProxy(ConfiguratorProxy.NAME);
            ProductDataProxy  productProxy = (ProductDataProxy)Facade.RetrieveProxy(ProductDataProxy.NAME);
            AssetMappingProxy mapProxy = (AssetMappingProxy)Facade.RetrieveProxy(AssetMappingProxy.NAME);

            // Check to see if proxies exist
            if (configProxy != null && 
                 productProxy != null &&
                 mapProxy != null)
            {
                // Set starting model if not already set
                if (modelConfigVO == null)
                {
                    // With no body, the start config is built from the current segment and model,
                    // so both must already be set.
                    modelConfigVO = new ModelConfigVO();
                    modelConfigVO.Segment = productProxy.CurrentSegment.Title;
                    modelConfigVO.ModelData = configProxy.CurrentModelData;
                    modelConfigVO.ModelId = configProxy.CurrentModelData.Code;
                    // The bike shown in bike select is destroyed with its carousel there, so a new
                    // configuration starts on a freshly loaded default bike.
                    ((ModelLoaderProxy)Facade.RetrieveProxy(ModelLoaderProxy.NAME)).LoadDefaultModel(modelConfigVO.ModelId);

                    // IsABSModel is only set to true here, never cleared, so a fresh config has it
                    // only when the model has an ABS option.
                    if (configProxy.CurrentModelData.HasAbsOption)
                        modelConfigVO.IsABSModel = true;
                }

                // The config is stored before the state change so the configurator screen finds
                // it.
                configProxy.CurrentConfig = modelConfigVO;

                // Start first step
                SendNotification(ApplicationNotes.REQUEST_APPLICATION_STATE_CHANGE, new AppStateVO(ApplicationState.Configurator));
            }
        }

        #endregion
    }
}
