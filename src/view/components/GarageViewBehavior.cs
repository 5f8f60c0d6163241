/*
 * Runs a garage screen with eight bike slots. Awake finds buttons by child path and sends their
 * clicks to local handlers, and SetUIData fills their labels and themes from a Hashtable.
 * LoadGarage reads the user profile proxy and, per slot, places and loads the screenshot layer,
 * shows or hides the slot button, and then calls LoadBikeNames to set names and logos. A bike
 * click plays the slot logo's blink animation and raises OnBikeSelected when it ends, with
 * selectedId and selectedIndex carrying the slot across that wait. LoadGarage must run before bike
 * clicks or name edits arrive, because it creates _bikeLogos.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using System;
using System.Collections;
using System.Collections.Generic;

using alsanex.ralleria.application;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.view.mediators;
using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components
{
	internal class GarageViewBehavior : MonoBehaviour  
	{
		/// <summary>
		/// Index i is the slot number: Awake gives each button the id i as a string, and LoadGarage
		/// reads entries 0 to 7, so the array is expected to hold at least eight entries.
		/// </summary>
		public BigIconButtonBehavior[] BikeButtons;
		public GameObject BikeShadowsTemplate;
		/// <summary>
		/// Only the first entry is used, and its parent must have an "InputButton" child for the
		/// tutorial button to be wired.
		/// </summary>
		public GameObject[] TutorialItems;

		/// <summary>
		/// Raised with the slot index and the name after it has been converted to upper case.
		/// </summary>
		public delegate void OnBikeNameEditedType(int index, string bikeName);
		public OnBikeNameEditedType OnBikeNameEdited;

		/// <summary>
		/// One Image per slot, found under "BikeLayer_i", that shows the slot's screenshot or stays
		/// fully transparent when the slot is empty.
		/// </summary>
		private Image[] _bikeLayers;


		/// <summary>
		/// Holds references to one slot's logo sub-objects. bckgcolor and textColor start white and
		/// are overwritten in LoadGarage with the themed colours, so dealer configurations can swap
		/// them later.
		/// </summary>
		private class BIKE_LOGO
		{
			public GameObject logoObject 						= null;
			public InputField bikeName 							= null;
			public Text bikeNameLabel							= null;
			public Image bikeLogo 								= null;
			public Image bikeLogoBackground						= null;
			public Color bckgcolor;
			public Color textColor;
			public Image favouriteIcon 							= null;

			public BIKE_LOGO(GameObject _logoObject, InputField _bikeName, Image _bikeLogo, Image _bikeLogoBackground, Text _bikeNameLabel, Image _favouriteIcon)
			{
				logoObject = _logoObject;
				bikeName = _bikeName;
				bikeNameLabel = _bikeNameLabel;
				bikeLogo = _bikeLogo;
				bikeLogoBackground = _bikeLogoBackground;
				bckgcolor = Color.white;
				textColor = Color.white;
				favouriteIcon = _favouriteIcon;
			}
		}
		/// <summary>
		/// Eight entries created in LoadGarage; an entry is null when "Logos/Logo_i" does not
		/// exist.
		/// </summary>
		private BIKE_LOGO[] _bikeLogos;

		
		public delegate void OnMenuButtonClickType(string id);
		public OnMenuButtonClickType OnClick;

		public delegate void OnGarageLoadedType();
		public OnGarageLoadedType OnGarageLoaded;


		private SmallIconButtonBehavior _compareButton							= null;
		private BigIconButtonBehavior _addNewBikeButton							= null;
		private BigIconButtonBehavior _moreConfigsButton						= null;
		private BigIconButtonBehavior _tutorialButton							= null;
		private Text _moreConfigsCount											= null;
		GameObject _configuredAtDealer											= null;

		private List<TutorialItem> _tutorials 						= new List<TutorialItem>();

		public delegate void OnButtonClickType(string id, int index);
		/// <summary>
		/// Raised with the clicked button's id string and the matching slot index.
		/// </summary>
		public OnButtonClickType OnBikeSelected;

		public GameObject Background;
		private BackgroundViewBehavior _BackgroundBehavior 			= null;







		void Awake()
		{
			Transform trans = null;

			if (Background != null)
			{
				_BackgroundBehavior = Background.GetComponent<BackgroundViewBehavior>();
			}


			trans = transform.Find("CompareButton");
			_compareButton = trans != null ? trans.gameObject.GetComponent<SmallIconButtonBehavior>() : null;
			if (_compareButton != null)
			{
				_compareButton.OnClick = OnClickHandler;
			}

			trans = transform.Find("AddNewBikeButton");
			_addNewBikeButton = trans != null ? trans.gameObject.GetComponent<BigIconButtonBehavior>() : null;
			if (_addNewBikeButton != null)
			{
				_addNewBikeButton.OnClick = OnClickHandler;
			}
			trans = transform.Find("AddNewBikeButton/Text/ConfiguredAtDealer");
			_configuredAtDealer = trans != null ? trans.gameObject : null;

			trans = transform.Find("MoreConfigsButton");
			_moreConfigsButton = trans != null ? trans.gameObject.GetComponent<BigIconButtonBehavior>() : null;
			if (_moreConfigsButton != null)
			{
				_moreConfigsButton.OnClick = OnClickHandler;
			}
			trans = transform.Find("MoreConfigsButton/Dot/Count");
			_moreConfigsCount = trans != null ? trans.gameObject.GetComponent<Text>() : null;


			// An alpha of 0 hides each bike button's own graphic while the button still receives
			// clicks, since a transparent Image still takes part in raycasts by default.
			if (BikeButtons.Length > 0)
			{
				for (int i = 0; i < BikeButtons.Length; ++i)
				{
					if (BikeButtons[i] != null)
					{
						Image image = BikeButtons[i].gameObject.GetComponent<Image>();
						if (image != null)
						{
							image.color = new Color(1f, 1f, 1f, 0f);
						}

						Hashtable buttonData = new Hashtable();
						// The id is the slot index as text; OnBikeClickHandler converts it back
						// with Convert.ToInt32.
						buttonData["id"] = i.ToString();
						BikeButtons[i].SetData(buttonData);
						BikeButtons[i].OnClick = OnBikeClickHandler;
					}
				}

				// This block is nested, so the tutorial is only set up when there is at least one
				// bike button.
				if (TutorialItems.Length > 0)
				{
					_tutorials.Add(new TutorialItem(TutorialItems[0], true));

					trans = TutorialItems[0].transform.parent.Find("InputButton");
					_tutorialButton = trans != null ? trans.GetComponent<BigIconButtonBehavior>() : null;
					if (_tutorialButton)
					{
						_tutorialButton.OnClick = OnClickHandler;
					}
				}
			}
		}


		/// <summary>
		/// Expects the Hashtable keys compareButton, addNewBikeButton, moreConfigsButton,
		/// configuredAtDealer (a table with a "label" string), tutorialButton and tutorials (an
		/// ArrayList).
		/// </summary>
		public void SetUIData(Hashtable data)
		{
			if (_compareButton != null)
			{
				_compareButton.SetData((Hashtable)data["compareButton"]);
				_compareButton.ApplyTheme();
			}

			if (_addNewBikeButton != null)
			{
				_addNewBikeButton.SetData((Hashtable)data["addNewBikeButton"]);
				_addNewBikeButton.ApplyTheme();
			}

			if (_moreConfigsButton != null)
			{
				_moreConfigsButton.SetData((Hashtable)data["moreConfigsButton"]);
				_moreConfigsButton.ApplyTheme();
			}

			if (_configuredAtDealer != null)
			{
				Text dealerText = _configuredAtDealer.GetComponentInChildren<Text>();
				if (dealerText != null)
				{
					dealerText.text = (string)((Hashtable)data["configuredAtDealer"])["label"];
				}
				SpriteThemer backgroundThemer = _configuredAtDealer.GetComponent<SpriteThemer>();
				if (backgroundThemer != null)
				{
					backgroundThemer.ApplyTheme();
				}
			}


			if (_tutorialButton)
			{
				_tutorialButton.SetData((Hashtable)data["tutorialButton"]);
			}


			// Only the first label is used, matching the single tutorial item created in Awake.
			ArrayList tutorialLabels = (ArrayList)data["tutorials"];
			if ((tutorialLabels != null) && (_tutorials.Count > 0))
			{
				_tutorials[0].SetLabel((string)tutorialLabels[0]);
			}
		}

		/// <summary>
		/// A count of 0 hides the count text, while any positive value shows it.
		/// </summary>
		public void SetMoreConfigCount(int count)
		{
			if (_moreConfigsCount != null)
			{
				_moreConfigsCount.text = count.ToString();
				_moreConfigsCount.gameObject.SetActive(count > 0);
			}
		}

		public void ShowConfiguredAtDealer(bool show)
		{
			if (_configuredAtDealer != null)
			{
				_configuredAtDealer.SetActive(show);
			}
		}

		public void ShowMoreConfigsButton(bool show)
		{
			if (_moreConfigsButton != null)
			{
				_moreConfigsButton.gameObject.SetActive(show);
			}
		}

		/// <summary>
		/// Awake adds at most one tutorial, so index 0 is the only valid value.
		/// </summary>
		public void SetShowTutorial(int index, bool showTutorial)
		{
			_tutorials[index].Show(showTutorial);
		}


		private void OnClickHandler(string id)
		{
			if (OnClick != null)
				OnClick(id);
		}

		/// <summary>
		/// The pending selection is held here between the click and the end of the blink animation,
		/// then reset to empty and -1.
		/// </summary>
		string selectedId = string.Empty;
		int selectedIndex = -1;
		/// <summary>
		/// Ids outside the BikeButtons range are ignored. A slot with a null logo raises nothing. A
		/// logo with a BlinkAnimation delays the event until the animation completes, and one
		/// without it raises OnBikeSelected at once.
		/// </summary>
		protected void OnBikeClickHandler(string aId)
		{
			int index = Convert.ToInt32(aId);
			if ((index < 0) || (index >= BikeButtons.Length))
			{
				return;
			}

			if (_bikeLogos[index] != null)
			{
				BlinkAnimation animation = _bikeLogos[index].logoObject.GetComponent<BlinkAnimation>();
				if (animation != null)
				{
					selectedId = aId;
					selectedIndex = index;
					// The callback is assigned, not added, so a second click before completion
					// overwrites selectedId and selectedIndex and only the later slot is reported.
					animation.OnAnimationCompleted = new BlinkAnimation.OnAnimationCompletedType(OnLogoAnimationCompleted);
					animation.Run();
				}
				else if (OnBikeSelected != null)
				{
					OnBikeSelected(aId, index);
				}
			}
		}

		protected void OnLogoAnimationCompleted()
		{
			if (OnBikeSelected != null)
			{
				OnBikeSelected(selectedId, selectedIndex);
			}

			selectedId = string.Empty;
			selectedIndex = -1;
		}

		/// <summary>
		/// Reads the PNG through a file URL with WWW, waits for it, and replaces the target Image's
		/// sprite with one that covers the whole texture and pivots at its centre.
		/// </summary>
		private IEnumerator LoadBikeImage(string aPath, Image aImage)
		{
			// Load the png
			string bikeScreenshotPath = "file:///" + aPath;
			
			// Check bike screenshot exist
			if(!System.IO.File.Exists(aPath)) 
			{
				yield return null;
			}
			
			// Load png texture
			WWW  wwwLoad = new WWW(bikeScreenshotPath);
			yield return wwwLoad;

			//replace sprite and texture
			if (aImage != null)
			{
				if (aImage.sprite != null)
				{
					DestroyImmediate(aImage.sprite, true);
				}
				aImage.sprite = Sprite.Create(wwwLoad.texture, new Rect(0f, 0f, wwwLoad.texture.width, wwwLoad.texture.height), new Vector2(0.5f, 0.5f));
				// White restores full alpha, because empty slots are set to alpha 0 in LoadGarage.
				aImage.color = Color.white;
			}


			//destroy unnecesary resources
			DestroyImmediate(wwwLoad.texture, true);
			wwwLoad.Dispose();
			wwwLoad = null;
			
			yield return null;
			// Runs one frame after disposal to release assets that are no longer referenced.
			Resources.UnloadUnusedAssets();  
		}




		/// <summary>
		/// Builds the eight garage slots from the user profile and returns early when the proxy
		/// cannot be retrieved. OnGarageLoaded is raised only after every slot and name has been
		/// set.
		/// </summary>
		public void LoadGarage()
		{
			Transform trans 						= null;
			Transform subTrans						= null;
			float layerScale						= 2.0f;
			float canvasScale						= 0.5f;

			trans = gameObject.transform.parent.transform;
			if (trans != null)
			{
				CanvasScaler canvasScaler = trans.gameObject.GetComponent<CanvasScaler>();
				if (canvasScaler != null)
				{
					canvasScale = canvasScaler.scaleFactor;
				}
			}
			// Undoes the canvas scale: a CanvasScaler scaleFactor of 0.5 gives a layerScale of 2.
			// When the parent has no CanvasScaler, the default 0.5 also gives 2.
			layerScale = 1.0f / canvasScale;

			UserProfileProxy userProfileProxy = RalleriaApplicationFacade.GetInstance().RetrieveProxy("UserProfileProxy") as UserProfileProxy;
			if (userProfileProxy == null)
			{
				return;
			}

			_bikeLayers = new Image[8];
			_bikeLogos = new BIKE_LOGO[8];

			List<Vector2> bikeScreenshotPositions = new List<Vector2>();
			List<Vector2> bikeScreenshotSizes = new List<Vector2>();
			// Fills one position and one size per slot index; they are read only for slots that
			// hold a configuration.
			userProfileProxy.GetBikeScreenshotPositions(ref bikeScreenshotPositions, ref bikeScreenshotSizes);

			trans = transform.Find("Logos");
			float uiScale = 1.0f;
			if ((trans != null) && (_BackgroundBehavior != null))
			{
				// For example, a background uiScale of 1.0 gives 0.75 on the "Logos" parent.
				uiScale = 0.75f * _BackgroundBehavior.uiScale;
				trans.localScale = new Vector3(uiScale, uiScale, 1.0f);
			}

			// Each logo's overall scale is z_value × uiScale × canvasScale, which equals
			// Screen.width / 2048. With Screen.width 1024, canvasScale 0.5 and uiScale 0.75,
			// z_value is about 2.67 and the result is 0.5.
			float z_value = Screen.width / 2048f / canvasScale / uiScale;

			for (int i = 0; i < 8; ++i)
			{
				trans = transform.Find("BikeLayer_" + i);
				_bikeLayers[i] = trans != null ? trans.gameObject.GetComponent<Image>() : null;
			}

			for (int i = 0; i < 8; ++i)
			{
				trans = transform.Find("Logos/Logo_" + i);
				if (trans != null)
				{
					trans.localScale = new Vector3(z_value, z_value, 1.0f);

					subTrans = trans.Find("NameEdit/InputField");
					InputField text = subTrans != null ? subTrans.gameObject.GetComponent<InputField>() : null;
					if (text != null)
					{
						int editIndex = 0;
						// The loop variable is copied so each closure captures its own slot. A
						// captured i is shared by every iteration, so all listeners would see 8.
						editIndex = i;
						text.onEndEdit.AddListener(delegate {
							OnBikeNameEditFinished(editIndex);
						});
					}

					subTrans = trans.Find("NameEdit/InputField/Text");
					Text textLabel = subTrans != null ? subTrans.gameObject.GetComponent<Text>() : null;

					subTrans = trans.Find("NameEdit/FavouriteIcon");
					Image favouriteIcon = subTrans != null ? subTrans.gameObject.GetComponent<Image>() : null;

					subTrans = trans.Find("Logo");
					Image image = subTrans != null ? subTrans.gameObject.GetComponent<Image>() : null;
					
					subTrans = trans.Find("Background");
					Image backgroundImage = subTrans != null ? subTrans.gameObject.GetComponent<Image>() : null;

					_bikeLogos[i] = new BIKE_LOGO(trans.gameObject, text, image, backgroundImage, textLabel, favouriteIcon); 
				}
				else
				{
					_bikeLogos[i] = null;
				}
				
				// retrieve positions of the buttons on the background
				trans = Background.transform.Find("AddNewBikeButtonPositions/ButtonPosition_" + i);

				bool isConfiguration = userProfileProxy.IsConfiguration(i);
				if (_bikeLayers[i] != null)
				{
					if (isConfiguration)
					{
						string bikeScreenshotPath = userProfileProxy.GetFileForBikeScreenshot(i, i);
						if (System.IO.File.Exists(bikeScreenshotPath))
						{
							// Run the coroutine for loading bike screenshot
							StartCoroutine(LoadBikeImage(bikeScreenshotPath, _bikeLayers[i]));
						}
						else
						{
							Logger.LogWarning("Missing garage screenshot for config " + i);
						}
						RectTransform rectTransform = _bikeLayers[i].gameObject.transform as RectTransform;

						// Anchor and pivot at the top-left, so positions are measured from the top
						// edge, and y is negated to move downward.
						rectTransform.anchorMin 			= new Vector2(0, 1);
						rectTransform.anchorMax				= new Vector2(0, 1);
						rectTransform.pivot 				= new Vector2(0, 1);
						
						float scaleFactor					= layerScale;
						Vector2 position 					= new Vector2(bikeScreenshotPositions[i].x * scaleFactor, -(bikeScreenshotPositions[i].y * scaleFactor));

						rectTransform.anchoredPosition 		= position;
						rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, bikeScreenshotSizes[i].x);
						rectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, bikeScreenshotSizes[i].y);

						float pivotScaleFactor 				= layerScale;
						// Sizes are set unscaled, but this localScale of layerScale multiplies
						// them just as the position was multiplied.
						rectTransform.localScale 			= new Vector3(pivotScaleFactor, pivotScaleFactor, pivotScaleFactor);
					}
					else
					{
						// An empty slot gets no sprite and alpha 0, so nothing of it is drawn.
						Color color						= Color.white;
						color.a							= 0.0f;
						_bikeLayers[i].sprite			= null;
						_bikeLayers[i].color			= color;
					}
				}
				
				// show the button only for slots that hold a configuration
				if (BikeButtons[i] != null)
				{
					BikeButtons[i].gameObject.SetActive(isConfiguration);
				}
			}

			if (_addNewBikeButton != null)
			{
				// -1 means no free configuration slot, which hides the add-new-bike button.
				int availableSlot = userProfileProxy.GetNextAvailableConfigurationSlot();
				_addNewBikeButton.gameObject.SetActive(availableSlot != -1);
			}

			// Themes are applied before the colours are read, so bckgcolor and textColor hold the
			// themed values and not the defaults.
			for (int i = 0; i < 8; ++i)
			{
				if (_bikeLogos[i] != null)
				{
					SpriteThemer bikeNameBackgroundThemer = null;
					Image bikeLogoBackground = _bikeLogos[i].bikeLogoBackground;
					if (bikeLogoBackground != null)
					{
						bikeNameBackgroundThemer = bikeLogoBackground.gameObject.GetComponent<SpriteThemer>();
					}
					if (bikeNameBackgroundThemer != null)
					{
						bikeNameBackgroundThemer.ApplyTheme();
					}
					Image favouriteIcon = _bikeLogos[i].favouriteIcon;
					bikeNameBackgroundThemer = favouriteIcon != null ? favouriteIcon.gameObject.GetComponent<SpriteThemer>() : null;
					if (bikeNameBackgroundThemer != null)
					{
						bikeNameBackgroundThemer.ApplyTheme();
					}

					_bikeLogos[i].bckgcolor = _bikeLogos[i].bikeLogoBackground.color;
					_bikeLogos[i].textColor = _bikeLogos[i].bikeNameLabel.color;
				}
			}
			// Runs after the captured colours are set, because LoadBikeNames swaps them for dealer
			// configurations.
			LoadBikeNames();

			if (OnGarageLoaded != null)
			{
				OnGarageLoaded();
			}
		}

		/// <summary>
		/// Upper-cases the edited name, writes it back into the field and forwards it. Indices
		/// outside 0 to 7 are ignored.
		/// </summary>
		public void OnBikeNameEditFinished(int index)
		{
			if ((index >= 0) && (index < 8))
			{
				if (_bikeLogos[index].bikeName != null)
				{
					string nameUpper = _bikeLogos[index].bikeName.text.ToUpper();
					_bikeLogos[index].bikeName.text = nameUpper;
					if (OnBikeNameEdited != null)
					{
						OnBikeNameEdited(index, nameUpper);
					}
				}
			}
		}

		/// <summary>
		/// Loads each slot's configuration from file. Slots without one hide their logo. Filled
		/// slots get the profile's bike name, an editable field and the "BikeImages/Logo_" sprite
		/// for the model code.
		/// </summary>
		public void LoadBikeNames()
		{
			UserProfileProxy userProfileProxy = RalleriaApplicationFacade.GetInstance().RetrieveProxy("UserProfileProxy") as UserProfileProxy;
			if (userProfileProxy == null)
			{
				return;
			}

			// foreach available configuration button, get the name from the profile and set it
			for (int i = 0; i < 8; ++i)
			{
				ModelConfigVO configuration = null;
				configuration = userProfileProxy.LoadConfigurationFromFile(i);
				bool isConfiguration = (configuration != null);

				if (_bikeLogos[i] != null)
				{
					_bikeLogos[i].logoObject.SetActive(isConfiguration);
					if (isConfiguration)
					{
						if (_bikeLogos[i].bikeName != null)
						{
							bool isCustomName = false;
							_bikeLogos[i].bikeName.text = userProfileProxy.GetBikeName(i, ref isCustomName);
							_bikeLogos[i].bikeName.interactable = true;
						}


						if (_bikeLogos[i].bikeLogo != null)
						{
							try
							{
								if (_bikeLogos[i].bikeLogo.sprite != null)
								{
									// The previous logo sprite is unloaded before the new one is
									// loaded from Resources, and any exception on the way is
									// logged rather than thrown.
									Resources.UnloadAsset(_bikeLogos[i].bikeLogo.sprite);
								}
								_bikeLogos[i].bikeLogo.sprite = Resources.Load<Sprite>("BikeImages/Logo_" + configuration.ModelData.Code);									
							}
							catch (Exception e)
							{
								Logger.Log("logo image not found: {0}", e);
							}
						}

						// Configured at the dealer
						if (configuration.IsDealerConfig)
						{
							if (_bikeLogos[i].bikeLogoBackground != null)
							{
								_bikeLogos[i].bikeLogoBackground.color = _bikeLogos[i].textColor;
							}

							if (_bikeLogos[i].bikeNameLabel != null)
							{
								_bikeLogos[i].bikeNameLabel.color = _bikeLogos[i].bckgcolor;
							}

							if (_bikeLogos[i].favouriteIcon != null)
							{
								_bikeLogos[i].favouriteIcon.gameObject.SetActive(true);
							}
						}
					}
				}
			}
		}
	}
}
