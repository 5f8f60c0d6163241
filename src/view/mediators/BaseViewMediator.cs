/*
 * Base for screen mediators that create a prefab view when it is first shown, show or hide it, and
 * destroy it once its hide animation ends. ShowView(true) calls InstantiateComponent, which reuses
 * or loads the object named ComponentName under the "UI" object and hooks the view's callbacks.
 * When a hide animation completes, OnAnimationCompleted calls HandleCloseView, which destroys the
 * object and clears IsActive and IsInstantiated, so the next show builds it again.
 * HandleNotification sends five application notifications to empty virtual hooks that subclasses
 * override. ComponentName and PrefabPath need values before the first show.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using PureMVC.Interfaces;
using PureMVC.Patterns;

using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.view.components;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.controller.notes;

namespace alsanex.ralleria.view.mediators
{
	public class BaseViewMediator : Mediator, IMediator
	{
		// Accessors

		protected String ComponentName		{ get; set; }
		protected String PrefabPath			{ get; set; }


		// Protected Variables

		protected Boolean				IsActive;
		/// <summary>
		/// Set at the end of InstantiateComponent and cleared by HandleCloseView; ShowView checks
		/// it to decide whether to build the view.
		/// </summary>
		protected Boolean				IsInstantiated;
		
		protected GameObject			_GameObject;
		protected GameObject			_UI;
		
		/// <summary>
		/// First BaseViewBehavior under _GameObject, or null when there is none; every call made on
		/// it is null-checked.
		/// </summary>
		protected BaseViewBehavior		_BaseView;

		/// <summary>
		/// When false, a newly loaded prefab stays at the scene root instead of under the "UI"
		/// object.
		/// </summary>
		protected Boolean				AddToUILayer = true;
		
		protected Int32					SiblingIndex = 2; // 0 is AppContext, 1 is Background


		public BaseViewMediator(String aName) : base(aName)
		{

		}


		/// <summary>
		/// Subclasses extend this list rather than replace it, so these five notifications keep
		/// reaching the base hooks.
		/// </summary>
		public override IEnumerable<string> ListNotificationInterests
		{
			get
			{
				return new []
				{
					ApplicationNotes.APPLICATION_INITIALIZED,
					ApplicationNotes.APPLICATION_STATE_UPDATED,
					ApplicationNotes.LOCALE_UPDATED,
					ApplicationNotes.THEMES_UPDATED,
					ApplicationNotes.SCREEN_SIZE_CHANGED
				};
			}
		}
		
		
		public override void OnRegister()
		{
			base.OnRegister();
		}
		
		
		/// <summary>
		/// Subclasses handle their own notifications first and pass everything else here; any name
		/// not listed falls through to Mediator.HandleNotification.
		/// </summary>
		public override void HandleNotification( INotification aNotification )
		{
			switch ( aNotification.Name )
			{
				case ApplicationNotes.APPLICATION_INITIALIZED:
				{
					HandleApplicationInitialized();
					break;
				}
				
				case ApplicationNotes.APPLICATION_STATE_UPDATED:
				{
					HandleApplicationStateUpdated( (AppStateVO) aNotification.Body );
					break;
				}
				
				case ApplicationNotes.LOCALE_UPDATED:
				{
					HandleLocaleUpdated();
					break;
				}
				
				case ApplicationNotes.THEMES_UPDATED:
				{
					HandleThemesUpdated();
					break;
				}
				
				case ApplicationNotes.SCREEN_SIZE_CHANGED:
				{
					HandleScreenSizeUpdated();
					break;
				}
				
				default:
				{
					base.HandleNotification( aNotification );
					break;
				}
			}
		}
		
		
		protected virtual void InstantiateComponent()
		{
			// Guards against creating a second copy; an object already named ComponentName in the
			// scene is reused.
			if (IsInstantiated)
				return;
			
			// Returns without setting IsInstantiated, so a later ShowView(true) calls this method
			// again.
			if (_GameObject != null)
				return;
		
			if (_UI == null)
			{
				// The "UI" object is looked up once and cached; it is activated so that
				// GameObject.Find can still locate views beneath it.
				_UI = GameObject.Find("UI");
				
				if (_UI != null)
				{
					_UI.SetActive(true);
				}
			}
			
			// An existing object is wired like a new one, so its view animates and is torn down.
			_GameObject = GameObject.Find(ComponentName);
	
			if (_GameObject == null)
			{
				// The resource path is the plain concatenation, e.g.
				// "Segments/Current/Resources/Prefabs/Views/" + "MainView".
				_GameObject	  = (GameObject) UnityEngine.Object.Instantiate(Resources.Load(PrefabPath + ComponentName));
				_GameObject.name = ComponentName;
				_GameObject.SetActive(true);
				
				if (AddToUILayer
				    && _UI != null
				    && _GameObject != null)
				{
					// Passing false keeps the prefab's local layout instead of preserving its
					// world position; the sibling index then sets its draw order among the UI
					// children.
					_GameObject.transform.SetParent(_UI.transform, false);
					_GameObject.transform.SetSiblingIndex(SiblingIndex);
				}
			}
			
			_BaseView = _GameObject.GetComponentInChildren<BaseViewBehavior>();
			
			if (_BaseView != null)
			{
				// The view reports here when its show or hide animation finishes; that report is
				// the only route to HandleCloseView in this class.
				_BaseView.OnAnimationCompleted	= OnAnimationCompleted;
				 _BaseView.OnStart              = OnStartView;
			}				

			IsInstantiated = true;
		}

		protected virtual void OnStartView() {

		}
		
		
		/// <summary>
		/// Sets IsActive before doing any other work, so callers can read it right after the call.
		/// Hiding only starts the view's hide state; the object is destroyed later, through
		/// OnAnimationCompleted.
		/// </summary>
		protected virtual void ShowView(Boolean aShow)
		{
			if (aShow)
			{

				IsActive = true;
				
				if (!IsInstantiated)
				{
					InstantiateComponent();
				}
				
				if (_BaseView != null)
				{
					_BaseView.SetState(true);
				}
			}
			else
			{
				IsActive = false;
				
				if (_BaseView != null)
				{
					_BaseView.SetState(false);
				}
			}
		}
		
		
		/// <summary>
		/// The result is always true. A finished hide animation tears the view down, and a finished
		/// show animation leaves it as it is.
		/// </summary>
		protected virtual Boolean OnAnimationCompleted(Boolean aIsShowing)
		{
			if (!aIsShowing)
			{
				HandleCloseView();
			}
			
			return true;
		}
		
		
		protected virtual void HandleApplicationInitialized()
		{
		}
		
		
		protected virtual void HandleApplicationStateUpdated(AppStateVO aState)
		{
		}
		
		
		protected virtual void HandleCloseView()
		{
			// Unity's bool conversion is false both for null and for an object that has already
			// been destroyed.
			if(_GameObject)
			{
				UnityEngine.Object.Destroy(_GameObject);
				_GameObject = null;
			}
			
			if (_BaseView != null)
			{
				UnityEngine.Object.Destroy(_BaseView);
				_BaseView = null;
			}
			
			
			// Resetting both flags lets the next ShowView(true) create the view from scratch.
			IsActive = false;
			IsInstantiated = false;
		}
		
		
		protected virtual void HandleLocaleUpdated()
		{
		}
		
		
		protected virtual void HandleThemesUpdated()
		{
		}
		
		
		protected virtual void HandleScreenSizeUpdated()
		{
		}


		protected virtual void PlayGenericButtonSound(Boolean aBigButton = false)
		{
			// A big button plays "MAIN_MENU_GENERIC"; the default plays "CONFIGURATOR_GENERIC".
			SendNotification(ApplicationNotes.PLAY_SOUND, new SoundPlayParams(aBigButton ? "MAIN_MENU_GENERIC" : "CONFIGURATOR_GENERIC"));
		}
   }
}
