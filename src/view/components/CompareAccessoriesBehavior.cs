/*
 * Lays out a two-column comparison of parts. Each non-default part in the left and right lists
 * becomes a row copied from the matching template, filled with its image, name, number and price,
 * and stacked under the fixed header. CreateAccessoriesList first destroys the rows from the
 * previous call, which _partItems tracks, and then builds both columns, using the left template's
 * height as the shared row height. It places the price disclaimer and the specs header below the
 * taller column and returns the total content height, so the caller can size its scroll area. The
 * header show and hide methods only toggle three children of TopFixed.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using alsanex.ralleria.view.components.ui_themers;
using alsanex.ralleria.model.vo;
using System.Collections.Generic;
using Logger = alsanex.ralleria.utilities.logging.Logger;

namespace alsanex.ralleria.view.components
{
    internal class CompareAccessoriesBehavior : MonoBehaviour
    {
        public GameObject SpecsList;
        public GameObject TopFixed;
        public GameObject LeftItemTemplate;
        public GameObject RightItemTemplate;
        public GameObject Disclaimer;
        public GameObject SpecsHeaderTemplate;
        /// <summary>
        /// Holds every row created by CreateContentList in both columns; ClearAccessoriesList
        /// destroys them and empties the list.
        /// </summary>
        private ArrayList _partItems = new ArrayList();

        /// <summary>
        /// Fills one left-column row and returns the same object so the caller can add it to
        /// _partItems.
        /// </summary>
        private GameObject FillLeftItemData(GameObject newItem, PartVO partVO, bool lastItem)
        {
            Transform _child;

            // load image
            _child = newItem.transform.Find("imageAccessoryLeft");
            Image imgPart = (_child != null) ? _child.GetComponent<Image>() : null;
            if (imgPart != null)
            {
                try
                {
                    string partCode = string.Empty;
                    // With zero or one color the part ID names the image; with two or more colors,
                    // the selected color's variation part code does.
                    if (partVO.Colors != null && partVO.Colors.Count > 1)
                    {
                        int selectedColorIndex = partVO.GetSelectedColorIndex();
                        partCode = partVO.Colors[selectedColorIndex].VariationPartCode;
                    }
                    else
                    {
                        partCode = partVO.ID;
                    }
                    
                    // Loads PartImages/<code> from a Resources folder and uses the shared fallback
                    // sprite when no sprite has that name.
                    var texture = Resources.Load<Sprite>(
                        "PartImages/" + partCode);
                    if (texture == null)
                    {
                        texture = Resources.Load<Sprite>(
                        "PartImages/fallback");
                    }
                    imgPart.sprite = texture;
                }
                catch (Exception e)
                {
                    // Any exception while loading is logged with the part ID, and the image keeps
                    // its previous sprite.
                    Logger.Log("part image not found: {0}", partVO.ID,e);
                }

            }

            // part name
            _child = newItem.transform.Find("partAccessorieLeftLabel");
            Text textPartName = (_child != null) ? _child.gameObject.GetComponent<Text>() : null;
            if (textPartName != null)
            {
                textPartName.text = partVO.Name;
            }

            // part id
            _child = newItem.transform.Find("partAccessorieLeftNumber");
            Text textPartNumber = (_child != null) ? _child.gameObject.GetComponent<Text>() : null;
            if (textPartNumber != null)
            {
                if (partVO.Colors != null && partVO.Colors.Count > 1)
                {
                    int selectedColorIndex = partVO.GetSelectedColorIndex();
                    // For multi-color parts the number label joins the variation code and the
                    // color's Name with " | ".
                    textPartNumber.text = partVO.Colors[selectedColorIndex].VariationPartCode +
                                          " | " + partVO.Colors[selectedColorIndex].Name;
                }
                else
                {
                    textPartNumber.text = partVO.ID;
                }
            }

            // price
            _child = newItem.transform.Find("partAccessorieLeftPrice");
            Text textPartPrice = (_child != null) ? _child.gameObject.GetComponent<Text>() : null;
            if (textPartPrice != null)
            {
                textPartPrice.text = partVO.GetPriceString();
            } 

            // check line
            _child = newItem.transform.Find("lineLeft");
            // The separator line is hidden under the last row; every other row gets its line
            // themed.
            if (lastItem)
            {
                _child.gameObject.SetActive(false);
            }
            else
            {
                SpriteThemer themer = _child.gameObject.GetComponent<SpriteThemer>();
                if (themer != null)
                {
                    themer.ApplyTheme();
                }
            }

            return newItem;
        }

        /// <summary>
        /// Right-column counterpart of FillLeftItemData: the image always comes from the part ID
        /// and is skipped when the ID is null, and the number shows the ID with SelectedColorKey
        /// instead of variation data.
        /// </summary>
        private GameObject FillRightItemData(GameObject newItem, PartVO partVO, bool lastItem)
        {
            Transform _child;

            // load image
            _child = newItem.transform.Find("imageAccessoryRight");
            Image imgPart = (_child != null) ? _child.GetComponent<Image>() : null;
            if (imgPart != null)
            {
                try
                {
                    Sprite texture = null;
                    if (partVO.ID != null)
                    {
                        texture = Resources.Load<Sprite>(
                            "PartImages/" + partVO.ID);
                    }
                    if (texture == null)
                    {
                        texture = Resources.Load<Sprite>(
                            "PartImages/fallback");
                    }

                    imgPart.sprite = texture;
                }
                catch (Exception e)
                {
                    Logger.Log("part image not found: {0}", partVO.ID,e);
                }
            }

            // part name
            _child = newItem.transform.Find("partAccessorieRightLabel");
            Text textPartName = (_child != null) ? _child.gameObject.GetComponent<Text>() : null;
            if (textPartName != null)
            {
                textPartName.text = partVO.Name;
            }

            // part id
            _child = newItem.transform.Find("partAccessorieRightNumber");
            Text textPartNumber = (_child != null) ? _child.gameObject.GetComponent<Text>() : null;
            if (textPartNumber != null)
            {
                textPartNumber.text = partVO.ID + " | " + partVO.SelectedColorKey;
            }

            // price
            _child = newItem.transform.Find("partAccessorieRightPrice");
            Text textPartPrice = (_child != null) ? _child.gameObject.GetComponent<Text>() : null;
            if (textPartPrice != null)
            {
                textPartPrice.text = partVO.GetPriceString();
            }

            // check line
            _child = newItem.transform.Find("lineRight");
            if (lastItem)
            {
                _child.gameObject.SetActive(false);
            }
            else
            {
                SpriteThemer themer = _child.gameObject.GetComponent<SpriteThemer>();
                if (themer != null)
                {
                    themer.ApplyTheme();
                }
            }

            return newItem;
        }

        /// <summary>
        /// Requires TopFixed to have children named addedAccessoriesLabel, lineLeft and lineRight.
        /// </summary>
        public void HideAccessoriesHeader()
        {
            // Text header label
            Transform _child;
            _child = TopFixed.transform.Find("addedAccessoriesLabel");
            _child.gameObject.SetActive(false);

            // Left line
            _child = TopFixed.transform.Find("lineLeft");
            _child.gameObject.SetActive(false);

            // Right line
            _child = TopFixed.transform.Find("lineRight");
            _child.gameObject.SetActive(false);
        }
        
        public void ShowAccessoriesHeader()
        {
            // Text header label
            Transform _child;
            _child = TopFixed.transform.Find("addedAccessoriesLabel");
            _child.gameObject.SetActive(true);

            // Left line
            _child = TopFixed.transform.Find("lineLeft");
            _child.gameObject.SetActive(true);

            // Right line
            _child = TopFixed.transform.Find("lineRight");
            _child.gameObject.SetActive(true);
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so the old rows still exist while new ones
        /// are built in the same call.
        /// </summary>
        public void ClearAccessoriesList()
        {
            // Clear previous parts
            if (_partItems != null && _partItems.Count > 0)
            {
                foreach (GameObject partItem in _partItems)
                {
                    Destroy(partItem);
                }

                _partItems.Clear();
            }
        }
        
        /// <summary>
        /// Worked example: with 3 shown left parts, 5 shown right parts and a row height of 100,
        /// the content height is 500. The disclaimer goes to y = -550, the specs header to y =
        /// -(disclaimer height) - 550, and the method returns header height + disclaimer height +
        /// 50 + 500.
        /// </summary>
        public float CreateAccessoriesList(List<PartVO> aLeftParts, List<PartVO> aRightParts)
        {
            ClearAccessoriesList();

            // The left template's height sets the row spacing of both columns and the vertical
            // offsets computed below.
            float _itemHeight = (LeftItemTemplate.transform as RectTransform).rect.height;

            if (LeftItemTemplate != null && SpecsList != null)
            {
                CreateContentList(SpecsList, LeftItemTemplate, aLeftParts, _itemHeight);
            }

            if (RightItemTemplate != null && SpecsList != null)
            {
                CreateContentList(SpecsList, RightItemTemplate, aRightParts, _itemHeight);
            }

            // Calculate content size of custom parts
            int _leftShownCount = aLeftParts.FindAll(p => !p.DefaultPart).Count;
            int _rightShownCount = aRightParts.FindAll(p => !p.DefaultPart).Count;
            float finalContentHeight = (_leftShownCount > _rightShownCount) ? _leftShownCount : _rightShownCount;
            finalContentHeight *= _itemHeight;


            // Here we place the disclaimer of the price because it's edttable
            RectTransform _disclaimerRT = Disclaimer.transform as RectTransform;
            // Half a row of gap separates the last row from the disclaimer.
            _disclaimerRT.anchoredPosition = new Vector2(0, -finalContentHeight - (_itemHeight / 2));

            // Here we place the title label of the parts description
            RectTransform _specHeaderRT = SpecsHeaderTemplate.transform as RectTransform;
            _specHeaderRT.anchoredPosition =
                new Vector2(0,
                    -_disclaimerRT.rect.height - finalContentHeight -
                    (_itemHeight / 2));

            finalContentHeight = _specHeaderRT.rect.height + _disclaimerRT.rect.height + (_itemHeight / 2) +
                                 finalContentHeight;

            RectTransform _topFixedRectTransform = TopFixed.transform as RectTransform;
            RectTransform _specsContentRectTransform = SpecsList.transform as RectTransform;


            // Anchors the list to the top edge at full width and moves it down by TopFixed's
            // height, so the rows start just below the fixed header.
            _specsContentRectTransform.pivot = new Vector2(0, 1);
            _specsContentRectTransform.anchorMin = new Vector2(0, 1);
            _specsContentRectTransform.anchorMax = new Vector2(1, 1);
            _specsContentRectTransform.sizeDelta = Vector2.zero;
            _specsContentRectTransform.anchoredPosition =
                new Vector2(0, -_topFixedRectTransform.rect.height);
            _specsContentRectTransform.localScale = new Vector3(1, 1, 1);

            return finalContentHeight;
        }

        /// <summary>
        /// j counts only shown parts, so default parts leave no gaps: parts [custom, default,
        /// custom] land at y = 0 and y = -itemHeight.
        /// </summary>
        private void CreateContentList(GameObject ListContent, GameObject ItemTemplate, List<PartVO> parts,
            float itemHeight)
        {
            int j = 0;
            float _newItemPosY = 0;
            foreach (var p in parts)
            {
                if (!p.DefaultPart)
                {
                    var newItem = Instantiate(ItemTemplate) as GameObject;
                    // SetParent keeps the world transform by default, which is why the scale is
                    // reset to 1 below.
                    newItem.transform.SetParent(ListContent.transform);
                    newItem.SetActive(true);

                    //
                    // LAYOUT
                    //

                    // Here we place each item from left to right and one per row
                    float _itemWidth = (ListContent.transform as RectTransform).rect.width;

                    RectTransform _newItemRT = newItem.transform as RectTransform;

                    // Uses a top-left pivot with anchors stretched along the top edge; sizeDelta
                    // is cleared, and the exact width and height are then set with
                    // SetSizeWithCurrentAnchors.
                    _newItemRT.pivot = new Vector2(0, 1);
                    _newItemRT.anchorMin = new Vector2(0, 1);
                    _newItemRT.anchorMax = new Vector2(1, 1);
                    _newItemRT.sizeDelta = Vector2.zero;

                    _newItemRT.localScale = new Vector3(1, 1, 1);

                    _newItemPosY = -j * itemHeight;
                    // The column is chosen by comparing the template with LeftItemTemplate, and
                    // any other template is laid out as the right column. The lastItem flag is
                    // true only when p sits at the final index of the full parts list, default
                    // parts included.
                    if (ItemTemplate == LeftItemTemplate)
                    {
                        _newItemRT.anchoredPosition = new Vector2(0, _newItemPosY);
                        // With a list 406 units wide, left rows are 200 wide at x = 0 and right
                        // rows are 203 wide starting at x = 200.
                        _newItemRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                            _itemWidth / 2.03f); // half width minus a small margin
                        _newItemRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                            itemHeight); // a fixed distance

                        // Fill item data
                        _partItems.Add(FillLeftItemData(newItem, p, (parts.IndexOf(p) + 1) == parts.Count));
                    }
                    else
                    {
                        _newItemRT.anchoredPosition = new Vector2(_itemWidth / 2.03f + 0f,
                            _newItemPosY); // half width plus same small margin
                        _newItemRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal,
                            _itemWidth / 2f); // half width
                        _newItemRT.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical,
                            itemHeight); // a fixed distance

                        // Fill item data
                        _partItems.Add(FillRightItemData(newItem, p, (parts.IndexOf(p) + 1) == parts.Count));
                    }

                    j++;
                }
            }
        }
    }
}
