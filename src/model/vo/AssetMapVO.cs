/*
 * Plain data holders for the parsed asset map: an AssetMapVO owns a list of AssetPartVO, and each
 * part owns AssetMaterialVO color entries. CameraMapVO groups camera target data with the view,
 * model and type lists it applies to. AssetMaterialVO and CameraMapVO create their lists in their
 * constructors, while AssetMapVO and AssetPartVO leave theirs null until a caller assigns them.
 */
using System.Collections.Generic;
using alsanex.ralleria.utilities.logging;

namespace alsanex.ralleria.model.vo
{
	public class AssetMapVO
	{	
		public AssetMapVO()
		{
		}
		
		public string Model {get; set;}
		public string AssetPath {get; set;}
		public string Prefab {get; set;}
		public string DefaultColor {get; set;}
		public List<AssetPartVO> ConfigParts {get; set;}
	}
	
	public class AssetPartVO
	{
		public AssetPartVO()
		{
		}
		
		public string ID {get; set;}
		public string Prefab {get; set;}
		public List<string> Replaces {get; set;}
		public string Parent {get; set;}
		public string ModelColor {get; set;}
		public string ShowIf {get; set;}
		public string HideIf {get; set;}
		public bool IsDefault {get; set;}
		public List<AssetMaterialVO> Colors {get; set;}
	}
	
	public class CameraMapVO
	{	
		public CameraMapVO()
		{
			Views = new List<string>();
			PartTypes = new List<string>();
			CategoryTypes = new List<string>();
			CameraData = new CameraTargetVO();
			Models = new List<string>();
			IsDefault = false;
		}
		
		/// <summary>
		/// Starts false; the constructor also gives CameraData and every list an empty instance, so
		/// readers need no null checks.
		/// </summary>
		public bool IsDefault {get; set;}
		public CameraTargetVO CameraData {get; set;}
		public List<string> Views {get; set;}
		public List<string> Models {get; set;}
		public List<string> PartTypes {get; set;}
		public List<string> CategoryTypes {get; set;}
	}

	public class AssetMaterialVO
	{
		public AssetMaterialVO()
		{
			Materials = new List<string>();
		}

		public string ColorKey {get; set;}
		public string Child {get; set;}
		public string Prefab {get; set;}
		public List<string> Materials {get; set;}
	}
	
}
