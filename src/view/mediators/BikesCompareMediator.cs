/*
 * Runs the side-by-side bike comparison view. A CompareRequest notification stores the two bike
 * configs and the request parameters without drawing anything. When the app enters the
 * CompareBikes default state, CheckSpecsLoaded requests missing specifications one bike at a time,
 * and each specifications load notification re-checks until both bikes have them. PopulateView
 * then fills the bike header, the accessories list and the spec rows. Slide buttons send the
 * stored parameters back with the side to replace, and back returns to the state recorded in them.
 */
using System;
using UnityEngine;
using PureMVC.Interfaces;
using System.Collections;
using System.Collections.Generic;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.view.components;

namespace alsanex.ralleria.view.mediators
{
    /// <summary>
    /// Mediator class for the bikes compare feature functionality.
    /// </summary>
    /// <seealso cref="BaseViewMediator"/>
    class BikesCompareMediator : BaseViewMediator
    {
        #region Parameters

        /// <summary>
        /// Name of this Mediator.
        /// </summary>
        public new const string NAME = "BikesCompareMediator";

        /// <summary>
        /// Reference to the Bikes Compare behavior.
        /// </summary>
        protected BikesCompareBehavior _BikesCompare;

        /// <summary>
        /// Reference to the Specifications List behavior.
        /// </summary>
        protected CompareSpecsBehavior _specificationsList;

        /// <summary>
        /// Reference to the Accessories List behavior.
        /// </summary>
        protected CompareAccessoriesBehavior _accessoriesList;

        /// <summary>
        /// Set by CompareRequest. Both must be non-null before specs are requested or the view is
        /// filled.
        /// </summary>
        private ModelConfigVO leftBike;
        private ModelConfigVO rightBike;
        /// <summary>
        /// Kept so the back and slide buttons can reuse and update the same parameters object.
        /// </summary>
        private CompareParams compareParams;

        #endregion

        /// <summary>
        /// Initializes a new instance of the <see cref="BikesCompareMediator"/> class.
        /// </summary>
        public BikesCompareMediator() : base (BikesCompareMediator.NAME)
        {
            ComponentName = "CompareView";
            PrefabPath = "Prefabs/Views/";
        }

        #region Notification Interests

        /// <summary>
        /// List of Observer Notification Interests.
        /// </summary>
        public override IEnumerable<string> ListNotificationInterests
        {
            get { return new List<string>(base.ListNotificationInterests)
                {
                    "CompareRequest",
                    "ADDITIONAL_DATA_LOADED"
                };
            }
        }

        /// <summary>
        /// Handles notifications sent to this Observer.
        /// </summary>
        /// <param name="aNotification">Notification sent.</param>
        public override void HandleNotification (INotification aNotification)
        {
            switch (aNotification.Name) {
                case "CompareRequest":
                    // Only stores the bikes. The view is filled later, when a state update or a
                    // spec load calls CheckSpecsLoaded.
                    compareParams = (CompareParams) aNotification.Body;
                    leftBike = compareParams.LeftBike;
                    rightBike = compareParams.RightBike;
                    break;

                case "ADDITIONAL_DATA_LOADED":
                    // Only the specifications feed triggers a re-check; other feed types are
                    // ignored.
                    if((FeedTypes)aNotification.Body == FeedTypes.SPECIFICATIONS)
                        CheckSpecsLoaded(true);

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
            base.InstantiateComponent ();

            if (_GameObject != null)
            {
                _BikesCompare = _GameObject.GetComponentInChildren<BikesCompareBehavior>();
                // The view object is deactivated right after it is built.
                _GameObject.SetActive(false);

                if (_BikesCompare != null)
                {
                    _BikesCompare.OnClick = OnClickHandler;

                    Transform scrollViewTransf = null;

                    scrollViewTransf = _GameObject.transform.Find("ScrollView");
                    // Both list behaviors are looked up on the child named ScrollView. If that
                    // child is missing, both stay null and PopulateView skips them.
                    _specificationsList = scrollViewTransf != null ? scrollViewTransf.gameObject.GetComponent<CompareSpecsBehavior>() : null;
                    _accessoriesList = scrollViewTransf != null ? scrollViewTransf.gameObject.GetComponent<CompareAccessoriesBehavior>() : null;
                }

                HandleLocaleUpdated();
                HandleThemesUpdated();
            }
        }

        protected override void HandleCloseView()
        {
            if (_BikesCompare != null)
            {
                // Each behavior is cleared before its component is destroyed. The fields are set
                // to null so later null checks skip them.
                _BikesCompare.Reset();
                UnityEngine.Object.Destroy(_BikesCompare);
                _BikesCompare = null;
            }

            if (_specificationsList != null)
            {
                _specificationsList.ClearSpecifications();
                UnityEngine.Object.Destroy(_specificationsList);
                _specificationsList = null;
            }

            if (_accessoriesList != null)
            {
                _accessoriesList.ClearAccessoriesList();
                UnityEngine.Object.Destroy(_accessoriesList);
                _accessoriesList = null;
            }

            base.HandleCloseView();
        }

        /// <summary>
        /// Handles the locale updated.
        /// </summary>
        protected override void HandleLocaleUpdated ()
        {
            base.HandleLocaleUpdated ();

            if (_BikesCompare == null)
            {
                return;
            }

            LocalizationProxy localeProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;

            // Only a missing proxy stops this. Unlike the configurator view, labels are read
            // without checking that localization has completed.
            if (localeProxy == null)
            {
                return;
            }

            Hashtable uiData = new Hashtable ();

            // Button entries carry only an id, which OnClickHandler matches. title and subTitle
            // are plain strings, while the other labels are nested tables.
            uiData ["backButton"] = new Hashtable ();
            ((Hashtable)uiData["backButton"])["id"] = "back";

            uiData ["leftBikeSlideButton"] = new Hashtable ();
            ((Hashtable)uiData["leftBikeSlideButton"])["id"] = "leftBikeSlideButton";

            uiData ["rightBikeSlideButton"] = new Hashtable ();
            ((Hashtable)uiData["rightBikeSlideButton"])["id"] = "rightBikeSlideButton";

            uiData ["leftBikeSelectButton"] = new Hashtable ();
            ((Hashtable)uiData["leftBikeSelectButton"])["id"] = "leftBikeSelectButton";

            uiData ["rightBikeSelectButton"] = new Hashtable ();
            ((Hashtable)uiData["rightBikeSelectButton"])["id"] = "rightBikeSelectButton";

            uiData ["title"] = localeProxy.GetText("COMPARE_VIEW_TITLE");
            uiData ["subTitle"] = localeProxy.GetText("COMPARE_VIEW_SUBTITLE");

            uiData ["powerLabel"] = new Hashtable ();
            ((Hashtable)uiData["powerLabel"])["label"] = localeProxy.GetText("COMPARE_BIKES_POWER_MEASURE_UNIT");

            uiData ["ccLabel"] = new Hashtable ();
            ((Hashtable)uiData["ccLabel"])["label"] = localeProxy.GetText("COMPARE_BIKES_ENGINE_CC");

            uiData ["accessoriesAdded"] = new Hashtable ();
            ((Hashtable)uiData["accessoriesAdded"])["label"] = localeProxy.GetText("CONFIGURATOR_ACCESSORIES_ADDED_2");

            uiData ["addedAccessories"] = new Hashtable ();
            ((Hashtable)uiData["addedAccessories"])["label"] = localeProxy.GetText("CONFIGURATOR_ACCESSORIES_ADDED_3"); ;

            uiData ["techSpecs"] = new Hashtable ();
            ((Hashtable)uiData["techSpecs"])["label"] = localeProxy.GetText("COMPARE_VIEW_TECHNICAL_SPECIFICATIONS");

            uiData ["disclaimer"] = new Hashtable ();
            ((Hashtable)uiData["disclaimer"])["label"] = localeProxy.GetText("COMPARE_SPECS_DISCLAIMER");

            _BikesCompare.SetUIData(uiData);
        }

        /// <summary>
        /// A Handler to pass any application state updates.
        /// </summary>
        /// <param name="aState">Updated state.</param>
        protected override void HandleApplicationStateUpdated(AppStateVO aState)
        {
            // The view is shown only in CompareBikes with the Default substate. Once active, specs
            // are checked and the view may fill at once.
            ShowView(aState.State == ApplicationState.CompareBikes && aState.SubState == ApplicationSubState.Default);

            if (_BikesCompare != null && IsActive)
                CheckSpecsLoaded();
        }

        protected void CheckSpecsLoaded(bool hasLoaded = false)
        {
	        if (IsActive && leftBike != null && rightBike != null)
	        {
		        ProductDataProxy productDataProxy = (ProductDataProxy)Facade.RetrieveProxy("ProductDataProxy");

		        // At most one feed is requested per call, left bike first. Example with both
		        // missing: the left is requested; its load notification runs this again, and with
		        // left specs now set the right is requested; the next load finds both and
		        // populates.
		        if(leftBike.ModelData.Specs == null)
		        {
			        productDataProxy.LoadFeedData(FeedTypes.SPECIFICATIONS, leftBike.ModelData.Code);
		        }
		        else if(rightBike.ModelData.Specs == null)
		        {
			        productDataProxy.LoadFeedData(FeedTypes.SPECIFICATIONS, rightBike.ModelData.Code);
		        }
		        else
		        {
                    PopulateView();
		        }
	        }
        }

        protected void PopulateView()
        {
            ProductDataProxy proxy = (ProductDataProxy)Facade.RetrieveProxy("ProductDataProxy");
            // Both maximums come from the proxy and are passed to the compare behavior along with
            // the two bikes.
            float maxPower = proxy.GetMaxPower();
            float maxEngineSize = proxy.GetMaxEngineSize();

            if (leftBike != null && rightBike != null)
            {
                _BikesCompare.InitializeBikesCompare(leftBike, rightBike, maxPower, maxEngineSize);
            }

            float optionalSpacing = 0;

            if (_accessoriesList != null && leftBike != null && rightBike != null)
            {
                // The returned spacing is handed to the first spec row. It stays 0 when the
                // accessories behavior is missing.
                optionalSpacing = _accessoriesList.CreateAccessoriesList(leftBike.Parts, rightBike.Parts);

                // no optional parts set, hide header
                if (leftBike.Parts.Count == 0 && rightBike.Parts.Count == 0)
                {
                    _accessoriesList.HideAccessoriesHeader();
                }
                else
                {
                    _accessoriesList.ShowAccessoriesHeader();
                }
            }

            if (_specificationsList != null)
            {
                if (leftBike != null && rightBike != null && leftBike.ModelData.Specs != null && rightBike.ModelData.Specs != null)
                {
                    // Existing rows are cleared first, so populating again after a bike change
                    // does not stack rows.
                    _specificationsList.ClearSpecifications();

                    // Specs are paired by index and labelled with the left bike's description.
                    // Groups are added up to the shorter list, so no index runs past either list.
                        for (int i = 0; i < Math.Min(leftBike.ModelData.Specs.Count, rightBike.ModelData.Specs.Count); i++)
                        {
                            // space between optional accessories only applies to the first specification
                            if (i > 0)
                            {
                                optionalSpacing = 0;
                            }

                            // Example: left has 12 spec groups and right has 10, so rows 0 to 9
                            // are added. Row 0 gets the accessories spacing and the rest get 0.
                            _specificationsList.AddBikeSpecifications(leftBike.ModelData.Specs[i], rightBike.ModelData.Specs[i], leftBike.ModelData.Specs[i].Description, optionalSpacing);
                        }
                }
            }
        }

        /// <summary>
        /// Builds a config around a model, using the model code as the ID and a fixed name. Parts
        /// and other fields keep their defaults.
        /// </summary>
        protected ModelConfigVO CreateModelConfig(ModelVO aModelData)
        {
            ModelConfigVO modelConfigVO = new ModelConfigVO {
                ModelId = aModelData.Code,
                ModelData = aModelData,
                ModelName = "Default bike"
            };

            return modelConfigVO;
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Handler when a button on the view is triggered.
        /// </summary>
        /// <param name="aID">ID of the button triggered.</param>
        protected void OnClickHandler(string aID)
		{
            // The generic button sound plays for every id, including ones the switch ignores.
            PlayGenericButtonSound();

			switch (aID)
			{
                case "back":
                    // Back returns to whatever state the compare request recorded, with the
                    // Default substate.
                    this.SendNotification("ReqApplicationStateChange", new AppStateVO(compareParams.GoBackToState, ApplicationSubState.Default));
                    break;

                case "leftBikeSlideButton":
                    // The left side is marked for replacement, and the current right bike is
                    // written back into the params before they are re-sent; the right slide
                    // mirrors this.
                    compareParams.Side = CompareSides.Left;
                    compareParams.RightBike = rightBike;
                    this.SendNotification("CompareRequestSelectBike", compareParams);
                    // The selection request goes out before the state change to
                    // BikeSelectionCompare.
                    this.SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.CompareBikes, ApplicationSubState.BikeSelectionCompare));
                    break;

                case "rightBikeSlideButton":
                    compareParams.Side = CompareSides.Right;
                    compareParams.LeftBike = leftBike;
                    this.SendNotification("CompareRequestSelectBike", compareParams);
                    this.SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.CompareBikes, ApplicationSubState.BikeSelectionCompare));
                    break;

				default:
					break;
			}
		}

        #endregion
    }
}
