/*
 * Drives a dealer garage screen with two switchable lists of saved bike configurations: one for
 * the dealer and one for customers. It also handles sorting, a favourites counter, and a button
 * that appears when favourites change. A controller first calls SetUIData with a Hashtable of
 * labels and button data, then PopulateOrderByList and PopulateConfigLists, then SetActiveList.
 * From then on, rows, the sort drop-down and buttons report back through the public delegate
 * fields. The item lists passed in are kept by reference and sorted in place. Each ConfigListItem
 * holds its row GameObject, so sorting and favourite toggles move or restyle rows without
 * rebuilding them. Favourite changes are tracked against a per-item baseline until
 * UpdateFavouriteConfigs commits them.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components
{
	/// <summary>
	/// Most UI references below are null-checked before use, so leaving one unassigned in the
	/// Inspector just skips the part that uses it.
	/// </summary>
	internal class DealerGarageViewBehavior : MonoBehaviour
	{
		/// <summary>
		/// Receives the string id a top-bar button reports; Start routes the compare, add-new-bike,
		/// update-favourites and both list-tab buttons here through OnButtonClick.
		/// </summary>
		public delegate void OnMenuButtonClickType(string id);
		public OnMenuButtonClickType OnClick;

		/// <summary>
		/// Raised with the raw selected drop-down index, after the internal sort for that index has
		/// already run.
		/// </summary>
		public delegate void OnOrderByOptionSelectedType(int index);
		public OnOrderByOptionSelectedType OnOrderByOptionSelected;

		/// <summary>
		/// Raised when a row's InputButton is pressed; the string is always empty and the int is
		/// the item's ConfigIndex, not its row position.
		/// </summary>
		public delegate void OnBikeSelectedType(string id, int index);
		public OnBikeSelectedType OnBikeSelected;

        /// <summary>
        /// Raised with the ConfigIndex of the row whose favourite button was pressed, before the
        /// local toggle and the favourites cap check run.
        /// </summary>
        public delegate void OnConfigToggleFavoriteType(int index);
		public OnConfigToggleFavoriteType OnConfigToggleFavorite;

        public SmallIconButtonBehavior CompareButton;
        public BigIconButtonBehavior AddNewBikeButton;
        public BigIconButtonBehavior UpdateFavouritesButton;

		public Text Title;
        public Image TopListLine;
        public Image BottomListLine;

        public BigIconButtonBehavior DealerConfigsButton;
        public BigIconButtonBehavior CustomersConfigsButton;

		/// <summary>
		/// Highlight images under the two tabs; SetActiveList shows one and hides the other, and
		/// ResizeListSelectionItems sizes them to the tab labels.
		/// </summary>
		public Image DealerConfigsSelection;
		public Image CustomersConfigsSelection;

        /// <summary>
        /// FavouritesCount shows "count / total"; it and FavouritesLabel turn red at the favourites
        /// limit and get their themed colour back otherwise.
        /// </summary>
        public Text FavouritesCount;
        public Text FavouritesLabel;
        public Image FavouritesIcon;

        public DropDownListBehavior OrderByList;

		/// <summary>
		/// Each container may hold its template as a child, which survives rebuilds because
		/// PopulateConfigLists destroys every other child and clones the template once per item.
		/// The container's parent is what SetActiveList shows or hides.
		/// </summary>
		public GameObject DealerConfigList;
        public GameObject DealerConfigItemTemplate;

		public GameObject CustomersConfigList;
        public GameObject CustomersConfigItemTemplate;

		/// <summary>
		/// TYPE_INIT is the default value of _activeList until SetActiveList picks a list; while it
		/// remains, sorting and favourite toggles change no item.
		/// </summary>
		public enum ConfigListType
		{
			TYPE_INIT,
			TYPE_DEALER,
			TYPE_CUSTOMERS
		};

		/// <summary>
		/// Set from outside to request a single ResizeListSelectionItems call on the next Update,
		/// which then clears it.
		/// </summary>
		public bool NeedsListItemsResize = false;
		private ConfigListType _activeList;
        /// <summary>
        /// Sort keys match drop-down indices 0 to 2, which OnOrderByItemSelected relies on; no
        /// switch here handles ORDER_NONE, so it sorts nothing.
        /// </summary>
        public const int ORDER_NONE = -1;
        public const int ORDER_BY_NAME = 0;
        public const int ORDER_BY_MODEL = 1;
        public const int ORDER_BY_DATE = 2;
        /// <summary>
        /// _orderByDir is 1 for ascending and -1 for descending; the compare methods treat any
        /// value above 0 as ascending. The default, date with -1, lists the newest configurations
        /// first.
        /// </summary>
        private int _orderByIndex = ORDER_BY_DATE;
        private int _orderByDir = -1;

        /// <summary>
        /// One row of either list. The strings are display text, and ConfigIndex is the id every
        /// callback reports for the configuration.
        /// </summary>
        public class ConfigListItem
        {
            public int ConfigIndex;
            public string CustomerName;
            public string ConfigName;
            public string ModelName;
            public string APIDate;
            public string Date;
            public string Price;

            public bool OldIsFavorite; // used to auto update the fav list correctly
            /// <summary>
            /// IsFavourite is the live state shown by the row icons; an item counts as changed
            /// while it differs from OldIsFavorite.
            /// </summary>
            public bool IsFavourite;
            public int AccesssoryCount;
            /// <summary>
            /// Row created by PopulateConfigLists; it stays null until then, and rows with a null
            /// ListItem are skipped when repositioning.
            /// </summary>
            public GameObject ListItem;

            public string DealerName;

            /// <summary>
            /// Both favourite flags start equal, so a freshly built item is never reported as
            /// changed.
            /// </summary>
            public ConfigListItem(int _configIndex, string _customerName, string _configName, string _modelName, string _apiDate, string _date, string _price, bool _isFavourite, int _accessoryCount, string _dealerName = "")
            {
                this.ConfigIndex = _configIndex;
                this.CustomerName = _customerName;
                this.ConfigName = _configName;
                this.ModelName = _modelName;
                this.APIDate = _apiDate;
                this.Date = _date;
                this.Price = _price;
                this.OldIsFavorite = _isFavourite;
                this.IsFavourite = _isFavourite;
                this.AccesssoryCount = _accessoryCount;
                this.ListItem = null;
                this.DealerName = _dealerName;
            }

			/// <summary>
			/// Item holding only its index: every string is empty, so CompareByDate treats it as
			/// equal to any other item.
			/// </summary>
			public ConfigListItem(int _configIndex)
			{
				this.ConfigIndex = _configIndex;
				this.CustomerName = string.Empty;
				this.ConfigName = string.Empty;
				this.ModelName = string.Empty;
				this.APIDate = string.Empty;
				this.Date = string.Empty;
				this.Price = string.Empty;
				this.OldIsFavorite = false;
				this.IsFavourite = false;
				this.AccesssoryCount = 0;
				this.ListItem = null;
				this.DealerName = string.Empty;
			}
        };

        /// <summary>
        /// After PopulateConfigLists these refer to the caller's own lists, which OrderCurrentList
        /// sorts in place.
        /// </summary>
        private List<ConfigListItem> _dealerConfigs = new List<ConfigListItem>();
        private List<ConfigListItem> _customerConfigs = new List<ConfigListItem>();

		/// <summary>
		/// Word appended after each dealer row's accessory count; it comes from SetUIData, so
		/// SetUIData must run before PopulateConfigLists for the word to appear.
		/// </summary>
		private string _accesoryLabel = string.Empty;

		/// <summary>
		/// Hooks the buttons and drop-down once; each assignment replaces any handler already set,
		/// and every button funnels through OnButtonClick so the controller only sees ids.
		/// </summary>
		void Start()
		{
			if (CompareButton != null)
			{
				CompareButton.OnClick = OnButtonClick;
			}
			if (AddNewBikeButton != null)
			{
				AddNewBikeButton.OnClick = OnButtonClick;
			}
			if (UpdateFavouritesButton != null)
			{
				UpdateFavouritesButton.OnClick = OnButtonClick;
			}
			if (DealerConfigsButton != null)
			{
				DealerConfigsButton.OnClick = OnButtonClick;
			}
			if (CustomersConfigsButton != null)
			{
				CustomersConfigsButton.OnClick = OnButtonClick;
			}
            if (OrderByList != null)
            {
                OrderByList.OnSelectionChanged = OnOrderByItemSelected;
            }
		}

		/// <summary>
		/// Fills labels and button data from the Hashtable and reapplies themes. The keys title,
		/// accessoryLabel, favouritesLabel and the key of each assigned button must map to
		/// Hashtables. A missing entry casts to null and the following lookup throws a
		/// NullReferenceException. accessoryLabel is read even when no view element is assigned.
		/// </summary>
		public void SetUIData(Hashtable data)
		{
			if (Title != null)
			{
				Title.text = (string)((Hashtable)data["title"])["label"];
			}

            if (FavouritesCount != null)
            {
                // Only the theme is applied here; the counter text itself is written by
                // SetFavoritesCount.
                LabelThemer lThemer = FavouritesCount.gameObject.GetComponent<LabelThemer>();
                if (lThemer != null)
                {
                    lThemer.ApplyTheme();
                }
            }

            _accesoryLabel = (string)((Hashtable)data["accessoryLabel"])["label"];

            if (FavouritesLabel != null)
            {
                FavouritesLabel.text = (string)((Hashtable)data["favouritesLabel"])["label"];

                LabelThemer lThemer = FavouritesLabel.gameObject.GetComponent<LabelThemer>();
                if (lThemer != null)
                {
                    lThemer.ApplyTheme();
                }
            }

            if (FavouritesIcon != null)
            {
                SpriteThemer lThemer = FavouritesIcon.gameObject.GetComponent<SpriteThemer>();
                if (lThemer != null)
                {
                    lThemer.ApplyTheme();
                }
            }

			if (CompareButton != null)
			{
				CompareButton.SetData((Hashtable)data["compareButton"]);
				CompareButton.ApplyTheme();
			}

			if (DealerConfigsButton != null)
			{
				DealerConfigsButton.SetData((Hashtable)data["dealerConfigsButton"]);
				DealerConfigsButton.ApplyTheme();
			}

			if (CustomersConfigsButton != null)
			{
				CustomersConfigsButton.SetData((Hashtable)data["customersConfigsButton"]);
				CustomersConfigsButton.ApplyTheme();
			}

			if (AddNewBikeButton != null)
			{
				AddNewBikeButton.SetData((Hashtable)data["addNewBikeButton"]);
				AddNewBikeButton.ApplyTheme();
			}

			if (UpdateFavouritesButton != null)
			{
				UpdateFavouritesButton.SetData((Hashtable)data["updateFavouritesButton"]);
				UpdateFavouritesButton.ApplyTheme();

                // Hidden on setup; CheckShowUpdateFavouritesButton shows it again only once some
                // favourite differs from its baseline.
                UpdateFavouritesButton.gameObject.SetActive(false);
			}

            if (TopListLine != null)
            {
                SpriteThemer sThemer = TopListLine.gameObject.GetComponent<SpriteThemer>();
                if (sThemer != null)
                {
                    sThemer.ApplyTheme();
                }
            }
            if (BottomListLine != null)
            {
                SpriteThemer sThemer = BottomListLine.gameObject.GetComponent<SpriteThemer>();
                if (sThemer != null)
                {
                    sThemer.ApplyTheme();
                }
            }

			if (DealerConfigsSelection != null)
			{
				SpriteThemer sThemer = DealerConfigsSelection.gameObject.GetComponent<SpriteThemer>();
				if (sThemer != null)
				{
					sThemer.ApplyTheme();
				}
			}

			if (CustomersConfigsSelection != null)
			{
				SpriteThemer sThemer = CustomersConfigsSelection.gameObject.GetComponent<SpriteThemer>();
				if (sThemer != null)
				{
					sThemer.ApplyTheme();
				}
			}

            if (OrderByList != null)
            {
                GameObject go0 = null;
                GameObject go1 = null;
                GameObject go2 = null;
                GameObject go3 = null;
                GameObject go4 = null;
                GameObject go5 = null;
                // The drop-down hands back up to six parts through ref parameters; any left null
                // are skipped, and each one with a SpriteThemer gets its theme.
                this.OrderByList.GetThemeableElements(ref go0, ref go1, ref go2, ref go3, ref go4, ref go5);
                if (go0 != null)
                {
                    SpriteThemer sThemer = go0.GetComponent<SpriteThemer>();
                    if (sThemer != null)
                    {
                        sThemer.ApplyTheme();
                    }
                }
                if (go1 != null)
                {
                    SpriteThemer sThemer = go1.GetComponent<SpriteThemer>();
                    if (sThemer != null)
                    {
                        sThemer.ApplyTheme();
                    }
                }
                if (go2 != null)
                {
                    SpriteThemer sThemer = go2.GetComponent<SpriteThemer>();
                    if (sThemer != null)
                    {
                        sThemer.ApplyTheme();
                    }
                }
                if (go3 != null)
                {
                    SpriteThemer sThemer = go3.GetComponent<SpriteThemer>();
                    if (sThemer != null)
                    {
                        sThemer.ApplyTheme();
                    }
                }
                if (go4 != null)
                {
                    SpriteThemer sThemer = go4.GetComponent<SpriteThemer>();
                    if (sThemer != null)
                    {
                        sThemer.ApplyTheme();
                    }
                }
                if (go5 != null)
                {
                    SpriteThemer sThemer = go5.GetComponent<SpriteThemer>();
                    if (sThemer != null)
                    {
                        sThemer.ApplyTheme();
                    }
                }
            }
		}

        /// <summary>
        /// Sets the drop-down text and options. The options must be listed in the order name,
        /// model, date, since the selected index is mapped to the ORDER_BY constants.
        /// </summary>
        public void PopulateOrderByList(string placeholder, List<string> orderByList)
		{
            if (OrderByList != null)
			{
                OrderByList.PlaceholderText = placeholder;
				OrderByList.Populate(orderByList);
			}
		}

        /// <summary>
        /// Restores a saved sort key and direction and shows its label without sorting; the order
        /// takes effect on the next SetActiveList or order call. No direction flip happens here.
        /// </summary>
        public void SetOrderSettings(int aOrderIndex, int aOrderDir)
        {
            _orderByIndex = aOrderIndex;
            _orderByDir = aOrderDir;
            if (OrderByList != null)
            {
                OrderByList.SetSelectedLabel(aOrderIndex);
            }
        }



        /// <summary>
        /// Read back by the controller, for example to keep the current sort for later.
        /// </summary>
        public int GetOrderIndex()
        {
            return _orderByIndex;
        }

        public int GetOrderDir()
        {
            return _orderByDir;
        }

        public ConfigListType GetActiveList()
        {
            return _activeList;
        }

        /// <summary>
        /// Rebuilds both row sets from scratch. Both lists must be non-null, and since they are
        /// kept by reference, later sorts also reorder the caller's lists. Rows appear in the given
        /// order, not the current sort, until SetActiveList or an order call runs.
        /// </summary>
        public void PopulateConfigLists(List<ConfigListItem> _dealerItemsList, List<ConfigListItem> _customerItemsList)
		{
            // Store the items for ordering;
            _dealerConfigs = _dealerItemsList;
            _customerConfigs = _customerItemsList;

            // Update the favourites count
            SetFavoritesCount(8);


            #region POPULATE DEALER LIST

            // Skipped when the container or template is not assigned, which leaves every item's
            // ListItem null.
            if (DealerConfigList != null && DealerConfigItemTemplate != null)
            {
                // Get rig of any previous items that might be in the list
                foreach (Transform t in DealerConfigList.transform)
                {
                    // Destroy takes effect at the end of the frame, so the children can still be
                    // enumerated here; the template is skipped so it can be cloned below.
                    if (t.gameObject != DealerConfigItemTemplate)
                    {
                        Destroy(t.gameObject);
                    }
                }

                // Every row takes the template's height. For example, with a height of 80 and 5
                // items, rows sit at y 0, -80, -160, -240 and -320, and the container becomes 400
                // high.
                float itemHeight = (DealerConfigItemTemplate.transform as RectTransform).rect.height;

                for(int i = 0; i < _dealerConfigs.Count; i++)
                {
                    // Create a button for everybikemodel option
                    GameObject dealerConfigItem = Instantiate(DealerConfigItemTemplate) as GameObject;
                    // SetParent keeps the world transform by default, so scale is reset to 1 below
                    // and anchors, size and position are rewritten relative to the container.
                    dealerConfigItem.transform.SetParent(DealerConfigList.transform);
                    dealerConfigItem.SetActive(true);

                    // Update the new button item to fit its options
                    RectTransform confgiRectTransform = dealerConfigItem.transform as RectTransform;
                    // The pivot and both anchors sit on the top edge, with the anchors stretched
                    // across the width. A zero sizeDelta makes the row exactly as wide as the
                    // container. Because both anchors share one y, the vertical size call then
                    // sets the height directly.
                    confgiRectTransform.pivot = new Vector2(0.5f, 1.0f);
                    confgiRectTransform.anchorMin = new Vector2(0.0f, 1.0f);
                    confgiRectTransform.anchorMax = new Vector2(1.0f, 1.0f);
                    confgiRectTransform.sizeDelta = Vector2.zero;
                    confgiRectTransform.anchoredPosition = new Vector2(0.0f, -i * itemHeight);
                    confgiRectTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    confgiRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, itemHeight);

					// Kept so OrderCurrentList and SetItemFavourite can move or restyle this row
					// later without rebuilding it.
					_dealerConfigs[i].ListItem = dealerConfigItem;

                    Transform go = null;


                    #region CONFIG INFO

                    go = dealerConfigItem.transform.Find("ModelName");
                    if (go != null)
                    {
                        Text t = go.gameObject.GetComponent<Text>();
                        if (t != null)
                        {
							t.text = _dealerConfigs[i].ModelName;
                        }
                    }

					go = dealerConfigItem.transform.Find("ConfigDate");
					if (go != null)
					{
						Text t = go.gameObject.GetComponent<Text>();
						if (t != null)
						{
							t.text = _dealerConfigs[i].Date;
						}
					}

                    go = dealerConfigItem.transform.Find("AccessoryCount");
                    if (go != null)
                    {
                        Text t = go.gameObject.GetComponent<Text>();
                        if (t != null)
                        {
							// For example, 3 accessories give "3 " followed by the SetUIData word;
							// without SetUIData the text ends in a bare space.
							t.text = _dealerConfigs[i].AccesssoryCount.ToString() + " " + _accesoryLabel;
                        }
                    }

					go = dealerConfigItem.transform.Find("ActiveFavouriteIcon");
					if (go != null)
					{
						SpriteThemer sThemer = go.gameObject.GetComponent<SpriteThemer>();
						if (sThemer != null)
						{
							sThemer.ApplyTheme();
						}
						// Exactly one of the two favourite icons is active, matching IsFavourite;
						// SetItemFavourite keeps the same rule on later toggles.
						go.gameObject.SetActive(_dealerConfigs[i].IsFavourite);
					}
					go = dealerConfigItem.transform.Find("InactiveFavouriteIcon");
					if (go != null)
					{
						SpriteThemer sThemer = go.gameObject.GetComponent<SpriteThemer>();
						if (sThemer != null)
						{
							sThemer.ApplyTheme();
						}
						go.gameObject.SetActive(!_dealerConfigs[i].IsFavourite);
					}

                    #endregion



                    go = dealerConfigItem.transform.Find("InputButton");
                    // transform.Find matches a direct child by name, so a template without an
                    // InputButton child carrying a Button gives rows with no click handling.
                    Button itemButton = go != null ? go.gameObject.GetComponent<Button>() : null;
                    if (itemButton != null)
                    {
                        // The index is copied into a local declared inside the loop body, so each
                        // listener captures its own value. Capturing i would give every listener
                        // the value i holds after the loop ends.
                        int configIndex = 0;
                        configIndex = _dealerConfigs[i].ConfigIndex;
                        itemButton.onClick.AddListener(delegate { OnConfigClicked(configIndex); });
                    }


                    go = dealerConfigItem.transform.Find("FavoriteInputButton");
                    Button favouriteToggleButton = go != null ? go.gameObject.GetComponent<Button>() : null;
                    if (favouriteToggleButton != null)
                    {
                        int configIndex = 0;
                        configIndex = _dealerConfigs[i].ConfigIndex;
                        favouriteToggleButton.onClick.AddListener(delegate { OnFavoriteToggled(configIndex); });
                    }


                    // The last row hides its separator; OrderCurrentList reapplies this rule after
                    // every reorder.
                    if (i == _dealerConfigs.Count - 1)
                    {
                        go = dealerConfigItem.transform.Find("Separator");
                        if (go != null)
                        {
                            go.gameObject.SetActive(false);
                        }
                    }
                }

                // Container height is rows times template height, so an empty list collapses the
                // container to zero.
                float totalHeight = _dealerConfigs.Count * itemHeight;
                (DealerConfigList.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);
            }

            #endregion



            #region POPULATE CUSTOMERS LIST

            // Same steps as the dealer block, using the customer template and filling customer
            // name, config name, date, model and price; no accessory count is shown here.
            if (CustomersConfigList != null && CustomersConfigItemTemplate != null)
            {
                // Get rig of any previous items that might be in the list
                foreach (Transform t in CustomersConfigList.transform)
                {
                    if (t.gameObject != CustomersConfigItemTemplate)
                    {
                        Destroy(t.gameObject);
                    }
                }

                float itemHeight = (CustomersConfigItemTemplate.transform as RectTransform).rect.height;

                for (int i = 0; i < _customerConfigs.Count; i++)
                {
                    // Create a button for everybikemodel option
                    GameObject customerConfigItem = Instantiate(CustomersConfigItemTemplate) as GameObject;
                    customerConfigItem.transform.SetParent(CustomersConfigList.transform);
                    customerConfigItem.SetActive(true);

                    // Update the new button item to fit its options
                    RectTransform confgiRectTransform = customerConfigItem.transform as RectTransform;
                    confgiRectTransform.pivot = new Vector2(0.5f, 1.0f);
                    confgiRectTransform.anchorMin = new Vector2(0.0f, 1.0f);
                    confgiRectTransform.anchorMax = new Vector2(1.0f, 1.0f);
                    confgiRectTransform.sizeDelta = Vector2.zero;
                    confgiRectTransform.anchoredPosition = new Vector2(0.0f, -i * itemHeight);
                    confgiRectTransform.localScale = new Vector3(1.0f, 1.0f, 1.0f);
                    confgiRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, itemHeight);

					_customerConfigs[i].ListItem = customerConfigItem;

                    Transform go = null;


                    #region CONFIG INFO

                    go = customerConfigItem.transform.Find("CustomerName");
                    if (go != null)
                    {
                        Text t = go.gameObject.GetComponent<Text>();
                        if (t != null)
                        {
							t.text = _customerConfigs[i].CustomerName;
                        }
                    }

                    go = customerConfigItem.transform.Find("ConfigName");
                    if (go != null)
                    {
                        Text t = go.gameObject.GetComponent<Text>();
                        if (t != null)
                        {
							t.text = _customerConfigs[i].ConfigName;
                        }
                    }


                    go = customerConfigItem.transform.Find("ConfigDate");
                    if (go != null)
                    {
                        Text t = go.gameObject.GetComponent<Text>();
                        if (t != null)
                        {
							t.text = _customerConfigs[i].Date;
                        }
                    }


                    go = customerConfigItem.transform.Find("ModelName");
                    if (go != null)
                    {
                        Text t = go.gameObject.GetComponent<Text>();
                        if (t != null)
                        {
							t.text = _customerConfigs[i].ModelName;
                        }
                    }


                    go = customerConfigItem.transform.Find("Price");
                    if (go != null)
                    {
                        Text t = go.gameObject.GetComponent<Text>();
                        if (t != null)
                        {
							t.text = _customerConfigs[i].Price;
                        }
                    }


					go = customerConfigItem.transform.Find("ActiveFavouriteIcon");
					if (go != null)
					{
						SpriteThemer sThemer = go.gameObject.GetComponent<SpriteThemer>();
						if (sThemer != null)
						{
							sThemer.ApplyTheme();
						}
						go.gameObject.SetActive(_customerConfigs[i].IsFavourite);
					}
					go = customerConfigItem.transform.Find("InactiveFavouriteIcon");
					if (go != null)
					{
						SpriteThemer sThemer = go.gameObject.GetComponent<SpriteThemer>();
						if (sThemer != null)
						{
							sThemer.ApplyTheme();
						}
						go.gameObject.SetActive(!_customerConfigs[i].IsFavourite);
					}

                    #endregion


                    go = customerConfigItem.transform.Find("InputButton");
                    Button itemButton = go != null ? go.gameObject.GetComponent<Button>() : null;
                    if (itemButton != null)
                    {
                        int configIndex = 0;
                        configIndex = _customerConfigs[i].ConfigIndex;
                        itemButton.onClick.AddListener(delegate { OnConfigClicked(configIndex); });
                    }


                    go = customerConfigItem.transform.Find("FavoriteInputButton");
                    Button favouriteToggleButton = go != null ? go.gameObject.GetComponent<Button>() : null;
                    if (favouriteToggleButton != null)
                    {
                        int configIndex = 0;
                        configIndex = _customerConfigs[i].ConfigIndex;
                        favouriteToggleButton.onClick.AddListener(delegate { OnFavoriteToggled(configIndex); });
                    }

                    if (i == _customerConfigs.Count - 1)
                    {
                        go = customerConfigItem.transform.Find("Separator");
                        if (go != null)
                        {
                            go.gameObject.SetActive(false);
                        }
                    }
                }

                float totalHeight = _customerConfigs.Count * itemHeight;
                (CustomersConfigList.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, totalHeight);
            }

            #endregion
		}

        /// <summary>
        /// Forwards a button id to OnClick when a listener is set; with none, the click is dropped.
        /// </summary>
        private void OnButtonClick(string id)
        {
            if (OnClick != null)
            {
                OnClick(id);
            }
        }

        /// <summary>
        /// Indices 0, 1 and 2 sort by name, model and date, each flipping direction when picked
        /// again. Any other index skips sorting but is still forwarded.
        /// </summary>
        private void OnOrderByItemSelected(int index)
        {
            switch (index)
            {
                case 0: OrderByName(); break;
                case 1: OrderByModel(); break;
                case 2: OrderByDate(); break;
                default: break;
            }

            if (OnOrderByOptionSelected != null)
            {
                OnOrderByOptionSelected(index);
            }
        }

        /// <summary>
        /// Reports the item's ConfigIndex with an empty id; nothing changes locally.
        /// </summary>
        private void OnConfigClicked(int index)
        {
            if (OnBikeSelected != null)
            {
                OnBikeSelected(string.Empty, index);
            }
        }


        /// <summary>
        /// Handles a row's favourite button. The cap check uses the count taken before the toggle.
        /// With 8 favourites, turning another on paints the counter red and returns with no change.
        /// Turning one off restores the themed colour and drops the count to 7.
        /// OnConfigToggleFavorite fires before this check, so it is raised even when the toggle is
        /// refused.
        /// </summary>
        private void OnFavoriteToggled(int index)
        {
            bool counterMaxed = this.CountFavourites() == 8;

            if (OnConfigToggleFavorite != null)
            {
                OnConfigToggleFavorite(index);
            }

            // Only the active list is searched, by ConfigIndex. With TYPE_INIT nothing toggles,
            // but the counter colour, update button and count text are still refreshed below.
            switch (_activeList)
            {
                case ConfigListType.TYPE_DEALER:
                    {
                        for (int i = 0; i < _dealerConfigs.Count; i++)
                        {
                            if (index == _dealerConfigs[i].ConfigIndex)
                            {
                                bool setFavourite = !_dealerConfigs[i].IsFavourite;
                                if (setFavourite == true && counterMaxed)
                                {
                                    this.SetMaxFavouritesCounterColor(true);
                                    return;
                                }
                                else
                                {
                                    this.SetMaxFavouritesCounterColor(false);
                                }

                                _dealerConfigs[i].IsFavourite = !_dealerConfigs[i].IsFavourite;

                                // Swaps the row's icons to match the flipped flag.
                                this.SetItemFavourite(_dealerConfigs[i]);
                                break;
                            }
                        }
                    }
                    break;

                case ConfigListType.TYPE_CUSTOMERS:
                    {
                        for (int i = 0; i < _customerConfigs.Count; i++)
                        {
                            if (index == _customerConfigs[i].ConfigIndex)
                            {
                                bool setFavourite = !_customerConfigs[i].IsFavourite;
                                if (setFavourite == true && counterMaxed)
                                {
                                    this.SetMaxFavouritesCounterColor(true);
                                    return;
                                }
                                else
                                {
                                    this.SetMaxFavouritesCounterColor(false);
                                }

                                _customerConfigs[i].IsFavourite = !_customerConfigs[i].IsFavourite;

                                this.SetItemFavourite(_customerConfigs[i]);
                                break;
                            }
                        }
                    }
                    break;

                default:
                    break;
            }

            // Reached only when the toggle was not refused. The counter goes red once it reaches
            // 8, and the update button reflects whether any item now differs from its baseline.
            this.SetMaxFavouritesCounterColor(this.CountFavourites() == 8);
            this.CheckShowUpdateFavouritesButton();
            this.SetFavoritesCount(8);
        }

        /// <summary>
        /// Red marks the limit. Otherwise the LabelThemer is reapplied, which is how the normal
        /// colour returns, so a label without a themer stays red.
        /// </summary>
        private void SetMaxFavouritesCounterColor(bool enable)
        {
            if (this.FavouritesLabel != null)
            {
                if (enable)
                {
                    this.FavouritesLabel.color = Color.red;
                }
                else
                {
                    LabelThemer t = this.FavouritesLabel.gameObject.GetComponent<LabelThemer>();
                    if (t != null)
                    {
                        t.ApplyTheme();
                    }
                }
            }

            if (this.FavouritesCount != null)
            {
                if (enable)
                {
                    this.FavouritesCount.color = Color.red;
                }
                else
                {
                    LabelThemer t = this.FavouritesCount.gameObject.GetComponent<LabelThemer>();
                    if (t != null)
                    {
                        t.ApplyTheme();
                    }
                }
            }
        }

        /// <summary>
        /// A null item or one without a row is ignored; otherwise the two icons are set opposite
        /// each other from IsFavourite.
        /// </summary>
        private void SetItemFavourite(ConfigListItem item)
        {
            if (item == null)
            {
                return;
            }

            Transform favouriteTransform = null;
			if(item.ListItem != null)
			{
                favouriteTransform = item.ListItem.transform.Find("ActiveFavouriteIcon");
				if (favouriteTransform != null)
				{
					favouriteTransform.gameObject.SetActive(item.IsFavourite);
				}

                favouriteTransform = item.ListItem.transform.Find("InactiveFavouriteIcon");
				if (favouriteTransform != null)
				{
					favouriteTransform.gameObject.SetActive(!item.IsFavourite);
				}
			}
        }

		/// <summary>
		/// Sizes the dealer tab and its highlight to the dealer tab text's current width. It then
		/// sizes the customers highlight to the customers tab and places it at the dealer text
		/// width plus the customers tab's x. For example, text 120 wide and a tab at x 140 put the
		/// highlight at 260. If the dealer highlight or text is missing, itemWidth stays 0 and only
		/// the tab's x is used.
		/// </summary>
		public void ResizeListSelectionItems()
		{
			float itemWidth = 0.0f;
			if (DealerConfigsButton != null)
			{
				Text t = DealerConfigsButton.GetComponentInChildren<Text>();
				if (t != null)
				{
					RectTransform rTransform = null;
					rTransform = DealerConfigsButton.transform as RectTransform;
					rTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (t.transform as RectTransform).rect.width);
					if (DealerConfigsSelection != null)
					{
						rTransform = DealerConfigsSelection.transform as RectTransform;
						rTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (t.transform as RectTransform).rect.width);
						itemWidth = (t.transform as RectTransform).rect.width;
					}
				}
			}

			if (CustomersConfigsButton != null)
			{
				Text t = CustomersConfigsButton.GetComponentInChildren<Text>();
				if (t != null)
				{
					RectTransform rTransform = null;
					rTransform = CustomersConfigsButton.transform as RectTransform;
					rTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (t.transform as RectTransform).rect.width);
					if (CustomersConfigsSelection != null)
					{
						rTransform = CustomersConfigsSelection.transform as RectTransform;
						rTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, (CustomersConfigsButton.transform as RectTransform).rect.width);
						float buttonOffsetX = (CustomersConfigsButton.transform as RectTransform).anchoredPosition.x;
						rTransform.anchoredPosition = new Vector2(itemWidth + buttonOffsetX, 0.0f);
					}
				}
			}
		}

		/// <summary>
		/// Runs the resize once per request, then clears the flag.
		/// </summary>
		public void Update()
		{
			if (NeedsListItemsResize == true)
			{
				this.ResizeListSelectionItems();
				NeedsListItemsResize = false;
			}
		}

        /// <summary>
        /// Shows the chosen list's container parent and highlight, hides the other's, records the
        /// choice and applies the current sort to it. TYPE_INIT changes nothing visible and leaves
        /// _activeList as it was.
        /// </summary>
        public void SetActiveList(ConfigListType listType)
        {
            switch (listType)
            {
                case ConfigListType.TYPE_DEALER:
                    _activeList = ConfigListType.TYPE_DEALER;
                    if (DealerConfigsSelection != null)
                    {
                        this.DealerConfigsSelection.gameObject.SetActive(true);
                    }
                    if (CustomersConfigsSelection != null)
                    {
                        this.CustomersConfigsSelection.gameObject.SetActive(false);
                    }
                    // The container's parent is toggled rather than the container, so whatever
                    // object wraps the rows hides and shows along with them.
                    if (DealerConfigList != null)
                    {
                        (DealerConfigList.gameObject.transform.parent as RectTransform).gameObject.SetActive(true);
                    }
                    if (CustomersConfigList != null)
                    {
                        (CustomersConfigList.gameObject.transform.parent as RectTransform).gameObject.SetActive(false);
                    }

                    break;
                case ConfigListType.TYPE_CUSTOMERS:
                    _activeList = ConfigListType.TYPE_CUSTOMERS;
                    if (DealerConfigsSelection != null)
                    {
                        this.DealerConfigsSelection.gameObject.SetActive(false);
                    }
                    if (CustomersConfigsSelection != null)
                    {
                        this.CustomersConfigsSelection.gameObject.SetActive(true);
                    }
                    if (DealerConfigList != null)
                    {
                        (DealerConfigList.gameObject.transform.parent as RectTransform).gameObject.SetActive(false);
                    }
                    if (CustomersConfigList != null)
                    {
                        (CustomersConfigList.gameObject.transform.parent as RectTransform).gameObject.SetActive(true);
                    }
                    break;
                default:
                    break;
            }

            OrderCurrentList();
        }

        /// <summary>
        /// Counts favourites across both lists whichever one is shown, so the limit is shared by
        /// dealer and customer items. Returns 0 if either list is null.
        /// </summary>
        private int CountFavourites()
        {
            if (_dealerConfigs == null || _customerConfigs == null)
            {
                return 0;
            }


            int count = 0;
            for (int i = 0; i < _dealerConfigs.Count; i++)
            {
                if (_dealerConfigs[i].IsFavourite == true)
                {
                    count++;
                }
            }
            for (int j = 0; j < _customerConfigs.Count; j++)
            {
                if (_customerConfigs[j].IsFavourite == true)
                {
                    count++;
                }
            }

            return count;
        }

        /// <summary>
        /// Writes "count / total"; for example, 3 favourites with total 8 give "3 / 8". The count
        /// is always recomputed, and only the total comes from the caller.
        /// </summary>
        public void SetFavoritesCount(int total)
        {
            int count = this.CountFavourites();
            if (FavouritesCount != null)
            {
                this.FavouritesCount.text = count.ToString() + " / " + total.ToString();
            }
        }

        /// <summary>
        /// Shows the update button while at least one item's IsFavourite differs from
        /// OldIsFavorite. Turning an item on and then off again returns it to its baseline and can
        /// hide the button.
        /// </summary>
        private void CheckShowUpdateFavouritesButton()
        {
            if (UpdateFavouritesButton != null)
            {
                // Build a list all all changed IsFavourite flags
                List<int> changedIndices = new List<int>();
                List<bool> changedValues = new List<bool>();
                this.GetChangedFavouriteConfigs(ref changedIndices, ref changedValues);

                // show the update button if the list is not empty
                UpdateFavouritesButton.gameObject.SetActive(changedIndices.Count > 0);
            }
        }

        /// <summary>
        /// Picking a new key starts ascending; picking the same key again flips direction. For
        /// example, name, name, then model gives directions 1, -1, then 1 for model.
        /// </summary>
        public void OrderByName()
        {
            if (_orderByIndex != ORDER_BY_NAME)
            {
                _orderByIndex = ORDER_BY_NAME;
                _orderByDir = 1;
            }
            else
            {
                _orderByDir *= -1;
            }

            this.OrderCurrentList();
        }

        public void OrderByModel()
        {
            if (_orderByIndex != ORDER_BY_MODEL)
            {
                _orderByIndex = ORDER_BY_MODEL;
                _orderByDir = 1;
            }
            else
            {
                _orderByDir *= -1;
            }

            this.OrderCurrentList();
        }

        public void OrderByDate()
        {
            if (_orderByIndex != ORDER_BY_DATE)
            {
                _orderByIndex = ORDER_BY_DATE;
                _orderByDir = 1;
            }
            else
            {
                _orderByDir *= -1;
            }

            this.OrderCurrentList();
        }
		/// <summary>
		/// Sets date order with an explicit direction instead of toggling: a positive value sorts
		/// ascending, anything else descending.
		/// </summary>
		public void OrderByDate(int orderDir)
		{
			_orderByIndex = ORDER_BY_DATE; 
			_orderByDir = orderDir;

			this.OrderCurrentList();
		}

		/// <summary>
		/// Sorts only the active list by the current key, then moves each row to y equal to minus
		/// its index times its own height. Separators show on every row but the last. For the
		/// dealer list, ORDER_BY_NAME keeps the current order while still repositioning rows.
		/// </summary>
		private  void OrderCurrentList()
        {
            switch (_activeList)
            {
                case ConfigListType.TYPE_DEALER:
                    switch (_orderByIndex)
                    {
						case ORDER_BY_NAME: break;
                        case ORDER_BY_MODEL: _dealerConfigs.Sort(CompareByModel); break;
                        case ORDER_BY_DATE: _dealerConfigs.Sort(CompareByDate); break;
                        default: break;
                    }
                    for (int i = 0; i < _dealerConfigs.Count; i++)
                    {
                        if (_dealerConfigs[i].ListItem != null)
                        {
                            RectTransform itemRectTransform = _dealerConfigs[i].ListItem.transform as RectTransform;
                            itemRectTransform.anchoredPosition = new Vector2(0.0f, -i * itemRectTransform.rect.height);
                            Transform go = _dealerConfigs[i].ListItem.transform.Find("Separator");
                            if (go != null)
                            {
                                go.gameObject.SetActive(i != (_dealerConfigs.Count - 1));
                            }
                        }
                    }

                    break;

                case ConfigListType.TYPE_CUSTOMERS:

                    switch (_orderByIndex)
                    {
                        case ORDER_BY_NAME: _customerConfigs.Sort(CompareByName); break;
                        case ORDER_BY_MODEL: _customerConfigs.Sort(CompareByModel); break;
                        case ORDER_BY_DATE: _customerConfigs.Sort(CompareByDate); break;
                        default: break;
                    }
                    for (int i = 0; i < _customerConfigs.Count; i++)
                    {
                        if (_customerConfigs[i].ListItem != null)
                        {
                            RectTransform itemRectTransform = _customerConfigs[i].ListItem.transform as RectTransform;
                            itemRectTransform.anchoredPosition = new Vector2(0.0f, -i * itemRectTransform.rect.height);
                            Transform go = _customerConfigs[i].ListItem.transform.Find("Separator");
                            if (go != null)
                            {
                                go.gameObject.SetActive(i != (_customerConfigs.Count - 1));
                            }
                        }
                    }

                    break;

                default:
                    break;
            }
        }


        /// <summary>
        /// Uses string.CompareTo, which compares by the current culture; the direction field is
        /// read on every comparison, so it must not change mid-sort.
        /// </summary>
        private int CompareByName(ConfigListItem a, ConfigListItem b)
        {
            return (_orderByDir > 0) ? a.ConfigName.CompareTo(b.ConfigName) : b.ConfigName.CompareTo(a.ConfigName);
        }

        private int CompareByModel(ConfigListItem a, ConfigListItem b)
        {
            return (_orderByDir > 0) ? a.ModelName.CompareTo(b.ModelName) : b.ModelName.CompareTo(a.ModelName);
        }

        /// <summary>
        /// Items with an empty APIDate compare equal to any item. Others are parsed with
        /// DateTime.Parse under the current culture on every comparison, which throws
        /// FormatException on text it cannot read.
        /// </summary>
        private int CompareByDate(ConfigListItem a, ConfigListItem b)
        {
            if (string.IsNullOrEmpty(a.APIDate) || string.IsNullOrEmpty(b.APIDate))
            {
                return 0;
            }
            DateTime aDate = DateTime.Parse(a.APIDate);
            DateTime bDate = DateTime.Parse(b.APIDate);
            return (_orderByDir > 0) ? aDate.CompareTo(bDate) : bDate.CompareTo(aDate);
        }

        /// <summary>
        /// Fills two parallel lists with the ConfigIndex and new value of each item whose live flag
        /// differs from its baseline, dealer items first. Both lists must be non-null and are
        /// cleared first.
        /// </summary>
        public void GetChangedFavouriteConfigs(ref List<int> indices, ref List<bool> values)
        {
            // Clear tempoorary lists
            indices.Clear();
            values.Clear();

            // Dealer configs
            for (int i = 0; i < _dealerConfigs.Count; i++)
            {
                if (_dealerConfigs[i].IsFavourite != _dealerConfigs[i].OldIsFavorite)
                {
                    indices.Add(_dealerConfigs[i].ConfigIndex);
                    values.Add(_dealerConfigs[i].IsFavourite);
                }
            }

            // Customer configs
            for (int i = 0; i < _customerConfigs.Count; i++)
            {
                if (_customerConfigs[i].IsFavourite != _customerConfigs[i].OldIsFavorite)
                {
                    indices.Add(_customerConfigs[i].ConfigIndex);
                    values.Add(_customerConfigs[i].IsFavourite);
                }
            }
        }

        /// <summary>
        /// Commits the live favourite flags as the new baseline, so GetChangedFavouriteConfigs then
        /// returns nothing, and hides the update button. Besides the constructors, only this method
        /// sets OldIsFavorite.
        /// </summary>
        public void UpdateFavouriteConfigs()
        {
            // Dealer configs
            for (int i = 0; i < _dealerConfigs.Count; i++)
            {
                _dealerConfigs[i].OldIsFavorite = _dealerConfigs[i].IsFavourite;
            }

            // Customer configs
            for (int i = 0; i < _customerConfigs.Count; i++)
            {
                _customerConfigs[i].OldIsFavorite = _customerConfigs[i].IsFavourite;
            }

            // Turn off the update button
            if (UpdateFavouritesButton != null)
            {
                UpdateFavouritesButton.gameObject.SetActive(false);
            }
        }
    }
}
