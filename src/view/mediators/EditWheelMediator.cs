/*
 * Runs the configurator's editing screen as a PureMVC mediator. It builds the view, wires the edit
 * wheel, list overview, colour bar, price list and call-to-action buttons to handlers here, and
 * turns their events into notifications for the rest of the application. Each application state
 * update decides whether the screen is active. On activation it re-binds the view, registers
 * camera callbacks and exclusion areas, refills the wheel and list from the current model's
 * category tree, then calls HandleConfigChanged to mark edited slots and refresh prices. Button
 * ids drive OnButtonClickHandler, which leads to saves, state changes, message boxes or web
 * requests whose results are finished in coroutines started on the application proxy.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PureMVC.Interfaces;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.application;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.view.components;
using Hashtable=System.Collections.Hashtable;
using alsanex.ralleria.utilities.net;
using alsanex.ralleria.utilities.parsers;
using alsanex.ralleria.view.components.ui;
using alsanex.ralleria.view.components.camera;
using alsanex.ralleria.view.components.ui_themers;
using UnityEngine.UI;

namespace alsanex.ralleria.view.mediators {

	/// <summary>
	/// _GameObject, IsActive, Facade and SendNotification are inherited from BaseViewMediator. Most
	/// fields below are found by child path under _GameObject and may stay null when a path or
	/// component is missing, which is why most uses test them first.
	/// </summary>
	public class EditWheelMediator : BaseViewMediator {
		
		/// <summary>
		/// Hides the base NAME with this mediator's own key and passes it to the base constructor
		/// as the registration name.
		/// </summary>
		public new const string NAME = "EditWheelMediator";
		/// <summary>
		/// View components looked up in InstantiateComponent. Every button's "id" data must match a
		/// case in OnButtonClickHandler, or its clicks do nothing.
		/// </summary>
		protected EditWheelBehavior _EditWheel;
		protected BasicOverviewMenuBehavior _overviewMenuCmp;
		protected PriceListMenuBehavior _priceListMenuCmp;
		protected BigIconButtonBehavior _doneButton;
		protected BigIconButtonBehavior _contactDealerButton;
		protected BigIconButtonBehavior _shareMyBikeButton;
		protected BigIconButtonBehavior _saveToGarageButton;
		/// <summary>
		/// Kept as a Transform, separate from the behaviour below, because the price button's game
		/// object is registered and removed as a camera exclusion area under the key
		/// "price_button".
		/// </summary>
		protected Transform _priceListButtonGO;
		protected BigIconButtonBehavior _priceListButton;
		protected SmallIconButtonBehavior _backButton;
		protected ToggleButtonBehavior _editModeToggleButton;
		
		private ColorSelectBar _colorSelectBar;
		private Text _priceLabel;
		private Text _accCountLabel;
		private Text _accAddedLabel;
		private Text _editModeToggleButtonLabel;
		
		/// <summary>
		/// SlideAnimation components move whole panels in and out. SetState with true is used while
		/// setting up the layout, and false for the later transitions in HideUIForPriceListPanel
		/// and OnEditModeToggled.
		/// </summary>
		private EditWheelAnimation _editWheelAnimation;
		private SlideAnimation _editWheelAnimator;
		private SlideAnimation _overviewMenuAnimator;
		private SlideAnimation _priceListMenuAnimator;
		private SlideAnimation _doneButtonSlideAnimator;
		private SlideAnimation _detailsSlideAnimator;
		private SlideAnimation _editToggleButtonAnimator;
		
		/// <summary>
		/// Animator components driven through bool parameters: "Open" on the done button, and
		/// "Show" on the details panel and the call-to-action group. ToggleCTAButtons reads "Open"
		/// back as the current state.
		/// </summary>
		private Animator _doneButtonAnimator;
		private Animator _detailsAnimator;
		private Animator _ctaButtonGroupAnimator;
		/// <summary>
		/// Timer on the root view object. Its tick closes the call-to-action group again after
		/// StartCTAButtonTimer opens it.
		/// </summary>
		private Timer _animTimer;
		/// <summary>
		/// Whether the call-to-action group is open. It also decides which camera exclusion areas
		/// are registered: the three call-to-action buttons when open, the price button when
		/// closed.
		/// </summary>
		private bool _isButtonGroupOpen;
		/// <summary>
		/// Target state for the back button and the "configuration changed" confirmation. It is set
		/// only by the ConfiguratorBackStateSet notification and is sent unchanged.
		/// </summary>
		private AppStateVO _backState;
		/// <summary>
		/// Part types of the wheel slot currently turned to, or null while on slot 0.
		/// OnScreenSelect sends it along with the part type that was tapped on screen.
		/// </summary>
		protected List<string> _currentPartTypes = null;
		/// <summary>
		/// True until the call-to-action group has been opened automatically once since entering
		/// the configurator from another state. StartCTAButtonTimer clears it, and
		/// HandleApplicationStateUpdated sets it again.
		/// </summary>
		private bool _runAnim = true;
		/// <summary>
		/// Wheel slot index handed to EditWheelBehavior.SetData when the slots are rebuilt. It is
		/// reset to 0 on entry from outside the configurator and on ConfiguratorResetEditWheel.
		/// </summary>
		private int _lastEditedCategory = 0;
		/// <summary>
		/// Part id whose accessory feed load is pending. The ADDITIONAL_DATA_LOADED handler uses it
		/// to retry opening that accessory once the feed arrives.
		/// </summary>
		private string _selectedAccessoryId;
		/// <summary>
		/// One-shot flag that suppresses the rotate sound. It is cleared before slots are set or
		/// chosen by code, and OnCategoryChange sets it back to true after checking it, so only the
		/// next change is silent.
		/// </summary>
		private bool _playCategoryChangeSound = true;
		/// <summary>
		/// Filled by OnDownloadDealerInfoCompleted and sent by DownloadDealerSuccess. It holds the
		/// result of the last successful dealer lookup.
		/// </summary>
		private ContactADealerBehavior.DEALER_DATA _dealerData;
		
		/// <summary>
		/// Sets the component name and prefab folder that the base class's instantiation works
		/// from.
		/// </summary>
		public EditWheelMediator()
			: base(NAME) {
			ComponentName = "EditWheelView";
			PrefabPath = "Prefabs/Views/";
		}

		/// <summary>
		/// Adds five names to the base interests. Each one has a case in HandleNotification, and
		/// every other name falls through to the base handler.
		/// </summary>
		public override IEnumerable<string> ListNotificationInterests {
			get {
				return new List<string>(base.ListNotificationInterests) {
					"ConfigChanged",
					"ConfiguratorBackStateSet",
					"ADDITIONAL_DATA_LOADED",
					"ConfiguratorResetEditWheel",
					"LoginUserTypeChanged"
				};
			}
		}

		/// <summary>
		/// Notification bodies are cast without checks, so a body of another type throws
		/// InvalidCastException here.
		/// </summary>
		public override void HandleNotification(INotification aNotification) {
			switch (aNotification.Name) {
			case "ConfigChanged":
				HandleConfigChanged((ModelConfigVO)aNotification.Body);
				break;
			case "ConfiguratorBackStateSet":
				_backState = (AppStateVO)aNotification.Body;
				break;
			case "ConfiguratorResetEditWheel":
				_lastEditedCategory = 0;
				break;
			case "ADDITIONAL_DATA_LOADED":
				// Reacts only while this screen is active and only to the accessories feed.
				// Passing hasDownloaded=true means HandleAccessoryClick will not start another
				// feed load if the data is still not flagged as downloaded, which stops a
				// load-notify-load cycle.
				if(IsActive && (FeedTypes)aNotification.Body == FeedTypes.ACCESSORIES) {
					HandleAccessoryClick(_selectedAccessoryId, true);
				}
				break;
			case "LoginUserTypeChanged":
				HandleUserTypeChanged();
				break;
			default:
				base.HandleNotification(aNotification);
				break;
			}
		}
		
		/// <summary>
		/// Runs on every activation from HandleApplicationStateUpdated, after the base
		/// implementation, and binds every child found under _GameObject. Delegates are assigned
		/// with '=', so repeated calls replace handlers instead of stacking them.
		/// </summary>
		protected override void InstantiateComponent() {
			Transform TempTransform;
			base.InstantiateComponent();
			
			// Labels and button texts all come from this proxy. Without it, nothing is bound and
			// the fields keep their earlier values.
			LocalizationProxy localizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			if(localizationProxy == null) {
				return;
			}
			
			if(_GameObject != null) {
				// The object is activated first because Unity's GetComponentInChildren without
				// includeInactive skips inactive objects, so the lookups below would otherwise
				// return null.
				_GameObject.SetActive(true);

				_EditWheel = _GameObject.GetComponentInChildren<EditWheelBehavior>();
				if(_EditWheel != null) {
					// Wheel events map to handlers here: turning to a slot, confirming it,
					// busy/idle state changes, and opening or changing the colour panel.
					_EditWheel.OnChange = new EditWheelBehavior.OnCategoryChange(OnCategoryChange);
					_EditWheel.OnSelect = new EditWheelBehavior.OnCategoryChange(OnCategorySelected);
					_EditWheel.OnState = new EditWheelBehavior.OnMyStateChange(OnStateChange);
					_EditWheel.OnShowColorOptions = new EditWheelBehavior.OnShowColorOptionsType(OnShowColorOptions);
					_EditWheel.OnColorCategoryChanged = new EditWheelBehavior.OnColorCategoryChangedType(OnColorCategoryChanged);
					_editWheelAnimator = _EditWheel.gameObject.GetComponent<SlideAnimation>();

					// Iterating a Transform yields only its direct children, so this themes the
					// wheel's first-level sprites. The deeper category title label is themed
					// separately below.
					foreach(Transform childTransform in _EditWheel.gameObject.transform) {
						SpriteThemer spriteThemer = childTransform.gameObject.GetComponent<SpriteThemer>();
						if(spriteThemer != null) {
							spriteThemer.ApplyTheme();
						}
					}
					
					TempTransform = _EditWheel.gameObject.transform.Find("TextContainer/TextList/CategoryItem/Separator/CategoryTitle");
					if(TempTransform != null) {
						LabelThemer labelThemer = TempTransform.gameObject.GetComponent<LabelThemer>();
						if(labelThemer != null) {
							labelThemer.ApplyTheme();
						}
					}

					// The wheel's part animation starts hidden. OnCategoryChange shows it once a
					// slot past the select slot (and past the colour slot, if there is one) is
					// reached.
					_editWheelAnimation = _EditWheel.gameObject.GetComponent<EditWheelAnimation>();
					_editWheelAnimation.Shown = false;
				}
				
				TempTransform = _GameObject.transform.Find("BackButton");
				_backButton = (TempTransform != null) ? TempTransform.gameObject.GetComponent<SmallIconButtonBehavior>() : null;
				if(_backButton != null) {
					// The "id" value is the key OnButtonClickHandler switches on; "back" leads to
					// the changed-configuration check.
					_backButton.SetData(new Hashtable() { { "id", "back" } });
					_backButton.ApplyTheme();
					_backButton.OnClick = new SmallIconButtonBehavior.OnButtonClick(OnButtonClickHandler);
				}

				TempTransform = _GameObject.transform.Find("CTAButtonGroup");
				// Call-to-action group animator, driven with "Show" in step with the done button's
				// "Open".
				_ctaButtonGroupAnimator = (TempTransform != null) ? TempTransform.gameObject.GetComponent<Animator>() : null;

				TempTransform = _GameObject.transform.Find("DoneButton");
				_doneButton = (TempTransform != null) ? TempTransform.gameObject.GetComponent<BigIconButtonBehavior>() : null;
				if(_doneButton != null) {
					_doneButton.SetData(new Hashtable() { { "id", "done" } });
					_doneButton.ApplyTheme();
					_doneButton.OnClick = new BigIconButtonBehavior.OnButtonClick(OnButtonClickHandler);
					_doneButtonSlideAnimator = _doneButton.gameObject.GetComponent<SlideAnimation>();
					if(_doneButtonSlideAnimator != null) {
						// The done button and details panel are slid in at setup.
						// HideUIForPriceListPanel slides them out while the price list is shown.
						_doneButtonSlideAnimator.SetState(SlideAnimation.STATES.STATE_OPEN, true);
					}
					_doneButtonAnimator = _doneButton.gameObject.GetComponent<Animator>();
				}

				// The three call-to-action buttons get their default ids and labels here.
				// UpdateCTAButtonsByUserType may replace these ids, labels and icons each time the
				// screen becomes active.
				TempTransform = _GameObject.transform.Find("CTAButtonGroup/ContactDealerButton/InputButton");
				_contactDealerButton = (TempTransform != null) ? TempTransform.gameObject.GetComponent<BigIconButtonBehavior>() : null;
				if(_contactDealerButton != null) {
					_contactDealerButton.SetData(new Hashtable() { 
						{ "id", "contact_dealer" },
						{ "label", localizationProxy.GetText("AFTER_CONFIGURATOR_FIND_DEALER") }
					});
					_contactDealerButton.ApplyTheme();
					_contactDealerButton.OnClick = new BigIconButtonBehavior.OnButtonClick(OnButtonClickHandler);
				}

				TempTransform = _GameObject.transform.Find("CTAButtonGroup/ShareMyBikeButton/InputButton");
				_shareMyBikeButton = (TempTransform != null) ? TempTransform.gameObject.GetComponent<BigIconButtonBehavior>() : null;
				if(_shareMyBikeButton != null) {
					// The icon is a sibling of InputButton under the same parent, hence the lookup
					// through parent. UpdateCTAButtonsByUserType later swaps this sprite too.
					TempTransform = _shareMyBikeButton.gameObject.transform.parent.Find("Icon");
					if(TempTransform != null) {
						Image iconImage = TempTransform.gameObject.GetComponent<Image>();
						if(iconImage != null) {
							iconImage.sprite = Resources.Load<Sprite>("UI/Configurator/shareMyBikeButton_Android");
						}
					}
					
					_shareMyBikeButton.SetData(new Hashtable() { 
						{ "id", "share_my_bike" },
						{ "label", localizationProxy.GetText("AFTER_CONFIGURATOR_SHARE") }
					});
					_shareMyBikeButton.ApplyTheme();
					_shareMyBikeButton.OnClick = new BigIconButtonBehavior.OnButtonClick(OnButtonClickHandler);
				}

				TempTransform = _GameObject.transform.Find("CTAButtonGroup/SaveToGarageButton/InputButton");
				_saveToGarageButton = (TempTransform != null) ? TempTransform.gameObject.GetComponent<BigIconButtonBehavior>() : null;
				if(_saveToGarageButton != null) {
					_saveToGarageButton.SetData(new Hashtable() { 
						{ "id", "save_to_garage" },
						{ "label", localizationProxy.GetText("AFTER_CONFIGURATOR_SAVE_TO_GARAGE") }
					});
					_saveToGarageButton.ApplyTheme();
					_saveToGarageButton.OnClick = new BigIconButtonBehavior.OnButtonClick(OnButtonClickHandler);
				}

				// The details panel holds the price, part count, accessories label and price list
				// button. It starts slid in and its Animator shows or hides it with the
				// call-to-action group.
				TempTransform = _GameObject.transform.Find("Details");
				if(TempTransform != null) {
					SpriteThemer spriteThemer = TempTransform.gameObject.GetComponent<SpriteThemer>();
					if(spriteThemer != null) {
						spriteThemer.ApplyTheme();
					}

					_detailsAnimator = TempTransform.gameObject.GetComponent<Animator>();
					_detailsSlideAnimator = TempTransform.gameObject.GetComponent<SlideAnimation>();
					if(_detailsSlideAnimator != null) {
						_detailsSlideAnimator.SetState(SlideAnimation.STATES.STATE_OPEN, true);
					}
				}
				
				// Only a tick callback is set here. StartCTAButtonTimer sets the interval and
				// count before each run.
				_animTimer = _GameObject.GetComponent<Timer>();
				if(_animTimer != null) {
					_animTimer.OnTimerTick = new Timer.OnTimerTickType(OnAnimTimerTick);
				}

				// Price and accessory-count labels are written by UpdateConfigurationPriceUI
				// whenever the configuration changes or the price list closes.
				TempTransform = _GameObject.transform.Find("Details/PriceLabel");
				_priceLabel = (TempTransform != null) ? TempTransform.gameObject.GetComponent<Text>() : null;
				
				TempTransform = _GameObject.transform.Find("Details/PartCount");
				_accCountLabel = (TempTransform != null) ? TempTransform.gameObject.GetComponent<Text>() : null;
				if(_accCountLabel != null) {
					LabelThemer themer = _accCountLabel.gameObject.GetComponent<LabelThemer>();
					if(themer != null) {
						themer.ApplyTheme();
					}
				}

				TempTransform = _GameObject.transform.Find("Details/AccessoryLabel");
				_accAddedLabel = (TempTransform != null) ? TempTransform.gameObject.GetComponent<Text>() : null;
				if(_accAddedLabel != null) {
					_accAddedLabel.text = localizationProxy.GetText("CONFIGURATOR_ACCESSORIES_ADDED_1");
					LabelThemer themer = _accAddedLabel.gameObject.GetComponent<LabelThemer>();
					if(themer != null) {
						themer.ApplyTheme();
					}
				}
				
				// The price list button keeps its Transform for camera exclusion; its id
				// "open_price_list" opens the price list panel.
				_priceListButtonGO = _GameObject.transform.Find("Details/InputButton");
				_priceListButton = (_priceListButtonGO != null) ? _priceListButtonGO.gameObject.GetComponent<BigIconButtonBehavior>() : null;
				if(_priceListButton != null) {
					_priceListButton.SetData(new Hashtable() { 
						{ "id", "open_price_list" }
					});
					_priceListButton.OnClick = new BigIconButtonBehavior.OnButtonClick(OnButtonClickHandler);
				}
				
				// Left side is wheel mode (toggle state 0) and right side is list mode (state 1),
				// matching the two cases in OnEditModeToggled and the mapping in SetEditMode.
				TempTransform = _GameObject.transform.Find("EditModeToggleButton");
				_editModeToggleButton = (TempTransform != null) ? TempTransform.gameObject.GetComponent<ToggleButtonBehavior>() : null;
				if(_editModeToggleButton != null) {
					_editModeToggleButton.LeftSideString = localizationProxy.GetText("CONFIGURATOR_WHEEL");
					_editModeToggleButton.RightSideString = localizationProxy.GetText("CONFIGURATOR_LIST");
					_editModeToggleButton.OnToggled = new ToggleButtonBehavior.OnToggledType(OnEditModeToggled);
					_editToggleButtonAnimator = _editModeToggleButton.gameObject.GetComponent<SlideAnimation>();
					if(_editToggleButtonAnimator != null) {
						_editToggleButtonAnimator.SetState(SlideAnimation.STATES.STATE_OPEN, true);
					}

					GameObject leftElement = null;
					GameObject rightElement = null;
					// The toggle hands back its two themeable elements through ref parameters;
					// either can come back null and is then skipped.
					_editModeToggleButton.GetThemeableElements(ref leftElement, ref rightElement);
					if(leftElement != null) {
						SpriteThemer spriteThemer = leftElement.GetComponent<SpriteThemer>();
						if(spriteThemer != null) {
							spriteThemer.ApplyTheme();
						}
					}

					if(rightElement != null) {
						SpriteThemer spriteThemer = rightElement.GetComponent<SpriteThemer>();
						if(spriteThemer != null) {
							spriteThemer.ApplyTheme();
						}
					}

					// Only for the "MT" application segment are both label colours forced to
					// white; other segments keep the toggle's own colours.
					if(RalleriaApplicationFacade.APP_SEGMENT_NAME == "MT") {
						_editModeToggleButton.OnLabelColor = Color.white;
						_editModeToggleButton.OffLabelColor = Color.white;
					}
				}
				
				TempTransform = _GameObject.transform.Find("EditModeToggleButton/Label");
				_editModeToggleButtonLabel = (TempTransform != null) ? TempTransform.gameObject.GetComponent<Text>() : null;
				if(_editModeToggleButtonLabel != null) {
					_editModeToggleButtonLabel.text = localizationProxy.GetText("CONFIGURATOR_EDIT_MODE");
				}
				
				// The colour bar starts hidden. OnShowColorOptions shows it, and colour picks
				// arrive in OnColorChanged.
				TempTransform = _GameObject.transform.Find("ColorSelectBar");
				_colorSelectBar = (TempTransform != null) ? TempTransform.gameObject.GetComponent<ColorSelectBar>() : null;
				if(_colorSelectBar != null) {
					_colorSelectBar.OnColorChanged = new ColorSelectBar.OnColorChagedType(OnColorChanged);
					_colorSelectBar.gameObject.SetActive(false);
				}
				
				// The price list starts slid out and is opened by the "open_price_list" button.
				TempTransform = _GameObject.transform.Find("PriceListMenu");
				_priceListMenuAnimator = (TempTransform != null) ? TempTransform.gameObject.GetComponent<SlideAnimation>() : null;
				_priceListMenuCmp = (TempTransform != null) ? TempTransform.gameObject.GetComponent<PriceListMenuBehavior>() : null;
				if(_priceListMenuAnimator != null) {
					_priceListMenuAnimator.SetState(SlideAnimation.STATES.STATE_CLOSED, true);
				}
				if(_priceListMenuCmp != null) {
					// Nested UI data for the price list. Entries with an "id" come back through
					// OnClick into OnButtonClickHandler; the rest are label texts keyed by element
					// name.
					Hashtable uiData = new Hashtable();
					uiData["closeButton"] = new Hashtable();
					((Hashtable)uiData["closeButton"])["id"] = "close_price_list";
					uiData["doneButton"] = new Hashtable();
					((Hashtable)uiData["doneButton"])["id"] = "done";
					((Hashtable)uiData["doneButton"])["label"] = localizationProxy.GetText("CONFIGURATOR_DONE_SINGLE_LINE");
					uiData["toggleButton"] = new Hashtable();
					((Hashtable)uiData["toggleButton"])["left_label"] = localizationProxy.GetText("MESSAGE_BOX_YES");
					((Hashtable)uiData["toggleButton"])["right_label"] = localizationProxy.GetText("MESSAGE_BOX_NO");
					uiData["title"] = new Hashtable();
					((Hashtable)uiData["title"])["label"] = localizationProxy.GetText("CONFIGURATOR_PRICE_LIST_TITLE");
					uiData["accessoriesAdded"] = new Hashtable();
					((Hashtable)uiData["accessoriesAdded"])["label"] = localizationProxy.GetText("CONFIGURATOR_ACCESSORIES_ADDED_2");
					uiData["bikePriceToggle"] = new Hashtable();
					((Hashtable)uiData["bikePriceToggle"])["label"] = localizationProxy.GetText("CONFIGURATOR_BIKE_PRICE_TOGGLE");
					uiData["absToggle"] = new Hashtable();
					((Hashtable)uiData["absToggle"])["label"] = localizationProxy.GetText("CONFIGURATOR_ABS_TOGGLE");
					uiData["partExcluedDescription"] = new Hashtable();
					((Hashtable)uiData["partExcluedDescription"])["label"] = localizationProxy.GetText("CONFIGURATOR_PART_EXCLUDED_DESCRIPTION");
					// Tutorial texts in order: wheel first, then price list. AdvanceNextTutorial
					// and CloseCurrentTutorial step through them from many handlers in this class.
					uiData["tutorials"] = new ArrayList();
					((ArrayList)uiData["tutorials"]).Add(localizationProxy.GetText("TUTORIAL_CONFIGURATOR_WHEEL"));
					((ArrayList)uiData["tutorials"]).Add(localizationProxy.GetText("TUTORIAL_CONFIGURATOR_PRICE_LIST"));
					uiData["tutorialButton_0"] = new Hashtable();
					((Hashtable)uiData["tutorialButton_0"])["id"] = "close_tutorial_0";
					uiData["tutorialButton_1"] = new Hashtable();
					((Hashtable)uiData["tutorialButton_1"])["id"] = "close_tutorial_1";
					
					_priceListMenuCmp.SetUIData(uiData);
					_priceListMenuCmp.OnClick = new PriceListMenuBehavior.OnButtonClickType(OnButtonClickHandler);
					_priceListMenuCmp.OnPartItemClicked = new PriceListMenuBehavior.OnPartItemClickedType(OnPartItemClicked);
					_priceListMenuCmp.OnDeleteItem = new PriceListMenuBehavior.OnDeleteItemType(OnDeletePriceListItem);
					_priceListMenuCmp.OnSelectionChanged = new PriceListMenuBehavior.OnChanged(OnSelectionChanged);
				}
				
				// List-mode counterpart of the wheel. It shares the colour panel handler and
				// receives the same slot data in HandleApplicationStateUpdated.
				TempTransform = _GameObject.transform.Find("BasicConfigurationOverview");
				_overviewMenuAnimator = (TempTransform != null) ? TempTransform.gameObject.GetComponent<SlideAnimation>() : null;
				_overviewMenuCmp = (TempTransform != null) ? TempTransform.gameObject.GetComponent<BasicOverviewMenuBehavior>() : null;
				if(_overviewMenuCmp != null) {
					Hashtable uiData = new Hashtable();
					uiData["title"] = new Hashtable();
					((Hashtable)uiData["title"])["label"] = localizationProxy.GetText("CONFIGURATOR_OVERVIEW_MENU_TITLE");
					_overviewMenuCmp.SetUIData(uiData);
					_overviewMenuCmp.ApplyTheme();
					
					_overviewMenuCmp.OnCategorySelected = new BasicOverviewMenuBehavior.OnCategorySelectedType(OnBasicMenuCategorySelected);
					_overviewMenuCmp.OnShowColorOptions = new BasicOverviewMenuBehavior.OnShowColorOptionsType(OnShowColorOptions);
					_overviewMenuCmp.OnColorCategoryChanged = new BasicOverviewMenuBehavior.OnColorCategoryChangedType(OnBasicMenuColorCategoryChanged);
				}
				
				// Lays out wheel or list from the user's saved edit mode once everything is bound.
				SetEditMode(true);
			}
		}

		/// <summary>
		/// Applies the persisted edit mode. Wheel mode sets the toggle to 0, slides the wheel in
		/// and the list out; list mode does the opposite. Nothing changes when the toggle button
		/// was not found, even if both panels exist.
		/// </summary>
		private void SetEditMode(bool immediately = false) {
			UserProfileProxy userProfileProxy = Facade.RetrieveProxy("UserProfileProxy") as UserProfileProxy;
			if(userProfileProxy == null) {
				return;
			}
			
			if(_editModeToggleButton != null) {
				bool isWheel = userProfileProxy.UserSettings.EditMode == UserSettingsVO.EDIT_MODE.EDIT_MODE_WHEEL;
				_editModeToggleButton.SetState(isWheel ? 0u : 1u, true);
				
				if(_editWheelAnimator != null) {
					_editWheelAnimator.SetState(isWheel ? SlideAnimation.STATES.STATE_OPEN : SlideAnimation.STATES.STATE_CLOSED, true);
				}
				if(_overviewMenuAnimator != null) {
					_overviewMenuAnimator.SetState(isWheel ? SlideAnimation.STATES.STATE_CLOSED : SlideAnimation.STATES.STATE_OPEN, true);
				}
			}
		}

		protected override void HandleApplicationInitialized() {
		}

		/// <summary>
		/// Re-applies themes only to the done button, both menus and the back button. The other
		/// themed elements are themed only when the view is bound.
		/// </summary>
		protected override void HandleThemesUpdated() {
			base.HandleThemesUpdated();

			if(_doneButton != null) {
				_doneButton.ApplyTheme();
			}

			if(_overviewMenuCmp != null) {
				_overviewMenuCmp.ApplyTheme();
			}
			if(_priceListMenuCmp != null) {
				_priceListMenuCmp.ApplyTheme();
			}

			if(_backButton != null) {
				_backButton.ApplyTheme();
			}
		}
		
		/// <summary>
		/// The screen is active only for Configurator with the Default sub-state, so a configurator
		/// sub-state such as ContactYourDealer deactivates it just like leaving the configurator.
		/// </summary>
		protected override void HandleApplicationStateUpdated(AppStateVO aState) {
			IsActive = aState.State == ApplicationState.Configurator && aState.SubState == ApplicationSubState.Default;

			bool forceCategorySelection = false;
			// Entering from any other top-level state resets the remembered slot, re-arms the
			// automatic call-to-action opening, and rotates the wheel back to slot 0. Returning
			// from a configurator sub-state keeps all three.
			if(aState.PreviousState.State != ApplicationState.Configurator) {
				_lastEditedCategory = 0;
				_runAnim = true;

				if(_EditWheel != null && _EditWheel.SelectedIndex > 0) {
					_EditWheel.ResetRotation();
				}
			}

			// The camera controller is optional; every use below checks it first.
			CameraMotionController cameraController = Camera.main.GetComponent<CameraMotionController>() as CameraMotionController;
			if(IsActive) {
				InstantiateComponent();
				// Re-enables the camera controller in case the premiere message box left it
				// disabled.
				if(cameraController && !cameraController.enabled) {
					cameraController.enabled = true;
				}
			}
			
			if(cameraController != null) {
				if(IsActive && _EditWheel != null) {
					//Short delay to prevent camera select to handle the position till the animation stops
					cameraController.postponeSelect = 15;
					// Handlers are added with += here and removed with -= when inactive. Removing
					// works with new delegate instances because delegate equality compares target
					// and method. Exclusion areas are registered by string key and removed by the
					// same keys in the else branch.
					cameraController.OnSelect += new CameraMotionController.OnSelectDelegate(OnScreenSelect);
					cameraController.OnRotate += new CameraMotionController.OnInteractType(OnCameraRotate);
					cameraController.OnZoom += new CameraMotionController.OnInteractType(OnCameraZoom);
					cameraController.AddExcludeInputArea("done_button", _doneButton.gameObject);
					// Registers the same area set SetCTAButtonsState would choose for the current
					// _isButtonGroupOpen: the three buttons when open, the price button when
					// closed.
					if(_isButtonGroupOpen) {
						cameraController.AddExcludeInputArea("contact_dealer", _contactDealerButton.gameObject);
						cameraController.AddExcludeInputArea("share_my_bike", _shareMyBikeButton.gameObject);
						cameraController.AddExcludeInputArea("save_to_garage", _saveToGarageButton.gameObject);
					} else {
						cameraController.AddExcludeInputArea("price_button", _priceListButtonGO.gameObject);
					}
					cameraController.AddExcludeInputArea("edit_wheel", _editWheelAnimator.gameObject);
					cameraController.AddExcludeInputArea("toggle_button", _editToggleButtonAnimator.gameObject);
					cameraController.AddExcludeInputArea("overview_menu", _overviewMenuAnimator.gameObject);
					cameraController.AddExcludeInputArea("price_list", _priceListMenuAnimator.gameObject);
				} else {
					cameraController.OnSelect -= new CameraMotionController.OnSelectDelegate(OnScreenSelect);
					cameraController.OnRotate -= new CameraMotionController.OnInteractType(OnCameraRotate);
					cameraController.OnZoom -= new CameraMotionController.OnInteractType(OnCameraZoom);
					cameraController.RemoveExcludeInputArea("done_button");
					cameraController.RemoveExcludeInputArea("contact_dealer");
					cameraController.RemoveExcludeInputArea("share_my_bike");
					cameraController.RemoveExcludeInputArea("save_to_garage");
					cameraController.RemoveExcludeInputArea("details");
					cameraController.RemoveExcludeInputArea("edit_wheel");
					cameraController.RemoveExcludeInputArea("toggle_button");
					cameraController.RemoveExcludeInputArea("overview_menu");
					cameraController.RemoveExcludeInputArea("price_list");
					cameraController.RemoveExcludeInputArea("price_button");
				}
			}
			
			if(_GameObject != null) {
				// Shows or hides the whole view to match IsActive after the camera wiring.
				_GameObject.SetActive(IsActive);
			}
			
			if(IsActive) {
				// Swaps call-to-action ids, labels and icons between the dealer set and the
				// regular set before the slots are rebuilt.
				UpdateCTAButtonsByUserType();
			}
			
			if(IsActive && _EditWheel != null && !forceCategorySelection) {
				UserProfileProxy userProfileProxy = Facade.RetrieveProxy("UserProfileProxy") as UserProfileProxy;
				ConfiguratorProxy configuratorProxy = (ConfiguratorProxy)Facade.RetrieveProxy("ConfiguratorProxy");
				LocalizationProxy localizationProxy = (LocalizationProxy)Facade.RetrieveProxy("LocalizationProxy");
				ApplicationProxy applicationProxy = (ApplicationProxy)Facade.RetrieveProxy("ApplicationProxy");
				ModelVO modelData = configuratorProxy.CurrentModelData;
				// Both menus are cleared before the null-model return, so a missing model leaves
				// the wheel and list empty.
				_EditWheel.Clear();
				_overviewMenuCmp.Clear();
				if(modelData == null) {
					return;
				}

				// For a model listed in PremiereBikes, camera input is switched off while an
				// OK-only message box is shown. Starting the call-to-action timer is deferred to
				// OnPremierePopupResult, which also switches the camera back on.
				bool isPremiereModel = applicationProxy.PremiereBikes.ContainsKey(modelData.Code);
				if(isPremiereModel) {
					CameraMotionController camController = Camera.main.GetComponent<CameraMotionController>();
					if(camController != null) {
						camController.enabled = false;
					}

					MessageBoxParams theMessage = new MessageBoxParams();

					string message = "WP_BIKE_MESSAGE_BOX_CAPTION";
					theMessage.Header = localizationProxy.GetText("WP_BIKE_MESSAGE_BOX_TITLE");
					theMessage.Body = localizationProxy.GetText(message);
					theMessage.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
					theMessage.ButtonLabels = new Dictionary<uint, string>();
					theMessage.ResizeByTextSize = true;
					theMessage.Callback = new MessageBoxBehavior.OnMessageBoxResultType(OnPremierePopupResult);
					theMessage.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText("MESSAGE_BOX_OK"));
					
					SendNotification("ShowMessageBox", theMessage);

				} else {
					// For other models the call-to-action group is opened or restored at once.
					StartCTAButtonTimer();
				}

				if(configuratorProxy != null && configuratorProxy.CurrentConfig != null) {
					UpdateConfigurationPriceUI(configuratorProxy.CurrentConfig);
				}
				
				// Slots are built only when both trees exist. An empty category tree still goes on
				// when there are at least two colours, so the wheel gets a colour slot. Example: 0
				// categories and 1 colour returns here; 0 categories and 3 colours gives two
				// slots, select and colour.
				if(modelData.PartsTree == null || modelData.CategoryTree == null) {
					return;
				} else if(modelData.CategoryTree.Count == 0) {
					if(modelData.ColorDetails == null || modelData.ColorDetails != null && modelData.ColorDetails.Count < 2) {
						return;
					}
				}
				
				// Slot order is fixed: index 0 is the select slot, index 1 is the colour slot when
				// there is more than one colour, then one slot per CategoryTree entry in its
				// enumeration order. HandleConfigChanged, OnScreenSelect and OnCategoryChange all
				// rely on this layout.
				List<Hashtable> slotType = new List<Hashtable>();
				List<string> partTypes;
				
				partTypes = new List<string>();
				// Each slot is a Hashtable with category title, part types list, part count, count
				// text and edited flag. The select slot reports a count of 0 and a fixed text.
				partTypes.Add(PartTypes.CATEGORY_SELECT.ToString());
				slotType.Add(new Hashtable() {
					{ "category", localizationProxy.GetText("EDIT_WHEEL_SELECT") },
					{ "partTypes", partTypes },
					{ "partCount", 0 },
					{ "parts", localizationProxy.GetText("EDIT_WHEEL_CATEGORY") },
					{ "edited", false }
				});
				
				if(_colorSelectBar != null && modelData.ColorDetails != null) {
					ColorWheelParams colorParams = new ColorWheelParams();
					foreach(ModelColorDetailsVO color in modelData.ColorDetails) {
						colorParams.colors.Add(new ColorWheelParams.ColorWheelColor(color.ColorValue, color.Name, color.Key));
					}
					_colorSelectBar.ColorData = colorParams;
					// The bar is reset to the first colour here. HandleConfigChanged, called
					// below, moves it to the configuration's current colour.
					_colorSelectBar.Selected = 0;
					
					// A single colour gives no colour slot and no panel. Example: 4 colours adds a
					// slot with partCount 4 and the text "4 " followed by the localised options
					// word.
					bool hasColorBar = colorParams.colors.Count > 1;
					_EditWheel.HasColorPanel = hasColorBar;
					_overviewMenuCmp.HasColorPanel = hasColorBar;
					if(hasColorBar) {
						partTypes = new List<string>();
						partTypes.Add(PartTypes.COLOR_CHANGE.ToString());
						slotType.Add(new Hashtable() {
							{ "category", localizationProxy.GetText("EDIT_WHEEL_COLOUR") },
							{ "partTypes", partTypes },
							{ "partCount", modelData.ColorDetails.Count },
							{ "parts", modelData.ColorDetails.Count + " " + localizationProxy.GetText("EDIT_WHEEL_OPTIONS") },
							{ "edited", false }
						});
					}
				}
				
				foreach(KeyValuePair<string, ModelVO.CategoryListVO> item in modelData.CategoryTree) {
					int nbParts = item.Value.partCount;
					// The localisation key is singular only for exactly one part. Example: 1 gives
					// EDIT_WHEEL_PART; 0 or 3 gives EDIT_WHEEL_PARTS.
					string txt = nbParts == 1 ? "EDIT_WHEEL_PART" : "EDIT_WHEEL_PARTS";
					// The title uses the category key as its own fallback text.
					// HandleConfigChanged compares these titles with the localised, lower-cased
					// categories of edited parts to mark slots as edited.
					slotType.Add(new Hashtable() {
						{ "category", localizationProxy.GetText(item.Key, item.Key) },
						{ "partTypes", item.Value.partTypes },
						{ "partCount", nbParts },
						{ "parts", nbParts.ToString() + " " + localizationProxy.GetText(txt) },
						{ "edited", false }
					});
				}

				// Silences the rotate sound for a category change raised while filling. The flag
				// is cleared again before the list fill because OnCategoryChange sets it back to
				// true each time it runs.
				_playCategoryChangeSound = false;
				_EditWheel.SetData(slotType, _lastEditedCategory);
				
				_playCategoryChangeSound = false;
				_overviewMenuCmp.SetData(slotType);
				// Marks edited slots, selects the current colour and refreshes price labels for
				// the newly built slots.
				HandleConfigChanged(configuratorProxy.CurrentConfig);

				// Moves the tutorial sequence on, telling it whether list mode is active and
				// whether the call-to-action group is open.
				bool isListMode = userProfileProxy.UserSettings.EditMode == UserSettingsVO.EDIT_MODE.EDIT_MODE_LIST;
				if(_priceListMenuCmp != null) {
					_priceListMenuCmp.AdvanceNextTutorial(isListMode, _isButtonGroupOpen);
				}

			}

		}

		/// <summary>
		/// On the first call after entering the configurator, opens the group and runs the timer
		/// with a count of 1 and an interval of 3, whose tick closes it again. Later calls only
		/// re-apply the stored open state, which also re-registers the matching camera exclusion
		/// areas.
		/// </summary>
		private void StartCTAButtonTimer() {
			if(_runAnim) {
				SetCTAButtonsState(true);
				if(_animTimer != null) {
					_animTimer.Interval = 3f;
					_animTimer.Count = 1;
					_animTimer.Run();
				}
				_runAnim = false;
			} else {
				SetCTAButtonsState(_isButtonGroupOpen);
			}
		}

		private void StopCTAButtonTimer() {
			if(_animTimer != null) {
				_animTimer.Stop();
			}
		}

		/// <summary>
		/// Any result from the premiere message box re-enables camera input and then opens the
		/// call-to-action group.
		/// </summary>
		private void OnPremierePopupResult(string id, uint code) {
			CameraMotionController camController = Camera.main.GetComponent<CameraMotionController>();
			if(camController != null) {
				camController.enabled = true;
			}
			StartCTAButtonTimer();
		}

		/// <summary>
		/// Only a Yes answer leaves the screen, discarding the changed configuration by returning
		/// to _backState; any other answer stays.
		/// </summary>
		private void OnConfigurationChangedMessageBoxResult(string id, uint code) {
			if(code == MessageBoxBehavior.RESULT_YES) {
				SendNotification("ReqApplicationStateChange", _backState);
			}
		}

		/// <summary>
		/// The timer tick closes the group and moves the tutorial on as in wheel mode.
		/// </summary>
		private void OnAnimTimerTick(int count) {
		 	SetCTAButtonsState(false);

			if(_priceListMenuCmp != null) {
				_priceListMenuCmp.CloseCurrentTutorial();
				_priceListMenuCmp.AdvanceNextTutorial(false, _isButtonGroupOpen);
			}
		}

		/// <summary>
		/// Flips the group state, reading the current value from the animator's "Open" parameter
		/// rather than the field, so it follows the animator. _isButtonGroupOpen changes only when
		/// the done button's Animator exists; the camera areas below then follow the field either
		/// way.
		/// </summary>
		private void ToggleCTAButtons() {
			if(_doneButtonAnimator != null) {
				_isButtonGroupOpen = _doneButtonAnimator.GetBool("Open");
				_isButtonGroupOpen = !_isButtonGroupOpen;
				_doneButtonAnimator.SetBool("Open", _isButtonGroupOpen);

				if(_detailsAnimator != null) {
					_detailsAnimator.SetBool("Show", _isButtonGroupOpen);
				}
				if(_ctaButtonGroupAnimator != null) {
					_ctaButtonGroupAnimator.SetBool("Show", _isButtonGroupOpen);
				}
			}

			CameraMotionController cameraController = Camera.main.GetComponent<CameraMotionController>() as CameraMotionController;
			if(cameraController != null) {
				if(_isButtonGroupOpen) {
					cameraController.AddExcludeInputArea("contact_dealer", _contactDealerButton.gameObject);
					cameraController.AddExcludeInputArea("share_my_bike", _shareMyBikeButton.gameObject);
					cameraController.AddExcludeInputArea("save_to_garage", _saveToGarageButton.gameObject);
					cameraController.RemoveExcludeInputArea("price_button");
				} else {
					cameraController.RemoveExcludeInputArea("contact_dealer");
					cameraController.RemoveExcludeInputArea("share_my_bike");
					cameraController.RemoveExcludeInputArea("save_to_garage");
					cameraController.AddExcludeInputArea("price_button", _priceListButtonGO.gameObject);
				}
			}
		}

		/// <summary>
		/// Sets the group to a given state rather than flipping it. Camera exclusion keys swap
		/// exactly as in ToggleCTAButtons, so open means three button areas and closed means the
		/// price button area.
		/// </summary>
		private void SetCTAButtonsState(bool open) {
			_isButtonGroupOpen = open;
			if(_doneButtonAnimator != null) {
				_doneButtonAnimator.SetBool("Open", open);

				if(_detailsAnimator != null) {
					_detailsAnimator.SetBool("Show", open);
				}
				if(_ctaButtonGroupAnimator != null) {
					_ctaButtonGroupAnimator.SetBool("Show", open);
				}
			}

			CameraMotionController cameraController = Camera.main.GetComponent<CameraMotionController>() as CameraMotionController;
			if(cameraController != null) {
				if(_isButtonGroupOpen) {
					cameraController.AddExcludeInputArea("contact_dealer", _contactDealerButton.gameObject);
					cameraController.AddExcludeInputArea("share_my_bike", _shareMyBikeButton.gameObject);
					cameraController.AddExcludeInputArea("save_to_garage", _saveToGarageButton.gameObject);
					cameraController.RemoveExcludeInputArea("price_button");
				} else {
					cameraController.RemoveExcludeInputArea("contact_dealer");
					cameraController.RemoveExcludeInputArea("share_my_bike");
					cameraController.RemoveExcludeInputArea("save_to_garage");
					cameraController.AddExcludeInputArea("price_button", _priceListButtonGO.gameObject);
				}
			}
		}

		/// <summary>
		/// Central dispatch for every button id set in this class and in the price list's UI data.
		/// An id with no case falls out of the switch without effect, and no case runs if the user
		/// profile proxy is missing.
		/// </summary>
		protected void OnButtonClickHandler(string aId) {
			SaveConfigurationParams theParams = null;
			UserProfileProxy userProfileProxy = Facade.RetrieveProxy("UserProfileProxy") as UserProfileProxy;
			
			if(userProfileProxy == null) {
				return;
			}
			switch(aId) {
			// Done stops the automatic close timer and flips the call-to-action group by hand.
			case "done":
				if(_priceListMenuCmp != null) {
					_priceListMenuCmp.CloseCurrentTutorial();
				}

				SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_DONE"));
				if(_animTimer != null) {
					_animTimer.Stop();
				}

				ToggleCTAButtons();
				break;
			// Three outcomes. If the user is logged in and the publication id is not "114", back
			// states are set and a save is requested whose next state is the ContactADealer
			// sub-state. If the id is "114" (also the default when UserSettings is null), an OK
			// info box is shown. Otherwise a login prompt appears.
			case "contact_dealer":
				StopCTAButtonTimer();
				if(_priceListMenuCmp != null) {
					_priceListMenuCmp.CloseCurrentTutorial();
				}
				PlayGenericButtonSound(false);
				if(_EditWheel != null && _EditWheel.SelectedIndex > 0) {
					_EditWheel.ResetRotation();
				}
				
				string publicationId = "114";
				if(userProfileProxy.UserSettings != null) {
					publicationId = userProfileProxy.UserSettings.PublicationID;
				}
				if(MessageUtility.IsLoggedIn() && publicationId != "114") {
					SendNotification("FindDealersBackStateSet", new AppStateVO(ApplicationState.Configurator, ApplicationSubState.Default));
					SendNotification("ContactADealerBackStateSet", new AppStateVO(ApplicationState.Configurator, ApplicationSubState.Default));
					SendNotification("ConfigRequestSave", new SaveConfigurationParams(null, new AppStateVO(ApplicationState.Configurator, ApplicationSubState.ContactADealer), null, SaveConfigurationParams.SAVE_ACTION.GARAGE));
				} else {
					if(publicationId == "114") {
						LocalizationProxy localizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
						if(localizationProxy == null) {
							return;
						}
						
						MessageBoxParams theMessage = new MessageBoxParams();
						theMessage.Body = localizationProxy.GetText("CONTACT_DEALER_INTERNATIONAL_SETTING");
						theMessage.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
						theMessage.ResizeByTextSize = true;
						theMessage.Callback = null;
						SendNotification("ShowMessageBox", theMessage);
						
						TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_CONTACT_DEALER, "international", 0);
					} else if(!MessageUtility.IsLoggedIn()) {
						LocalizationProxy localizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
						if(localizationProxy == null) {
							return;
						}

						MessageBoxParams loginMessage = new MessageBoxParams();
						loginMessage.Body = localizationProxy.GetText("CONTACT_DEALER_NOT_LOGGED_IN");
						loginMessage.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
						loginMessage.ResizeByTextSize = true;
						// OnMessageBoxResult sends the user to login with the configurator as next
						// state, so they return here afterwards.
						loginMessage.Callback = new MessageBoxBehavior.OnMessageBoxResultType(OnMessageBoxResult);
						loginMessage.ButtonLabels = new Dictionary<uint, string>();
						loginMessage.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText("MESSAGE_BOX_LOGIN"));
						loginMessage.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText("MESSAGE_BOX_CANCEL"));
						SendNotification("ShowMessageBox", loginMessage);
						
						TrackerUtil.TrackEvent(TrackerUtil.CAT_CONFIG, TrackerUtil.ACTION_CONTACT_DEALER, "notLoggedIn", 0);
					}
				}
				break;
			// This id is set only for a non-dealer viewing a dealer configuration. When logged in,
			// it shows a loading indicator and requests dealer info for the configuration's
			// VicinityId; the result arrives in OnDownloadDealerInfoCompleted or
			// OnDownloadDealerInfoError.
			case "contact_your_dealer":
				PlayGenericButtonSound(false);
				publicationId = "114";
				if(userProfileProxy.UserSettings != null) {
					publicationId = userProfileProxy.UserSettings.PublicationID;
				}
				if(MessageUtility.IsLoggedIn()) {
					WebApiProxy webService = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;
					ConfiguratorProxy configuratorProxy = Facade.RetrieveProxy("ConfiguratorProxy") as ConfiguratorProxy;

					if(webService == null || configuratorProxy == null) {
						return;
					}

					SendNotification("ContactADealerBackStateSet", new AppStateVO(ApplicationState.Configurator, ApplicationSubState.Default));
					// The "GetDealerInfo" key must match the LoadingFinish sent by both dealer
					// coroutines, or the loading indicator stays.
					SendNotification("LoadingStart", "GetDealerInfo");
					SendNotification("LoadingProgressInfo", new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.ENTER_TRANSFER_CODE));
					Debug.Log("Get dealer info for vicinity ID " + configuratorProxy.CurrentConfig.DealerInfo.VicinityId + " with publication ID " + userProfileProxy.UserSettings.PublicationID);
					webService.GetDealerInfo(configuratorProxy.CurrentConfig.DealerInfo.VicinityId, userProfileProxy.UserSettings.PublicationID, OnDownloadDealerInfoCompleted, OnDownloadDealerInfoError);
				} else if(!MessageUtility.IsLoggedIn()) {
					LocalizationProxy localizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
					if(localizationProxy == null) {
						return;
					}
					
					MessageBoxParams loginMessage = new MessageBoxParams();
					loginMessage.Body = localizationProxy.GetText("CONTACT_DEALER_NOT_LOGGED_IN");
					loginMessage.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
					loginMessage.ResizeByTextSize = true;
					// Unlike the contact_dealer prompt, this callback sends the user to login
					// without a next state.
					loginMessage.Callback = new MessageBoxBehavior.OnMessageBoxResultType(OnContactDealerMessageBoxResult);
					loginMessage.ButtonLabels = new Dictionary<uint, string>();
					loginMessage.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText("MESSAGE_BOX_LOGIN"));
					loginMessage.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText("MESSAGE_BOX_CANCEL"));
					SendNotification("ShowMessageBox", loginMessage);
				}
				break;
			// Save first, then switch to the photo studio state named in the save parameters.
			case "share_my_bike":
				StopCTAButtonTimer();
				PlayGenericButtonSound(false);
				SendNotification("ConfigRequestSave", new SaveConfigurationParams(null, new AppStateVO(ApplicationState.PhotoStudio, ApplicationSubState.Default), null, SaveConfigurationParams.SAVE_ACTION.GARAGE));
				break;
			case "save_to_garage":
				StopCTAButtonTimer();
				PlayGenericButtonSound(false);
				// Save first, then switch to My Garage.
				theParams = new SaveConfigurationParams(null, new AppStateVO(ApplicationState.MyGarage, ApplicationSubState.Default), null, SaveConfigurationParams.SAVE_ACTION.GARAGE);
				SendNotification("ConfigRequestSave", theParams);
				break;
			// Dealers save without a next state and skip the local garage; logged-in users save
			// and go to My Garage. Both switch the action to MAIL_CONFIG and finish in
			// OnSaveConfigurationForEmailBackCompleted.
			case "send_back_configuration":
				PlayGenericButtonSound(false);
				if(ProfileUtility.IsDealerLoggedIn()) {
					theParams = new SaveConfigurationParams(null, null, null, SaveConfigurationParams.SAVE_ACTION.GARAGE);
					theParams.SkipLocalGarage = true;
					theParams.OnCompleted = new SaveConfigurationParams.OnCompletedCallback(OnSaveConfigurationForEmailBackCompleted);
				}
				else if(ProfileUtility.IsUserLoggedIn()) {
					theParams = new SaveConfigurationParams(null, new AppStateVO(ApplicationState.MyGarage, ApplicationSubState.Default), null, SaveConfigurationParams.SAVE_ACTION.GARAGE);
					theParams.OnCompleted = new SaveConfigurationParams.OnCompletedCallback(OnSaveConfigurationForEmailBackCompleted);
				}
				
				if(theParams != null) {
					theParams.SaveAction = SaveConfigurationParams.SAVE_ACTION.MAIL_CONFIG;
				}
				
				SendNotification("ConfigRequestSave", theParams);
				break;
			// Same save variants as send-back, but completion only asks for the email
			// configuration popup.
			case "email_configuration":
				PlayGenericButtonSound(false);
				if(ProfileUtility.IsDealerLoggedIn()) {
					theParams = new SaveConfigurationParams(null, null, null, SaveConfigurationParams.SAVE_ACTION.GARAGE);
					theParams.SkipLocalGarage = true;
					theParams.OnCompleted = new SaveConfigurationParams.OnCompletedCallback(OnSaveConfigurationForEmailCompleted);
				}
				else if(ProfileUtility.IsUserLoggedIn()) {
					theParams = new SaveConfigurationParams(null, new AppStateVO(ApplicationState.MyGarage, ApplicationSubState.Default), null, SaveConfigurationParams.SAVE_ACTION.GARAGE);
					theParams.OnCompleted = new SaveConfigurationParams.OnCompletedCallback(OnSaveConfigurationForEmailCompleted);
				}
				
				if(theParams != null) {
					theParams.SaveAction = SaveConfigurationParams.SAVE_ACTION.MAIL_CONFIG;
				}
				
				SendNotification("ConfigRequestSave", theParams);
				break;
			// Same save variants with the TRANSFER_CODE action; completion asks for the transfer
			// code popup.
			case "generate_transfer_code":
				PlayGenericButtonSound(false);
				if(ProfileUtility.IsDealerLoggedIn()) {
					theParams = new SaveConfigurationParams(null, null, null, SaveConfigurationParams.SAVE_ACTION.GARAGE);
					theParams.SkipLocalGarage = true;
					theParams.OnCompleted = new SaveConfigurationParams.OnCompletedCallback(OnSaveConfigurationForTransferCodeCompleted);
				}
				else if(ProfileUtility.IsUserLoggedIn()) {
					theParams = new SaveConfigurationParams(null, new AppStateVO(ApplicationState.MyGarage, ApplicationSubState.Default), null, SaveConfigurationParams.SAVE_ACTION.GARAGE);
					theParams.OnCompleted = new SaveConfigurationParams.OnCompletedCallback(OnSaveConfigurationForTransferCodeCompleted);
				}
				
				if(theParams != null) {
					theParams.SaveAction = SaveConfigurationParams.SAVE_ACTION.TRANSFER_CODE;
				}
				
				SendNotification("ConfigRequestSave", theParams);
				break;
			// Leaves at once when the current configuration is unchanged; otherwise asks for
			// confirmation, and OnConfigurationChangedMessageBoxResult leaves only on Yes.
			case "back":
				StopCTAButtonTimer();
				if(_priceListMenuCmp != null) {
					_priceListMenuCmp.CloseCurrentTutorial();
				}

				SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_BACK"));
				ConfiguratorProxy configProxy = Facade.RetrieveProxy("ConfiguratorProxy") as ConfiguratorProxy;
				if(configProxy == null) {
					return;
				}
				
				bool configChanged = true;

				
				configChanged = configProxy.CurrentConfig.IsChanged;
				
				if(!configChanged) {
					SendNotification("ReqApplicationStateChange", _backState);
				} else {
					LocalizationProxy localizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
					if(localizationProxy == null) {
						return;
					}

					MessageBoxParams theMessage = new MessageBoxParams();
					theMessage.Body = localizationProxy.GetText("CONFIGURATION_CHANGED");
					theMessage.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
					theMessage.ResizeByTextSize = true;
					theMessage.Callback = new MessageBoxBehavior.OnMessageBoxResultType(OnConfigurationChangedMessageBoxResult);
					theMessage.ButtonLabels = new Dictionary<uint, string>();
					theMessage.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES, localizationProxy.GetText("MESSAGE_BOX_CONTINUE"));
					theMessage.ButtonLabels.Add(MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_NO, localizationProxy.GetText("MESSAGE_BOX_CANCEL"));
					SendNotification("ShowMessageBox", theMessage);
				}
				break;
			// Braces give each price-list case its own scope, so both can declare
			// currentConfigurator. Opening refreshes the list from the current configuration,
			// slides it in, hides the editing UI and rotates the wheel back to slot 0.
			case "open_price_list": {
				if(_priceListMenuCmp != null) {
					_priceListMenuCmp.CloseCurrentTutorial();
				}

				ConfiguratorProxy currentConfigurator = Facade.RetrieveProxy("ConfiguratorProxy") as ConfiguratorProxy;
				if(currentConfigurator == null) {
					return;
				}

				if(_priceListMenuAnimator != null && currentConfigurator != null && currentConfigurator.CurrentConfig != null) {
					_priceListMenuCmp.Open(true);
					_priceListMenuCmp.Refresh(currentConfigurator.CurrentConfig);
					_priceListMenuAnimator.SetState(SlideAnimation.STATES.STATE_OPEN);
					HideUIForPriceListPanel(true);
					if(_EditWheel != null && _EditWheel.SelectedIndex > 0) {
						_EditWheel.ResetRotation();
					}

					SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_WHEEL_LIST"));
				}
				break; }
			// A longer select delay than the 15 used on activation, going by the earlier comment
			// about the camera selecting positions before the animation stops. Price labels are
			// refreshed because items may have been deleted while the list was open.
			case "close_price_list": {
				CameraMotionController camMotion = Camera.main.GetComponent<CameraMotionController>();
				if(camMotion) {
					camMotion.postponeSelect = 30;
				}
				if(_priceListMenuCmp != null) {
					_priceListMenuCmp.Open(false);
				}
			
				if(_priceListMenuAnimator != null) {
					_priceListMenuAnimator.SetState(SlideAnimation.STATES.STATE_CLOSED);
				}
				ConfiguratorProxy currentConfigurator = Facade.RetrieveProxy("ConfiguratorProxy") as ConfiguratorProxy;
				if(currentConfigurator != null && currentConfigurator.CurrentConfig != null) {
					UpdateConfigurationPriceUI(currentConfigurator.CurrentConfig);
				}

				HideUIForPriceListPanel(false);

				SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_BACK"));
				break; }
			}
		}
		
		/// <summary>
		/// Any missing proxy, configuration or undecodable body goes to the error path. Absent JSON
		/// keys become empty strings. The dealer name comes from the configuration, not from the
		/// response.
		/// </summary>
		private void OnDownloadDealerInfoCompleted(string data) {
			Debug.Log("Get dealer info successfull : \n" + data + "\n");
			ConfiguratorProxy configProxy = Facade.RetrieveProxy("ConfiguratorProxy") as ConfiguratorProxy;
			Hashtable recData = (Hashtable)MiniJSON.jsonDecode(data, false);
			if(configProxy == null || configProxy.CurrentConfig == null || recData == null) {
				OnDownloadDealerInfoError("Dealer info could not be read");
				return;
			}
			
			_dealerData = new ContactADealerBehavior.DEALER_DATA();
			
			string address = recData.ContainsKey("Address") ? (string)recData["Address"] : string.Empty;
			string zipCode = recData.ContainsKey("ZipCode") ? (string)recData["ZipCode"] : string.Empty;
			string city = recData.ContainsKey("City") ? (string)recData["City"] : string.Empty;
			
			_dealerData.Name = configProxy.CurrentConfig.DealerInfo.Name;
			_dealerData.PhoneNumber = recData.ContainsKey("Telephone") ? (string)recData["Telephone"] : string.Empty;
			// Address, then a newline, then zip and city separated by a space. Example: address A,
			// zip Z, city C gives "A\nZ C"; with all three keys missing the result is "\n ".
			_dealerData.Address = address + "\n" +
								  zipCode + " " + city;
			_dealerData.VicinityId = recData.ContainsKey("VicinityId") ? (string)recData["VicinityId"] : string.Empty;
			ApplicationProxy appProxy = (ApplicationProxy)Facade.RetrieveProxy("ApplicationProxy");
			// Notifications are sent from a coroutine started on the application proxy rather than
			// straight from the web callback.
			appProxy.StartCoroutine(DownloadDealerSuccess);
		}
		
		private void OnDownloadDealerInfoError(string error) {
			Debug.Log("Error in request to get dealer info\n" + error + "\n");
			ApplicationProxy appProxy = (ApplicationProxy)Facade.RetrieveProxy("ApplicationProxy");
			appProxy.StartCoroutine(DownloadDealerError);
		}
		
		/// <summary>
		/// Order matters: the loading indicator ends, the dealer data is sent, and only then does
		/// the state change to ContactYourDealer, so the view that opens already has its data.
		/// </summary>
		private IEnumerator DownloadDealerSuccess() {
			SendNotification("LoadingFinish", "GetDealerInfo");
			SendNotification("ContactYourDealerSetData", _dealerData);
			SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.Configurator, ApplicationSubState.ContactYourDealer));
			yield return null;
		}

		/// <summary>
		/// On failure the loading indicator is only ended; the error text is only logged.
		/// </summary>
		private IEnumerator DownloadDealerError() {
			SendNotification("LoadingFinish", "GetDealerInfo");
			yield return null;
		}
		
		/// <summary>
		/// No returns early, and only Yes leads to the login state. Unlike OnMessageBoxResult, no
		/// next state is set.
		/// </summary>
		private void OnContactDealerMessageBoxResult(string id, uint code) {
			if(code == MessageBoxBehavior.RESULT_NO) {
				return;
			}
			
			switch(code) {
			case MessageBoxBehavior.RESULT_YES:
					AppStateVO login = new AppStateVO(ApplicationState.Login, ApplicationSubState.Default);
					SendNotification("ReqApplicationStateChange", login);
				break;
			}
		}

		private void OnSaveConfigurationForTransferCodeCompleted() {
			SendNotification("GenerateTransferCodePopup");
		}
		
		private void OnSaveConfigurationForEmailCompleted() {
			SendNotification("ShowEmailConfigurationPopup");
		}

		/// <summary>
		/// Only dealers email the configuration back. Recipient name and email come from the
		/// current configuration's user info, and the locale from the current publication id. Both
		/// result callbacks end the "EmailConfiguration" loading key started here.
		/// </summary>
		private void OnSaveConfigurationForEmailBackCompleted() {
			if(ProfileUtility.IsDealerLoggedIn()) {
				LocalizationProxy localizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
				ConfiguratorProxy configProxy = Facade.RetrieveProxy("ConfiguratorProxy") as ConfiguratorProxy;
				WebApiProxy webServiceProxy = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;
				
				string firstName = configProxy.CurrentConfig.UserInfo.FirstName;
				string lastName = configProxy.CurrentConfig.UserInfo.LastName;
				string email = configProxy.CurrentConfig.UserInfo.EmailAddress;
				int configId = configProxy.CurrentConfig.Id;
				string locale = localizationProxy.GetLocaleByPubId(localizationProxy.CurrentPublicationID);
				
				SendNotification("LoadingStart", "EmailConfiguration");
				SendNotification("LoadingProgressInfo", new LoadingProgressVO(true, LoadingProgressVO.PROGRESS_TYPE.EMAIL_CONFIGURATION));
				Debug.Log("E-mail configuration " + configId + " back to " + email + "(" + firstName + " " + lastName + "/" + locale + ")");
				webServiceProxy.EmailConfiguration(firstName, lastName, email, configId, locale, OnEmailConfigurationCompleted, OnEmailConfigurationError);
			}
		}
		
		/// <summary>
		/// On Yes, login is requested with the configurator Default state as next state, so a
		/// successful login returns to this screen.
		/// </summary>
		private void OnMessageBoxResult(string id, uint code) {
			if(code == MessageBoxBehavior.RESULT_NO) {
				return;
			}
			
			switch(code) {
			case MessageBoxBehavior.RESULT_YES:
				AppStateVO login = new AppStateVO(ApplicationState.Login, ApplicationSubState.Default);
				login.NextState = new AppStateVO(ApplicationState.Configurator, ApplicationSubState.Default);
				SendNotification("ReqApplicationStateChange", login);
				break;
			}
		}

		/// <summary>
		/// Hides or shows only the editing panel of the saved mode, wheel or list, plus the done
		/// button, details panel and mode toggle. The back button and the call-to-action group are
		/// left as they are.
		/// </summary>
		private void HideUIForPriceListPanel(bool hide) {
			UserProfileProxy userProfileProxy = Facade.RetrieveProxy("UserProfileProxy") as UserProfileProxy;
			if(userProfileProxy == null) {
				return;
			}
			
			bool isListMode = userProfileProxy.UserSettings.EditMode == UserSettingsVO.EDIT_MODE.EDIT_MODE_LIST;

			if(_editWheelAnimator != null && !isListMode) {
				_editWheelAnimator.SetState(hide ? SlideAnimation.STATES.STATE_CLOSED : SlideAnimation.STATES.STATE_OPEN, false);
			}
			if(_overviewMenuAnimator != null && isListMode) {
				_overviewMenuAnimator.SetState(hide ? SlideAnimation.STATES.STATE_CLOSED : SlideAnimation.STATES.STATE_OPEN, false);
			}
			if(_doneButtonSlideAnimator != null) {
				_doneButtonSlideAnimator.SetState(hide ? SlideAnimation.STATES.STATE_CLOSED : SlideAnimation.STATES.STATE_OPEN, false);
			}
			if(_detailsSlideAnimator != null) {
				_detailsSlideAnimator.SetState(hide ? SlideAnimation.STATES.STATE_CLOSED : SlideAnimation.STATES.STATE_OPEN, false);
			}
			if(_editToggleButtonAnimator != null) {
				_editToggleButtonAnimator.SetState(hide ? SlideAnimation.STATES.STATE_CLOSED : SlideAnimation.STATES.STATE_OPEN, false);
			}
		}
		
		/// <summary>
		/// State 1 is list mode and 0 is wheel mode. Each swaps the panels, saves the choice to
		/// user settings, hides the colour bar and records a tracking event. Any other state only
		/// moves the tutorial on and plays the sound.
		/// </summary>
		protected void OnEditModeToggled(uint state) {
			UserProfileProxy userProfileProxy = Facade.RetrieveProxy("UserProfileProxy") as UserProfileProxy;

			if(_priceListMenuCmp != null) {
				_priceListMenuCmp.CloseCurrentTutorial();
				_priceListMenuCmp.AdvanceNextTutorial(state==1, _isButtonGroupOpen);
			}

			SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_WHEEL_LIST"));
			
			switch(state) {
			case 1://List Mode
				if(_editWheelAnimator != null) {
					_editWheelAnimator.SetState(SlideAnimation.STATES.STATE_CLOSED, false);
				}
				if(_overviewMenuAnimator != null) {
					_overviewMenuAnimator.SetState(SlideAnimation.STATES.STATE_OPEN, false);
				}
				
				if(userProfileProxy != null) {
					userProfileProxy.UserSettings.EditMode = UserSettingsVO.EDIT_MODE.EDIT_MODE_LIST;
					userProfileProxy.SaveSettings();
				}
				OnShowColorOptions(false);
				TrackerUtil.TrackEvent(TrackerUtil.CAT_USER, TrackerUtil.ACTION_CONFIGURATOR_LIST_MODE);
				break;
			case 0://Wheel Mode
				if(_editWheelAnimator != null) {
					_editWheelAnimator.SetState(SlideAnimation.STATES.STATE_OPEN, false);
				}
				if(_overviewMenuAnimator != null) {
					_overviewMenuAnimator.SetState(SlideAnimation.STATES.STATE_CLOSED, false);
				}
				
				if(userProfileProxy != null) {
					userProfileProxy.UserSettings.EditMode = UserSettingsVO.EDIT_MODE.EDIT_MODE_WHEEL;
					userProfileProxy.SaveSettings();
				}
				OnShowColorOptions(false);
				TrackerUtil.TrackEvent(TrackerUtil.CAT_USER, TrackerUtil.ACTION_CONFIGURATOR_WHEEL_MODE);
				break;
			}
		}
		
		/// <summary>
		/// Does nothing unless the wheel, list, price list and configuration parts are all present.
		/// Categories of non-default parts are localised from their lower-cased names and compared
		/// with the wheel slot titles. Example: a part in category "Seats" looks up key "seats",
		/// and the slot built from a "seats" tree key matches.
		/// </summary>
		private void HandleConfigChanged(ModelConfigVO aConfig) {
			List<string> editedCategories = new List<string>();
			
			if(_EditWheel != null && _overviewMenuCmp != null && aConfig != null && aConfig.Parts != null && _priceListMenuCmp != null) {
				LocalizationProxy localizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
				foreach(PartVO part in aConfig.Parts) {
					if(!part.DefaultPart) {
						string category = localizationProxy.GetText(part.PartCategory.ToLower(), part.PartCategory.ToLower());
						if(!editedCategories.Contains(category)) {
							editedCategories.Add(category);
						}
					}
				}
				
				int idx = 0;
				foreach(EditWheelBehavior.Category item in _EditWheel.Categories) {
					bool edited = editedCategories.Contains(item.title);
					// With a colour panel, slot 1 is the colour slot. It counts as edited when a
					// model colour is set and differs from the default, whatever the parts
					// contain.
					if(idx == 1 && _EditWheel.HasColorPanel) {
						edited = aConfig.ModelColor != null && aConfig.ModelColor != aConfig.DefaultModelColor;
					}
					
					_EditWheel.SetCategoryEdited(idx, edited);
					_overviewMenuCmp.SetCategoryEdited(idx, edited);
					idx++;
				}
				
				if(_EditWheel.HasColorPanel && aConfig.ModelData != null && aConfig.ModelData.ColorDetails != null) {
			        // The current colour is the model colour if set, else the default. The bar
			        // selects the index of the matching colour entry; the last match wins, and
			        // with no match the selection is left unchanged.
			        string curKey = aConfig.DefaultModelColor;
			        if(aConfig.ModelColor != null) {
				        curKey = aConfig.ModelColor;
			        }
			
			        idx = 0;
			        foreach(ModelColorDetailsVO model in aConfig.ModelData.ColorDetails) {
				        if(model.Key == curKey) {
					        _colorSelectBar.Selected = idx;
				        }
				        idx++;
			        }
				}

				UpdateConfigurationPriceUI(aConfig);
				_priceListMenuCmp.Refresh(aConfig);
			}
		}
		
		/// <summary>
		/// Writes the configuration's formatted price and accessory count into the details labels;
		/// either label may be missing.
		/// </summary>
		private void UpdateConfigurationPriceUI(ModelConfigVO config) {
			if(_priceLabel != null) {
				_priceLabel.text = config.GetPrice();
			}
			if(_accCountLabel != null) {
				_accCountLabel.text = config.GetAccessoryCount().ToString();
			}
		}
		
		#region EDITWHEEL CALLBACKS
		/// <summary>
		/// A tap in the list both moves to the category and confirms it. The rotate sound is
		/// suppressed so that only the select sound from OnCategorySelected plays.
		/// </summary>
		protected void OnBasicMenuCategorySelected(List<string> aPartTypes, int index) {
			_playCategoryChangeSound = false;
			OnCategoryChange(aPartTypes, index);
			OnCategorySelected(aPartTypes, index);
		}
		
		/// <summary>
		/// Taps are ignored on the select slot and, with a colour panel, on the colour slot.
		/// Otherwise the part renderer under the tap decides which part type is selected.
		/// </summary>
		protected void OnScreenSelect(Vector2 position) {
			if(_EditWheel.SelectedIndex == 0) {
				return;
			} else if(_EditWheel.HasColorPanel && _EditWheel.SelectedIndex == 1) {
				return;
			}
			
			ModelLoaderProxy modelLoaderProxy = (ModelLoaderProxy)Facade.RetrieveProxy("ModelLoaderProxy");
			List<ModelLoaderProxy.PART_RENDERER> renderers = modelLoaderProxy.PartRenderers;
			if(renderers == null) {
				return;
			}
			
			//Border of pixels to touch offset
			float touchPixelBorder = Screen.width / 50.0f;
			// The screen-space border equals one fiftieth of the screen width. Example: at 1920
			// pixels wide each hit box is widened by 38.4 pixels on every side.
			string sPartType = null;
			// Renderers whose nearest projected depth is 1000 or more can never be chosen, since
			// only a smaller distance replaces the best match.
			float minDistantance = 1000f;
			//Look through all renders to find the closest one
			foreach(ModelLoaderProxy.PART_RENDERER renderer in renderers) {
				// The hit box is the screen rectangle spanned by the projected minimum and maximum
				// corners of the renderer's world bounds, widened by the border. Among the boxes
				// containing the tap, the one with the smaller projected depth wins.
				if(renderer != null && renderer.renderer != null) {
					Vector3 posScreenMin = Camera.main.WorldToScreenPoint(renderer.renderer.bounds.min);
					Vector3 posScreenMax = Camera.main.WorldToScreenPoint(renderer.renderer.bounds.max);
					float left = System.Math.Min(posScreenMin.x, posScreenMax.x) - touchPixelBorder;
					float right = System.Math.Max(posScreenMin.x, posScreenMax.x) + touchPixelBorder;
					float bottom = System.Math.Min(posScreenMin.y, posScreenMax.y) - touchPixelBorder;
					float top = System.Math.Max(posScreenMin.y, posScreenMax.y) + touchPixelBorder;
					float distance = System.Math.Min(posScreenMin.z, posScreenMax.z);
					if((position.x >= left && position.x <= right)
					   && (position.y >= bottom && position.y <= top) && distance < minDistantance) {
						minDistantance = distance;
						sPartType = renderer.partType;
					}
				}
			}

			if(sPartType == null) {
				//Nothing to do
				return;
			}

			SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_WHEEL_SELECT"));
			// Sends the part types of the current wheel slot together with the part type that was
			// hit.
			SendNotification("EditWheelCategorySelected", new PartTypesParam(_currentPartTypes, sPartType));
		}

		/// <summary>
		/// Any camera rotation or zoom collapses the call-to-action group and cancels the pending
		/// automatic close.
		/// </summary>
		protected void OnCameraRotate() {
			SetCTAButtonsState(false);
			StopCTAButtonTimer();
		}

		protected void OnCameraZoom() {
			SetCTAButtonsState(false);
			StopCTAButtonTimer();
		}
		
		/// <summary>
		/// The part animation shows only past the select slot, and past the colour slot too when
		/// there is one. Example: with a colour panel, index 1 hides it and index 2 shows it;
		/// without one, index 1 shows it. It is re-shown when visibility changes or on index 0;
		/// otherwise only its rotation stops.
		/// </summary>
		protected void OnCategoryChange(List<string> aPartTypes, int index) {
			if(_editWheelAnimation != null) {
				bool showWheel = (!_EditWheel.HasColorPanel && index > 0) || (_EditWheel.HasColorPanel && index > 1);
				if(showWheel != _editWheelAnimation.Shown || index == 0) {
					_editWheelAnimation.Show(showWheel);
				} else {
					_editWheelAnimation.StopRotation();
				}
			}

			if(_EditWheel != null) {
				_EditWheel.ResetIdleAnimation();
			}

			if(_priceListMenuCmp != null && index != 0) {
				_priceListMenuCmp.CloseCurrentTutorial();
				_priceListMenuCmp.AdvanceNextTutorial(false, _isButtonGroupOpen);
			}
			
			// Cleared on the select slot, so OnScreenSelect, which also returns early there, has
			// no part types to send.
			_currentPartTypes = index == 0 ? null : aPartTypes;
			
			if(_playCategoryChangeSound) {
				SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_WHEEL_ROTATE"));
			}
			// Re-arms the sound after each change, so a suppression set by the callers covers
			// exactly one call.
			_playCategoryChangeSound = true;
			SendNotification("EditWheelCategoryChange", new PartTypesParam(aPartTypes));
		}
		
		protected void OnCategorySelected(List<string> aPartTypes, int index) {
			if(_priceListMenuCmp != null) {
				_priceListMenuCmp.CloseCurrentTutorial();
			}

			SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_WHEEL_SELECT"));
			SendNotification("EditWheelCategorySelected", new PartTypesParam(aPartTypes));
		}
		
		/// <summary>
		/// Camera input is ignored while the wheel is in any state other than IDLE, so dragging the
		/// wheel does not also move the camera.
		/// </summary>
		protected void OnStateChange(EditWheelBehavior.STATE aState) {
			SendNotification("CameraIgnoreInput", !(aState == EditWheelBehavior.STATE.IDLE));
		}

		/// <summary>
		/// In list mode the bar is told it opens from the list side. The list panel's width is
		/// passed as the offset either way. Example: a list panel 400 units wide gives offset 400.
		/// </summary>
		protected void OnShowColorOptions(bool show) {
			if(_colorSelectBar != null) {
				bool fromPriceList = false;
				UserProfileProxy userProfileProxy = Facade.RetrieveProxy("UserProfileProxy") as UserProfileProxy;
				if(userProfileProxy != null) {
					fromPriceList = userProfileProxy.UserSettings.EditMode == UserSettingsVO.EDIT_MODE.EDIT_MODE_LIST;
				}
				float offset = 0f;
				if(_overviewMenuCmp != null) {
					offset = ((RectTransform)_overviewMenuCmp.gameObject.transform).rect.width;
				}
				
				_colorSelectBar.Show(show, fromPriceList, offset);
			}
		}
		
		protected void OnColorCategoryChanged() {
			SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_WHEEL_ROTATE"));
		}

		protected void OnBasicMenuColorCategoryChanged() {
			SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_WHEEL_SELECT"));
		}
		#endregion EDITWHEEL CALLBACKS
		
		#region COLOR SELECT BAR CALLBACK
		/// <summary>
		/// Only requests the colour change. The resulting ConfigChanged notification makes
		/// HandleConfigChanged sync the bar's selection and slot 1's edited flag.
		/// </summary>
		protected void OnColorChanged(string colorKey) {
			if(_priceListMenuCmp != null) {
				_priceListMenuCmp.CloseCurrentTutorial();
			}

			SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_COLOR_CHANGED"));
			SendNotification("ConfigRequestBikeColorChange", new ColorChangeParams(colorKey));
		}
		#endregion COLOR SELECT BAR CALLBACK
		
		#region PRICE LIST BUTTONS
		/// <summary>
		/// For a part with more than one colour, the selected colour variation's part code is used
		/// instead of the base id. Example: two colours with the second selected uses
		/// Colors[1].VariationPartCode.
		/// </summary>
		protected void OnPartItemClicked(PartVO aPart) {
			string partId = aPart.ID;
			if(aPart.Colors != null && aPart.Colors.Count > 1) {
				int idx = aPart.GetSelectedColorIndex();
				partId = aPart.Colors[idx].VariationPartCode;
			}
			
			HandleAccessoryClick(partId);
		}

		/// <summary>
		/// With the accessory data present, the web view is opened for the part and the state
		/// changes to the accessories gallery. Otherwise the id is remembered and the feed is
		/// loaded. When called back with hasDownloaded set and still no data, nothing more happens.
		/// </summary>
		protected void HandleAccessoryClick(string partId, bool hasDownloaded = false) {
			ProductDataProxy productProxy = Facade.RetrieveProxy("ProductDataProxy") as ProductDataProxy;
			if(productProxy.hasDownloadedAccessoryData) {
				WebViewParams parameters = new WebViewParams();
				Hashtable data = new Hashtable();
				data.Add("partId", partId);
				parameters.Data = data;
				SendNotification("ShowWebView", parameters);
				SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.AccessoriesGallery, ApplicationSubState.Default));
			} else if(!hasDownloaded) {
				_selectedAccessoryId = partId;
				productProxy.LoadFeedData(FeedTypes.ACCESSORIES, partId);
			}
		}

		/// <summary>
		/// Only requests the removal; the configuration change that follows refreshes the labels
		/// and the price list through HandleConfigChanged.
		/// </summary>
		protected void OnDeletePriceListItem(PartVO partVo) {
			PlayGenericButtonSound(true);
			SendNotification("ConfigRequestRemovePart", partVo);
		}
		private void OnSelectionChanged(string aId) {
			SendNotification("PlaySound", new SoundPlayParams("CONFIGURATOR_WHEEL_LIST"));
		}

		#endregion PRICE LIST BUTTONS

		private void HandleUserTypeChanged() {
			
		}
		
		/// <summary>
		/// Dealers get email or send-back, save-to-garage and transfer-code ids on the three
		/// buttons, so in that mode two buttons share the save_to_garage id. Other users get the
		/// regular set, with contact_your_dealer replacing contact_dealer when the configuration
		/// belongs to a dealer.
		/// </summary>
		private void UpdateCTAButtonsByUserType() {
			LocalizationProxy localizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			WebApiProxy webService = Facade.RetrieveProxy("WebApiProxy") as WebApiProxy;
			ConfiguratorProxy configuratorProxy = Facade.RetrieveProxy("ConfiguratorProxy") as ConfiguratorProxy;
			
			if(localizationProxy == null || webService == null || configuratorProxy == null) {
				return;
			}
			
			bool justSending = false;

			if(webService.UserType == WebApiProxy.USER_TYPE.TYPE_DEALER) {
				if(_contactDealerButton != null) {
					string label = localizationProxy.GetText("IN_STORE_CTA_BUTTONS_EMAIL_CONFIGURATION");
					string id = "email_configuration";

					// Send-back applies to a configuration that belongs to a user. Its label is a
					// format string that receives the user's first and last name in capitals.
					if(configuratorProxy.CurrentConfig.IsUserConfig && !justSending) {
						label = localizationProxy.GetText("IN_STORE_CTA_BUTTONS_SEND_BACK");
						
						// Null or empty names become empty strings so ToUpper cannot fail.
						// Example: first name "first" and no last name format as "FIRST" and "".
						string firstName = string.IsNullOrEmpty(configuratorProxy.CurrentConfig.UserInfo.FirstName) ? string.Empty : configuratorProxy.CurrentConfig.UserInfo.FirstName;
						string lastName = string.IsNullOrEmpty(configuratorProxy.CurrentConfig.UserInfo.LastName) ? string.Empty : configuratorProxy.CurrentConfig.UserInfo.LastName;
						label = string.Format(label, firstName.ToUpper(), lastName.ToUpper());
						id = "send_back_configuration";
					}

					_contactDealerButton.SetData(new Hashtable() { 
						{ "id", id },
						{ "label", label }
					});
					_contactDealerButton.gameObject.transform.parent.gameObject.SetActive(true);

					Transform TempTransform = _contactDealerButton.transform.parent.gameObject.transform.Find("Icon");
					if(TempTransform != null) {
						Image iconImage = TempTransform.gameObject.GetComponent<Image>();
						if(iconImage != null) {
							iconImage.sprite = Resources.Load<Sprite>("UI/Configurator/contactADealerButton");
						}
					}
				}
				
				if(_shareMyBikeButton != null) {
					_shareMyBikeButton.SetData(new Hashtable() { 
						{ "id", "save_to_garage" },
						{ "label", localizationProxy.GetText("AFTER_CONFIGURATOR_SAVE_TO_GARAGE") }
					});

					Transform TempTransform = _shareMyBikeButton.transform.parent.gameObject.transform.Find("Icon");
					if(TempTransform != null) {
						Image iconImage = TempTransform.gameObject.GetComponent<Image>();
						if(iconImage != null) {
							iconImage.sprite = Resources.Load<Sprite>("UI/Configurator/saveToMyGarageButton");
						}
					}
				}
				
				if(_saveToGarageButton != null) {
					_saveToGarageButton.SetData(new Hashtable() { 
						{ "id", "generate_transfer_code" },
						{ "label", localizationProxy.GetText("IN_STORE_CTA_BUTTONS_GENERATE_TRANSFER_CODE") }
					});

					Transform TempTransform = _saveToGarageButton.transform.parent.gameObject.transform.Find("Icon");
					if(TempTransform != null) {
						Image iconImage = TempTransform.gameObject.GetComponent<Image>();
						if(iconImage != null) {
							iconImage.sprite = Resources.Load<Sprite>("UI/Configurator/generateTransferCode");
						}
					}
				}
			} else {
				if(_contactDealerButton != null) {
					if(!configuratorProxy.CurrentConfig.IsDealerConfig) {
						_contactDealerButton.SetData(new Hashtable() { 
							{ "id", "contact_dealer" },
							{ "label", localizationProxy.GetText("AFTER_CONFIGURATOR_FIND_DEALER") }
						});
					} else {
						_contactDealerButton.SetData(new Hashtable() { 
							{ "id", "contact_your_dealer" },
							{ "label", localizationProxy.GetText("IN_STORE_CTA_BUTTONS_CONTACT_YOUR_DEALER") }
						});
					}

					Transform TempTransform = _contactDealerButton.transform.parent.gameObject.transform.Find("Icon");
					if(TempTransform != null) {
						Image iconImage = TempTransform.gameObject.GetComponent<Image>();
						if(iconImage != null) {
							iconImage.sprite = Resources.Load<Sprite>("UI/Configurator/contactADealerButton");
						}
					}
				}
				
				if(_shareMyBikeButton != null) {
					_shareMyBikeButton.SetData(new Hashtable() { 
						{ "id", "share_my_bike" },
						{ "label", localizationProxy.GetText("AFTER_CONFIGURATOR_SHARE") }
					});

					Transform TempTransform = _shareMyBikeButton.transform.parent.gameObject.transform.Find("Icon");
					if(TempTransform != null) {
						Image iconImage = TempTransform.gameObject.GetComponent<Image>();
						if(iconImage != null) {
							iconImage.sprite = Resources.Load<Sprite>("UI/Configurator/shareMyBikeButton_iOS");
						}
					}
				}
				
				//Restore the save button
				_saveToGarageButton.gameObject.transform.parent.gameObject.SetActive(true);
				// Resets the save button to its regular id, label and icon, replacing the
				// transfer-code setup it gets in dealer mode.
				if(_saveToGarageButton != null) {
					_saveToGarageButton.SetData(new Hashtable() { 
						{ "id", "save_to_garage" },
						{ "label", localizationProxy.GetText("AFTER_CONFIGURATOR_SAVE_TO_GARAGE") }
					});

					Transform TempTransform = _saveToGarageButton.transform.parent.gameObject.transform.Find("Icon");
					if(TempTransform != null) {
						Image iconImage = TempTransform.gameObject.GetComponent<Image>();
						if(iconImage != null) {
							iconImage.sprite = Resources.Load<Sprite>("UI/Configurator/saveToMyGarageButton");
						}
					}
				}
			}
		}
		
		/// <summary>
		/// A decoded body counts as success only with a "request" value that converts to 200.
		/// Example: a decoded 200.0 passes, while 500 or a missing key goes to the error path with
		/// the body's "message" text, or an empty string.
		/// </summary>
		private void OnEmailConfigurationCompleted(string data) {
			Debug.Log("Email configuration request completed : \n" + data + "\n");
			Hashtable recData = (Hashtable)MiniJSON.jsonDecode(data, false);
			if(recData != null) {
				bool success = false;
				if(recData.ContainsKey("request")) {
					// Convert.ToInt32 accepts whatever numeric or string type the decoder produced
					// for the value.
					int code = System.Convert.ToInt32(recData["request"]);
					success = code == 200;
				}
				else {
					success = false;
				}
				
				if(!success) {
					string msg = recData.ContainsKey("message") ? (string)recData["message"] : string.Empty;
					OnEmailConfigurationError(msg);
					return;
				}
			}
			
			ApplicationProxy appProxy = (ApplicationProxy)Facade.RetrieveProxy("ApplicationProxy");
			appProxy.StartCoroutine(EmailConfigurationSuccess);
		}
		
		/// <summary>
		/// The error text is only logged; the user sees the generic localised error box from the
		/// coroutine.
		/// </summary>
		private void OnEmailConfigurationError(string error) {
			Debug.Log("Error in request to email configuration\n" + error + "\n");
			ApplicationProxy appProxy = (ApplicationProxy)Facade.RetrieveProxy("ApplicationProxy");
			appProxy.StartCoroutine(EmailConfigurationError);
		}
		
		/// <summary>
		/// Ends the "EmailConfiguration" loading indicator first, then shows an OK-only success box
		/// with no callback.
		/// </summary>
		private IEnumerator EmailConfigurationSuccess() {
			SendNotification("LoadingFinish", "EmailConfiguration");
			LocalizationProxy localizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			if(localizationProxy == null) {
				yield return null;
			}
			
			MessageBoxParams theParams = new MessageBoxParams();
			theParams.Body = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_SUCCESS");
			theParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
			theParams.ResizeByTextSize = true;
			theParams.Callback = null;
			SendNotification("ShowMessageBox", theParams);
			yield return null;
		}
		
		/// <summary>
		/// Ends the same loading key as the success path, then shows the localised error box with
		/// no callback.
		/// </summary>
		private IEnumerator EmailConfigurationError() {
			SendNotification("LoadingFinish", "EmailConfiguration");
			LocalizationProxy localizationProxy = Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy;
			if(localizationProxy == null) {
				yield return null;
			}
			
			MessageBoxParams theParams = new MessageBoxParams();
			theParams.Body = localizationProxy.GetText("IN_STORE_EMAIL_CONFIGURATION_ERROR");
			theParams.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
			theParams.ResizeByTextSize = true;
			theParams.Callback = null;
			SendNotification("ShowMessageBox", theParams);
			yield return null;
		}
		
	}
}
