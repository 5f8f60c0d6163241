/*
 * Drives an expandable list in Unity's UI. Populate builds one row per entry from a template, plus
 * an optional trailing row, and wires each row's button to its index in _items. Expanding computes
 * a target height from Size and the template height, scrolls to the current selection and sets the
 * state that makes Update grow MiddleSection and slide BottomSection every frame; collapsing sets
 * both targets back to zero. Picking a row runs its BlinkAnimation, then collapses, writes the
 * row's itemData into SelectedLabel and raises OnSelectionChanged. Populate has to run first,
 * because Selected, SetListPosition and OnItemSelected all read the rows it stores in _items.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace alsanex.ralleria.view.components
{
	#region DropDownListBehavior

	internal class DropDownListBehavior:MonoBehaviour
	{
		/// <summary>
		/// Only EXPANDING and COLLAPSING make Update animate; both share one code path, since the
		/// targets decide the direction.
		/// </summary>
		private enum STATES
		{
			IDLE,
			EXPANDING,
			COLLAPSING	
		} 

		/// <summary>
		/// Upper bound for Size: each Populate sets Size to the smaller of this and the row count,
		/// so a long list shows at most this many rows when expanded.
		/// </summary>
		public int MaxItems 				= 4;
		
		public Button 						ExpandButton;
		public Button 						CollapseButton;
		public Text							SelectedLabel;
		public ScrollRect  					ScrollList;
		public GameObject 					MiddleSection;
		public GameObject 					BottomSection;
		public GameObject 					ItemList;
		public GameObject 					ItemTemplate;
		public GameObject 					LastItemTemplate;
		public bool 						ShowLastItem = false;
		/// <summary>
		/// Read only by the multi-column Populate: entry 0 goes to LeftLabel, entry 1 to
		/// LeftLabel/RightLabel and an optional entry 2 to Label, and nothing is written unless
		/// there are at least two entries.
		/// </summary>
		private List<string>				_lastItemTexts = null;

		/// <summary>
		/// Index into _items, or -1 when nothing is chosen; SetSelectedLabel shows the placeholder
		/// for -1.
		/// </summary>
		private int							_selected 					= -1;

		public int Selected
		{
			get{ return _selected; }
			set{ SetSelected(value); }
		}

		/// <summary>
		/// Number of visible rows used to work out the expanded height; Populate overwrites it.
		/// </summary>
		public  int							Size 						= 10;
		/// <summary>
		/// Units per second that Update moves the middle height and the bottom position by.
		/// </summary>
		public  float						Speed 						= 100.0f;

		private bool						_enabled 					= true;

		/// <summary>
		/// Turning this off hides the expand button and dims the whole control to half alpha if a
		/// CanvasGroup sits on it; OnDownClicked and OnUpClicked return at once while it is off, so
		/// Expand and Collapse do nothing either.
		/// </summary>
		public bool Enabled
		{
			get{ return _enabled; }
			set
			{
				_enabled = value;
				if (ExpandButton != null && ExpandButton.gameObject != null)
				{
					ExpandButton.gameObject.SetActive( value );
				}
				CanvasGroup aNonInteractableCanvasGroup = this.GetComponent<CanvasGroup>();
				if (aNonInteractableCanvasGroup != null)
				{
					aNonInteractableCanvasGroup.alpha = value ? 1f : 0.5f;
				}
			}
		}

		private string						_placeholderText 			= "Select country...";

		public string PlaceholderText
		{
			get{ return _placeholderText; }
			set{ SetPlaceholderText(value); }
		}

		public List<string> LastItemTexts
		{
			get{ return _lastItemTexts; }
			set{ _lastItemTexts = value; }
		}

		/// <summary>
		/// The trailing row made by the latest Populate; it is also stored in _items, so the next
		/// Populate destroys it with the other rows.
		/// </summary>
		private GameObject					_lastItem = null;

		public GameObject LastItem
		{
			get{ return _lastItem; }
		}

		private List<LIST_ITEM>				_items						= new List<LIST_ITEM>();

		public List<LIST_ITEM> ListItems
		{
			get{ return _items; }
		}

		private STATES						_state 						= STATES.IDLE;

		/// <summary>
		/// Set by OnDownClicked and OnUpClicked and read by Update and Collapse; the height is for
		/// MiddleSection, the position is BottomSection's anchored y, which is the negative of the
		/// height when expanding.
		/// </summary>
		private	float 						_targetHeight;
		private	float 						_targetPos;

		public delegate void				OnSelectionChangedType		(int index);
		public 		 OnSelectionChangedType OnSelectionChanged;

		public delegate	void				OnExpandType				();
		public 		 OnExpandType 			OnExpand;

		public delegate	void				OnCollapseType				();
		public 		 OnCollapseType 		OnCollapse;
			
		/// <summary>
		/// One built row: its GameObject, the text written into SelectedLabel when it is picked,
		/// and its BlinkAnimation if the row has one.
		/// </summary>
		public class LIST_ITEM
		{
			public GameObject 				itemObject;
			public string 					itemData 					= string.Empty;
			public BlinkAnimation 			blinkAnimation;
			public LIST_ITEM(GameObject _itemObject, string _itemData,  BlinkAnimation _blinkAnimation)
			{ 
				itemObject = _itemObject;
				itemData = _itemData;
				blinkAnimation = _blinkAnimation;
			}
		}
		/// <summary>
		/// This is a helper class to populate the Dropdown with items of several columns.
		/// Item Template should have the columns 'Column_0', 'Column_1', 'Column_2' and so on.
		/// </summary>
		public class MULTI_COLUMN_ITEM
		{
			/// <summary>
			/// Text shown in SelectedLabel when this row is picked, kept apart from the column
			/// texts so the label can read differently from the row.
			/// </summary>
			public string SelectedText 							= string.Empty;
			public List<string> ColumnText;
			public MULTI_COLUMN_ITEM(List<string> _columnText, string _selectedText)
			{ 
				ColumnText = _columnText;
				SelectedText = _selectedText;
			}
		}

		// Use this for initialization
		void Awake () 
		{
			// Wired once; the lambdas route both buttons through the same handlers that Expand and
			// Collapse call.
			if (ExpandButton != null)
			{
				ExpandButton.onClick.AddListener( ()=>{ OnDownClicked();} );
			}

			if (CollapseButton != null)
			{
				CollapseButton.onClick.AddListener( ()=>{ OnUpClicked(); } );
			}
		}

		/// <summary>
		/// Hands back the parts a theme would restyle through ref parameters; both button fields
		/// must be assigned, since their gameObject is read without a null check.
		/// </summary>
		public void GetThemeableElements(ref GameObject top, ref GameObject middle, ref GameObject bottom, ref GameObject upButton, ref GameObject downButton, ref GameObject lastItemTemplate)
		{
			top = this.gameObject; 
			middle = MiddleSection;
			bottom = BottomSection;
			upButton = CollapseButton.gameObject;
			downButton = ExpandButton.gameObject;
			lastItemTemplate = LastItemTemplate;
		}

		private void SetPlaceholderText(string text)
		{
			_placeholderText = text;
			if (SelectedLabel != null)
			{
				SelectedLabel.text = _placeholderText;
			}
		}

		void OnDownClicked()
		{ 
			if (ItemTemplate == null || _enabled == false)
			{
				return;	
			}
			// Rows times row height, plus half of this control's height and half of the bottom
			// section. Example: Size 4, rows 30 high, control 40, bottom 20 gives 120 + 20 + 10 =
			// 150, and the bottom section heads for y = -150.
			_targetHeight = Size * (ItemTemplate.transform as RectTransform).rect.height + (this.gameObject.transform as RectTransform).rect.height * 0.5f + (BottomSection.transform as RectTransform).rect.height * 0.5f; 
			_targetPos = - _targetHeight;

			if (ExpandButton != null)
			{
				ExpandButton.gameObject.SetActive( false );
			}
			if (CollapseButton != null)
			{
				CollapseButton.gameObject.SetActive( true );
			}
			// Scrolls before the animation starts, so the selected row is already in view as the
			// list opens.
			SetListPosition();

			_state = STATES.EXPANDING;
			if (OnExpand != null)
			{
				OnExpand();
			}
		}

		void OnUpClicked()
		{ 
			if (ItemTemplate == null || _enabled == false)
			{
				return;
			}

			// Zero for both targets means a fully closed middle section with the bottom section
			// back at its resting place.
			_targetHeight = 0f; 
			_targetPos = 0f;
			if (ExpandButton != null)
			{
				ExpandButton.gameObject.SetActive( true );
			}
			if (CollapseButton != null)
			{
				CollapseButton.gameObject.SetActive( false );
			}
			_state = STATES.COLLAPSING;
			if (OnCollapse != null)
			{
				OnCollapse();
			}
		}

		void SetListPosition()
		{
			if (ScrollList == null || _items.Count <= 0)
			{
				return;
			}
			// Maps the selected index to a scroll fraction from the top. Example: 5 rows with row
			// 2 selected gives 1 - 2 * 0.2 = 0.6.
			ScrollList.verticalNormalizedPosition = 1f - _selected * (1f/_items.Count);
		}

		void OnItemSelected(int index)
		{
			// Also guards the trailing row, whose index equals the count of normal rows and is
			// valid only because that row is added to _items last.
			if (index < 0 || index >= _items.Count)
			{
				return;
			}

			if (_items[index].blinkAnimation != null)
			{
				// Assignment, not +=, so the handler is attached at most once however often the
				// row is picked.
				_items[index].blinkAnimation.OnAnimationCompleted = new BlinkAnimation.OnAnimationCompletedType(OnBlinkAnimationCompleted);
				_items[index].blinkAnimation.Run();
			}
			// _selected changes at once, but the label, the collapse and OnSelectionChanged wait
			// for the blink to finish. A row without a BlinkAnimation completes at once.
			_selected = index;
			if (_items[index].blinkAnimation == null)
			{
				OnBlinkAnimationCompleted();
			}
		}

		void OnBlinkAnimationCompleted()
		{
			// Collapse comes first, so handlers of OnSelectionChanged see the list already closing
			// and the label already updated.
			OnUpClicked();
			if (SelectedLabel != null)
			{
				SelectedLabel.text = _items[_selected].itemData;
			}

			if (OnSelectionChanged != null)
			{
				OnSelectionChanged(_selected);
			}
		}
			
		/// <summary>
		/// Simple populate with strings
		/// </summary>
		/// <param name="items">list of strings</param>
		public void Populate(List<string> items)
		{
			if (ItemList == null || ItemTemplate == null)
			{
				return;
			}

			// Destroy is deferred to the end of the frame, so the old rows, including any earlier
			// trailing row, disappear only then; _items is emptied at once.
			foreach (LIST_ITEM item in _items)
			{
				if (item.itemObject != null)
				{
					Destroy(item.itemObject);
				}
			}

			_items.Clear();

			// Example: MaxItems 4 and 10 strings give Size 4; 2 strings give Size 2. The trailing
			// row is not counted here.
			Size = Mathf.Min(MaxItems, items.Count);
			float height = 0f, width = 0f;

			for (int i = 0; i < items.Count; i++) 
			{
				GameObject newObject 			= Instantiate(ItemTemplate) as GameObject;
				newObject.transform.SetParent(ItemList.transform);
				newObject.SetActive(true);

				// Rows stack downward from the top of ItemList: row i sits at y = -i * height, so
				// row 3 of 30-high rows sits at -90.
				height 							= (ItemTemplate.transform as RectTransform).rect.height;
				width 							= (ItemTemplate.transform as RectTransform).rect.width;

				(newObject.transform as RectTransform).anchoredPosition = new Vector2(0f, -i * height);
				(newObject.transform as RectTransform).sizeDelta = Vector2.zero;
				(newObject.transform as RectTransform).localScale = new Vector3(1f, 1f, 1f);
				(newObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
				(newObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

				Text newText 					= newObject.GetComponentInChildren<Text>();
				if (newText != null)
				{
					newText.text 				= items[i];
				}
				Button newButton 				= newObject.GetComponentInChildren<Button>();
				if (newButton != null)
				{
					// The for variable is shared by every pass of the loop, so each lambda needs
					// its own copy; without it every button would pass the final value of i.
					int itemIndex = 0;
					itemIndex = i;
					newButton.onClick.AddListener( ()=>{ OnItemSelected(itemIndex); } ); 
				}
				BlinkAnimation blinkAnim        = newObject.GetComponent<BlinkAnimation>();
				_items.Add(new LIST_ITEM(newObject, items[i], blinkAnim));
			}

			// The trailing row sits right under the last normal row, using the row height from the
			// loop; with an empty list that height stays 0 and it sits at the top.
			if (ShowLastItem && LastItemTemplate != null)
			{
				GameObject newObject 			= Instantiate( LastItemTemplate ) as GameObject;
				_lastItem 						= newObject;

				float lastHeight 				= (LastItemTemplate.transform as RectTransform).rect.height;
				float lastWidth 				= (LastItemTemplate.transform as RectTransform).rect.width;

				newObject.transform.SetParent(ItemList.transform);
				newObject.SetActive(true);
				(newObject.transform as RectTransform).anchoredPosition = new Vector2(0f, -items.Count * height);
				(newObject.transform as RectTransform).sizeDelta = Vector2.zero;
				(newObject.transform as RectTransform).localScale = new Vector3(1f, 1f, 1f);
				(newObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, lastWidth);
				(newObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, lastHeight);
				Button newButton 				= newObject.GetComponentInChildren<Button>();
				if (newButton != null)
				{
					int itemIndex = 0;
					// Its index is the count of normal rows, which is the slot it gets in _items
					// below.
					itemIndex 					= items.Count;
					newButton.onClick.AddListener( ()=>{ OnItemSelected(itemIndex); } ); 
				}

				BlinkAnimation blinkAnim        = newObject.GetComponent<BlinkAnimation>();
				// Picking the trailing row shows the placeholder text again in SelectedLabel.
				_items.Add(new LIST_ITEM(newObject, _placeholderText, blinkAnim));
			}

			// The content height counts every entry in _items, the trailing row included, at the
			// normal template height, so the scroll range covers all rows.
			float height2 = _items.Count * (ItemTemplate.transform as RectTransform).rect.height;
			(ItemList.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height2);		
		}			

		/// <summary>
		/// Multiple column populate. 
		/// </summary>
		/// <param name="items">list of MULTI_COLUMN_ITEMS</param>
		public void Populate(List<MULTI_COLUMN_ITEM> items)
		{
			if (ItemList == null || ItemTemplate == null)
			{
				return;
			}

			foreach (LIST_ITEM item in _items)
			{
				if (item.itemObject != null)
				{
					Destroy(item.itemObject);
				}
			}

			_items.Clear();

			// Unlike the string overload, the trailing row counts toward Size here. Example:
			// MaxItems 4, 3 items and ShowLastItem gives 4.
			Size = Mathf.Min(MaxItems, items.Count + (ShowLastItem ? 1 : 0));
			float height = 0f, width = 0f;

			for (int i = 0; i < items.Count; i++) 
			{
				GameObject newObject 			= Instantiate(ItemTemplate) as GameObject;
				newObject.transform.SetParent(ItemList.transform);
				newObject.SetActive(true);

				height 							= (ItemTemplate.transform as RectTransform).rect.height;
				width 							= (ItemTemplate.transform as RectTransform).rect.width;

				(newObject.transform as RectTransform).anchoredPosition = new Vector2(0f, -i * height);
				(newObject.transform as RectTransform).sizeDelta = Vector2.zero;
				(newObject.transform as RectTransform).localScale = new Vector3(1f, 1f, 1f);
				(newObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
				(newObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

				if (items[i].ColumnText != null)
				{
					for (int j = 0; j < items[i].ColumnText.Count; j++) 
					{
						// Column j of the data goes to the child named Column_ followed by j;
						// columns with no matching child, or no Text under it, are skipped.
						Transform tr = newObject.transform.Find("Column_" + j);
						Text newText 					= tr != null ? tr.gameObject.GetComponentInChildren<Text>() : null;
						if (newText != null)
						{
							newText.text 				= items[i].ColumnText[j];
						}
					}
				}

				Button newButton 				= newObject.GetComponentInChildren<Button>();
				if (newButton != null)
				{
					int itemIndex = 0;
					itemIndex = i;
					newButton.onClick.AddListener( ()=>{ OnItemSelected(itemIndex); } ); 
				}

				BlinkAnimation blinkAnim        = newObject.GetComponent<BlinkAnimation>();
				_items.Add(new LIST_ITEM(newObject, items[i].SelectedText, blinkAnim));
			}

			if (ShowLastItem && LastItemTemplate != null)
			{
				GameObject newObject 			= Instantiate( LastItemTemplate ) as GameObject;
				_lastItem 						= newObject;

				float lastHeight 				= (LastItemTemplate.transform as RectTransform).rect.height;
				float lastWidth 				= (LastItemTemplate.transform as RectTransform).rect.width;

				newObject.transform.SetParent(ItemList.transform);
				newObject.SetActive(true);
				(newObject.transform as RectTransform).anchoredPosition = new Vector2(0f, -items.Count * height);
				(newObject.transform as RectTransform).sizeDelta = Vector2.zero;
				(newObject.transform as RectTransform).localScale = new Vector3(1f, 1f, 1f);
				(newObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, lastWidth);
				(newObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, lastHeight);

				Button newButton 				= newObject.GetComponentInChildren<Button>();
				if (newButton != null)
				{
					int itemIndex 				= 0;
					itemIndex 					= items.Count;
					newButton.onClick.AddListener( ()=>{ OnItemSelected(itemIndex); } ); 
				}

				if (_lastItemTexts != null && _lastItemTexts.Count >= 2)
				{
					Transform tr 				= null;
					tr 							= newObject.transform.Find("LeftLabel");
					Text newLeftText 			= tr != null ? tr.gameObject.GetComponent<Text>() : null;
					if (newLeftText != null && _lastItemTexts[0] != null)
					{
						newLeftText.text 		= _lastItemTexts[0];
					}

					// RightLabel is looked up as a child of LeftLabel, so the template must nest
					// it there.
					tr 							= newObject.transform.Find("LeftLabel/RightLabel");
					Text newRightText 			= tr != null ? tr.gameObject.GetComponent<Text>() : null;
					if (newRightText != null && _lastItemTexts[1] != null)
					{
						newRightText.text 		= _lastItemTexts[1];
					}

					tr 							= newObject.transform.Find("Label");
					Text newText 				= tr != null ? tr.gameObject.GetComponent<Text>() : null;
					// The third text is optional and is written only when the list holds more than
					// two entries.
					if (newText != null && _lastItemTexts.Count > 2 && _lastItemTexts[2] != null)
					{
						newText.text 			= _lastItemTexts[2];
					}
				}



				BlinkAnimation blinkAnim        = newObject.GetComponent<BlinkAnimation>();
				_items.Add(new LIST_ITEM(newObject, _placeholderText, blinkAnim));
			}
			float height2 = _items.Count * (ItemTemplate.transform as RectTransform).rect.height;
			(ItemList.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height2);		
		}

		/// <summary>
		/// Another helper populate function made sololy for the Bike selection
		/// </summary>
		/// <param name="names">list of bike names</param>
		/// <param name="codes">list of bike codes</param>
		/// <param name="bikeImgFilePaths">list of bike image paths</param>
		/// <param name="bikeLogoFilePaths">list of bike logo paths</param>
		public void Populate(List<string> names, List<string> codes, List<string> bikeImgFilePaths, List<string> bikeLogoFilePaths)
		{
			if (ItemList == null || ItemTemplate == null)
			{
				return;
			}

			foreach (LIST_ITEM item in _items)
			{
				if (item.itemObject != null)
				{
					Destroy(item.itemObject);
				}
			}

			_items.Clear();

			// Every other list is read at the same index as names, so each must hold at least as
			// many entries as names.
			Size = Mathf.Min(MaxItems, names.Count);
			float height = 0f, width = 0f;

			for (int i = 0; i < names.Count; i++) 
			{
				GameObject newObject 			= Instantiate(ItemTemplate) as GameObject;
				newObject.transform.SetParent(ItemList.transform);
				newObject.SetActive(true);

				height 							= (ItemTemplate.transform as RectTransform).rect.height;
				width 							= (ItemTemplate.transform as RectTransform).rect.width;

				(newObject.transform as RectTransform).anchoredPosition = new Vector2(0f, -i * height);
				(newObject.transform as RectTransform).sizeDelta = Vector2.zero;
				(newObject.transform as RectTransform).localScale = new Vector3(1f, 1f, 1f);
				(newObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, width);
				(newObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height);

				Transform tr 					= null; 

				tr 								= newObject.transform.Find("BikeImage");
				Image newBikeImage 				= tr != null ? tr.gameObject.GetComponent<Image>() : null;
				if (newBikeImage != null)
				{
					// The photo is read from disk in a coroutine and arrives in a later frame,
					// while the logo below is loaded at once from Resources.
					StartCoroutine(LoadBikeImage(newBikeImage, bikeImgFilePaths[i]));
				}

				tr 								= newObject.transform.Find("BikeLogoName/Logo");
				Image newLogo 					= tr != null ? tr.gameObject.GetComponent<Image>() : null;
				if (newLogo != null)
				{
					newLogo.sprite 				= Resources.Load<Sprite>(bikeLogoFilePaths[i]);
				}

				tr 								= newObject.transform.Find("BikeLogoName/BikeName/Label");
				Text newText 					= tr != null ? tr.gameObject.GetComponent<Text>() : null;
				if (newText != null)
				{
					newText.text 				= names[i];
				}

				Button newButton 				= newObject.GetComponentInChildren<Button>();
				if (newButton != null)
				{
					int itemIndex = 0;
					itemIndex = i;
					newButton.onClick.AddListener( ()=>{ OnItemSelected(itemIndex); } ); 
				}

				BlinkAnimation blinkAnim        = newObject.GetComponent<BlinkAnimation>();
				// The label after a pick combines code and name, e.g. a code C1 and name Alpha
				// give "C1 - Alpha".
				_items.Add(new LIST_ITEM(newObject, codes[i] + " - " + names[i], blinkAnim));
			}

			if (ShowLastItem && LastItemTemplate != null)
			{
				GameObject newObject 			= Instantiate( LastItemTemplate ) as GameObject;
				_lastItem 						= newObject;

				float lastHeight 				= (LastItemTemplate.transform as RectTransform).rect.height;
				float lastWidth 				= (LastItemTemplate.transform as RectTransform).rect.width;

				newObject.transform.SetParent(ItemList.transform);
				newObject.SetActive(true);
				(newObject.transform as RectTransform).anchoredPosition = new Vector2(0f, -names.Count * height);
				(newObject.transform as RectTransform).sizeDelta = Vector2.zero;
				(newObject.transform as RectTransform).localScale = new Vector3(1f, 1f, 1f);
				(newObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, lastWidth);
				(newObject.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, lastHeight);

				Button newButton 				= newObject.GetComponentInChildren<Button>();
				if (newButton != null)
				{
					int itemIndex 				= 0;
					itemIndex 					= names.Count;
					newButton.onClick.AddListener( ()=>{ OnItemSelected(itemIndex); } ); 
				}

				BlinkAnimation blinkAnim        = newObject.GetComponent<BlinkAnimation>();
				_items.Add(new LIST_ITEM(newObject, _placeholderText, blinkAnim));
			}
			float height2 = _items.Count * (ItemTemplate.transform as RectTransform).rect.height;
			(ItemList.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, height2);
		}
			

		/// <summary>
		/// Loads a file into an image as a sprite, then scales the image so that a picture wider
		/// than 4:3 grows uniformly.
		/// </summary>
		IEnumerator LoadBikeImage(Image aImage, string filePath)
		{
			// The WWW class needs a URL, so the disk path is turned into a file URL.
			string bikeScreenshotPath 			= "file:///" + filePath;

			WWW wwwLoad 						= new WWW(bikeScreenshotPath);

			yield return wwwLoad;

			if (aImage != null)
			{
				Texture2D aTexture 				= wwwLoad.texture;
				// The pivot at 0.5, 0.5 centres the sprite; the white tint shows the picture in
				// its own colours.
				aImage.sprite 					= Sprite.Create(aTexture, new Rect(0, 0, aTexture.width, aTexture.height), new Vector2(0.5f, 0.5f));
				aImage.color 					= Color.white;

				float aScale 					= 1f;
				// Width divided by the width a 4:3 picture of this height would have. Example:
				// 1280 x 720 gives 720 / 3 * 4 = 960 and a scale of 1280 / 960, about 1.33; 1024 x
				// 768 gives 1.
				float height 					= (aTexture.height / 3f * 4f);
				aScale 							= aTexture.width / height;

				aImage.transform.localScale 	= new Vector3(aScale, aScale, 1f);

			}			

			Object.DestroyImmediate(wwwLoad.texture, true);
			wwwLoad.Dispose();
			wwwLoad 							= null;

			yield return null;
		}			

		/************************************************************************************************/

		#region Public methods

		/// <summary>
		/// Trigger Expand behaviour from outside.
		/// </summary>
		public void Expand()
		{
			OnDownClicked();
		}

		/// <summary>
		/// Trigger Collapse behaviour from outside.
		/// </summary>
		/// <param name="immediately">If set to <c>true</c> immediately.</param>
		public void Collapse(bool immediately = false)
		{
			// OnUpClicked sets the targets to zero and starts the collapse; the block below then
			// jumps straight to them, and going back to IDLE stops Update from moving anything
			// further.
			OnUpClicked();
			if (immediately)
			{
				if (MiddleSection != null)
				{
					(MiddleSection.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, _targetHeight);
				}
				if (BottomSection != null)
				{
					Vector2 pos = (BottomSection.transform as RectTransform).anchoredPosition;
					(BottomSection.transform as RectTransform).anchoredPosition = new Vector2(pos.x, _targetPos);
				}
				_state = STATES.IDLE;
			}
		}

		/******************************************************************************************/

		/// <summary>
		/// Just set the selected label with the row of data without triggering the chain of events.
		/// </summary>
		/// <param name="index">Index.</param>
		public void SetSelectedLabel(int index)
		{
			// An index of -1 passes this check and shows the placeholder; an index past the end
			// leaves label and selection as they were.
			if (_items == null || (_items != null &&  index >= _items.Count)  )
			{
				return;
			}

			_selected 						= index;

			// SelectedLabel is used without a null check here, unlike in the other methods.
			SelectedLabel.text				= index != -1 ? _items[_selected].itemData : _placeholderText;
		}

		/// <summary>
		/// Same as SetSelectedLabel but also raises OnSelectionChanged with whatever _selected
		/// holds afterwards; there is no blink and no collapse.
		/// </summary>
		private void SetSelected(int index)
		{
			SetSelectedLabel(index);

			if (OnSelectionChanged != null)
			{
				OnSelectionChanged(_selected);
			}
		}
		#endregion



		/************************************************************************************************/
		#region Update
		void Update () 
		{
			switch (_state) 
			{
			case STATES.IDLE:
				break;
			case STATES.EXPANDING:
			case STATES.COLLAPSING:

				if (MiddleSection != null)
				{
					// MoveTowards never overshoots, so once the target is reached later frames
					// leave the size unchanged. Example: Speed 100 at 60 frames per second moves
					// about 1.67 units per frame, so 150 units takes about 1.5 seconds.
					float height		= (MiddleSection.transform as RectTransform).rect.height;
					float newHeight		= Mathf.MoveTowards(height, _targetHeight, Speed * Time.deltaTime);
					(MiddleSection.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
				}

				if (BottomSection != null)
				{
					Vector2 pos			= (BottomSection.transform as RectTransform).anchoredPosition;
					// Uses the same step as the height, so the bottom section stays attached to
					// the bottom edge of the growing or shrinking middle.
					pos.y 				= Mathf.MoveTowards(pos.y, _targetPos, Speed * Time.deltaTime);	
					(BottomSection.transform as RectTransform).anchoredPosition = new Vector2(pos.x,pos.y);
				}
				break;
			default:
				break;
			}
		}
		#endregion

		/************************************************************************************************/


	}
	#endregion
}
