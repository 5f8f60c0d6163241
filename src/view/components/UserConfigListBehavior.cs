/*
 * Shows a list of saved bike configurations. Init builds one row per ConfigListItem by cloning a
 * template under ConfigList, stacking rows downward from the top at the template's height. Each
 * row gets its named child texts filled in and a click listener that reports the item's
 * ConfigIndex through OnBikeSelected. Each built row is stored back into its item's ListItem.
 * SetUIData sets the title, the close button's data and the themes of the two list lines, and
 * after Start the close button's clicks reach OnClick.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components
{
    internal class UserConfigListBehavior : MonoBehaviour
    {
        // Delegados

        public delegate void OnMenuButtonClickType(string id);
        /// <summary>
        /// The id passed is always empty; the index is the item's ConfigIndex, not its position in
        /// the list.
        /// </summary>
        public delegate void OnBikeSelectedType(string id, int index);

        // Miembros

        public OnMenuButtonClickType OnClick;
        public OnBikeSelectedType    OnBikeSelected;

        public SmallIconButtonBehavior CloseButton;

        public Text  Title;
        public Image TopListLine;
        public Image BottomListLine;

        public GameObject ConfigList;
        public GameObject ConfigItemTemplate;

        /// <summary>
        /// Holds the very list given to Init, and its items receive their row GameObject through
        /// ListItem.
        /// </summary>
        private List<DealerGarageViewBehavior.ConfigListItem> _configs;

        // Métodos

        private void Start()
        {
            if (CloseButton != null)
            {
                CloseButton.OnClick = OnButtonClick;
            }
        }

        public void Init(List<DealerGarageViewBehavior.ConfigListItem> configs)
        {
            PopulateConfigs(configs);
        }

        // Métodos públicos

        public void SetUIData(Hashtable data)
        {
            if (Title != null)
            {
                Title.text = (string)((Hashtable)data["title"])["label"];
            }

            if (CloseButton != null)
            {
                CloseButton.SetData((Hashtable)data["closeButton"]);
                CloseButton.ApplyTheme();
            }

            if (TopListLine != null)
            {
                var themer = TopListLine.gameObject.GetComponent<SpriteThemer>();
                if (themer != null)
                {
                    themer.ApplyTheme();
                }
            }

            if (BottomListLine != null)
            {
                var themer = BottomListLine.gameObject.GetComponent<SpriteThemer>();
                if (themer != null)
                {
                    themer.ApplyTheme();
                }
            }
        }

        // Métodos privados

        private void PopulateConfigs(List<DealerGarageViewBehavior.ConfigListItem> configs)
        {
            _configs = configs;
            // A null list is stored as-is and builds nothing, which also leaves the container's
            // height unchanged.
            if (_configs == null)
            {
                return;
            }

            // The list is kept even when the container or template is missing, but no rows are
            // built.
            if (ConfigList == null || ConfigItemTemplate == null)
            {
                return;
            }

            // Every row takes the template's height, which drives both row offsets and the final
            // container size.
            float itemHeight = (ConfigItemTemplate.transform as RectTransform).rect.height;

            for (int i = 0; i < _configs.Count; i++)
            {
                // The row is a clone, so the template itself can stay inactive; SetActive(true)
                // shows only the clone.
                var listItem = Instantiate(ConfigItemTemplate) as GameObject;
                // SetParent keeps world placement by default, so scale and layout are reset
                // explicitly below.
                listItem.transform.SetParent(ConfigList.transform);
                listItem.SetActive(true);

                var rect = listItem.transform as RectTransform;
                // The top-centre pivot and anchors stretched along the top edge, together with a
                // zero sizeDelta, make the row as wide as the list. Each row then sits i
                // row-heights down: with a height of 80, the third row (i = 2) lands at y = -160.
                rect.pivot       = new Vector2(0.5f, 1.0f);
                rect.anchorMin   = new Vector2(0.0f, 1.0f);
                rect.anchorMax   = new Vector2(1.0f, 1.0f);
                rect.sizeDelta   = Vector2.zero;
                rect.anchoredPosition = new Vector2(0, -i * itemHeight);
                rect.localScale     = new Vector3(1.0f, 1.0f, 1.0f);
                // Zeroing sizeDelta also zeroed the height, so it is set back to the template
                // height here.
                rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, itemHeight);

                _configs[i].ListItem = listItem;

                Transform child = null;

                // Each child is looked up by name, and a missing child or a missing Text is simply
                // skipped.
                child = listItem.transform.Find("ConfigName");
                if (child != null)
                {
                    var namectrl = child.gameObject.GetComponent<Text>();
                    if (namectrl != null)
                    {
                        namectrl.text = _configs[i].ConfigName;
                    }
                }

                child = listItem.transform.Find("ConfigDate");
                if (child != null)
                {
                    var dateCtrl = child.gameObject.GetComponent<Text>();
                    if (dateCtrl != null)
                    {
                        dateCtrl.text = _configs[i].Date;
                    }
                }

                child = listItem.transform.Find("ModelName");
                if (child != null)
                {
                    var modelCtrl = child.gameObject.GetComponent<Text>();
                    if (modelCtrl != null)
                    {
                        modelCtrl.text = _configs[i].ModelName;
                    }
                }

                child = listItem.transform.Find("DealerName");
                if (child != null)
                {
                    var dealerCtrl = child.gameObject.GetComponent<Text>();
                    if (dealerCtrl != null)
                    {
                        dealerCtrl.text = _configs[i].DealerName;
                    }
                }

                child = listItem.transform.Find("Price");
                if (child != null)
                {
                    var priceCtrl = child.gameObject.GetComponent<Text>();
                    if (priceCtrl != null)
                    {
                        priceCtrl.text = _configs[i].Price;
                    }
                }

                child = listItem.transform.Find("DealerConfigMarker");
                if (child != null)
                {
                    var themer = child.gameObject.GetComponent<SpriteThemer>();
                    if (themer != null)
                    {
                        themer.ApplyTheme();
                    }

                    // The marker is visible only for items whose DealerName is non-empty.
                    child.gameObject.SetActive(!string.IsNullOrEmpty(_configs[i].DealerName));
                }

                child = listItem.transform.Find("InputButton");
                var inputble = (child != null) ? child.gameObject.GetComponent<Button>() : null;
                if (inputble != null)
                {
                    // A fresh local in each loop pass means every listener captures its own item's
                    // ConfigIndex rather than a shared variable.
                    int configIndex = 0;
                    configIndex = _configs[i].ConfigIndex;
                    inputble.onClick.AddListener(() => OnConfigClicked(configIndex));
                }

                // The last row hides its Separator so that no line trails below the list.
                if (i == (_configs.Count - 1))
                {
                    child = listItem.transform.Find("Separator");
                    if (child != null)
                    {
                        child.gameObject.SetActive(false);
                    }
                }
            }

            // The container grows to cover all rows, so 5 rows of height 80 give 400. An empty
            // list sets the height to 0.
            float listHeight = _configs.Count * itemHeight;
            (ConfigList.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, listHeight);
        }

        private void OnButtonClick(string id)
        {
            if (OnClick != null)
            {
                OnClick(id);
            }
        }

        private void OnConfigClicked(int index)
        {
            if (OnBikeSelected != null)
            {
                // The handler is skipped when no listener is set.
                OnBikeSelected(string.Empty, index);
            }
        }
    }
}
