/*
 * Drives the main camera's CameraMotionController from notifications, turning CameraTargetVO
 * presets into the hashtable the controller takes. The controller and CameraDataProxy are cached
 * only when CameraDataLoaded arrives, which also applies the default preset. Until then, target,
 * input and part-type notifications do nothing. An application state change maps to a view key,
 * looks up its preset and applies it in the same way as a direct target change.
 */
using UnityEngine;
using System.Collections.Generic;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.enums;
using PureMVC.Patterns;
using PureMVC.Interfaces;
using System.Collections;
using alsanex.ralleria.view.components.camera;
using alsanex.ralleria.model.proxies;

namespace alsanex.ralleria.view.mediators
{
	public class CameraMediator : Mediator
	{
		#region consts ...................................................................................................
		
		public const string NAME = "CameraMediator";
		
		#endregion
		
		#region members ..................................................................................................
		
		/// <summary>
		/// Null until CameraDataLoaded arrives; every handler checks it before use.
		/// </summary>
		protected CameraMotionController 	_CameraController;
		protected CameraDataProxy 			_CameraProxy;

		public CameraMediator()
			: base(NAME)
		{
		}

		public override void OnRegister()
		{
			base.OnRegister();
		}

		#region methods ...................................................................................................

		public override IEnumerable<string> ListNotificationInterests
		{
			get
			{
				return new string[]
				{
					"ApplicationInitialized",
					"ApplicationStateUpdated",
					"CameraTargetChange",
					"CameraIgnoreInput",
					"SelectedPartTypesUpdated",
					"CameraDataLoaded"
				};
			}
		}
		
		/// <summary>
		/// Notification bodies are cast without checks, so each sender must pass the type its case
		/// expects.
		/// </summary>
		public override void HandleNotification(INotification aNotification)
		{
			switch(aNotification.Name)
			{
				case "ApplicationStateUpdated":
					HandleApplicationStateUpdated((AppStateVO)aNotification.Body);
					break;

				case "CameraTargetChange":
					HandleCameraTargetChanged((CameraTargetVO)aNotification.Body);
					break;

				case "CameraIgnoreInput":
					HandleCameraIgnore((bool)aNotification.Body);
					break;

				case "SelectedPartTypesUpdated":
					HandlePartTypesUpdated((List<string>)aNotification.Body);
					break;
				
				case "CameraDataLoaded":
					// If the main camera has no CameraMotionController, the cache stays null and
					// later notifications are ignored.
					_CameraController 	= Camera.main.GetComponent<CameraMotionController>();
					_CameraProxy 		= (CameraDataProxy)Facade.RetrieveProxy(CameraDataProxy.NAME);
				
					if(_CameraProxy != null && _CameraController != null)
					{
						CameraTargetVO defaultTarget = _CameraProxy.GetDefaultCameraTarget();
						if(defaultTarget != null)
						{
							_CameraController.SetCameraTarget(ConvertTarget(defaultTarget));
						}
					}
					break;
			}
		}

		protected void HandlePartTypesUpdated(List<string> aPartTypes)
		{
			if(_CameraController != null)
			{
				// Copies the list into a new ArrayList, so later changes to the notification's
				// list do not reach the controller.
				_CameraController.CurrentPartTypes = new ArrayList(aPartTypes);
			}
		}

		protected void HandleCameraIgnore(bool aIgnore)
		{
			if(_CameraController != null)
			{
				_CameraController.SetIgnoreInput(aIgnore);
			}			
		}

		/// <summary>
		/// States without a case leave viewId null, so the camera is not moved. The configurator
		/// view is applied only when entering the configurator in its Default sub-state from
		/// another state, so sub-state changes inside it keep the current view.
		/// </summary>
		protected void HandleApplicationStateUpdated(AppStateVO aState)
		{
			string 			viewId = null;
			switch(aState.State)
			{
				case ApplicationState.BikeSelect:
					viewId = CameraDataProxy.VIEW_BIKESELECTION;
					break;
				
				case ApplicationState.Configurator:
					if(aState.SubState == ApplicationSubState.Default &&
					   aState.PreviousState.State != ApplicationState.Configurator)
					{
						viewId = CameraDataProxy.VIEW_CONFIGURATOR;
					}
					break;

				case ApplicationState.BikeOverview:
					viewId = CameraDataProxy.VIEW_BIKE_OVERVIEW;
					break;

				case ApplicationState.RangeSelect:
					viewId = CameraDataProxy.VIEW_RANGESELECTION;
					break;
			}
			
			if(viewId != null)
			{
				// Looks the proxy up instead of using the cached field, but the target is applied
				// only once the controller has been cached.
				CameraDataProxy 	dataProxy 	= Facade.RetrieveProxy(CameraDataProxy.NAME) as CameraDataProxy;
				
				CameraTargetVO target = dataProxy.GetTargetByView(viewId);

				HandleCameraTargetChanged(target);
			}
		}
		
		protected void HandleCameraTargetChanged(CameraTargetVO aParams)
		{
			if(_CameraController != null && aParams != null)
			{
				_CameraController.enabled = true;
				_CameraController.SetCameraTarget(ConvertTarget(aParams));
			}
		}
			
		/// <summary>
		/// Only these seven values reach the controller; the preset's Fov and carousel fields are
		/// not passed on.
		/// </summary>
		protected Hashtable ConvertTarget(CameraTargetVO aVO)
		{
			Hashtable hash = new Hashtable ();
			
			hash.Add ("CameraPosition", aVO.CameraPosition);
			hash.Add ("Attitude", aVO.Attitude);
			hash.Add ("RotXLimits", aVO.RotXLimits);
			hash.Add ("RotYLimits", aVO.RotYLimits);
			hash.Add ("Zoom", aVO.Zoom);
			hash.Add ("ZoomLimits", aVO.ZoomLimits);
			hash.Add ("IsLocked", aVO.IsLocked);
			
			return hash;
		}
		
		#endregion
		#endregion

		#region handlers .................................................................................................

		#endregion
	}
}
