/*
 * Drives the bike selection screen. Awake finds the screen's child controls by fixed hierarchy
 * paths and routes their clicks to OnClick. InstantiateBikesCarousel then clones the carousel
 * template once, snapshots each bike's display text into _bikeInfo and subscribes to the
 * carousel's callbacks. Each selection change, and each write to Selected, raises
 * OnSelectionChanged, hides the first tutorial and reruns UpdateUI, which fills the labels, logo,
 * gallery button and premiere image from the _bikeInfo entry at the carousel's selected index. A
 * stop of the model arms a timer that Update uses to toggle the configure button's Animator "Play"
 * flag, and Cleanup tears the carousel down so it can be rebuilt.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using alsanex.ralleria.view.components.ui_themers;
using alsanex.ralleria.view.components.configurator;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.model.vo;

namespace alsanex.ralleria.view.components
{

	/// <summary>
	/// Sits on the root of the screen whose children carry the names searched in Awake; a missing
	/// child leaves its fields null, and the null checks below then skip that feature.
	/// </summary>
	internal class BikeSelectViewBehavior : MonoBehaviour
	{
		/// <summary>
		/// Raised with the id string that a wired button reports; clicking the model raises it with
		/// "configure".
		/// </summary>
		public delegate void OnMenuButtonClickType (string id);
		public OnMenuButtonClickType OnClick;

		// IS BIKE REQUEST NEW MODEL DOWNLOAD
		public delegate void OnModelLoadRequest(string model);
		/// <summary>
		/// The carousel's model requests are relayed here unchanged through OnRequestModelLoad.
		/// </summary>
		public OnModelLoadRequest OnRequestModel;

		public delegate void OnSelectionChangedType();
		/// <summary>
		/// Invoked before UpdateUI on each change, so listeners run while the labels still show the
		/// previous bike.
		/// </summary>
		public OnSelectionChangedType OnSelectionChanged;

		public GameObject BikesCarouselTemplate;

		public GameObject[] TutorialItems;

		/// <summary>
		/// Returns -1 until a carousel exists. The setter writes through to the carousel when one
		/// is present and calls OnBikeSelectionChanged in either case, so listeners are notified
		/// and the UI refreshed even without a carousel.
		/// </summary>
		public int Selected { get { return ( _bikesCarouselCmp != null ? _bikesCarouselCmp.Selected : -1 );} set { if( _bikesCarouselCmp != null ) { _bikesCarouselCmp.Selected = value;} OnBikeSelectionChanged();} }

		private GameObject _configureButton;
		private BigIconButtonBehavior _configureButtonCmp;
		private GameObject _overviewButton;
		private SmallIconButtonBehavior _overviewButtonCmp;
		private GameObject _viewSpecsButton;
		private BigIconButtonBehavior _viewSpecsButtonCmp;
		private GameObject _galleryButton;
		private BigIconButtonBehavior _galleryButtonCmp;

		private GameObject _titleLabel;
		private Text _titleLabelCmp;
		private GameObject _descriptionLabel;
		private Text _descriptionLabelCmp;
		private GameObject _priceLabel;
		private Text _priceLabelCmp;

		private GameObject _bikeName;
		private Text _bikeNameCmp;
		private GameObject _bikeLogo;
		private Image _bikeLogoCmp;
		private GameObject _bikeNameSeparator;
		private Image _bikeNameSeparatorCmp;

		private GameObject _wpImage;

		private GameObject _paginator;
		private PaginatorBehavior _paginatorCmp;

		private GameObject _bikesCarousel;
		private BikesCarousel _bikesCarouselCmp;

		/// <summary>
		/// GameObjects whose BaseThemer ApplyTheme runs in insertion order; filled in Awake.
		/// </summary>
		private ArrayList _themeableUIControls = new ArrayList();

		/// <summary>
		/// CanvasGroups faded together by OnUpdateUIAnimation; only objects that carry a
		/// CanvasGroup are added.
		/// </summary>
		private List<CanvasGroup> _uiAlphaGroup = new List<CanvasGroup>();

		private List<TutorialItem> _tutorials = new List<TutorialItem>();
		private BigIconButtonBehavior _tutorialButton;

		/// <summary>
		/// Per-bike snapshot of display strings and flags, built in CopyBikeInfo. CopyBikeInfo
		/// never sets hasGallery, so it keeps its default of true.
		/// </summary>
		private  class BIKE_INFO
		{
			public string productName 	= string.Empty;
			public string title 		= string.Empty;
			public string description 	= string.Empty;
			public string price			= string.Empty;

			public bool   hasGallery	= true;
			public string modelCode		= string.Empty;
			public bool   isPremiere	= true;

			public BIKE_INFO()
			{
				productName	 = string.Empty;
				title 		 = string.Empty; 
				description  = string.Empty;
				price		 = string.Empty;
				hasGallery 	 = (true);
				modelCode	 = string.Empty;
				isPremiere   = true;
			}
		}

		/// <summary>
		/// UpdateUI indexes this list by the carousel's Selected, so its order has to match the
		/// bike list given to Populate.
		/// </summary>
		private List<BIKE_INFO> _bikeInfo = new List<BIKE_INFO>();


		private Animator _configButtonAnimator;
		/// <summary>
		/// Countdown in seconds; a value of 0 or below means idle and Update leaves it alone.
		/// </summary>
		private float    _configButtonAnimTimer;
		/// <summary>
		/// Period between Play toggles. With the default 3.0 the flag flips at a model stop and
		/// again every 3 seconds. A value of 0 or less stops the repeating after the next expiry.
		/// </summary>
		public  float    ConfigButtonIdleAnimationTimer = 3.0f;

		// ============================================================================ //
		//                                                                              //
		// COMMON FUNCTIONS                                                             //
		//                                                                              //
		// ============================================================================ //

		public void Awake()
		{
			Transform tempTransform = null;

			// Each lookup follows one pattern: Find by path relative to this transform, keep the
			// GameObject if found, then register it for theming or fading and fetch its component.
			tempTransform = this.transform.Find("ConfigureButton");
			_configureButton = tempTransform != null ? tempTransform.transform.gameObject : null;
			if(_configureButton != null)
			{
				_themeableUIControls.Add(_configureButton);
				// The button component may sit on a descendant. The Animator is read from the
				// object carrying that component, not from the ConfigureButton root.
				_configureButtonCmp = _configureButton.GetComponentInChildren<BigIconButtonBehavior>();
				if(_configureButtonCmp != null)
				{
					_configureButtonCmp.OnClick = OnButtonClickHandler;
					_configButtonAnimator = _configureButtonCmp.gameObject.GetComponent<Animator>();
				}
			}

			tempTransform = this.transform.Find("OverviewButton");
			_overviewButton = tempTransform != null ? tempTransform.transform.gameObject : null;
			if( _overviewButton != null )
			{
				_themeableUIControls.Add(_overviewButton);
				_overviewButtonCmp = _overviewButton.GetComponentInChildren<SmallIconButtonBehavior>();
				if( _overviewButtonCmp )
				{
					_overviewButtonCmp.OnClick = OnButtonClickHandler;
				}
			}
			
			// These buttons are nested under DescriptionLabel, so fading that label's CanvasGroup
			// fades them too.
			tempTransform = this.transform.Find("DescriptionLabel/Separator/ViewSpecsButton");
			_viewSpecsButton = tempTransform != null ? tempTransform.transform.gameObject : null;
			if( _viewSpecsButton != null )
			{
				_themeableUIControls.Add(_viewSpecsButton);
				_viewSpecsButtonCmp = _viewSpecsButton.GetComponentInChildren<BigIconButtonBehavior>();
				if( _viewSpecsButtonCmp )
				{
					_viewSpecsButtonCmp.OnClick = OnButtonClickHandler;
				}
			}
			
			tempTransform = this.transform.Find("DescriptionLabel/Separator/GalleryButton");
			_galleryButton = tempTransform != null ? tempTransform.transform.gameObject : null;
			if( _galleryButton != null )
			{
				_themeableUIControls.Add(_galleryButton);
				_galleryButtonCmp = _galleryButton.GetComponentInChildren<BigIconButtonBehavior>();
				if( _galleryButtonCmp )
				{
					_galleryButtonCmp.OnClick = OnButtonClickHandler;
				}
			}
			
			tempTransform = this.transform.Find("DescriptionLabel/TitleLabel");
			_titleLabel = tempTransform != null ? tempTransform.transform.gameObject : null;
			if(_titleLabel != null)
			{
				_themeableUIControls.Add(_titleLabel);
				_titleLabelCmp = _titleLabel.GetComponent<Text>();
			}

			tempTransform = this.transform.Find("DescriptionLabel");
			_descriptionLabel = tempTransform != null ? tempTransform.transform.gameObject : null;
			if(_descriptionLabel != null)
			{
				// Only objects that have a CanvasGroup join the fade list; the label is still
				// themed without one.
				CanvasGroup alphaGroup = _descriptionLabel.GetComponent<CanvasGroup>();
				if(alphaGroup)
				{
					_uiAlphaGroup.Add(alphaGroup);
				}

				_themeableUIControls.Add(_descriptionLabel);
				_descriptionLabelCmp = _descriptionLabel.GetComponent<Text>();
			}

			tempTransform = this.transform.Find("PriceLabel");
			_priceLabel = tempTransform != null ? tempTransform.transform.gameObject : null;
			if(_priceLabel != null)
			{
				CanvasGroup alphaGroup = _priceLabel.GetComponent<CanvasGroup>();
				if(alphaGroup)
				{
					_uiAlphaGroup.Add(alphaGroup);
				}
				
				_themeableUIControls.Add(_priceLabel);
				_priceLabelCmp = _priceLabel.GetComponent<Text>();
			}

			tempTransform = this.transform.Find("DescriptionLabel/TitleLabel/BikeName");
			_bikeName = tempTransform != null ? tempTransform.transform.gameObject : null;
			if(_bikeName != null)
			{
				CanvasGroup alphaGroup = _bikeName.GetComponent<CanvasGroup>();
				if(alphaGroup)
				{
					_uiAlphaGroup.Add(alphaGroup);
				}

				_themeableUIControls.Add(_bikeName);
				_bikeNameCmp = _bikeName.GetComponent<Text>();
			}

			tempTransform = this.transform.Find("DescriptionLabel/TitleLabel/BikeLogo");
			_bikeLogo = tempTransform != null ? tempTransform.transform.gameObject : null;
			if(_bikeLogo != null)
			{
				// The logo is not themed and starts hidden; UpdateUI shows it only when a logo
				// sprite exists for the selected model.
				_bikeLogoCmp = _bikeLogo.GetComponent<Image>();

				_bikeLogo.SetActive(false);
			}

			tempTransform = this.transform.Find("DescriptionLabel/TitleLabel/BikeName/BikeNameSeparator");
			_bikeNameSeparator = tempTransform != null ? tempTransform.transform.gameObject : null;
			if(_bikeNameSeparator != null)
			{
				_themeableUIControls.Add(_bikeNameSeparator);
				_bikeNameSeparatorCmp = _bikeNameSeparator.GetComponent<Image>();
			}
			
			// Only faded here, not themed; UpdateUI shows it per bike from isPremiere.
			tempTransform = this.transform.Find("WorldPremiereLogo");
			_wpImage = tempTransform != null ? tempTransform.transform.gameObject : null;
			if(_wpImage != null)
			{
				CanvasGroup alphaGroup = _wpImage.GetComponent<CanvasGroup>();
				if(alphaGroup)
				{
					_uiAlphaGroup.Add(alphaGroup);
				}
			}

			tempTransform = this.transform.Find("Paginator");
			_paginator = tempTransform != null ? tempTransform.transform.gameObject : null;
			if( _paginator != null ) 
			{
				// The paginator is themed later, in InstantiateBikesCarousel, after Init.
				_paginatorCmp = _paginator.GetComponentInChildren<PaginatorBehavior>();
			}

			// Only the first entry is wrapped, which is why SetShowTutorial callers and SetUIData
			// use index 0.
			if(TutorialItems.Length > 0)
			{
				_tutorials.Add (new TutorialItem(TutorialItems[0], true));


				// The tutorial button is the InputButton sibling of the first tutorial item, and
				// its clicks go through the same OnClick path as the other buttons.
				tempTransform = TutorialItems[0].transform.parent.Find("InputButton");
				_tutorialButton = tempTransform != null ? tempTransform.GetComponent<BigIconButtonBehavior>() : null;
				if(_tutorialButton != null)
				{
					_tutorialButton.OnClick = OnButtonClickHandler;
				}
			}
		}

		/// <summary>
		/// Toggles the carousel component's enabled flag; does nothing before the carousel exists
		/// or after Cleanup.
		/// </summary>
		public void EnableCarouselInput(bool enable)
		{
			if(_bikesCarouselCmp != null)
			{
				_bikesCarouselCmp.enabled = enable;
			}
		}

		public void SetShowTutorial(int index, bool showTutorial)
		{
			if(index < _tutorials.Count)
			{
				_tutorials[index].Show(showTutorial);
			}
		}

		/// <summary>
		/// If a carousel already exists, this only re-enables input and returns. It neither
		/// re-reads bikes nor refreshes the UI, so new bike data takes effect only after Cleanup.
		/// </summary>
		public void InstantiateBikesCarousel(List<ModelVO> bikes, Dictionary<string, bool> premiereBikes)
		{
			if(_bikesCarousel != null)
			{
				EnableCarouselInput(true);
				return;
			}

			if(BikesCarouselTemplate != null)
			{
				// Created at the origin with no parent, outside this UI hierarchy; Cleanup
				// destroys it explicitly.
				_bikesCarousel = GameObject.Instantiate(BikesCarouselTemplate, Vector3.zero, Quaternion.identity) as GameObject;
				if(_bikesCarousel != null)
				{
					_bikesCarouselCmp = _bikesCarousel.GetComponent<BikesCarousel>();
					if(_bikesCarouselCmp != null)
					{
						// Bike info is copied before the callbacks are hooked and before Populate,
						// so a selection callback raised while populating can already read
						// _bikeInfo.
						CopyBikeInfo(bikes, premiereBikes);
						
						_bikesCarouselCmp.OnSelectionChanged = OnBikeSelectionChanged;
						_bikesCarouselCmp.OnUINeedsUpdate = OnUpdateUIAnimation;		
						_bikesCarouselCmp.OnRequestModel = OnRequestModelLoad;
                        _bikesCarouselCmp.OnModelClicked = OnModelClicked;
                        _bikesCarouselCmp.OnModelMovementStopped = OnModelMovementStopped;

						_bikesCarouselCmp.Populate(bikes);
						
						if( _paginatorCmp != null )
						{
							// The page count comes from _bikeInfo, not bikes. If bikes was empty,
							// CopyBikeInfo kept the previous list, and that list's count is used.
							_paginatorCmp.Init(_bikeInfo.Count, 0);
						}

						// HACK : get all shared assets (buttons and scrollbar) to use the proper theme.
						if( _paginatorCmp != null )
						{
							List<GameObject> themeableElements = new List<GameObject>();
							GameObject scrollbarTrackHandle = null;

							// The lists are passed by ref so the paginator can fill them; a null
							// handle is skipped below.
							_paginatorCmp.GetThemeableElements(ref themeableElements, ref scrollbarTrackHandle);
							foreach (GameObject ge in themeableElements)
							{
								SpriteThemer st = ge.GetComponent<SpriteThemer>();
								if(st != null){st.ApplyTheme();}
							}

							if(scrollbarTrackHandle != null)
							{
								SpriteThemer st = scrollbarTrackHandle.GetComponent<SpriteThemer>();
								if(st != null){st.ApplyTheme();}
							}
						}
					}
				}
			}
			
			// Also runs when the template or its BikesCarousel is missing; UpdateUI then does
			// nothing because it checks the carousel first.
			UpdateUI();
		}

		public void SetCurrentModel(GameObject aModel, bool aInitPosition = false)
		{
			if(_bikesCarouselCmp != null)
			{
				// Forwarded unchanged; ignored when no carousel exists.
				_bikesCarouselCmp.SetCurrentModel(aModel, aInitPosition);
			}
		}

		/// <summary>
		/// Rebuilds _bikeInfo from scratch; a null or empty list returns early and keeps the
		/// current list. Name, title and description fall back to empty when ModelDetails is null.
		/// The premiere flag tests only for the key, so premiereBikes { "X": false } still marks
		/// bike X as premiere.
		/// </summary>
		private void CopyBikeInfo(List<ModelVO> bikes, Dictionary<string, bool> premiereBikes)
		{
			if(bikes == null || bikes.Count == 0)
			{
				return;
			}

			_bikeInfo = new List<BIKE_INFO>();
			for(int i = 0; i < bikes.Count; ++i)
			{
				BIKE_INFO binfo   = new BIKE_INFO();
				binfo.productName = bikes[i].ModelDetails != null ? bikes[i].ModelDetails.ProductName		: string.Empty;
				binfo.title       = bikes[i].ModelDetails != null ? bikes[i].ModelDetails.OverviewHeader 	: string.Empty;
				binfo.price 	  = bikes[i].GetPriceString(null, true);
				binfo.description = bikes[i].ModelDetails != null ? bikes[i].ModelDetails.IntroShort		: string.Empty;
				binfo.modelCode	  = bikes[i].Code;
				binfo.isPremiere  = premiereBikes.ContainsKey(bikes[i].Code);

				_bikeInfo.Add(binfo);
			}
		}

		/// <summary>
		/// The carousel component is cleaned first, while its object still exists, and then the
		/// object is destroyed. Clearing both fields lets InstantiateBikesCarousel build a fresh
		/// carousel and makes Selected return -1.
		/// </summary>
		public void Cleanup()
		{
			if(_bikesCarouselCmp != null)
			{
				_bikesCarouselCmp.Cleanup();
				_bikesCarouselCmp = null;
			}

			if(_bikesCarousel != null)
			{
				Destroy(_bikesCarousel);
				_bikesCarousel = null;
			}
		}

		/// <summary>
		/// Runs each registered object's BaseThemer, then lets the three big buttons theme
		/// themselves, then gives the separator an extra SpriteThemer pass. The overview button
		/// gets only the BaseThemer pass of its object.
		/// </summary>
		public void ApplyTheme()
		{
			foreach (GameObject ge in _themeableUIControls)
			{
				BaseThemer bt = ge.GetComponent<BaseThemer>();
				if(bt != null){bt.ApplyTheme();}
			}

			if(_configureButtonCmp != null){_configureButtonCmp.ApplyTheme();}
			if(_viewSpecsButtonCmp != null){_viewSpecsButtonCmp.ApplyTheme();}
			if(_galleryButtonCmp != null){_galleryButtonCmp.ApplyTheme();}

			if(_bikeNameSeparatorCmp != null)
			{
				SpriteThemer st = _bikeNameSeparatorCmp.gameObject.GetComponent<SpriteThemer>();
				if(st !=null){st.ApplyTheme();}
			}
		}

		/// <summary>
		/// Reads the keys configureButton, overviewButton, viewSpecsButton, galleryButton,
		/// tutorialButton and tutorials. A missing key yields null from the Hashtable, and that
		/// null is passed on to SetData. Only the first string in tutorials is used, as the label
		/// of the single tutorial item.
		/// </summary>
		public void SetUIData(Hashtable data)
		{
			if(_configureButtonCmp != null){_configureButtonCmp.SetData( (Hashtable)data["configureButton"] );}
			if(_overviewButtonCmp  != null){_overviewButtonCmp.SetData( (Hashtable)data["overviewButton"] );}
			if(_viewSpecsButtonCmp != null){_viewSpecsButtonCmp.SetData( (Hashtable)data["viewSpecsButton"] );}
			if(_galleryButtonCmp   != null){_galleryButtonCmp.SetData( (Hashtable)data["galleryButton"] );}
			if(_tutorialButton     != null){_tutorialButton.SetData( (Hashtable)data["tutorialButton"] );}

			ArrayList tutorials = (ArrayList)data["tutorials"];
			if(tutorials != null && _tutorials.Count > 0)
			{
				_tutorials[0].SetLabel( (string)tutorials[0] );
			}
		}


		// ============================================================================ //
		//                                                                              //
		// UI FUNCTIONS                                                                 //
		//                                                                              //
		// ============================================================================ //

		private void UpdateUI()
		{
			// Does nothing without a carousel. The paginator follows Selected even when it is out
			// of range, but the labels, logo and flags change only for an index inside _bikeInfo.
			// With Selected at -1 or past the end, they keep showing the previous bike.
			if( _bikesCarouselCmp != null )
			{
				if(_paginatorCmp != null)
				{
					_paginatorCmp.CurrentPosition = _bikesCarouselCmp.Selected;
				}

				if( _bikesCarouselCmp.Selected >= 0 && _bikesCarouselCmp.Selected < _bikeInfo.Count )
				{
					if(_titleLabelCmp != null)
					{
						_titleLabelCmp.text = _bikeInfo[ _bikesCarouselCmp.Selected ].title;
					}
					
					if(_descriptionLabelCmp != null)
					{
						_descriptionLabelCmp.text = _bikeInfo[ _bikesCarouselCmp.Selected ].description;
					}
					
					if(_priceLabelCmp != null)
					{
						_priceLabelCmp.text = _bikeInfo[ _bikesCarouselCmp.Selected ].price;
					}

					if(_bikeNameCmp != null)
					{
						_bikeNameCmp.text  = _bikeInfo[ _bikesCarouselCmp.Selected ].productName;
					}
					
					// The sprite is looked up by model code on each refresh; code "ABC" loads the
					// path ending in "Logo_ABC". Resources.Load returns null when nothing is
					// there. A found logo replaces the text name and its separator; otherwise the
					// name and separator show and the logo hides.
					Sprite modelLogoImage = Resources.Load<Sprite>("Segments/Current/Resources/BikeSelectLogos/Logo_"+_bikeInfo[ _bikesCarouselCmp.Selected ].modelCode);

					if(_bikeNameSeparator != null)
					{
						_bikeNameSeparator.SetActive( modelLogoImage == null );
					}
					
					if(_bikeName != null)
					{
						_bikeName.SetActive( modelLogoImage == null );
					}
					
					if(_bikeLogo != null)
					{
						_bikeLogo.SetActive( modelLogoImage != null );
					}

					// The sprite is assigned only when found, so a hidden logo keeps its last
					// sprite.
					if(modelLogoImage != null && _bikeLogoCmp != null)
					{					
						_bikeLogoCmp.sprite = modelLogoImage;
					}

					if( _galleryButton != null)
					{
						_galleryButton.SetActive( _bikeInfo[ _bikesCarouselCmp.Selected ].hasGallery );
					}

					if(_wpImage != null)
					{
						_wpImage.SetActive( _bikeInfo[ _bikesCarouselCmp.Selected ].isPremiere );
					}
				}
			}
		}

		// ============================================================================ //
		//                                                                              //
		// EVENT HANDLERS                                                               //
		//                                                                              //
		// ============================================================================ //

		private void OnButtonClickHandler(string buttonId)
		{
			// Shared handler for every wired button; the id comes from the button itself.
			if(OnClick != null)
			{
				OnClick(buttonId);
			}
		}

		private void OnBikeSelectionChanged()
		{			
			// Reached from the carousel's selection callback and from the Selected setter.
			if(OnSelectionChanged != null)
			{
				OnSelectionChanged();
			}

			// Every change hides the first tutorial, and it stays hidden until SetShowTutorial
			// shows it again.
			SetShowTutorial (0, false);
			UpdateUI();
		}

		private void OnRequestModelLoad(string aModel)
		{
			if(OnRequestModel != null)
			{
				OnRequestModel(aModel);
			}
		}

		private void OnModelClicked()
		{
            // Clicking the model acts like the configure button.
            OnClick("configure");
        }

        private void OnModelMovementStopped()
        {
            // Flips Play at once, then rearms the timer so Update flips it again after a full
            // period. Each later stop restarts the countdown from the full period.
            if(_configButtonAnimator != null)
            {
                _configButtonAnimator.SetBool("Play", !_configButtonAnimator.GetBool("Play"));
            }
			_configButtonAnimTimer = ConfigButtonIdleAnimationTimer;
        }


		private void OnUpdateUIAnimation(float value)
		{
			// The same value goes to every collected group, and CanvasGroup alpha also applies to
			// each group's children.
			foreach(CanvasGroup cg in _uiAlphaGroup)
			{
				cg.alpha = value;
			}
		}

		public int GetSelectedBikeIndex()
		{
			// Same value as the Selected getter, without the setter's notifications.
			return _bikesCarouselCmp != null ? _bikesCarouselCmp.Selected : -1;
		}



		// ============================================================================ //
		//                                                                              //
		// UPDATE CYCLE                                                                 //
		//                                                                              //
		// ============================================================================ //

		private void Update()
		{
			// Counts down only while armed. On expiry it rearms instead of stopping, so after the
			// first stop the flag keeps toggling, at 3, 6 and 9 seconds with the default period.
			if(_configButtonAnimTimer > 0)
			{
				_configButtonAnimTimer -= Time.deltaTime;
				if(_configButtonAnimTimer <= 0)
				{
					_configButtonAnimTimer = ConfigButtonIdleAnimationTimer;
					if(_configButtonAnimator != null)
					{
						_configButtonAnimator.SetBool("Play", !_configButtonAnimator.GetBool("Play"));
					}
				}
			}
		}
	}
}
