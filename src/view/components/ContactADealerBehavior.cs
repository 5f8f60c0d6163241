/*
 * Runs a contact-a-dealer form built from a bike configuration dropdown, a dealer dropdown, a
 * radio group of contact actions, per-action input fields and a submit button. SetUIData is meant
 * to run first: it applies labels and themes from a Hashtable and stores the per-action texts that
 * OnActionSelectionChanged and GetData use later. PopulateConfigs fills the configuration list
 * directly, while Update polls the OnAskForDealerData delegate every frame until a non-pending
 * result arrives and then passes it to PopulateDealers. Each selection handler reports a string id
 * through OnClick and then calls UpdateButtons. GetData reads the current selections back by index
 * into _configData and _dealerData, so dropdown item order and stored data order must stay
 * aligned.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using alsanex.ralleria.model.vo;
using alsanex.ralleria.controller;

using alsanex.ralleria.view.components;
using alsanex.ralleria.view.components.ui_themers;
using alsanex.ralleria.view.components.ui;

/// <summary>
/// Behaviour for the new "Contact a dealer" view.
/// </summary>
namespace alsanex.ralleria.view.components
{
	/// <summary>
	/// Public widget and delegate fields are assigned from outside; nearly every method checks the
	/// widget references for null and skips that widget, but OnActionSelectionChanged uses the
	/// custom info widgets directly and needs them all assigned.
	/// </summary>
	internal class ContactADealerBehavior: MonoBehaviour
	{
        /// <summary>
        /// Result written by OnAskForDealerData; Update keeps polling while it is RESULT_PENDING,
        /// which is fixed at 0, and treats each of the other four values as final.
        /// </summary>
        public enum DEALER_RESULT
        {
            RESULT_PENDING = 0,
            RESULT_OK,
            RESULT_ERROR,
            RESULT_NO_GPS,
            RESULT_NO_LOCATION
        };
        /// <summary>
        /// One selectable configuration; PopulateConfigs copies its Name, Code, ScreenshotFilePath
        /// and LogoFilePath into four parallel lists in list order, so a dropdown index equals the
        /// entry's position in _configData.
        /// </summary>
        public class BIKE_CONFIG_DATA
        {
            public int ConfigIndex;
            public int Id;
            public string Name;
            public string Code;
            public string ScreenshotFilePath;
            public string LogoFilePath;

            public BIKE_CONFIG_DATA(int configIndex, int aId, string name, string code, string screenShotFilePath, string logoFilePath)
            {
                ConfigIndex = configIndex;
                Id = aId;
                Name = name;
                Code = code;
                ScreenshotFilePath = screenShotFilePath;
                LogoFilePath = logoFilePath;
            }
        };
        /// <summary>
        /// One dealer row; Distance feeds the "0.0 KM" texts and VicinityId is the key
        /// PopulateDealers matches on when picking a preselected dealer.
        /// </summary>
        public class DEALER_DATA
        {
            public int DealerIndex;
            public string VicinityId;
            public string Name;
            public string Address;
            public string City;
            public float Distance;
            public string PhoneNumber;

            public DEALER_DATA(int index, string vicinityId, string name, string address, string city, float distance)
            {
                DealerIndex = index;
                VicinityId = vicinityId;
                Name = name;
                Address = address;
                City = city;
                Distance = distance;
                // PhoneNumber is not a constructor parameter, so it starts empty and only a later
                // assignment fills it.
                PhoneNumber = string.Empty;
            }

            /// <summary>
            /// Placeholder dealer: DealerIndex -1, empty texts and zero distance.
            /// </summary>
            public DEALER_DATA()
            {
                DealerIndex = -1;
                VicinityId = string.Empty;
                Name = string.Empty;
                Address = string.Empty;
                City = string.Empty;
                Distance = 0;
                PhoneNumber = string.Empty;
            }
        };

        /// <summary>
        /// Order matters: GetData turns radio index i into (CONTACT_ACTION)(i + 1), so ACTION_NONE
        /// must stay at 0 and the rest must follow the radio order of call, quotation and test
        /// ride.
        /// </summary>
        public enum CONTACT_ACTION
        {
            ACTION_NONE,
            ACTION_CALL_ME,
            ACTION_REQUEST_QUOTATION,
            ACTION_TEST_RIDE,
        };
        /// <summary>
        /// Cap on dealers converted into dropdown items by PopulateDealers; a selected, map or
        /// last-used dealer may still be inserted above them, giving one more item.
        /// </summary>
        public const int MAX_RECENT_DEALERS = 5;

        // References to Unity objects
        public SmallIconButtonBehavior CloseButton                          = null;
        public Text Title                                                   = null;
        public DropDownListBehavior ConfigurationList                       = null;
        public Text ConfigurationListLabel                                  = null;
        public DropDownListBehavior DealerList                              = null;
        public Text DealerListLabel                                         = null;
        public RadioButtonGroupBehavior ActionRadioGroup                    = null;
        public BigIconButtonBehavior SubmitButton                           = null;
        public Text CustomInfoLabel                                         = null;
        public InputField CustomInfoPhoneNo                                 = null;
        public InputField CustomInfoQuotation                               = null;
        public ui.DateInput CustomInfoDate                                  = null;

        // Delegates for events
        public OnMenuButtonClickType OnClick                                = null;
        /// <summary>
        /// Polled by Update every frame while _waitForDealerData is true; it must set result to
        /// RESULT_PENDING until data is ready, and fill dealerList whenever it reports anything
        /// else.
        /// </summary>
        public OnAskForDealerDataType OnAskForDealerData                    = null;
        /// <summary>
        /// Invoked by PopulateDealers whenever a non-empty vicinity id was passed in.
        /// </summary>
        public OnResetMapDealerDataType OnResetMapDealerData                = null;
        /// <summary>
        /// Supplies the e-mail that OnActionSelectionChanged formats into the quotation and
        /// test-ride texts; when unset an empty string is used.
        /// </summary>
        public OnAskUserEmailType OnAskUserEmail                            = null;

        // Configurations data
        public const int ACTION_CALL                                        = 0;
        public const int ACTION_QUOTATION                                   = 1;
        public const int ACTION_TEST_RIDE                                   = 2;
        /// <summary>
        /// Set by PopulateConfigs; GetData indexes it with ConfigurationList.Selected.
        /// </summary>
        public List<BIKE_CONFIG_DATA> _configData;
        /// <summary>
        /// Holds the very list passed to PopulateDealers, so the inserts done there also change the
        /// caller's list; entry i must match DealerList item i, because GetData indexes it with
        /// DealerList.Selected.
        /// </summary>
        public List<DEALER_DATA> _dealerData;
        public List<DEALER_DATA> _receivedDealerData;
        /// <summary>
        /// Starts true so polling begins on the first frame; Update clears it on the first
        /// non-pending result, and setting WaitForDealerData back to true makes Update poll again.
        /// </summary>
        private bool _waitForDealerData                                     = true;
        public bool WaitForDealerData
        {
            get {return _waitForDealerData; }
            set {_waitForDealerData = value;}
        }

        /// <summary>
        /// Info label templates indexed by action radio index, appended from "customInfo" in
        /// SetUIData; its Count also limits which radio indices OnActionSelectionChanged accepts.
        /// </summary>
        private ArrayList _customInfoList                                   = new ArrayList();
        /// <summary>
        /// Templates read by GetData at fixed positions 0 (call me), 1 (quotation) and 2 (test
        /// ride), each formatted with the entered value as {0}.
        /// </summary>
        private ArrayList _dealerActionMessages                             = new ArrayList();

        /// <summary>
        /// When the script gets started
        /// </summary>
        void Start()
        {
            if (CloseButton != null)
            {
                CloseButton.OnClick = OnButtonClickHandler;
            }
            if (ConfigurationList != null)
            {
                // Handlers are bound here, so selection events only reach this class once Start
                // has run.
                ConfigurationList.OnSelectionChanged = OnConfigurationSelected;
                // Expanding one list collapses the other, so at most one dropdown is open at a
                // time.
                ConfigurationList.OnExpand = OnConfigurationListExpand;
            }
            if (DealerList != null)
            {
                DealerList.OnSelectionChanged = OnDealerSelected;
                DealerList.OnExpand = OnDealerListExpand;
            }
            if (ActionRadioGroup != null)
            {
                ActionRadioGroup.OnSelectionChanged = OnActionSelectionChanged;
                // Starting with no action (-1) keeps GetData at ACTION_NONE and the submit button
                // disabled until the user picks one.
                ActionRadioGroup.Selected = -1;
            }
            if (SubmitButton != null)
            {
                SubmitButton.OnClick = OnButtonClickHandler;
            }
        }

        /// <summary>
        /// Most entries are nested Hashtables read through a "label" key; optional entries are
        /// checked with ContainsKey, but "actionButtons" is read unchecked when ActionRadioGroup is
        /// set and "submitButton" when SubmitButton is set, so those keys must be present then.
        /// </summary>
        public void SetUIData(Hashtable data)
        {
            // Init modals
            if (CloseButton != null)
            {
                // The close button is visible only when "closeButton" data is supplied; otherwise
                // it is hidden rather than left with stale data.
                if (data.ContainsKey("closeButton"))
                {
                    CloseButton.gameObject.SetActive(true);
                    CloseButton.SetData((Hashtable)data["closeButton"]);
                    CloseButton.ApplyTheme();
                }
                else
                {
                    CloseButton.gameObject.SetActive(false);
                }
            }

            // Init Title
            if (Title != null && data.ContainsKey("title"))
            {
                Title.text = (string)((Hashtable)data["title"])["label"];
            }

            // Init DropDowns
            if (ConfigurationList != null)
            {
                GameObject itemTemplate = null;
                GameObject background = null;
                GameObject collapsedDropdown = null;
                GameObject expanededDropdown = null;
                GameObject bottomSection = null;
                GameObject scrollbar = null;

                if (data.ContainsKey("defaultConfigurationSelectedText"))
                {
                    ConfigurationList.PlaceholderText = (string)((Hashtable)data["defaultConfigurationSelectedText"])["label"];
                }
                
                // Fills the six ref locals; each element returned is themed only if it carries a
                // SpriteThemer, and null ones are skipped.
                ConfigurationList.GetThemeableElements(ref itemTemplate, ref background,
                    ref collapsedDropdown, ref expanededDropdown,
                    ref bottomSection, ref scrollbar);
                if (itemTemplate != null)
                {
                    SpriteThemer spriteThemer = itemTemplate.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                if (background != null)
                {
                    SpriteThemer spriteThemer = background.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                if (collapsedDropdown != null)
                {
                    SpriteThemer spriteThemer = collapsedDropdown.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                if (expanededDropdown != null)
                {
                    SpriteThemer spriteThemer = expanededDropdown.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                if (bottomSection != null)
                {
                    SpriteThemer spriteThemer = bottomSection.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                if (scrollbar != null)
                {
                    SpriteThemer spriteThemer = scrollbar.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
            }
            if (ConfigurationListLabel != null && data.ContainsKey("configurationListLabel"))
            {
                ConfigurationListLabel.text = (string)((Hashtable)data["configurationListLabel"])["label"];
            }

            if (DealerList != null)
            {
                GameObject itemTemplate = null;
                GameObject background = null;
                GameObject collapsedDropdown = null;
                GameObject expanededDropdown = null;
                GameObject bottomSection = null;
                GameObject scrollbar = null;

                if (data.ContainsKey("defaultDealerSelectedText"))
                {
                    DealerList.PlaceholderText = (string)((Hashtable)data["defaultDealerSelectedText"])["label"];
                }
                // The three texts are stored in fixed order left, right, no-GPS;
                // SetLastItemToGPSNotEnabled later toggles the last item's "LeftLabel" and "Label"
                // children.
                if (data.ContainsKey("dealerListFindDealerItem"))
                {
                    List<string> texts = new List<string>();
                    texts.Add((string)((Hashtable)data["dealerListFindDealerItem"])["leftLabel"]);
                    texts.Add((string)((Hashtable)data["dealerListFindDealerItem"])["rightLabel"]);
                    texts.Add((string)((Hashtable)data["dealerListFindDealerItem"])["noGPSlabel"]);
                    DealerList.LastItemTexts = texts;
                }
                // Same six-element theming as for the configuration list, applied to the dealer
                // list.
                DealerList.GetThemeableElements(ref itemTemplate, ref background,
                    ref collapsedDropdown, ref expanededDropdown,
                    ref bottomSection, ref scrollbar);
                if (itemTemplate != null)
                {
                    SpriteThemer spriteThemer = itemTemplate.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                if (background != null)
                {
                    SpriteThemer spriteThemer = background.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                if (collapsedDropdown != null)
                {
                    SpriteThemer spriteThemer = collapsedDropdown.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                if (expanededDropdown != null)
                {
                    SpriteThemer spriteThemer = expanededDropdown.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                if (bottomSection != null)
                {
                    SpriteThemer spriteThemer = bottomSection.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                if (scrollbar != null)
                {
                    SpriteThemer spriteThemer = scrollbar.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
            }
            if (DealerListLabel != null && data.ContainsKey("dealerListLabel"))
            {
                DealerListLabel.text = (string)((Hashtable)data["dealerListLabel"])["label"];
            }

            // Init radio buttons
            if (ActionRadioGroup != null)
            {
                // The labels ArrayList sets the radio buttons; its order must match ACTION_CALL,
                // ACTION_QUOTATION and ACTION_TEST_RIDE.
                ActionRadioGroup.SetLabels((ArrayList)((Hashtable)data["actionButtons"])["labels"]);
                ActionRadioGroup.ApplyTheme();

                if (((Hashtable)data["actionButtons"]).ContainsKey("customInfo"))
                {
                    ArrayList customInfoList = (ArrayList)((Hashtable)data["actionButtons"])["customInfo"];
                    // Each element is cast to string by the foreach, so a non-string entry throws
                    // InvalidCastException.
                    foreach (string s in customInfoList)
                    {
                        // Appends rather than replaces, so entries from an earlier call stay ahead
                        // of new ones.
                        _customInfoList.Add(s);
                    }
                }
                if (((Hashtable)data["actionButtons"]).ContainsKey("dealerMessageTexts"))
                {
                    ArrayList msgTexts = (ArrayList)((Hashtable)data["actionButtons"])["dealerMessageTexts"];
                    // Needs at least three entries for GetData to format every action.
                    foreach (string text in msgTexts)
                    {
                        _dealerActionMessages.Add(text);
                    }
                }
            }

            //Init main button
            if (SubmitButton != null)
            {
                // ApplyTheme runs after SetData, so the theme applies to the newly set button
                // state.
                SubmitButton.SetData((Hashtable)data["submitButton"]);
                SubmitButton.ApplyTheme();
            }

            // Theme custom info - phone
            if (CustomInfoPhoneNo != null)
            {
                Transform sprite = null;
                // The frame pieces are siblings of the input under its parent; Find with a plain
                // name looks only at direct children, and a missing piece is skipped.
                sprite = CustomInfoPhoneNo.gameObject.transform.parent.Find("Top");
                if (sprite != null)
                {
                    SpriteThemer spriteThemer = sprite.gameObject.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                sprite = CustomInfoPhoneNo.gameObject.transform.parent.Find("Middle");
                if (sprite != null)
                {
                    SpriteThemer spriteThemer = sprite.gameObject.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                sprite = CustomInfoPhoneNo.gameObject.transform.parent.Find("Bottom");
                if (sprite != null)
                {
                    SpriteThemer spriteThemer = sprite.gameObject.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
            }

            // Theme custom info - quotation
            if (CustomInfoQuotation != null)
            {
                Transform sprite = null;
                // Same Top, Middle and Bottom frame theming as for the phone input.
                sprite = CustomInfoQuotation.gameObject.transform.parent.Find("Top");
                if (sprite != null)
                {
                    SpriteThemer spriteThemer = sprite.gameObject.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                sprite = CustomInfoQuotation.gameObject.transform.parent.Find("Middle");
                if (sprite != null)
                {
                    SpriteThemer spriteThemer = sprite.gameObject.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                sprite = CustomInfoQuotation.gameObject.transform.parent.Find("Bottom");
                if (sprite != null)
                {
                    SpriteThemer spriteThemer = sprite.gameObject.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
            }

            // Theme custom info - date
            if (CustomInfoDate != null)
            {
                Transform sprite = null;
                // The date input's Day, Month and Year fields are its own direct children, not
                // siblings.
                sprite = CustomInfoDate.transform.Find("Day");
                if (sprite != null)
                {
                    SpriteThemer spriteThemer = sprite.gameObject.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                sprite = CustomInfoDate.transform.Find("Month");
                if (sprite != null)
                {
                    SpriteThemer spriteThemer = sprite.gameObject.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }
                sprite = CustomInfoDate.transform.Find("Year");
                if (sprite != null)
                {
                    SpriteThemer spriteThemer = sprite.gameObject.GetComponent<SpriteThemer>();
                    if (spriteThemer != null)
                    {
                        spriteThemer.ApplyTheme();
                    }
                }

                // The three placeholders are read unchecked, so "datePlaceholders" must contain
                // day, month and year.
                if (data.ContainsKey("datePlaceholders"))
                {
                    string day = (string)((Hashtable)data["datePlaceholders"])["day"];
                    string month = (string)((Hashtable)data["datePlaceholders"])["month"];
                    string year = (string)((Hashtable)data["datePlaceholders"])["year"];
                    CustomInfoDate.SetPlaceholders(day, month, year);
                }
            }
        }

        /// <summary>
        /// Fits MaxItems to this object's height; the variable maxWidth holds a vertical length.
        /// Example: height 800 gives backY 400; parentY 100 and listY 50 give maxHeight 250 and
        /// maxWidth 550; a list height of 40 takes 80 off (470), a separator of 10 leaves 460, the
        /// margin leaves 450, and an item template 60 high gives FloorToInt(7.5) = 7 items.
        /// </summary>
        private void SetConfigurationListSize()
        {
            float minMargin = 10.0f;
            // Calculate the maximum elements that fit inside ContactADealerBackground
            // Get the height of the dropdown list, convert it to local points
            if (ConfigurationList != null && ConfigurationList.ItemTemplate != null &&
                ConfigurationList.BottomSection != null)
            {
                RectTransform listRectTransform = ConfigurationList.gameObject.transform as RectTransform;
                RectTransform parentRectTransform = ConfigurationList.gameObject.transform.parent.transform as RectTransform;
                RectTransform backRectTransform = gameObject.transform as RectTransform;
                float listY = listRectTransform.localPosition.y;
                float parentY = parentRectTransform.localPosition.y;
                float backY = backRectTransform.rect.height * 0.5f;
                // Max height inside ContactADealerBackground
                float maxHeight = backY - parentY - listY;
                // Max available width
                float maxWidth = backRectTransform.rect.height - maxHeight;
                // Subtract height of list title
                float itemHeight = listRectTransform.rect.height;
                maxWidth -= itemHeight * 2;
                // Subtract height of separator
                float separatorHeight = (ConfigurationList.BottomSection.transform as RectTransform).rect.height;
                maxWidth -= separatorHeight;
                // Subtract min margin
                maxWidth -= minMargin;
                // Set MaxItems
                ConfigurationList.MaxItems = Mathf.FloorToInt(maxWidth /
                    (ConfigurationList.ItemTemplate.transform as RectTransform).rect.height);            
            }
        }

        /// <summary>
        /// Same calculation as SetConfigurationListSize, applied to DealerList; the two must change
        /// in step to keep both lists sized alike.
        /// </summary>
        private void SetDealersListSize()
        {
            float minMargin = 10.0f;
            // Calculate the maximum elements that fit inside ContactADealerBackground
            // Get the height of the dropdown list, convert it to local points
            if (DealerList != null && DealerList.ItemTemplate != null &&
                DealerList.BottomSection != null)
            {
				RectTransform listRectTransform = DealerList.gameObject.transform as RectTransform;
				RectTransform parentRectTransform = DealerList.gameObject.transform.parent.transform as RectTransform;
                RectTransform backRectTransform = gameObject.transform as RectTransform;
                float listY = listRectTransform.localPosition.y;
                float parentY = parentRectTransform.localPosition.y;
                float backY = backRectTransform.rect.height * 0.5f;
                // Max height inside ContactADealerBackground
                float maxHeight = backY - parentY - listY;
                // Max available width
                float maxWidth = backRectTransform.rect.height - maxHeight;
                // Subtract height of list title
                float itemHeight = listRectTransform.rect.height;
                maxWidth -= itemHeight * 2;
                // Subtract height of separator
                float separatorHeight = (DealerList.BottomSection.transform as RectTransform).rect.height;
                maxWidth -= separatorHeight;
                // Subtract min margin
                maxWidth -= minMargin;
                // Set MaxItems
                DealerList.MaxItems = Mathf.FloorToInt(maxWidth /
                    (DealerList.ItemTemplate.transform as RectTransform).rect.height);            
            }
        }

        /// <summary>
        /// Sizing runs before Populate, so MaxItems is set before the items are built;
        /// selectedIndex is applied afterwards, and -1 leaves the list unselected as far as
        /// UpdateButtons and GetData are concerned.
        /// </summary>
        public void PopulateConfigs(List<BIKE_CONFIG_DATA> configData, int selectedIndex)
        {
            _configData = configData;
            SetConfigurationListSize();
            if (ConfigurationList != null)
            {
                List<string> configs = new List<string>();
                List<string> codes = new List<string>();
                List<string> screenshots = new List<string>();
                List<string> logos = new List<string>();
                // The four lists are built in a single pass, so index i refers to the same
                // configuration in each of them.
                foreach (BIKE_CONFIG_DATA data in configData)
                {
                    configs.Add(data.Name);
                    codes.Add(data.Code);
                    screenshots.Add(data.ScreenshotFilePath);
                    logos.Add(data.LogoFilePath);
                }
                ConfigurationList.Populate(configs, codes, screenshots, logos);
                ConfigurationList.Selected = selectedIndex;

                // Theme the dropdown item subObjects
                foreach (DropDownListBehavior.LIST_ITEM item in ConfigurationList.ListItems)
                {
                    // The path is looked up under each created item; items without that child are
                    // left unthemed.
                    Transform itemSubobject = item.itemObject.transform.Find("BikeLogoName/BikeName");
                    if (itemSubobject != null)
                    {
                        SpriteThemer spriteThemer = itemSubobject.gameObject.GetComponent<SpriteThemer>();
                        if (spriteThemer != null)
                        {
                            spriteThemer.ApplyTheme();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Builds at most MAX_RECENT_DEALERS items and then picks one preselection: a non-empty
        /// selectedDealerVicinityId wins, then lastUsedDealer, otherwise none. A dealer that is
        /// chosen but not among the shown items is inserted at position 0 in both the items and
        /// _dealerData, keeping them aligned. locationAvailable only switches the text of the
        /// list's last item.
        /// </summary>
        public void PopulateDealers(List<DEALER_DATA> dealerData, DEALER_DATA lastUsedDealer,
            string selectedDealerVicinityId, bool locationAvailable, DealerInfoVO mapDealerVO = null)
        {
            _dealerData = dealerData;
            // Sizing runs first so MaxItems is set before Populate.
            SetDealersListSize();
            if (DealerList != null)
            {
                List<DropDownListBehavior.MULTI_COLUMN_ITEM> dealers = new List<DropDownListBehavior.MULTI_COLUMN_ITEM>();
                int count = 0;
                foreach (DEALER_DATA data in dealerData)
                {
                    List<string> labels = new List<string>();
                    // Column 0 holds the distance and column 1 the name and address; the third
                    // argument is the single-line text GetDisplayedSelected builds.
                    labels.Add(GetDisplayDealerDistance(data));
                    labels.Add(GetDisplayedDealerInfo(data));
                    dealers.Add(new DropDownListBehavior.MULTI_COLUMN_ITEM(labels, GetDisplayedSelected(data)));
                    count++;
                    // Example: with 8 dealers only indices 0 to 4 become items, so a match at
                    // index 6 is not shown yet.
                    if (count >= MAX_RECENT_DEALERS)
                    {
                        break;
                    }
                }

                // Any value other than the empty string, including null, takes this branch.
                if (selectedDealerVicinityId != string.Empty)
                {
                    // Find the dealer
                    int selectedIndex = -1;
                    int i = 0;
                    // Linear search; the first dealer with an equal VicinityId wins.
                    foreach (DEALER_DATA data in dealerData)
                    {
                        if (data.VicinityId == selectedDealerVicinityId)
                        {
                            selectedIndex = i;
                            break;
                        }
                        i++;
                    }

                    if (selectedIndex != -1)
                    {
                        // Check if the dealer appears in the first MAX_ITEMS
                        if (selectedIndex >= dealers.Count)
                        {
                            // Add the dealer to the list, in the first position
                            List<string> labels = new List<string>();
                            labels.Add(GetDisplayDealerDistance(dealerData[selectedIndex]));
                            labels.Add(GetDisplayedDealerInfo(dealerData[selectedIndex]));
                            dealers.Insert(0, new DropDownListBehavior.MULTI_COLUMN_ITEM(labels,
                                GetDisplayedSelected(dealerData[selectedIndex])));
                            // dealerData[selectedIndex] is read before Insert runs, and since
                            // _dealerData is the same list, this insert also shifts the caller's
                            // entries by one.
                            _dealerData.Insert(0, dealerData[selectedIndex]);
                            selectedIndex = 0;
                        }
                    }
                    else if (mapDealerVO != null)
                    {
                        // The new DEALER_DATA gets DealerIndex 0 no matter where the dealer stands
                        // among the received dealers.
                        DEALER_DATA mapDealer =
                            new DEALER_DATA(0, mapDealerVO.VicinityId, mapDealerVO.Name,
                            mapDealerVO.Address, mapDealerVO.City, mapDealerVO.Distance);
                        List<string> labels = new List<string>();
                        labels.Add(GetDisplayDealerDistance(mapDealer));
                        labels.Add(GetDisplayedDealerInfo(mapDealer));
                        dealers.Insert(0, new DropDownListBehavior.MULTI_COLUMN_ITEM(labels, GetDisplayedSelected(mapDealer)));
                        selectedIndex = 0;
                        _dealerData.Insert(0, mapDealer);

                        if (OnResetMapDealerData != null)
                        {
                            OnResetMapDealerData();
                        }
                    }
                    else
                    {
                        // No match and no map dealer: the list is populated with nothing selected.
                        selectedIndex = -1;
                    }

                    DealerList.Populate(dealers);
                    DealerList.Selected = selectedIndex;
                    // Runs for every outcome of this branch, so when a map dealer was inserted
                    // OnResetMapDealerData fires twice.
                    if (OnResetMapDealerData != null) { OnResetMapDealerData(); }
                }
                else if (lastUsedDealer != null)
                {
                    // Find the dealer
                    int selectedIndex = -1;
                    int i = 0;
                    // Matched by VicinityId, so a different object with the same id still counts
                    // as found.
                    foreach (DEALER_DATA data in dealerData)
                    {
                        if (data.VicinityId == lastUsedDealer.VicinityId)
                        {
                            selectedIndex = i;
                            break;
                        }
                        i++;
                    }

                    // Check if the dealer appears in the first MAX_ITEMS
                    if (selectedIndex == -1 || selectedIndex >= dealers.Count)
                    {
                        // Add the dealer to the list, in the first position
                        List<string> labels = new List<string>();
                        labels.Add(GetDisplayDealerDistance(lastUsedDealer));
                        labels.Add(GetDisplayedDealerInfo(lastUsedDealer));
                        dealers.Insert(0, new DropDownListBehavior.MULTI_COLUMN_ITEM(labels, GetDisplayedSelected(lastUsedDealer)));
                        selectedIndex = 0;
                        // The lastUsedDealer object itself is inserted, not the matching entry
                        // from dealerData.
                        _dealerData.Insert(0, lastUsedDealer);
                    }

                    DealerList.Populate(dealers);
                    DealerList.Selected = selectedIndex;
                }
                else
                {
                    // Neither a requested id nor a last-used dealer: nothing is preselected.
                    DealerList.Populate(dealers);
                    DealerList.Selected = -1;
                }

                // Theme the dropdown itemTemplates
                count = 0;
                foreach (DropDownListBehavior.LIST_ITEM item in DealerList.ListItems)
                {
                    Transform itemSubobject = item.itemObject.transform.Find("Separator");
                    // Last item has no separator
                    if (itemSubobject != null)
                    {
                        if (count < DealerList.ListItems.Count - 2)
                        {
                            SpriteThemer spriteThemer = itemSubobject.gameObject.GetComponent<SpriteThemer>();
                            if (spriteThemer != null)
                            {
                                spriteThemer.ApplyTheme();
                            }
                        }
                        else
                        {
                            itemSubobject.gameObject.SetActive(false);
                        }
                    }
                    count++;
                }
                // Check for missing GPS
                SetLastItemToGPSNotEnabled(DealerList.LastItem, !locationAvailable);
            }
		}

        /// <summary>
        /// Toggles the two labels as opposites: show true hides "LeftLabel" and shows "Label", show
        /// false does the reverse; a missing child is skipped and a null item does nothing.
        /// </summary>
        private void SetLastItemToGPSNotEnabled(GameObject item, bool show)
        {
            if (item == null)
            {
                return;
            }
            // Get LeftSide and Last Item label
            Transform itemSubobject = null;
            itemSubobject = item.transform.Find("LeftLabel");
            GameObject leftItemSubobject = itemSubobject != null ? itemSubobject.gameObject : null;
            itemSubobject = item.transform.Find("Label");
            GameObject rightItemSubobject = itemSubobject != null ? itemSubobject.gameObject : null;
            if (leftItemSubobject != null)
            {
                leftItemSubobject.SetActive(!show);
            }
            if (rightItemSubobject != null)
            {
                rightItemSubobject.SetActive(show);
            }
        }

        private string GetDisplayedSelected(DEALER_DATA dealer)
        {
            // The custom format copies "KM" literally and rounds to one decimal, so Distance 12.34
            // with Name "A" gives "12.3 KM A"; the decimal separator follows the current culture.
            return dealer.Distance.ToString("0.0 KM") + " " + dealer.Name;
        }

        private string GetDisplayDealerDistance(DEALER_DATA dealer)
        {
            // Same distance text without the name, used as the first dropdown column; 0 gives "0.0
            // KM".
            return dealer.Distance.ToString("0.0 KM");
        }

        private string GetDisplayedDealerInfo(DEALER_DATA dealer)
        {
            // Name, address and city in one line, such as "N - A, C" for those three values; empty
            // fields leave their separators in place.
            return dealer.Name + " - " + dealer.Address + ", " + dealer.City;
        }

        private void SetSelectionToLastUsedDealer(DEALER_DATA lastUsedDealer)
        {
        }

        private void SetSelectionFromMap(string vicinityId)
        {
        }

        /// <summary>
        /// Bound to both the close and submit buttons, forwarding whatever id the button sends;
        /// with no OnClick set the click is dropped.
        /// </summary>
        protected void OnButtonClickHandler(string aId)
        {
            if (OnClick != null)
            {
                OnClick(aId);
            }
        }

        private void OnConfigurationSelected(int index)
        {
            // OnClick is called here without a null check, so it must be assigned before a
            // configuration can be chosen.
            OnClick("config_selected");
            // Refreshes button state so the actions become available once a dealer is also
            // selected.
            UpdateButtons();
        }

        private void OnConfigurationListExpand()
        {
            if (DealerList != null)
            {
                // Collapses the dealer list so the two dropdowns never overlap while open.
                DealerList.Collapse();
            }
        }

        private void OnDealerSelected(int index)
        {
            OnClick("dealer_selected");
            // The last list item counts as a find-dealer request; example: with 6 items, index 5
            // sends "dealer_selected" and then "find_dealer".
            bool findDealer = DealerList != null ? (index == DealerList.ListItems.Count - 1) : false;
            if (findDealer && OnClick != null)
            {
                OnClick("find_dealer");
            }
            // Selected is still not negative for the find-dealer item, so UpdateButtons counts it
            // as a chosen dealer.
            UpdateButtons();
        }

        private void OnDealerListExpand()
        {
            if (ConfigurationList != null)
            {
                // Collapses the configuration list, mirroring OnConfigurationListExpand.
                ConfigurationList.Collapse();
            }
        }

        private void OnActionSelectionChanged(int fromIndex, int toIndex)
        {
            // Indices at or beyond _customInfoList.Count take the else path and hide every input,
            // as they do when "customInfo" was never supplied.
            if (toIndex >= 0 && toIndex < _customInfoList.Count)
            {
                OnClick("action_selected");
                switch (toIndex)
                {
                    // Each case shows exactly one input: the phone and quotation fields are
                    // toggled through their parents, which also hold the themed frame, while the
                    // date input is toggled itself.
                    case ACTION_CALL :
                        CustomInfoLabel.text = (string)_customInfoList[toIndex];
                        // Clears the input so a number typed before switching actions does not
                        // carry over.
                        CustomInfoPhoneNo.text = string.Empty;
                        CustomInfoPhoneNo.gameObject.transform.parent.gameObject.SetActive(true);
                        CustomInfoQuotation.gameObject.transform.parent.gameObject.SetActive(false);
                        CustomInfoDate.gameObject.SetActive(false);
                        CustomInfoLabel.gameObject.SetActive(true);
                        break;
                    case ACTION_QUOTATION :
                        string userEmail = string.Empty;
                        if (OnAskUserEmail != null)
                        {
                            OnAskUserEmail(out userEmail);
                        }
                        // The template's {0} receives the user's e-mail; a template with no {0}
                        // simply ignores it.
                        CustomInfoLabel.text = string.Format((string)_customInfoList[toIndex], userEmail);
                        CustomInfoQuotation.text = string.Empty;
                        CustomInfoPhoneNo.gameObject.transform.parent.gameObject.SetActive(false);
                        CustomInfoQuotation.gameObject.transform.parent.gameObject.SetActive(true);
                        CustomInfoDate.gameObject.SetActive(false);
                        CustomInfoLabel.gameObject.SetActive(true);
                        break;
                    case ACTION_TEST_RIDE :
                        string userEmail2 = string.Empty;
                        if (OnAskUserEmail != null)
                        {
                            OnAskUserEmail(out userEmail2);
                        }
                        CustomInfoLabel.text = string.Format((string)_customInfoList[toIndex], userEmail2);
                        // Reset clears any previously entered date before the date input is shown.
                        CustomInfoDate.Reset();
                        CustomInfoPhoneNo.gameObject.transform.parent.gameObject.SetActive(false);
                        CustomInfoQuotation.gameObject.transform.parent.gameObject.SetActive(false);
                        CustomInfoDate.gameObject.SetActive(true);
                        CustomInfoLabel.gameObject.SetActive(true);
                        break;
                    default:
                        break;
                }
            }
            else
            {
                // With no valid action (for example -1), every input group and the label are
                // hidden.
                CustomInfoPhoneNo.gameObject.transform.parent.gameObject.SetActive(false);
                CustomInfoQuotation.gameObject.transform.parent.gameObject.SetActive(false);
                CustomInfoDate.gameObject.SetActive(false);
                CustomInfoLabel.gameObject.SetActive(false);
            }
            // Runs on every change so the submit button follows the action selection.
            UpdateButtons();
        }

        /// <summary>
        /// Each out value falls back to null, ACTION_NONE or an empty string when its widget is
        /// missing or nothing valid is selected; customInfo is built from the dealer message
        /// templates and the input matching the action.
        /// </summary>
        public void GetData(out BIKE_CONFIG_DATA bikeData, out DEALER_DATA dealerData,
            out CONTACT_ACTION action, out string customInfo)
        {
            bikeData = null;
            if (ConfigurationList != null)
            {
                int configIndex = ConfigurationList.Selected;
                // Bounds-checks the selection against _configData, so a Selected beyond the stored
                // configurations yields null.
                if (configIndex >= 0 && configIndex < _configData.Count)
                {
                    bikeData = _configData[configIndex];
                }
            }
            
            dealerData = null;
            if (DealerList != null)
            {
                int dealerIndex = DealerList.Selected;
                // The find-dealer item lies past the end of _dealerData, so selecting it returns a
                // null dealer.
                if (dealerIndex != -1 && dealerIndex >= 0 && dealerIndex < _dealerData.Count)
                {
                    dealerData = _dealerData[dealerIndex];
                }
            }

            action = CONTACT_ACTION.ACTION_NONE;
            if (ActionRadioGroup != null)
            {
                int index = ActionRadioGroup.Selected;
                if (index != -1)
                {
                    // Example: radio index 1 becomes 2, ACTION_REQUEST_QUOTATION; index 0 becomes
                    // ACTION_CALL_ME.
                    action = (CONTACT_ACTION)(index + 1);
                }
            }

            customInfo = string.Empty;
            switch (action)
            {
                case CONTACT_ACTION.ACTION_CALL_ME :
                    // Requires dealerMessageTexts to have been supplied to SetUIData; the phone
                    // text fills {0}.
                    string msgCallMe = (string)_dealerActionMessages[0];
                    customInfo = string.Format(msgCallMe, CustomInfoPhoneNo != null ?
                        CustomInfoPhoneNo.text : string.Empty);
                    break;
                case CONTACT_ACTION.ACTION_REQUEST_QUOTATION :
                    string msgRequestQuotation = (string)_dealerActionMessages[1];
                    customInfo = string.Format(msgRequestQuotation, CustomInfoQuotation != null ?
                        CustomInfoQuotation.text : string.Empty);
                    break;
                case CONTACT_ACTION.ACTION_TEST_RIDE :
                    string dateInfo = CustomInfoDate != null ?
                        CustomInfoDate.GetDisplayedDate() : string.Empty;
                    string msgTestRide = (string)_dealerActionMessages[2];
                    customInfo = string.Format(msgTestRide, dateInfo);
                    break;
                default :
                    customInfo = string.Empty;
                    break;
            }

        }

        /// <summary>
        /// Actions are enabled once both a configuration and a dealer are selected (index above
        /// -1); submitting also needs an action. Example: config 0, dealer 2, action -1 enables the
        /// radio group but leaves the submit button disabled.
        /// </summary>
        private void UpdateButtons()
        {
            int configOptionIndex = -1;
            int dealerOptionIndex = -1;
            int actionOptionIndex = -1;
            if (ConfigurationList != null)
            {
                configOptionIndex = ConfigurationList.Selected;
            }
            if (DealerList != null)
            {
                dealerOptionIndex = DealerList.Selected;
            }
            if (ActionRadioGroup != null)
            {
                actionOptionIndex = ActionRadioGroup.Selected;
            }
            bool canContact = (configOptionIndex > -1 && dealerOptionIndex > -1);
            bool canSubmit = (canContact && actionOptionIndex != -1);
            if (ActionRadioGroup != null)
            {
                ActionRadioGroup.SetInteractable(canContact);
            }
            if (SubmitButton != null)
            {
                SubmitButton.SetInteractable(canSubmit);
            }
        }

        /// <summary>
        /// Per-frame updates
        /// </summary>
        void Update()
        {
            // Check if we are waiting for dealer data
            if (OnAskForDealerData != null && _waitForDealerData)
            {
                // Locals start as error and empty values; the delegate, being out-based, must
                // overwrite every one of them.
                List<DEALER_DATA> dealerList = null;
                DEALER_DATA lastUsedDealer = null;
                DEALER_RESULT result = DEALER_RESULT.RESULT_ERROR;
                string selectedDealerVicinityId = string.Empty;
                DealerInfoVO dealerInfo = null;
                OnAskForDealerData(out result, out dealerList, out lastUsedDealer,
                    out selectedDealerVicinityId, out dealerInfo);
                if (result != DEALER_RESULT.RESULT_PENDING)
                {
                    // Reads dealerList.Count, so a non-pending result must come with a non-null
                    // list.
                    Debug.Log("Get dealers : result = " + result + " dealers = " + dealerList.Count);
                    switch (result)
                    {
                        // OK and ERROR both populate with location available; NO_LOCATION and
                        // NO_GPS pass false so the last item shows its no-GPS text. Each of these
                        // four clears _waitForDealerData, which ends polling, while the default
                        // case leaves it set.
                        case DEALER_RESULT.RESULT_OK :
                        {
                            _waitForDealerData = false;
                            PopulateDealers(dealerList, lastUsedDealer, selectedDealerVicinityId, true, dealerInfo);
                            break;
                        }
                        case DEALER_RESULT.RESULT_ERROR :
                        {
                            _waitForDealerData = false;
                            PopulateDealers(dealerList, lastUsedDealer, selectedDealerVicinityId, true, dealerInfo);
                            break;
                        }
                        case DEALER_RESULT.RESULT_NO_LOCATION :
                        {
                            PopulateDealers(dealerList, lastUsedDealer, selectedDealerVicinityId, false, dealerInfo);
                            _waitForDealerData = false;
                            break;
                        }
                        case DEALER_RESULT.RESULT_NO_GPS :
                        {
                            PopulateDealers(dealerList, lastUsedDealer, selectedDealerVicinityId, false, dealerInfo);
                            _waitForDealerData = false;
                            break;
                        }
                        default :
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Receives ids such as "config_selected", "dealer_selected", "find_dealer" and
        /// "action_selected", plus the ids sent by the close and submit buttons.
        /// </summary>
        public delegate void OnMenuButtonClickType(string id);
        /// <summary>
        /// Out-based so Update can poll synchronously every frame, getting the result, dealer list,
        /// last-used dealer, requested vicinity id and map dealer in one call.
        /// </summary>
        public delegate void OnAskForDealerDataType(out DEALER_RESULT result, out List<DEALER_DATA> dealerList,
            out DEALER_DATA lastUsedDealer, out string selectedDealerVicinityId, out DealerInfoVO dealerInfo);
        public delegate void OnResetMapDealerDataType();
        public delegate void OnAskUserEmailType(out string userEmail);
    }
}
