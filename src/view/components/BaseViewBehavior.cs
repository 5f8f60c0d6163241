using UnityEngine;
using System.Collections;
using alsanex.ralleria.model.proxies;

namespace alsanex.ralleria.view.components
{
	/// <summary>
	/// Generic Base View script
	/// </summary>
	public class BaseViewBehavior : MonoBehaviour
	{
		public bool			UseAnimator;
		public bool			Active = true;

		protected Animator 	_Animator;
		protected CanvasGroup _CanvasGroup;
		protected bool 		_IsShowing;
		protected bool		_DestroyOnClose;
		protected float		_FadeDuration = 0.35f;

		/// <summary>
		/// Return true to take over deactivation; OnAnimationEnd then leaves the GameObject as it
		/// is, even when hiding.
		/// </summary>
		public delegate bool OnAnimatedCompletedType(bool showing);
		public OnAnimatedCompletedType OnAnimationCompleted;

		public delegate void OnViewStateUpdate(bool open);
		public OnViewStateUpdate OnStateUpdate;

		public delegate void OnViewStart();
		public OnViewStart OnStart;

		public bool DestroyOnClose
		{
			get { return _DestroyOnClose; }
			set { _DestroyOnClose = value; }
		}
		
		/// <summary>
		/// Without UseAnimator the Animator is destroyed so only the CanvasGroup fade drives
		/// visibility, and the alpha snaps to match the current shown state.
		/// </summary>
		public void Initialize()
		{
			_Animator = GetComponent<Animator>();
			
			if (_Animator != null && !UseAnimator)
			{
				GameObject.Destroy(_Animator);
			}
			
			_CanvasGroup = GetComponent<CanvasGroup>();
			
			if (_CanvasGroup != null && !UseAnimator)
			{
				_CanvasGroup.alpha = _IsShowing ? 1 : 0;
			}
		}

		private void Start()
		{
			if (OnStart != null) OnStart();
		}

		public bool IsShowing()
		{
			return _IsShowing;
		}

		/// <summary>
		/// Called when a hide or show finishes, either from Fade or from an animation event. A
		/// completed hide ends in destroy or deactivation unless the callback returned true.
		/// </summary>
		public void OnAnimationEnd()
		{
			var theAnimationClosedComplete = false;
			
			if(OnAnimationCompleted != null)
			{
				theAnimationClosedComplete = OnAnimationCompleted(_IsShowing);
			}
			
			// if we are using CloseAnimationComplete, do not deactivate object as that will get
			// done inside the animation
			if(!theAnimationClosedComplete)
			{
				if (!_IsShowing)
				{
					if (DestroyOnClose)
					{
						GameObject.Destroy(this.gameObject);
					}
					else
					{
						this.gameObject.SetActive(false);
					}
				}
			}
		}

		/// <summary>
		/// Sets the state of the view to be shown or hidden. This gets actually handled using either a
		/// CanvasGroup or an Animator based on what is attached to this View GameObject and whether
		/// UseAnimator is checked or not. If you want to start the Animator before the other items in the
		/// scene have been intialized (Initialize() gets ran), check UseAnimator and drive everything from
		/// an Animation. If you have other UI that needs to be initialized or have other scripts getting
		/// read of a View's Components like Animaor, CanvasGroup, or Image etc. use SetState cautiously, as it
		/// will use those components and run a single fade way from current to target alpha. I would recommend
		/// checking out a fire and forget type animation where an Animation Event will open and close the gameObject.
		/// 
		/// If something isnt opening or closing properly, it may be from the UseAnimator flag being off or on,
		/// or from the View Animator not be properly initialized in the scene and not from the Animation.
		/// 
		/// Try setting UseAnimator to default (false) and let the Animation drive the opening, or through an
		/// Animation Event, open/close and GO.SetActive. After it works properly, try checking UseAnimator and
		/// make sure the CanvasGroup has the Alpha set to 0 initially, and that it will let the View Pop In/Out
		/// with the same behavior.
		/// 
		/// </summary>
		/// <param name="aShow">If set to <c>true</c> a show.</param>
		public void SetState(bool aShow)
		{
			// Repeated calls with the same state do nothing, so OnStateUpdate fires only on an
			// actual change.
			if (_IsShowing != aShow)
			{
				// A missing CanvasGroup is taken as a sign Initialize never ran, so components are
				// fetched lazily here.
				if(_CanvasGroup == null)
				{
					Initialize();
				}
				
				_IsShowing = aShow;

				if (_IsShowing)
				{
					// Activation must come before StartCoroutine, which cannot start a coroutine
					// on an inactive GameObject.
					this.gameObject.SetActive(true);
				}

				//only allow one fading method to be active, animator takes precedence
				if (UseAnimator && _Animator)
				{
					_Animator.SetBool("Show", aShow);

					if (_CanvasGroup)
					{
						_CanvasGroup.blocksRaycasts = _CanvasGroup.interactable  = aShow;
					}
				}
				else
				{
					// The string form is required so StopCoroutine can find the running Fade; a
					// reversed show/hide restarts from the current alpha.
					StopCoroutine("Fade");

					StartCoroutine("Fade", _FadeDuration);
				}
				
				if (OnStateUpdate != null)
				{
					OnStateUpdate(aShow);
				}
			}
		}
		
		private IEnumerator Fade(float aDuration)
		{
			//dont fade stuff without a CanvasGroup
			if (_CanvasGroup == null)
			{
				yield break;
			}
			
			//block input while hiding
			if(!_IsShowing)
				_CanvasGroup.interactable = _CanvasGroup.blocksRaycasts = false;

			//cache fade alphas
			float theStartAlpha = _CanvasGroup.alpha;
			float theEndAlpha = _IsShowing ? 1 : 0;

			//negative durations fall back to the default.
			float theDuration = aDuration >= 0 ? aDuration : _FadeDuration;

			float theTime = 0;
			// A zero duration skips the loop and jumps straight to the end alpha.
			while (theTime < theDuration)
			{
				_CanvasGroup.alpha = Mathf.SmoothStep(theStartAlpha, theEndAlpha, Mathf.Clamp01(theTime/theDuration));
				
				// Time is advanced after the yield, so the first frame always draws the start
				// alpha.
				yield return 0;
				
				theTime += Time.deltaTime;
			}
			
			//ensure it always reaches the "target" alpha, min or max
			_CanvasGroup.alpha = Mathf.SmoothStep(theStartAlpha, theEndAlpha, 1);
			
			if(_IsShowing)
				_CanvasGroup.interactable = _CanvasGroup.blocksRaycasts = true;
			else
			{
				// Deactivated before OnAnimationEnd, so a view kept alive by DestroyOnClose being
				// false ends hidden either way.
				this.gameObject.SetActive(false);
				OnAnimationEnd();
			}
		}
	}
}
