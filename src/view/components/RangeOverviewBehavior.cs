/*
 * Drives a horizontal carousel of bike model cards with license and engine-type filter buttons, a
 * scroll cursor and an info popup on each card. SetUIData stores label strings that
 * InstantiateBikesCarousel copies into every card it builds from the proxy's current segment, so
 * SetUIData has to run first. Filters never remove cards: the license filter dims cards that don't
 * match and shows their info toggle, while the engine filter reorders _indices so matching cards
 * come first. UpdateBikeItems turns that order into target positions, and Update eases cards,
 * scroll position and cursor toward their targets each frame.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using alsanex.ralleria.application;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components
{
	internal class RangeOverviewBehavior : MonoBehaviour
    {
        public GameObject ItemTemplate;
        public GameObject ItemList;
		
		/// <summary>
		/// Receives the id string that the close button reports when it is clicked.
		/// </summary>
		public OnMenuButtonClick OnClick;
		public delegate void OnMenuButtonClick(string state);
		/// <summary>
		/// Receives the index the card was created with, which is its position in _bikes, not its
		/// current slot after sorting.
		/// </summary>
		public OnItemClickedType OnItemClicked;
		public delegate void OnItemClickedType(int index);
		/// <summary>
		/// Called with "license" or "filter" after either button group changes and the carousel has
		/// been refiltered.
		/// </summary>
		public OnChanged OnSelectionChanged;
		public delegate void OnChanged(string id);
        
		private GameObject _closeButton;
		private SmallIconButtonBehavior _closeButtonCmp;
		private GameObject _headerText;
		private Text _headerTextCmp;
		private GameObject _headerBody;
		private Text _headerBodyCmp;
		
		private GameObject _licenseLabel;
		private Text _licenseLabelCmp;
		private GameObject _licenseButtonGroup;
		private RadioButtonGroupBehavior _licenseButtonGroupCmp;
		
		private GameObject _engineTypeLabel;
		private Text _engineTypeLabelCmp;
		private GameObject _engineButtonGroup;
		private RadioButtonGroupBehavior _engineButtonGroupCmp;
		
		private GameObject _itemsContainer;
		private ScrollRect _scrollRectCmp;
		
		private GameObject _cursorBckg;
		private GameObject _cursor;
		/// <summary>
		/// Horizontal travel range of the cursor inside its background; the scroll position from 0
		/// to 1 maps linearly onto it.
		/// </summary>
		private float _cursorXMin;
		private float _cursorXMax;
		private float _cursorSize;
		
		private float _itemSize = 480.0f;	//	calculated in InstantiateBikesCarousel();
		private const float ITEM_SPACING = 20.0f;
		/// <summary>
		/// Visible container width divided by one item step; for example, a 1000-wide container
		/// with 480-wide items and 20 spacing gives 2.0. It can be fractional.
		/// </summary>
		private float _itemsPerScreen;
		
		public float ScrollSpeed = 0.5f;
		public float SortSpeed = 0.5f;
		private const float MIN_SCROLLING_STOP_DISTANCE = 0.001f;
		/// <summary>
		/// Horizontal normalized scroll position that Update eases toward while _isScrolling is
		/// set.
		/// </summary>
		private float _targetNormalizedPosition;
		private bool _isScrolling;
		
		private string _powerLabelStr = string.Empty;
		private string _ccLabelStr = string.Empty;
		private string _iPopupStr = string.Empty;
		
        /// <summary>
        /// Runtime state of one card: its model data, scene objects, filter results and layout
        /// offsets.
        /// </summary>
        private class BikeItem
        {
			public ModelVO data;
			public GameObject item;
			public CanvasGroup canvasGroup;
			public Toggle iButtonCmp;
			public GameObject popup;
			public Vector2 currentOffset = Vector2.zero;
			/// <summary>
			/// Slot position the card is eased toward in Update; UpdateBikeItems rewrites it after
			/// every filter change.
			/// </summary>
			public Vector2 targetOffset = Vector2.zero;
			/// <summary>
			/// Set by FilterItemsByLicense; false dims the card to half alpha and shows its info
			/// toggle.
			/// </summary>
			public bool selectable = true;
			/// <summary>
			/// Engine filter group this model belongs to, as reported by the proxy;
			/// FilterItemsByEngine compares it with the selected button index.
			/// </summary>
			public int filterIndex = -1;
			
			public BikeItem(ModelVO _data, GameObject _item, CanvasGroup _canvasGroup, Toggle _iButtonCmp, GameObject _popup, int _filterIndex)
			{
				data = _data;
				item = _item;
				canvasGroup = _canvasGroup;
				iButtonCmp = _iButtonCmp;
				currentOffset = Vector2.zero;
				targetOffset = Vector2.zero;
				selectable = true;
				popup = _popup;
				filterIndex = _filterIndex;
			}
		}
		
        /// <summary>
        /// Cards in creation order. The index captured by each card's click and toggle listeners is
        /// its position in this list.
        /// </summary>
        private List<BikeItem> _bikes = new List<BikeItem>();
        /// <summary>
        /// Display order: slot i shows _bikes[_indices[i]]. It is rebuilt as 0..n-1 on each
        /// carousel build and reordered by the engine filter.
        /// </summary>
        private List<int> _indices = new List<int>();

		/// <summary>
		/// Maps a license code to its radio button index; FilterItemsByLicense searches it by value
		/// to turn a button index back into a code.
		/// </summary>
		private Dictionary<string, int> _licenseMapping = new Dictionary<string, int>();
        
		public void SetLicenseMapping(Dictionary<string, int> aMapping)
		{
			_licenseMapping = aMapping;
		}
		
		
		/// <summary>
		/// Each child is optional. A missing child leaves its fields null, and every later use
		/// checks for null before touching them.
		/// </summary>
		private void Awake()
		{
			Transform t = null;
			
			t = transform.Find("CloseButton");
			_closeButton = ( t != null ) ? t.gameObject : null;
			if(_closeButton != null)
			{
				_closeButtonCmp = _closeButton.GetComponent<SmallIconButtonBehavior>();
				_closeButtonCmp.OnClick = OnButtonClick;
			}

			t = transform.Find("HeaderText");
			_headerText = ( t != null ) ? t.gameObject : null;
			if(_headerText != null)
			{
				_headerTextCmp = _headerText.GetComponent<Text>();
			}

			
			t = transform.Find("HeaderText/HeaderBody");
			_headerBody = ( t != null ) ? t.gameObject : null;
			if(_headerBody != null)
			{
				_headerBodyCmp = _headerBody.GetComponent<Text>();
			}

			
			t = transform.Find("LicenceButtonGroup/Label");
			_licenseLabel = ( t != null ) ? t.gameObject : null;
			if(_licenseLabel != null)
			{
				_licenseLabelCmp = _licenseLabel.GetComponent<Text>();
			}			
			
			t = transform.Find("LicenceButtonGroup");
			_licenseButtonGroup = ( t != null ) ? t.gameObject : null;
			if(_licenseButtonGroup != null)
			{
				_licenseButtonGroupCmp = _licenseButtonGroup.GetComponent<RadioButtonGroupBehavior>();
				if(_licenseButtonGroupCmp != null)
				{
					_licenseButtonGroupCmp.OnSelectionChanged = OnLicenseSelectionChanged;
					// License filter starts on its first button, while the engine filter below
					// starts with no button selected.
					_licenseButtonGroupCmp.Selected = 0;
				}
			}
			
			
			t = transform.Find("EngineButtonGroup/Label");
			_engineTypeLabel = ( t != null ) ? t.gameObject : null;
			if(_engineTypeLabel != null)
			{
				_engineTypeLabelCmp = _engineTypeLabel.GetComponent<Text>();
			}
			
			t = transform.Find("EngineButtonGroup");
			_engineButtonGroup = ( t != null ) ? t.gameObject : null;
			if(_engineButtonGroup != null)
			{
				_engineButtonGroupCmp = _engineButtonGroup.GetComponent<RadioButtonGroupBehavior>();
				if(_engineButtonGroupCmp != null)
				{
					_engineButtonGroupCmp.OnSelectionChanged = OnEngineSelectionChanged;
					_engineButtonGroupCmp.Selected = -1;  // Initialize with no selection
				}
			}
			
			t = transform.Find("BikesCarousel/MaskedListContainer");
			_itemsContainer = ( t != null ) ? t.gameObject : null;
			if(_itemsContainer != null)
			{
				_scrollRectCmp = _itemsContainer.GetComponent<ScrollRect>();
			}
				
			t = transform.Find("CursorBackground");
			_cursorBckg = ( t != null ) ? t.gameObject : null;
				
			t = transform.Find("Cursor");
			_cursor = ( t != null ) ? t.gameObject : null;
		}

		/// <summary>
		/// Shows the license radio buttons listed as active, hides the inactive ones and centres
		/// the visible buttons in the group. Buttons are found by the name suffix "RadioButton_"
		/// plus the license index.
		/// </summary>
		public void SetLicenceVisibility(List<int> activeLicences, List<int> inactiveLicences)
		{
			Transform licenseButtonGroupT = transform.Find("LicenceButtonGroup");
			if(licenseButtonGroupT == null)
			{
				return;
			}
			
			int activeLicencesCount = activeLicences.Count;
			int inactiveLicencesCount = inactiveLicences.Count;
			
			// With no active licenses the whole group is hidden and no layout is done.
			if(activeLicencesCount == 0)
			{
				licenseButtonGroupT.gameObject.SetActive(false);
				return;
			}
			else
			{
				licenseButtonGroupT.gameObject.SetActive(true);
			}
			
			RectTransform licenseButtonGroupRT = licenseButtonGroupT.GetComponent<RectTransform>();
			float licenseButtonGroupWidth = licenseButtonGroupRT.sizeDelta.x;
			
			foreach(int index in inactiveLicences)
			{
				Transform btnT = transform.Find("LicenceButtonGroup/RadioButton_" + index);
				if(btnT == null)
					continue;
				
				btnT.gameObject.SetActive(false);
			}
			
			float buttonWidth = 75;
			float spacing = 25;
			int currentVisibleIndex = 0;
			// Visible buttons are centred. For example, a 500-wide group with 3 active buttons
			// gives a total of 3*75 + 2*25 = 275 and startX = 112.5, so buttons land at 112.5,
			// 212.5 and 312.5.
			float totalButtonsWidth = activeLicencesCount * buttonWidth + spacing * (activeLicencesCount - 1);
			float startX = (licenseButtonGroupWidth - totalButtonsWidth) / 2f;
			foreach(int index in activeLicences)
			{
				Transform btnT = transform.Find("LicenceButtonGroup/RadioButton_" + index);
				if(btnT == null)
					continue;
				
				btnT.gameObject.SetActive(true);
				
				float itemX = startX + currentVisibleIndex * (buttonWidth + spacing);
				
				RectTransform btnRT = btnT.GetComponent<RectTransform>();
				// Left pivot with vertical stretch, so anchoredPosition.x is the button's left
				// edge and its height follows the group.
				btnRT.pivot = new Vector2(0.0f, 0.5f);
				btnRT.anchorMin = new Vector2(0.0f, 0.0f);
				btnRT.anchorMax = new Vector2(0.0f, 1.0f);
				btnRT.sizeDelta = Vector2.zero;
				btnRT.anchoredPosition = new Vector2(itemX, 0.0f);
				btnRT.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				btnRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal , buttonWidth);
				
				// Counts only buttons that were found, so a missing button leaves no gap in the
				// row.
				currentVisibleIndex++;
			}
		}

		/// <summary>
		/// Hides the engine group when the list is empty; otherwise makes each listed button
		/// visible. Buttons not in the list keep whatever visibility they already had.
		/// </summary>
		public void SetFiltersVisibility(List<int> filterTypes)
		{
			if(_engineButtonGroupCmp != null)
			{
				_engineButtonGroup.SetActive(filterTypes.Count > 0);
				
				for(int i = 0; i < filterTypes.Count; i++)
				{
					_engineButtonGroupCmp.SetButtonVisible(filterTypes[i], true);
				}
			}
		}
		
		public void UpdateFilterButtonsPosition()
		{
			if(_engineButtonGroupCmp != null)
			{				
				_engineButtonGroupCmp.SetButtonEvenSpacing();
			}
		}

		/// <summary>
		/// Every key read here must be present: the label lookups for powerLabel, ccLabel and
		/// iPopup run unconditionally, and a missing key yields null from the Hashtable, which
		/// throws when indexed. Label text is copied into cards only when they are created.
		/// </summary>
		public void SetUIData(Hashtable data)
		{
            if (_closeButtonCmp != null)
			{
				_closeButtonCmp.SetData((Hashtable)data["closeButton"]);
				_closeButtonCmp.ApplyTheme();
			}
			
            if (_headerBodyCmp != null) 
			{
				_headerBodyCmp.text = (string)((Hashtable)data["headerBody"])["label"];
				var textThemer = _headerBodyCmp.GetComponent<alsanex.ralleria.view.components.ui_themers.LabelThemer>();
				if (textThemer != null) textThemer.ApplyTheme();
			}
			
			if (_cursor != null) 
			{
				SpriteThemer spriteThemer = _cursor.GetComponent<SpriteThemer>();
				if(spriteThemer != null) spriteThemer.ApplyTheme();
			}
			
			if (_headerTextCmp != null)
			{
				_headerTextCmp.text = (string)((Hashtable)data["headerText"])["label"];
			}
			
			if (_licenseLabelCmp != null)
			{
				_licenseLabelCmp.text = (string)((Hashtable)data["licenseLabel"])["label"];
			}
			
			if (_engineTypeLabelCmp != null)
			{
				_engineTypeLabelCmp.text = (string)((Hashtable)data["engineLabel"])["label"];
			}
			
			// Kept in fields because SetData writes them into each new card; changing them later
			// does not update cards that already exist.
			_powerLabelStr = (string)((Hashtable)data["powerLabel"])["label"];
			_ccLabelStr = (string)((Hashtable)data["ccLabel"])["label"];
			
			_iPopupStr = (string)((Hashtable)data["iPopup"])["label"];
			
			if(_engineButtonGroupCmp != null)
			{
				_engineButtonGroupCmp.SetLabels((System.Collections.ArrayList)((Hashtable)data["engineButtons"])["labels"]);
				_engineButtonGroupCmp.ApplyTheme();
			}
		}
		
        public void ApplyTheme()
        {
        }
		
		private void OnButtonClick(string id)
		{
			if(OnClick != null)
			{
				OnClick(id);
			}
		}
		
		/// <summary>
		/// Rebuilds the whole carousel from the proxy's current segment. It destroys old cards,
		/// lays out new ones in creation order, sizes the content and cursor, resets both filter
		/// groups, and then applies an unfiltered license pass.
		/// </summary>
		public void InstantiateBikesCarousel(ProductDataProxy productDataProxy)
		{
			List<ModelVO> models = productDataProxy.CurrentSegment.Models;
            if (ItemTemplate == null || ItemList == null)
            {
                return;
            }

			// Clean slate on every push
			foreach (BikeItem bike in _bikes)
			{
				if (bike.item != null)
				{
					// Unity destroys the object at the end of the frame, but it is already removed
					// from _bikes, so Update no longer moves it.
					GameObject.Destroy(bike.item);
				}
			}
            _bikes.Clear();
			
            _indices.Clear();
			
			// Fit item list to container
			((RectTransform)ItemList.transform).offsetMin = Vector2.zero;
			((RectTransform)ItemList.transform).offsetMax = Vector2.zero;
			((RectTransform)ItemList.transform).anchorMin = new Vector2(0.0f, 0.0f);
			((RectTransform)ItemList.transform).anchorMax = new Vector2(1.0f, 1.0f);
			
			// ---		
			// Instantiate items
			// ---
			// Get template item width
			_itemSize = ((RectTransform)ItemTemplate.transform).rect.width;	// Same for slot and selected item
			
			// Instantiate items within list
			int newItemIndex = 0;
			
			foreach (ModelVO model in models)
			{
				GameObject tbObj = GameObject.Instantiate(ItemTemplate) as GameObject;
				tbObj.transform.SetParent(ItemList.transform);
				
				RectTransform tbRT = tbObj.transform as RectTransform;
				float itemX = 0.0f;
				if(newItemIndex == 0)
				{
					itemX = 0.0f;	//	item.x.offset FIRST item
				}
				else
				{
					// Each slot is one item width plus spacing further right; with 480 and 20,
					// item 3 starts at 1500.
					itemX = newItemIndex * (_itemSize + ITEM_SPACING);
				}
				
				tbRT.anchoredPosition = new Vector2(itemX, 0.0f);
				tbRT.pivot = new Vector2(0.0f, 0.5f);
				tbRT.anchorMin = new Vector2(0.0f, 0.0f);
				tbRT.anchorMax = new Vector2(0.0f, 1.0f);
				tbRT.sizeDelta = Vector2.zero;
				tbRT.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				tbRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _itemSize);
				
				int filterIndex = productDataProxy.GetFilterIndexOfModel(model.Code);
				// SetData appends the card to _bikes, so its position there equals newItemIndex.
				SetData(model, tbObj, newItemIndex, filterIndex);
				
				tbObj.SetActive(true);
				
				newItemIndex++;
			}

			// Overwrite the scrollRect content width
			_itemsPerScreen = ((RectTransform)ItemList.transform).rect.width / (_itemSize + ITEM_SPACING);
			// Content width has no spacing after the last item; for example, 5 models of 480 with
			// 20 spacing give 2400 + 80 = 2480.
			float list_width = models.Count * _itemSize + (models.Count - 1) * ITEM_SPACING;
			RectTransform RT = ItemList.transform as RectTransform;
			RT.anchoredPosition = new Vector2(0.0f, 0.0f);
			RT.anchorMin = new Vector2(0.0f, 0.0f);
			RT.anchorMax = new Vector2(0.0f, 1.0f);
			RT.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			RT.sizeDelta = Vector2.zero;
			RT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, list_width);

			// Size cursor
			if(_cursorBckg != null && _cursor != null)
			{
				float cursorBckgWidth = (_cursorBckg.transform as RectTransform).rect.width;
				// The cursor is one model's share of the background; a 600-wide background with 5
				// models gives a 120 cursor that travels from 0 to 480.
				_cursorSize = cursorBckgWidth / models.Count;
				
				RectTransform cRT = _cursor.transform as RectTransform;
				cRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, _cursorSize);
				
				_cursorXMin = 0.0f;
				_cursorXMax = cursorBckgWidth - _cursorSize;
		
				if(_scrollRectCmp != null)
				{
					// Places the cursor at once for the current scroll position, as Update does on
					// every later frame.
					float cursorX = _cursorXMin + Mathf.Clamp01(_scrollRectCmp.horizontalNormalizedPosition) * (_cursorXMax - _cursorXMin);
					
					Vector2 aPos = cRT.anchoredPosition;
					cRT.anchoredPosition = new Vector2(cursorX, aPos.y);
				}
			}
			
			// Calculate carousel indices
			for(int i = 0, i_len = _bikes.Count; i < i_len; i++)
			{
				_indices.Add(i);
			}
			
			// Reset button group selection after dynamic instantiation
			if(_engineButtonGroupCmp != null)
			{
				_engineButtonGroupCmp.Selected = -1;  // Reset engine filter
			}
			
			if(_licenseButtonGroupCmp != null)
			{
				_licenseButtonGroupCmp.Selected = 0;  // Reset license filter to first item
			}
			
			// Apply initial license filtering (all items selectable)
			FilterItemsByLicense(-1);
			
			// Sets target offsets and the alpha and toggle state from the new order; the cards
			// already sit at their slots, so nothing animates.
			UpdateBikeItems();
		}

		/// <summary>
		/// Fills one card from the model and registers it in _bikes. Each child looked up here is
		/// optional and skipped when absent.
		/// </summary>
		private void SetData(ModelVO data, GameObject item, int index, int filterIndex)
        {
			if(item == null)
			{
				return;
			}
			
			Text bikePriceLabelTxt = null;
			Text bikeDescriptionTxt = null;
			Text ccLabel1Txt = null;	//	label ie. "kategori"
			Text ccLabel2Txt = null;	//	data ie. "50cc"
			Image bikeImageImg = null;
			Text bikeNameTxt = null;
			Toggle iButtonCmp = null;
			GameObject popup = null;
			CanvasGroup itemGroupCmp = null;
			Text hpLabel1Txt = null;	//	label ie. "HP"
			Text hpLabel2Txt = null;	//	data ie. value
			
			Transform t = null;
			
			t = item.transform.Find("ItemGroup/BikeImage");
			bikeImageImg = ( t != null ) ? t.gameObject.GetComponent<Image>() : null;
			
			t = item.transform.Find("ItemGroup/PriceLabel");
			bikePriceLabelTxt = ( t != null ) ? t.gameObject.GetComponent<Text>() : null;
			
			t = item.transform.Find("ItemGroup/CCLabel1");
			ccLabel1Txt = ( t != null ) ? t.gameObject.GetComponent<Text>() : null;
			if(ccLabel1Txt != null)
				ccLabel1Txt.text = _ccLabelStr;
			t = item.transform.Find("ItemGroup/HPLabel1");
			hpLabel1Txt = ( t != null ) ? t.gameObject.GetComponent<Text>() : null;
			if(hpLabel1Txt != null)
				hpLabel1Txt.text = _powerLabelStr;
			
			t = item.transform.Find("ItemGroup/CCLabel1/CCLabel2");
			ccLabel2Txt = ( t != null ) ? t.gameObject.GetComponent<Text>() : null;
			if(ccLabel2Txt != null)
			{
				RectTransform ccLabel2Transform = ccLabel2Txt.gameObject.transform as RectTransform;
				ccLabel2Transform.anchoredPosition = Vector2.zero;
				ccLabel2Transform.sizeDelta = Vector2.zero;
			}
			t = item.transform.Find("ItemGroup/HPLabel1/HPLabel2");
			hpLabel2Txt = ( t != null ) ? t.gameObject.GetComponent<Text>() : null;
			if(hpLabel2Txt != null)
			{
				RectTransform hpLabel2Transform = hpLabel2Txt.gameObject.transform as RectTransform;
				hpLabel2Transform.anchoredPosition = Vector2.zero;
				hpLabel2Transform.sizeDelta = Vector2.zero;
			}

			t = item.transform.Find("ItemGroup/Description");
			bikeDescriptionTxt = ( t != null ) ? t.gameObject.GetComponent<Text>() : null;
			
			t = item.transform.Find("ItemGroup/BikeName");
			bikeNameTxt = ( t != null ) ? t.gameObject.GetComponent<Text>() : null;
			if(bikeNameTxt != null)
			{
				RectTransform bnTransform = bikeNameTxt.gameObject.transform as RectTransform;
				bnTransform.anchoredPosition = Vector2.zero;
				bnTransform.sizeDelta = Vector2.zero;
			}
			
			t = item.transform.Find("iButton");
			iButtonCmp = ( t != null ) ? t.gameObject.GetComponent<Toggle>() : null;
			if(iButtonCmp != null)
			{
				int buttonIndex = 0;
				buttonIndex = index;
				// buttonIndex is a fresh local for each call, so the lambda keeps this card's
				// index rather than a shared variable.
				iButtonCmp.onValueChanged.AddListener((value) => OniButtonToggled(buttonIndex));
			}
			
			t = item.transform.Find("iButton/Popup");
			popup = ( t != null ) ? t.gameObject : null;
			
			t = item.transform.Find("iButton/Popup/Text");
			Text popupTxt = ( t != null ) ? t.gameObject.GetComponent<Text>() : null;
			if(popupTxt != null)
			{
				popupTxt.text = _iPopupStr;
			}
			
			t = item.transform.Find("ItemGroup");
			itemGroupCmp = ( t != null ) ? t.gameObject.GetComponent<CanvasGroup>() : null;
			
			t = item.transform.Find("ItemGroup/InputButton");
			Button itemButtonCmp = ( t != null ) ? t.gameObject.GetComponent<Button>() : null;
			if(itemButtonCmp)
			{
				int buttonIndex = 0;
				buttonIndex = index;
				itemButtonCmp.onClick.AddListener(() => OnBikeItemClicked(buttonIndex));
			}
			
			if(bikeImageImg != null)
			{
				RectTransform bmiTransform = bikeImageImg.gameObject.transform as RectTransform;
				bmiTransform.anchoredPosition = Vector2.zero;
				bmiTransform.sizeDelta = Vector2.zero;

				// The sprite is loaded from Resources under the model code; if no asset has that
				// name, the image is given a null sprite.
				bikeImageImg.sprite = Resources.Load<Sprite>("BikeImages/" + data.Code);
			}
            if (bikeNameTxt != null)
            {
                bikeNameTxt.text = (data.ModelDetails != null) ? data.ModelDetails.ProductName : string.Empty;
            }
			
			if (itemGroupCmp != null)
			{
				itemGroupCmp.alpha = 1.0f;
			}
			
			if (bikePriceLabelTxt != null)
			{
				bikePriceLabelTxt.text = data.GetPriceString(null, true);
			}
			
			if (ccLabel2Txt != null)
			{
				ccLabel2Txt.text = data.EngineSizeString;
			}
			
			if (hpLabel2Txt != null)
			{
				float power = data.Power;
				hpLabel2Txt.text = data.PowerString;
			}
			
			if(bikeDescriptionTxt != null)
			{
				bikeDescriptionTxt.text = (data.ModelDetails != null) ? data.ModelDetails.OverviewHeader : string.Empty;
			}

			BikeItem bikeItem = new BikeItem(data, item, itemGroupCmp, iButtonCmp, popup, filterIndex);
			// Current and target both start at the position the caller set, so Update does not
			// move the card on the first frame.
			bikeItem.currentOffset = (item.transform as RectTransform).anchoredPosition;
            bikeItem.targetOffset = bikeItem.currentOffset;
			
            _bikes.Add(bikeItem);
        }

		/// <summary>
		/// Closes every info popup and hides every toggle, then refilters; UpdateBikeItems shows
		/// the toggle again only on cards that don't match.
		/// </summary>
		private void OnLicenseSelectionChanged(int fromIndex, int toIndex)
		{
			// Close any open dialogs first
			foreach (BikeItem item in _bikes)
			{
				if (item.popup != null)
				{
					item.popup.SetActive(false);
				}
				if (item.iButtonCmp != null)
				{
					item.iButtonCmp.isOn = false;
					item.iButtonCmp.gameObject.SetActive(false);
				}
			}
			FilterItemsByLicense(toIndex);
            UpdateBikeItems();
			
			// Run blink animation first, then scroll to first selectable item
			if (_scrollRectCmp != null)
			{
				// Scrolling to the first matching card starts only when the blink animation
				// reports it has finished; without a BlinkAnimation the scroll position stays
				// where it is.
				BlinkAnimation blink = _scrollRectCmp.gameObject.GetComponent<BlinkAnimation>();
				if (blink != null)
				{
					blink.Run();
					blink.OnAnimationCompleted = OnLicenseAnimationCompleted;
				}
			}
			
			if(OnSelectionChanged != null)
			{
				OnSelectionChanged("license");
			}
		}
		
		/// <summary>
		/// Scans slots in display order for the first card whose toggle is hidden, i.e. a
		/// selectable card. Cards without a toggle are never chosen, and slot 0 is used when
		/// nothing matches.
		/// </summary>
		private void OnLicenseAnimationCompleted()
		{
			// Find the first selectable (non-faded) item to center on
			int firstSelectableIndex = 0;
			for(int i = 0; i < _indices.Count; i++)
			{
				BikeItem item = _bikes[_indices[i]];
				if(item.iButtonCmp != null && !item.iButtonCmp.gameObject.activeSelf)
				{
					// Button is disabled = item is selectable
					firstSelectableIndex = i;
					break;
				}
			}
			
			if(_scrollRectCmp != null)
			{
				// Scroll the selected item into view in the carousel
				_targetNormalizedPosition = Mathf.Clamp01(firstSelectableIndex * (1.0f / (_bikes.Count - _itemsPerScreen)));
				_isScrolling = true;
			}
		}
		
		private void OnEngineSelectionChanged(int fromIndex, int toIndex)
		{
			// Close any open dialogs first
			foreach (BikeItem item in _bikes)
			{
				if (item.popup != null)
				{
					item.popup.SetActive(false);
				}
				if (item.iButtonCmp != null)
				{
					item.iButtonCmp.isOn = false;
					item.iButtonCmp.gameObject.SetActive(false);
				}
			}
			// Matching cards are moved to the front of the order, so scrolling back to the start
			// shows them first.
			FilterItemsByEngine(toIndex);
            UpdateBikeItems();
			
			_targetNormalizedPosition = 0.0f;
			_isScrolling = true;
			
			if(OnSelectionChanged != null)
			{
				OnSelectionChanged("filter");
			}
		}
		
		/// <summary>
		/// Sets selectable on every card from the license at the given button index. The index is
		/// turned into a code through _licenseMapping when the mapping holds that value; otherwise
		/// it is looked up in the proxy's license code list, where an out-of-range index means no
		/// filtering.
		/// </summary>
		private void FilterItemsByLicense(int licenseIndex)
		{
			ProductDataProxy productDataProxy = RalleriaApplicationFacade.GetInstance().RetrieveProxy("ProductDataProxy") as ProductDataProxy;
			if(productDataProxy == null)
			{
				return;
			}

			// Resolve license code from index
			string licenseCode = string.Empty;
			if(_licenseMapping != null && _licenseMapping.ContainsValue(licenseIndex))
			{
				foreach(KeyValuePair<string,int> kvp in _licenseMapping)
				{
					// No break here, so if several codes map to the same index the last one
					// enumerated wins.
					if(kvp.Value == licenseIndex)
					{
						licenseCode = kvp.Key;
					}
				}
			}
			else
			{
				if (licenseIndex < 0 || licenseIndex >= productDataProxy.LicenseCodes.Count)
				{
					licenseIndex = -1; // show all
				}
				else
				{
					licenseCode = productDataProxy.LicenseCodes[licenseIndex];
				}
			}

			int index = 0;
			foreach (BikeItem item in _bikes)
			{
				// When the code came from the mapping, licenseIndex was not range-checked, so any
				// value other than -1 filters by that code.
				if (licenseIndex != -1)
				{
					bool isSelectable = false;
					foreach (string code in item.data.LicenseCodes)
					{
						if (code == licenseCode)
						{
							isSelectable = true;
							break;
						}
					}
					item.selectable = isSelectable;
				}
				else
				{
					item.selectable = true; // No filtering
				}
				index++;
			}
		}
		
		/// <summary>
		/// Rebuilds _indices so cards whose filterIndex equals the selected button come first.
		/// Insert(0) reverses their relative order: with matches at 1 and 3 among five cards, the
		/// result is 3,1,0,2,4. Non-matching cards keep their original order after them.
		/// </summary>
		private void FilterItemsByEngine(int filterIndex)
        {
            _indices.Clear();
			
			int index = 0;
			foreach (BikeItem item in _bikes)
			{
				bool isSelected = (item.filterIndex == filterIndex);
				if (isSelected)
				{
					_indices.Insert(0, index);
				}
				else
				{
					_indices.Add(index);
				}
				index++;
			}
		}
		
		private void UpdateBikeItems()
        {
            // Slot i gets x = i * (item width + spacing), so the order in _indices is what decides
            // where each card is eased to.
            for (int i = 0; i < _indices.Count; i++)
            {
                BikeItem item = _bikes[_indices[i]];
                
                if(item.canvasGroup != null)
                {
                    item.canvasGroup.alpha = item.selectable ? 1.0f : 0.5f; // Make unselectable items semi-transparent
                }

                if (item.iButtonCmp != null)
                {
					// The info toggle is shown only on cards dimmed by the license filter.
					item.iButtonCmp.gameObject.SetActive(!item.selectable);
				}

                float itemX = 0.0f;
                if(i == 0)
                {
                    itemX = 0.0f;	//	item.x.offset FIRST item
                }
                else
                {
                    itemX = i * (_itemSize + ITEM_SPACING);
                }

				item.targetOffset = new Vector2(itemX, 0.0f);
            }
        }
        
		/// <summary>
		/// Runs every frame. It eases the scroll position and every card toward their targets and
		/// keeps the cursor in step with the scroll position.
		/// </summary>
		private void Update()
        {
			if(_isScrolling && _scrollRectCmp != null)
			{
				// Each frame closes the given fraction of the remaining gap, so it depends on
				// frame rate. At 0.5, a gap of 1.0 falls below the stop distance after 10 frames
				// (0.5^10 is about 0.00098).
				_scrollRectCmp.horizontalNormalizedPosition = Mathf.Lerp(_scrollRectCmp.horizontalNormalizedPosition, _targetNormalizedPosition, ScrollSpeed);
				
				if(Mathf.Abs(_scrollRectCmp.horizontalNormalizedPosition - _targetNormalizedPosition) < MIN_SCROLLING_STOP_DISTANCE)
				{
					_isScrolling = false;
				}
			}
			
			// Cards have no stop condition and are eased on every frame, even once they have
			// reached their targets.
			foreach (BikeItem item in _bikes)
			{
				(item.item.transform as RectTransform).anchoredPosition = Vector2.Lerp(
					(item.item.transform as RectTransform).anchoredPosition, 
					item.targetOffset,
					SortSpeed);
			}
			
            if(_scrollRectCmp != null && _cursor != null)
            {
                float cursorX = _cursorXMin + Mathf.Clamp01(_scrollRectCmp.horizontalNormalizedPosition) * (_cursorXMax - _cursorXMin);
				
				RectTransform cRT = _cursor.transform as RectTransform;
				Vector2 aPos = cRT.anchoredPosition;
				cRT.anchoredPosition = new Vector2(cursorX, aPos.y);
            }
        }
        
		private void OnBikeItemClicked(int index)
		{
			if(OnItemClicked != null)
			{
				OnItemClicked(index);
			}
		}
		
		/// <summary>
		/// Handles a toggle change on one card. It brings the card to the top of the draw order,
		/// shows or hides its popup to match the toggle, and forces every other toggle and popup
		/// closed.
		/// </summary>
		private void OniButtonToggled(int index)
		{
			if(index < 0 || index >= _bikes.Count)
			{
				return;
			}
			
			// Drawing this card last lets its popup overlap the neighbouring cards.
			_bikes[index].item.transform.SetAsLastSibling();
			
			// Show/hide popup messages in bike items
			if (_bikes[index].iButtonCmp != null)
			{
				bool isOpen = _bikes[index].iButtonCmp.isOn;
				if (_bikes[index].popup != null)
				{
					_bikes[index].popup.SetActive(isOpen);
				}
			}
			
			// Close all other open dialogs - set isOn to false
			for(int i = 0; i < _bikes.Count; i++)
			{
				if(i != index && _bikes[i].iButtonCmp != null)
				{
					// Remove listeners to prevent OnValueChanged from firing when we close it
					_bikes[i].iButtonCmp.onValueChanged.RemoveAllListeners();
					_bikes[i].iButtonCmp.isOn = false;
					// Re-add listener immediately so the dialog can be reopened
					int buttonIndex = 0;
					buttonIndex = i;
					_bikes[i].iButtonCmp.onValueChanged.AddListener((value) => OniButtonToggled(buttonIndex));
					if (_bikes[i].popup != null)
					{
						_bikes[i].popup.SetActive(false);
					}
				}
			}
		}
    }
}
