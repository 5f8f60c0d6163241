/*
 * Loads product data from remote feeds through the caching loader proxy, parses the JSON replies
 * into segment, model and part value objects, and answers queries on the result. LoadFeedData()
 * queues the static feeds once and then the segment feed. The segment reply builds the models and
 * queues the categories, logic, licence and accessories feeds, so later callbacks find models
 * through GetModelByCode and parts through CurrentSegment.Parts. Every reply or failure bumps one
 * of two counter pairs: main feeds send PRODUCT_DATA_LOADED and on-demand feeds (accessories,
 * specs, assets) send ADDITIONAL_DATA_LOADED once the pair's counts meet. Colours are resolved
 * through the colour map at parse time.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using PureMVC.Patterns;
using alsanex.ralleria.application;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.utilities;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.parsers;
using Logger = alsanex.ralleria.utilities.logging.Logger;

namespace alsanex.ralleria.model.proxies
{
    /// <summary>
    /// A PureMVC proxy registered under NAME. The notifications it sends are SegmentUpdated,
    /// PRODUCT_DATA_LOADED and ADDITIONAL_DATA_LOADED, and it reaches the loader and the camera and
    /// asset-mapping proxies through the facade.
    /// </summary>
    public class ProductDataProxy : Proxy
    {
        /// <summary>
        /// Hides the base Proxy.NAME with this class's own key; the constructor hands it to the
        /// base, so RetrieveProxy(ProductDataProxy.NAME) returns this instance.
        /// </summary>
        public new const string NAME = "ProductDataProxy";
        //
        List<SegmentVO> _Segments = new List<SegmentVO>();
        /// <summary>
        /// The segment that nearly every callback reads and fills. The segment callback assigns
        /// this field directly, so that assignment sends no SegmentUpdated notification.
        /// </summary>
        SegmentVO _CurrentSegment;
        //
        protected int _feedsToLoad;
        /// <summary>
        /// Paired with _feedsToLoad. Every main-feed callback and onDataLoadingFailed add one here,
        /// and CheckComplete fires once the two are equal and above zero.
        /// </summary>
        protected int _completedFeeds;
        /// <summary>
        /// On-demand feeds get their own counter pair, so their replies end in
        /// ADDITIONAL_DATA_LOADED and never disturb the main PRODUCT_DATA_LOADED count.
        /// </summary>
        protected int _additionalFeedsToLoad;
        protected int _additionalCompletedFeeds;
        //
        string _SegmentId = "sportheritage";
        /// <summary>
        /// One Hashtable per accessory, built by the accessories callback with PartCode, Title,
        /// prices and a colour record. It stays null until a reply yields at least one accessory,
        /// and LoadFeedData() sets it back to null.
        /// </summary>
        protected ArrayList _accessoryData;
        /// <summary>
        /// Keyed by colour id, filled by onColorDataLoaded and read by getColorOfKey. When ids
        /// repeat, the first entry is the one kept.
        /// </summary>
        Dictionary<string, ColorMapVO> _colorMap = new Dictionary<string, ColorMapVO>();
        //
        protected bool _staticFeedsLoaded;
        //
        protected bool _isComplete;
        //
        public List<ModelFilterVO> ModelFilterMap = new List<ModelFilterVO>();
        /// <summary>
        /// onLicenseDataLoaded adds a code here for each licence entry that matched at least one
        /// in-stock model. LoadFeedData() does not touch this list.
        /// </summary>
        public List<string> LicenseCodes = new List<string>();
        //
        public ProductDataProxy() : base(NAME) {
        }
        //
        public bool isComplete {
            // LoadFeedData() sets this to false, and CheckComplete sets it to true once every main
            // feed has replied or failed.
            get { return _isComplete; }
        }
        //
        public bool hasDownloadedAccessoryData
        {
            // True once an accessories reply has produced at least one entry. An empty reply
            // leaves any earlier data, and so this value, as it was.
            get { return _accessoryData != null; }
        }
        //
        protected CachingLoaderProxy _loaderProxy;
        /// <summary>
        /// Looked up once and then cached. It stays null if no CachingLoaderProxy is registered
        /// with the facade.
        /// </summary>
        protected CachingLoaderProxy LoaderProxy
        {
            get {
                if (_loaderProxy == null)
                {
                    _loaderProxy = Facade.RetrieveProxy(CachingLoaderProxy.NAME) as CachingLoaderProxy;
                }
                return _loaderProxy;
            }
        }
        //
        protected MainBehaviour _mainBehavior;
        protected MainBehaviour AppBehavior
        {
            get
            {
                if (_mainBehavior == null)
                {
                    RalleriaApplicationFacade _facade = RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade;
                    _mainBehavior = _facade.AppBehavior;
                }
                return _mainBehavior;
            }
        }
        //=============================
        // Getters and Setters
        //=============================
        public SegmentVO CurrentSegment
        {
            get { return _CurrentSegment; }
            set {
                // Only a new reference is stored and announced. Assigning the segment that is
                // already current sends no SegmentUpdated.
                if (value != _CurrentSegment) {	
					_CurrentSegment = value;
					//
					SendNotification("SegmentUpdated", value);
                }
            }
        }
        //
        public ModelVO GetModelByCode(string aCode, int aYear = 0) {
            // Searches in-stock models first and then out-of-stock ones, and returns the first
            // hit. With aYear non-zero and a model year above 0, it matches
            // ModelDetails.ProductModelCode plus the year. Otherwise it matches Code, which the
            // segment parser fills from ProductModelID when that is present. Example:
            // GetModelByCode("X", 2021) finds a model whose ProductModelCode is "X" and whose year
            // is 2021, while GetModelByCode("X") needs Code == "X". It returns null when there is
            // no segment or no match.
            if (CurrentSegment != null && CurrentSegment.Models != null){
                foreach (ModelVO _model in CurrentSegment.Models) {
                    //
                    if(aYear != 0 && _model.ModelDetails.ProductModelYear > 0) {
                        if ((_model.ModelDetails.ProductModelCode == aCode) && (_model.ModelDetails.ProductModelYear == aYear)) {
                            return _model;
                        }
                    } else {
                        if (_model.Code == aCode) {
                            return _model;
                        }
                    }
                }
            }
            //
            if (CurrentSegment != null && CurrentSegment.OutOfStockModels != null){
                foreach (ModelVO _model in CurrentSegment.OutOfStockModels) {
                    //
                    if(aYear != 0 && _model.ModelDetails.ProductModelYear > 0) {
                        if ((_model.ModelDetails.ProductModelCode == aCode) && (_model.ModelDetails.ProductModelYear == aYear)) {
                            return _model;
                        }
                    } else {
                        if (_model.Code == aCode) {
                            return _model;
                        }
                    }
                }
            }
            //
            return null;
        }
        //
        public List<string> GetPartTypesOfCategory(ModelVO aModel, string aCategory) {
            //
            List<string> _retList = new List<string>();
            //
            if (aModel != null) {
                // Only the part's category is lower-cased, so aCategory must already be lower case
                // to match; MakeModelAccessoryTree passes a lowered value. Types come back in
                // first-seen order.
                foreach (var _item in aModel.Parts) {
                    if (_item.PartCategory.ToLower() == aCategory) {
                        //
                        if (!_retList.Contains(_item.PartType)) {
                            _retList.Add(_item.PartType);
                        }
                    }
                }
            }
            //
            return _retList;
        }
        //
        public float GetMaxPower() {
            // Starts at 0, so a missing segment or an empty list gives 0. Only in-stock models
            // count. Example: powers 45 and 72.5 give 72.5.
            float _outValue = 0f;
            if (CurrentSegment != null && CurrentSegment.Models != null) {
                foreach (var _item in CurrentSegment.Models) {
                    _outValue = Math.Max(_item.Power, _outValue);
                }
            }
            return _outValue;
        }
        //
        public float GetMaxEngineSize() {
			// Works like GetMaxPower, but over EngineSize: in-stock models only, and 0 when there
			// is nothing to compare.
			float _outValue = 0f;
            if (CurrentSegment != null && CurrentSegment.Models != null) {
                foreach (var _item in CurrentSegment.Models) {
                    _outValue = Math.Max(_item.EngineSize, _outValue);
                }
            }
            return _outValue;
        }
        //=========================================
        // Load in the data for a new segment
        //=========================================
		public void LoadFeedData(FeedTypes aType, string aModel = null)
		{
            // Only the ASSETS and SPECIFICATIONS cases use the model. They queue a request only
            // when the model exists and its list is still null, so data already loaded is not
            // fetched again. ACCESSORIES ignores aModel.
            ModelVO _Model = GetModelByCode(aModel);
            // Feeds still pending (the segment's accessories) stay counted, so their late reply
            // neither completes this request early nor leaves it waiting for good.
            _additionalFeedsToLoad -= _additionalCompletedFeeds;
            // Example: 3 additional feeds counted and 2 completed leaves 1 pending with 0
            // completed. A new SPECIFICATIONS request raises the target to 2, and
            // ADDITIONAL_DATA_LOADED fires when both have replied.
            _additionalCompletedFeeds = 0;
            //
            switch (aType) {
                case FeedTypes.ASSETS:
                    if (_Model != null && _Model.Assets == null) {
                        LoaderProxy.AddRequest(new FeedItemVO(aModel, FeedTypes.ASSETS, onModelGalleryDataLoadedAPIv2, onAdditionalDataLoadingFailed));
                        _additionalFeedsToLoad++;
                    }
                    break;
                case FeedTypes.SPECIFICATIONS:
                    if (_Model != null && _Model.Specs == null) {
                        LoaderProxy.AddRequest(new FeedItemVO(aModel, FeedTypes.SPECIFICATIONS, onModelSpecsDataLoaded, onAdditionalDataLoadingFailed));
                        _additionalFeedsToLoad++;
                    }
                    break;
                case FeedTypes.ACCESSORIES:
					// Queued every time it is asked for, even when _accessoryData is already
					// filled.
					LoaderProxy.AddRequest(new FeedItemVO(null, FeedTypes.ACCESSORIES, onAccessoriesDataLoadedAPIv2, onAdditionalDataLoadingFailed));
					_additionalFeedsToLoad++;
                    break;
            }
            //
            if (_additionalFeedsToLoad > 0) {
				// Also true when only an earlier pending request is still counted. In that case
				// StartLoading runs with nothing new queued.
				LoaderProxy.StartLoading();
            }
		}
        //
        public List<ModelVO> GetModels(bool all = false){
            // With all false, this returns the segment's own Models list, so changes to it change
            // the segment. With all true, it returns a new list of in-stock models followed by
            // out-of-stock ones. It returns null when no segment is loaded.
            if(CurrentSegment != null){
                if(!all) {
                    return CurrentSegment.Models;
                } else {
                    var _arrays = new List<ModelVO>();
                    foreach(ModelVO model in CurrentSegment.Models){
                        _arrays.Add(model);
                    }
                    foreach(ModelVO model in CurrentSegment.OutOfStockModels){
                        _arrays.Add(model);
                    }
                    return _arrays;
                }
            }
            return null;
        }
        //
        public void RemoveModels(List<ModelVO> aModels){
            // Needs CurrentSegment to be set. Each model is removed from whichever of the two
            // lists holds it, and models in neither list are skipped. List.Remove drops only the
            // first occurrence.
            foreach(ModelVO _model in aModels){
                if(CurrentSegment.Models.Contains(_model)){
                    CurrentSegment.Models.Remove(_model);
                }
                if(CurrentSegment.OutOfStockModels.Contains(_model)){
                    CurrentSegment.OutOfStockModels.Remove(_model);
                }
            }
        }
        //
        public void LoadFeedData() {
			// Resets only the main-feed state. The additional counters are left to
			// LoadFeedData(FeedTypes, ...) and the segment callback, so pending on-demand replies
			// stay balanced.
			_Segments = new List<SegmentVO>();
            _isComplete = false;
            _feedsToLoad = _completedFeeds = 0;
            _accessoryData = null;

            // _SegmentId is switched only here. Otherwise it keeps its current value, which starts
            // as the field initialiser.
            if (RalleriaApplicationFacade.APP_SEGMENT_NAME == "MT") {
                _SegmentId = "mt";
            }

            // Static feeds go onto the same _feedsToLoad count. On the first load,
            // PRODUCT_DATA_LOADED therefore waits for them as well as for the segment feed.
            LoadStaticData();

			LoaderProxy.AddRequest(new FeedItemVO(_SegmentId, FeedTypes.SEGMENT, onSegmentDataLoadedAPIv2, onDataLoadingFailed));
			// On a first load the target is 6 at this point: five static feeds plus the segment.
			// On later loads it is 1.
			_feedsToLoad++;

			// Started once everything is queued. The segment callback queues more requests and
			// calls StartLoading again.
			LoaderProxy.StartLoading();
        }
        //
        protected void LoadStaticData() {
            // The flag is set when the requests are queued, not when they succeed. So the static
            // feeds are requested once in this proxy's lifetime, whatever their outcome.
            if (_staticFeedsLoaded) return;
			// Cleared before the request, so the filter callback fills a fresh list.
			ModelFilterMap = new List<ModelFilterVO>();

            LoaderProxy.AddRequest(new FeedItemVO("filters", FeedTypes.FILTERS, onModelFilterDataLoaded, onDataLoadingFailed));
			_feedsToLoad++;

            // Cleared before the request. Until its reply arrives, getColorOfKey returns opaque
            // black for every key.
            _colorMap = new Dictionary<string, ColorMapVO>();
			LoaderProxy.AddRequest(new FeedItemVO("colormapping", FeedTypes.COLORMAP, onColorDataLoaded, onDataLoadingFailed));
			_feedsToLoad++;

            // The camera data, photo-target and bike-mapping replies are handed on to other
            // proxies; this class only counts them.
            LoaderProxy.AddRequest(new FeedItemVO("cameradata", FeedTypes.CAMERADATA, onCameraDataLoaded, onDataLoadingFailed));
			_feedsToLoad++;

            LoaderProxy.AddRequest(new FeedItemVO("phototargets", FeedTypes.PHOTOTARGETS, onPhotoTargetsLoaded, onDataLoadingFailed));
			_feedsToLoad++;

			LoaderProxy.AddRequest(new FeedItemVO("bikemapping", FeedTypes.BIKEMAPPING, onBikeMappingLoaded, onDataLoadingFailed));
			_feedsToLoad++;

            _staticFeedsLoaded = true;
        }
        //
        protected void CheckComplete() {
            //
            if (_feedsToLoad > 0 && _feedsToLoad == _completedFeeds) {
                // The > 0 test stops the initial 0 == 0 state from counting as done. The segment
                // callback adds its three follow-up requests before counting itself, so the counts
                // cannot meet early. Example: 6 queued, then the segment reply adds 3 to make 9,
                // and the notification comes only when the ninth reply or failure is counted.
                Logger.Log("Completed all feeds");
                _isComplete = true;
                SendNotification("PRODUCT_DATA_LOADED");
            }
        }
        //
        protected void CheckCompleteAdditional(FeedTypes aType) {
            //
            if (_additionalFeedsToLoad > 0 && _additionalFeedsToLoad == _additionalCompletedFeeds) {
                // aType is the type of the reply that made the counts meet. Other feeds may have
                // finished in the same batch.
                Logger.Log("Completed all additional feeds {0}", aType);
                SendNotification("ADDITIONAL_DATA_LOADED", aType);
            }
        }
        //
        protected void onModelFilterDataLoaded(string aId, FeedTypes aType, object aObj) {
            //
            Hashtable json = (Hashtable)MiniJSON.jsonDecode(aObj.ToString());
            // Expects an object whose "types" array holds entries with button_index (default 0),
            // label (default empty) and a "bikes" list of model codes.
            if(json != null && json.Contains("types")) {
                ArrayList typesList = (ArrayList) json["types"];
                foreach (Hashtable _hash in typesList) {
                    int _ind = 0;
                    string _label = string.Empty;
                    if (_hash.Contains("button_index")) {
                        _ind = Convert.ToInt16(_hash["button_index"]);
                    }
                    if (_hash.Contains("label")) {
                        _label = _hash["label"].ToString();
                    }
                    //
                    ModelFilterVO _filter = new ModelFilterVO();
                    _filter.Index = _ind;
                    _filter.Label = _label;
                    _filter.ModelCodes = new List<string>();
                    //
                    if(_hash.Contains("bikes")) {
                        ArrayList _bikes = (ArrayList)_hash["bikes"];
                        foreach (string _bike in _bikes) {
                            // Drops repeated codes within one filter; the same code may still
                            // appear in several filters.
                            if(!_filter.ModelCodes.Contains(_bike)) {
                                _filter.ModelCodes.Add(_bike);
                            }
                        }
                    }
                    //
                    ModelFilterMap.Add(_filter);
                }
            }
            //
            _completedFeeds++;
            // Counted even when the reply was null or had no "types", so a malformed payload still
            // lets loading finish.
            CheckComplete();
        }
        //
        public int GetFilterIndexOfModel(string aModel) {
            // Returns the Index of the first filter, in list order, that holds the code, or -1
            // when none does. Example: if filters with Index 2 and 5 both list "X", the result is
            // 2.
            foreach (ModelFilterVO _filter in ModelFilterMap) {
                if(_filter.ModelCodes.Contains(aModel)){
                    return _filter.Index;
                }
            }
            return -1;
        }
        //
        protected void onColorDataLoaded(string aId, FeedTypes aType, object aObj) {
            //
            ArrayList json = (ArrayList)MiniJSON.jsonDecode(aObj.ToString());
            //
            if (json != null) {
                // Expects an array of {id, rgb}. Each rgb entry must be boxed as float for the
                // unboxing casts, and at least three entries are needed for a colour to be set.
                foreach (Hashtable _hash in json) {
                    //
                    ColorMapVO _color = new ColorMapVO();
                    _color.ColorKey = (string)_hash["id"];
                    //
                    if(_hash.ContainsKey("rgb")) {
                        ArrayList _colorRGB = (ArrayList)_hash["rgb"];
                        //
                        if (_colorRGB != null && _colorRGB.Count > 2) {
                            // Alpha is always 255. An entry without a usable rgb array is still
                            // added, keeping whatever ColorValue ColorMapVO starts with.
                            _color.ColorValue = new Color32(Convert.ToByte((float)_colorRGB[0]), Convert.ToByte((float)_colorRGB[1]), Convert.ToByte((float)_colorRGB[2]), Convert.ToByte(255));
                        }
                    }
                    //
					if (!_colorMap.ContainsKey(_color.ColorKey)) {
						// The first entry for each id wins, and later duplicates are skipped
						// rather than throwing from Dictionary.Add.
						_colorMap.Add(_color.ColorKey, _color);
					}
                }
            }
            //
            _completedFeeds++;
            CheckComplete();
        }
        //
        protected void onCameraDataLoaded(string aId, FeedTypes aType, object aObject) {
            // The payload is parsed by CameraDataProxy. If that proxy is not registered, the data
            // is dropped but the feed is still counted.
            CameraDataProxy _cProxy = Facade.RetrieveProxy(CameraDataProxy.NAME) as CameraDataProxy;
            if (_cProxy != null) {
                _cProxy.onDataLoaded(aId, aType, aObject);
            }
            _completedFeeds++;
            CheckComplete();
        }
        //
        protected void onPhotoTargetsLoaded(string aId, FeedTypes aType, object aObject) {
            // Photo targets also go to CameraDataProxy, through a separate method; the counting is
            // the same as for camera data.
            CameraDataProxy _cProxy = Facade.RetrieveProxy(CameraDataProxy.NAME) as CameraDataProxy;
            if (_cProxy != null) {
                _cProxy.onPhotoTargetsDataLoaded(aId, aType, aObject);
            }
            //
            _completedFeeds++;
            CheckComplete();
        }
        //
        protected void onBikeMappingLoaded(string aId, FeedTypes aType, object aObject) {
            // Bike-to-asset mapping goes to AssetMappingProxy, with the same drop-but-count rule
            // when that proxy is missing.
            AssetMappingProxy _aProxy = Facade.RetrieveProxy(AssetMappingProxy.NAME) as AssetMappingProxy;
            if (_aProxy != null) {
                _aProxy.onDataLoaded(aId, aType, aObject);
            }
            //
            _completedFeeds++;
            CheckComplete();
        }
        //
        protected void onSegmentDataLoadedAPIv2(string aId, FeedTypes aType, object aObj){
            Hashtable jsonObj = (Hashtable)MiniJSON.jsonDecode(aObj.ToString());

            if (jsonObj != null) {
                // One SegmentVO per reply. Its Key is the id the reply was delivered with, and ID,
                // Title and Headline come from the JSON.
                SegmentVO _segment = new SegmentVO();
                _segment.Key = aId;
                _segment.ID = Convert.ToInt32(jsonObj["ID"]);
                _segment.Title = (string)jsonObj["Title"];
                _segment.Headline = (string)jsonObj["Headline"];

                _Segments.Add(_segment);

                // Set on the field, not through CurrentSegment, so no SegmentUpdated is sent. The
                // follow-up callbacks depend on this being the segment just parsed.
                _CurrentSegment = _segment;

                // The accessories callback fills CurrentSegment.Parts, which the logic callback
                // searches for every part id it lists.
                LoaderProxy.AddRequest(new FeedItemVO(null, FeedTypes.ACCESSORIES, onAccessoriesDataLoadedAPIv2, onAdditionalDataLoadingFailed));
                // This is added on top of whatever LoadFeedData(FeedTypes, ...) left behind; that
                // method keeps a pending one counted.
                _additionalFeedsToLoad++;
                //
                LoaderProxy.AddRequest(new FeedItemVO(null, FeedTypes.CATEGORIES, onCategoriesDataLoadedAPIv2, onDataLoadingFailed));
                // Categories set model.Categories, which addPartLogic uses to give the cloned
                // parts their category and type.
                _feedsToLoad++;
                //
                LoaderProxy.AddRequest(new FeedItemVO(null, FeedTypes.LOGIC, onModelLogicDataLoadedAPIv2, onDataLoadingFailed));
                // The logic reply attaches parts and their required, conflicting, street-legal and
                // optional relations to each model.
                _feedsToLoad++;

                //
                if (jsonObj["Models"] != null) {

                    ArrayList _models = (ArrayList)(jsonObj["Models"]);

                    // A plain count logged at warning level for diagnostics; nothing depends on
                    // it.
                    Logger.LogWarning("model amount: {0}",_models.Count);

                    foreach (Hashtable _modelData in (ArrayList)(jsonObj["Models"])) {
                        // Code prefers ProductModelID, while ModelDetails.ProductModelCode always
                        // keeps ProductModelCode. Example: ID "X-21" with code "X" gives Code
                        // "X-21", so GetModelByCode("X-21") finds it and GetModelByCode("X", year)
                        // matches on "X".
                        string _code = (string)_modelData["ProductModelCode"];
                        if (_modelData.ContainsKey("ProductModelID")) {
                            _code = (string)_modelData["ProductModelID"];
                        }
                        //
                        ModelVO _model = new ModelVO();
                        _model.ID = Convert.ToInt32(_modelData["ID"]);
                        _model.Code = _code;
                        _model.Power = (float) Convert.ToDouble(_modelData["Power"]);
                        _model.EngineSize = (float)Convert.ToDouble(_modelData["EngineSize"]);
                        if(_modelData.ContainsKey("OutOfStock")) {
                            // A present OutOfStock value must be a boxed bool. An absent one means
                            // in stock.
                            _model.OutOfStock = (bool)_modelData["OutOfStock"];
                        }
                        else{
                            _model.OutOfStock = false;
                        }

                        ModelDetailsVO _details = new ModelDetailsVO();
                        _details.ProductModelCode = (string)_modelData["ProductModelCode"];
                        if(_modelData.ContainsKey("ProductModelYear")) {
                            // Set only when the key exists. GetModelByCode uses year matching only
                            // for years above 0.
                            _details.ProductModelYear = Convert.ToInt32(_modelData["ProductModelYear"]);
                        }
                        _details.ProductName = (string)_modelData["ProductName"];
                        _details.ProductNameShort = (string)_modelData["ProductNameShort"];
                        _details.OverviewHeader = (string)_modelData["OverviewHeader"];
                        _details.IntroShort = (string)_modelData["ShortIntro"];
                        _details.ProductStoryHeader = (string)_modelData["ProductStoryHeader"];
                        _details.Disclaimer = (string)_modelData["Disclaimer"];

                        _model.ModelDetails = _details;

                        // Price is optional. When it is present, both currency prices default to 0
                        // if missing, and the description defaults to empty.
                        if(_modelData["Price"] != null) {
                            Hashtable _price = (Hashtable)_modelData["Price"];
                            //
                            ModelPriceDetailsVO _priceDetails= new ModelPriceDetailsVO();
                            _priceDetails.FirstCurrencyPrice = (float)Convert.ToDouble(_price["FirstCurrencyPrice"]);
                            _priceDetails.SecondCurrencyPrice = (float)Convert.ToDouble(_price["SecondCurrencyPrice"]);
                            _priceDetails.Description = _price["ModelDescription"] != null? _price["ModelDescription"].ToString():string.Empty;
                            // 
                            _model.PriceDetails = _priceDetails;
                        }
                        
                        //
                        if(_modelData.ContainsKey("ModelVersions") && _modelData["ModelVersions"]!=null) {
                            // Versions carry their own ABS flag, price and a "Colors" table,
                            // separate from the model-level "colors" table parsed below.
                            ArrayList _mVersions = (ArrayList)_modelData["ModelVersions"];
                            if(_mVersions != null){
                                foreach(Hashtable _ver in _mVersions){
                                    ModelVersionVO _mVersion = new ModelVersionVO();
                                    _mVersion.ID = (string)_ver["ID"];
                                    _mVersion.Name = (string)_ver["Name"];
                                    if(_ver.ContainsKey("IsABS")) {
                                        _mVersion.IsABS = Convert.ToBoolean(_ver["IsABS"]);
                                    }
                                    if (_ver.ContainsKey("Price")) {
                                        _mVersion.Price = (float)Convert.ToDouble(_ver["Price"]);
                                    }

                                    // Colour tables are keyed by a name that is not used; each
                                    // entry's own "id" becomes the colour key.
                                    Hashtable _colors = _ver.ContainsKey("Colors") ? (Hashtable)_ver["Colors"] : null;
                                    if (_colors != null) {
                                        foreach (string _color in _colors.Keys) {
                                            Hashtable _colorData = (Hashtable)_colors[_color];
                                            if (_colorData != null) {
                                                ModelColorDetailsVO _colorDetails = new ModelColorDetailsVO();
                                                _colorDetails.Key = (string)_colorData["id"];
                                                _colorDetails.KeywordId = (string)_colorData["keywordId"];
                                                _colorDetails.Name = (string)_colorData["name"];
                                                // Resolved from _colorMap at parse time. If the
                                                // colour map has not arrived yet, or lacks the id,
                                                // the colour is opaque black.
                                                _colorDetails.ColorValue = getColorOfKey(_colorDetails.Key);
                                                if (_colorData.ContainsKey("price")) {
                                                    _colorDetails.Price = (float)Convert.ToDouble(_colorData["price"]);
                                                }
                                                //
                                                _mVersion.ColorDetails.Add(_colorDetails);
                                            }
                                        }
                                    }
                                    //
                                    _model.ModelVersions.Add(_mVersion);
                                }
                            }
                        }

                        // The model-level table uses lower-case "colors", unlike the versions'
                        // "Colors", and is parsed in the same way.
                        Hashtable _colorsObj = _modelData["colors"] != null ? (Hashtable)_modelData["colors"] : null;
                        if (_colorsObj != null) {
                            foreach (string _color in _colorsObj.Keys) {
                                Hashtable _colors = (Hashtable)_colorsObj[_color];
                                if (_colors != null) {
                                    ModelColorDetailsVO _details1 = new ModelColorDetailsVO();
                                    _details1.Key = (string)_colors["id"];
                                    _details1.KeywordId = (string)_colors["keywordId"];
                                    _details1.Name = (string)_colors["name"];
                                    _details1.ColorValue = getColorOfKey(_details1.Key);
                                    if (_colors.ContainsKey("price")) {
                                        _details1.Price = (float)Convert.ToDouble(_colors["price"]);
                                    }
                                    //
                                    _model.ColorDetails.Add(_details1);
                                }
                            }
                        }

                        //
                        if (_CurrentSegment.Models == null) {
                            _CurrentSegment.Models = new List<ModelVO>();
                        }
                        // Fresh lists for every model. onLicenseDataLoaded appends licence codes
                        // to LicenseCodes later.
                        _model.DefaultPartTypes = new List<string>();
                        _model.LicenseCodes = new List<string>();
                        // Out-of-stock models go to a separate list. GetModelByCode still finds
                        // them, while GetMaxPower, GetMaxEngineSize and licence matching skip
                        // them.
                        if(!_model.OutOfStock) {
                            _CurrentSegment.Models.Add(_model);
                        }
                        else {
                            _CurrentSegment.OutOfStockModels.Add(_model);
                        }
                    }
                }

                // Queued only after the models exist. Its callback matches product codes against
                // Code on in-stock models.
                LoaderProxy.AddRequest(new FeedItemVO("Licenses", FeedTypes.LICENSE, onLicenseDataLoaded, onDataLoadingFailed));
                _feedsToLoad++;

                // Starts the requests queued by this callback.
                LoaderProxy.StartLoading();
            }

            // Counted after the follow-up requests were added to _feedsToLoad. A null or
            // unparsable reply adds none, so loading can finish with no models.
            _completedFeeds++;
            CheckComplete();
        }
        //
        protected void onLicenseDataLoaded(string aId, FeedTypes aType, object aObj) {
            // Expects an array of {Code, Products}. Entries missing either key are skipped.
            ArrayList _licenseData = (ArrayList)MiniJSON.jsonDecode(aObj.ToString());
            //
            if (_licenseData != null) {
                foreach (Hashtable lics in _licenseData) {
                    if (lics.ContainsKey("Code") && lics.Contains("Products")) {
                        string _code = (string)lics["Code"];
                        //
                        bool _added = false;
                        //
                        foreach (string _model in (ArrayList)lics["Products"]) {
                            // Each product code is given to the first in-stock model whose Code
                            // matches. Out-of-stock models are not searched.
                            foreach (ModelVO _modelVo in _CurrentSegment.Models) {
                                if (_modelVo.Code == _model) {
                                    _modelVo.LicenseCodes.Add(_code);
                                    _added = true;
                                    break;
                                }
                            }
                        }

                        // Example: licence "A2" listing products "X" and "Y", where only "X" is in
                        // stock, adds "A2" to model X and once to LicenseCodes. A licence with no
                        // match is not added.
                        if(_added) {
                            LicenseCodes.Add(_code);
                        }
                    }
                }
            }
            //
            _completedFeeds++;
            CheckComplete();
        }
        //
        protected void onModelDetailsDataLoaded(string aId, FeedTypes aType, object aObj) {
            Hashtable jsonObj = (Hashtable)MiniJSON.jsonDecode(aObj.ToString());

            if (jsonObj != null) {
                ModelVO _model = GetModelByCode(aId);
                if( _model != null) {
                    Hashtable _details = (Hashtable)jsonObj["ProductModelDetails"];
                    if (_details != null) {
                        _model.ModelDetails = new ModelDetailsVO();
                        _model.ModelDetails.ProductName = (string)_details["ProductName"];
                        _model.ModelDetails.ProductNameShort = (string)_details["ProductNameShort"];
                        _model.ModelDetails.OverviewHeader = (string)_details["OverviewHeader"];
                        _model.ModelDetails.IntroShort = (string)_details["ShortIntro"];
                        _model.ModelDetails.ProductStoryHeader = (string)_details["ProductStoryHeader"];
                        _model.ModelDetails.Disclaimer = (string)_details["Disclaimer"];
                    }
                }
            }

            _completedFeeds++;
            CheckComplete();
        }
        //
        public string GetAccessoryData(List<string> aProductIds) {
            // Returns a JSON array of accessories in the order of aProductIds, taking the first
            // entry per PartCode. Unmatched ids are skipped, and a repeated id repeats its entry.
            // Example: ids ["p1","zz","p1"] with only p1 known give two copies of p1. The result
            // is null when nothing matched or no data is loaded.
            if(_accessoryData != null){
                ArrayList retArray = new ArrayList();
                //
                foreach (string _id in aProductIds) {
                    foreach (Hashtable acc in _accessoryData) {
                        if((string)acc["PartCode"] == _id) {
                            retArray.Add(acc);
                            break;
                        }
                    }
                }
                //
                if(retArray.Count > 0) {
                    return MiniJSON.jsonEncode(retArray);
                }
            }
            return null;
        }
        //
        protected void onModelSpecsDataLoaded(string aId, FeedTypes aType, object aObj) {
            // Expects an array of spec groups, each with a Description and optional
            // TechSpecsValues of {Label, Values}.
            ArrayList _specsData = (ArrayList)MiniJSON.jsonDecode(aObj.ToString());
            //
            if (_specsData != null) {
                // aId is matched against Code with no year, so the request's model code must equal
                // the Code the segment parser stored.
                ModelVO _model = GetModelByCode(aId);
                if (_model != null) {
                    // Replaced wholesale, so a second reply overwrites earlier specs instead of
                    // appending. LoadFeedData(SPECIFICATIONS) only asks while Specs is null.
                    _model.Specs = new List<ModelSpecsVO>();
                    foreach (Hashtable _data in _specsData) {
                        ModelSpecsVO _vo = new ModelSpecsVO();
                        _vo.Description = (string)_data["Description"];
                        if (_data.ContainsKey("TechSpecsValues")) {
                            _vo.Specs = new List<ModelSpecsItemVO>();
                            //
                            foreach (Hashtable _item in (ArrayList)_data["TechSpecsValues"]) {
                                //
                                ModelSpecsItemVO _sVO = new ModelSpecsItemVO();
                                _sVO.Label = (string)_item["Label"];
                                _sVO.Values = new List<string>();
                                //
                                if (_item.ContainsKey("Values")) {
                                    foreach (string _val in (ArrayList)_item["Values"]) {
                                        _sVO.Values.Add(_val);
                                    }
                                }
                                _vo.Specs.Add(_sVO);
                            }
                        }
                        _model.Specs.Add(_vo);
                    }
                }
            }
            //
            _additionalCompletedFeeds++;
            // Counted on the additional pair even when the reply or the model was missing, so the
            // on-demand request always settles.
            CheckCompleteAdditional(aType);
        }
        //
        protected void onModelGalleryDataLoadedAPIv2(string aId, FeedTypes aType, object aObj) {
            // Expects {assets: {images: [{url}], videos: [{id}]}}, and appends to the model's
            // Assets.
            Hashtable _jsonData = (Hashtable)MiniJSON.jsonDecode(aObj.ToString());
            //
            if (_jsonData != null) {
                ModelVO _model = GetModelByCode(aId);
                if (_model != null){
                    // Created even when the reply has no "assets". The list then is non-null, so
                    // LoadFeedData(ASSETS) will not request this model's assets again.
                    if (_model.Assets == null) {
                        _model.Assets = new List<ModelAssetVO>();
                    }
                    //
                    if (_jsonData.Contains("assets")) {
                        Hashtable _assets = (Hashtable)_jsonData["assets"];
                        //
                        if(_assets.Contains("images")){
                            ArrayList _assetImages = (ArrayList)_assets["images"];
                            foreach (Hashtable _asset in _assetImages) {
                                ModelAssetVO _assetData = new ModelAssetVO();
                                _assetData.AssetType = AssetType.IMAGE;
                                _assetData.URL = (string)_asset["url"];
                                _model.Assets.Add(_assetData);
                            }
                        }
                        //
                        if (_assets.Contains("videos")) {
                            ArrayList _assetVideos = (ArrayList)_assets["videos"];
                            foreach (Hashtable _asset in _assetVideos) {
                                ModelAssetVO _assetData = new ModelAssetVO();
                                _assetData.AssetType = AssetType.VIDEO;
                                // Videos store their "id" in URL, so consumers must tell the two
                                // apart by AssetType.
                                _assetData.URL = (string)_asset["id"];
                                _model.Assets.Add(_assetData);
                            }
                        }
                    }
                    
                }
            }

            //
            _additionalCompletedFeeds++;
            CheckCompleteAdditional(aType);
        }
        //
        protected void onModelConfigDataLoaded(string aId, FeedTypes aType, object aObj) {
            Hashtable _jsonData = (Hashtable)MiniJSON.jsonDecode(aObj.ToString());
            //
            if (_jsonData != null) {
                ModelVO _model = GetModelByCode(aId);
                if (_model != null) {
                    //
                    Hashtable _productInfo = (Hashtable)_jsonData["productInfo"];
                    if(_productInfo != null) {
                        _model.ID = Convert.ToInt32(_productInfo["id"]);
                        _model.Currency = (string)_productInfo["currency"];
                        
                        Hashtable _colorsObj = _productInfo["colors"] != null ? (Hashtable)_productInfo["colors"] : null;
						if (_colorsObj != null) {
							foreach (string _color in _colorsObj.Keys) {
								Hashtable _colors = (Hashtable)_colorsObj[_color];
								if (_colors != null) {
                                    ModelColorDetailsVO _details = new ModelColorDetailsVO();
                                    _details.Key = (string)_colors["id"];
                                    _details.KeywordId = (string)_colors["keywordId"];
                                    _details.Name = (string)_colors["name"];
                                    _details.ColorValue = getColorOfKey(_details.Key);
                                    //
                                    if(_model.ColorDetails == null) {
                                        _model.ColorDetails = new List<ModelColorDetailsVO>();
                                    }
                                    _model.ColorDetails.Add(_details);
								}
							}
						}
                    }
                    
                    Hashtable _mAccessories = (Hashtable)_jsonData["accessories"];
                    if(_mAccessories != null) {
                        foreach (string _category in _mAccessories.Keys) {
                            Hashtable _mOptsCat = (Hashtable)_mAccessories[_category];
                            foreach (string _pType in _mOptsCat.Keys) {
                                Hashtable _mOptsTyp = (Hashtable)_mOptsCat[_pType];
                                foreach (string _pKey in _mOptsTyp.Keys) {
                                    PartVO _pVO = ParsePartVOAPIv2((Hashtable)_mOptsTyp[_pKey],_pKey);
                                    if (_pVO != null) {
                                        if (_model.Parts== null) {
                                            _model.Parts = new List<PartVO>();
                                        }
                                        _model.Parts.Add(_pVO);
                                    }
                                    //
                                }

                            }
                        }

                    }
                }
            }
            //
            _completedFeeds++;
            CheckComplete();
        }
        //
        protected void addPartLogic(ModelVO theModel, PartVO thePartVO)
        {
            //
            if (theModel.Categories != null)
            {
                // model.Categories maps category to type to an array of part ids. Every id match
                // overwrites category and type, so with duplicates the last one in Hashtable
                // enumeration order wins. Without a match, the part keeps the values it was cloned
                // with.
                foreach (string _catKey in theModel.Categories.Keys)
                {
                    var _categoryData = (Hashtable)theModel.Categories[_catKey];

                    foreach (string _typeKey in _categoryData.Keys)
                    {
                        var _products = (ArrayList)_categoryData[_typeKey];
                        //
                        foreach (string _key in _products)
                        {
                            if (_key == thePartVO.ID)
                            {
                                thePartVO.PartCategory = _catKey;
                                thePartVO.PartType = _typeKey;
                                // Type is lower-cased, while category keeps its case;
                                // GetPartTypesOfCategory and MakeModelAccessoryTree lower-case the
                                // category when they compare it.
                                thePartVO.PartType = thePartVO.PartType.ToLower();
                            }
                        }
                    }
                }
            }
        }
        //
        protected void onModelLogicDataLoadedAPIv2(string aId, FeedTypes aType, object aObj) {
            // Top-level keys are model codes and each value maps part ids to their logic. Values
            // that are not objects are skipped.
            Hashtable jsonObj = (Hashtable)MiniJSON.jsonDecode(aObj.ToString());
            //
            if (jsonObj != null){
                //
                foreach (string _key in jsonObj.Keys) {
                    Type _type = jsonObj[_key].GetType();
                    //
                    Hashtable jsonObSub = _type == typeof(Hashtable)? (Hashtable)jsonObj[_key]:null;
                    //
                    if (jsonObSub != null) {
                        ModelVO _model = GetModelByCode(_key);
                        //
                        if (_model == null) {
                            // A model code the segment does not know is only logged, and its logic
                            // is dropped.
                            Logger.LogWarning("onModelLogicDataLoadedAPIv2 Model not found: {0}", _key);
                        }
                        else {
                            if (_model.Parts == null) {
                                _model.Parts = new List<PartVO>();
                            }
                            //
                            if (_model.Categories == null) {
                                // If the categories reply has not set Categories yet, this empty
                                // table leaves addPartLogic with nothing to match.
                                _model.Categories = new Hashtable();
                            }

                            foreach (string partID in jsonObSub.Keys) {
                                // Each listed part must already be in CurrentSegment.Parts, which
                                // the accessories callback fills. An unknown id is skipped, and so
                                // is its whole logic entry.
                                PartVO _segmentPart = CurrentSegment.Parts.Find((PartVO x)=>x.ID ==partID);
                                if(_segmentPart == null){
                                    continue;
                                }
                                // The clone gets this model's category, type and relations and is
                                // what goes into the model's Parts.
                                PartVO _part = (PartVO)_segmentPart.Clone();
                                addPartLogic(_model, _part);

                                var logicObSub = (Hashtable)jsonObSub[partID];
                                // required and optionals are used only when they are JSON objects
                                // keyed by part id, whose values may carry a parent id.
                                Hashtable _required = logicObSub.ContainsKey("required") && logicObSub["required"].GetType() == typeof(Hashtable)? (Hashtable)logicObSub["required"]:null;
                                // Conflicting ids are kept as plain strings and are not checked
                                // against the segment's parts.
                                ArrayList _conflicting = logicObSub.ContainsKey("conflicting")? (ArrayList)logicObSub["conflicting"]:null;
                                ArrayList _streetLegal = logicObSub.ContainsKey("streetLegal")? (ArrayList)logicObSub["streetLegal"]:null;
                                Hashtable _optionals = logicObSub.ContainsKey("optionals") && logicObSub["optionals"].GetType() == typeof(Hashtable)? (Hashtable)logicObSub["optionals"]:null;

                                if (_required != null) {
                                    foreach (string theRequiredKey in _required.Keys) {
                                        var theRequired = (Hashtable)_required[theRequiredKey];
                                        PartVO _part_Req = CurrentSegment.Parts.Find((PartVO x)=>x.ID ==theRequiredKey);
                                        if (_part_Req == null) {
                                            continue;
                                        }

                                        PartVO _part_ReqC = (PartVO)_part_Req.Clone();
                                        addPartLogic(_model, _part_ReqC);

                                        if (theRequired.ContainsKey("parent")) {
                                            // The parent id is set on this model's clone only.
                                            _part_ReqC.ParentID = (string)theRequired["parent"];
                                        }

                                        if (_part.Required == null) {
                                            _part.Required = new List<PartVO>();
                                        }

                                        _part.Required.Add(_part_ReqC);
                                    }
                                }

                                if (_conflicting != null) {
                                    foreach (string theConflictKey in _conflicting) {
                                        if (theConflictKey == null) {
                                            continue;
                                        }                                            

                                        if (_part.Conflicting == null) {
                                            _part.Conflicting = new List<string>();
                                        }
                                        // Stored in the order given, and duplicates are kept.
                                        _part.Conflicting.Add(theConflictKey);
                                    }
                                }
                                    
                                if(_streetLegal != null){
                                    foreach (string theStreetLegalID in _streetLegal) {
                                        if(theStreetLegalID == null){
                                            continue;
                                        }

                                        // Only ids found in the segment's parts are recorded. For
                                        // each one, both the id and a clone are stored, so
                                        // ComponentsToMakeStreetLegal and StreetLegal stay the
                                        // same length.
                                        PartVO _part_StreetLegal = CurrentSegment.Parts.Find((PartVO x)=>x.ID ==theStreetLegalID);
                                        if(_part_StreetLegal == null){
                                            continue;
                                        }
                                        
                                        // Street-legal clones do not go through addPartLogic,
                                        // unlike required and optional clones, so they keep the
                                        // segment part's category and type.
                                        PartVO _part_StreetLegalC = (PartVO)_part_StreetLegal.Clone();

                                        if(_part.ComponentsToMakeStreetLegal == null){
                                            _part.ComponentsToMakeStreetLegal = new List<string>();
                                        }

                                        _part.ComponentsToMakeStreetLegal.Add(theStreetLegalID);

                                        if (_part.StreetLegal == null) {
                                            _part.StreetLegal = new List<PartVO>();
                                        }

                                        _part.StreetLegal.Add(_part_StreetLegalC);
                                    }
                                }

                                // Each optional is cloned, given its parent and added to _part.Optionals.
                                if(_optionals != null){
                                    foreach (string theOptionalsKey in _optionals.Keys) {
                                        Hashtable theOptionals = (Hashtable)_optionals[theOptionalsKey];
                                        PartVO _part_Optionals = CurrentSegment.Parts.Find((PartVO x)=>x.ID == theOptionalsKey);
                                        if(_part_Optionals == null){
                                            continue;
                                        }

                                        PartVO _part_OptionalsC = (PartVO)_part_Optionals.Clone();
                                        // Category and type come from the model's Categories, as
                                        // they do for the main part.
                                        addPartLogic(_model, _part_OptionalsC);

                                        if (theOptionals.ContainsKey("parent")) {
                                            _part_OptionalsC.ParentID = (string)theOptionals["parent"];
                                        }

                                        if (_part.Optionals == null) {
                                            _part.Optionals = new List<PartVO>();
                                        }
                                        _part.Optionals.Add(_part_OptionalsC);
                                    }
                                }
                                //
                                _model.Parts.Add(_part);
                            }
                        }
                    }
                }
            }
            //
            _completedFeeds++;
            // Counted even when nothing was parsed, so a failed logic parse does not stall
            // PRODUCT_DATA_LOADED.
            CheckComplete();
        }

        //
        protected void onCategoriesDataLoadedAPIv2(string aId, FeedTypes aType, object aObj) {
            // Top-level keys are model codes, each with an optional "categories" object used by
            // addPartLogic.
            Hashtable jsonObj = (Hashtable)MiniJSON.jsonDecode(aObj.ToString());
            //
            if (jsonObj != null) {
                //
                foreach (string _key in jsonObj.Keys) {
                    Type _type = jsonObj[_key].GetType();
                    //
                    Hashtable jsonObSub = _type == typeof(Hashtable)? (Hashtable)jsonObj[_key]:null;
                    //
                    if (jsonObSub != null) {
                        // Looked up by Code with no year.
                        ModelVO _model = GetModelByCode(_key);
                        //
                        if (_model != null) {

                            if (_model.Categories == null) {
                                _model.Categories = new Hashtable();
                            }

                            if (jsonObSub.Contains("categories")) {
                                // A "categories" value that is not an object sets Categories to
                                // null, so addPartLogic changes nothing for this model.
                                _model.Categories = (jsonObSub["categories"].GetType() == typeof(Hashtable))?(Hashtable)jsonObSub["categories"]:null;
                            }
                        }
                    }
                }
            }

            _completedFeeds++;
            CheckComplete();
        }
        //
		protected void onAccessoriesDataLoadedAPIv2(string aId, FeedTypes aType, object aObj) {
			// Expects {accessories: {partKey: {...}}}. Each entry becomes both a PartVO in the
			// segment and a Hashtable summary for GetAccessoryData.
			Hashtable json = (Hashtable)MiniJSON.jsonDecode(aObj.ToString());
			//
            var retArray = new ArrayList();
            //
            if (json != null)
            {
                var acc = (Hashtable)json["accessories"];
                //
                if (acc != null)
                {
                    //
                    foreach (string key in acc.Keys)
                    {
                        var theAccessory = (Hashtable)acc[key];
                        // The entry's key becomes the part ID, which the logic feed refers to.
                        PartVO _pVO = ParsePartVOAPIv2(theAccessory, key);

                        if (_pVO == null)
                        {
                            continue;
                        }
                        if (_CurrentSegment.Parts == null)
                        {
                            _CurrentSegment.Parts = new List<PartVO>();
                        }
                        // Appended to the segment's list. Each accessories reply for the same
                        // segment adds its parts again.
                        _CurrentSegment.Parts.Add(_pVO);

                        //Create the accessory
                        var d = new Hashtable();

                        // The colour record takes the key and name of the first non-null colour in
                        // Hashtable enumeration order, and stays empty when there is none.
                        var cols = (Hashtable)theAccessory["colors"];
                        //
                        if (cols != null)
                        {
                            foreach (string k2 in cols.Keys)
                            {
                                var col = (Hashtable)cols[k2];

                                if (col != null)
                                {
                                    d.Add("Key", k2.ToString());
                                    d.Add("Name", col["name"].ToString());
                                    break;
                                }
                            }
                        }
                        //
                        var arr = new Hashtable();
                        // Title, MainImage, FormattedPrice, Disclaimer, Note and price must all be
                        // present, because each value is turned into a string.
                        arr.Add("Title", theAccessory["Title"].ToString());
                        arr.Add("MainImage", theAccessory["MainImage"].ToString());
						arr.Add("PartCode", key);
                        arr.Add("FormattedPrice",theAccessory["FormattedPrice"].ToString());
                        arr.Add("Usps", (ArrayList)theAccessory["Usps"]);
                        arr.Add("Disclaimer", theAccessory["Disclaimer"].ToString());
                        arr.Add("Note", theAccessory["Note"].ToString());
                        // The source key is lower-case "price", stored under "Price" next to the
                        // other capitalised keys.
                        arr.Add("Price", theAccessory["price"].ToString());
                        arr.Add("Colour", d);
                        //
                        retArray.Add(arr);
                    }
                }
            }
            //
            if(retArray.Count > 0) {
				// Replaced only when at least one accessory was parsed, so an empty reply keeps
				// the earlier list.
				_accessoryData = retArray;
			}
			//
            _additionalCompletedFeeds++;
            // Counted on the additional pair whatever the outcome.
            CheckCompleteAdditional(aType);
		}
        //
        public void MakeModelAccessoryTree(ModelVO model){
            
            // Both trees are rebuilt from scratch on each call. A model without Parts ends up with
            // two empty trees.
            model.PartsTree = new Dictionary<string, ModelVO.PartListVO>();
            model.CategoryTree = new Dictionary<string, ModelVO.CategoryListVO>();

            if (model.Parts == null) {
                return;
            }

            Logger.LogWarning("MakeModelAccessoryTree: {0} - part count: {1}",model.Code, model.Parts.Count);

            // Every part goes into PartsTree under its lower-cased type. Parts with an empty
            // category go into no CategoryTree entry.
            foreach(PartVO part in model.Parts){
                //
                string _partTy = part.PartType.ToLower();
                if(!model.PartsTree.ContainsKey(_partTy)){
                    model.PartsTree.Add(_partTy, new ModelVO.PartListVO());
                }
                model.PartsTree[_partTy].parts.Add(part);

				string _partCa = part.PartCategory.ToLower();
				if(_partCa == string.Empty){
					continue;
				}
				//
                if(!model.CategoryTree.ContainsKey(_partCa)){
                    model.CategoryTree.Add(_partCa, new ModelVO.CategoryListVO());
                }
                // Recomputed for every part of a category. The last pass, after all parts are
                // seen, leaves the final values.
                model.CategoryTree[_partCa].partCount = model.GetPartCountOfCategory(_partCa);
                // Passes the lower-cased category, which GetPartTypesOfCategory needs to match.
                model.CategoryTree[_partCa].partTypes = GetPartTypesOfCategory(model, _partCa);
            }
        }
        //

        protected PartVO ParsePartVOAPIv2(Hashtable aPart, string thePartKey = null) {
            //
            if (aPart != null) {
                //
                PartVO _pVO = new PartVO();
                //
                _pVO.ID = thePartKey;
                // 0 when componentId is missing or an empty string; otherwise converted to int.
                _pVO.ComponentID = aPart["componentId"] != null && aPart["componentId"].ToString()!=string.Empty? Convert.ToInt32(aPart["componentId"]):0;
                _pVO.ParentID = (string)aPart["parent"];
                _pVO.Name = (string)aPart["Title"];
                _pVO.Description = (string)aPart["description"];
                // price must be boxed as a float for this unboxing cast, and so must each colour's
                // price.
                _pVO.Price = (float)aPart["price"];
                //
                Hashtable _colorsObj = aPart["colors"] != null ? (Hashtable)aPart["colors"] : null;
				if (_colorsObj != null) {
					foreach (string _color in _colorsObj.Keys) {
						Hashtable _colors = (Hashtable)_colorsObj[_color];
						if (_colors != null) {
                            PartColorDetailsVO _details = new PartColorDetailsVO();
                            // Part colours take their key from the table key, unlike model
                            // colours, which read "id" from the entry.
                            _details.Key = _color;
                            _details.KeywordId = Convert.ToInt32(_colors["keywordId"]);
                            _details.Name = (string)_colors["name"];
                            _details.Image = (string)_colors["image"];
                            _details.VariationPartCode = (string)_colors["variationPartcode"];
                            _details.VariationPrice = (float)_colors["price"];
                            _details.IsMainVariation = Convert.ToBoolean(_colors["mainVariation"]);
                            // Resolved from the colour map as it stands when the part is parsed.
                            _details.ColorValue = getColorOfKey(_details.Key);
                            //
							if (_pVO.Colors == null) {
                                _pVO.Colors = new List<PartColorDetailsVO>();
							}
							_pVO.Colors.Add(_details);
						}
                    }
                }
                return _pVO;
			}
			// A null entry gives null, which callers skip.
			return null;
		}
        //
        protected Color32 getColorOfKey(string aKey) {
            // Dictionary lookup by colour id. Example: a key present with rgb 200, 0, 0 returns
            // that red.
            if (_colorMap.ContainsKey(aKey)) {
                return (Color32)_colorMap[aKey].ColorValue;
            }
            // Unknown keys give opaque black (0, 0, 0, 255).
            return new Color32(Convert.ToByte(0),Convert.ToByte(0),Convert.ToByte(0),Convert.ToByte(255));
        }
        //

        #region Failed Requests
        protected void onResourceDataLoadingFailed(string aMessage) {
            Logger.LogWarning(aMessage);
        }
        //
        protected void onDataLoadingFailed(string aMessage, FeedTypes aType) {
            // A failed main feed counts as completed, so PRODUCT_DATA_LOADED still fires, without
            // that feed's data.
            Logger.LogWarning(aMessage);

            _completedFeeds++;
            CheckComplete();
        }
        //
        protected void onAdditionalDataLoadingFailed(string aMessage, FeedTypes aType) {
            Logger.LogWarning(aMessage);

            // A failed on-demand feed settles the additional pair in the same way, and
            // ADDITIONAL_DATA_LOADED carries the failing type.
            _additionalCompletedFeeds++;
            CheckCompleteAdditional(aType);
        }
        #endregion
    }
}
