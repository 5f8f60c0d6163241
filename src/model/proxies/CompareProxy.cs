/*
 * Builds the lists of bikes offered for comparison. It combines the user's saved local
 * configurations with the product models, and reads both through other proxies fetched from the
 * facade. Each result is stored in a public field as well as returned.
 */
using PureMVC.Patterns;
using alsanex.ralleria.utilities.loaders;
using alsanex.ralleria.model.enums;

using alsanex.ralleria.model.vo;
using System.Collections.Generic;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.model.param;

namespace alsanex.ralleria.model.proxies
{
    class CompareProxy : Proxy
    {
        //---------------------------------------------------------------------------
        public const string NAME = "CompareProxy";
        //---------------------------------------------------------------------------

        public List<ModelConfigVO> configuredBikes;
        public List<ModelConfigVO> allBikes;
        public ModelConfigVO bike;

        //---------------------------------------------------------------------------
        public CompareProxy()
            : base(NAME)
        {

        }

        //---------------------------------------------------------------------------
        protected List<ModelConfigVO> GetConfiguredBikes()
        {
            // A new list on every call replaces the previous configuredBikes.
            configuredBikes = new List<ModelConfigVO>();

            UserProfileProxy userProfileProxy = (UserProfileProxy)Facade.RetrieveProxy("UserProfileProxy");

            // Only local config indices that UserProfileProxy still reports as configurations are
            // loaded from file.
            foreach (int i in userProfileProxy.GetLocalConfigs().ConvertAll(aConfig => aConfig.index))
            {
                if (userProfileProxy.IsConfiguration(i))
                {
                    ModelConfigVO modelConfiguration = userProfileProxy.LoadConfigurationFromFile(i);
                    configuredBikes.Add(modelConfiguration);
                }
            }
            
            // When a dealer is logged in, the loaded configurations are discarded and the returned
            // list is empty.
            if(ProfileUtility.IsDealerLoggedIn())
            {
                configuredBikes.Clear();
            }

            return configuredBikes;
        }

        //---------------------------------------------------------------------------
        public List<ModelConfigVO> GetAllBikesList()
        {
            // allBikes is the same list object as configuredBikes, so adding the product models
            // below also adds them to configuredBikes.
            allBikes = GetConfiguredBikes();

            ProductDataProxy semaDataProxy = (ProductDataProxy)Facade.RetrieveProxy("ProductDataProxy");

            List<ModelVO> models = semaDataProxy.GetModels(false);
            foreach (ModelVO model in models)
            {
                // Each product model becomes an unsaved configuration appended after the user's
                // saved ones.
                allBikes.Add(CreateModelConfig(model));
            }

            return allBikes;
        }

        //---------------------------------------------------------------------------
        protected ModelConfigVO CreateModelConfig(ModelVO aModelData)
        {
            // index -1 sets these apart from saved configurations, which carry their local index.
            return new ModelConfigVO
            {
                ModelId = aModelData.Code,
                ModelData = aModelData,
                index = -1,
            };
        }

        //---------------------------------------------------------------------------
        public ModelConfigVO GetConfiguredBikeByIndex(int index)
        {
            UserProfileProxy userProfileProxy = (UserProfileProxy)Facade.RetrieveProxy("UserProfileProxy");
            // The loaded configuration is also kept in the bike field.
            bike = userProfileProxy.LoadConfigurationFromFile(index);
            return bike;
        }
    }
}
