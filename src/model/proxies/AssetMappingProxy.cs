/*
 * Keeps the asset maps parsed from a JSON feed and looks them up by model. onDataLoaded throws
 * away the current list and rebuilds it from the payload's string form. Each AssetMapVO gets its
 * configurable parts, and each part gets its color and material entries. getAssetMapOfId then
 * scans that list. Registering the proxy calls loadData, and onDataLoadingFailed only logs the
 * message it is given.
 */
using System;
using System.Collections.Generic;
using PureMVC.Patterns;
using alsanex.ralleria.utilities.net;
using alsanex.ralleria.utilities.logging;
using PureMVC;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.view.mediators;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.parsers;
using System.Collections;

namespace alsanex.ralleria.model.proxies
{

	public class AssetMappingProxy : Proxy
	{
		public new const string NAME = "AssetMappingProxy";
		private List<AssetMapVO> _AssetMaps = new List<AssetMapVO>();


		public AssetMappingProxy()
			: base(NAME)
		{
		}
	
		/// <summary>
		/// Linear scan using ordinal string equality on Model; returns the first match, or null
		/// when no map has that model or nothing has been loaded yet.
		/// </summary>
		public AssetMapVO getAssetMapOfId(string aModel)
		{
			foreach (AssetMapVO theMap in _AssetMaps)
			{
				if (theMap.Model == aModel)
					return theMap;
			}
			return null;
		}

		#region implemented abstract members of Proxy

		public override void OnRegister()
		{
			loadData();			
		}

		#endregion


		protected void loadData()
		{

		}
		
		public void onDataLoaded(string aId, FeedTypes aType, System.Object aObj)
		{
			// The list is replaced before decoding, so a payload that decodes to nothing leaves no
			// maps at all rather than the previous ones.
			_AssetMaps = new List<AssetMapVO>();
			// The payload must be a JSON array of objects: a top-level object fails the ArrayList
			// cast, and a null aObj throws at ToString.
			ArrayList theTable = (ArrayList)MiniJSON.jsonDecode(aObj.ToString(), false);
			if (theTable != null)
			{
				// loop through all entries
				foreach (Hashtable theEntry in theTable)
				{
					AssetMapVO theAsset = new AssetMapVO();
					theAsset.Model = (string)theEntry["model"];
					theAsset.AssetPath = (string)theEntry["assetPath"];
					theAsset.Prefab = (string)theEntry["prefab"];
					theAsset.DefaultColor = (string)theEntry["defaultColor"];

					// loop through all parts that are configurable
					theAsset.ConfigParts = new List<AssetPartVO>();
					if (theEntry.ContainsKey("configurableParts"))
					{
						foreach (Hashtable theConfigPart in ((ArrayList)theEntry["configurableParts"]))
						{
							AssetPartVO thePart = new AssetPartVO();
							thePart.Replaces = new List<string>();
							if (theConfigPart.ContainsKey("id")) thePart.ID = (string)theConfigPart["id"];
							if (theConfigPart.ContainsKey("replaces"))
							{
								foreach (string theReplaceId in ((ArrayList)theConfigPart["replaces"]))
								{
									thePart.Replaces.Add(theReplaceId);
								}
							}
							if (theConfigPart.ContainsKey("modelColor")) thePart.ModelColor = (string)theConfigPart["modelColor"];
							if (theConfigPart.ContainsKey("showIf")) thePart.ShowIf = (string)theConfigPart["showIf"];
							if (theConfigPart.ContainsKey("hideIf")) thePart.HideIf = (string)theConfigPart["hideIf"];
							if (theConfigPart.ContainsKey("parent")) thePart.Parent = (string)theConfigPart["parent"];
					
							// Unlike the optional keys above, "prefab" and "default" are read
							// unchecked: a missing "prefab" gives null, and a missing "default"
							// makes the bool unbox throw, leaving only the assets added before
							// this one.
							thePart.Prefab = (string)theConfigPart["prefab"];
							thePart.IsDefault = (bool)theConfigPart["default"];
							
							// loop through all color data
							if (theConfigPart.ContainsKey("colors"))
							{
								// Colors is created only here, so a part without a "colors" key
								// keeps a null Colors, while Replaces is always a list, empty or
								// filled.
								thePart.Colors = new List<AssetMaterialVO>();
								foreach (Hashtable theColorInfo in ((ArrayList)theConfigPart["colors"]))
								{
									AssetMaterialVO theMat = new AssetMaterialVO();
									// The color's "id" becomes ColorKey; Materials needs no setup
									// because the AssetMaterialVO constructor creates it.
									theMat.ColorKey = (string)theColorInfo["id"];
									if (theColorInfo.ContainsKey("child")) theMat.Child = (string)theColorInfo["child"];
									if (theColorInfo.ContainsKey("prefab")) theMat.Prefab = (string)theColorInfo["prefab"];
									
									// loop through all materials
									if (theColorInfo.ContainsKey("materials"))
									{
										foreach (string theMatName in (ArrayList)theColorInfo["materials"])
										{
											theMat.Materials.Add(theMatName);
										}							
									}
									thePart.Colors.Add(theMat);
								}
							}
							theAsset.ConfigParts.Add(thePart);
						}
					}
					_AssetMaps.Add(theAsset);
				}
			}
			
		}
		
		protected void onDataLoadingFailed(string aMessage)
		{
			Logger.Log(aMessage);
		}
	}
}
