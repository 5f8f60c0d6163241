/*
 * Drives a bike part configuration screen built from a UI prefab. Awake looks up child controls by
 * fixed hierarchy paths, caches their components and routes their clicks to one forwarding handler
 * that raises OnClick with the button id. PrepareUIForPartCategory stores the category data and
 * edit mode, shows the matching panel, and spawns either a 3D carousel (replaceable parts) or a 2D
 * carousel (optional parts) from a template. The carousel then calls back for selection changes,
 * fade values and panel relocation, which refresh the labels and notify outside listeners. ResetUI
 * destroys the carousels, and tutorials are shown once each, tracked in the user profile.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

using alsanex.ralleria.application;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.math;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.view.components.configurator;
using alsanex.ralleria.view.components.ui_themers;


namespace alsanex.ralleria.view.components
{
	internal class BikePartConfiguratorBehavior : MonoBehaviour
	{
		/// <summary>
		/// Selects which panel root is active and which carousel PrepareUIForPartCategory attaches;
		/// IDLE attaches none, and UpdateUI then refreshes only the header.
		/// </summary>
		public enum EDIT_MODE 
		{ 
			EDIT_MODE_IDLE,
			EDIT_MODE_REPLACEABLE_PART,
			EDIT_MODE_OPTIONAL_PART
		};

		/// <summary>
		/// Receives the id string that the button component passes to OnButtonClick; every wired
		/// button shares that handler, so the receiver must tell buttons apart by id.
		/// </summary>
		public delegate void OnMenuButtonClickType(string id);
		/// <summary>
		/// Raised with the PartVO at the carousel index and that index, only when the index falls
		/// inside availableCategoryParts.
		/// </summary>
		public delegate void OnSelectionChanged(PartVO aPart, int index);
		/// <summary>
		/// Raised on every carousel selection change, including indices that onSelectionChange
		/// filters out.
		/// </summary>
		public delegate void OnAnySelectionChangedType(int index);

		/// <summary>
		/// Written only by PrepareUIForPartCategory; read by UpdateUI and OnUpdateUIAnimation to
		/// choose which panel to refresh or fade.
		/// </summary>
		private EDIT_MODE _editMode = EDIT_MODE.EDIT_MODE_IDLE;
		public EDIT_MODE EditMode { get { return _editMode; } }
		/// <summary>
		/// Instantiated once per replaceable-part category; when null no 3D carousel exists and the
		/// selected index stays 0.
		/// </summary>
		public GameObject CarouselTemplate3D;
		public GameObject CarouselTemplate2D;
		/// <summary>
		/// Each entry is wrapped in a TutorialItem in Awake, and the "InputButton" under each
		/// entry's parent is wired as that tutorial's button; the position in this array is the
		/// tutorial index used by AdvanceNextTutorial.
		/// </summary>
		public GameObject[] TutorialItems;
		/// <summary>
		/// Single outward click event for all buttons, fed by OnButtonClick.
		/// </summary>
		public OnMenuButtonClickType OnClick;
		public OnSelectionChanged onSelectionChange;
		public OnAnySelectionChangedType OnAnySelectionChanged;

		/// <summary>
		/// Header labels are found at nested paths, each one a child of the previous label, so
		/// moving one in the prefab changes the paths of the ones below it.
		/// </summary>
		private class HeaderUI
		{
			public GameObject	_container = null;
			public GameObject	_partIndexLabel;
			public Text			_partIndexLabelCmp;
			public GameObject	_partsTotalLabel;	// a label that displays: "/9"
			public Text			_partsTotalLabelCmp;
			public GameObject	_partCategoryLabel;	// a label that displays: "Exhaust System"
			public Text			_partCategoryLabelCmp;
		}
		/// <summary>
		/// Panel used in replaceable-part mode; its CanvasGroup is faded by OnUpdateUIAnimation and
		/// re-anchored by OnUINeedsRelocation, and the 3D carousel fields stay null until
		/// Attach3DCarousel runs.
		/// </summary>
		private class ReplaceablePartUI
		{
			public GameObject			_root;
			public CanvasGroup			_alphaGroup;
			public GameObject			_partNameLabel;
			public Text					_partNameLabelCmp;
			public GameObject			_partDescriptionLabel;
			public Text					_partDescriptionLabelCmp;
			public GameObject			_partPriceLabel;
			public Text					_partPriceLabelCmp;
			public GameObject			_carousel3d;
			public PartsCarousel3D		_carousel3dCmp;
			public GameObject			_colorButton;
			public SmallIconButtonBehavior	_colorButtonCmp;
			public GameObject			_addOptionalPartsButton;
			public SmallIconButtonBehavior	_addOptionalPartsButtonCmp;
		}
		/// <summary>
		/// Panel used in optional-part mode; the 2D carousel fields stay null until
		/// Attach2DCarousel. The alternate select button lives outside this panel's root, so
		/// UpdateUI toggles it separately.
		/// </summary>
		private class OptionalPartUI
		{
			public GameObject		_root;
			public CanvasGroup		_alphaGroup;
			public GameObject		_carousel2d;
			public PartsCarousel2D	_carousel2dCmp;
			public GameObject		_partNameLabel;
			public Text				_partNameLabelCmp;
			public GameObject		_partDescriptionLabel;
			public Text				_partDescriptionLabelCmp;
			public GameObject		_partPriceLabel;
			public Text				_partPriceLabelCmp;
			public GameObject		_selectButton;
			public SmallIconButtonBehavior	_selectButtonCmp;
			public GameObject		_alternateSelectButton;
			public SmallIconButtonBehavior _alternateSelectButtonCmp;
		}
		/// <summary>
		/// Created at field initialisation so the holders themselves are never null; their members
		/// stay null until Awake finds the matching children.
		/// </summary>
		private HeaderUI			_headerUI = new HeaderUI();
		private ReplaceablePartUI	_replaceablePartUI = new ReplaceablePartUI();
		private OptionalPartUI		_optionalPartUI = new OptionalPartUI();

		private GameObject			_doneButton;
		private BigIconButtonBehavior	_doneButtonCmp;
		private GameObject			_backButton;
		private SmallIconButtonBehavior	_backButtonCmp;
		/// <summary>
		/// GameObjects that ApplyTheme scans for a BaseThemer; filled only in Awake, in lookup
		/// order, and the alternate select button is not added.
		/// </summary>
		private ArrayList			_themeableUIControls = new ArrayList();

		/// <summary>
		/// Input for one part category. availableCategoryParts and partBranch are read with the
		/// same selected index, so entry i of one belongs with entry i of the other. Spacing, swipe
		/// area and centre offset reach only the 3D carousel.
		/// </summary>
		public class BIKE_CONFIGURATOR_DATA
		{
			public List<GameObject> partBranch;
			public List<PartVO> availableCategoryParts;
			public int startIndex;
			public float orientation;
			/// <summary>
			/// Defaults: 0.7 spacing, a swipe area covering the whole 0..1 range on both axes, and
			/// no centre offset.
			/// </summary>
			public float partSpacing = 0.7f;
			public Vector2 swipeAreaMin = new Vector2(0f, 0f);
			public Vector2 swipeAreaMax = new Vector2(1f, 1f);
			public Vector3 centerOffset = new Vector3(0f, 0f, 0f);
			public BIKE_CONFIGURATOR_DATA(List<PartVO> aPartList, List<GameObject> aParts, int aStartIndex = 0)
			{
				partBranch = aParts;
				availableCategoryParts = aPartList;
				startIndex = aStartIndex;
			}
		}
		/// <summary>
		/// Null until PrepareUIForPartCategory and again after ResetUI; while null, GetSelectedPart
		/// and GetSelectedGameObject return null.
		/// </summary>
		private BIKE_CONFIGURATOR_DATA _configData = null;
		/// <summary>
		/// Part IDs currently in use; SetAddedPartsList replaces it with the caller's list object
		/// rather than copying it.
		/// </summary>
		protected List<string> _addedParts = new List<string>();

		private BigIconButtonBehavior _tutorialButton_0;
		private BigIconButtonBehavior _tutorialButton_1;
		private BigIconButtonBehavior _tutorialButton_2;
		private BigIconButtonBehavior _tutorialButton_3;
		private BigIconButtonBehavior _tutorialButton_4;
		private List<TutorialItem> _tutorials = new List<TutorialItem>();
		/// <summary>
		/// Index into _tutorials of the tutorial last opened by AdvanceNextTutorial; -1 means none
		/// has been opened yet.
		/// </summary>
		private int _currentTutorial = -1;
		
		#region -------------------------------------- DATA ---------------------------------------
		protected Dictionary<string, Sprite> _ColorWheelCache = new Dictionary<string, Sprite>(); // keys are part ids

		#endregion

		#region --------------------------------- BEHAVIOR IMPL -----------------------------------

		/// <summary>
		/// A child that is missing at its path leaves its fields null, and the later calls on it
		/// sit behind null checks, so the prefab may leave out individual controls.
		/// </summary>
		public void Awake()
		{
			Transform child = null;

			// Bottom buttons (done and back)
			child = this.transform.Find("DoneButton");
			// Transform.Find returns null for a missing path, so the ternary turns that into a
			// null GameObject instead of failing on .gameObject.
			_doneButton = (child != null) ? child.transform.gameObject : null;
			if (_doneButton != null)
			{
				_themeableUIControls.Add(_doneButton);
				// The done and back buttons search their children for the button component; the
				// other buttons expect it on the found object itself.
				_doneButtonCmp = _doneButton.GetComponentInChildren<BigIconButtonBehavior>();
				if (_doneButtonCmp != null)
				{
					// Assignment replaces any handler already on the button; OnButtonClick passes
					// the button's id on to OnClick.
					_doneButtonCmp.OnClick = OnButtonClick;
				}
			}
			child = this.transform.Find("BackButton");
			_backButton = (child != null) ? child.transform.gameObject : null;
			if (_backButton != null)
			{
				_themeableUIControls.Add(_backButton);
				_backButtonCmp = _backButton.GetComponentInChildren<SmallIconButtonBehavior>();
				if (_backButtonCmp != null)
				{
					_backButtonCmp.OnClick = OnButtonClick;
				}
			}


			// HEADER
			child = this.transform.Find("Header");
			_headerUI._container = (child != null) ? child.transform.gameObject : null;
			// PartIndexLabel, PartsTotalLabel and PartCategoryLabel are nested, so each path
			// extends the previous one.
			child = this.transform.Find("Header/PartIndexLabel");
			_headerUI._partIndexLabel = (child != null) ? child.transform.gameObject : null;
			if (_headerUI._partIndexLabel != null)
			{
				_themeableUIControls.Add(_headerUI._partIndexLabel);
				_headerUI._partIndexLabelCmp = _headerUI._partIndexLabel.GetComponent<Text>();
			}
			child = this.transform.Find("Header/PartIndexLabel/PartsTotalLabel");
			_headerUI._partsTotalLabel = (child != null) ? child.transform.gameObject : null;
			if (_headerUI._partsTotalLabel != null)
			{
				_themeableUIControls.Add(_headerUI._partsTotalLabel);
				_headerUI._partsTotalLabelCmp = _headerUI._partsTotalLabel.GetComponent<Text>();
			}
			child = this.transform.Find("Header/PartIndexLabel/PartsTotalLabel/PartCategoryLabel");
			_headerUI._partCategoryLabel = (child != null) ? child.transform.gameObject : null;
			if (_headerUI._partCategoryLabel != null)
			{
				_themeableUIControls.Add(_headerUI._partCategoryLabel);
				_headerUI._partCategoryLabelCmp = _headerUI._partCategoryLabel.GetComponent<Text>();
			}


			// Animatible UI panels

			// Replaceable Part Inspection and Color select
			child = this.transform.Find("ReplacementPartUI");
			// Root and alpha group are set only when the panel exists; otherwise they keep their
			// null defaults and fading and showing the panel are skipped.
			if (child != null)
			{
				_replaceablePartUI._root = child.transform.gameObject;
				_replaceablePartUI._alphaGroup = _replaceablePartUI._root.GetComponent<CanvasGroup>();
			}
			child = this.transform.Find("ReplacementPartUI/Details/NameLabel");
			_replaceablePartUI._partNameLabel = (child != null) ? child.transform.gameObject : null;
			if (_replaceablePartUI._partNameLabel != null)
			{
				_themeableUIControls.Add(_replaceablePartUI._partNameLabel);
				_replaceablePartUI._partNameLabelCmp = _replaceablePartUI._partNameLabel.GetComponent<Text>();
			}
			child = this.transform.Find("ReplacementPartUI/Details/DescriptionLabel");
			_replaceablePartUI._partDescriptionLabel = (child != null) ? child.transform.gameObject : null;
			if (_replaceablePartUI._partDescriptionLabel != null)
			{
				_themeableUIControls.Add(_replaceablePartUI._partDescriptionLabel);
				_replaceablePartUI._partDescriptionLabelCmp = _replaceablePartUI._partDescriptionLabel.GetComponent<Text>();
			}
			child = this.transform.Find("ReplacementPartUI/Details/PriceLabel");
			_replaceablePartUI._partPriceLabel = (child != null) ? child.transform.gameObject : null;
			if (_replaceablePartUI._partPriceLabel != null)
			{
				_themeableUIControls.Add(_replaceablePartUI._partPriceLabel);
				_replaceablePartUI._partPriceLabelCmp = _replaceablePartUI._partPriceLabel.GetComponent<Text>();
			}
			child = this.transform.Find("ReplacementPartUI/Details/ColorButton");
			_replaceablePartUI._colorButton = (child != null) ? child.transform.gameObject : null;
			if (_replaceablePartUI._colorButton != null)
			{
				_themeableUIControls.Add(_replaceablePartUI._colorButton);
				_replaceablePartUI._colorButtonCmp = _replaceablePartUI._colorButton.GetComponent<SmallIconButtonBehavior>();
				if (_replaceablePartUI._colorButtonCmp != null)
				{
					_replaceablePartUI._colorButtonCmp.OnClick = OnButtonClick;
				}
			}
			child = this.transform.Find("ReplacementPartUI/Details/AddOptionalPartsButton");
			_replaceablePartUI._addOptionalPartsButton = (child != null) ? child.transform.gameObject : null;
			if (_replaceablePartUI._addOptionalPartsButton != null)
			{
				_themeableUIControls.Add(_replaceablePartUI._addOptionalPartsButton);
				_replaceablePartUI._addOptionalPartsButtonCmp = _replaceablePartUI._addOptionalPartsButton.GetComponent<SmallIconButtonBehavior>();
				if (_replaceablePartUI._addOptionalPartsButtonCmp != null)
				{
					_replaceablePartUI._addOptionalPartsButtonCmp.OnClick = OnButtonClick;
				}
			}

			// Optional Part Inspection
			child = this.transform.Find("OptionalPartUI");
			if (child != null)
			{
				_optionalPartUI._root = child.transform.gameObject;
				_optionalPartUI._alphaGroup = _optionalPartUI._root.GetComponent<CanvasGroup>();
			}
			child = this.transform.Find("OptionalPartUI/Details/NameLabel");
			_optionalPartUI._partNameLabel = (child != null) ? child.transform.gameObject : null;
			if (_optionalPartUI._partNameLabel != null)
			{
				_themeableUIControls.Add(_optionalPartUI._partNameLabel);
				_optionalPartUI._partNameLabelCmp = _optionalPartUI._partNameLabel.GetComponent<Text>();
			}
			child = this.transform.Find("OptionalPartUI/Details/DescriptionLabel");
			_optionalPartUI._partDescriptionLabel = (child != null) ? child.transform.gameObject : null;
			if (_optionalPartUI._partDescriptionLabel != null)
			{
				_themeableUIControls.Add(_optionalPartUI._partDescriptionLabel);
				_optionalPartUI._partDescriptionLabelCmp = _optionalPartUI._partDescriptionLabel.GetComponent<Text>();
			}
			child = this.transform.Find("OptionalPartUI/Details/PriceLabel");
			_optionalPartUI._partPriceLabel = (child != null) ? child.transform.gameObject : null;
			if (_optionalPartUI._partPriceLabel != null)
			{
				_themeableUIControls.Add(_optionalPartUI._partPriceLabel);
				_optionalPartUI._partPriceLabelCmp = _optionalPartUI._partPriceLabel.GetComponent<Text>();
			}
			// The select button sits deep under the price label, so this path changes if the
			// details layout is rearranged.
			child = this.transform.Find("OptionalPartUI/Details/PriceLabel/TopSeparator/SelectButton");
			_optionalPartUI._selectButton = (child != null) ? child.transform.gameObject : null;
			if (_optionalPartUI._selectButton != null)
			{
				_themeableUIControls.Add(_optionalPartUI._selectButton);
				_optionalPartUI._selectButtonCmp = _optionalPartUI._selectButton.GetComponent<SmallIconButtonBehavior>();
				if (_optionalPartUI._selectButtonCmp != null)
				{
					// Themed immediately here, whereas the other controls wait for an explicit
					// ApplyTheme call.
					_optionalPartUI._selectButtonCmp.ApplyTheme();
					_optionalPartUI._selectButtonCmp.OnClick = OnButtonClick;
				}
			}
			// Looked up directly under this object, not under OptionalPartUI, so the optional
			// panel root's visibility does not govern it.
			child = this.transform.Find("AlternateSelectButton");
			_optionalPartUI._alternateSelectButton = (child != null) ? child.transform.gameObject : null;
			if (_optionalPartUI._alternateSelectButton != null)
			{
				_optionalPartUI._alternateSelectButtonCmp = _optionalPartUI._alternateSelectButton.GetComponent<SmallIconButtonBehavior>();
				if (_optionalPartUI._alternateSelectButtonCmp != null)
				{
					_optionalPartUI._alternateSelectButtonCmp.OnClick = OnButtonClick;
				}
			}

			// Fixed tutorial order: 0 is the 3D carousel, 1 the done button, 2 the back button, 3
			// the 2D carousel and 4 the options; AdvanceNextTutorial and SetUIData both rely on
			// these positions.
			if (TutorialItems.Length > 2)
			{
				_tutorials.Add(new TutorialItem(TutorialItems[0], true));
				_tutorials.Add(new TutorialItem(TutorialItems[1], true));
				_tutorials.Add(new TutorialItem(TutorialItems[2], true));
				_tutorials.Add(new TutorialItem(TutorialItems[3], true));
				_tutorials.Add(new TutorialItem(TutorialItems[4], true));

				// Each tutorial's button is a sibling of the tutorial item, found through the
				// item's parent transform.
				child = TutorialItems[0].transform.parent.Find("InputButton");
				_tutorialButton_0 = (child != null) ? child.GetComponent<BigIconButtonBehavior>() : null;
				if (_tutorialButton_0 != null)
				{
					_tutorialButton_0.OnClick = OnButtonClick;
				}
				child = TutorialItems[1].transform.parent.Find("InputButton");
				_tutorialButton_1 = (child != null) ? child.GetComponent<BigIconButtonBehavior>() : null;
				if (_tutorialButton_1 != null)
				{
					_tutorialButton_1.OnClick = OnButtonClick;
				}
				child = TutorialItems[2].transform.parent.Find("InputButton");
				_tutorialButton_2 = (child != null) ? child.GetComponent<BigIconButtonBehavior>() : null;
				if (_tutorialButton_2 != null)
				{
					_tutorialButton_2.OnClick = OnButtonClick;
				}
				child = TutorialItems[3].transform.parent.Find("InputButton");
				_tutorialButton_3 = (child != null) ? child.GetComponent<BigIconButtonBehavior>() : null;
				if (_tutorialButton_3 != null)
				{
					_tutorialButton_3.OnClick = OnButtonClick;
				}
				child = TutorialItems[4].transform.parent.Find("InputButton");
				_tutorialButton_4 = (child != null) ? child.GetComponent<BigIconButtonBehavior>() : null;
				if (_tutorialButton_4 != null)
				{
					_tutorialButton_4.OnClick = OnButtonClick;
				}
			}
		}

		/// <summary>
		/// Calls each registered control's BaseThemer when it has one, then the done button's own
		/// ApplyTheme, because that component may sit on a child the loop does not inspect.
		/// </summary>
		public void ApplyTheme()
		{
			foreach (GameObject go in _themeableUIControls)
			{
				BaseThemer themer = go.GetComponent<BaseThemer>();
				if (themer != null)
				{
					themer.ApplyTheme();
				}
			}
			if (_doneButtonCmp != null)
			{
				_doneButtonCmp.ApplyTheme();
			}
		}

		/// <summary>
		/// Expects Awake to have run. Reads the keys "doneButton", "backButton", "selectButton",
		/// "colorButton", "addOptionalPartsButton", "tutorials" and "tutorialButton_0" to
		/// "tutorialButton_4"; a missing key gives a null Hashtable to SetData.
		/// </summary>
		public void SetUIData(Hashtable data)
		{
			if (_doneButtonCmp != null)
			{
				_doneButtonCmp.SetData((Hashtable)data["doneButton"]);
			}
			if (_backButtonCmp != null)
			{
				_backButtonCmp.SetData((Hashtable)data["backButton"]);
				// Only the back button is re-themed after its data is set; the done button is
				// themed through ApplyTheme.
				_backButtonCmp.ApplyTheme();
			}

			// Header labels are re-themed through their LabelThemer each time UI data arrives.
			if (_headerUI._partIndexLabel != null)
			{
				LabelThemer rTxt = _headerUI._partIndexLabel.GetComponent<LabelThemer>();
				if (rTxt != null)
				{
					rTxt.ApplyTheme();
				}
			}
			if (_headerUI._partsTotalLabel != null)
			{
				LabelThemer rTxt = _headerUI._partsTotalLabel.GetComponent<LabelThemer>();
				if (rTxt != null)
				{
					rTxt.ApplyTheme();
				}
			}
			if (_headerUI._partCategoryLabel != null)
			{
				LabelThemer rTxt = _headerUI._partCategoryLabel.GetComponent<LabelThemer>();
				if (rTxt != null)
				{
					rTxt.ApplyTheme();
				}
			}

			if (_optionalPartUI._selectButtonCmp != null)
			{
				_optionalPartUI._selectButtonCmp.SetData((Hashtable)data["selectButton"]);
			}
			if (_optionalPartUI._alternateSelectButtonCmp != null)
			{
				// Both select buttons read the same "selectButton" entry, so they show the same
				// content.
				_optionalPartUI._alternateSelectButtonCmp.SetData((Hashtable)data["selectButton"]);
			}

			if (_replaceablePartUI._colorButtonCmp != null)
			{
				_replaceablePartUI._colorButtonCmp.SetData((Hashtable)data["colorButton"]);
			}
			if (_replaceablePartUI._addOptionalPartsButtonCmp != null)
			{
				_replaceablePartUI._addOptionalPartsButtonCmp.SetData((Hashtable)data["addOptionalPartsButton"]);
			}

			// Label strings are matched to tutorials by position, following the order set up in
			// Awake.
			ArrayList tutorials = (ArrayList)data["tutorials"];
			if (tutorials != null && _tutorials.Count > 2)
			{
				_tutorials[0].SetLabel((string)tutorials[0]);
				_tutorials[1].SetLabel((string)tutorials[1]);
				_tutorials[2].SetLabel((string)tutorials[2]);
				_tutorials[3].SetLabel((string)tutorials[3]);
				_tutorials[4].SetLabel((string)tutorials[4]);
			}
			if (_tutorialButton_0 != null)
			{
				_tutorialButton_0.SetData((Hashtable)data["tutorialButton_0"]);
			}
			if (_tutorialButton_1 != null)
			{
				_tutorialButton_1.SetData((Hashtable)data["tutorialButton_1"]);
			}
			if (_tutorialButton_2 != null)
			{
				_tutorialButton_2.SetData((Hashtable)data["tutorialButton_2"]);
			}
			if (_tutorialButton_3 != null)
			{
				_tutorialButton_3.SetData((Hashtable)data["tutorialButton_3"]);
			}
			if (_tutorialButton_4 != null)
			{
				_tutorialButton_4.SetData((Hashtable)data["tutorialButton_4"]);
			}
		}

		/// <summary>
		/// index must lie within _tutorials, because the List indexer throws otherwise.
		/// </summary>
		public void SetShowTutorial(int index, bool showTutorial)
		{
			_tutorials[index].Show(showTutorial);
		}
		/// <summary>
		/// Hides the tutorial last opened. _currentTutorial is not cleared, so a second call hides
		/// the same item again.
		/// </summary>
		public void CloseCurrentTutorial()
		{
			if (_currentTutorial >= 0 && _currentTutorial < _tutorials.Count)
			{
				SetShowTutorial(_currentTutorial, false);
			}
		}
		/// <summary>
		/// Shows at most one tutorial per call: the first entry not yet marked in the profile,
		/// checked in a fixed order for each carousel type. It marks that entry and saves at once,
		/// so it will not appear again. Example: in 3D mode, with the 3D tutorial already seen and
		/// the back-button one unseen, tutorial 2 opens and _currentTutorial becomes 2. When all
		/// are seen, nothing changes. An earlier open tutorial is not hidden here.
		/// </summary>
		public void AdvanceNextTutorial(bool is3DCarousel)
		{
			// get tutorial save state
			UserProfileProxy up_proxy = RalleriaApplicationFacade.GetInstance().RetrieveProxy("UserProfileProxy") as UserProfileProxy;
			// Without the profile proxy there is no saved state to consult, so no tutorial is
			// shown.
			if (up_proxy == null)
			{
				return;
			}

			if (is3DCarousel)
			{
				if (up_proxy.WasTutorialShown("TUTORIAL_3D_CAROUSEL") == false)
				{
					// show 3d carousel tutorial
					SetShowTutorial(0, true);
					_currentTutorial = 0;
					up_proxy.SetTutorialShown("TUTORIAL_3D_CAROUSEL", true);
					up_proxy.SaveSettings();
				}
				else if (up_proxy.WasTutorialShown("TUTORIAL_2D_CAROUSEL_BACK_BUTTON") == false)
				{
					// show back button tutorial
					SetShowTutorial(2, true);
					_currentTutorial = 2;
					up_proxy.SetTutorialShown("TUTORIAL_2D_CAROUSEL_BACK_BUTTON", true);
					up_proxy.SaveSettings();
				}
				else if (up_proxy.WasTutorialShown("TUTORIAL_2D_CAROUSEL_DONE_BUTTON") == false)
				{
					// show done button tutorial
					SetShowTutorial(1, true);
					_currentTutorial = 1;
					up_proxy.SetTutorialShown("TUTORIAL_2D_CAROUSEL_DONE_BUTTON", true);
					up_proxy.SaveSettings();
				}
			}
			else
			{
				if (up_proxy.WasTutorialShown("TUTORIAL_2D_CAROUSEL") == false)
				{
					// show 2d carousel tutorial
					SetShowTutorial(3, true);
					_currentTutorial = 3;
					up_proxy.SetTutorialShown("TUTORIAL_2D_CAROUSEL", true);
					up_proxy.SaveSettings();
				}
				else if (up_proxy.WasTutorialShown("TUTORIAL_2D_CAROUSEL_OPTIONS") == false)
				{
					// show options tutorial
					SetShowTutorial(4, true);
					_currentTutorial = 4;
					up_proxy.SetTutorialShown("TUTORIAL_2D_CAROUSEL_OPTIONS", true);
					up_proxy.SaveSettings();
				}
				else if (up_proxy.WasTutorialShown("TUTORIAL_2D_CAROUSEL_BACK_BUTTON") == false)
				{
					// show back button tutorial
					SetShowTutorial(2, true);
					_currentTutorial = 2;
					up_proxy.SetTutorialShown("TUTORIAL_2D_CAROUSEL_BACK_BUTTON", true);
					up_proxy.SaveSettings();
				}
			}
		}

		/// <summary>
		/// Marks each 2D carousel item as in use when its part ID is in the list, using the part's
		/// position in availableCategoryParts as the item index, then refreshes the labels.
		/// _configData must already be set when a 2D carousel exists.
		/// </summary>
		public void SetAddedPartsList(List<string> aList)
		{
			_addedParts = aList;
			if (_optionalPartUI != null && _optionalPartUI._carousel2dCmp != null)
			{
				int idx = 0;
				foreach (PartVO part in _configData.availableCategoryParts)
				{
					_optionalPartUI._carousel2dCmp.SetItemInUse(idx, _addedParts.Contains(part.ID));
					++idx;
				}
			}
			UpdateUI();
		}
		
		// Attaches the carousel prefab that will be displayed
		// Data
		// availableCategoryParts: List of PartVO objects that have all the information about the parts
		// partBranch: List of GameObjects (which reside in the scene) from which all parts will be chosen
		// orientation: rotation of the carousel
		private void Attach3DCarousel(BIKE_CONFIGURATOR_DATA data)
		{
			if (CarouselTemplate3D != null)
			{
				// Spawned at the origin, then moved to the main camera's position, so a camera
				// tagged MainCamera must exist.
				_replaceablePartUI._carousel3d = (GameObject)GameObject.Instantiate(CarouselTemplate3D, Vector3.zero, Quaternion.identity);
				if (_replaceablePartUI._carousel3d != null)
				{
					// place carousel at the camera's position
					_replaceablePartUI._carousel3d.transform.position = Camera.main.transform.position;
					
					// Initialize carousel state
					_replaceablePartUI._carousel3dCmp = _replaceablePartUI._carousel3d.GetComponent<PartsCarousel3D>();
					if (_replaceablePartUI._carousel3dCmp != null)
					{
						// Selection changes refresh the labels and notify listeners, update values
						// become the panel alpha, and relocation requests re-anchor the details
						// panel at a screen point.
						_replaceablePartUI._carousel3dCmp.OnSelectionChanged = new BasePartsCarousel.OnSelectionChangedType(OnPartSelectionChanged);
						_replaceablePartUI._carousel3dCmp.OnUINeedsUpdate = new BasePartsCarousel.OnUINeedsUpdateType(OnUpdateUIAnimation);
						_replaceablePartUI._carousel3dCmp.OnUINeedsRelocation = new BasePartsCarousel.OnUINeedsRelocationType(OnUINeedsRelocation);
						_replaceablePartUI._carousel3dCmp.orientation = data.orientation;
						_replaceablePartUI._carousel3dCmp.spacing = data.partSpacing;
						_replaceablePartUI._carousel3dCmp.swipeAreaMin = data.swipeAreaMin;
						_replaceablePartUI._carousel3dCmp.swipeAreaMax = data.swipeAreaMax;
						_replaceablePartUI._carousel3dCmp.centerOffsetForUI = data.centerOffset;
						// The 3D carousel gets no ID list (null), unlike the 2D one.
						_replaceablePartUI._carousel3dCmp.Populate(data.partBranch, data.startIndex, null);
					}
				}
			}

			// Update animated panels
			OnUpdateUIAnimation(0f);

			UpdateUI();
		}
		private void Attach2DCarousel(BIKE_CONFIGURATOR_DATA data)
		{
			if (CarouselTemplate2D != null)
			{
				// The 2D template becomes a child of this object and the first sibling, so Unity
				// UI draws it behind the other controls.
				_optionalPartUI._carousel2d = (GameObject)GameObject.Instantiate(CarouselTemplate2D, Vector2.zero, Quaternion.identity);
				if (_optionalPartUI._carousel2d != null)
				{
					_optionalPartUI._carousel2d.transform.SetParent(this.gameObject.transform);
					_optionalPartUI._carousel2d.transform.SetAsFirstSibling();
					_optionalPartUI._carousel2d.transform.localPosition = new Vector3(0f, 0f, 0f);
					_optionalPartUI._carousel2d.transform.localScale = new Vector3(1f, 1f, 1f);
					RectTransform rt = _optionalPartUI._carousel2d.transform as RectTransform;
					// Zero offsets put the carousel's edges exactly on its anchors, sizing it to
					// those anchors in the parent.
					rt.offsetMin = new Vector2(0f, 0f);
					rt.offsetMax = new Vector2(0f, 0f);

					// Initialize carousel state
					_optionalPartUI._carousel2dCmp = _optionalPartUI._carousel2d.GetComponent<PartsCarousel2D>();
					if (_optionalPartUI._carousel2dCmp != null)
					{
						_optionalPartUI._carousel2dCmp.OnSelectionChanged = new BasePartsCarousel.OnSelectionChangedType(OnPartSelectionChanged);
						_optionalPartUI._carousel2dCmp.OnUINeedsUpdate = new BasePartsCarousel.OnUINeedsUpdateType(OnUpdateUIAnimation);

						// skip the default part but otherwise keep the given order
						ArrayList partIDList = new ArrayList();
						foreach (PartVO partVO in data.availableCategoryParts)
						{
							if (partVO.DefaultPart == false)
							{
								partIDList.Add(partVO.ID);
							}
						}
						_optionalPartUI._carousel2dCmp.Populate(data.partBranch, data.startIndex, partIDList);
					}
				}
			}

			// Update animated panels
			OnUpdateUIAnimation(0f);

			UpdateUI();
		}
		/// <summary>
		/// Calls the carousel's Cleanup before destroying it, then clears both fields so
		/// GetSelectedIndex and UpdateUI stop using it right away, even though Unity destroys the
		/// object at the end of the frame.
		/// </summary>
		private void Detach2DCarousel()
		{
			if (_optionalPartUI._carousel2d != null)
			{
				if (_optionalPartUI._carousel2dCmp != null)
				{
					_optionalPartUI._carousel2dCmp.Cleanup();
				}
				GameObject.Destroy(_optionalPartUI._carousel2d);
				_optionalPartUI._carousel2d = null;
				_optionalPartUI._carousel2dCmp = null;
			}
		}
		private void Detach3DCarousel()
		{
			if (_replaceablePartUI._carousel3d != null)
			{
				// A Unity object used as a bool is false when it is null or destroyed.
				if (_replaceablePartUI._carousel3dCmp)
				{
					_replaceablePartUI._carousel3dCmp.Cleanup();
				}
				GameObject.Destroy(_replaceablePartUI._carousel3d);
				_replaceablePartUI._carousel3d = null;
				_replaceablePartUI._carousel3dCmp = null;
			}
		}

		/// <summary>
		/// Disabling stops the carousel component from updating, sets the panel alpha to 0 (or 1
		/// when re-enabling), and hides the done button, header and back button. It does nothing
		/// when no 3D carousel is attached.
		/// </summary>
		public void Disable3DCarousel(bool aDisable)
		{
			if (_replaceablePartUI._carousel3dCmp != null)
			{
				_replaceablePartUI._carousel3dCmp.enabled = !aDisable;
				OnUpdateUIAnimation(aDisable ? 0f : 1f);
				if (_doneButton != null) _doneButton.SetActive(!aDisable);
				if (_headerUI != null && _headerUI._container != null) _headerUI._container.SetActive(!aDisable);
				if (_backButton != null) _backButton.SetActive(!aDisable);
			}
		}
		/// <summary>
		/// The position is used as both anchors, so it is read in the parent's normalised 0..1
		/// space: (0.5, 0.3) pins the panel at half the width and 30% of the height. Zero size and
		/// offsets place it exactly on that point.
		/// </summary>
		private void OnUINeedsRelocation(Vector2 screenPosition)
		{
			Vector2 pos = new Vector2(screenPosition.x, screenPosition.y);
			RectTransform _rect = _replaceablePartUI._alphaGroup.gameObject.transform as RectTransform;
			_rect.anchorMin = pos;
			_rect.anchorMax = pos;
			_rect.sizeDelta = Vector2.zero;
			_rect.localPosition = Vector2.zero;
			_rect.anchoredPosition = Vector2.zero;
		}
		/// <summary>
		/// Prefers the 2D carousel when both exist. The header shows a 1-based index: displayed
		/// selection 2 of 9 parts reads "3 " and "/ 9".
		/// </summary>
		private void UpdateUI()
		{
			// Get the active carousel
			BasePartsCarousel carouselCmp = null;
			if (_optionalPartUI._carousel2dCmp != null)
			{
				carouselCmp = _optionalPartUI._carousel2dCmp;
			}
			else if (_replaceablePartUI._carousel3dCmp != null)
			{
				carouselCmp = _replaceablePartUI._carousel3dCmp;
			}

			// Grab acccess to the relevant selected part 
			PartVO selectedPart = GetSelectedPart();
			// When the selected index is past the end of the list, the category label falls back
			// to the first part, so the header still names the category.
			if (selectedPart == null && _configData != null && _configData.availableCategoryParts != null && _configData.availableCategoryParts.Count > 0)
			{
				selectedPart = _configData.availableCategoryParts[0];
			}

			// Update text on part sub category if available
			if (_headerUI._partCategoryLabelCmp != null)
			{
				_headerUI._partCategoryLabelCmp.text = selectedPart != null ? selectedPart.PartCategoryTranslated : string.Empty;
			}

			// Shared update between all views
			if (carouselCmp != null)
			{
				if (_headerUI._partIndexLabelCmp != null)
				{
					_headerUI._partIndexLabelCmp.text = (carouselCmp.GetDisplayedSelected() + 1) + " ";
				}
				if (_headerUI._partsTotalLabelCmp != null)
				{
					_headerUI._partsTotalLabelCmp.text = "/ " + carouselCmp.PartCount;
				}
			}

			switch (_editMode)
			{
				case EDIT_MODE.EDIT_MODE_IDLE:
					break;

				case EDIT_MODE.EDIT_MODE_OPTIONAL_PART:
					UpdateUI_OptionalPart(carouselCmp);

					// Show the alternate select button and move it behind the other items
					if (_optionalPartUI._alternateSelectButton != null)
					{
						_optionalPartUI._alternateSelectButton.SetActive(true);
						// Moving it to the first sibling draws it behind the other children of its
						// parent.
						_optionalPartUI._alternateSelectButton.transform.SetAsFirstSibling();
					}
					break;

				case EDIT_MODE.EDIT_MODE_REPLACEABLE_PART:
					UpdateUI_ReplaceablePart(carouselCmp);

					// Hide the alternate select button because it shouldn't be displayed when replacing a part
					if (_optionalPartUI._alternateSelectButton != null)
					{
						_optionalPartUI._alternateSelectButton.SetActive(false);
					}
					break;
			}
		}
		/// <summary>
		/// Fills the optional panel. The description is the part ID, or, when the part has colors,
		/// the selected color's variation code and color name on two lines.
		/// </summary>
		private void UpdateUI_OptionalPart(BasePartsCarousel carouselCmp)
		{
			PartVO selectedPart = GetSelectedPart();

			// Parts info details
			if (_optionalPartUI._partNameLabelCmp != null)
			{
				_optionalPartUI._partNameLabelCmp.text = (selectedPart != null) ? selectedPart.Name : string.Empty;
			}
			if (_optionalPartUI._partDescriptionLabelCmp != null)
			{
				string text = string.Empty;
				if (selectedPart != null)
				{
					text = selectedPart.ID;
					if (selectedPart.Colors != null && selectedPart.Colors.Count > 0)
					{
						int colorIndex = selectedPart.GetSelectedColorIndex();
						text = selectedPart.Colors[colorIndex].VariationPartCode;
						text += "\n" + selectedPart.Colors[colorIndex].Name;
					}
				}
				_optionalPartUI._partDescriptionLabelCmp.text = text;
			}
			if (_optionalPartUI._partPriceLabelCmp != null)
			{
				_optionalPartUI._partPriceLabelCmp.text = (selectedPart != null) ? selectedPart.GetPriceString() : string.Empty;
			}
		}
		/// <summary>
		/// Fills the replaceable panel. Default and empty parts show their description text; other
		/// parts show the ID or the selected color's code and name, as in the optional panel. It
		/// also sets visibility for the color and add-optionals buttons.
		/// </summary>
		private void UpdateUI_ReplaceablePart(BasePartsCarousel carouselCmp)
		{
			PartVO selectedPart = GetSelectedPart();

			// Parts info details
			if (_replaceablePartUI._partNameLabelCmp != null)
			{
				_replaceablePartUI._partNameLabelCmp.text = (selectedPart != null) ? selectedPart.Name : string.Empty;
			}
			if (_replaceablePartUI._partDescriptionLabelCmp != null)
			{
				string text = string.Empty;
				if (selectedPart != null)
				{
					if (selectedPart.DefaultPart || selectedPart.EmptyPart)
					{
						text = selectedPart.Description;
					}
					else
					{
						text = selectedPart.ID;
						
						if (selectedPart.Colors != null && selectedPart.Colors.Count > 0)
						{
							int colorIndex = selectedPart.GetSelectedColorIndex();
							text = selectedPart.Colors[colorIndex].VariationPartCode;
							text += "\n" + selectedPart.Colors[colorIndex].Name;
						}
					}
				}
				_replaceablePartUI._partDescriptionLabelCmp.text = text;
			}
			if (_replaceablePartUI._partPriceLabelCmp != null)
			{
				_replaceablePartUI._partPriceLabelCmp.text = (selectedPart != null) ? selectedPart.GetPriceString() : string.Empty;
			}
			if (_replaceablePartUI._colorButton != null)
			{
				// Update color button visibility if there are multiple color options for the part
				if (selectedPart != null && selectedPart.Colors != null && selectedPart.Colors.Count > 1)
				{
					if (_replaceablePartUI._colorButtonCmp != null && _replaceablePartUI._colorButtonCmp.Icon != null && _ColorWheelCache.ContainsKey(selectedPart.ID))
					{
						Sprite tex = _ColorWheelCache[selectedPart.ID] as Sprite;
						if (tex != null)
						{
							_replaceablePartUI._colorButtonCmp.Icon.sprite = tex;
						}
					}
					_replaceablePartUI._colorButton.SetActive(true);
				}
				else
				{
					_replaceablePartUI._colorButton.SetActive(false);
				}
			}
			if (_replaceablePartUI._addOptionalPartsButton != null)
			{
				// Shown only when the selected part lists at least one optional.
				_replaceablePartUI._addOptionalPartsButton.SetActive(selectedPart != null && selectedPart.Optionals != null && selectedPart.Optionals.Count > 0);
			}
		}

		/// <summary>
		/// Mode and data are stored before anything else because the attach methods,
		/// OnUpdateUIAnimation and UpdateUI all read them. Carousels from an earlier call are
		/// removed only by ResetUI.
		/// </summary>
		public void PrepareUIForPartCategory(BIKE_CONFIGURATOR_DATA data, EDIT_MODE editMode)
		{
			_editMode = editMode;
			_configData = data;

			if (_replaceablePartUI._root != null)
			{
				_replaceablePartUI._root.SetActive(_editMode == EDIT_MODE.EDIT_MODE_REPLACEABLE_PART);
			}
			if (_optionalPartUI._root != null)
			{
				_optionalPartUI._root.SetActive(_editMode == EDIT_MODE.EDIT_MODE_OPTIONAL_PART);
			}

			if (_editMode == EDIT_MODE.EDIT_MODE_REPLACEABLE_PART)
			{
				Attach3DCarousel(_configData);
				// The wheel sprites are built after the carousel's own UpdateUI has run, so the
				// UpdateUI below is the call that puts the wheel icon on the color button.
				CreateColorWheelSprites();
			}
			else if (_editMode == EDIT_MODE.EDIT_MODE_OPTIONAL_PART)
			{
				Attach2DCarousel(_configData);
			}

			UpdateUI();
		}

		/// <summary>
		/// Rebuilds the cache from scratch, with one sprite for each part that has more than one
		/// color, keyed by part ID. Dictionary.Add throws on a repeated ID, so IDs must be unique
		/// within the category.
		/// </summary>
		protected void CreateColorWheelSprites()
		{
			_ColorWheelCache = new Dictionary<string, Sprite>();

			if (_configData != null && _configData.availableCategoryParts != null)
			{
				foreach (PartVO item in _configData.availableCategoryParts)
				{
					if (item.Colors != null && item.Colors.Count > 1)
					{
						// create cached colors wheel texture
						List<Color32> colors = new List<Color32>();
						foreach (PartColorDetailsVO color in item.Colors)
						{
							colors.Add(color.ColorValue);
						}
						Sprite tex = ColorWheelTexture.CreateColorsTexture(colors, 128, 0.6f);
						if (tex != null)
						{
							_ColorWheelCache.Add(item.ID, tex);
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Clears the category data and destroys both carousels. The edit mode, color wheel cache
		/// and tutorial state are left as they are.
		/// </summary>
		public void ResetUI()
		{
			_configData = null;
			Detach3DCarousel();
			Detach2DCarousel();
		}

		/// <summary>
		/// Returns the part at the carousel's displayed index, or null when no data is set or the
		/// index is past the end: with 3 parts, index 3 gives null.
		/// </summary>
		public PartVO GetSelectedPart()
		{
			int selectedIndex = GetSelectedIndex();
			if (_configData != null && _configData.availableCategoryParts != null && _configData.availableCategoryParts.Count > selectedIndex)
			{
				return _configData.availableCategoryParts[selectedIndex];
			}
			return null;
		}
		/// <summary>
		/// Uses the same index as GetSelectedPart, so the returned scene object is the partner of
		/// the selected PartVO.
		/// </summary>
		public GameObject GetSelectedGameObject()
		{
			int selectedIndex = GetSelectedIndex();
			if (_configData != null && _configData.partBranch != null && _configData.partBranch.Count > selectedIndex)
			{
				return _configData.partBranch[selectedIndex];
			}
			return null;
		}
		/// <summary>
		/// Returns 0 when no carousel exists. When both exist, the 2D carousel wins because it is
		/// checked last.
		/// </summary>
		private int GetSelectedIndex()
		{
			int selectedIndex = 0;
			if (_replaceablePartUI._carousel3dCmp != null)
			{
				// every action works on visible part, but that can differ from GameObject passed to replace
				selectedIndex = _replaceablePartUI._carousel3dCmp.GetDisplayedSelected();
			}
			if (_optionalPartUI._carousel2dCmp != null)
			{
				// every action works on visible part, but that can differ from GameObject passed to add
				selectedIndex = _optionalPartUI._carousel2dCmp.GetDisplayedSelected();
			}
			return selectedIndex;
		}

		/// <summary>
		/// The value goes straight to the active panel's CanvasGroup alpha, where 0 is invisible
		/// and 1 opaque; in IDLE mode it is ignored.
		/// </summary>
		private void OnUpdateUIAnimation(float value)
		{
			// Animate the view based on the view type
			if (_editMode == EDIT_MODE.EDIT_MODE_REPLACEABLE_PART)
			{
				if (_replaceablePartUI._alphaGroup != null)
				{
					_replaceablePartUI._alphaGroup.alpha = value;
				}
			}
			else if (_editMode == EDIT_MODE.EDIT_MODE_OPTIONAL_PART)
			{
				if (_optionalPartUI._alphaGroup != null)
				{
					_optionalPartUI._alphaGroup.alpha = value;
				}
			}
		}

		/// <summary>
		/// Does nothing when no listener is attached to OnClick.
		/// </summary>
		private void OnButtonClick(string buttonId)
		{
			if (OnClick != null)
			{
				OnClick(buttonId);
			}
		}

		/// <summary>
		/// Refreshes the labels first so they already show the new part when listeners run.
		/// onSelectionChange receives only in-range indices, while OnAnySelectionChanged receives
		/// every index.
		/// </summary>
		private void OnPartSelectionChanged(int aIndex)
		{
			UpdateUI();

			if (onSelectionChange != null && aIndex >= 0 && aIndex < _configData.availableCategoryParts.Count)
			{
				onSelectionChange(_configData.availableCategoryParts[aIndex], aIndex);
			}
			if (OnAnySelectionChanged != null)
			{
				OnAnySelectionChanged(aIndex);
			}
		}
		#endregion
	}
}
