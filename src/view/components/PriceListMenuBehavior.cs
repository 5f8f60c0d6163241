/*
 * Drives a price list panel for a configured bike. Awake finds child UI elements by path and wires
 * their callbacks, SetUIData fills labels and applies themers from a Hashtable, and Refresh stores
 * the ModelConfigVO and rebuilds one row per non-default part from ItemTemplate, stacked top to
 * bottom. Flipping a row's on/off switch or either toggle button recomputes the price through
 * UpdatePrice, which needs the config stored by Refresh, and then raises OnSelectionChanged.
 * Update enlarges the list a couple of frames after Refresh so the disclaimer text on the last row
 * has been laid out. AdvanceNextTutorial shows each of the two tutorials once per user profile.
 */
using alsanex.ralleria.application;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.view.components.ui_themers;

using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Logger = alsanex.ralleria.utilities.logging.Logger;
using Math = System.Math;

namespace alsanex.ralleria.view.components
{
	public class PriceListMenuBehavior : MonoBehaviour
	{
		/// <summary>
		/// Callbacks for the owner of this panel; OnClick receives whatever id the close button and
		/// the two tutorial input buttons pass through OnButtonClick.
		/// </summary>
		public delegate void OnButtonClickType(string id);
		public delegate void OnPartItemClickedType(PartVO part);
		public delegate void OnDeleteItemType(PartVO partVo);
		public delegate void OnChanged(string id);
		
		
		public OnButtonClickType OnClick;
		public OnPartItemClickedType OnPartItemClicked;
		public OnDeleteItemType OnDeleteItem;
		/// <summary>
		/// Raised only with the string "toggle", after the price has already been recomputed.
		/// </summary>
		public OnChanged OnSelectionChanged;
		/// <summary>
		/// Cloned once per shown part; its rect height is used as the fixed row spacing and as the
		/// per-row share of the list height.
		/// </summary>
		public GameObject ItemTemplate;
		/// <summary>
		/// Parent of the cloned rows; its height is set to rows times template height in Refresh
		/// and enlarged again in Update.
		/// </summary>
		public GameObject ItemList;
		/// <summary>
		/// Used only when it holds at least two elements, and only the first two are wrapped into
		/// _tutorials.
		/// </summary>
		public GameObject[] TutorialItems;


		private Text _titleLabel;
		private Image _bikeLogo; 
		private Text _bikeColorLabel;
		private Text _partCountLabel;
		private Text _accessoriesLabel;
		private Text _priceLabel;
		private Text _bikePriceToggleLabel;
		private Text _absToggleLabel;

		private ToggleButtonBehavior _bikePriceToggleButton;
		private ToggleButtonBehavior _absToggleButton;

		private List<TutorialItem> _tutorials = new List<TutorialItem>();
		/// <summary>
		/// Minus one means no tutorial has been opened yet, so CloseCurrentTutorial does nothing.
		/// </summary>
		private int    _currentTutorial = -1;

		private SmallIconButtonBehavior _closeButtonCmp;
		/// <summary>
		/// Holds PART_ITEM entries in row order, so a row's position here equals the index captured
		/// by its button listeners.
		/// </summary>
		private ArrayList _partItems = new ArrayList();

		private Text	_disclaimerText;
		private Image	_topSeparator;
		private Image	_bottomSeparator;

		private BigIconButtonBehavior _tutorialButton_0;
		private BigIconButtonBehavior _tutorialButton_1;

		/// <summary>
		/// Copied into each row by FillItemData, so a replacement from SetUIData only reaches rows
		/// built by a later Refresh.
		/// </summary>
		private string _partExcludedString = "I ALREADY HAVE THIS ITEM";

		/// <summary>
		/// Frame countdown: Refresh sets it to 2 and Update decrements it, resizing the list on the
		/// frame it reaches 0.
		/// </summary>
		private int _updateListSizeWithDisclaimer		= 0;

		/// <summary>
		/// Null until Refresh runs; UpdatePrice and OnDeleteClicked do nothing while it is null.
		/// </summary>
		private ModelConfigVO _config;

		/// <summary>
		/// Every lookup is optional: a missing child leaves its field null and all later code that
		/// uses it skips that element.
		/// </summary>
		private void Awake()
		{
			Transform temp = null;

			//buttons
			temp = transform.Find("CloseButton");
			_closeButtonCmp = temp != null ? temp.gameObject.GetComponent<SmallIconButtonBehavior>() : null;
			if (_closeButtonCmp != null) { _closeButtonCmp.OnClick = OnButtonClick; }

			temp = transform.Find("Title");
			_titleLabel = temp != null ? temp.gameObject.GetComponent<Text>() : null;

			temp = transform.Find("BikeInfo/BikeLogo");
			_bikeLogo = temp != null ? temp.gameObject.GetComponent<Image>() : null;
			temp = transform.Find("BikeInfo/BikeColor");
			_bikeColorLabel = temp != null ? temp.gameObject.GetComponent<Text>() : null;

			temp = transform.Find("ConfigInfo/PartCount");
			_partCountLabel = temp != null ? temp.gameObject.GetComponent<Text>() : null;
			temp = transform.Find("ConfigInfo/PartCount/AccessoryLabel");
			_accessoriesLabel = temp != null ? temp.gameObject.GetComponent<Text>() : null;

			temp = transform.Find("ConfigInfo/PriceLabel");
			_priceLabel = temp != null ? temp.gameObject.GetComponent<Text>() : null;

			temp = transform.Find("ToggleButtons/BikePriceToggleButton");
			_bikePriceToggleButton = temp != null ? temp.gameObject.GetComponent<ToggleButtonBehavior>() : null;
			// Both toggle buttons share one handler, so changing either one recomputes the price
			// from the states of both.
			if (_bikePriceToggleButton != null) { _bikePriceToggleButton.OnToggled = OnToggledButtonChanged; }

			temp = transform.Find("ToggleButtons/AbsToggleButton");
			_absToggleButton = temp != null ? temp.gameObject.GetComponent<ToggleButtonBehavior>() : null;
			if (_absToggleButton != null) { _absToggleButton.OnToggled = OnToggledButtonChanged; }

			temp = transform.Find("ToggleButtons/BikePriceToggleButton/Label");
			_bikePriceToggleLabel = temp != null ? temp.gameObject.GetComponent<Text>() : null;

			temp = transform.Find("ToggleButtons/AbsToggleButton/Label");
			_absToggleLabel = temp != null ? temp.gameObject.GetComponent<Text>() : null;

			temp = transform.Find("ToggleButtons/TopSeparator");
			_topSeparator = temp != null ? temp.gameObject.GetComponent<Image>() : null;
		
			temp = transform.Find("ToggleButtons/BottomSeparator");
			_bottomSeparator = temp != null ? temp.gameObject.GetComponent<Image>() : null;

			// The input button for each tutorial is looked up as a sibling named "InputButton"
			// under the tutorial item's parent.
			if(TutorialItems.Length > 1)
			{
				_tutorials.Add(new TutorialItem(TutorialItems[0], true));
				_tutorials.Add(new TutorialItem(TutorialItems[1], true));
				temp = TutorialItems[0].transform.parent.Find("InputButton");
				_tutorialButton_0 = temp != null ? temp.GetComponent<BigIconButtonBehavior>() : null;
				if(_tutorialButton_0 != null)
				{
					_tutorialButton_0.OnClick = OnButtonClick;
				}

				temp = TutorialItems[1].transform.parent.Find("InputButton");
				_tutorialButton_1 = temp != null ? temp.GetComponent<BigIconButtonBehavior>() : null;
				if(_tutorialButton_1 != null)
				{
					_tutorialButton_1.OnClick = OnButtonClick;
				}
			}
		}

		/// <summary>
		/// Expects nested Hashtables that carry their text under "label"; most sections are applied
		/// only when their key exists and their target was found in Awake.
		/// </summary>
		public void SetUIData(Hashtable data)
		{
			if(_closeButtonCmp != null)
			{
				_closeButtonCmp.SetData((Hashtable)data["closeButton"]);
				_closeButtonCmp.ApplyTheme();
			}

			if(_titleLabel != null && data.ContainsKey("title"))
			{
				_titleLabel.text = (string)((Hashtable)data["title"])["label"];
			}
			
			if(_accessoriesLabel != null && data.ContainsKey("accessoriesAdded"))
			{
				_accessoriesLabel.text = (string)((Hashtable)data["accessoriesAdded"])["label"];
				LabelThemer themer = _accessoriesLabel.gameObject.GetComponent<LabelThemer>();
				if (themer != null)
				{
					themer.ApplyTheme();
				}
			}

			if (_bikePriceToggleLabel != null && data.ContainsKey("bikePriceToggle"))
			{
				_bikePriceToggleLabel.text = (string)((Hashtable)data["bikePriceToggle"])["label"];
			}
			
			if (_absToggleLabel != null && data.ContainsKey("absToggle"))
			{
				_absToggleLabel.text = (string)((Hashtable)data["absToggle"])["label"];
			}

			// A single "toggleButton" entry supplies the left and right strings for both toggle
			// buttons.
			if (_bikePriceToggleButton != null && data.ContainsKey("toggleButton"))
			{
				_bikePriceToggleButton.LeftSideString = (string)((Hashtable)data["toggleButton"])["left_label"];
				_bikePriceToggleButton.RightSideString = (string)((Hashtable)data["toggleButton"])["right_label"];

				GameObject leftBg = null, rightBg = null;
				_bikePriceToggleButton.GetThemeableElements(ref leftBg, ref rightBg);

				if (leftBg != null)
				{
					SpriteThemer themer = leftBg.GetComponent<SpriteThemer>();
					if (themer != null)
					{
						themer.ApplyTheme();
					}
				}
				if (rightBg != null)
				{
					SpriteThemer themer = rightBg.GetComponent<SpriteThemer>();
					if (themer != null)
					{
						themer.ApplyTheme();
					}
				}


				// In the "MT" segment the label stays white whether the button is on or off.
				if (RalleriaApplicationFacade.APP_SEGMENT_NAME == "MT")
				{
					_bikePriceToggleButton.OnLabelColor = Color.white;
					_bikePriceToggleButton.OffLabelColor = Color.white;
				}
			}
			
			if (_absToggleButton != null && data.ContainsKey("toggleButton"))
			{
				_absToggleButton.LeftSideString = (string)((Hashtable)data["toggleButton"])["left_label"];
				_absToggleButton.RightSideString = (string)((Hashtable)data["toggleButton"])["right_label"];
				
				GameObject leftBg = null, rightBg = null;
				_absToggleButton.GetThemeableElements(ref leftBg, ref rightBg);
				
				if (leftBg != null)
				{
					SpriteThemer themer = leftBg.GetComponent<SpriteThemer>();
					if (themer != null)
					{
						themer.ApplyTheme();
					}
				}
				if (rightBg != null)
				{
					SpriteThemer themer = rightBg.GetComponent<SpriteThemer>();
					if (themer != null)
					{
						themer.ApplyTheme();
					}
				}


				if (RalleriaApplicationFacade.APP_SEGMENT_NAME == "MT")
				{
					_absToggleButton.OnLabelColor = Color.white;
					_absToggleButton.OffLabelColor = Color.white;
				}
			}

			if (_topSeparator != null)
			{
				SpriteThemer themer = _topSeparator.gameObject.GetComponent<SpriteThemer>();
				if (themer != null)
				{
					themer.ApplyTheme();
				}
			}

			if (_bottomSeparator != null)
			{
				SpriteThemer themer = _bottomSeparator.gameObject.GetComponent<SpriteThemer>();
				if (themer != null)
				{
					themer.ApplyTheme();
				}
			}
			// The key is spelled "partExcluedDescription" here, so the data must use the same
			// spelling.
			if (data.ContainsKey("partExcluedDescription"))
			{
				_partExcludedString = (string)((Hashtable)data["partExcluedDescription"])["label"];
			}

			// A list of strings matched by position: the first goes to tutorial 0, the second to
			// tutorial 1.
			ArrayList tutorials = (ArrayList)data["tutorials"];
			if(tutorials != null && _tutorials.Count > 0 && _tutorials[0] != null)
			{
				_tutorials[0].SetLabel((string)tutorials[0]);
			}
			if(tutorials != null && _tutorials.Count > 1 && _tutorials[1] != null)
			{
				_tutorials[1].SetLabel((string)tutorials[1]);
			}

			if(_tutorialButton_0 != null)
			{
				_tutorialButton_0.SetData((Hashtable)data["tutorialButton_0"]);
			}

			if(_tutorialButton_1 != null)
			{
				_tutorialButton_1.SetData((Hashtable)data["tutorialButton_1"]);
			}
		}

		public void ApplyTheme()
		{
		}

		/// <summary>
		/// Indexes _tutorials directly, so index must be 0 or 1 and Awake must have filled the
		/// list.
		/// </summary>
		public void SetShowTutorial(int index, bool showTutorial)
		{
			_tutorials[index].Show(showTutorial);
		}

		public void CloseCurrentTutorial()
		{
			if(_currentTutorial >= 0 && _currentTutorial < _tutorials.Count)
			{
				SetShowTutorial(_currentTutorial, false);
			}
		}

		/// <summary>
		/// Shows at most one tutorial per call: the wheel tutorial first when not in list mode,
		/// otherwise the price list tutorial when the button group is closed. Each one is marked
		/// shown and saved at once, so the first call with isListMode false shows 0, a later call
		/// with isButtonGroupOpen false shows 1, and calls after that show nothing.
		/// </summary>
		public void AdvanceNextTutorial(bool isListMode, bool isButtonGroupOpen)
		{
			UserProfileProxy userProfile = RalleriaApplicationFacade.GetInstance().RetrieveProxy("UserProfileProxy") as UserProfileProxy;

			if(userProfile == null)
				return;

			if(!userProfile.WasTutorialShown("TUTORIAL_CONFIGURATOR_WHEEL") && isListMode == false)
			{
				SetShowTutorial(0, true);

				_currentTutorial = 0;
				userProfile.SetTutorialShown("TUTORIAL_CONFIGURATOR_WHEEL", true);
				userProfile.SaveSettings();
			}
			else if(!userProfile.WasTutorialShown("TUTORIAL_CONFIGURATOR_PRICE_LIST") && isButtonGroupOpen == false)
			{
				SetShowTutorial(1, true);

				_currentTutorial = 1;
				userProfile.SetTutorialShown("TUTORIAL_CONFIGURATOR_PRICE_LIST", true);
				userProfile.SaveSettings();
			}
		}

		private void OnButtonClick(string id)
		{
			if (OnClick != null)
			{
				OnClick.Invoke(id);
			}
		}

		/// <summary>
		/// The state argument is ignored because UpdatePrice reads State from both buttons itself.
		/// </summary>
		private void OnToggledButtonChanged(uint state)
		{
			UpdatePrice();
			if(OnSelectionChanged != null)
				OnSelectionChanged("toggle");
		}

		/// <summary>
		/// A switch that is on marks the part as included: its description shows, the excluded
		/// message hides and the image is fully opaque. Off hides the description, shows the
		/// excluded text and dims the image to alpha 0.5.
		/// </summary>
		private void OnOffToggled(int index)
		{
			if (index < 0 || index >= _partItems.Count)
				return;

			var partItem = (PART_ITEM)_partItems[index];
			if (partItem.onOffButton == null)
				return;

			var isSelected = partItem.onOffButton.isOn;

			if (partItem.description != null)
				partItem.description.SetActive(isSelected);
			if (partItem.partExcludedDescription != null)
				partItem.partExcludedDescription.SetActive(!isSelected);
			if(partItem.partImg != null)
			{
				var col = partItem.partImg.color;
				partItem.partImg.color = new Color(col.r, col.g, col.b, (isSelected == true) ? 1f : 0.5f); 
			}
			UpdatePrice();
			if(OnSelectionChanged != null)
				OnSelectionChanged("toggle");
		}

		private void OnItemClicked(int index)
		{
			if (index < 0 || index >= _partItems.Count)
				return;

			var part = ((PART_ITEM)_partItems[index]).partVO;
			if (OnPartItemClicked != null) OnPartItemClicked(part);
		}

		private void OnDeleteClicked(int index)
		{
			if (index < 0 || index >= _partItems.Count)
				return;

			if (_config == null)
				return;

			if (OnDeleteItem != null) OnDeleteItem(((PART_ITEM)_partItems[index]).partVO);
		}

		/// <summary>
		/// State 0 on the price toggle selects special pricing, and State 0 on the ABS toggle
		/// writes IsABSModel true into the shared config. Only parts whose switch is off are
		/// collected and passed to GetPrice. For example, with three rows and only the second
		/// switched off, the list holds just the second part's PartVO. Rows without a Toggle are
		/// never collected.
		/// </summary>
		private void UpdatePrice()
		{
			if (_absToggleButton != null && _bikePriceToggleButton != null && _config != null)
			{
				var isSpecialPricing = (_bikePriceToggleButton.State == 0u);
				_config.IsABSModel = (_absToggleButton.State == 0u);

				var parts = new ArrayList();
				foreach (PART_ITEM part in _partItems)
				{
					var isSelected = false;
					if (part.onOffButton != null)
						isSelected = !part.onOffButton.isOn;

					if (isSelected == true)
						parts.Add(part.partVO);
				}

				if (_priceLabel != null)
					_priceLabel.text = _config.GetPrice(isSpecialPricing, parts);
			}
		}

		/// <summary>
		/// Keeps each row's object and components so toggle and click handlers can act without
		/// searching the hierarchy again; itemGameObject is destroyed by the next Refresh.
		/// </summary>
		private class PART_ITEM
		{
			public GameObject itemGameObject;
			public PartVO partVO;
			public Image partImg;
			public Toggle onOffButton;
			public GameObject description;
			public GameObject partExcludedDescription;

            public PART_ITEM(GameObject _itemGameObject, PartVO _partVO, Image _partImg, Toggle _onOffButton, GameObject _description, GameObject _partExcludedDescription)
            {
				itemGameObject = _itemGameObject;
				partVO = _partVO;
				partImg = _partImg;
				onOffButton = _onOffButton;
				description = _description;
				partExcludedDescription = _partExcludedDescription;
			}
		}

		/// <summary>
		/// Fills one cloned row and attaches its click, toggle and delete listeners, all bound to
		/// the row index passed in.
		/// </summary>
		private PART_ITEM FillItemData(GameObject newItem, PartVO partVO, int index)
		{
			Transform temp = null;

            temp = newItem.transform.Find("PartDescription");
            GameObject descriptionGameObject = temp != null ? temp.gameObject : null;
			temp = newItem.transform.Find("PartExcludedDescription");
			GameObject partExcludedDescriptionGameObject = temp != null ? temp.gameObject : null;
			Text itemExcludedDescriptionLabel = partExcludedDescriptionGameObject != null ? partExcludedDescriptionGameObject.GetComponent<Text>() : null;
			if(itemExcludedDescriptionLabel != null)
			{
				itemExcludedDescriptionLabel.text = _partExcludedString;
			}

			temp = newItem.transform.Find("PartDescription/NameLabel");
			Text label = temp != null ? temp.gameObject.GetComponent<Text>() : null;
			if (label != null) { label.text = partVO.Name; }

			temp = newItem.transform.Find("PartDescription/PartNumberLabel");
			label = temp != null ? temp.gameObject.GetComponent<Text>() : null;
			if (label != null) {
				// A part with more than one color shows its selected variation code followed by
				// the color name; otherwise it shows the part ID. The same rule picks the image
				// name below.
				if (partVO.Colors != null && partVO.Colors.Count > 1)
				{
					var selectedIndex = partVO.GetSelectedColorIndex();
					label.text = partVO.Colors[selectedIndex].VariationPartCode + 
								" "+
								partVO.Colors[selectedIndex].Name;
				}
				else label.text = partVO.ID;
			}
			temp = newItem.transform.Find("PartDescription/PriceLabel");
			label = temp != null ? temp.gameObject.GetComponent<Text>() : null;
			if (label != null) { label.text = partVO.GetPriceString(); }

			temp = newItem.transform.Find("PartMaskedImage/PartImage");
			var partImage = temp != null ? temp.gameObject.GetComponent<Image>() : null;
			if (partImage != null)
			{
				string part2DName = string.Empty;
				if (partVO.Colors != null && partVO.Colors.Count > 1)
				{
					var selectedIndex = partVO.GetSelectedColorIndex();
					part2DName = partVO.Colors[selectedIndex].VariationPartCode;
				}
				else
					part2DName = partVO.ID;

				Sprite part2D = null;
				// When the load fails or returns null, the image falls back to
				// "PartImages/fallback".
				try
				{
					part2D = Resources.Load<Sprite>("PartImages/" + part2DName);
				}
				catch (System.Exception e)
				{
					Logger.Log("2D image for part not found: {0} : {1}", part2DName, e);
				}

				if (part2D == null)
					part2D = Resources.Load<Sprite>("PartImages/fallback");
				partImage.sprite = part2D;
			}

			// Each lambda captures this local, so every row reports its own position in _partItems
			// rather than a shared counter.
			int buttonIndex = 0;
			buttonIndex = index;

			temp = newItem.transform.Find("ItemInputButton");
			Button itemButton = temp != null ? temp.gameObject.GetComponent<Button>() : null;
			if(itemButton != null)
			{
				itemButton.onClick.AddListener(() => {
					OnItemClicked(buttonIndex);
				});
			}

			temp = newItem.transform.Find("ButtonContainer/OnOffButton");
			Toggle toggleButton = temp != null ? temp.gameObject.GetComponent<Toggle>() : null;
			if(toggleButton != null)
			{
				// The new value is ignored because OnOffToggled reads isOn from the stored Toggle.
				toggleButton.onValueChanged.AddListener((bool a) => {
					OnOffToggled(buttonIndex);
				});

				temp = toggleButton.transform.Find("Background");
				if(temp != null)
				{
					var spriteComponents = temp.gameObject.GetComponentsInChildren<SpriteThemer>();
					foreach (var spriteComp in spriteComponents)
					{
						if (spriteComp != null)
						{
							spriteComp.ApplyTheme();
						}
					}
				}
			}

			temp = newItem.transform.Find("ButtonContainer/DeleteButton");
			var deleteButton = temp != null ? temp.gameObject.GetComponent<Button>() : null;
			if (deleteButton != null)
			{
				deleteButton.onClick.AddListener(() =>
				{
					OnDeleteClicked(buttonIndex);
				});

				var themer = deleteButton.gameObject.GetComponent<ButtonThemer>();
				if (themer != null)
				{
					themer.ApplyTheme();
				}
			}

            return new PART_ITEM(newItem, partVO, partImage, toggleButton, descriptionGameObject, partExcludedDescriptionGameObject);
        }

		/// <summary>
		/// Only shows or hides the close button; the rest of the panel is not touched.
		/// </summary>
		public void Open(bool open)
		{
			if (_closeButtonCmp != null) _closeButtonCmp.gameObject.SetActive(open);
		}
		#region IModelConfigReceiver Members
		
		/// <summary>
		/// Stores the config, then updates the header labels, the initial price and the ABS toggle,
		/// and finally destroys the old rows and builds new ones.
		/// </summary>
		public void Refresh(ModelConfigVO config)
		{
			_config = config;
			if (_bikeLogo != null)
			{
				string bikeLogoPath = config.GetBikeLogoPath();
				_bikeLogo.sprite = Resources.Load<Sprite>(bikeLogoPath);
			}

			if (_bikeColorLabel != null)
			{
				string colorName = string.Empty;
				if (_config.ModelColor != null)
				{
					ModelColorDetailsVO colorData = config.ModelData.GetModelColorOfKey(_config.ModelColor);
					if (colorData != null)
					{
						colorName = colorData.Name.ToUpper();
					}
				}
				_bikeColorLabel.text = colorName;


				LabelThemer themer = _bikeColorLabel.gameObject.GetComponent<LabelThemer>();
				if (themer != null)
				{
					themer.ApplyTheme();
				}
			}

			if (_partCountLabel != null)
			{
				_partCountLabel.text = _config.GetAccessoryCount().ToString();
			}

			if (_priceLabel != null && _bikePriceToggleButton != null)
			{
				// Passes null instead of a parts list, so this first price ignores the row
				// switches until UpdatePrice runs.
				_priceLabel.text = _config.GetPrice(_bikePriceToggleButton.State == 0, null);
			}

			if (_absToggleButton != null)
			{
				var hasAbs = config.ModelData.HasAbsOption;
				_absToggleButton.gameObject.SetActive(hasAbs);
				// ABS on maps to state 0 and off to state 1, matching how UpdatePrice reads it
				// back.
				if (hasAbs == true) _absToggleButton.SetState(config.IsABSModel == true ? 0u : 1u, false);
			}
			
			//parts
			foreach (PART_ITEM partItem in _partItems)
			{
				if (partItem.itemGameObject != null)
					GameObject.Destroy(partItem.itemGameObject);
			}
			_partItems.Clear();

			if (ItemTemplate != null && ItemList != null)
			{
				var height = (ItemTemplate.transform as RectTransform).rect.height;
				var index = 0;
				foreach (var part in _config.Parts)
				{
					// Default parts get no row, and index counts only rows created. For parts
					// [default, A, B], A becomes Item_0 at y 0 and B becomes Item_1 at y -height.
					if (!part.DefaultPart)
					{
						//create part item
						GameObject newItem = GameObject.Instantiate(ItemTemplate) as GameObject;
						newItem.transform.SetParent(ItemList.transform);
						newItem.name = "Item_" + index;
						newItem.SetActive(true);

						//reset scales
						RectTransform rect = newItem.transform as RectTransform;
						// Pins the row to the top of the list and stretches it across the width.
						// The row is then offset down by index times height, so with a height of
						// 120 the third row sits at -240.
						rect.pivot = new Vector2(0.5f, 1.0f);
						rect.anchorMin = new Vector2(0, 1);
						rect.anchorMax = new Vector2(1, 1);
						rect.sizeDelta = Vector2.zero;
						rect.anchoredPosition = new Vector2(0f, -index * height);
						rect.localScale = new Vector3(1.0f, 1.0f, 1.0f);
						rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

						_partItems.Add(FillItemData(newItem, part, index));
						index++;
					}
				}

				// Only the last row keeps its Disclaimer child; rows above it lose theirs, so the
				// note appears once, at the bottom.
				for(int i = 0; i < _partItems.Count; i++)
				{
					PART_ITEM item = (PART_ITEM)_partItems[i];
					//pick the disclaimer asset
					var temp = item.itemGameObject.transform.Find("Disclaimer");
					if (temp != null)
					{
						if (i < _partItems.Count - 1)
						{
							// if it's not the last one, destroy it because we don't need this in the middle of the list
							Destroy(temp.gameObject);
						}
						else
						{
							// it's the last one, we need to fetch its text
							_disclaimerText = temp.gameObject.GetComponentInChildren<Text>();
							if (_disclaimerText != null)
							{
								_disclaimerText.text = (config.ModelData.PriceDetails != null) ? config.ModelData.PriceDetails.Description : string.Empty;
								_updateListSizeWithDisclaimer	= 2;	// WARNING: risky, but we need one frame at least to update the text size
							}
						}
					}
				}
				
				// The height covers the rows only, so 4 rows of 120 give 480; the disclaimer's
				// height is added later in Update.
				var sizeSum = index * height;
				RectTransform listTransform = (ItemList.transform as RectTransform);
				listTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, sizeSum);
			}

		}

		#endregion
		#region IConfigFlyoutBehavior Members

		/// <summary>
		/// When the countdown reaches 0, adds the disclaimer text height and the absolute anchored
		/// y of its Disclaimer parent to the current list height. For a list of 480, text of 60 and
		/// a margin of -20, the result is 560. This runs once per countdown and does nothing if
		/// ItemList is missing.
		/// </summary>
		private void Update()
		{
			if(_updateListSizeWithDisclaimer > 0) // decrement the counter
			{
				_updateListSizeWithDisclaimer--;

				if(ItemList != null && _updateListSizeWithDisclaimer == 0)	// execute our function right after text update
				{
					// With no rows there is no last item to measure, so the resize is skipped.
					if(_partItems.Count == 0)
					{
						_updateListSizeWithDisclaimer = 0;
						return;
					}

					PART_ITEM item = (PART_ITEM)_partItems[_partItems.Count - 1];
					var temp = item.itemGameObject.transform.Find("Disclaimer/DisclaimerText");
					float disclaimerHeight = (temp != null) ? (temp.gameObject.transform as RectTransform).rect.height : 0f; 
					float disclaimerMargin = (temp != null) ? (temp.gameObject.transform.parent as RectTransform).anchoredPosition.y : 0f;

					var listSize = ((ItemList.transform as RectTransform).rect.height + disclaimerHeight + Math.Abs(disclaimerMargin));
					(ItemList.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, listSize);
				}
			}
		}

		#endregion
	}
}
