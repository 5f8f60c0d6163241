/*
 * Shows the bikes that can be picked for a comparison and reports the choice through OnItemClicked
 * and the back button through OnClick. SetUIData sets the title and stores three subtitles.
 * CreateSelectionList picks a subtitle for the compare side, clears the old list, fetches all
 * bikes and sizes the container. Update then adds rows one per frame, skipping the bike already
 * chosen for the other side. Row images come from bundled resources or, for saved bikes, from
 * screenshot files loaded in a coroutine whose textures are destroyed on clear or destroy.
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
	internal class SelectCompareBikeBehavior : MonoBehaviour
	{
		public delegate void OnMenuButtonClickType(string id);
		public OnMenuButtonClickType OnClick;
		
		public delegate void OnItemClickedType(ModelConfigVO modelConfig);
		public OnItemClickedType OnItemClicked;
		
		public GameObject BikeList;
		public GameObject ItemTemplate;
		
		protected SmallIconButtonBehavior _backButton;
		
		protected BigIconButtonBehavior			_listItem;
		private Text							_titleLabel;
		private Text							_subTitleLabel;
		private CompareParams					_compareParams;
		/// <summary>
		/// Stays null until CreateSelectionList fetches it, which keeps Update idle.
		/// </summary>
		private List<ModelConfigVO>				bikes;
		private ArrayList						_bikeItems = new ArrayList();
		/// <summary>
		/// Textures created from screenshot files at runtime; they are not released with their
		/// GameObjects, so they are destroyed explicitly.
		/// </summary>
		private List<Texture2D>					_loadedTextures = new List<Texture2D>();
		private float							itemHeight;
		/// <summary>
		/// Counts rows actually placed and picks each row's vertical slot, while bikeIndex counts
		/// bikes examined; they differ once a bike is skipped.
		/// </summary>
		private int								loadIndex;
		private int								bikeIndex;
		private bool							_isPopulated;
		private string							genericSubTitle = string.Empty;
		private string							firstBikeSubTitle = string.Empty;
		private string							secondBikeSubTitle = string.Empty;
		
		public void Awake()
		{
			Transform	lButtonTransform;			
			
			// Back button
			lButtonTransform = transform.Find("BackButton");
			_backButton = lButtonTransform != null ? lButtonTransform.gameObject.GetComponent<SmallIconButtonBehavior>() : null;
			
			if (_backButton != null)
			{
				_backButton.OnClick=OnSimpleButtonClicked;
			}		

			lButtonTransform = transform.Find("TitleLabel");			
			_titleLabel = lButtonTransform != null ? lButtonTransform.gameObject.GetComponent<Text>() : null;

			lButtonTransform = transform.Find("SubTitleLabel");			
			_subTitleLabel = lButtonTransform != null ? lButtonTransform.gameObject.GetComponent<Text>() : null;
		}
		
		private void OnSimpleButtonClicked(string id) 
		{ 
			if (OnClick != null) 
				OnClick(id);
		}
		
		private void OnBikeItemClicked(ModelConfigVO modelConfig)
		{
			if (OnItemClicked != null) 
				OnItemClicked(modelConfig);
		}
		
		/// <summary>
		/// Expects the keys "backButton", "title", "subTitleGeneric", "subTitleFirstBike" and
		/// "subTitleSecondBike". The stored subtitles are read later by CreateSelectionList, so
		/// this must be called first.
		/// </summary>
		public void SetUIData(Hashtable data)
		{
			if (_backButton != null)
			{
				_backButton.SetData((Hashtable)data["backButton"]);
				_backButton.ApplyTheme();
			}

			if (_titleLabel != null)
			{
				_titleLabel.text = (string)data["title"];
			}
			
			if (_subTitleLabel != null)
			{
				_subTitleLabel.text = (string)data["subTitleGeneric"];
				
				LabelThemer lLableThemer = _subTitleLabel.gameObject.GetComponent<LabelThemer>();
				if (lLableThemer != null)
				{
					lLableThemer.ApplyTheme();
				}
			}
			
			genericSubTitle = (string)data["subTitleGeneric"];
			firstBikeSubTitle = (string)data["subTitleFirstBike"];
			secondBikeSubTitle = (string)data["subTitleSecondBike"];
		}
		
		public void CreateSelectionList(CompareParams compareParams, bool secondSelection)
		{
			if (_subTitleLabel != null)
			{
				// Both sides open means the first bike is being picked; only a second pick on the
				// right gets the second-bike text, and every other case gets the generic one.
				if (compareParams.Side == CompareSides.Both) 
				{
					_subTitleLabel.text = firstBikeSubTitle;
				}
				else if (compareParams.Side == CompareSides.Right && secondSelection) 
				{
					_subTitleLabel.text = secondBikeSubTitle;
				}
				else 
				{
					_subTitleLabel.text = genericSubTitle;
				}
			}
			
			_compareParams = compareParams;
			// Clearing resets the counters and _isPopulated, which restarts the per-frame
			// population in Update.
			ClearBikesList();

			CompareProxy lCompareProxy = RalleriaApplicationFacade.GetInstance().RetrieveProxy("CompareProxy") as CompareProxy;
			
			if (ItemTemplate != null && BikeList != null && lCompareProxy != null)
			{
				itemHeight = (ItemTemplate.transform as RectTransform).rect.height;
				
				bikes = lCompareProxy.GetAllBikesList();
				
				// Example: 12 bikes with 80 pixel rows give a list 960 pixels tall.
				float newHeight = bikes.Count * itemHeight;
				(BikeList.transform as RectTransform).SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, newHeight);
			}
		}
		
		/// <summary>
		/// Adds at most one bike per frame. Once bikeIndex reaches the count, _isPopulated is set.
		/// </summary>
		void Update()
		{
			if (bikes != null)
			{
				if (bikeIndex < bikes.Count && !_isPopulated)
				{
					AddBike( bikeIndex++ ); 
				}
				else
				{
					// Stays true until ClearBikesList resets it.
					_isPopulated = true;
				}
			}
		}
		
		/// <summary>
		/// Reads _compareParams and bikes, so CreateSelectionList must have run. When only one side
		/// is being chosen, the bike on the other side is left out: two saved bikes match by index,
		/// two bikes with index -1 match by ModelId, and a saved bike never matches an unsaved one.
		/// </summary>
		public void AddBike(int index)
		{
			if (_compareParams.Side != CompareSides.Both)
			{
				if (_compareParams.Side == CompareSides.Left && _compareParams.RightBike != null)
				{
					if (_compareParams.RightBike.index != -1 && bikes[index].index != -1)
					{
						if (_compareParams.RightBike.index == bikes[index].index) return;
					}
					else if (_compareParams.RightBike.index == -1 && bikes[index].index == -1 && _compareParams.RightBike.ModelId == bikes[index].ModelId) return;
				}
				if (_compareParams.Side == CompareSides.Right && _compareParams.LeftBike != null)
				{
					if (_compareParams.LeftBike.index != -1 && bikes[index].index != -1)
					{
						if (_compareParams.LeftBike.index == bikes[index].index) return;
					}
					else if (_compareParams.LeftBike.index == -1 && bikes[index].index == -1 && _compareParams.LeftBike.ModelId == bikes[index].ModelId) return;
				}
			}
		
			GameObject newItem = Instantiate(ItemTemplate) as GameObject;
			newItem.transform.SetParent(BikeList.transform);
			newItem.SetActive(true);
			
			RectTransform rt = newItem.transform as RectTransform;
			rt.pivot		= new Vector2(0.5f, 1.0f);
			rt.anchorMin	= new Vector2(0.0f, 1.0f);
			rt.anchorMax	= new Vector2(1.0f, 1.0f);
			rt.sizeDelta	= Vector2.zero;
			// Uses loadIndex rather than the bike index, so rows stack without gaps: the third
			// placed row sits at -2 * itemHeight.
			rt.anchoredPosition = new Vector2(0, -loadIndex * itemHeight);
			rt.localScale = new Vector3(1.0f, 1.0f, 1.0f);
			
			rt.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, itemHeight);
			
			_bikeItems.Add(FillItemData(newItem, bikes[index]));
			
			// Themed after FillItemData, which may have shown or hidden this child.
			Transform nameTransform = newItem.transform.Find("BikeLogoName/bikeName");
			
			if (nameTransform != null)
			{
				SpriteThemer lSpriteThemerLeft = nameTransform.gameObject.GetComponent<SpriteThemer>();
				if (lSpriteThemerLeft != null)
				{
					lSpriteThemerLeft.ApplyTheme();
				}
			}
			
			loadIndex++;
		}
		
		/// <summary>
		/// Blanks each row's image, destroys the rows and every loaded texture, and rewinds both
		/// counters so Update can fill the list again.
		/// </summary>
		public void ClearBikesList()
		{
			if (_bikeItems != null && _bikeItems.Count > 0) 
			{
				foreach(GameObject lOjb in _bikeItems) 
				{
					ClearImage(lOjb);
					Destroy(lOjb);
				}
				_bikeItems.Clear();
			}	
			
			foreach (Texture2D lTexture in _loadedTextures) Destroy(lTexture);
			_loadedTextures.Clear();
			
			_isPopulated = false;
			
			loadIndex = 0;
			bikeIndex = 0;
		}
		
		void OnDestroy()
		{
			foreach (Texture2D lTexture in _loadedTextures) Destroy(lTexture);
			_loadedTextures.Clear();
		}
		
		/// <summary>
		/// Acts only when a sprite is set; objects without a "BikeImage" child are left alone.
		/// </summary>
		protected void ClearImage(GameObject aObject)
		{
			if (aObject == null) 
				return;
			
			Transform lButtonTransform;
			lButtonTransform = aObject.transform.Find("BikeImage");
			Image aImage; 
			if (lButtonTransform != null)
			{
				aImage = lButtonTransform.GetComponent<Image>();
				if (aImage != null && aImage.sprite != null)
				{
					aImage.sprite = null;
					aImage.color = new Color(0.0f, 0.0f, 0.0f, 0.0f);
				}
			}
		}
		
		/// <summary>
		/// Returns null without changes when either argument is null. The click listener captures
		/// aData, so each row reports its own bike. Bikes with index -1 use bundled images named
		/// after ModelId; others start LoadBikeImage, which fills the image in later frames.
		/// </summary>
		private GameObject FillItemData(GameObject aObject, ModelConfigVO aData)
		{
			Transform	lButtonTransform = null;

			if (aObject == null || aData == null) 
				return null;
			
			lButtonTransform = aObject.transform.Find("Button");
			Button lButton = lButtonTransform != null ? lButtonTransform.gameObject.GetComponent<Button>() : null;
			if (lButton)
			{
				lButton.onClick.AddListener(() => { OnBikeItemClicked(aData); });
			}
			
			
			lButtonTransform = aObject.transform.Find("BikeImage");
			Image aImage = lButtonTransform != null ? lButtonTransform.gameObject.GetComponent<Image>() : null;
			if (aImage != null)
			{
							
				if (aData.index == -1)
				{
					try
					{
						aImage.sprite = Resources.Load<Sprite>("BikeImages/" + aData.ModelId);
						aImage.color = Color.white;
					}
					catch (Exception e) { Logger.Log("bike image not found: {0}: {1}", aData.ModelId, e.Message); }
				}
				else
				{
						StartCoroutine(LoadBikeImage(aData.index, aData.ModelId, aImage));
				}
			}
			
			lButtonTransform = aObject.transform.Find("BikeLogoName/logo");
			Image aLogo = lButtonTransform != null ? lButtonTransform.gameObject.GetComponent<Image>() : null;
			if (aLogo != null)
			{
				try
				{
					if (aData != null) aLogo.sprite = Resources.Load<Sprite>("BikeImages/Logo_" + aData.ModelId);
				}
				catch (Exception e) { if (aData != null) Logger.Log("logo image not found: {0}", aData.ModelId, e); }
			}
			
			lButtonTransform = aObject.transform.Find("BikeLogoName/bikeName");
			// Only saved bikes (index not -1) can carry a user-given name, and the name child is
			// shown only when that name is non-empty.
			if (lButtonTransform != null && aData != null && aData.index != -1)
			{
				UserProfileProxy lUserProfileProxy = RalleriaApplicationFacade.GetInstance().RetrieveProxy("UserProfileProxy") as UserProfileProxy;
				if (lUserProfileProxy != null) 
				{
					bool result = false;
					string bikeName = (string)lUserProfileProxy.GetBikeName(aData.index, ref result);
					bool hasName = bikeName != null && bikeName != string.Empty;
					lButtonTransform.gameObject.SetActive(hasName);
					if (hasName)
					{
						lButtonTransform = lButtonTransform.transform.Find("Text");
						Text lBikeName = lButtonTransform != null ? lButtonTransform.gameObject.GetComponent<Text>() : null;
						if (lBikeName != null)
						{
							lBikeName.text = bikeName;
						}
					}
				}
			}
			
			
			return aObject;
		}
		
		/// <summary>
		/// Uses the screenshot file for the bike's index when it exists, otherwise falls back to
		/// the bundled image for modelId.
		/// </summary>
		private IEnumerator LoadBikeImage(int aIndex, string modelId, Image aImage)
		{
			bool screenshotMissing = false;
			
			UserProfileProxy userProfileProxy = RalleriaApplicationFacade.GetInstance().RetrieveProxy("UserProfileProxy") as UserProfileProxy;
			if (userProfileProxy == null) yield return null;
			string path = userProfileProxy.GetFileForCompareScreenshot(aIndex, aIndex);
			if (!System.IO.File.Exists(path)) screenshotMissing = true;
			
			if (!screenshotMissing)
			{
				string bikeScreenshotPath = "file:///" + userProfileProxy.GetFileForCompareScreenshot(aIndex, aIndex);
				Logger.Log("load bike image {0} - {1}", aIndex, bikeScreenshotPath);
			
				WWW wwwLoad = new WWW(bikeScreenshotPath);
				yield return wwwLoad;
			
				if (aImage != null)
				{
					Texture2D lTexture = wwwLoad.texture;
					_loadedTextures.Add(lTexture);
					aImage.sprite = Sprite.Create(lTexture, new Rect(0, 0, lTexture.width, lTexture.height), new Vector2(0.5f, 0.5f));
					aImage.color = Color.white;
					float scale = 1.0f;
					// Width a 4:3 image of this height would have, using integer division.
					// Example: 1920x1080 gives 1080 / 3 * 4 = 1440, so scale is 1920 / 1440 ≈
					// 1.33; a height of 1000 gives 333 * 4 = 1332.
					float width = (lTexture.height / 3) * 4;
					scale = lTexture.width / width;
					// Uniform scale, so a screenshot wider than 4:3 is drawn larger in both
					// directions, while a 4:3 one keeps scale 1.
					aImage.transform.localScale = new Vector3(scale, scale, 1.0f);

					// The texture stays in use by the sprite and is destroyed when the list is cleared.
					wwwLoad.Dispose();
					wwwLoad = null;
				}
			}
			else
			{
				aImage.sprite = Resources.Load<Sprite>("BikeImages/" + modelId);
				aImage.color = Color.white;
				yield return null;
			}
			
			yield return null;
		}
	}
}
