/*
 * Runs the photo studio screen's UI. Awake finds the child widgets by path and hooks their
 * callbacks to private handlers, which pass events on through the public delegate fields. Outside
 * code then fills the screen with SetUIData, SetBikeLogo and the two Populate methods, so Awake
 * must have run first. Two tutorial popups are shown in a fixed order, tracked through the user
 * profile proxy. A lighting object is cloned under the bike model and moved around it as the
 * lighting wheel turns.
 */
using alsanex.ralleria.application;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.view.components.ui_themers;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.view.components
{
	/// <summary>
	/// view component for the photo studio screen
	/// </summary>
	internal class PhotoStudioBehavior : MonoBehaviour
	{
		#region Events
		/// <summary>
		/// Callback signatures for the public delegate fields below. Each field holds one handler,
		/// and raising it is skipped when it is null.
		/// </summary>
		public delegate void OnPhotoLightingAngleChangedType(float angle);
		public delegate void OnPhotoAngleChangedType(int index);
		public delegate void OnPhotoClickedType();
		public delegate void OnBikeNameEditedType(string bikeName);
		public delegate void OnEditWheelsStateChangeType(EditWheelBehavior.STATE aState);
		public delegate void OnMenuButtonClickType(string id);

		/// <summary>
		/// Receives the button ids from the back button, the overlay start button and both tutorial
		/// input buttons, since all of them go through OnClickHandler.
		/// </summary>
		public OnMenuButtonClickType OnClick;
		public OnEditWheelsStateChangeType OnEditWheelsStateChange;
		public OnPhotoAngleChangedType OnPhotoAngleChanged;
		public OnPhotoLightingAngleChangedType OnPhotoLightingAngleChanged;
		public OnPhotoClickedType OnPhotoClicked;
		public OnBikeNameEditedType OnBikeNameEdited;
		#endregion
		#region Properties
		// back button
		private SmallIconButtonBehavior _backButton;

		// bike logo
		private Image _bikeLogo;
		/// <summary>
		/// Text field under the logo background. It shows the bike name and is read back when
		/// editing ends.
		/// </summary>
		private InputField _bikeNameEdit;

		// bike logo background
		private Image _bikeLogoBackground;

		// photo angles edit wheel
		private EditWheelBehavior _photoAnglesEditWheel;

		// lighting angles edit wheel
		private EditWheelBehavior _lightingAnglesEditWheel;

		// lighting object
		protected GameObject _lightingObject = null;

		public GameObject LightingObject;
		public GameObject[] TutorialItems;
		public GameObject Overlay = null;
		public Text OverlayTitle = null;
		public Text OverlaySubTitle = null;
		public BigIconButtonBehavior OverlayStartButton = null;
		/// <summary>
		/// Height lifts the lighting object above the bike model's origin. RadiusA and RadiusB are
		/// the axis scales used by RepositionLightingObject.
		/// </summary>
		public float Height = 2.0f;
		public float RadiusA = 2.0f;
		public float RadiusB = 1.5f;

		// tutorials
		private List<TutorialItem> _tutorials = new List<TutorialItem>();
		/// <summary>
		/// Index into _tutorials of the last tutorial opened by AdvanceNextTutorial. A value of -1
		/// means none has been opened yet.
		/// </summary>
		private int _currentTutorial = -1;
		private BigIconButtonBehavior _tutorialButton_0;
		private BigIconButtonBehavior _tutorialButton_1;
		#endregion
		#region Setup
		/// <summary>
		/// Awake is called when the script instance is being loaded.
		/// </summary>
		void Awake()
		{
			// back button
			Transform gameObjectTransform = transform.Find( "BackButton" );
			// Each widget lookup leaves its field null when the child path is missing, and later
			// code checks for that null.
			_backButton = gameObjectTransform != null
				? gameObjectTransform.gameObject.GetComponent<SmallIconButtonBehavior>()
				: null;
			if ( _backButton != null ) {
				// Assigning the delegate replaces any handler the button already had, so clicks
				// reach OnClick only through this screen.
				_backButton.OnClick = new SmallIconButtonBehavior.OnButtonClick( OnClickHandler );
			}

			if ( OverlayStartButton != null ) {
				OverlayStartButton.OnClick = new BigIconButtonBehavior.OnButtonClick( OnClickHandler );
			}

			// photo angles edit wheel
			gameObjectTransform = transform.Find( "PhotoAnglesEditWheel" );
			_photoAnglesEditWheel = gameObjectTransform != null
				? gameObjectTransform.gameObject.GetComponent<EditWheelBehavior>()
				: null;
			if ( _photoAnglesEditWheel != null ) {
				// The photo wheel reports three things: state changes, index changes while
				// turning, and a selection, which is treated as the photo click.
				_photoAnglesEditWheel.OnState = new EditWheelBehavior.OnMyStateChange( OnPhotoAnglesEditWheelStateChange );
				_photoAnglesEditWheel.OnChange = new EditWheelBehavior.OnCategoryChange( OnPhotoAngleChange );
				_photoAnglesEditWheel.OnSelect = new EditWheelBehavior.OnCategoryChange( OnPhotoSelected );
			}

			// lighting angles edit wheel
			gameObjectTransform = transform.Find( "LightingAnglesEditWheel" );
			_lightingAnglesEditWheel = gameObjectTransform != null
				? gameObjectTransform.gameObject.GetComponent<EditWheelBehavior>()
				: null;
			if ( _lightingAnglesEditWheel != null ) {
				_lightingAnglesEditWheel.OnState = new EditWheelBehavior.OnMyStateChange( OnLightingAngleEditWheelStateChange );
				// The lighting wheel reports rotation instead of category changes. Its handler
				// both raises an event and moves the lighting object.
				_lightingAnglesEditWheel.OnRotationChanged = new EditWheelBehavior.OnRotationChangedType( OnLightingAngleEditWheelRotationChange );
			}

			// bike logo
			gameObjectTransform = transform.Find( "Logo/Logo" );
			_bikeLogo = gameObjectTransform != null
				? gameObjectTransform.gameObject.GetComponent<Image>()
				: null;

			gameObjectTransform = transform.Find( "Logo/Background" );
			_bikeLogoBackground = gameObjectTransform != null
				? gameObjectTransform.gameObject.GetComponent<Image>()
				: null;

			gameObjectTransform = transform.Find( "Logo/Background/Name" );
			_bikeNameEdit = gameObjectTransform != null
				? gameObjectTransform.gameObject.GetComponent<InputField>()
				: null;
			if ( _bikeNameEdit != null ) {
				// The listener ignores the text it is given. OnBikeNameEditFinished reads the
				// field itself so it can upper-case it in place.
				_bikeNameEdit.onEndEdit.AddListener( (text) => OnBikeNameEditFinished() );
			}

			// tutorials
			if ( TutorialItems.Length > 1 ) {
				_tutorials.Add( new TutorialItem( TutorialItems[ 0 ], true ) );
				_tutorials.Add( new TutorialItem( TutorialItems[ 1 ], true ) );

				// Each tutorial's input button is looked up as a sibling named InputButton under
				// the tutorial item's parent.
				gameObjectTransform = TutorialItems[ 0 ].transform.parent.Find( "InputButton" );
				_tutorialButton_0 = gameObjectTransform != null
					? gameObjectTransform.GetComponent<BigIconButtonBehavior>()
					: null;

				if ( _tutorialButton_0 != null ) {
					_tutorialButton_0.OnClick = new BigIconButtonBehavior.OnButtonClick( OnClickHandler );
				}

				gameObjectTransform = TutorialItems[ 1 ].transform.parent.Find( "InputButton" );
				_tutorialButton_1 = gameObjectTransform != null
					? gameObjectTransform.GetComponent<BigIconButtonBehavior>()
					: null;

				if ( _tutorialButton_1 != null ) {
					_tutorialButton_1.OnClick = new BigIconButtonBehavior.OnButtonClick( OnClickHandler );
				}
			}
		}

		/// <summary>
		/// Sets button data, overlay texts and tutorial labels from keyed Hashtable entries, then
		/// reapplies the theme to those widgets and to the logo background and wheel sprites.
		/// </summary>
		public void SetUIData( Hashtable data )
		{
			if ( _backButton != null ) {
				_backButton.SetData( (Hashtable)data[ "backButton" ] );
				_backButton.ApplyTheme();
			}

			if ( OverlayStartButton != null ) {
				OverlayStartButton.SetData( (Hashtable)data[ "overlayStartButton" ] );
				OverlayStartButton.ApplyTheme();
			}

			if ( OverlayTitle != null ) {
				OverlayTitle.text = (string)data[ "overlayTitle" ];

				LabelThemer labelThemer = OverlayTitle.gameObject.GetComponent<LabelThemer>();
				if ( labelThemer != null ) {
					labelThemer.ApplyTheme();
				}
			}

			if ( OverlaySubTitle != null ) {
				OverlaySubTitle.text = (string)data[ "overlaySubtitle" ];

				LabelThemer labelThemer = OverlaySubTitle.gameObject.GetComponent<LabelThemer>();
				if ( labelThemer != null ) {
					labelThemer.ApplyTheme();
				}
			}

			if ( _bikeLogoBackground != null ) {
				SpriteThemer spriteThemer = _bikeLogoBackground.gameObject.GetComponent<SpriteThemer>();
				if ( spriteThemer != null ) {
					spriteThemer.ApplyTheme();
				}
			}

			// Only the lighting wheel's direct children are themed here. The photo wheel below
			// also themes every nested SpriteThemer.
			foreach ( Transform t in _lightingAnglesEditWheel.gameObject.transform ) {
				SpriteThemer buttonThemer = t.gameObject.GetComponent<SpriteThemer>();
				if ( buttonThemer != null ) {
					buttonThemer.ApplyTheme();
				}
			}

			foreach ( Transform t in _photoAnglesEditWheel.gameObject.transform ) {
				// GetComponentsInChildren also returns a SpriteThemer on t itself, not just on its
				// descendants.
				SpriteThemer[] themers = t.gameObject.GetComponentsInChildren<SpriteThemer>();
				foreach ( SpriteThemer themer in themers ) {
					if ( themer != null ) {
						themer.ApplyTheme();
					}
				}
			}

			// Labels are matched to tutorials by position. Entry 0 goes to the camera tutorial and
			// entry 1 to the lighting tutorial, and the list must hold as many entries as there
			// are tutorials.
			ArrayList _tutorialLabels = (ArrayList)data[ "tutorials" ];
			if ( _tutorialLabels != null && _tutorials.Count > 0 ) {
				_tutorials[ 0 ].SetLabel( (string)_tutorialLabels[ 0 ] );
			}
			if ( _tutorialLabels != null && _tutorials.Count > 1 ) {
				_tutorials[ 1 ].SetLabel( (string)_tutorialLabels[ 1 ] );
			}

			if ( _tutorialButton_0 != null ) {
				_tutorialButton_0.SetData( (Hashtable)data[ "tutorialButton_0" ] );
			}

			if ( _tutorialButton_1 != null ) {
				_tutorialButton_1.SetData( (Hashtable)data[ "tutorialButton_1" ] );
			}
		}
		#endregion
		#region MonoHandlers
		/// <summary>
		/// Shared by every button on this screen. It just passes the button's id on to the OnClick
		/// subscriber.
		/// </summary>
		private void OnClickHandler( string id )
		{
			if ( OnClick != null ) {
				OnClick( id );
			}
		}
		#endregion

		public void SetBikeLogo( Sprite logo, string bikeName )
		{
			// A null logo keeps the current sprite. The name is still written, even when it is
			// null.
			if ( _bikeLogo != null && logo != null ) {
				_bikeLogo.sprite = logo;
			}

			if ( _bikeNameEdit != null ) {
				_bikeNameEdit.text = bikeName;
			}
		}

		public void SetShowTutorial( int index, bool showTutorial )
		{
			// The index must be valid for _tutorials. This only holds for 0 and 1, and only after
			// Awake has built the list.
			_tutorials[ index ].Show( showTutorial );
		}

		public void CloseCurrentTutorial()
		{
			// The range check makes this do nothing before any tutorial has been opened, or when
			// the tutorial list is empty.
			if ( _currentTutorial >= 0 && _currentTutorial < _tutorials.Count ) {
				SetShowTutorial( _currentTutorial, false );
			}
		}

		/// <summary>
		/// Shows the first tutorial the profile has not yet marked as shown, with the camera
		/// tutorial before the lighting one. Each call opens at most one. Once both are marked, it
		/// returns without changing _currentTutorial.
		/// </summary>
		public void AdvanceNextTutorial()
		{
			UserProfileProxy userProfileProxy = RalleriaApplicationFacade.GetInstance().RetrieveProxy( "UserProfileProxy" ) as UserProfileProxy;
			if ( userProfileProxy == null ) {
				return;
			}

			if ( !userProfileProxy.WasTutorialShown( "TUTORIAL_PHOTO_MODE_CAMERA" ) ) {
				SetShowTutorial( 0, true );
				_currentTutorial = 0;
				// The shown flag is saved right away, so this tutorial is not offered again on
				// later calls or later sessions.
				userProfileProxy.SetTutorialShown( "TUTORIAL_PHOTO_MODE_CAMERA", true );
				userProfileProxy.SaveSettings();

				return;
			}
			else if ( !userProfileProxy.WasTutorialShown( "TUTORIAL_PHOTO_MODE_LIGHTING" ) ) {
				SetShowTutorial( 1, true );
				_currentTutorial = 1;
				userProfileProxy.SetTutorialShown( "TUTORIAL_PHOTO_MODE_LIGHTING", true );
				userProfileProxy.SaveSettings();

				return;
			}
		}

		public void ShowOverlay( bool show )
		{
			if ( Overlay != null ) {
				Overlay.SetActive( show );
			}
		}

		#region Slider Handlers
		#region Bike Name Edit

		/// <summary>
		/// Handler for when the bike name edit is finished
		/// </summary>
		private void OnBikeNameEditFinished()
		{
			if ( _bikeNameEdit != null ) {
				// The name is upper-cased and written back into the field before subscribers get
				// it, so the field and the event always agree.
				string formattedText = _bikeNameEdit.text.ToUpper();
				_bikeNameEdit.text = formattedText;
				if ( OnBikeNameEdited != null ) {
					OnBikeNameEdited( formattedText );
				}
			}
		}
		#endregion
		#region Photo Angles EditWheel
		public void PopulatePhotoAnglesEditWheel( List<Hashtable> data )
		{
			if ( _photoAnglesEditWheel != null ) {
				// Replaces the wheel's entries with the given list.
				_photoAnglesEditWheel.SetData( data, 0 );
			}
		}
		#endregion
		#region Lighting Angles EditWheel
		public void PopulateLightingAnglesEditWheel( List<Hashtable> data )
		{
			if ( _lightingAnglesEditWheel != null ) {
				_lightingAnglesEditWheel.SetData( data, 0 );
			}
		}

		/// <summary>
		/// Handler for when the edit slider state changes
		/// </summary>
		/// <param name="aState">new state (reference)</param>
		protected void OnPhotoAnglesEditWheelStateChange( EditWheelBehavior.STATE aState )
		{
			// Both wheels raise this same event, so a subscriber cannot tell which wheel changed
			// state.
			if ( OnEditWheelsStateChange != null ) {
				OnEditWheelsStateChange( aState );
			}
		}

		protected void OnLightingAngleEditWheelStateChange( EditWheelBehavior.STATE aState )
		{
			if ( OnEditWheelsStateChange != null ) {
				OnEditWheelsStateChange( aState );
			}
		}

		/// <summary>
		/// Handler for when the edit slider index changes
		/// </summary>
		/// <param name="index">new value (index)</param>
		protected void OnPhotoAngleChange( List<string> aPartTypes, int index )
		{
			// Only the index is passed on. The part type list from the wheel is dropped.
			if ( OnPhotoAngleChanged != null ) {
				OnPhotoAngleChanged( index );
			}
		}

		protected void OnPhotoSelected( List<string> aPartTypes, int index )
		{
			if ( OnPhotoClicked != null ) {
				OnPhotoClicked();
			}
		}

		/// <summary>
		/// Handler for when the lighting angle changes
		/// </summary>
		/// <param name="angle">new angle (value)</param>
		protected void OnLightingAngleEditWheelRotationChange( float angle, float percent )
		{
			// Subscribers get the wheel's raw angle. The lighting object is instead placed using
			// the percent value.
			if ( OnPhotoLightingAngleChanged != null ) {
				OnPhotoLightingAngleChanged( angle );
			}

			// The percent is mapped to a full turn in degrees. For example, a percent of 0.25
			// gives 90 degrees.
			float calculatedAngle = percent * 360;
			RepositionLightingObject( calculatedAngle );
		}

		/// <summary>
		/// Any existing lighting clone is destroyed first, so at most one exists. Passing add=false
		/// just removes it.
		/// </summary>
		public void AddPhotoLighting( bool add, GameObject bikeModel )
		{
			if ( _lightingObject != null ) {
				Destroy( _lightingObject );
			}

			if ( add && LightingObject != null && bikeModel != null ) {
				_lightingObject = GameObject.Instantiate( LightingObject ) as GameObject;
				if ( _lightingObject != null ) {
					// Parenting to the bike model means the position set in
					// RepositionLightingObject is measured from the bike model.
					_lightingObject.transform.parent = bikeModel.transform;
					// Starts the light at 0 degrees, which places it in front along local +Z.
					RepositionLightingObject( 0.0f );
				}
			}
		}

		/// <summary>
		/// Places the light on a circle of radius RadiusB around the parent's Y axis, at height
		/// Height. Because cos(π/2) is about zero, RadiusA has almost no effect.
		/// </summary>
		protected void RepositionLightingObject( float angle )
		{
			// angle is actually distance from original pos. 360d = 0d
			Vector3 vecA = new Vector3( Mathf.Cos( Mathf.PI / 2 ) * RadiusA, 0, Mathf.Sin( Mathf.PI / 2 ) * RadiusB );
			Quaternion rotate = Quaternion.Euler( 0, angle, 0 );
			// With the defaults, 0 degrees gives (0, 2, 1.5) and 90 degrees gives about (1.5, 2,
			// 0), since Euler Y rotates +Z toward +X.
			Vector3 newPos = rotate * vecA + new Vector3( 0, Height, 0 );
			// Before AddPhotoLighting has created a clone, the position is worked out but not
			// applied.
			if ( _lightingObject != null ) {
				_lightingObject.transform.localPosition = newPos;
			}
		}
		#endregion
		#endregion
	}
}
