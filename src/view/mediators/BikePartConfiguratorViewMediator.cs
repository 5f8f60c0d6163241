/*
 * Drives the part carousel view. It builds the view, wires the behavior's click and selection
 * callbacks to its own handlers, and turns PureMVC notifications into behavior calls. A
 * ConfigEditParts notification resets the carousel, picks optional or replaceable mode and
 * prepares it with the given parts and layout. It then replays the current config so parts already
 * added are marked. User actions flow back as notifications: selection changes announce the part
 * type, and buttons request add, remove, color, done or back. Tutorial close buttons chain to the
 * next unseen tutorial and record each one in the user profile. The mode field and the last
 * selected part ID are shared between these handlers.
 */
using System;
using UnityEngine;
using PureMVC.Interfaces;
using System.Collections;
using System.Collections.Generic;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.view.components;

namespace alsanex.ralleria.view.mediators
{
    /// <summary>
    /// Mediator class for the Part Configurator swipe functionality.
    /// </summary>
    /// <seealso cref="BaseViewMediator"/>
    class BikePartConfiguratorViewMediator : BaseViewMediator
    {
        #region Parameters

        /// <summary>
        /// Name of this Mediator.
        /// </summary>
        public new const string NAME = "BikePartConfiguratorMediator";

        /// <summary>
        /// Editing mode.
        /// </summary>
        BikePartConfiguratorBehavior.EDIT_MODE theMode = BikePartConfiguratorBehavior.EDIT_MODE.EDIT_MODE_REPLACEABLE_PART;

		/// <summary>
        /// Reference to the Part Configurator behavior.
        /// </summary>
        protected BikePartConfiguratorBehavior _behavior;

        /// <summary>
        /// Reference to the background image behavior.
        /// </summary>
        protected BackgroundViewBehavior _bckgBehavior;

        /// <summary>
        /// Currently selected part.
        /// </summary>
        protected string _selectedPartId;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="BikePartConfiguratorViewMediator"/> class.
		/// </summary>
		public BikePartConfiguratorViewMediator() : base (BikePartConfiguratorViewMediator.NAME)
		{
			ComponentName = "BikePartConfiguratorView";
			PrefabPath = "Prefabs/Views/";
		}

        #region Notification Interests

        /// <summary>
        /// List of Observer Notification Interests.
        /// </summary>
        public override IEnumerable<string> ListNotificationInterests
        {
			// The three names are added to the base class's interests, so notifications that reach
			// the default branch below can still be handled by the base mediator.
			get { return new List<string>(base.ListNotificationInterests)
				{
                    "ConfigChanged",
                    "ConfigEditParts",
                    "CameraIgnoreInput"
                };
			}
		}

		/// <summary>
		/// Handles notifications sent to this Observer.
		/// </summary>
		/// <param name="aNotification">Notification sent.</param>
		public override void HandleNotification (INotification aNotification)
		{
			// Each body is cast according to the notification name, so a body of any other type
			// throws InvalidCastException here. Names not matched fall through to the base
			// mediator.
			switch (aNotification.Name) {
                case "ConfigChanged":
                    HandleConfigChanged((ModelConfigVO)aNotification.Body);
                    break;

                case "ConfigEditParts":
                    HandleEditParts((EditPartsParams)aNotification.Body);
                    break;

                case "CameraIgnoreInput":
                    if (_behavior != null)
                    {
                        // The bool body is passed straight through as the disable flag; nothing is
                        // done when the view has not been built yet.
                        _behavior.Disable3DCarousel((bool)aNotification.Body);
                    }
                    break;

                default:
                    base.HandleNotification (aNotification);						
                    break;
			}
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Instantiate the child component of this view class.
		/// </summary>
		protected override void InstantiateComponent ()
		{
			// The base call comes first, and _GameObject is checked afterwards because it can
			// still be null after instantiation.
			base.InstantiateComponent ();

			if (_GameObject != null)
			{
                // Both behaviors are searched for among the view's children, and either may be
                // missing.
                _bckgBehavior = _GameObject.GetComponentInChildren<BackgroundViewBehavior>();
                _behavior = _GameObject.GetComponentInChildren<BikePartConfiguratorBehavior>();

                if (_behavior != null)
                {
                    // These assignments route button presses to OnButtonClick and carousel
                    // movement to OnSelectionChange and OnAnySelectionChanged. Without them the
                    // view shows but sends nothing back.
                    _behavior.OnClick = OnButtonClick;
                    _behavior.onSelectionChange = OnSelectionChange;
                    _behavior.OnAnySelectionChanged = OnAnySelectionChanged;
                }

                // Labels and theme are applied here because any locale or theme update that
                // arrived before the behavior existed returned early on the null check.
                HandleLocaleUpdated();
                HandleThemesUpdated();
			}
		}

        protected override void HandleCloseView()
        {
            if (_behavior != null)
            {
                // Only the behavior component is destroyed, not its GameObject. The field is set
                // to null so the guarded handlers skip it until the view is built again.
                UnityEngine.Object.Destroy(_behavior);
                _behavior = null;
            }

            base.HandleCloseView();
        }

        /// <summary>
        /// Triggers when the active config has changed.
        /// </summary>
        /// <param name="aConfig">New active config.</param>
        private void HandleConfigChanged(ModelConfigVO aConfig)
        {
            // Part IDs are collected without duplicates. For example, parts with IDs A, B, A give
            // the list [A, B].
            List<string> parts = new List<string>();

            // Nothing is sent when the config or its parts are null, the behavior is missing or
            // the view is inactive, so the carousel keeps its previous marks.
            if (aConfig != null && aConfig.Parts != null && _behavior != null && IsActive)
            {
                foreach (PartVO p in aConfig.Parts)
                {
                    if (!parts.Contains(p.ID))
                    {
                        parts.Add(p.ID);
                    }
                }

                _behavior.SetAddedPartsList(parts);
            }
        }

        /// <summary>
        /// Triggers when the user edits a part menu.
        /// </summary>
        /// <param name="aParams">Editable part params.</param>
        protected void HandleEditParts(EditPartsParams aParams)
        {
            if (_behavior != null && IsActive)
            {
                // The carousel is reset before the new category is loaded into it, and only while
                // the view is active.
                _behavior.ResetUI();

                // Mode defaults to optional and becomes replaceable only when the request is
                // flagged as a replacement.
                theMode = BikePartConfiguratorBehavior.EDIT_MODE.EDIT_MODE_OPTIONAL_PART;

                if (aParams.isReplacement)
                {
                    theMode = BikePartConfiguratorBehavior.EDIT_MODE.EDIT_MODE_REPLACEABLE_PART;
                }

                // Clearing the last selected ID makes the next selection event send
                // EditorPartTypeChange, even if it lands on the same part as before.
                _selectedPartId = null;

                // Parts, branch and starting index go to the constructor. Orientation, spacing,
                // swipe area bounds and center offset are copied on afterwards before the data is
                // handed over with the mode.
                BikePartConfiguratorBehavior.BIKE_CONFIGURATOR_DATA edata = new BikePartConfiguratorBehavior.BIKE_CONFIGURATOR_DATA(aParams.parts, aParams.partsBranch, aParams.index);
                edata.orientation = aParams.orientation;
                edata.partSpacing = aParams.spacing;
                edata.swipeAreaMin = aParams.swipeAreaMin;
                edata.swipeAreaMax = aParams.swipeAreaMax;
                edata.centerOffset = aParams.centerOffset;

                _behavior.PrepareUIForPartCategory(edata, theMode);

                // The flag is true only in replaceable mode, the same expression OnSelectionChange
                // passes.
                _behavior.AdvanceNextTutorial(theMode == BikePartConfiguratorBehavior.EDIT_MODE.EDIT_MODE_REPLACEABLE_PART);

                // The current config is replayed after the UI is prepared so parts already on the
                // bike are marked in the new carousel. A missing proxy or config leaves them
                // unmarked.
                ConfiguratorProxy proxy = Facade.RetrieveProxy("ConfiguratorProxy") as ConfiguratorProxy;

                if (proxy != null && proxy.CurrentConfig != null)
                {
                    HandleConfigChanged(proxy.CurrentConfig);
                }
            }
        }

        /// <summary>
        /// A Handler to pass any application state updates.
        /// </summary>
        /// <param name="aState">Updated state.</param>
        protected override void HandleApplicationStateUpdated(AppStateVO aState)
        {
            // The view is shown only in the Configurator state with the PartConfigurator substate.
            ShowView(aState.State == ApplicationState.Configurator && aState.SubState == ApplicationSubState.PartConfigurator);

            // Whenever the view ends up inactive, the carousel is reset so it does not keep the
            // previous category.
            if (_behavior != null && !IsActive)
            {
                _behavior.ResetUI();
            }
        }

		/// <summary>
		/// Handles the locale updated.
		/// </summary>
		protected override void HandleLocaleUpdated ()
		{
			base.HandleLocaleUpdated ();

			if (_behavior == null)
			{
				return;
			}

            LocalizationProxy localeProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;

			// Labels are built only after the localization proxy reports isComplete. Otherwise
			// this returns, and the behavior keeps whatever UI data it had.
			if (localeProxy == null || (localeProxy != null && !localeProxy.isComplete))
			{
				return;
			}

			// Each button entry is a nested table with an id, which OnButtonClick switches on, and
			// usually a label. The back button gets an empty label.
			Hashtable uiData = new Hashtable ();

			uiData ["doneButton"] = new Hashtable ();
            ((Hashtable)uiData["doneButton"])["id"] = "done";
            ((Hashtable)uiData["doneButton"])["label"] = localeProxy.GetText("BTN_OTHER_CATEGORY");

            uiData["backButton"] = new Hashtable();
            ((Hashtable)uiData["backButton"])["id"] = "back";
            ((Hashtable)uiData["backButton"])["label"] = string.Empty;

            uiData["selectButton"] = new Hashtable();
            ((Hashtable)uiData["selectButton"])["id"] = "select";
            ((Hashtable)uiData["selectButton"])["label"] = localeProxy.GetText("BTN_CONFIGURATOR_SELECT");

            uiData["addButton"] = new Hashtable();
            ((Hashtable)uiData["addButton"])["id"] = "add";
            ((Hashtable)uiData["addButton"])["label"] = localeProxy.GetText("BTN_CONFIGURATOR_ADD");

            uiData["removeButton"] = new Hashtable();
            ((Hashtable)uiData["removeButton"])["id"] = "remove";
            ((Hashtable)uiData["removeButton"])["label"] = localeProxy.GetText("BTN_CONFIGURATOR_REMOVE");

            uiData["colorButton"] = new Hashtable();
            ((Hashtable)uiData["colorButton"])["id"] = "color";
            ((Hashtable)uiData["colorButton"])["label"] = localeProxy.GetText("BTN_CONFIGURATOR_COLOR");

            uiData["addOptionalPartsButton"] = new Hashtable();
            ((Hashtable)uiData["addOptionalPartsButton"])["id"] = "add_optional_parts";
            ((Hashtable)uiData["addOptionalPartsButton"])["label"] = localeProxy.GetText("BTN_CONFIGURATOR_ADD_OPTIONAL_PARTS");

            // Tutorial close buttons carry only ids. The digit in each id matches the tutorial
            // index that OnButtonClick passes to SetShowTutorial.
            uiData["tutorialButton_0"] = new Hashtable();
            ((Hashtable)uiData["tutorialButton_0"])["id"] = "close_tutorial_0";

            uiData["tutorialButton_1"] = new Hashtable();
            ((Hashtable)uiData["tutorialButton_1"])["id"] = "close_tutorial_1";

            uiData["tutorialButton_2"] = new Hashtable();
            ((Hashtable)uiData["tutorialButton_2"])["id"] = "close_tutorial_2";

            uiData["tutorialButton_3"] = new Hashtable();
            ((Hashtable)uiData["tutorialButton_3"])["id"] = "close_tutorial_3";

            uiData["tutorialButton_4"] = new Hashtable();
            ((Hashtable)uiData["tutorialButton_4"])["id"] = "close_tutorial_4";

            // Texts are added in index order 0 to 4, and this order must match the indexes used in
            // OnButtonClick. For example, index 2 is the back button tutorial and index 4 the
            // options tutorial.
            uiData["tutorials"] = new ArrayList();
            ((ArrayList)uiData["tutorials"]).Add(localeProxy.GetText("TUTORIAL_3D_CAROUSEL"));
            ((ArrayList)uiData["tutorials"]).Add(localeProxy.GetText("TUTORIAL_2D_CAROUSEL_DONE_BUTTON"));
            ((ArrayList)uiData["tutorials"]).Add(localeProxy.GetText("TUTORIAL_2D_CAROUSEL_BACK_BUTTON"));
            ((ArrayList)uiData["tutorials"]).Add(localeProxy.GetText("TUTORIAL_2D_CAROUSEL"));
            ((ArrayList)uiData["tutorials"]).Add(localeProxy.GetText("TUTORIAL_2D_CAROUSEL_OPTIONS"));

            // The whole table is handed over at once, so every locale change rebuilds all labels.
            _behavior.SetUIData(uiData);
		}

        /// <summary>
        /// A Handler to process any theme updates.
        /// </summary>
        protected override void HandleThemesUpdated()
        {
            base.HandleThemesUpdated();

            if (_behavior == null)
            {
                return;
            }

            // The theme is applied only to the carousel behavior; the background gets no theme
            // call here.
            _behavior.ApplyTheme();
        }

        /// <summary>
        /// A Handler to pass any screen size updates.
        /// </summary>
        protected override void HandleScreenSizeUpdated()
        {
            base.HandleScreenSizeUpdated();

            if (_bckgBehavior != null)
            {
                // Only the background rescales on a screen size change; the carousel behavior gets
                // no call.
                _bckgBehavior.UpdateScale();
            }
        }

		#endregion

		#region Event Handlers

        /// <summary>
        /// Runs for each selection the carousel reports. It first advances the tutorial, then
        /// reports the part type when the selected part has changed.
        /// </summary>
        protected void OnSelectionChange(PartVO aPart, int index)
		{
            if (_behavior != null)
            {
                // In replaceable mode, every selection closes the current tutorial and advances to
                // the next. In optional mode, it closes the current tutorial and advances only
                // when index is not 0.
                if (theMode == BikePartConfiguratorBehavior.EDIT_MODE.EDIT_MODE_REPLACEABLE_PART)
                {
                    _behavior.CloseCurrentTutorial();
                    _behavior.AdvanceNextTutorial(theMode == BikePartConfiguratorBehavior.EDIT_MODE.EDIT_MODE_REPLACEABLE_PART);
                }
                else
                {
                    _behavior.CloseCurrentTutorial();
                    //check if it's the first part selected
                    if (index != 0)
                    {
                        _behavior.AdvanceNextTutorial(theMode == BikePartConfiguratorBehavior.EDIT_MODE.EDIT_MODE_REPLACEABLE_PART);
                    }
                }
            }

            // Repeated events for the same part send nothing. A null part leaves _selectedPartId
            // unchanged but the tutorial step above still runs.
            if(aPart != null && aPart.ID != _selectedPartId)
            {
                _selectedPartId = aPart.ID;

                List<string> partsToUpdate = new List<string>();
			    partsToUpdate.Add(aPart.PartType);

			    // The change carries a one-element type list, the part's type and its ID.
			    this.SendNotification("EditorPartTypeChange", new PartTypesParam(partsToUpdate, aPart.PartType, aPart.ID));
            }
		}

        protected void OnAnySelectionChanged(int index)
        {
            // The sound depends on the behavior's EditMode: optional mode plays the carousel
            // select sound, and any other mode plays the swipe sound.
            if (_behavior.EditMode == BikePartConfiguratorBehavior.EDIT_MODE.EDIT_MODE_OPTIONAL_PART)
            {
                this.SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_CAROUSEL_SELECT"));
            }
            else
            {
                this.SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_SWIPE_PART"));
            }
        }

		/// <summary>
		/// Handler when a button on the view is triggered.
		/// </summary>
		/// <param name="id">ID of the button triggered.</param>
		private void OnButtonClick(string id)
		{
            // The selected part and the profile proxy are fetched for every id, before the switch.
            // The part may be null, which the select, color and add_optional_parts cases check.
            PartVO part = _behavior.GetSelectedPart();
            UserProfileProxy userProxy = Facade.RetrieveProxy("UserProfileProxy") as UserProfileProxy;

			switch (id)
			{
				case "done":
                    if (_behavior != null)
                    {
                        _behavior.CloseCurrentTutorial();
                    }

                    // Because id is "done" in this case, the ternaries resolve to
                    // ConfigRequestAddPartDone in replaceable mode and EditorDoneEditParts
                    // otherwise.
                    if(_behavior.EditMode == BikePartConfiguratorBehavior.EDIT_MODE.EDIT_MODE_REPLACEABLE_PART)
                    {
                        this.SendNotification(id == "back" ? "ConfigRequestAddPartBack" : "ConfigRequestAddPartDone", part);
                    }
                    else
                    {
                        this.SendNotification(id == "back" ? "EditorGoBack" : "EditorDoneEditParts");
                    }

                    // Both done and back play the category-done sound after their request is sent.
                    this.SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_DONE_CATEGORY"));
					break;
                    
                case "back":
                    if (_behavior != null)
                    {
                        _behavior.CloseCurrentTutorial();
                    }

                    // Because id is "back" in this case, the ternaries resolve to
                    // ConfigRequestAddPartBack with the part in replaceable mode and EditorGoBack
                    // otherwise.
                    if (_behavior.EditMode == BikePartConfiguratorBehavior.EDIT_MODE.EDIT_MODE_REPLACEABLE_PART)
                    {
                        this.SendNotification(id == "back" ? "ConfigRequestAddPartBack" : "ConfigRequestAddPartDone", part);
                    }
                    else
                    {
                        this.SendNotification(id == "back" ? "EditorGoBack" : "EditorDoneEditParts");
                    }

                    this.SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_DONE_CATEGORY"));
					break;

                // Closing tutorial 0 shows the back button tutorial (2) the first time and marks
                // it in the profile. If it was already shown, this recurses as if 2 were closed,
                // which moves on to the done button tutorial (1).
                case "close_tutorial_0":
                    if (_behavior != null)
                    {
                        _behavior.SetShowTutorial(0, false);

                        if (userProxy != null)
                        {
                            if (!userProxy.WasTutorialShown("TUTORIAL_2D_CAROUSEL_BACK_BUTTON"))
                            {
                                _behavior.SetShowTutorial(2, true);
                                // The settings are saved right after the flag is set, so the shown
                                // state is stored at once.
                                userProxy.SetTutorialShown("TUTORIAL_2D_CAROUSEL_BACK_BUTTON", true);
                                userProxy.SaveSettings();
                            }
                            else
                            {
                                OnButtonClick("close_tutorial_2");
                            }
                        }
                    }
                    break;
                case "close_tutorial_1":
                    if (_behavior != null)
                    {
                        // Tutorial 1 is the last step of the chain, so closing it starts no other
                        // tutorial.
                        _behavior.SetShowTutorial(1, false);
                    }
                    break;
                // Hides 2, then shows the done button tutorial (1) the first time. Otherwise it
                // recurses into close_tutorial_1, which just hides 1.
                case "close_tutorial_2":
                    if (_behavior != null)
                    {
                        _behavior.SetShowTutorial(2, false);
                    }

                    if (userProxy != null)
                    {
                        if (!userProxy.WasTutorialShown("TUTORIAL_2D_CAROUSEL_DONE_BUTTON"))
                        {
                            _behavior.SetShowTutorial(1, true);
                            userProxy.SetTutorialShown("TUTORIAL_2D_CAROUSEL_DONE_BUTTON", true);
                            userProxy.SaveSettings();
                        }
                        else
                        {
                            OnButtonClick("close_tutorial_1");
                        }
                    }
                    break;
                // Hides 3, then shows the options tutorial (4) only in optional mode and only the
                // first time. Otherwise it falls through to close_tutorial_4. Example with every
                // tutorial seen: 3 → 4 → 2 → 1, each hiding its panel.
                case "close_tutorial_3":
                    if (_behavior != null)
                    {
                        _behavior.SetShowTutorial(3, false);
                    }

                    if (userProxy != null)
                    {
                        if (_behavior.EditMode == BikePartConfiguratorBehavior.EDIT_MODE.EDIT_MODE_OPTIONAL_PART && !userProxy.WasTutorialShown("TUTORIAL_2D_CAROUSEL_OPTIONS"))
                        {
                            _behavior.SetShowTutorial(4, true);
                            userProxy.SetTutorialShown("TUTORIAL_2D_CAROUSEL_OPTIONS", true);
                            userProxy.SaveSettings();
                        }
                        else
                        {
                            OnButtonClick("close_tutorial_4");
                        }
                    }
                    break;
                // Hides 4, then shows the back button tutorial (2) the first time. Otherwise it
                // recurses into close_tutorial_2, continuing toward 1.
                case "close_tutorial_4":
                    if (_behavior != null)
                    {
                        _behavior.SetShowTutorial(4, false);
                    }

                    if (userProxy != null)
                    {
                        if (!userProxy.WasTutorialShown("TUTORIAL_2D_CAROUSEL_BACK_BUTTON"))
                        {
                            _behavior.SetShowTutorial(2, true);
                            userProxy.SetTutorialShown("TUTORIAL_2D_CAROUSEL_BACK_BUTTON", true);
                            userProxy.SaveSettings();
                        }
                        else
                        {
                            OnButtonClick("close_tutorial_2");
                        }
                    }
                    break;

				// Opens the selected part's own type in the editor. The options sound plays even
				// when no part is selected.
				case "select":
                    if (_behavior != null)
                    {
                        _behavior.CloseCurrentTutorial();
                    }

                    this.SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_VIEW_OPTIONS"));

                    if (part != null)
                    {
                        List<string> partsToUpdate = new List<string>();
					    partsToUpdate.Add(part.PartType);

                        // The same one-element type list, type and ID shape as
                        // EditorPartTypeChange, but sent as a confirmed selection.
                        this.SendNotification("EditorPartTypeSelected", new PartTypesParam(partsToUpdate, part.PartType, part.ID));
                    }
					
					break;

                case "add":
                    // Add and remove forward the selected part as it is, including null.
                    this.SendNotification("ConfigRequestAddPart", part);
                    break;

                case "remove":
                    this.SendNotification("ConfigRequestRemovePart", part);
                    break;

                case "color":
                    // The color wheel is opened only when both the part and its scene object
                    // exist, starting from the part's SelectedColorKey.
                    GameObject selectedGameObject = _behavior.GetSelectedGameObject();

                    if(part != null && selectedGameObject != null)
                    {
                         this.SendNotification("ConfigShowColorWheel", new ColorChangeParams(part.SelectedColorKey, part, selectedGameObject));
                    }
                    break;

                case "add_optional_parts":
                    if (part != null)
                    {
                        if (part.Optionals != null)
                        {
                            List<string> partTypes = new List<string>();

                            // The distinct optional part types open in the editor, as a picked
                            // category does.
                            foreach(PartVO optional in part.Optionals)
                            {
                                if (!partTypes.Contains(optional.PartType))
                                {
                                    partTypes.Add(optional.PartType);
                                }
                            }
                            // This constructor takes only the type list, unlike the select case,
                            // which also passes a single type and an ID.
                            this.SendNotification("EditorPartTypeSelected", new PartTypesParam(partTypes));
                        }
                    }
                    break;

                default:
                    break;
			}
		}

		#endregion
	}
}
