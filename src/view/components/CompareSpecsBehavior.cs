/*
 * Builds a two-column spec comparison from rows instantiated under SpecsList: a category header,
 * then one row per spec label. AddBikeSpecifications pairs left and right specs by label and
 * appends right-only labels afterwards. It places every row by hand from a running vertical
 * offset, then resizes the list and the scroll content to fit. FillItemData writes one row's texts
 * and themes. The offset and the created objects persist between calls, so ClearSpecifications
 * must run before a new comparison can start at the top again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using PureMVC.Patterns;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.input;
using alsanex.ralleria.application;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.controller.commands;
using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components
{
	internal class CompareSpecsBehavior : MonoBehaviour
	{	
		public GameObject SpecsCategoryTemplate;
		public GameObject SpecsItemTemplate;
		public GameObject Content;
		public GameObject TopFixed;
		public GameObject SpecsList;
		/// <summary>
		/// Running downward offset in pixels from the top of SpecsList; it keeps growing across
		/// AddBikeSpecifications calls and is reset to zero only by ClearSpecifications, and only
		/// when rows exist.
		/// </summary>
		private float listHeight;
		/// <summary>
		/// Every header and row created so far, so ClearSpecifications can destroy them together.
		/// </summary>
		private ArrayList _items = new ArrayList();
		
		public void SetUIData(Hashtable data)
		{
		}
		
		/// <summary>
		/// The "valueLeft", "valueRight" and "label" children are optional and skipped when
		/// missing, while "lineLeft" and "lineRight" are expected to exist. The separator lines are
		/// hidden on a block's last row and themed on every other row. Returns the same object so
		/// the caller can add it to _items in one expression.
		/// </summary>
		private GameObject FillItemData(GameObject newItem, string label, string valueLeft, string valueRight, bool lastItem)
		{
			Transform	lButtonTransform;			
			// Plain string comparison, so an empty side for a label present on only one model also
			// counts as different.
			bool		isDifferent = valueLeft != valueRight;
			
			lButtonTransform = newItem.transform.Find("valueLeft");
			Text lValueLeft = lButtonTransform != null ? lButtonTransform.gameObject.GetComponent<Text>() : null;
			if (lValueLeft != null)
			{
				lValueLeft.text = valueLeft;
				
				LabelThemer lLableThemer = lValueLeft.gameObject.GetComponent<LabelThemer>();
				if (lLableThemer != null)
				{
					lLableThemer.ApplyTheme();
				}
				
				// The colour is assigned after ApplyTheme, so it is the value a differing row ends
				// with.
				if (isDifferent)
					lValueLeft.color = new Color(255, 255, 255, 255);
			}
			
			lButtonTransform = newItem.transform.Find("valueRight");
			Text lValueRight = lButtonTransform != null ? lButtonTransform.gameObject.GetComponent<Text>() : null;
			if (lValueRight != null)	
			{
				lValueRight.text = valueRight;
				
				LabelThemer lLableThemer = lValueRight.gameObject.GetComponent<LabelThemer>();
				if (lLableThemer != null)
				{
					lLableThemer.ApplyTheme();
				}
				
				if (isDifferent)
					lValueRight.color = new Color(255, 255, 255, 255);
			}
			
			lButtonTransform = newItem.transform.Find("label");
			Text lLabel = lButtonTransform != null ? lButtonTransform.gameObject.GetComponent<Text>() : null;
			if (lLabel != null)
			{
				lLabel.text = label;
			}
			
			lButtonTransform = newItem.transform.Find("lineLeft");
			if (lastItem)
			{
				lButtonTransform.gameObject.SetActive(false);
			}
			else
			{
				SpriteThemer lSpriteThemerLeft = lButtonTransform.gameObject.GetComponent<SpriteThemer>();
				if (lSpriteThemerLeft != null)
				{
					lSpriteThemerLeft.ApplyTheme();
				}
			}
			
			lButtonTransform = newItem.transform.Find("lineRight");
			if (lastItem)
			{
				lButtonTransform.gameObject.SetActive(false);
			}
			else
			{
				SpriteThemer lSpriteThemerRight = lButtonTransform.gameObject.GetComponent<SpriteThemer>();
				if (lSpriteThemerRight != null)
				{
					lSpriteThemerRight.ApplyTheme();
				}
			}
			
			return newItem;
		}
		
		
		/// <summary>
		/// Destroys every created header and row and restarts the offset at zero; with nothing
		/// created, listHeight is left as it is.
		/// </summary>
		public void ClearSpecifications()
		{
			if (_items != null && _items.Count > 0) 
			{
				foreach(GameObject o in _items) 
				{
					Destroy(o);
				}
				listHeight = 0.0f;
				_items.Clear();
			}
		}
		/// <summary>
		/// Appends one category block below whatever the list already holds, and does nothing
		/// unless the templates, containers and both spec sets are present. accessoriesListHeight
		/// is extra space above the block; it is added to listHeight, so it also shifts later
		/// blocks. Every spec item must hold at least one value, since only Values[0] is shown.
		/// </summary>
		public void AddBikeSpecifications(ModelSpecsVO aLeftSpecs, ModelSpecsVO aRightSpecs, string category, float accessoriesListHeight)
		{			
			if (SpecsCategoryTemplate != null && SpecsItemTemplate != null && Content != null && SpecsList != null && aLeftSpecs != null && aRightSpecs != null)
			{
				float specsItemHeight = (SpecsItemTemplate.transform as RectTransform).rect.height;
				
				RectTransform content = Content.transform as RectTransform;
				
				// Top-left pivot with anchors stretched along the top edge: width follows the
				// parent, and a negative anchoredPosition.y moves the element down from the top.
				// Every row below uses the same setup.
				content.pivot		= new Vector2(0.0f, 1.0f);
				content.anchorMin	= new Vector2(0.0f, 1.0f);
				content.anchorMax	= new Vector2(1.0f, 1.0f);
				content.sizeDelta	= Vector2.zero;
				content.anchoredPosition = new Vector2(0, 0);
				content.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				
				RectTransform topFixed = TopFixed.transform as RectTransform;
				float specsCategoryHeight = (SpecsCategoryTemplate.transform as RectTransform).rect.height;
				GameObject newCategory = Instantiate(SpecsCategoryTemplate) as GameObject;
				newCategory.transform.SetParent(SpecsList.transform);
				Transform categoryChildTransform = null;
				newCategory.SetActive(true);
				
				categoryChildTransform = newCategory.transform.Find("lineDown");
				if (categoryChildTransform != null)
				{
					SpriteThemer lSpriteThemer = categoryChildTransform.gameObject.GetComponent<SpriteThemer>();
					if (lSpriteThemer != null)
					{
						lSpriteThemer.ApplyTheme();
					}
				}
				
				categoryChildTransform = newCategory.transform.Find("label");
				Text lLabel = categoryChildTransform != null ? categoryChildTransform.gameObject.GetComponent<Text>() : null;
				if (lLabel != null)	
				{	
					lLabel.text = category;
				}
				
				RectTransform instantiatedCategory = newCategory.transform as RectTransform;
			
				instantiatedCategory.pivot			= new Vector2(0.0f, 1.0f);
				instantiatedCategory.anchorMin		= new Vector2(0.0f, 1.0f);
				instantiatedCategory.anchorMax		= new Vector2(1.0f, 1.0f);
				instantiatedCategory.sizeDelta		= Vector2.zero;
				// On a first call with listHeight 0 and accessoriesListHeight 200, the header sits
				// at y = -210, leaving a 10 pixel gap above it.
				instantiatedCategory.anchoredPosition = new Vector2(0, -accessoriesListHeight - listHeight - 10.0f);
				instantiatedCategory.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				
				instantiatedCategory.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, specsCategoryHeight);	
					
				_items.Add(newCategory);
			
				RectTransform specsList = SpecsList.transform as RectTransform;

				// Rows add their own height before being placed, so continuing the example with 40
				// pixel rows, the first row lands at -240 and the next at -280.
				listHeight = listHeight + accessoriesListHeight;

				// Starts as a copy of every right-side item; each one matched by a left label is
				// removed, so what remains are labels only the right model has.
				List<ModelSpecsItemVO> leftOnly = new List<ModelSpecsItemVO>();
				
				foreach (ModelSpecsItemVO right in aRightSpecs.Specs)
				{
					leftOnly.Add(right);
				}
				
				for (int k = 0; k < aLeftSpecs.Specs.Count; k++)
				{
					ModelSpecsItemVO leftSpecsItem = aLeftSpecs.Specs[k];
					
					// With duplicate labels on the right the last one wins, and the removal below
					// drops only one entry with that label.
					ModelSpecsItemVO rightSpecsItem = aRightSpecs.Specs.FindLast( (ModelSpecsItemVO item) => {return(item.Label == aLeftSpecs.Specs[k].Label);});
					
					string rightValue;
					
					if (rightSpecsItem != null) 
					{
						rightValue = rightSpecsItem.Values[0];
						leftOnly.Remove(leftOnly.FindLast( (ModelSpecsItemVO item) => {return(item.Label == rightSpecsItem.Label);}));
					}
					else 
					{
						rightValue = string.Empty;
					}

					GameObject specsItem = Instantiate(SpecsItemTemplate) as GameObject;
					specsItem.transform.SetParent(SpecsList.transform);
					specsItem.SetActive(true);
					
					listHeight = listHeight + specsItemHeight;
					
					RectTransform specsItemRect = specsItem.transform as RectTransform;
			
					specsItemRect.pivot			= new Vector2(0.0f, 1.0f);
					specsItemRect.anchorMin		= new Vector2(0.0f, 1.0f);
					specsItemRect.anchorMax		= new Vector2(1.0f, 1.0f);
					specsItemRect.sizeDelta		= Vector2.zero;
					specsItemRect.anchoredPosition = new Vector2(0, -listHeight);
					specsItemRect.localScale = new Vector3(1.0f, 1.0f, 1.0f);
				
					specsItemRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, specsItemHeight);
					
					// The last left row closes the block only when no right-only rows follow it.
					bool lastItem = false;
					if (k + 1 == aLeftSpecs.Specs.Count)
					{
						if (leftOnly.Count == 0)
						{
							lastItem = true;
						}
					}
								
					_items.Add(FillItemData(specsItem, leftSpecsItem.Label, leftSpecsItem.Values[0], rightValue, lastItem));
				}
				
				
				// Right-only rows come after all left rows and get an empty left value, so they
				// always count as different.
				if (leftOnly.Count > 0)
				{
					foreach (ModelSpecsItemVO rightSpecsItem in leftOnly)
					{	
						GameObject specsItem = Instantiate(SpecsItemTemplate) as GameObject;
						specsItem.transform.SetParent(SpecsList.transform);
						specsItem.SetActive(true);
						
						listHeight = listHeight + specsItemHeight;
						
						RectTransform specsItemRect = specsItem.transform as RectTransform;
				
						specsItemRect.pivot			= new Vector2(0.0f, 1.0f);
						specsItemRect.anchorMin		= new Vector2(0.0f, 1.0f);
						specsItemRect.anchorMax		= new Vector2(1.0f, 1.0f);
						specsItemRect.sizeDelta		= Vector2.zero;
						specsItemRect.anchoredPosition = new Vector2(0, -listHeight);
						specsItemRect.localScale = new Vector3(1.0f, 1.0f, 1.0f);
					
						specsItemRect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, specsItemHeight);
						
						bool lastItem = false;
						// IndexOf finds the first equal entry, so this marks the row whose item
						// sits at the end of the remaining list.
						if (leftOnly.IndexOf(rightSpecsItem) == leftOnly.Count - 1)
						{
							lastItem = true;
						}
						_items.Add(FillItemData(specsItem, rightSpecsItem.Label, string.Empty, rightSpecsItem.Values[0], lastItem));
					}
				}
				
				// One extra row height of padding at the bottom, plus 10 more when sizing the
				// list.
				listHeight = listHeight + specsItemHeight;
				
				specsList.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, listHeight + 10.0f);
				
				// The scroll content has to cover the fixed top area plus the list, so its height
				// is recomputed only after the list has been resized.
				content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, topFixed.rect.height + specsList.rect.height + 10.0f);
			}
		}
	}
}
