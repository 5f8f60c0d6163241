using System.Collections.Generic;
using alsanex.ralleria.controller.notes;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.view.components;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using UnityEngine;

namespace alsanex.ralleria.view.mediators
{
	/// <summary>
	/// Drives the scene's EnvironmentBehavior and GhostingBehavior: details and flares by
	/// application state, the model screen for the loaded model, and the ghosting effects the
	/// configurator asks for.
	/// </summary>
	public class EnvironmentMediator : Mediator
	{
		#region consts ...................................................................................................

		public const string NAME = "EnvironmentMediator";

		#endregion

		#region members ..................................................................................................

		protected EnvironmentBehavior	_Environment;
		protected GhostingBehavior		_Ghosting;

		#endregion

		public EnvironmentMediator()
			: base(NAME)
		{
		}

		#region methods ...................................................................................................

		public override IEnumerable<string> ListNotificationInterests
		{
			get
			{
				return new string[]
				{
					ApplicationNotes.APPLICATION_INITIALIZED,
					ApplicationNotes.APPLICATION_STATE_UPDATED,
					ApplicationNotes.GHOSTING_EFFECT_CHANGED,
					ModelNotes.MODEL_LOADED,
					ModelNotes.MODEL_UPDATED
				};
			}
		}

		public override void HandleNotification(INotification aNotification)
		{
			switch(aNotification.Name)
			{
				// The scene objects are looked up once the application is initialized.
				case ApplicationNotes.APPLICATION_INITIALIZED:
					_Environment = Object.FindObjectOfType<EnvironmentBehavior>();
					_Ghosting = Object.FindObjectOfType<GhostingBehavior>();
					if(_Ghosting != null)
					{
						_Ghosting.OnTargetReached = HandleGhostingTargetReached;
					}
					break;

				case ApplicationNotes.APPLICATION_STATE_UPDATED:
					HandleApplicationStateUpdated((AppStateVO)aNotification.Body);
					break;

				case ApplicationNotes.GHOSTING_EFFECT_CHANGED:
					HandleGhostingEffectChanged(aNotification.Body as List<GhostingParams>);
					break;

				case ModelNotes.MODEL_LOADED:
					GameObject theModel = aNotification.Body as GameObject;
					if(theModel != null && _Environment != null)
					{
						_Environment.UpdateModelScreen(theModel.name);
					}
					break;

				case ModelNotes.MODEL_UPDATED:
					ModelVO theModelData = aNotification.Body as ModelVO;
					if(theModelData != null && _Environment != null)
					{
						_Environment.UpdateModelScreen(theModelData.Code);
					}
					break;
			}
		}

		/// <summary>
		/// Details and flares show in the 3D showroom states, the ones that draw no 2D background.
		/// </summary>
		protected void HandleApplicationStateUpdated(AppStateVO aState)
		{
			if(_Environment == null)
			{
				return;
			}

			bool isShowroom = aState.State == ApplicationState.Configurator ||
				aState.State == ApplicationState.BikeSelect ||
				aState.State == ApplicationState.BikeOverview ||
				aState.State == ApplicationState.PhotoStudio ||
				aState.State == ApplicationState.PhotoFilters;

			_Environment.EnableDetails(isShowroom);
			_Environment.EnableFlares(isShowroom);
		}

		/// <summary>
		/// A null list resets the local ghosts; a list adds each setting, then starts the effect.
		/// </summary>
		protected void HandleGhostingEffectChanged(List<GhostingParams> aParams)
		{
			if(_Ghosting == null)
			{
				return;
			}

			if(aParams == null)
			{
				_Ghosting.ResetAllLocals();
				return;
			}

			foreach(GhostingParams theParams in aParams)
			{
				_Ghosting.AddGhostingSetting(theParams);
			}
			_Ghosting.StartEffect();
		}

		#endregion

		#region handlers .................................................................................................

		protected void HandleGhostingTargetReached(NotificationParams aParams)
		{
			SendNotification(aParams.Name, aParams.Body);
		}

		#endregion
	}
}
