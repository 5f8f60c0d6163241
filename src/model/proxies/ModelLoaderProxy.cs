/*
 * Builds and edits one bike as a tree of scene objects, driven by the asset mapping returned by
 * the AssetMappingProxy. LoadDefaultModel must succeed first: it instantiates the model, indexes
 * its children by name in _currentBikeList, and fills in the mapping's default parts and default
 * color. SetModelColor, AddParts, RemoveParts and CheckDependencies then add or destroy entries in
 * that index, and CheckDependencies resolves ShowIf, HideIf and Replaces rules. For previews, the
 * branch methods move or clone bike parts into a temporary child object and can hide others.
 * ClearTempBranches puts them back and must run before the next preview.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using PureMVC.Patterns;

using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities;
using alsanex.ralleria.utilities.logging;
using Object = UnityEngine.Object;


namespace alsanex.ralleria.model.proxies
{
    /// <summary>
    /// A PureMVC proxy that owns the loaded bike instance and its part index, so one shared
    /// instance serves every mediator and command that looks it up by NAME.
    /// </summary>
    public class ModelLoaderProxy : Proxy
    {

        /// <summary>
        /// Hides the base Proxy NAME, so the facade registers and retrieves this proxy under this
        /// key.
        /// </summary>
        public new const string NAME = "ModelLoaderProxy";
        /// <summary>
        /// Resources-relative folder for materials: getMaterial tries it alone first, then prefixed
        /// with the bike's AssetPath.
        /// </summary>
        private const string MATERIAL_PATH = "Materials/";
        /// <summary>
        /// Fallback Resources folder that getPrefab searches when a prefab is not found under the
        /// bike-specific path.
        /// </summary>
        private const string COMMON_PARTS_PATH = "Prefabs/Models/CommonParts/";

        public GameObject CurrentBike
        {
            get { return _currentBike; }
        }

        public AssetMapVO CurrentBikeMapping
        {
            get { return _currentBikeMappingVO; }
        }

        public string CurrentBikeModel
        {
            get { return _currentBikeModel; }
        }

        public string CurrentBikeColor
        {
            get { return _currentBikeColor; }
        }

        /// <summary>
        /// Returns the live list, not a copy. GetRenderersOfParts fills it and ClearTempBranches
        /// empties it, so callers see later changes.
        /// </summary>
        public List<PART_RENDERER> PartRenderers
        {
            get { return _tempRenderers; }
        }


        /// <summary>
        /// Holder object named "temp", created lazily under the bike by AddPrefabToBranch and
        /// destroyed by ClearTempBranches; null means no preview branch exists.
        /// </summary>
        private GameObject _tempPartBranch;

        /// <summary>
        /// Root of the current bike, or null until LoadDefaultModel succeeds. AddAsset parents
        /// parts to it and reads it without a null check.
        /// </summary>
        private GameObject _currentBike;
        private AssetMapVO _currentBikeMappingVO;

        /// <summary>
        /// Instantiated materials keyed by material id only. The cache survives bike changes, so an
        /// id always resolves to the instance first loaded for it.
        /// </summary>
        private Dictionary<string, Material> _materialCache	= new Dictionary<string, Material>();

        /// <summary>
        /// Prefab name to instance for every part on the bike. AddAsset renames each instance to
        /// its key, so names and keys stay in step. An entry may hold a destroyed object, which
        /// compares equal to null, and several methods check for that.
        /// </summary>
        private Dictionary<string, GameObject> _currentBikeList = new Dictionary<string, GameObject>();
        /// <summary>
        /// Objects currently moved or cloned into the temp branch, each with its parent from before
        /// the move, so ClearTempBranches can return bike parts.
        /// </summary>
        private List<TMP_PART> _tempList = new List<TMP_PART>();
        /// <summary>
        /// Renderers found by GetRenderersOfParts, each tagged with the PartVO's part type.
        /// </summary>
        private List<PART_RENDERER> _tempRenderers = new List<PART_RENDERER>();
        /// <summary>
        /// Bike parts deactivated by GetRenderersOfParts; ClearTempBranches reactivates them and
        /// empties the list.
        /// </summary>
        private List<GameObject> _tempDefaultPartList = new List<GameObject>();

        private string _currentBikeModel = string.Empty;
        /// <summary>
        /// Set to null by LoadDefaultModel, so the following SetModelColor call always sees a
        /// changed color and applies it.
        /// </summary>
        private string _currentBikeColor = string.Empty;

        /// <summary>
        /// Pairs an object in the temp branch with the transform it had as parent before being
        /// moved there; a clone records a null parent.
        /// </summary>
        protected class TMP_PART
        {
            public GameObject part;
            public Transform parent;

            public TMP_PART(GameObject aPart, Transform aParent)
            {
                part = aPart;
                parent = aParent;
            }
        }

        /// <summary>
        /// Public pairing of a mesh renderer with the part type of the PartVO it was found for,
        /// exposed through PartRenderers.
        /// </summary>
        public class PART_RENDERER
        {
            public MeshRenderer renderer;
            public string partType;

            public PART_RENDERER(MeshRenderer aRenderer, string aPartType)
            {
                renderer = aRenderer;
                partType = aPartType;
            }
        }


        public ModelLoaderProxy() : base (NAME)
        {
        }

        public override void OnRegister()
        {
        }

        /// <summary>
        /// Returns the existing bike unchanged when aModel is already loaded and aOverride is
        /// false. Otherwise the load destroys every indexed part and the old root, then rebuilds.
        /// It returns null, keeping the old bike, when the mapping or prefab is missing.
        /// </summary>
        public GameObject LoadDefaultModel(string aModel, bool aOverride = true)
        {

            if (aModel != _currentBikeModel || aOverride)
            {

                // Depends on a proxy registered as "AssetMappingProxy"; if that lookup returned
                // null, the next line would throw.
                AssetMappingProxy amProxy = Facade.RetrieveProxy("AssetMappingProxy") as AssetMappingProxy;
                AssetMapVO mappingVO = amProxy.getAssetMapOfId(aModel);

                if (mappingVO == null)
                {
                    Logger.Log("Unknown model or mapping not configured: {0}", aModel);
                    return null;
                }

                // No asset path is passed, so mappingVO.Prefab must hold the full Resources path;
                // getPrefab falls back to the common parts folder.
                GameObject newModel = getPrefab(mappingVO.Prefab);

                if (newModel != null)
                {

                    // Parts are destroyed before the old root. Entries already destroyed compare
                    // equal to null and are skipped.
                    foreach (GameObject part in _currentBikeList.Values)
                    {
                        if (part != null)
                        {
                            Object.Destroy(part);
                        }
                    }

                    if (_currentBike != null)
                    {
                        Object.Destroy(_currentBike);
                    }

                    _currentBike = newModel;

                }
                else
                {
                    Logger.Log("Model prefab not found: {0}", mappingVO.Prefab);
                    return null;
                }

                // read current list of parts for added prefabs
                _currentBikeList = new Dictionary<string, GameObject>();
                // Only direct children of the new model are indexed. With duplicate child names,
                // the first child wins and later ones are not tracked.
                foreach (Transform child in _currentBike.transform)
                {
                    if (!_currentBikeList.ContainsKey(child.name))
                    {
                        _currentBikeList.Add(child.name, child.gameObject);
                    }
                }

                _currentBikeMappingVO = mappingVO;
                _currentBikeModel = aModel;
                // Cleared after the mapping is stored, so SetModelColor below treats its argument
                // as new. With no current color, nothing is hidden as an old-color part.
                _currentBikeColor = null;
                bool checkVisibility = false;

                foreach(AssetPartVO part in mappingVO.ConfigParts)
                {
                    if (part.IsDefault)
                    {
                        // Defaults tied to a model color are skipped here; SetModelColor adds the
                        // ones for the default color.
                        if (part.ModelColor == null || part.ModelColor == string.Empty)
                        {
                            AddAsset(part.Prefab, part.Parent);
                        }
                    }

                    // Only a null test. An empty ShowIf or HideIf string still triggers the
                    // dependency pass.
                    if (part.ShowIf != null || part.HideIf != null)
                    {
                        checkVisibility = true;
                    }
                }

                // Runs before CheckDependencies, because that pass skips parts whose model color
                // differs from _currentBikeColor.
                SetModelColor(mappingVO.DefaultColor);

                // Passes an empty list, so only default parts count as configured during this
                // first resolution.
                if (checkVisibility)
                {
                    CheckDependencies(new List<PartVO>());
                }
            }

            return _currentBike;
        }

        /// <summary>
        /// Does nothing when the color is unchanged, and cancels when no config part names aColor
        /// as its ModelColor. aAllParts lets configured, non-default parts of the old color be
        /// hidden and those of the new color be shown. Without it, only default parts switch.
        /// </summary>
        public void SetModelColor(string aColor, List<PartVO> aAllParts = null)
        {
            if (aColor != _currentBikeColor)
            {
                Logger.Log("SetModelColor: {0}", aColor);
                bool colorExists = false;

                foreach (AssetPartVO part in _currentBikeMappingVO.ConfigParts)
                {
                    if (part.ModelColor != null && part.ModelColor == aColor)
                    {
                        colorExists = true;
                        break;
                    }
                }

                if (!colorExists)
                {
                    Logger.Log("Model color: {0} not found in bike mapping; canceling color change.", aColor);
                    return;
                }

                List<AssetPartVO> showParts = new List<AssetPartVO>();
                List<string> hideParts = new List<string>();

                foreach (AssetPartVO part in _currentBikeMappingVO.ConfigParts)
                {

                    if (part.ModelColor != null)
                    {

                        // The hideParts.Contains test keeps each prefab in the list once, even
                        // when several config entries share it.
                        if (part.ModelColor == _currentBikeColor && !hideParts.Contains(part.Prefab))
                        {

                            // IsConfigured returns false for a null list, so the explicit null
                            // test only guards the same result.
                            if (part.IsDefault || (aAllParts != null && IsConfigured(aAllParts, part.ID)))
                            {
                                hideParts.Add(part.Prefab);
                            }

                        }

                        if (part.ModelColor == aColor)
                        {

                            // Example: with aAllParts null, only IsDefault entries for aColor are
                            // shown.
                            if (part.IsDefault || IsConfigured(aAllParts, part.ID))
                            {
                                showParts.Add(part);
                            }
                        }

                    }

                    // Recolors every tinted part that is on the bike, whether or not it is tied to
                    // a model color.
                    if (part.Colors != null && _currentBikeList.ContainsKey(part.Prefab))
                    {
                        ColorizePart(part, _currentBikeList[part.Prefab], aColor);
                    }
                }

                // A prefab used by both the old and the new color is taken off the hide list.
                // AddAsset then re-parents the existing instance instead of reloading it. Example:
                // old "red" and new "blue" both list "tank", so "tank" stays.
                foreach (AssetPartVO part in showParts)
                {
                    if (hideParts.Contains(part.Prefab))
                    {
                        hideParts.Remove(part.Prefab);
                    }
                    AddAsset(part.Prefab, part.Parent);
                }

                // Hides run after shows, so the prefabs removed are only those of the old color
                // that the new color does not reuse.
                foreach (string part in hideParts)
                {
                    RemoveAsset(part);
                }

                // Stored only after the swap, because the loop above compares old-color entries
                // against the previous value.
                _currentBikeColor = aColor;
            }
        }

        /// <summary>
        /// Applies a color to one part object in one of two ways. If the PartVO maps the color to a
        /// variation and the asset part has no Colors, it copies materials from the variant's
        /// prefab and returns. Otherwise it swaps color-specific prefabs, unless aSkipPrefabs is
        /// true, and then calls ColorizePart.
        /// </summary>
        protected void SetPartColor(GameObject aPartObject, AssetPartVO aAssetPartVO, PartVO aPartVO, string aColorKey, bool aSkipPrefabs = false)
        {
            Logger.Log("SetPartColor: {0} - {1} - {2} - {3}", aColorKey, aAssetPartVO.ID, aAssetPartVO.Prefab, aSkipPrefabs);

            if (aPartObject != null && aColorKey != null)
            {

                // The variation code is matched against config part IDs below, not prefab names.
                string variant = aPartVO.GetVariationCodeOfColor(aColorKey);

                // Entries with their own Colors list never take the variation path, even when a
                // variation exists.
                if (variant != null && aAssetPartVO.Colors == null)
                {
                    // part has variations loaded of current part
                    Logger.Log("Set Part Variation Color: {0} - {1} - {2}", aColorKey, aPartVO.ID, variant);

                    foreach (AssetPartVO assetPart in _currentBikeMappingVO.ConfigParts)
                    {
                        if (assetPart.ID != null && assetPart.ID == variant && aPartObject != null)
                        {
                            Logger.Log("Found variant prefab: {0}", assetPart.Prefab);

                            // create new branch
                            GameObject assetPrefab = getPrefab(assetPart.Prefab, CurrentBikeMapping.AssetPath);
                            // getPrefab instantiates a scene copy of the variant only so its
                            // materials can be read. The copy is destroyed before returning.
                            if (assetPrefab != null)
                            {
                                // set material
                                if (aPartObject.renderer && aPartObject.renderer.materials != null && assetPrefab.renderer && assetPrefab.renderer.materials != null)
                                {
                                    // Only direct children are matched, by exact name, against the
                                    // variant's direct children. Deeper renderers keep their
                                    // materials.
                                    aPartObject.renderer.materials = assetPrefab.renderer.materials;
                                }

                                foreach (Transform child in aPartObject.transform)
                                {
                                    if (child.renderer != null && child.renderer.materials != null)
                                    {
                                        Material[] materials = child.renderer.materials;

                                        // Assumes each same-named child in the variant has a
                                        // renderer, since its materials are read without a null
                                        // test.
                                        foreach (Transform materialGameObject in assetPrefab.transform)
                                        {
                                            if (child.name == materialGameObject.name)
                                            {
                                                Material[] newMats = materialGameObject.renderer.materials;
                                                child.renderer.materials = newMats;
                                            }
                                        }
                                    }
                                }

                                // Returns right after the first variant that loads, so
                                // ColorizePart is not called on this path. If no variant loads,
                                // the code falls through to the Colors handling.
                                Object.Destroy(assetPrefab);
                                return;
                            }
                        }
                    }
                }

                // part has different model color material which is a different prefab; swap out...
                if (aAssetPartVO.Colors != null)
                {
                    // Each Colors entry that carries a Prefab is shown only for its own key.
                    // Example: keys "red" and "blue" with prefabs A and B, and aColorKey "blue",
                    // add B and remove A.
                    foreach (AssetMaterialVO materialVO in aAssetPartVO.Colors)
                    {
                        // Preview calls pass aSkipPrefabs true, so a preview cannot add or remove
                        // these color prefabs on the bike.
                        if (materialVO.Prefab != null && !aSkipPrefabs)
                        {
                            if (materialVO.ColorKey == aColorKey)
                            {
                                AddAsset(materialVO.Prefab);
                            }
                            else
                            {
                                RemoveAsset(materialVO.Prefab);
                            }
                        }
                    }
                }

                // Runs even when the part has no Colors; ColorizePart then does nothing.
                ColorizePart(aAssetPartVO, aPartObject, aColorKey);
            }
        }


        /// <summary>
        /// Uses only the first config part whose ID matches exactly, with case, and needs a loaded
        /// mapping.
        /// </summary>
        public void SetPartPreviewColor(string aColor, PartVO aPart, GameObject aObject)
        {
            foreach (AssetPartVO assetPart in _currentBikeMappingVO.ConfigParts)
            {
                if (assetPart.ID != null && assetPart.ID == aPart.ID)
                {
                    SetPartColor(aObject, assetPart, aPart, aColor);
                    break;
                }
            }
        }



        /// <summary>
        /// Adds each selected part's non-default assets, matched by ID ignoring case, and then
        /// reapplies the part's saved color. A PartVO with a null ID throws at the ToLower call.
        /// </summary>
        public void AddParts(List<PartVO> aParts)
        {
            foreach (PartVO part in aParts)
            {

                foreach (AssetPartVO assetPart in CurrentBikeMapping.ConfigParts)
                {

                    if (assetPart.ID != null && assetPart.ID.ToLower() == part.ID.ToLower() && !assetPart.IsDefault)
                    {
                        // Parts with a ShowIf condition are left out here; CheckDependencies adds
                        // them once their condition holds.
                        if(assetPart.ShowIf != null && assetPart.ShowIf != string.Empty)
                        {
                            continue;
                        }

                        // Assets for another model color are skipped, so only those matching the
                        // current color appear. An empty ModelColor also differs from a set
                        // current color and is skipped.
                        if(assetPart.ModelColor != null && assetPart.ModelColor != CurrentBikeColor)
                        {
                            continue;
                        }

                        GameObject assetObject = AddAsset(assetPart.Prefab, assetPart.Parent);

                        // Set last saved color
                        if (assetObject != null)
                        {
                            // The freshly added object gets the PartVO's SelectedColorKey. A null
                            // key makes SetPartColor do nothing.
                            SetPartColor(assetObject, assetPart, part, part.SelectedColorKey);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every config prefab whose ID matches one of the parts, ignoring case, and
        /// defaults are included. Missing prefabs are only logged by RemoveAsset.
        /// </summary>
        public void RemoveParts(List<PartVO> aParts)
        {
            foreach (PartVO part in aParts)
            {

                foreach (AssetPartVO assetPart in CurrentBikeMapping.ConfigParts)
                {

                    if (assetPart.ID != null && assetPart.ID.ToLower() == part.ID.ToLower())
                    {
                         RemoveAsset(assetPart.Prefab);
                    }
                }
            }
        }


        /********** Start of Dependant Prefabs ***********/

        protected List<AssetPartVO> GetDependingAssetsOfPart(PartVO aPart)
        {
            // Collects config parts that share the part's ID, ignoring case, and have a non-empty
            // ShowIf. These assets appear only when another prefab is present.
            List<AssetPartVO> retVal = new List<AssetPartVO>();

            foreach (AssetPartVO assetPart in CurrentBikeMapping.ConfigParts)
            {

                if (assetPart.ShowIf == null || assetPart.ShowIf == string.Empty)
                {
                    continue;
                }


                if (assetPart.ID != null && assetPart.ID.ToLower() == aPart.ID.ToLower())
                {
                    retVal.Add(assetPart);
                }

            }

            return retVal;
        }

        /// <summary>
        /// Collects conditional config parts (non-empty ShowIf or HideIf) whose prefab is on the
        /// bike and which are default or configured. The same entry can appear more than once;
        /// CheckDependencies removes duplicates.
        /// </summary>
        protected List<AssetPartVO> GetDependingAssetsOnBike(List<PartVO> aAllParts)
        {
            List<AssetPartVO> retVal = new List<AssetPartVO>();

            foreach (string prefab in _currentBikeList.Keys)
            {

                foreach (AssetPartVO assetPart in CurrentBikeMapping.ConfigParts)
                {

                    if (assetPart.Prefab == prefab)
                    {

                        if ((assetPart.ShowIf != null && assetPart.ShowIf != string.Empty) || (assetPart.HideIf != null && assetPart.HideIf != string.Empty))
                        {

                            if(assetPart.IsDefault)
                            {
                                retVal.Add(assetPart);
                            }
                            else if (IsConfigured(aAllParts, assetPart.ID))
                            {
                                retVal.Add(assetPart);
                            }


                        }
                    }
                }
            }

            return retVal;
        }


        /// <summary>
        /// Matches IDs exactly, with case, unlike the lowercase comparisons in AddParts and
        /// RemoveParts. Returns false for a null list.
        /// </summary>
        protected bool IsConfigured(List<PartVO> aAllParts, string aPartID)
        {
            if (aAllParts != null)
            {
                foreach (PartVO part in aAllParts)
                {
                    if (part.ID != null && part.ID == aPartID)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Reconciles the bike with the configured parts in stages. Replaced prefabs are collected,
        /// missing unconditional defaults are restored, and replaced prefabs are removed. Each
        /// conditional asset's ShowIf and HideIf target is then tested against the updated
        /// _currentBikeList. The adds and removes happen before that evaluation, because it reads
        /// the bike list.
        /// </summary>
        public void CheckDependencies(List<PartVO> aAllParts)
        {

            List<AssetPartVO> showParts = new List<AssetPartVO>();
            List<AssetPartVO> hideParts = new List<AssetPartVO>();

            List<AssetPartVO> dependencyList = new List<AssetPartVO>();
            List<string> replaceList = new List<string>();
            List<string> removeParts = new List<string>();

            List<AssetPartVO> checkParts = new List<AssetPartVO>();

            foreach (PartVO part in aAllParts)
            {

                // get depending assets
                List<AssetPartVO> assets = GetDependingAssetsOfPart(part);

                foreach (AssetPartVO asset in assets)
                {
                    if (!dependencyList.Contains(asset))
                    {
                        dependencyList.Add(asset);
                    }
                }


                // Only the first config entry with a matching ID and a non-empty Replaces list is
                // used, because of the break below. Its replaced prefab names are recorded even
                // when absent, so the defaults stage will not restore them.
                foreach (AssetPartVO assetPart in _currentBikeMappingVO.ConfigParts)
                {
                    if (part.ID == assetPart.ID && assetPart.Replaces.Count > 0)
                    {

                        foreach(string replace in assetPart.Replaces)
                        {
                            replaceList.Add(replace);

                            // A removal is queued only for a replaced prefab that is present as a
                            // live object.
                            if (_currentBikeList.ContainsKey(replace) && _currentBikeList[replace] != null)
                            {
                                removeParts.Add(replace);
                            }
                        }

                        break;

                    }
                }


            }


            // Create missing defaults
            foreach (AssetPartVO assetPart in _currentBikeMappingVO.ConfigParts)
            {
                // Restores default prefabs that are missing or destroyed, unless they are
                // conditional, belong to another model color, or are replaced by a configured
                // part.
                if (assetPart.IsDefault && assetPart.Prefab != null && assetPart.Prefab != String.Empty)
                {

                    // Only a null test, so a default with an empty ShowIf or HideIf string is not
                    // restored here.
                    if (assetPart.ShowIf != null || assetPart.HideIf != null)
                    {
                        continue;
                    }

                    if (assetPart.ModelColor != null && assetPart.ModelColor != String.Empty && assetPart.ModelColor != _currentBikeColor)
                    {
                        continue;
                    }


                    if (replaceList.Contains(assetPart.Prefab))
                    {
                        continue;
                    }

                    if (!_currentBikeList.ContainsKey(assetPart.Prefab) || (_currentBikeList.ContainsKey(assetPart.Prefab) && _currentBikeList[assetPart.Prefab] == null))
                    {
                        checkParts.Add(assetPart);
                    }
                }
            }

            // Additions run before removals. A prefab that is both missing and replaced is
            // filtered out earlier, so the two lists do not overlap.
            foreach (AssetPartVO part in checkParts)
            {
                AddAsset(part.Prefab, part.Parent);
            }

            foreach (string part in removeParts)
            {
                RemoveAsset(part);
            }




            // now add all parts which depends on parts on the bike already
            List<AssetPartVO> assetsOnBike = GetDependingAssetsOnBike(aAllParts);

            // Read after the add and remove stages, so it reflects the updated bike.
            foreach (AssetPartVO asset in assetsOnBike)
            {
                if (!dependencyList.Contains(asset))
                {
                    dependencyList.Add(asset);
                }
            }



            // parts which are default and not swapped out.
            foreach (AssetPartVO part in CurrentBikeMapping.ConfigParts)
            {
                if (part.IsDefault)
                {

                    if ((part.ShowIf != null && part.ShowIf != string.Empty) || (part.HideIf != null && part.HideIf != string.Empty))
                    {
                        // Default conditional parts join the evaluation unless a configured part
                        // replaces them.
                        if (!dependencyList.Contains(part) && !replaceList.Contains(part.Prefab))
                        {
                            dependencyList.Add(part);
                        }
                    }
                }
            }



            // Check dependent assets
            foreach (AssetPartVO assetPart in dependencyList)
            {
                // Assets for another model color are never shown or hidden here.
                if (assetPart.ModelColor != null && assetPart.ModelColor != string.Empty && assetPart.ModelColor != _currentBikeColor)
                {
                    continue;
                }

                // A present part whose ShowIf target is also present is kept, and its HideIf is
                // not checked.
                if (assetPart.ShowIf != null && _currentBikeList.ContainsKey(assetPart.Prefab) && _currentBikeList.ContainsKey(assetPart.ShowIf))
                {
                    continue;
                }

                // Example: "fender" with ShowIf "frameB" is on the bike but "frameB" is not, so
                // "fender" is queued for removal.
                if (assetPart.ShowIf != null && _currentBikeList.ContainsKey(assetPart.Prefab) && !_currentBikeList.ContainsKey(assetPart.ShowIf))
                {
                    hideParts.Add(assetPart);
                }

                if (assetPart.HideIf != null && _currentBikeList.ContainsKey(assetPart.Prefab) && _currentBikeList.ContainsKey(assetPart.HideIf))
                {
                    hideParts.Add(assetPart);
                }

                // Example: "fender" is absent and "frameB" is present, so "fender" is queued to be
                // shown, subject to the configured check below.
                if (assetPart.ShowIf != null && !_currentBikeList.ContainsKey(assetPart.Prefab) && _currentBikeList.ContainsKey(assetPart.ShowIf))
                {
                    showParts.Add(assetPart);
                }

                // A part hidden by its HideIf comes back once that part is gone.
                if (assetPart.HideIf != null && !_currentBikeList.ContainsKey(assetPart.Prefab) && !_currentBikeList.ContainsKey(assetPart.HideIf))
                {
                    showParts.Add(assetPart);
                }

            }

            foreach (AssetPartVO part in showParts)
            {
                // A conditional asset is added only if it is a default or its ID is in aAllParts.
                // For LoadDefaultModel's empty list, that means defaults only.
                if (!part.IsDefault && !IsConfigured(aAllParts, part.ID))
                {
                    continue;
                }

                AddAsset(part.Prefab, part.Parent);
            }

            // Hides run last, so a part queued both ways, for example by a satisfied ShowIf and a
            // present HideIf, ends up removed.
            foreach (AssetPartVO part in hideParts)
            {
                RemoveAsset(part.Prefab);
            }

        }

        /*********** END of Dependant Prefabs ************/





        protected GameObject AddAsset(string aPrefab, string aParent = null)
        {
            // Returns the indexed instance when it is present, or loads and indexes a new one.
            // Either way it renames it to aPrefab and parents it under aParent or the bike root.
            // Needs _currentBike and CurrentBikeMapping to be set.
            GameObject asset = null;

            if (_currentBikeList.ContainsKey(aPrefab))
            {
                asset = _currentBikeList[aPrefab];

                // A destroyed object left in the index compares equal to null; its entry is
                // dropped so a fresh copy is loaded and indexed below.
                if (asset == null)
                {
                    Logger.Log("Something wrong as a part was null, restoring: {0}",aPrefab);
                    _currentBikeList.Remove(aPrefab);
                }
            }

            if (asset == null)
            {
                // Searches the bike's AssetPath first, then the common parts folder.
                asset = getPrefab(aPrefab, CurrentBikeMapping.AssetPath);
            }

            if (asset != null)
            {
                // The name must equal the key, because other code and the child index look parts
                // up by name.
                asset.name = aPrefab;

                // SetParent keeps world position by default, so every part sits at the world
                // origin whatever its parent is.
                asset.transform.position = new Vector3(0f, 0.0f, 0f);

                Transform parentTransform = _currentBike.transform;

                // Falls back to the bike root when aParent is empty, not indexed, or destroyed.
                if (aParent != null && aParent != String.Empty && _currentBikeList.ContainsKey(aParent))
                {
                    GameObject parentGObject = _currentBikeList[aParent];

                    if (parentGObject != null)
                    {
                        parentTransform = parentGObject.transform;
                    }
                }

                asset.transform.SetParent(parentTransform);

                // An existing instance keeps its entry. Only newly loaded objects are added to the
                // index.
                if (!_currentBikeList.ContainsKey(aPrefab))
                {
                    Logger.Log("AddAsset {0}", aPrefab);

                    _currentBikeList.Add(aPrefab, asset);
                }
            }

            return asset;
        }

        /// <summary>
        /// Destroys the indexed object and drops its key, even when the object was already
        /// destroyed. Unknown names are only logged.
        /// </summary>
        protected void RemoveAsset(string aPrefab)
        {
            if (_currentBikeList.ContainsKey(aPrefab))
            {
                GameObject partObject = _currentBikeList[aPrefab];

                if (partObject != null)
                {
                    Object.Destroy(partObject);
                }

                _currentBikeList.Remove(aPrefab);

                Logger.Log("Remove from Bike list {0}", aPrefab);

            }
            else
            {
                Logger.Log("Part to be removed not found on bike: {0} or already removed", aPrefab);
            }
        }

        /// <summary>
        /// Gathers the mesh renderers of every object placed in the temp branch by the branch
        /// methods, descendants included. It is empty after ClearTempBranches.
        /// </summary>
        public List<MeshRenderer> GetHighlightsParts()
        {

            List<MeshRenderer> renderers = new List<MeshRenderer>();

            foreach (TMP_PART item in _tempList)
            {
                List<MeshRenderer> partRenderers = FindRenderers(item.part);
                if (partRenderers != null)
                {
                    foreach (MeshRenderer renderer in partRenderers)
                    {
                        renderers.Add(renderer);
                    }
                }
            }

            return renderers;
        }

        /// <summary>
        /// Walks aObject and its whole hierarchy depth first. Each recursive call gets the list
        /// built so far and returns a copy extended with its own renderers, and the Contains checks
        /// drop repeats. Returns an empty list for a null object.
        /// </summary>
        protected List<MeshRenderer> FindRenderers(GameObject aObject, List<MeshRenderer> aRenderers = null)
        {
            List<MeshRenderer> retVal = new List<MeshRenderer>();

            if (aRenderers != null)
            {
                foreach (MeshRenderer current in aRenderers)
                {
                    if (!retVal.Contains(current))
                    {
                        retVal.Add(current);
                    }
                }
            }

            if (aObject != null)
            {
                MeshRenderer mRenderer = aObject.GetComponent<MeshRenderer>();

                if (mRenderer != null && !retVal.Contains(mRenderer))
                {
                    retVal.Add(mRenderer);
                }

                foreach (Transform child in aObject.transform)
                {
                    // The child's result already includes retVal, so only its new renderers pass
                    // the Contains filter.
                    List<MeshRenderer> renderers = FindRenderers(child.gameObject, retVal);

                    if (renderers != null)
                    {
                        foreach (MeshRenderer current in renderers)
                        {
                            if (!retVal.Contains(current))
                            {
                                retVal.Add(current);
                            }
                        }
                    }

                }
            }

            return retVal;
        }

        /// <summary>
        /// Undoes a preview. Renderers are forgotten and hidden parts reactivated, and if a temp
        /// branch exists, bike parts are moved back before the branch is destroyed. Clones and
        /// freshly loaded objects still under the branch are destroyed with it. With aResetParts
        /// false, bike parts are destroyed too, and their index entries then compare equal to null.
        /// </summary>
        public void ClearTempBranches(bool aResetParts = true)
        {

            _tempRenderers.Clear();

            if (_tempDefaultPartList != null)
            {
                foreach (GameObject defaultPart in _tempDefaultPartList)
                {
                    defaultPart.SetActive(true);
                }

                _tempDefaultPartList.Clear();
            }


            // Does nothing more when no branch was created, so calling it twice is harmless.
            if (_tempList != null && _tempPartBranch != null)
            {

                if (aResetParts)
                {

                    foreach (TMP_PART currentPart in _tempList)
                    {
                        if (currentPart != null)
                        {
                            if (currentPart.part != null)
                            {
                                // Only objects still in the bike index are returned. Clones and
                                // objects loaded only for the preview are not in it and stay under
                                // the branch.
                                if (_currentBikeList.ContainsValue(currentPart.part))
                                {
                                    // Reset to the origin before re-parenting, matching the
                                    // placement AddAsset uses.
                                    currentPart.part.transform.position = new Vector3(0f, 0.0f, 0f);

                                    if (currentPart.parent != null)
                                    {
                                        currentPart.part.transform.SetParent(currentPart.parent);
                                    }
                                    else
                                    {
                                        currentPart.part.transform.SetParent(_currentBike.transform);
                                    }
                                }
                            }
                        }


                    }

                }

                // Unity's Destroy is deferred to the end of the frame. The fields are reset now,
                // so the next preview builds a new branch right away.
                Object.Destroy(_tempPartBranch);
                _tempList = new List<TMP_PART>();
                _tempPartBranch = null;
            }

        }

        /// <summary>
        /// Clears per-renderer overrides on every indexed part by assigning an empty
        /// MaterialPropertyBlock. Shared materials are left as they are.
        /// </summary>
        public void ClearAllRenderers()
        {
            foreach (GameObject baseGameObject in _currentBikeList.Values)
            {

                if (baseGameObject != null)
                {
                    List<MeshRenderer> renderers = FindRenderers(baseGameObject);

                    if (renderers != null)
                    {
                        foreach (MeshRenderer renderer in renderers)
                        {
                            renderer.SetPropertyBlock(new MaterialPropertyBlock());
                        }
                    }
                }
            }
        }


        /// <summary>
        /// True when any config entry with this ID, ignoring case, replaces other prefabs, meaning
        /// that installing the part swaps out a default.
        /// </summary>
        public bool HasDefaultPart(PartVO aPart)
        {
            foreach (AssetPartVO assetPart in CurrentBikeMapping.ConfigParts)
            {

                if (assetPart.ID != null && assetPart.ID.ToLower() == aPart.ID.ToLower() && assetPart.Replaces.Count > 0)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a preview branch for the given parts and returns the objects placed in it. Unless
        /// aSkipDefaultParts is true, the first part that replaces something also brings along the
        /// default it replaces. Each configured part's own asset is moved or loaded into the
        /// branch, and for the first one an inactive extra copy is added too.
        /// </summary>
        public List<GameObject> CreatePartsBranchOfPartVO(List<PartVO> aParts, bool aSkipDefaultParts = false)
        {
            // Clears any earlier preview first, so bike parts from that preview are back in place
            // before this one moves them again.
            ClearTempBranches();

            List<GameObject> parts = new List<GameObject>();

            if (CurrentBikeMapping == null || aParts == null)
            {
                return parts;
            }

            bool partAdded = false;

            AssetPartVO defaultPart = null;


            if (!aSkipDefaultParts)
            {

                foreach (PartVO part in aParts)
                {

                    foreach (AssetPartVO assetPart in CurrentBikeMapping.ConfigParts)
                    {

                        // The defaultPart test stops the search at the first match, so at most one
                        // replaced default is added for all parts together.
                        if (defaultPart == null && assetPart.ID != null && assetPart.ID.ToLower() == part.ID.ToLower() && assetPart.Replaces.Count > 0)
                        {
                            // A replacing asset whose ShowIf target is missing is not on the bike,
                            // so its replaced default is not used.
                            if (assetPart.ShowIf != null && assetPart.ShowIf != string.Empty && !_currentBikeList.ContainsKey(assetPart.ShowIf))
                            {
                                continue;
                            }

                            foreach (string replace in assetPart.Replaces)
                            {
                                // Looks up the config entry for the replaced prefab name, limited
                                // to the current model color.
                                AssetPartVO replacedAssetVO = GetAssetOfPrefabName(replace);

                                if (replacedAssetVO != null)
                                {
                                    if (replacedAssetVO.ShowIf != null && replacedAssetVO.ShowIf != string.Empty && !_currentBikeList.ContainsKey(replacedAssetVO.ShowIf))
                                    {
                                        continue;
                                    }

                                    // The break leaves only the Replaces loop. The outer loops
                                    // continue, but the defaultPart test skips every later entry.
                                    defaultPart = replacedAssetVO;
                                    break;
                                }
                            }
                        }
                    }
                }

                // When the default is on the bike, it is moved into the branch; otherwise a new
                // copy is loaded.
                if (defaultPart != null)
                {
                    GameObject newObject = AddPartToBranch(defaultPart);

                    if (newObject != null)
                    {
                        partAdded = true;

                        Logger.Log("found default branch part {0} - {1}", defaultPart.ID, defaultPart.Prefab);

                        parts.Add(newObject);
                    }
                }
            }


            foreach (PartVO part in aParts)
            {

                // PartVOs flagged as default parts add nothing in this stage.
                if (part.DefaultPart)
                {
                    continue;
                }

                foreach (AssetPartVO assetPart in CurrentBikeMapping.ConfigParts)
                {
                    if (assetPart.ID != null && assetPart.ID.ToLower() == part.ID.ToLower())
                    {

                        if (assetPart.IsDefault)
                        {
                            continue;
                        }

                        // Logged and skipped because the asset would not be visible on the bike.
                        if (assetPart.ShowIf != null && assetPart.ShowIf != string.Empty && !_currentBikeList.ContainsKey(assetPart.ShowIf))
                        {
                            Logger.Log("acc part {0} skipped because {1} is not visible", assetPart.Prefab, assetPart.ShowIf);
                            continue;
                        }


                        if (assetPart.ModelColor != null && assetPart.ModelColor != string.Empty && assetPart.ModelColor != _currentBikeColor)
                        {
                            continue;
                        }


                        GameObject newObject = null;

                        // Only for the first asset, and only when no replaced default was added,
                        // an inactive copy goes into the list ahead of the part. The list's first
                        // object is then either the replaced default or this copy.
                        if (!partAdded && !aSkipDefaultParts)
                        {

                            // With aClone true, a part already on the bike is cloned and the
                            // original stays in place until the next line moves it. A part not on
                            // the bike is loaded twice instead.
                            newObject = AddPartToBranch(assetPart, true);

                            if (newObject != null)
                            {
                                partAdded = true;

                                Logger.Log("Adding empty part {0} - {1}", assetPart.ID, assetPart.Prefab);

                                parts.Add(newObject);

                                newObject.SetActive(false);
                            }
                        }

                        // Moves the indexed bike object into the branch, or loads a new copy when
                        // the part is not on the bike.
                        newObject = AddPartToBranch(assetPart);

                        if (newObject != null)
                        {
                            Logger.Log("Adding branch part {0} - {1}", assetPart.ID, assetPart.Prefab);

                            parts.Add(newObject);

                            // Applies the PartVO's selected color to the branch object without
                            // adding or removing color prefabs on the bike.
                            CheckDefaultPartColor(part, assetPart, newObject);
                        }

                    }

                }

            }


            return parts;

        }

        /// <summary>
        /// Returns the first config entry with this exact prefab name that has no model color or
        /// has the current one; otherwise null.
        /// </summary>
        protected AssetPartVO GetAssetOfPrefabName(string aPrefab)
        {
            foreach (AssetPartVO assetPart in CurrentBikeMapping.ConfigParts)
            {

                if (assetPart.ModelColor != null && assetPart.ModelColor != string.Empty && assetPart.ModelColor != _currentBikeColor)
                {
                    continue;
                }

                if (assetPart.Prefab == aPrefab)
                {
                    return assetPart;
                }
            }

            return null;
        }

        /// <summary>
        /// Only parts with more than one color are recolored, using the color at
        /// GetSelectedColorIndex. That index must be within the Colors list.
        /// </summary>
        protected void CheckDefaultPartColor(PartVO aPart, AssetPartVO aAssetPart, GameObject aObject)
        {
            // part with different colors, could have prefab which needs swapping
            if (aPart != null && aAssetPart != null && aObject != null && aPart.Colors != null && aPart.Colors.Count > 1)
            {

                int defaultIndex = aPart.GetSelectedColorIndex();
                PartColorDetailsVO selColor = aPart.Colors[defaultIndex];

                SetPartColor(aObject, aAssetPart, aPart, selColor.Key, true);
            }
        }

        /// <summary>
        /// Returns null without touching the branch when the asset's ShowIf target is not on the
        /// bike.
        /// </summary>
        protected GameObject AddPartToBranch(AssetPartVO theAsset, bool aClone = false)
        {
            if (theAsset != null && theAsset.ShowIf != null && theAsset.ShowIf != string.Empty && !_currentBikeList.ContainsKey(theAsset.ShowIf))
            {
                Logger.Log("Skipping {1} because {0} is not visible", theAsset.ShowIf, theAsset.Prefab);
                return null;
            }

            return AddPrefabToBranch(theAsset.Prefab, aClone);
        }

        /// <summary>
        /// Moves an indexed part into the temp branch or, when aClone is true, a clone of it. It
        /// loads a new instance when the prefab is not indexed or was destroyed. The object is
        /// recorded in _tempList with its previous parent, so it can be returned later.
        /// </summary>
        protected GameObject AddPrefabToBranch(string aPrefab, bool aClone = false)
        {
            GameObject asset = null;

            if (_currentBikeList.ContainsKey(aPrefab))
            {
                asset = _currentBikeList[aPrefab];
            }

            // A newly loaded instance is never cloned, because it does not belong to the bike.
            if (asset == null) // synthetic object
            {
                aClone = false;
                asset = getPrefab(aPrefab, CurrentBikeMapping.AssetPath);
            }


            if (asset != null)
            {
                // Rename the source before cloning. Unity appends "(Clone)" to the name of the
                // copy.
                asset.name = aPrefab;

                if (aClone)
                {
                    asset = Object.Instantiate(asset) as GameObject;
                }


                // The branch is created as a child of the bike root, so destroying the bike also
                // destroys any branch.
                if (_tempPartBranch == null)
                {
                    _tempPartBranch = new GameObject();
                    _tempPartBranch.name = "temp";

                    if (_currentBike != null)
                    {
                        _tempPartBranch.transform.SetParent(_currentBike.transform);
                    }
                }

                // The parent is captured before SetParent below. A clone or fresh load has no
                // parent and is recorded with null.
                _tempList.Add(new TMP_PART(asset, asset.transform.parent));

                asset.transform.position = new Vector3(0f, 0f, 0f);

                asset.transform.SetParent(_tempPartBranch.transform);
            }

            return asset;
        }

        /// <summary>
        /// Clears the previous preview, then gathers renderers for the given parts, moving each
        /// part, or the default it replaces, into the temp branch. With aRemovedParts set, the
        /// defaults replaced by the given parts and the objects of the removed parts are
        /// deactivated instead, and ClearTempBranches reactivates them.
        /// </summary>
        public List<MeshRenderer> GetRenderersOfParts(List<PartVO> aParts, List<PartVO> aRemovedParts = null)
        {
            ClearTempBranches();

            List<MeshRenderer> renderers = new List<MeshRenderer>();

            List<GameObject> noRenderers = new List<GameObject>();
            List<string> addedParts = new List<string>();

            if (CurrentBikeMapping == null || aParts == null)
            {
                return renderers;
            }

            foreach (PartVO part in aParts)
            {
                // Resolves the config entry for this ID, preferring one whose prefab is on the
                // bike.
                AssetPartVO assetPart = GetAssetOfPartId(part.ID);

                // check where the atached asset is connected to a default part, if so add default part instead.
                if (assetPart != null)
                {
                    bool replacedPart = false;
                    GameObject newObject = null;

                    if (assetPart.Replaces.Count > 0)
                    {
                        foreach (string replace in assetPart.Replaces)
                        {
                            if (!replacedPart)
                            {

                                if (_currentBikeList.ContainsKey(replace) && _currentBikeList[replace] != null)
                                {

                                    // Without a removed list, the first replaced default found on
                                    // the bike is shown in the part's place. With a removed list,
                                    // every present replaced default is hidden, and the part's own
                                    // asset is used below.
                                    if (aRemovedParts == null)
                                    {
                                        newObject = AddPrefabToBranch(replace);

                                        if (newObject != null)
                                        {
                                            replacedPart = true;
                                        }

                                    }
                                    else
                                    {
                                        noRenderers.Add(_currentBikeList[replace]);
                                    }

                                }
                            }
                        }
                    }

                    // Also used when no replaced default is present. If the part's ShowIf target
                    // is missing, AddPartToBranch returns null and the part adds no renderers.
                    if (!replacedPart)
                    {
                        newObject = AddPartToBranch(assetPart);
                    }

                    if (newObject != null)
                    {
                        // The name equals the prefab key, so the removed-parts pass below can skip
                        // prefabs already shown.
                        addedParts.Add(newObject.name);

                        List<MeshRenderer> renderers2 = FindRenderers(newObject);

                        if (renderers2 != null)
                        {
                            foreach (MeshRenderer renderer in renderers2)
                            {
                                if (renderer != null)
                                {
                                    // Each renderer is tagged with the type of the PartVO being
                                    // shown, even when the object is the default it replaces.
                                    _tempRenderers.Add(new PART_RENDERER(renderer, part.PartType));
                                    renderers.Add(renderer);
                                }
                            }
                        }

                    }

                }

            }

            // Hides the current bike object for each removed part, so a preview can show the bike
            // without it.
            if (aRemovedParts != null)
            {
                foreach (PartVO part in aRemovedParts)
                {
                    AssetPartVO assetPart = GetAssetOfPartId(part.ID);

                    if (assetPart != null)
                    {
                        if (addedParts.Contains(assetPart.Prefab))
                        {
                            continue;
                        }

                        GameObject noRenderObject = null;

                        // take care of default prefabs
                        if (assetPart.Replaces.Count > 0)
                        {
                            // The first present default replaced by the removed part is hidden in
                            // preference to the part's own prefab.
                            foreach (string replace in assetPart.Replaces)
                            {
                                if (noRenderObject == null && _currentBikeList.ContainsKey(replace) && _currentBikeList[replace] != null)
                                {
                                    noRenderObject = _currentBikeList[replace];
                                }
                            }
                        }



                        if (noRenderObject == null && _currentBikeList.ContainsKey(assetPart.Prefab) && _currentBikeList[assetPart.Prefab] != null)
                        {
                            noRenderObject = _currentBikeList[assetPart.Prefab];
                        }


                        if (noRenderObject != null)
                        {
                            noRenderers.Add(noRenderObject);
                        }


                    }

                }
            }

            // Runs after all lookups, so deactivating objects does not affect the index checks
            // above.
            foreach(GameObject part in noRenderers)
            {
                part.SetActive(false);
                _tempDefaultPartList.Add(part);
            }

            return renderers;
        }

        /// <summary>
        /// Collects renderers of the indexed instances for every config entry with this exact ID,
        /// case included. Entries that are absent or destroyed add nothing, because FindRenderers
        /// returns an empty list for null.
        /// </summary>
        public List<MeshRenderer> getRendererOfPart(PartVO aPart)
        {
            List<MeshRenderer> renderers = new List<MeshRenderer>();

            if (CurrentBikeMapping != null)
            {
                foreach (AssetPartVO assetPart in CurrentBikeMapping.ConfigParts)
                {
                    if (assetPart.ID != null && assetPart.ID == aPart.ID )
                    {
                        GameObject obj = null;

                        if (_currentBikeList.ContainsKey(assetPart.Prefab))
                        {
                            obj = _currentBikeList[assetPart.Prefab];
                        }

                        List<MeshRenderer> renderers2 = FindRenderers(obj);

                        if (renderers2 != null)
                        {
                            foreach (MeshRenderer renderer in renderers2)
                            {
                                renderers.Add(renderer);
                            }
                        }
                    }
                }
            }

            return renderers;
        }


        /// <summary>
        /// Among entries with a matching ID, ignoring case, and a satisfied ShowIf, it returns the
        /// first whose prefab is on the bike; otherwise it returns the last one checked. Example:
        /// "seat" maps to seatA (absent) and seatB (present), so seatB is returned. If both are
        /// absent, seatB is still returned as the last entry.
        /// </summary>
        protected AssetPartVO GetAssetOfPartId(string aPartId)
        {
            AssetPartVO retVal = null;

            foreach (AssetPartVO assetPart in CurrentBikeMapping.ConfigParts)
            {
                if (assetPart.ID != null && assetPart.ID.ToLower() == aPartId.ToLower())
                {
                    if (assetPart.ShowIf != null && assetPart.ShowIf != string.Empty && !_currentBikeList.ContainsKey(assetPart.ShowIf))
                    {
                        continue;
                    }


                    if (_currentBikeList.ContainsKey(assetPart.Prefab) && _currentBikeList[assetPart.Prefab] != null)
                    {
                        return assetPart;
                    }
                    else
                    {
                        retVal = assetPart;
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Applies every Colors entry whose key equals aColor to the part's object, replacing
        /// materials slot by slot. An empty aColor or missing object does nothing.
        /// </summary>
        protected void ColorizePart(AssetPartVO aPart, GameObject aPrefab, string aColor = null)
        {
            if (aPart.Colors != null && aColor != string.Empty && aPrefab != null)
            {
                foreach(AssetMaterialVO material in aPart.Colors)
                {
                    if (material.ColorKey == aColor)
                    {
                        List<GameObject> colorableObjects = new List<GameObject>();

                        // Targets are the direct children named Child. If there are none,
                        // Transform.Find is used, which also accepts a slash-separated path to a
                        // deeper child. Without a Child name, the root object itself is recolored.
                        if (material.Child != null)
                        {
                            foreach (Transform child in aPrefab.transform)
                            {

                                if (child.name == material.Child)
                                {
                                    colorableObjects.Add(child.gameObject);
                                }
                            }

                            if (colorableObjects.Count == 0)
                            {
                                Transform colorableT = aPrefab.transform.Find(material.Child);
                                if (colorableT != null && colorableT.gameObject != null)
                                {
                                    colorableObjects.Add(colorableT.gameObject);
                                }
                            }

                        }
                        else
                        {
                            colorableObjects.Add(aPrefab);
                        }

                        if (colorableObjects.Count > 0)
                        {
                            foreach (GameObject colorable in colorableObjects)
                            {

                                // Each target needs a renderer. The materials property returns an
                                // array copy, so it is edited and then assigned back below.
                                Material[] _tmpMaterials = colorable.renderer.materials;

                                // Only slots that exist on both sides are changed. Example: names
                                // "" and "chrome" on a three-slot renderer give b = 2; slot 0 is
                                // kept, slot 1 becomes chrome, and slot 2 is untouched.
                                for (int i = 0 , b = Math.Min(material.Materials.Count, _tmpMaterials.Length); i < b; i++)
                                {
                                    // An empty name keeps the slot's current material, so one
                                    // entry can tint some slots and leave others.
                                    if (material.Materials[i] == string.Empty)
                                    {
                                        continue;
                                    }

                                    // A material that fails to load leaves its slot unchanged
                                    // rather than clearing it.
                                    Material mat = getMaterial(material.Materials[i]);
                                    if (mat != null)
                                    {
                                        _tmpMaterials[i] = mat;
                                    }
                                }

                                colorable.renderer.materials = _tmpMaterials;
                            }

                        }
                        else
                        {
                            Logger.LogWarning("Colorable part {0} not found", material.Child);
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Instantiates the prefab into the scene from aPath plus aId, or else from the common
        /// parts folder. Returns null when neither path loads.
        /// </summary>
        protected GameObject getPrefab(string aId, string aPath = "")
        {
            try
            {
                // aPath is concatenated as is, so it must end with a slash when non-empty.
                string path = aPath + aId;

                Object resource = Resources.Load(path);
                if (resource != null)
                {
                    GameObject obj = (GameObject)GameObject.Instantiate(resource);
                    if (obj != null)
                    {
                        return obj;
                    }
                }

                // Reached when the first path has no resource. An exception on the first attempt
                // jumps to the catch and skips this fallback.
                path = COMMON_PARTS_PATH + aId;

                resource = Resources.Load(path);
                if (resource != null)
                {
                    GameObject obj = (GameObject)GameObject.Instantiate(resource);
                    if (obj != null)
                    {
                        return obj;
                    }
                }

            }
            catch (System.Exception exception)
            {
                // Load or cast failures, such as a resource at the path that is not a GameObject,
                // are logged and end in a null result.
                Logger.LogWarning("Prefab not found: {0} : {1}", aId, exception);
            }

            return null;
        }

        /// <summary>
        /// Resolves a material id through the cache, then MATERIAL_PATH, then AssetPath plus
        /// MATERIAL_PATH. Every renderer using the same id shares one instantiated copy.
        /// </summary>
        protected Material getMaterial(string aId)
        {
            if (_materialCache.ContainsKey(aId))
            {
                return _materialCache[aId];
            }

            try
            {

                string path = MATERIAL_PATH + aId;

                Object resource = Resources.Load(path);
                // The global folder is tried first, so it takes precedence over a bike-specific
                // material with the same id.
                Material res = resource != null ? (Material)Material.Instantiate(resource) : null;

                // If the bike-specific load also finds nothing, Instantiate throws and the catch
                // below returns null.
                if (res == null && _currentBikeMappingVO != null)
                {
                    path = _currentBikeMappingVO.AssetPath + MATERIAL_PATH + aId;

                    res = (Material)Material.Instantiate(Resources.Load(path));
                }

                // Only successes are cached, so a missing id is searched for again on each call.
                if (res != null)
                {
                    _materialCache.Add(aId, res);

                    return res;
                }

            }
            catch (System.Exception exception)
            {
                Logger.LogWarning("Material not found: {0} : {1}", aId, exception);
            }

            return null;
        }

    }
}
