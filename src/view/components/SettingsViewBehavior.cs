using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components
{
	//--------------------
	// Class: SettingsViewBehavior
	// Last update: 10/31/2015
	// Description: Defines a settings view behavior that provides all functionality associated with settings in the app.
	// Usage: Attach to the SettingsViewBehavior prefab in UI System.
	//--------------------
	internal class SettingsViewBehavior : MonoBehaviour
	{
		public delegate void OnCountrySelectedType(int index);
		public delegate void OnMenuButtonClickType(string id);
		public delegate void OnToggledType(string name, int index, bool on);

		public OnMenuButtonClickType	OnClick;
		public OnCountrySelectedType	OnCountrySelectionChanged;
		public OnToggledType			OnButtonToggled;
		
		public GameObject	SettingsBox;
		public GameObject	SegmentButtonTemplate;		// a template prefab to instantiate new range buttons from

		public class SegmentButton
		{
			public SegmentButton(string _name, string _label, string _icon, bool _active)
			{
				Name = _name;
				Label = _label;
				Icon = _icon;
				Active = _active;

				SegmentItem = null;
				Checkbox = null;
			}
			public string	Name { get; set;}
			public string	Label { get; set; }
			public string	Icon { get; set; }
			public bool		Active { get; set; }
			public GameObject	SegmentItem { get; set; }
			public Toggle		Checkbox { get; set; }
		}

		private Text 						_title;
		private Text 						_subTitle;
		private Text						_notificationsLabel;
		private Text						_tutorialsLabel;
		private Text						_audioLabel;
		private Text						_countryLabel;
		private Text						_versionLabel;
		private DropDownListBehavior		_countriesList;
		private ToggleButtonBehavior		_notificationsToggleButton;
		private ToggleButtonBehavior		_audioToggleButton;
		private SmallIconButtonBehavior		_closeButton;
		private BigIconButtonBehavior		_resetTutorialsButton;
		private Image						_firstSeparator;
		private Image						_secondSeparator;
		private Text						_selectRangesLabel;	// label displaying 'Select Ranges'
		
		private List<SegmentButton>			_segmentButtons;	// segment buttons based on segment descriptions
		private int							_currentSegmentIndex = -1; // index of current segment button


		//-----------------------
		// Method: Awake()
		// Description: Unity Awake event; Bundle the different elements of the UI.
		//-----------------------
		private void Awake()
		{
			Transform child = null;
			
			// close button
			child = transform.Find("CloseButton");
			// Every lookup tolerates a missing child and leaves the field null; each later use
			// checks for null before touching it.
			_closeButton = child != null ? child.gameObject.GetComponent<SmallIconButtonBehavior>() : null;
			if (_closeButton != null)
			{
				_closeButton.OnClick = OnClickHandler;
			}
		
			// settings box
			child = transform.Find("Title");
			_title = child != null ? child.gameObject.GetComponent<Text>() : null;

			child = transform.Find("Subtitle");
			_subTitle = child != null ? child.gameObject.GetComponent<Text>() : null;

			child = transform.Find("VersionLabel");
			_versionLabel = child != null ? child.gameObject.GetComponent<Text>() : null;

			child = transform.Find("SettingsBox/NotificationsLabel");
			_notificationsLabel = child != null ? child.gameObject.GetComponent<Text>() : null;

			child = transform.Find("SettingsBox/TutorialsLabel");
			_tutorialsLabel = child != null ? child.gameObject.GetComponent<Text>() : null;

			// The audio label and the audio toggle sit under the tutorials label and the
			// reset-tutorials button in the prefab hierarchy, so moving those parents breaks these
			// paths and the fields stay null.
			child = transform.Find("SettingsBox/TutorialsLabel/AudioLabel");
			_audioLabel = child != null ? child.gameObject.GetComponent<Text>() : null;

			child = transform.Find("SettingsBox/CountryLabel");
			_countryLabel = child != null ? child.gameObject.GetComponent<Text>() : null;

			child = transform.Find("SettingsBox/SecondSeparator/SelectRangesLabel");
			_selectRangesLabel = child != null ? child.gameObject.GetComponent<Text>() : null;

			// toggle buttons
			child = transform.Find("SettingsBox/NotificationsToggleButton");
			_notificationsToggleButton = child != null ? child.gameObject.GetComponent<ToggleButtonBehavior>() : null;
			if (_notificationsToggleButton != null)
			{
				_notificationsToggleButton.OnToggled = OnNotificationsToggled;
			}
			child = transform.Find("SettingsBox/ResetTutorialsButton/AudioToggleButton");
			_audioToggleButton = child != null ? child.gameObject.GetComponent<ToggleButtonBehavior>() : null;
			if (_audioToggleButton != null)
			{
				_audioToggleButton.OnToggled = OnAudioToggled;
				// Under this segment both label colours are forced to white, so the audio toggle's
				// text no longer changes colour between its two states.
				if (alsanex.ralleria.application.RalleriaApplicationFacade.APP_SEGMENT_NAME == "MT")
				{
					_audioToggleButton.OnLabelColor = Color.white;
					_audioToggleButton.OffLabelColor = Color.white;
				}
			}
			
			// country list
			child = transform.Find("SettingsBox/CountriesList");
			_countriesList = child != null ? child.gameObject.GetComponent<DropDownListBehavior>() : null;
			if (_countriesList != null)
			{
				_countriesList.OnSelectionChanged = OnCountrySelected;
			}
			
			// reset tutorials
			child = transform.Find("SettingsBox/ResetTutorialsButton");
			_resetTutorialsButton = child != null ? child.gameObject.GetComponent<BigIconButtonBehavior>() : null;
			if (_resetTutorialsButton != null)
			{
				_resetTutorialsButton.OnClick = OnClickHandler;
			}

			// separators
			child = transform.Find("SettingsBox/FirstSeparator");
			_firstSeparator = child != null ? child.gameObject.GetComponent<Image>() : null;
			child = transform.Find("SettingsBox/SecondSeparator");
			_secondSeparator = child != null ? child.gameObject.GetComponent<Image>() : null;
		}//end Awake()

		//-----------------------
		// Method: SetUIData()
		// Description: Sets the UI with given data.
		//-----------------------
		public void SetUIData(Hashtable data)
		{
			// close button
			if (_closeButton != null)
			{
				// Unlike the labels, this key and "resetTutorialsButton" are read without
				// ContainsKey, so a missing entry passes null to SetData.
				_closeButton.SetData((Hashtable)data["closeButton"]);
			}
						
			// labels
			if (_title != null && data.ContainsKey("title"))
			{
				// Each label entry is a nested Hashtable whose "label" value must be a string; any
				// other type makes the cast throw.
				_title.text = (string)((Hashtable)data["title"])["label"];
			}

			if (_subTitle != null && data.ContainsKey("subtitle"))
			{	
				_subTitle.text = (string)((Hashtable)data["subtitle"])["label"];

				// The theme is applied after the text is set, so it covers the final label
				// content.
				LabelThemer themer = _subTitle.gameObject.GetComponent<LabelThemer>();
				if (themer != null)
				{
					themer.ApplyTheme();
				}
			} 
			
			if (_notificationsLabel != null && data.ContainsKey("notificationsLabel"))
			{
				_notificationsLabel.text = (string)((Hashtable)data["notificationsLabel"])["label"];
			}
			
			if (_tutorialsLabel != null && data.ContainsKey("tutorialsLabel"))
			{
				_tutorialsLabel.text = (string)((Hashtable)data["tutorialsLabel"])["label"];
			}
						
			if (_audioLabel != null && data.ContainsKey("audioLabel"))
			{
				_audioLabel.text = (string)((Hashtable)data["audioLabel"])["label"];
			}

			if (_countryLabel != null && data.ContainsKey("countryLabel"))
			{
				_countryLabel.text = (string)((Hashtable)data["countryLabel"])["label"];
			}

			if (_selectRangesLabel != null && data.ContainsKey("selectRangesLabel"))
			{
				_selectRangesLabel.text = (string)((Hashtable)data["selectRangesLabel"])["label"];
			}
			
			// toggle buttons
			if (_notificationsToggleButton != null && data.ContainsKey("notificationsToggleButton"))
			{
				_notificationsToggleButton.LeftSideString = (string)((Hashtable)data["notificationsToggleButton"])["leftSideLabel"];
				_notificationsToggleButton.RightSideString = (string)((Hashtable)data["notificationsToggleButton"])["rightSideLabel"];
			}
			if (_audioToggleButton != null && data.ContainsKey("audioToggleButton"))
			{
				_audioToggleButton.LeftSideString = (string)((Hashtable)data["audioToggleButton"])["leftSideLabel"];
				_audioToggleButton.RightSideString = (string)((Hashtable)data["audioToggleButton"])["rightSideLabel"];
			
				// apply theme on the circle and the knob
				GameObject circle = null;
				GameObject knob = null;
				_audioToggleButton.GetThemeableElements(ref circle, ref knob);
				if (circle != null)
				{
					SpriteThemer themer = circle.GetComponent<SpriteThemer>();
					if (themer != null)
					{
						themer.ApplyTheme();
					}
				}

				if (knob != null)
				{
					SpriteThemer themer = knob.GetComponent<SpriteThemer>();
					if (themer != null)
					{
						themer.ApplyTheme();
					}
				}
			}
			
			// version
			if (_versionLabel != null)
			{
				LabelThemer themer = _versionLabel.gameObject.GetComponent<LabelThemer>();
				if (themer != null)
				{
					themer.ApplyTheme();
				}
			}

			// action buttons
			if (_resetTutorialsButton != null)
			{
				_resetTutorialsButton.SetData((Hashtable)data["resetTutorialsButton"]);
				_resetTutorialsButton.ApplyTheme();
			}

			// themed elements
			// country list
			if (_countriesList != null)
			{
				GameObject headerBackground = null;
				GameObject headerLabel = null;
				GameObject headerArrow = null;
				GameObject itemsListEntryBackground = null;
				GameObject itemsListEntryLabel = null;
				GameObject itemsListDivider = null;

				_countriesList.GetThemeableElements(ref headerBackground, ref headerLabel, ref headerArrow, ref itemsListEntryBackground, ref itemsListEntryLabel, ref itemsListDivider);
				
				if (headerBackground != null)
				{
					SpriteThemer themer = headerBackground.GetComponent<SpriteThemer>();
					if (themer != null)
					{
						themer.ApplyTheme();
					}
				}
				if (headerLabel != null)
				{
					SpriteThemer themer = headerLabel.GetComponent<SpriteThemer>();
					if (themer != null)
					{
						themer.ApplyTheme();
					}
				}
				if (headerArrow != null)
				{
					SpriteThemer themer = headerArrow.GetComponent<SpriteThemer>();
					if (themer != null)
					{
						themer.ApplyTheme();
					}
				}
				if (itemsListEntryBackground != null)
				{
					SpriteThemer themer = itemsListEntryBackground.GetComponent<SpriteThemer>();
					if (themer != null)
					{
						themer.ApplyTheme();
					}
				}
				if (itemsListEntryLabel != null)
				{
					SpriteThemer themer = itemsListEntryLabel.GetComponent<SpriteThemer>();
					if (themer != null)
					{
						themer.ApplyTheme();
					}
				}
				if (itemsListDivider != null)
				{
					SpriteThemer themer = itemsListDivider.GetComponent<SpriteThemer>();
					if (themer != null)
					{
						themer.ApplyTheme();
					}
				}
			}
			
			if (_firstSeparator != null)
			{
				SpriteThemer themer = _firstSeparator.gameObject.GetComponent<SpriteThemer>();
				if (themer != null)
				{
					themer.ApplyTheme();
				}
			}

			if (_secondSeparator != null)
			{
				SpriteThemer themer = _secondSeparator.gameObject.GetComponent<SpriteThemer>();
				if (themer != null)
				{
					themer.ApplyTheme();
				}
			}

			// hide separators
			if (_secondSeparator != null)
			{
				// Only the second separator is hidden; it is still themed first, and the
				// select-ranges label and the range buttons, which are its children, are hidden
				// along with it.
				_secondSeparator.gameObject.SetActive(false);
			}
		}//end SetUIData()
		
		//-----------------------
		// Method: SetVersionNumber()
		// Description: Displays the version number.
		//-----------------------
		public void SetVersionNumber(string versionNumber)
		{
			if (_versionLabel != null)
			{
				_versionLabel.text = versionNumber;
			}
		}//end SetVersionNumber()
		
		//-----------------------
		// Method: UpdateUI()
		// Description: Updates the UI with given params.
		//-----------------------
		public void UpdateUI(bool receiveNotifications, bool audioOn, int countryIndex, bool countryListEnabled = true)
		{
			if (_notificationsToggleButton != null)
			{
				// The toggle buttons use state 0 for on and 1 for off; the handlers below map back
				// with state == 0.
				_notificationsToggleButton.State = receiveNotifications ? (uint)0 : (uint)1;
			}
			if (_audioToggleButton != null)
			{
				_audioToggleButton.State = audioOn ? (uint)0 : (uint)1;
			}
			if (_countriesList != null)						
			{
				// Selected is assigned while OnSelectionChanged is already hooked up in Awake, so
				// whether this also raises OnCountrySelectionChanged depends on
				// DropDownListBehavior.
				_countriesList.Selected = countryIndex;
				// Collapses the list after the selection changes so it does not stay open when the
				// screen is refreshed.
				_countriesList.Collapse(true);
				_countriesList.Enabled = countryListEnabled;
			}
		}//end UpdateUI()
		
		//-----------------------
		// Method: PopulateCountriesList()
		// Description: Populates the countries drop-down list.
		//-----------------------
		public void PopulateCountriesList(List<string> countries)
		{
			if (_countriesList != null)
			{
				_countriesList.Populate(countries);
			}
		}//end PopulateCountriesList
		
		
		//-----------------------
		// Method: OnNotificationsToggled()
		// Description: Handles toggling of the notifications button.
		//-----------------------
		private void OnNotificationsToggled(uint state)						
		{
			if (OnButtonToggled != null)
			{
				// -1 marks a toggle that is not tied to a range index; only "segment_button"
				// events carry a real index.
				OnButtonToggled("notifications", -1, state == 0);
			}
			// Closes an open country list when notifications are toggled; the audio handler does
			// not do this.
			CloseCountriesList();
		}//end OnNotificationsToggled()
		
		//-----------------------
		// Method: OnAudioToggled()
		// Description: Handles toggling of the audio button.
		//-----------------------
		private void OnAudioToggled(uint state)						
		{
			if (OnButtonToggled != null)
			{
				OnButtonToggled("audio", -1, state == 0);
			}
		}//end OnAudioToggled()
		
		//-----------------------
		// Method: OnCountrySelected()
		// Description: Handles changes in countries selection.
		//-----------------------
		private void OnCountrySelected(int index)
		{
			if (OnCountrySelectionChanged != null)
			{
				OnCountrySelectionChanged(index);
			}
		}//end OnCountrySelected()

		
		//-----------------------
		// Method: OnClickHandler()
		// Description: Receives button clicks and calls the OnClick event.
		//-----------------------
		private void OnClickHandler(string id)
		{
			if (OnClick != null)
			{
				OnClick(id);
			}
		}//end OnClickHandler()

		//-----------------------
		// Method: CloseCountriesList()
		// Description: Closes countries list programmatically.
		//-----------------------
		public void CloseCountriesList()
		{
			if (_countriesList != null)
			{
				_countriesList.Collapse(false);
			}
		}//end CloseCountriesList()

		//-----------------------
		// Method: InstantiateRangeButtons()
		// Description: Instantiates a button for each segment allowed in conjunction with a label, image and a checkbox.
		//-----------------------
		public void InstantiateRangeButtons(List<SegmentButton> buttonData, int currentSegmentIndex)
		{
			const float startX = 0.1f;			// make 10% shy from the left to create some equal spacing to the far right
			const float endX = 0.9f;			// make the right 10% shy as well
			// The caller's list is kept by reference and each entry's SegmentItem and Checkbox are
			// filled in below, so later handlers index into this same list by button position.
			_segmentButtons = buttonData; 		// store so we can get to the different elements for UI customizations
			_currentSegmentIndex = currentSegmentIndex;

			// With no template or no parent label nothing is built, but the list is still stored,
			// so the toggle handlers must not be reached in that case.
			if (SegmentButtonTemplate == null || _selectRangesLabel == null)
				return;

			// get the transform of the template
			RectTransform template = SegmentButtonTemplate.transform as RectTransform;

			// calculate the spacing
			float dx = buttonData.Count > 1 ? (endX - startX) / (buttonData.Count - 1) : endX - startX;

			for (int i = 0; i < buttonData.Count; i++)
			{
				// instantiate button
				GameObject button = Instantiate(SegmentButtonTemplate) as GameObject;
				button.transform.SetParent(_selectRangesLabel.gameObject.transform); // attach to the panel
				button.SetActive(true);
				button.name = "RangeButton_" + i;
				_segmentButtons[i].SegmentItem = button; // store for later access

				// set the instance's rect transform to the template's rect transform
				RectTransform instanceTransform = button.transform as RectTransform;

				// calculate the default anchors						
				instanceTransform.anchorMin = new Vector2(startX + i * dx, 0.0f);
				instanceTransform.anchorMax = new Vector2(startX + i * dx, 0.0f);
				// Only the template's vertical offset is copied; the horizontal position comes
				// entirely from the anchor computed above.
				instanceTransform.anchoredPosition = new Vector2(0.0f, template.anchoredPosition.y);
				instanceTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);									

				// set sizes after anchor settings
				instanceTransform.sizeDelta = Vector2.zero;
				instanceTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, template.rect.width);
				instanceTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, template.rect.height);
						
				// apply different elements
				Transform child = null;
				Image image = null;
				Text text = null;
				
				// set the icon
				child = button.transform.Find("Image");
				image = child != null ? child.gameObject.GetComponent<Image>() : null;
				if (image != null)
				{
					image.sprite = Resources.Load<Sprite>("UI/InStoreApp/RangeButtons/" + buttonData[i].Icon);
				}
					
				// set the label
				text = button.GetComponentInChildren<Text>();
				if (text != null)
				{
					text.text = buttonData[i].Label;
				}

				// set the checkbox
				child = button.transform.Find("Label/Checkbox");
				Toggle toggle = child != null ? child.gameObject.GetComponent<Toggle>() : null;
				if (toggle != null)
				{
					int index = 0;
					index = i;

					// The lambda captures the per-iteration copy "index" rather than the loop
					// variable i; capturing i directly would make every button report the final
					// value of i under older C# compilers.
					toggle.onValueChanged.AddListener((a) => OnSegmentButtonToggled(index));
					_segmentButtons[i].Checkbox = toggle;
					// Setting isOn after AddListener fires OnSegmentButtonToggled whenever the
					// value differs from the template's default, so OnButtonToggled can be raised
					// during construction; _segmentButtons and Checkbox are already assigned, so
					// the handler has what it needs.
					toggle.isOn = buttonData[i].Active;

					if (i == currentSegmentIndex)
					{
						// Disabling the Toggle component stops user clicks on the current segment;
						// its isOn value was already set above, so the current range keeps
						// whatever Active state it was given.
						toggle.enabled = false;
					}
				}
				
				// set the button
				child = button.transform.Find("InputButton");
				Button inputButton = child != null ? child.gameObject.GetComponent<Button>() : null;
				if (inputButton != null)
				{
					int index = 0;
					index = i;
					// Same per-iteration copy as the checkbox listener, so each image click
					// toggles its own range.
					inputButton.onClick.AddListener(() => OnSegmentImageClicked(index));

					if (i == currentSegmentIndex)
					{
						inputButton.enabled = false;
					}
				}

				// apply theme on the checkbox's background
				child = button.transform.Find("Label/Checkbox/Background");
				if (child != null)
				{
					SpriteThemer themer = child.gameObject.GetComponent<SpriteThemer>();
					if (themer != null)
					{
						themer.ApplyTheme();
					}
				}
				
				// select button/deselect
				SelectRangeItem(_segmentButtons[i].SegmentItem, _segmentButtons[i].Active);
				// Runs on every pass, so the current segment's item is dimmed even when its Active
				// flag is true; this assumes currentSegmentIndex is a valid index into buttonData,
				// and a value such as -1 throws on the first pass.
				SelectRangeItem(_segmentButtons[currentSegmentIndex].SegmentItem, false);
			}
		}//end InstantiateRangeButtons()

		//-----------------------
		// Method: OnSegmentButtonToggled()
		// Description: Toggle event for range buttons.
		//-----------------------
		private void OnSegmentButtonToggled(int index)
		{
			// send over the index of the button that was toggled
			if (OnButtonToggled != null)
			{
				// Reads isOn after the change, so listeners receive the new checked state together
				// with the range's index.
				OnButtonToggled("segment_button", index, _segmentButtons[index].Checkbox.isOn);
			}

			SelectRangeItem(_segmentButtons[index].SegmentItem, _segmentButtons[index].Checkbox.isOn);
		}//end OnSegmentButtonToggled()

		//-----------------------
		// Method: OnSegmentImageClicked()
		// Description: Treat an image of a segment button as the button to toggle its checkbox.
		//-----------------------
		private void OnSegmentImageClicked(int index)
		{
			// Flipping isOn raises onValueChanged, which already calls OnSegmentButtonToggled; the
			// explicit call that follows makes OnButtonToggled fire twice for one image click.
			_segmentButtons[index].Checkbox.isOn = !_segmentButtons[index].Checkbox.isOn;
			OnSegmentButtonToggled(index);
		}//end OnSegmentImageClicked()
		
		//-----------------------
		// Method: SelectRangeItem()
		// Description: Select or deselect (highlight) a given range item.
		//-----------------------
		private void SelectRangeItem(GameObject item, bool select)
		{
			Image image = null;
			Transform child;

			// Entries whose button was never created have a null SegmentItem, so they are skipped.
			if (item == null)
				return;

			// icon
			child = item.transform.Find("Image");
			image = child != null ? child.gameObject.GetComponent<Image>() : null;
			if (image != null)
			{
				Color imageColor = image.color;
				// Deselected items are drawn at half alpha and selected ones fully opaque; only
				// alpha changes, so the themed RGB colour is kept.
				imageColor.a = select ? 1.0f : 0.5f;
				image.color = imageColor;
			}

			// label
			var text = item.GetComponentInChildren<Text>();
			if (text != null)
			{
				Color textColor = text.color;
				textColor.a = select ? 1.0f : 0.5f;
				text.color = textColor;
			}

			// checkbox
			child = item.transform.Find("Label/Checkbox/Background");
			image = child != null ? child.gameObject.GetComponent<Image>() : null;
			if (image != null)
			{
				Color imageColor = image.color;
				imageColor.a = select ? 1.0f : 0.5f;
				image.color = imageColor;
			}

			// checkboxmark
			child = item.transform.Find("Label/Checkbox/Background/Checkmark");
			image = child != null ? child.gameObject.GetComponent<Image>() : null;
			if (image != null)
			{
				Color imageColor = image.color;
				imageColor.a = select ? 1.0f : 0.5f;
				image.color = imageColor;
			}

		}//end SelectRangeItem()
	};//end class
};//end namespace
