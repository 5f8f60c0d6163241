/*
 * Drives the configurator's editing flow in response to wheel, part-type, back and done
 * notifications. Each step into a part type is recorded on the configurator proxy, so going back
 * can pop steps and replay an earlier selection, and finishing clears every step. A selection with
 * any count of types other than one opens a flat 2D part list. A single type opens a 3D list whose
 * game objects come from the model loader and which starts with a placeholder part. Selections
 * also retarget the camera through the camera data proxy and rebuild the ghosting parameter list
 * sent with GhostingEffectChanged.
 */
using alsanex.ralleria.application;
using alsanex.ralleria.controller.commands;
using alsanex.ralleria.model;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.view.components;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;
using Logger = alsanex.ralleria.utilities.logging.Logger;


using System;
using System.Linq;
namespace alsanex.ralleria.controller.commands
{
    /// <summary>
    /// Holds no fields: all flow state lives in the configurator proxy's step list and
    /// SelectedPartTypes, which each method fetches from the facade.
    /// </summary>
    public class ConfiguratorFlowCommand : SimpleCommand
    {
        /// <summary>
        /// Chooses the base ghosting entry built by SetGhostEffect; COLOR has no case there, so it
        /// yields only renderer-based entries.
        /// </summary>
        public enum GHOST_TYPE {OFF, CATEGORY, COLOR, PARTS_2D, PARTS_3D};

        //--------------------------------------
        //  PUBLIC METHODS
        //--------------------------------------
        public ConfiguratorFlowCommand()
        {
        }


        public override void Execute(INotification aNote)
        {
            base.Execute(aNote);

            // The body is cast before the switch for every notification name, including go-back
            // and done, so each one must carry a PartTypesParam or a null body, or the cast throws
            // InvalidCastException.
            PartTypesParam param = (PartTypesParam)aNote.Body;
            switch (aNote.Name)
            {
                case "EditWheelCategoryChange":
                    // HandlePartChange only stores the types here and returns early for
                    // categories, so camera (category mode, aIsPart false) and ghosting are
                    // applied below instead.
                    HandlePartChange(param, true);
                    if (param == null || param.partTypes == null)
                        break;
                    ChangeCamera(param.partTypes, false);
                    SetGhostEffect(GetGhostType(param.partTypes), param);
                break;
                case "EditWheelCategorySelected":
                    // Both selection notifications open a part list the same way.
                    PrepareEditPartsMode(param);
                break;
                case "EditorPartTypeChange":
                    HandlePartChange(param);
                break;
                case "EditorPartTypeSelected":
                    PrepareEditPartsMode(param);
                break;
                case "EditorGoBack":
                    HandleGoBack();
                break;
                case "EditorDoneEditParts":
                    HandleDone();
                break;
            }
        }

        /// <summary>
        /// Steps back one screen by popping the history and, when the newly exposed step is a part
        /// step, replaying it through EditWheelCategorySelected.
        /// </summary>
        protected void HandleGoBack()
        {
            ConfiguratorProxy configProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");

			// With one step or none there is nothing earlier to return to, so back behaves like
			// done and leaves the editor.
			if (configProxy.GetStepCount() <= 1) {
				HandleDone ();
				return;
			}

            configProxy.RemoveLastStep();
            ConfigStepVO step = configProxy.GetLastStep();

            if (step != null)
            {
                if (step.Type == ConfigStepVO.STEP_TYPE.PART_TYPES || step.Type == ConfigStepVO.STEP_TYPE.PARTS)
                {
                    // The exposed step is removed too because the replay runs
                    // PrepareEditPartsMode, which adds it again; without this it would be
                    // duplicated. Example: steps [PART_TYPES, PARTS] after picking one type from a
                    // group; back pops PARTS, then PART_TYPES, and replaying its params
                    // (selectedPartType already null) rebuilds the 2D list with one PART_TYPES
                    // step.
                    configProxy.RemoveLastStep();
                    SendNotification("EditWheelCategorySelected", step.PartParams);
                }
            }
        }

        /// <summary>
        /// Tears down editing: the loader's temporary branches and tracked renderers are cleared,
        /// the history emptied, ghosting set to its OFF entry, and the default configurator
        /// substate requested.
        /// </summary>
        protected void HandleDone()
        {
            ConfiguratorProxy configProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");
            ModelLoaderProxy loadModelProxy = (ModelLoaderProxy)Facade.RetrieveProxy("ModelLoaderProxy");
            loadModelProxy.ClearTempBranches( true );
			loadModelProxy.ClearAllRenderers();
            configProxy.RemoveAllSteps();
            SetGhostEffect(GHOST_TYPE.OFF);
            SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.Configurator, ApplicationSubState.Default));
        }

        /// <summary>
        /// Stores the new selection on the proxy; for non-category changes it also moves the camera
        /// and 2D ghosting when a 2D list is showing.
        /// </summary>
        protected void HandlePartChange(PartTypesParam aPartParams, bool aIsCategory=false)
        {
			if (aPartParams == null || (aPartParams != null && aPartParams.partTypes == null))
                return;


            //set the selected parts
            ConfiguratorProxy configProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");
            configProxy.SelectedPartTypes = aPartParams.partTypes;

			//do not switch the camera or ghosting if flow was triggered by category change
			if (aIsCategory)
				return;

            ConfigStepVO step = configProxy.GetLastStep();

            // Camera and ghosting follow the selection only while the newest step is PART_TYPES;
            // with a PARTS step (3D list) or no steps the selection is just stored.
            if (step != null && step.Type == ConfigStepVO.STEP_TYPE.PART_TYPES)
            {

                ChangeCamera(aPartParams.partTypes, true);
                SetGhostEffect(GHOST_TYPE.PARTS_2D, aPartParams);

            }

        }

        /// <summary>
        /// Opens the part editor for a selection: records the step, moves the camera, and builds
        /// either the 2D list or the 3D list.
        /// </summary>
        protected void PrepareEditPartsMode(PartTypesParam aPartParams)
        {
            if (aPartParams == null || (aPartParams != null && aPartParams.partTypes == null))
                return;

            // Colour-change selections open no part list.
            if (aPartParams.partTypes.Contains(PartTypes.COLOR_CHANGE.ToString()))
                return;

            List<PartVO> parts = null;
            ConfiguratorProxy configProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");

            //create a partTypes list that keeps the selected partType at the beginning, so it gets the camera change applied
            List<string> tempParts = new List<string>();


            // A preselected type inside a group records the group as a PART_TYPES step first, with
            // selectedPartType cleared so a later replay shows the whole group; only the
            // preselected type then drives the camera and the 3D list.
            if (aPartParams.selectedPartType != null && aPartParams.partTypes.Count > 1)
            {
                tempParts.Add(aPartParams.selectedPartType);
                aPartParams.selectedPartType = null;
                configProxy.AddStep(aPartParams, ConfigStepVO.STEP_TYPE.PART_TYPES);
            }else{
                // Here tempParts is the same list object as partTypes, not a copy.
                tempParts = aPartParams.partTypes;
            }

            //change camera
            CameraTargetVO cameraTarget = ChangeCamera(tempParts, true);

            // Any count other than one, including zero, takes the 2D path: two types give a 2D
            // list of all their parts, while one type gives a 3D list.
            if (tempParts.Count != 1){
                //2D mode
                configProxy.AddStep(aPartParams, ConfigStepVO.STEP_TYPE.PART_TYPES);
                parts = GetPartsOfPartTypes(aPartParams.partTypes);
                Create2DPartList(parts);					
            }else{
                //3D mode
                configProxy.AddStep(aPartParams, ConfigStepVO.STEP_TYPE.PARTS);
                // The 3D list uses only the single type and gets a placeholder part at index 0.
                parts = GetPartsOfPartTypes(tempParts, true);

                EditPartsParams editParams = Create3DPartList(parts);

				//put camera setting for this part type into object
				if(cameraTarget!=null){
					editParams.orientation = cameraTarget.orientation;
					editParams.spacing = cameraTarget.spacing;
					editParams.swipeAreaMin = cameraTarget.swipeAreaMin;
					editParams.swipeAreaMax = cameraTarget.swipeAreaMax;
					editParams.centerOffset = cameraTarget.centerOffset;
				}


				// If the built lists are empty, the types are logged and neither the substate
				// change nor ConfigEditParts is sent.
				if (editParams != null && ((editParams.partsBranch != null && editParams.partsBranch.Count == 0) || (editParams.parts != null && editParams.parts.Count == 0))){
                    Logger.Log("No parts configured for");
                    foreach(string type in tempParts){
                        Logger.Log("type: {0}", type);
                    }
                    return;
                }

                SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.Configurator, ApplicationSubState.PartConfigurator));
                SendNotification("ConfigEditParts", editParams);
            }
        }

        /// <summary>
        /// Collects the model's parts for each type; with aCreateEmpty each type is preceded by a
        /// placeholder part built from localized texts.
        /// </summary>
        protected List<PartVO> GetPartsOfPartTypes(List<string> aPartTypes, bool aCreateEmpty=false)
        {
            List<PartVO> partsToCreate = new List<PartVO>();
            ConfiguratorProxy configProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");

            foreach (string type in aPartTypes)
            {
                if (aCreateEmpty)
                {
                    ModelLoaderProxy loadProxy = (ModelLoaderProxy)Facade.RetrieveProxy("ModelLoaderProxy");
                    LocalizationProxy localProxy = (LocalizationProxy)Facade.RetrieveProxy("LocalizationProxy");

                    bool hasDefaultParts = false;

                    foreach (PartVO part in configProxy.CurrentModelData.Parts)
                    {
                        // Only the first model part of the type, matched case-insensitively,
                        // decides hasDefaultParts; with no match it stays false and the ACC title
                        // and subtitle keys are used.
                        if (part.PartType.ToLower() == type.ToLower())
                        {
                            hasDefaultParts = loadProxy.HasDefaultPart(part);
                            break;
                        }
                    }


                    PartVO emptyPart = new PartVO();

                    emptyPart.DefaultPart = true;
                    emptyPart.Name = localProxy.GetText(hasDefaultParts ? "CONFIGURATION_STD_PART_TITLE" : "CONFIGURATION_ACC_PART_TITLE", "NA");
                    emptyPart.Description = localProxy.GetText(hasDefaultParts ? "CONFIGURATION_STD_PART_SUBTITLE" : "CONFIGURATION_ACC_PART_SUBTITLE", "NA");
                    // DefaultPart is always true while EmptyPart is the inverse of
                    // hasDefaultParts; ID, PartType and PartCategory all take the raw type string.
                    emptyPart.EmptyPart = !hasDefaultParts; 
                    emptyPart.PartCategory = type;
                    emptyPart.PartType = emptyPart.ID = type;

                    partsToCreate.Add(emptyPart);
                }

                ModelVO.PartListVO partList = configProxy.CurrentConfig.ModelData.GetPartListOfPartType(type);
                if (partList != null && partList.parts != null){
                    foreach (PartVO subPart in partList.parts){
                        // Contains keeps a part that is listed under two requested types from
                        // appearing twice.
                        if(!partsToCreate.Contains(subPart)){
                            partsToCreate.Add(subPart);
                        }
                    }
                }

            }

            // The placeholder takes its category from the entry after it; for [placeholder(seat),
            // seatA, seatB], seatA's PartCategory and PartCategoryTranslated are copied onto index
            // 0. With only the placeholder, it keeps the raw type.
            if (aCreateEmpty && partsToCreate.Count > 1)
            {
                partsToCreate[0].PartCategory = partsToCreate[1].PartCategory;
                partsToCreate[0].PartCategoryTranslated = partsToCreate[1].PartCategoryTranslated;
            }
            return partsToCreate;
        }

		/// <summary>
		/// Builds the 2D list whose highlight starts at the first part whose PartType is in
		/// SelectedPartTypes; e.g. selected ["mirror"] over [seat, mirror] gives index 1, and no
		/// match or no selection gives 0.
		/// </summary>
		protected void Create2DPartList(List<PartVO> aParts)
		{

			//find out if a selected item is in the list, so that the part scroller knows where to put the highlight from.
			ConfiguratorProxy configProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");

			int aCurrentItem = 0;
			int i = 0;

            if (configProxy.SelectedPartTypes != null)
            {
                foreach (PartVO part in aParts)
                {
                    if (configProxy.SelectedPartTypes.Contains(part.PartType))
                    {
                        aCurrentItem = i; break;
                    }
                    i++;
                }
            }

            EditPartsParams partsList = new EditPartsParams(aParts, null, false, aCurrentItem);


            // Ghosting is reset with cleared renderers before the substate change; with no params
            // nothing is marked as selected.
            SetGhostEffect(GHOST_TYPE.PARTS_2D, null, true);
            SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.Configurator, ApplicationSubState.PartConfigurator));
            SendNotification("ConfigEditParts", partsList);


		}

        /// <summary>
        /// Builds the 3D list and its game objects; the start index is the first part whose
        /// configured VO exists and is not default, e.g. [placeholder, seatA, seatB] with seatB
        /// configured gives 2, and no match leaves 0.
        /// </summary>
        protected EditPartsParams Create3DPartList(List<PartVO> aParts)
		{
			//find 3d model of selected parts

			ConfiguratorProxy configProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");

			ModelLoaderProxy loaderProxy = (ModelLoaderProxy)Facade.RetrieveProxy("ModelLoaderProxy");

			int aCurrentItem = 0;
			int i = 0;


			foreach (PartVO part in aParts) {

				PartVO configuredPartVO = configProxy.getPartConfigured (part.ID);

                if (configuredPartVO != null && !configuredPartVO.DefaultPart)
                {
					aCurrentItem = i; break;
				} else {
					i++;
				}
			}


			List<GameObject> partsList = loaderProxy.CreatePartsBranchOfPartVO (aParts, false);
			EditPartsParams editPartsParams = new EditPartsParams (aParts, partsList,true,aCurrentItem);

			// Ghosting switches to PARTS_3D only when the loader returned a branch list; the
			// params are returned either way for the caller to check.
			if(partsList!=null)
            {
                SetGhostEffect(GHOST_TYPE.PARTS_3D, null, true);
            }
            
            return editPartsParams;


		}

        /// <summary>
        /// Looks up a camera target by part types (aIsPart) or by category types for the current
        /// model, notifies CameraTargetChange when one is found, and returns it, possibly null, so
        /// the 3D list can copy its layout values.
        /// </summary>
        protected CameraTargetVO ChangeCamera(List<string> aPartTypes, bool aIsPart)
        {
			
            CameraDataProxy cameraDataProxy = (CameraDataProxy)Facade.RetrieveProxy("CameraDataProxy");
            ConfiguratorProxy configProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");

            CameraTargetVO cameraTarget = null;
            string aModelCode = null;

            // Without current model data the lookup runs with a null model code.
            if (configProxy.CurrentModelData != null)
                aModelCode = configProxy.CurrentModelData.Code;

            if (aIsPart){
                cameraTarget = cameraDataProxy.GetTargetByPartType(aPartTypes, aModelCode);
            }else{ //switch between category selection and screen choices (wheels)
                cameraTarget = cameraDataProxy.GetTargetByCategoryPartType(aPartTypes, aModelCode);
            }


            if (cameraTarget != null)
            {
                SendNotification("CameraTargetChange", cameraTarget);
            }else{
                Logger.Log("No camera data of " + (aIsPart ? "partTypes" : "categoryTypes"));
                foreach (string type in aPartTypes)
                {
                    Logger.Log("type: {0}", type);
                }
            }

            return cameraTarget;
        }

        /// <summary>
        /// Checks run in order: COLOR_CHANGE wins, any other list lacking CATEGORY_SELECT gives
        /// CATEGORY, and a null list or one containing CATEGORY_SELECT gives OFF.
        /// </summary>
        protected GHOST_TYPE GetGhostType(List<string> aPartTypes)
        {

            if (aPartTypes != null)
            {
                if (aPartTypes.Contains(PartTypes.COLOR_CHANGE.ToString()))
                    return GHOST_TYPE.COLOR;
            }

            if (aPartTypes != null){
                if(!aPartTypes.Contains(PartTypes.CATEGORY_SELECT.ToString()))
                    return GHOST_TYPE.CATEGORY;
            }

            return GHOST_TYPE.OFF;
        }

        /// <summary>
        /// Picks one representative per type: the first configured non-default part, else the first
        /// model part of that type matched case-insensitively; a type with neither adds nothing, so
        /// the result can be shorter than the input.
        /// </summary>
        protected List<PartVO> GetPartListOfTypes(List<string> aPartTypes)
        {
            ConfiguratorProxy configProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");
            List<PartVO> retList = new List<PartVO>();

            foreach (string type in aPartTypes)
            {
                bool hasFoundConfigured = false;
                List<PartVO> configuredParts = configProxy.getPartsConfiguredByType(type);
                if (configuredParts.Count > 0)
                {
                    foreach (PartVO part in configuredParts)
                    {
                        if (!part.DefaultPart)
                        {
                            retList.Add(part);
                            hasFoundConfigured = true;
                            break;
                        }
                    }
                }



                if (!hasFoundConfigured)
                {
                    foreach (PartVO part in configProxy.CurrentModelData.Parts)
                    {
                        if (part.PartType.ToLower() == type.ToLower())
                        {
                            retList.Add(part);
                            break;
                        }
                    }
                }
            }

            return retList;
        }

        /// <summary>
        /// Returns a list of zero or one part for the given ID.
        /// </summary>
        protected List<PartVO> GetPartListOfPartId(string aPartId)
        {
            ConfiguratorProxy configProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");
            List<PartVO> retList = new List<PartVO>();

            PartVO foundPart = configProxy.CurrentModelData.GetPartOfId(aPartId);
            if (foundPart != null)
                retList.Add(foundPart);

            return retList;
        }

        /// <summary>
        /// Sends GhostingEffectChanged with an ordered list of ghosting entries: a base entry
        /// chosen by aType, then entries for selected, highlight and 3D renderers.
        /// </summary>
        protected void SetGhostEffect(GHOST_TYPE aType, PartTypesParam aPartParams=null, bool aClearRenderers = false)
        {

            //get parts renderer that are one level deeper. for e.g. side level gets the renderers of frame and radiator cover
            ModelLoaderProxy loaderProxy = (ModelLoaderProxy)Facade.RetrieveProxy("ModelLoaderProxy");

            // The no-body GhostingEffectChanged goes out before the loader's renderers are cleared
            // and before the new list is sent at the end.
            if (aClearRenderers)
            {
                SendNotification("GhostingEffectChanged");
                loaderProxy.ClearAllRenderers();
            }

            List<MeshRenderer> defaultRenderers = loaderProxy.GetHighlightsParts();
            List<MeshRenderer> defaultRenderers3D = new List<MeshRenderer>();
            List<MeshRenderer> selectedRenderers = new List<MeshRenderer>();

            List<PartVO> highlightedParts = new List<PartVO>();

            if (aPartParams != null){
                // A PARTS_2D call with a selected part highlights just that part, passing the
                // configured parts of selectedPartType along; any other case highlights one
                // representative per type.
                if (aType == GHOST_TYPE.PARTS_2D && aPartParams.selectedPart != null){
                    ConfiguratorProxy configProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");
                    List<PartVO> configuredParts = configProxy.getPartsConfiguredByType(aPartParams.selectedPartType);

                    highlightedParts = GetPartListOfPartId(aPartParams.selectedPart);
                    selectedRenderers = loaderProxy.GetRenderersOfParts(highlightedParts, configuredParts);
                }else{
                    highlightedParts = GetPartListOfTypes(aPartParams.partTypes);
                    selectedRenderers = loaderProxy.GetRenderersOfParts(highlightedParts, null);
                }
            }

            List<GhostingParams> ghostParams = new List<GhostingParams>();

            switch (aType)
            {
                case GHOST_TYPE.OFF:
                    ghostParams.Add(new GhostingParams(-1f, 0f, 0.3f, false, null, false, GhostingBehavior.EFFECT_TYPE.GLOBAL_GHOST));
					break;
                case GHOST_TYPE.CATEGORY:
                    ghostParams.Add(new GhostingParams(0f, 0.3f, 0.3f, false, null, false, GhostingBehavior.EFFECT_TYPE.GLOBAL_GHOST));
					break;
                case GHOST_TYPE.PARTS_2D:
                    ghostParams.Add(new GhostingParams(-1f, 1f, 0.3f, false, null, false, GhostingBehavior.EFFECT_TYPE.GLOBAL_GHOST));
                    break;
                case GHOST_TYPE.PARTS_3D:
                    ghostParams.Add(new GhostingParams(-1f, 1f, 0.3f, false, null, false, GhostingBehavior.EFFECT_TYPE.GLOBAL_GHOST));
                    // For 3D the highlight renderers move to the 3D list, and both other lists
                    // become one shared empty list, so selected renderers computed above are
                    // dropped and only the base and 3D entries remain.
                    defaultRenderers3D = defaultRenderers;
                    defaultRenderers = selectedRenderers = new List<MeshRenderer>();
                    break; 
            }

            // After the base entry, entries follow in fixed order (selected, highlight, then 3D),
            // each added only when it has renderers.
            if (selectedRenderers.Count > 0)
                ghostParams.Add(new GhostingParams(0f, 1f, 0.5f, false, selectedRenderers, false, GhostingBehavior.EFFECT_TYPE.PART_SELECT));
            if (defaultRenderers.Count > 0)
                ghostParams.Add(new GhostingParams(1f, 0f, 0.5f, false, defaultRenderers, false, GhostingBehavior.EFFECT_TYPE.PART_SELECT));
            if (defaultRenderers3D != null && defaultRenderers3D.Count > 0)
                ghostParams.Add(new GhostingParams(0f, 0f, 1f, false, defaultRenderers3D, false, GhostingBehavior.EFFECT_TYPE.GLOBAL_GHOST));
                
            // For COLOR the switch adds nothing, so the list holds only renderer entries and can
            // be empty.
            SendNotification("GhostingEffectChanged", ghostParams);
        }

    }
}
