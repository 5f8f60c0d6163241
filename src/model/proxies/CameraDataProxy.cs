/*
 * Keeps camera presets decoded from JSON feeds and picks one for a view, part type or category,
 * narrowed by model. onDataLoaded fills the main list, records the default preset and then sends
 * CameraDataLoaded. onPhotoTargetsDataLoaded fills a separate list that is read only by index.
 * Lookups collect every preset whose lowercased tags match and pass them to GetTargetOfModel,
 * which prefers a preset naming the model, then the first match, then the default preset. Tags are
 * lowercased when loaded, so each query lowercases its input to match.
 */
using PureMVC.Patterns;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.model.enums;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using alsanex.ralleria.utilities.parsers;

namespace alsanex.ralleria.model.proxies
{
	public class CameraDataProxy : Proxy
	{
		#region consts ...................................................................................................
		
		public const string NAME = "CameraDataProxy";
		
		/// <summary>
		/// View keys matched against each preset's views list; GetTargetByView lowercases its
		/// argument before comparing.
		/// </summary>
		public const string VIEW_MYGARAGE = "myGarage";
		public const string VIEW_RANGESELECTION = "rangeSelection";
		public const string VIEW_BIKESELECTION = "bikeSelection";
		public const string VIEW_CONFIGURATOR = "configurator";
		public const string VIEW_BIKE_OVERVIEW = "bike_overview";

		protected const string DEFAULT_CAMERA = "DefaultCamera";
		/// <summary>
		/// Set by onDataLoaded to the preset flagged default and returned when a lookup finds no
		/// match; null until such a preset has been loaded.
		/// </summary>
		protected CameraTargetVO _DefaultCamera;
		
		#endregion
		
		#region members ..................................................................................................

		/// <summary>
		/// Replaced with a new list on each onDataLoaded call; feed order is kept, and it decides
		/// which match is the fallback in GetTargetOfModel.
		/// </summary>
		private List<CameraMapVO> _CameraData = new List<CameraMapVO>();
		private List<CameraMapVO> _PhotoCameraData = new List<CameraMapVO>();


		#region properties .................................................................................................

		#endregion
		
		#endregion
		
		#region methods ..................................................................................................
		
		public CameraDataProxy()
			: base(NAME)
		{			
		}

		/// <summary>
		/// Collects presets whose category types contain any of aTypes, in type order and then feed
		/// order, so a preset matching two types is added twice. Example: types [frame, wheel] with
		/// presets A{frame} and B{frame, wheel} give [A, B, B].
		/// </summary>
		public CameraTargetVO GetTargetByCategoryPartType(List<string> aTypes, string aModel = null)
		{
			List<CameraMapVO> targetVO = new List<CameraMapVO>();

			foreach(string type in aTypes)
			{
				foreach(CameraMapVO mapVO in _CameraData)
				{
					if(mapVO.CategoryTypes.Contains(type.ToLower()))
					{
						targetVO.Add(mapVO);
					}
				}
			}
			return GetTargetOfModel(targetVO, aModel);
		}

		/// <summary>
		/// Same search as GetTargetByCategoryPartType, but over each preset's PartTypes list.
		/// </summary>
		public CameraTargetVO GetTargetByPartType(List<string> aTypes, string aModel = null)
		{
			List<CameraMapVO> targetVO = new List<CameraMapVO>();

			foreach(string type in aTypes)
			{
				foreach(CameraMapVO mapVO in _CameraData)
				{
					if(mapVO.PartTypes.Contains(type.ToLower()))
					{
						targetVO.Add(mapVO);
					}
				}
			}
			return GetTargetOfModel(targetVO, aModel);
		}
		
		/// <summary>
		/// With no matching preset this returns the default preset.
		/// </summary>
		public CameraTargetVO GetTargetByView(string aView, string aModel = null)
		{
			List<CameraMapVO> targetVO = new List<CameraMapVO>();

			foreach(CameraMapVO mapVO in _CameraData)
			{
				if(mapVO.Views.Contains(aView.ToLower()))
				{
					targetVO.Add(mapVO);
				}
			}
			return GetTargetOfModel(targetVO, aModel);
		}

		/// <summary>
		/// Any out-of-range index, including every index while no photo presets are loaded, returns
		/// null instead of throwing.
		/// </summary>
		public CameraTargetVO GetPhotoTargetByIndex(int index)
		{
			if(index < 0 || index >= _PhotoCameraData.Count)
			{
				return null;
			}

			return _PhotoCameraData[index].CameraData;
		}

		public int GetPhotoTargetsCount()
		{
			return _PhotoCameraData.Count;
		}

		public CameraTargetVO GetDefaultCameraTarget()
		{
			return _DefaultCamera;
		}
		
		public override void OnRegister()
		{

		}
		
		protected void loadData()
		{
		}

		/// <summary>
		/// aId and aType are not read; the string form of aObj is decoded as a JSON array of preset
		/// objects. If decoding gives null, the list stays empty and CameraDataLoaded is still
		/// sent.
		/// </summary>
		public void onDataLoaded(string aId, alsanex.ralleria.model.enums.FeedTypes aType, object aObj)
		{
			CameraMapVO mapVO;
			_CameraData = new List<CameraMapVO>();

			ArrayList arrJson = (ArrayList)MiniJSON.jsonDecode(aObj.ToString(), false);

			if(arrJson != null)
			{
				foreach(Hashtable obj in arrJson)
				{
					mapVO = new CameraMapVO();
					
					// Each tag list is optional, and every entry is lowercased so that lookups
					// match regardless of case.
					ArrayList views = (ArrayList)obj["views"];
					if(views != null)
					{
						foreach(string view in views)
						{
							mapVO.Views.Add(view.ToLower());
						}
					}
					
					ArrayList partTypes = (ArrayList)obj["partTypes"];
					if(partTypes != null)
					{
						foreach(string part in partTypes)
						{
							mapVO.PartTypes.Add(part.ToLower());
						}
					}

					ArrayList categoryTypes = (ArrayList)obj["categoryTypes"];
					if(categoryTypes != null)
					{
						foreach(string cat in categoryTypes)
						{
							mapVO.CategoryTypes.Add(cat.ToLower());
						}
					}
					
					ArrayList models = (ArrayList)obj["models"];
					if(models != null)
					{
						foreach(string model in models)
						{
							mapVO.Models.Add(model.ToLower());
						}
					}
					
					// A vector is taken only when its array has the exact length, 3 for position
					// and attitude and 2 for each limit pair; otherwise the CameraTargetVO
					// defaults remain. zoom and locked are cast directly, so they must be present
					// whenever data is.
					if(obj.ContainsKey("data"))
					{
						Hashtable data = (Hashtable)obj["data"];
						
						ArrayList objPos = (ArrayList)data["position"];
						if(objPos != null && objPos.Count == 3)
						{
							mapVO.CameraData.CameraPosition = new Vector3((float)objPos[0], (float)objPos[1], (float)objPos[2]);
						}
						
						ArrayList objAtt = (ArrayList)data["attitude"];
						if(objAtt != null  && objAtt.Count == 3)
						{
							mapVO.CameraData.Attitude = new Vector3((float)objAtt[0], (float)objAtt[1], (float)objAtt[2]);
						}
						
						ArrayList objRotXLimits = (ArrayList)data["rotXLimits"];
						if(objRotXLimits != null && objRotXLimits.Count == 2)
						{
							mapVO.CameraData.RotXLimits = new Vector2((float)objRotXLimits[0], (float)objRotXLimits[1]);
						}
						
						ArrayList objRotYLimits = (ArrayList)data["rotYLimits"];
						if(objRotYLimits != null && objRotYLimits.Count == 2)
						{
							mapVO.CameraData.RotYLimits = new Vector2((float)objRotYLimits[0], (float)objRotYLimits[1]);
						}
						
						ArrayList zoomLimits = (ArrayList)data["zoomLimits"];
						if(zoomLimits != null && zoomLimits.Count == 2)
						{
							mapVO.CameraData.ZoomLimits = new Vector2((float)zoomLimits[0], (float)zoomLimits[1]);
						}
						
						mapVO.CameraData.Zoom 		= (float)data["zoom"];
						mapVO.CameraData.IsLocked 	= (bool)data["locked"];
					}

					// Carousel values overwrite the CameraTargetVO field initialisers. spacing and
					// orientation are cast directly; the vectors are set only when their length
					// fits.
					if(obj.ContainsKey("carousel"))
					{
						Hashtable carousel = (Hashtable)obj["carousel"];

						mapVO.CameraData.spacing	= (float)carousel["spacing"];
						mapVO.CameraData.orientation = (float)carousel["orientation"];
						ArrayList swipeMin = (ArrayList)carousel["swipeAreaMin"];
						if(swipeMin != null && swipeMin.Count == 2)
						{
							mapVO.CameraData.swipeAreaMin = new Vector2((float)swipeMin[0], (float)swipeMin[1]);

						}
						ArrayList swipeMax = (ArrayList)carousel["swipeAreaMax"];
						if(swipeMax != null && swipeMax.Count == 2)
						{
							mapVO.CameraData.swipeAreaMax = new Vector2((float)swipeMax[0], (float)swipeMax[1]);

						}

						ArrayList offset = (ArrayList)carousel["centerOffset"];
						if(offset != null && offset.Count == 3)
						{
							mapVO.CameraData.centerOffset = new Vector3((float)offset[0], (float)offset[1], (float)offset[2]);
						}
					}

					// If several presets are flagged default, the last one read wins. If none is
					// flagged, _DefaultCamera keeps whatever it held before.
					mapVO.IsDefault = (bool)obj["default"];
					
					if(mapVO.IsDefault)
					{
						_DefaultCamera = mapVO.CameraData;
					}
					
					_CameraData.Add(mapVO);
				}
			}

			// Sent only after the list is fully rebuilt; CameraMediator responds by caching the
			// controller and applying the default preset.
			SendNotification("CameraDataLoaded", null);

		}

		/// <summary>
		/// Reads the same data block and default flag as onDataLoaded, but skips carousel settings,
		/// leaves _DefaultCamera unchanged and sends no notification.
		/// </summary>
		public void onPhotoTargetsDataLoaded(string aId, alsanex.ralleria.model.enums.FeedTypes aType, object aObj)
		{
			CameraMapVO mapVO;
			_PhotoCameraData = new List<CameraMapVO>();
			
			ArrayList arrJson = (ArrayList)MiniJSON.jsonDecode(aObj.ToString(), false);
			
			if(arrJson != null)
			{
				foreach(Hashtable obj in arrJson)
				{
					mapVO = new CameraMapVO();
					
					ArrayList views = (ArrayList)obj["views"];
					ArrayList partTypes = (ArrayList)obj["partTypes"];
					ArrayList categoryTypes = (ArrayList)obj["categoryTypes"];
					
					if(obj.ContainsKey("data"))
					{
						Hashtable data = (Hashtable)obj["data"];
						
						ArrayList objPos = (ArrayList)data["position"];
						if(objPos != null && objPos.Count == 3)
						{
							mapVO.CameraData.CameraPosition = new Vector3((float)objPos[0], (float)objPos[1], (float)objPos[2]);
						}
						
						ArrayList objAtt = (ArrayList)data["attitude"];
						if(objAtt != null  && objAtt.Count == 3)
						{
							mapVO.CameraData.Attitude = new Vector3((float)objAtt[0], (float)objAtt[1], (float)objAtt[2]);
						}
						
						ArrayList objRotXLimits = (ArrayList)data["rotXLimits"];
						if(objRotXLimits != null && objRotXLimits.Count == 2)
						{
							mapVO.CameraData.RotXLimits = new Vector2((float)objRotXLimits[0], (float)objRotXLimits[1]);
						}
						
						ArrayList objRotYLimits = (ArrayList)data["rotYLimits"];
						if(objRotYLimits != null && objRotYLimits.Count == 2)
						{
							mapVO.CameraData.RotYLimits = new Vector2((float)objRotYLimits[0], (float)objRotYLimits[1]);
						}
						
						ArrayList zoomLimits = (ArrayList)data["zoomLimits"];
						if(zoomLimits != null && zoomLimits.Count == 2)
						{
							mapVO.CameraData.ZoomLimits = new Vector2((float)zoomLimits[0], (float)zoomLimits[1]);
						}
						
						mapVO.CameraData.Zoom 		= (float)data["zoom"];
						mapVO.CameraData.IsLocked 	= (bool)data["locked"];
					}
					
					mapVO.IsDefault = (bool)obj["default"];
					
					_PhotoCameraData.Add(mapVO);
				}
			}
		}
		
		protected void onDataLoadingFailed(string aMessage)
		{
			alsanex.ralleria.utilities.logging.Logger.Log(aMessage);
		}
		
		/// <summary>
		/// An empty or null list returns the default preset. With no model, the first match is
		/// returned. Otherwise the first match whose models contain the lowercased model is
		/// returned, falling back to the first match. Example: [A{models: r1}, B{models: r2}] with
		/// model "R2" returns B, and with model "x" returns A.
		/// </summary>
		protected CameraTargetVO GetTargetOfModel(List<CameraMapVO> aTargets, string aModel = null)
		{
			if(aTargets == null || (aTargets != null && aTargets.Count == 0))
			{
				return _DefaultCamera;
			}

			if(aModel == null && aTargets != null && aTargets.Count > 0)
			{
				return aTargets[0].CameraData;
			}
			foreach(CameraMapVO targetVO in aTargets)
			{
				if(targetVO.Models.Contains(aModel.ToLower()))
				{
					return targetVO.CameraData;
				}
			}

			if(aTargets != null && aTargets.Count > 0)
			{
				return aTargets[0].CameraData;
			}

			return _DefaultCamera;
		}
		
		#endregion
		
		#region handlers .................................................................................................

		#endregion
	}
}
