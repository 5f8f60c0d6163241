using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;

using System.Collections.Generic;

namespace alsanex.ralleria.view.components
{
	/// <summary>
	/// A rotating wheel that holds the Part Type Menu categories.
	/// </summary>
	public class EditWheelBehavior : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler
	{
		/// <summary>
		/// A custom event broadcast when current Part Type Menu is changed.
		/// </summary>
		public delegate void OnCategoryChange(List<string> partTypes, int index);

		/// <summary>
		/// A custom event broadcast when <c>EditWheelBehavior</c> object state changes.
		/// </summary>
		public delegate void OnMyStateChange(EditWheelBehavior.STATE state);

		/// <summary>
		/// A custom event broadcast when current Wheel rotation is changed.
		/// </summary>
		public delegate void OnRotationChangedType (float angle, float percent);

		/// <summary>
		/// A custom event broadcast when Color Wheel is selected.
		/// </summary>
		public delegate void OnShowColorOptionsType (bool show);
		
		/// <summary>
		/// A custom event broadcast when Color Wheel is selected.
		/// </summary>
		public delegate void OnColorCategoryChangedType ();

		/// <summary>
		/// A class that represents a Part Type Menu Category.
		/// </summary>
		public class Category
		{
			public			string			title;
			public 			List<string>	partTypes;
			public 			string			partCount;

			public GameObject item;
			public float offset;
			public bool splitToTwoLines;

			/// <summary>
			/// Initializes a new instance of the <see cref="alsanex.ralleria.view.components.EditWheelBehavior+Category"/> class.
			/// </summary>
			/// <param name="_title"></param>
			/// <param name="_partTypes"></param>
			/// <param name="_partCount"></param>
			/// <param name="_item"></param>
			/// <param name="_offset"></param>
			public Category(string _title, List<string> _partTypes, string _partCount, GameObject _item, float _offset)
			{
				title = _title;
				partTypes = _partTypes;
				partCount = _partCount;
				item = _item;
				offset = _offset;
				splitToTwoLines = false;
			}
		}

		
		/// <summary>
		/// Enumeration that represents Wheel Object states.
		/// </summary>
		public enum STATE
		{
			IDLE,
			SCROLLING,
			SNAP_TO_ITEM
		};

		/// <summary>
		/// max rotation.
		/// </summary>				
		private const int MAX_ROTATION = 270;

		/// <summary>
		/// spacing between category items
		/// </summary>				
		private const float ITEMS_SPACING = 200.0f;
		private const float COLOR_SELECTION_DELAY = 0.5f;

		/// <summary>
		/// reference to Track object.
		/// </summary>
		[SerializeField] public GameObject Track;

		/// <summary>
		/// reference to Rings object.
		/// </summary>
		[SerializeField] public GameObject Rings;

		/// <summary>
		/// reference to Dragger object.
		/// </summary>
		[SerializeField] public GameObject Dragger;
		
		/// <summary>
		/// List of categories.
		/// </summary>
		private List<Category> _categories = new List<Category>();

		/// <summary>
		/// index of the selected category.
		/// </summary>
		private int currentIndex = -1;

		/// <summary>
		/// Gets the categories.
		/// </summary>
		/// <value>The categories.</value>
		public List<Category> Categories
		{
			get
			{
				return _categories;
			}
		}

		/// <summary>
		/// Gets the index of the selected.
		/// </summary>
		/// <value>The index of the selected.</value>
		public int SelectedIndex
		{
			get
			{
				return currentIndex;
			}
		}

		/// <summary>
		/// reference to dot template.
		/// </summary>
		[SerializeField] public GameObject DotTemplate;

		/// <summary>
		/// list of dots
		/// </summary>
		private List<GameObject> Dots = new List<GameObject>();

		/// <summary>
		/// reference to ButtonItem template GameObject.
		/// </summary>
		public GameObject ButtonItem;

		/// <summary>
		/// reference to CategoryItem template GameObject.
		/// </summary>
		public GameObject CategoryItem;
		
		/// <summary>
		/// reference to the GameObject that holds the category items.
		/// </summary>
		public GameObject CategoriesContainer;
		
		/// <summary>
		/// enable or disable the color palette section
		/// </summary>
		public bool HasColorPanel = true;

		/// <summary>
		/// color selection panle animation timer - determines the ammount of time befor the color panel is shown.
		/// </summary>
		private float _colorSelectTimer;
		
		/// <summary>
		/// enable or disable color selection timer
		/// </summary>
		private bool _colorSelectTimerEnabled;

		/// <summary>
		/// enable or disable the Dots visibility
		/// </summary>
		public bool ShowDots = true;

		/// <summary>
		/// enable or disable the 1st category - engineering option
		/// </summary>
		public bool CanSelectFirstCategory;

		/// <summary>
		/// enable or disable the snap to item feature
		/// </summary>
		public bool SnapToItem = true;

		/// <summary>
		/// Ideal Wheel animation timer (animation when user doesn't do anything for a long time, such as 10 seconds).
		/// </summary>
		public float IdleAnimationTimer = 10.0f;
		
		/// <summary>
		/// Category change animation flag.
		/// </summary>
		private bool _resizeCategories;
		
		/// <summary>
		/// Ideal Wheel animation timer.
		/// </summary>
		private float _animTimer;
		
		/// <summary>
		/// reference to Ideal Wheel animation.
		/// </summary>
		private alsanex.ralleria.view.components.ui.EditWheelAnimation _idleAnimation;
		
		/// <summary>
		/// extra space in pixels to consider as the draggable area of the wheel.
		/// </summary>
		public float draggerHitArea = 75;

		/// <summary>
		/// reference to current track rotation variable.
		/// </summary>
		private float currentRotation = 0;
		
		/// <summary>
		/// reference to current rings rotation variable.
		/// </summary>
		private float currentRingsRotation = 0;
		
		/// <summary>
		/// reference to position of current category item.
		/// </summary>
		private Vector2 _targetItemListPosition = Vector2.zero;

		/// <summary>
		/// reference to target track rotation variable.
		/// </summary>
		private float targetRotation = 0;
		
		/// <summary>
		/// reference to number of dots.
		/// </summary>
		private int numDots = 0;

		/// <summary>
		/// reference to <c>EditWheelBehavior</c> object State.
		/// </summary>
		private STATE currentState = STATE.IDLE;
		
		/// <summary>
		/// reference to Scroller object's rect transform.
		/// </summary>
		private RectTransform panelRectTransform;
		
		/// <summary>
		/// reference to target rings rotation variable.
		/// </summary>
		private float targetRingsRotation = 0;
		
		/// <summary>
		/// reference to Dragger rect transform.
		/// </summary>
		private RectTransform draggerRectTransform;
		/// <summary>
		/// reference to Track Image Script
		/// </summary>
		private Image trackImageScript;
		
		/// <summary>
		/// Event broadcast when current Part Type Menu is changed.
		/// </summary>
		public OnCategoryChange OnChange;
	
		/// <summary>
		/// Event broadcast when current Part Type Menu is selected.
		/// </summary>
		public OnCategoryChange OnSelect;
		
		/// <summary>
		/// Event broadcast when object state is changed.
		/// </summary>
		public OnMyStateChange OnState;

		/// <summary>
		/// Event broadcast when color wheel is shown / hidden.
		/// </summary>
		public OnShowColorOptionsType OnShowColorOptions;

		/// <summary>
		/// Event broadcast when rotation value changed.
		/// </summary>
		public OnRotationChangedType OnRotationChanged;

		/// <summary>
		/// Event broadcast when deatail category changed.
		/// </summary>
		public OnColorCategoryChangedType OnColorCategoryChanged;
		
		/// <summary>
		/// Gets the current state property.
		/// </summary>
		/// <value>The state.</value>
		private STATE state
		{
			get { return currentState; }
			set
			{
				currentState = value;
				if(OnState !=null) OnState(currentState);
			}
		}

		void Awake()
		{
			state = STATE.IDLE;
			panelRectTransform = this.transform as RectTransform;

			draggerRectTransform = Dragger.transform as RectTransform;
			Image trackImage = Track.GetComponent<Image>();
			if(trackImage != null) 
			{
				trackImageScript = trackImage;
			}

			if(ButtonItem != null) 
			{
				Button buttonComponent = ButtonItem.GetComponent<Button>();
				buttonComponent.onClick.RemoveAllListeners();
				buttonComponent.onClick.AddListener(OnButtonClick);
			}

			currentRotation = 0;
			// This value is overwritten by SetData, which seeds all rotations together.
			currentRingsRotation = 1;

			_idleAnimation = GetComponent<alsanex.ralleria.view.components.ui.EditWheelAnimation>();
		}
		
		/// <summary>
		/// Resets the idle animation.
		/// </summary>
		public void ResetIdleAnimation()
		{
			_animTimer = IdleAnimationTimer;
		}

		//Update is called once per frame
		void Update()
		{	
			// Ideal Wheel Animaiton
			#region Ideal Wheel Animation
			
			if(_animTimer > 0)
			{
				_animTimer -= Time.deltaTime;
				if(_animTimer <= 0)
				{
					// we've been idle for IdleAnimationTimer, now do the idle animation and reset the timer
					_animTimer = IdleAnimationTimer;
					
					if(_idleAnimation != null)
					{
						_idleAnimation.Rotate();
					}
				}
			}

			#endregion

			// Category Names Auto-size
			#region name auto size
			
			if(_resizeCategories)
			{
				ResizeCategoryNames();
				_resizeCategories = false;
			}

			#endregion

			if(state == STATE.IDLE && !_colorSelectTimerEnabled)
			{
				return;
			}
			
			// update items list position
			(CategoriesContainer.transform as RectTransform).localPosition = Vector2.Lerp( (CategoriesContainer.transform as RectTransform).localPosition, _targetItemListPosition, 0.2f ) ;
			
			// update rotation
			UpdateRotation();

			// update state
			if(state == STATE.SNAP_TO_ITEM)
			{
				// The state drops to IDLE once both the track and the rings have reached their
				// targets; from then on Update stops driving them.
				if(Mathf.Abs(currentRotation-targetRotation) < 0.1 && Mathf.Abs(currentRingsRotation-targetRingsRotation) < 0.1 )
				{
					state = STATE.IDLE;
				}
			}

			// logic to highlight color selection with delay
			if(_colorSelectTimerEnabled)
			{
				_colorSelectTimer -= Time.deltaTime;
				
				// The colour options are shown after COLOR_SELECTION_DELAY seconds, or as soon as
				// the wheel settles, whichever happens first.
				if(_colorSelectTimer <= 0 || state == STATE.IDLE)
				{
					if(OnShowColorOptions != null) OnShowColorOptions(true);
				
					_colorSelectTimerEnabled = false;
				}
			}
		}
		
		/// <summary>
		/// Clears this instance.
		/// </summary>
		public void Clear()
		{
			currentIndex = -1;
			state = STATE.IDLE;
			
			numDots = 0;
			
			foreach(GameObject go in Dots)
			{
				Destroy(go);
			}
			
			Dots = new List<GameObject>();

			foreach(Category c in _categories)
			{
				Destroy(c.item);
			}

			_categories.Clear();
		}
		
		/// <summary>
		/// Sets the data.
		/// </summary>
		/// <param name="aData">A data.</param>
		/// <param name="initialSelection">Initial selection.</param>
		public void SetData(List<Hashtable> aData, int initialSelection = 0)
		{	
			Clear();

			List<bool> editedCategories = new List<bool>();

			var i = 0;
			foreach(Hashtable item in aData)
			{
				// add category item to rotating ring
				GameObject goItem = Instantiate(CategoryItem, Vector3.zero, Quaternion.identity) as GameObject;
				RectTransform rtrItem = goItem.transform as RectTransform;
				goItem.transform.SetParent (CategoriesContainer.transform, false);
				rtrItem.anchorMin = new Vector2(0.5f, 0.5f);
				
				rtrItem.anchorMax = new Vector2(0.5f, 0.5f);
				rtrItem.sizeDelta = Vector2.zero;
				rtrItem.localPosition = new Vector3(0, i*ITEMS_SPACING, 0);
				rtrItem.localScale = new Vector3(1, 1, 1);
				rtrItem.localRotation = Quaternion.identity;
				
				rtrItem.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (CategoryItem.transform as RectTransform).rect.width);
				rtrItem.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, (CategoryItem.transform as RectTransform).rect.height);
				
				goItem.SetActive (true);
				
				string 		title 		= (string)item["category"];
				string 		partCount 	= (string)item["parts"];
				List<string> partTypes 	= (List<string>)item["partTypes"];

				// Titles with a space are split onto two lines later, so they get an 18-pixel
				// extra shift to stay centred in the list.
				float offset = (title.Contains(" ")) ?  18 :  0;

				_categories.Add(new Category(title, partTypes, partCount, goItem, offset));
			
				Transform txtTransform = null;

				// set title:
				txtTransform = goItem.transform.Find("Separator/CategoryTitle");
				GameObject goTitle = (txtTransform != null) ? txtTransform.gameObject : null;
				
				// set subtitle (part count):
				txtTransform = goItem.transform.Find("Separator/Options");
				GameObject goOptions = (txtTransform != null) ? txtTransform.gameObject : null;
				
				if(goTitle != null) 
				{
					Text title_txt = goTitle.GetComponent<Text> ();
					if (title_txt) {
						title_txt.resizeTextForBestFit = false;
						title_txt.fontSize = 28;
						title_txt.text = title.ToUpper();
					}
				}
				if(goOptions != null) 
				{
					Text partCount_txt = goOptions.GetComponent<Text> ();
					if (partCount_txt) {
						partCount_txt.text = partCount.ToUpper();
					}
				}
				
				editedCategories.Add((bool)item["edited"]);

				i++;
			}

			(CategoriesContainer.transform as RectTransform).localPosition = Vector3.zero;

			// add new dot for each ring item in the track
			numDots = _categories.Count - 1;
			DotTemplate.SetActive(true);
			
			for(int dotIndex = 0; dotIndex < numDots; dotIndex++)
			{
				// Create dot
				GameObject tmpDot = (GameObject)GameObject.Instantiate(DotTemplate);
				tmpDot.transform.SetParent(this.transform);
				tmpDot.transform.SetSiblingIndex(DotTemplate.transform.GetSiblingIndex() + dotIndex + 1);
				// Spreads dots evenly over MAX_ROTATION: dot k sits at -(k + 1) * 270 / numDots,
				// so the last dot always lands on 270. This is the same integer arithmetic used to
				// snap the wheel.
				tmpDot.transform.rotation = Quaternion.Euler(new Vector3(0,0, -(dotIndex + 1) * MAX_ROTATION / numDots));
				tmpDot.transform.localPosition = new Vector3(0,0,0);
				tmpDot.transform.localScale = new Vector3(1,1,1);
				tmpDot.name = "DotRot_" + dotIndex;

				// edited checkmark
				Transform dotSmall = tmpDot.transform.Find("DotSmall");
				Transform dotLarge = tmpDot.transform.Find("DotLarge");

				if(dotSmall != null)
				{
					// Dot k stands for category k + 1, hence the shifted index into
					// editedCategories.
					dotSmall.gameObject.SetActive(!editedCategories[dotIndex+1] && ShowDots);
				}

				if(dotLarge != null)
				{	
					dotLarge.gameObject.SetActive(editedCategories[dotIndex+1] == true && ShowDots);
				}
				
				Dots.Add(tmpDot);
			}

			DotTemplate.SetActive(false);
			
			// Selection is set before the rotation values are seeded so that currentIndex is valid
			// for the offset lookup below. An initialSelection outside 0..numDots leaves
			// currentIndex at -1 and the lookup then throws.
			UpdateSelection(initialSelection);
			
			float startingAngle = 0;
			if(numDots > 0)
			{
				// Integer division: with 4 categories numDots is 3, so each step is 270 / 3 = 90
				// degrees and selection 2 starts at 180. With 5 categories the step is 270 / 4 =
				// 67 degrees, not 67.5, so the last item sits at 268.
				startingAngle = initialSelection * (MAX_ROTATION / numDots);
			}
			// Current, target and ring values are seeded to the same angle so the wheel opens
			// already in place instead of lerping in from 0.
			targetRotation = currentRotation = currentRingsRotation = startingAngle;
			UpdateRotation();

			_targetItemListPosition = new Vector2(0, -(initialSelection) * ITEMS_SPACING - _categories[currentIndex].offset);
			(CategoriesContainer.transform as RectTransform).localPosition = _targetItemListPosition;

			// Must run after the titles are written: the split reads the text back from the Text
			// component.
			SplitCategoryNames();

			// flag used to update category names
			_resizeCategories = true;
		}

		/// <summary>
		/// Splits to two lines.
		/// </summary>
		/// <returns><c>true</c>, if to two lines was split, <c>false</c> otherwise.</returns>
		/// <param name="categoryName">Category name.</param>
		private bool SplitToTwoLines(ref string categoryName)
		{
			string newCategoryName = string.Empty;

			int lastSpaceIndex = -1;
			for(int i = categoryName.Length-1; i >= 0; i--)
			{
				if(categoryName[i].Equals(' ') && lastSpaceIndex == -1)
				{
					lastSpaceIndex = i;
					break;
				}
			}
		
			if(lastSpaceIndex != -1)
			{
				string str1 = categoryName.Substring(0, lastSpaceIndex);
				string str2 = categoryName.Substring(lastSpaceIndex +1, categoryName.Length - lastSpaceIndex - 1);

				newCategoryName = str1 + "\n" + str2;
				categoryName = newCategoryName;
			}
			
			if(lastSpaceIndex != -1)
			{
				categoryName = newCategoryName;
			}

			return lastSpaceIndex != -1;
		}

		/// <summary>
		/// split category names which are larger than the wheel
		/// </summary>
		private void SplitCategoryNames()
		{
			// split category names which are larger than the wheel
			foreach(Category item in _categories)
			{
				if(item.item != null)
				{
					Transform txtTransform = item.item.transform.Find("Separator/CategoryTitle");
					GameObject goTitle = (txtTransform != null) ? txtTransform.gameObject : null;
					if(goTitle != null) 
					{
						Text txtTitle = goTitle.GetComponent<Text>();
						string categoryName = txtTitle.text;
						
						bool splited = false;
						splited = SplitToTwoLines(ref categoryName);
							
						if(splited)
						{
							txtTitle.text = categoryName;
							item.splitToTwoLines = true;
						}
					}
				}
			}

		}

		/// <summary>
		/// Resizes the category names.
		/// </summary>
		public void ResizeCategoryNames()
		{
			Transform txtTransform = null;

			// resize (by wrapping to a new line) category names which are larger than the wheel
			foreach(Category item in _categories)
			{
				if(item.item != null)
				{
					txtTransform = item.item.transform.Find("Separator/CategoryTitle");
					GameObject goTitle = (txtTransform != null) ? txtTransform.gameObject : null;
					if(goTitle != null) 
					{
						RectTransform rectCategoryItem = item.item.transform as RectTransform;
						RectTransform rectCategoryText = goTitle.transform as RectTransform;

						float _categoryWidht = rectCategoryItem.rect.width;
						float _categoryTextWidt = rectCategoryText.rect.width;

						if(_categoryTextWidt > _categoryWidht)
						{
							Text txtTitle = goTitle.GetComponent<Text>();
							
							Destroy(goTitle.GetComponent<ContentSizeFitter>());

							rectCategoryText.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectCategoryItem.rect.width);
							txtTitle.resizeTextForBestFit = true;
							txtTitle.resizeTextMinSize = 10;
							txtTitle.resizeTextMaxSize = 28;
							txtTitle.horizontalOverflow = HorizontalWrapMode.Wrap;
							txtTitle.verticalOverflow = VerticalWrapMode.Truncate;
						}
					}

					txtTransform = item.item.transform.Find("Separator/Options");
					GameObject goOptions = (txtTransform != null) ? txtTransform.gameObject : null;
					if(goOptions != null) 
					{
						RectTransform rectCategoryItem = item.item.transform as RectTransform;
						RectTransform rectCategoryText = goOptions.transform as RectTransform;
						
						float _categoryWidht = rectCategoryItem.rect.width;
						float _categoryTextWidt = rectCategoryText.rect.width;
						
						if(_categoryTextWidt > _categoryWidht)
						{
							Text txtOptions = goOptions.GetComponent<Text>();

							Destroy(goOptions.GetComponent<ContentSizeFitter>());
							
							rectCategoryText.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, rectCategoryItem.rect.width);
							txtOptions.resizeTextForBestFit = true;
							txtOptions.resizeTextMinSize = 10;
							txtOptions.resizeTextMaxSize = 28;
							txtOptions.horizontalOverflow = HorizontalWrapMode.Wrap;
							txtOptions.verticalOverflow = VerticalWrapMode.Truncate;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Resets the rotation.
		/// </summary>
		public void ResetRotation()
		{
			UpdateSelection(0); 
			targetRotation = 0;
			state = STATE.SNAP_TO_ITEM;
		}
		
		/// <summary>
		/// Sets the category edited.
		/// </summary>
		/// <param name="index">Index.</param>
		/// <param name="edited">If set to <c>true</c> edited.</param>
		public void SetCategoryEdited(int index, bool edited)
		{
			bool shouldBeShown = true;

			// Dots are offset by one category, so category 0 has no dot and is ignored by the
			// bounds check.
			index--;
			if(index < 0 || index >= Dots.Count) return;
			
			Transform dotSmall = Dots[index].transform.Find("DotSmall");
			Transform dotLarge = Dots[index].transform.Find("DotLarge");
			
			if(dotSmall != null)
			{
				dotSmall.gameObject.SetActive(!edited);
			}
			
			if(dotLarge != null)
			{
				dotLarge.gameObject.SetActive(edited == shouldBeShown);
			}
		}

		/// <summary>
		/// Updates the selection.
		/// </summary>
		/// <param name="aIndex">index.</param>
		protected void UpdateSelection(int aIndex)
		{
			if(ButtonItem)
			{
				Button buttonComponent = ButtonItem.GetComponent<Button>();
				// The select button is disabled on category 0 unless CanSelectFirstCategory is
				// set, and on category 1 when the colour panel is used.
				buttonComponent.interactable = (CanSelectFirstCategory ? true : (aIndex != 0)) && (HasColorPanel ? aIndex != 1 : true);
			}

			if(aIndex != currentIndex)
			{
				// Indices outside 0..numDots are ignored, which keeps currentIndex unchanged.
				if(aIndex < 0 || aIndex > numDots)
				{
					return;
				}

				currentIndex = aIndex;

				{
					// exceptions - hack to hide color panel when having selected Engineering option and the Color Palette option at once.
					if(currentIndex == 1)
					{
						if(HasColorPanel)
						{
							if(OnColorCategoryChanged != null) OnColorCategoryChanged();

							_colorSelectTimerEnabled = true;
							_colorSelectTimer = COLOR_SELECTION_DELAY;
						}
					}
					else
					{
						_colorSelectTimerEnabled = false;

						if(OnShowColorOptions != null) OnShowColorOptions(false);
					}
				}

				// The rings turn a fixed 90 degrees per category, independent of the track step.
				targetRingsRotation = currentIndex*90;

				_targetItemListPosition = new Vector2(0, -(currentIndex) * ITEMS_SPACING - _categories[currentIndex].offset);

				if (OnChange != null) 
				{
					OnChange(_categories[currentIndex].partTypes, currentIndex);
				}
			}
		}
	
		/// <summary>
		/// Raises the begin drag event.
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public void OnBeginDrag (PointerEventData eventData)
		{
			if(numDots == 0)
			{
				return;
			}

			Vector2 mouseOverPos;
			// Scrolling only starts if the press falls within draggerHitArea pixels of the
			// dragger's centre on both axes.
			RectTransformUtility.ScreenPointToLocalPointInRectangle(draggerRectTransform, eventData.position, eventData.pressEventCamera, out mouseOverPos);
			
			if((Mathf.Abs(mouseOverPos.x) < draggerHitArea) && (Mathf.Abs(mouseOverPos.y) < draggerHitArea))
			{
				state = STATE.SCROLLING;
			}
		}

		/// <summary>
		/// Raises the drag event.
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public void OnDrag (PointerEventData eventData)
		{
			if(numDots == 0)
			{
				return;
			}

			// only allow Scrolling wehen a ittem is selected.
			if(state != STATE.SCROLLING)
			{
				return;
			}

			Vector2 mouseOverPos;
			RectTransformUtility.ScreenPointToLocalPointInRectangle(panelRectTransform, eventData.position, eventData.pressEventCamera, out mouseOverPos);
			// Angle is measured clockwise from straight up, because Atan2 takes (x, y) here rather
			// than (y, x).
			targetRotation = Mathf.Atan2(mouseOverPos.x, mouseOverPos.y) * 180.0f / 3.1415927f;
			
			if(targetRotation < 0) targetRotation += 360;
			// Drags into the 270 to 315 gap clamp to the end of the track. From 315 upward they
			// wrap back to the start, so the pointer snaps to whichever end is nearer.
			if(targetRotation > 270 && targetRotation < 315) targetRotation = 270;
			if(targetRotation >= 315) targetRotation = 0;

			if(!SnapToItem && OnRotationChanged != null)
			{
				OnRotationChanged(targetRotation, targetRotation/270);
			}

			UpdateTargetRotation();
		}
		
		/// <summary>
		/// Raises the end drag event.
		/// </summary>
		/// <param name="eventData">Event data.</param>
		public void OnEndDrag (PointerEventData eventData)
		{
			if(numDots == 0)
			{
				return;
			}

			if(SnapToItem)
			{
				// Rounds to the nearest step: with a 90-degree step, a drag of 130 snaps to 90 and
				// a drag of 140 snaps to 180.
				targetRotation = Mathf.Round(targetRotation / (MAX_ROTATION / numDots)) * (MAX_ROTATION / numDots);
				state = STATE.SNAP_TO_ITEM;
			}
			else
			{
				state = STATE.IDLE;
			}

			UpdateTargetRotation();
		}
		
		/// <summary>
		/// Updates the target rotation.
		/// </summary>
		protected void UpdateTargetRotation()
		{
			// Maps the angle to a category index with the same integer step used for the dots and
			// snapping.
			int index = (int)Mathf.Round(targetRotation / (MAX_ROTATION / numDots));
			UpdateSelection(index);
		}

		/// <summary>
		/// Updates the rotation.
		/// </summary>
		protected void UpdateRotation()
		{
			currentRotation = Mathf.Lerp(currentRotation, targetRotation, 0.3f);
			Dragger.transform.parent.rotation = Quaternion.Euler(new Vector3(0,0,-currentRotation));
			
			// Track fill follows the rotation as a fraction of a full turn, so 270 degrees gives
			// 0.75.
			float track_fill = currentRotation/360;
			if(track_fill < 0) track_fill++;
			trackImageScript.fillAmount = track_fill;
		
			currentRingsRotation = Mathf.Lerp(currentRingsRotation, targetRingsRotation, 0.3f);
			Rings.transform.rotation = Quaternion.Euler(new Vector3(0,0,currentRingsRotation));
		}
		
		/// <summary>
		/// Raises the button click event.
		/// </summary>
		protected void OnButtonClick()
		{
			if(OnSelect != null && currentIndex >= 0 && currentIndex < _categories.Count)
			{
				OnSelect(_categories[currentIndex].partTypes, currentIndex);
			}
		}
	}
}
