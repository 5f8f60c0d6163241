/*
 * Drives a screen that compares two bikes side by side in Unity UI. Awake finds the child objects
 * by hierarchy path and sends every button click to one OnClick delegate. SetUIData fills the
 * static labels from a Hashtable, applies themers and stores the power and cc unit strings.
 * InitializeBikesCompare then fills each side from a ModelConfigVO, so SetUIData should run first
 * or the value labels get an empty unit. A bike picture comes either from a bundled Resources
 * sprite or from a saved screenshot loaded by a coroutine, and Reset clears those pictures only
 * after a population.
 */
using alsanex.ralleria.utilities;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.view.components.ui_themers;
using alsanex.ralleria.application;
using alsanex.ralleria.model.proxies;

using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

using Logger = alsanex.ralleria.utilities.logging.Logger;

namespace alsanex.ralleria.view.components
{
	internal class BikesCompareBehavior : MonoBehaviour
	{
		/// <summary>
		/// Callback signature that receives the id a button passes to its own OnClick.
		/// </summary>
		public delegate void OnMenuButtonClickType(string id);

		/// <summary>
		/// Single external listener for the back button and both compare buttons, which all forward
		/// here through OnClickHandler. Listeners can tell them apart only by the id, and clicks
		/// are dropped while this is null.
		/// </summary>
		public OnMenuButtonClickType OnClick = null;

		/// <summary>
		/// Assigned in the inspector. Awake searches these for compareButton and
		/// accessoriesAddedButton, and UpdateBikeUI searches them for bikeImage, priceLabel,
		/// powerLabel and engineSizeLabel.
		/// </summary>
		public GameObject leftBike;
		public GameObject rightBike;
		/// <summary>
		/// Roots that hold the "logo" and "bikeName" children. UpdateBikeUI calls Find on them
		/// without checking for null, so they must be assigned before a side is populated.
		/// </summary>
		public GameObject leftBikeLogoName;
		public GameObject rightBikeLogoName;
		
		protected SmallIconButtonBehavior _backButton;
		protected SmallIconButtonBehavior _leftBikeSelectButton;
		protected SmallIconButtonBehavior _rightBikeSelectButton;

		protected GameObject _leftBikePartsButton;
		protected GameObject _rightBikePartsButton;

		private Text _titleLabel;
		private Text _subTitleLabel;
		private Text _addedAccessoriesLabel;
		private Text _accessoriesAddedLabel_1;
		private Text _accessoriesAddedLabel_2;
		private Text _techSpecsLabel;

		private Text _disclaimer;
		
		private Image _accessoriesLeftLine;
		private Image _accessoriesRightLine;
		private Image _techSpecsLeftLine;
		private Image _techSpecsRightLine;

		private Image _leftPowerFill;
		private Image _rightPowerFill;

		private Image _leftEngineSizeFill;
		private Image _rightEngineSizeFill;

		private Image _leftBikeLogoNameImage;
		private Image _rightBikeLogoNameImage;

		/// <summary>
		/// Unit suffixes appended after the power and engine size values. They stay empty until
		/// SetUIData reads the powerLabel and ccLabel entries.
		/// </summary>
		private string _powerLabelStr = string.Empty;
		private string _ccLabelStr = string.Empty;

		/// <summary>
		/// Set by InitializeBikesCompare and cleared by Reset, so Reset does work at most once per
		/// population.
		/// </summary>
		private bool _isPopulated;

		#region init

		/// <summary>
		/// Resolves every child once. A part missing from the hierarchy leaves its field null, and
		/// SetUIData skips null fields instead of failing.
		/// </summary>
		public void Awake()
		{
			Transform obj = null;

			// Paths are relative to this transform, and a path with slashes is followed level by
			// level through the children.
			obj = this.transform.Find("BackButton");
			_backButton = (obj != null) ? obj.gameObject.GetComponent<SmallIconButtonBehavior>() : null;		
			if (_backButton != null)
			{
				_backButton.OnClick = OnClickHandler;				
			}			

			// BIKE 1
			if (leftBike != null)
			{
				obj = this.leftBike.transform.Find("compareButton");
				_leftBikeSelectButton = (obj != null) ? obj.gameObject.GetComponent<SmallIconButtonBehavior>() : null;		
				if (_leftBikeSelectButton != null)
				{
					_leftBikeSelectButton.OnClick = OnClickHandler;
				}
				
				obj = this.leftBike.transform.Find("accessoriesAddedButton");
				_leftBikePartsButton = (obj != null) ? obj.gameObject : null;
			}

			// BIKE 2
			if (rightBike != null)
			{			
				obj = this.rightBike.transform.Find("compareButton");
				_rightBikeSelectButton = (obj != null) ? obj.gameObject.GetComponent<SmallIconButtonBehavior>() : null;		
				if (_rightBikeSelectButton != null)
				{
					_rightBikeSelectButton.OnClick = OnClickHandler;					
				}

				obj = this.rightBike.transform.Find("accessoriesAddedButton");
				_rightBikePartsButton = (obj != null) ? obj.gameObject : null;
			}
			
			// title
			obj = this.transform.Find("TitleLabel");
			_titleLabel = (obj != null) ? obj.gameObject.GetComponent<Text>() : null;

			obj = this.transform.Find("SubTitleLabel");
			_subTitleLabel = (obj != null) ? obj.gameObject.GetComponent<Text>() : null;

			obj = this.transform.Find("ScrollView/Content/Fixed/addedAccessoriesLabel");
			_addedAccessoriesLabel = (obj != null) ? obj.gameObject.GetComponent<Text>() : null;

			obj = this.transform.Find("ScrollView/Content/Fixed/lineLeft");
			_accessoriesLeftLine = (obj != null) ? obj.gameObject.GetComponent<Image>() : null;

			obj = this.transform.Find("ScrollView/Content/Fixed/lineRight");
			_accessoriesRightLine = (obj != null) ? obj.gameObject.GetComponent<Image>() : null;

			// These labels are found through fixed paths under this object, not through leftBike
			// or rightBike, so they resolve even when those inspector fields are unset.
			obj = this.transform.Find("ScrollView/Content/Fixed/LeftBike/accessoriesAddedButton/accessoriesLabel");
			_accessoriesAddedLabel_1 = (obj != null) ? obj.gameObject.GetComponent<Text>() : null;

			obj = this.transform.Find("ScrollView/Content/Fixed/RightBike/accessoriesAddedButton/accessoriesLabel");
			_accessoriesAddedLabel_2 = (obj != null) ? obj.gameObject.GetComponent<Text>() : null;

			obj = this.transform.Find("ScrollView/Content/contentSpecs/TechSpecificationLabel");
			_techSpecsLabel = (obj != null) ? obj.gameObject.GetComponent<Text>() : null;

			obj = this.transform.Find("ScrollView/Content/contentSpecs/TechSpecificationLabel/lineLeft");
			_techSpecsLeftLine = (obj != null) ? obj.gameObject.GetComponent<Image>() : null;

			obj = this.transform.Find("ScrollView/Content/contentSpecs/TechSpecificationLabel/lineRight");
			_techSpecsRightLine = (obj != null) ? obj.gameObject.GetComponent<Image>() : null;

			// The slider fill images are looked up only so SetUIData can theme them; the slider
			// values themselves are set in UpdateBikeUI.
			obj = this.transform.Find("ScrollView/Content/Fixed/LeftBike/powerLabel/powerSlider/Fill Area/Fill");
			_leftPowerFill = (obj != null) ? obj.gameObject.GetComponent<Image>() : null;

			obj = this.transform.Find("ScrollView/Content/Fixed/RightBike/powerLabel/powerSlider/Fill Area/Fill");
			_rightPowerFill = (obj != null) ? obj.gameObject.GetComponent<Image>() : null;

			obj = this.transform.Find("ScrollView/Content/Fixed/LeftBike/engineSizeLabel/engineSlider/Fill Area/Fill");
			_leftEngineSizeFill = (obj != null) ? obj.gameObject.GetComponent<Image>() : null;

			obj = this.transform.Find("ScrollView/Content/Fixed/RightBike/engineSizeLabel/engineSlider/Fill Area/Fill");
			_rightEngineSizeFill = (obj != null) ? obj.gameObject.GetComponent<Image>() : null;

			if (leftBikeLogoName != null)
			{
				obj = leftBikeLogoName.transform.Find("bikeName");
				_leftBikeLogoNameImage = (obj != null) ? obj.gameObject.GetComponent<Image>() : null;
			}
			
			if (rightBikeLogoName != null)
			{
				obj = rightBikeLogoName.transform.Find("bikeName");
				_rightBikeLogoNameImage = (obj != null) ? obj.gameObject.GetComponent<Image>() : null;
			}

			obj = this.transform.Find("ScrollView/Content/contentSpecs/Disclaimer");
			_disclaimer = (obj != null) ? obj.gameObject.GetComponent<Text>() : null;
		}

		/// <summary>
		/// The buttons hold this method rather than the delegate, so OnClick can be assigned or
		/// replaced after Awake has wired them.
		/// </summary>
		private void OnClickHandler(string id)
		{
			if (OnClick != null)
			{
				OnClick(id);
			}
		}

		#endregion

		#region actions

		/// <summary>
		/// aMaxPower and aMaxEngineSize divide each bike's values to give slider positions. For
		/// example, power 75 with a maximum of 150 gives a slider value of 0.5. A null VO leaves
		/// that side as it was.
		/// </summary>
		public void InitializeBikesCompare(ModelConfigVO aLeftBike, ModelConfigVO aRightBike, float aMaxPower, float aMaxEngineSize)
		{
			UpdateBikeUI(leftBike,  leftBikeLogoName,  aLeftBike, aMaxPower, aMaxEngineSize);
			UpdateBikeUI(rightBike, rightBikeLogoName, aRightBike, aMaxPower, aMaxEngineSize);

			// Set even when one or both sides were skipped because their data was null.
			_isPopulated = true;
		}

		/// <summary>
		/// Clears only the bike pictures; text, sliders and logos keep their old values until the
		/// next InitializeBikesCompare. In the editor Unity also calls a MonoBehaviour method named
		/// Reset when the component is reset, and this guard makes that call do nothing unless the
		/// screen was populated.
		/// </summary>
		public void Reset()
		{
			if (!_isPopulated)
			{
				return;
			}

			ClearImage(leftBike);
			ClearImage(rightBike);

			_isPopulated = false;
		}

		/// <summary>
		/// Clears the sprite and makes the color fully transparent, so the Image draws nothing
		/// instead of a plain rectangle. An Image that has no sprite is left as it is, and aObject
		/// must not be null.
		/// </summary>
		protected void ClearImage(GameObject aObject)
		{
			Transform trans = aObject.transform.Find("bikeImage");
			if (trans != null)
			{
				Image image = trans.GetComponent<Image>();

				if (image != null && image.sprite != null)
				{
					image.sprite    = null;
					image.color     = new Color(0,0,0,0);
				}
			}
		}

		#endregion

		#region hook ups

		/// <summary>
		/// Top-level values such as "title" are cast directly, so a missing key only sets null
		/// text. Nested tables are indexed by "label", so a missing "addedAccessories",
		/// "accessoriesAdded", "techSpecs", "disclaimer", "powerLabel" or "ccLabel" table throws a
		/// NullReferenceException. The last two are read even when every UI field is null.
		/// </summary>
		public void SetUIData(Hashtable data)
		{
			if (_backButton != null)
			{
				_backButton.SetData((Hashtable)data["backButton"]);
				_backButton.ApplyTheme();
			}

			if (_leftBikeSelectButton != null)
			{
				_leftBikeSelectButton.SetData((Hashtable)data["leftBikeSlideButton"]);
				_leftBikeSelectButton.ApplyTheme();
			}
			if (_rightBikeSelectButton != null)
			{
				_rightBikeSelectButton.SetData((Hashtable)data["rightBikeSlideButton"]);
				_rightBikeSelectButton.ApplyTheme();
			}

			if (_leftBikePartsButton != null)
			{
				SpriteThemer btnbackLBThemer = _leftBikePartsButton.GetComponent<SpriteThemer>();
				if (btnbackLBThemer != null) btnbackLBThemer.ApplyTheme();
			}
			if (_rightBikePartsButton != null)
			{
				SpriteThemer btnbackRBThemer = _rightBikePartsButton.GetComponent<SpriteThemer>();
				if (btnbackRBThemer != null) btnbackRBThemer.ApplyTheme();
			}

			if (_titleLabel != null)
			{
				_titleLabel.text = (string)data["title"];
			}

			if (_subTitleLabel != null)
			{
				_subTitleLabel.text = (string)data["subTitle"];

				LabelThemer thm = _subTitleLabel.gameObject.GetComponent<LabelThemer>();
				if (thm != null) thm.ApplyTheme();
			}
			
			if (_addedAccessoriesLabel != null)
			{
				_addedAccessoriesLabel.text = (string)((Hashtable)data["addedAccessories"])["label"];
				
				LabelThemer thm = _addedAccessoriesLabel.gameObject.GetComponent<LabelThemer>();
				if (thm != null) thm.ApplyTheme();
			}
			if (_accessoriesAddedLabel_1 != null)
			{						
				// Both sides show the same "accessoriesAdded" text.
				_accessoriesAddedLabel_1.text = (string)((Hashtable)data["accessoriesAdded"])["label"];
			}
			if (_accessoriesAddedLabel_2 != null)
			{						
				_accessoriesAddedLabel_2.text = (string)((Hashtable)data["accessoriesAdded"])["label"];
			}

			if (_techSpecsLabel != null)
			{
				_techSpecsLabel.text = (string)((Hashtable)data["techSpecs"])["label"];

				LabelThemer thm = _techSpecsLabel.gameObject.GetComponent<LabelThemer>();
				if (thm != null) thm.ApplyTheme();
			}
			
			if (_accessoriesLeftLine != null)
			{
				SpriteThemer thm = _accessoriesLeftLine.gameObject.GetComponent<SpriteThemer>();
				if (thm != null) thm.ApplyTheme();
			}
			if (_accessoriesRightLine != null)
			{
				SpriteThemer thm = _accessoriesRightLine.gameObject.GetComponent<SpriteThemer>();
				if (thm != null) thm.ApplyTheme();
			}
			
			if (_techSpecsLeftLine != null)
			{
				SpriteThemer thm = _techSpecsLeftLine.gameObject.GetComponent<SpriteThemer>();
				if (thm != null) thm.ApplyTheme();
			}
			if (_techSpecsRightLine != null)
			{
				SpriteThemer thm = _techSpecsRightLine.gameObject.GetComponent<SpriteThemer>();
				if (thm != null) thm.ApplyTheme();
			}
			if (_leftPowerFill != null)
			{
				SpriteThemer thm = _leftPowerFill.gameObject.GetComponent<SpriteThemer>();
				if (thm != null) thm.ApplyTheme();
			}
			if (_rightPowerFill != null)
			{
				SpriteThemer thm = _rightPowerFill.gameObject.GetComponent<SpriteThemer>();
				if (thm != null) thm.ApplyTheme();
			}

			if (_leftEngineSizeFill != null)
			{
				SpriteThemer thm = _leftEngineSizeFill.gameObject.GetComponent<SpriteThemer>();
				if (thm != null) thm.ApplyTheme();
			}
			if (_rightEngineSizeFill != null)
			{
				SpriteThemer thm = _rightEngineSizeFill.gameObject.GetComponent<SpriteThemer>();
				if (thm != null) thm.ApplyTheme();
			}

			if (_leftBikeLogoNameImage != null)
			{
				SpriteThemer thm = _leftBikeLogoNameImage.gameObject.GetComponent<SpriteThemer>();
				if (thm != null) thm.ApplyTheme();
			}	
			if (_rightBikeLogoNameImage != null)
			{
				SpriteThemer thm = _rightBikeLogoNameImage.gameObject.GetComponent<SpriteThemer>();
				if (thm != null) thm.ApplyTheme();
			}			

			if (_disclaimer != null)
			{
				_disclaimer.text = (string)((Hashtable)data["disclaimer"])["label"];
			}

			// Stored for later use only. Power and engine labels already on screen are not
			// rebuilt, so the new units appear only after the next InitializeBikesCompare.
			_powerLabelStr = (string)((Hashtable)data["powerLabel"])["label"];
			_ccLabelStr    = (string)((Hashtable)data["ccLabel"])["label"];
		}

		/// <summary>
		/// Fills one side: picture, logo, name, price, power, engine size and accessory count. It
		/// returns early when the root or the data is null.
		/// </summary>
		protected void UpdateBikeUI(GameObject aObject, GameObject logoName, ModelConfigVO aData, float aMaxPower, float aMaxEngineSize)
		{
			if (aObject == null || aData == null)
			{
				return;
			}
			
			Transform trans = aObject.transform.Find("bikeImage");
			if (trans != null)
			{
				Image image = trans.GetComponent<Image>();
				if (image != null)
				{
					// An index of -1 selects the bundled sprite named after ModelId. Any other
					// index loads a saved screenshot asynchronously, so that picture appears one
					// or more frames later.
					if (aData.index == -1)
					{
						try
						{
							// Resources.Load returns null for a missing asset, and the color is
							// still set to white.
							image.sprite = Resources.Load<Sprite>("BikeImages/" + aData.ModelId);
							image.color  = Color.white;
						}
						catch(Exception e)
						{
							Logger.Log("bike image not found: {0}: {1}", aData.ModelId, e.Message);
						}
					}
					else
					{
						StartCoroutine(LoadBikeImage(aData.index, aData.ModelId, image));
					}
				}
			}

			// logo name
			trans = logoName.transform.Find("logo");
			// logoName is used without a null check here and again below.
			Image logo = trans != null ? trans.gameObject.GetComponent<Image>() : null;
			if (logo != null)
			{
				try
				{
					logo.sprite = Resources.Load<Sprite>("BikeImages/Logo_"+ aData.ModelId);
					logo.color  = Color.white;
				}
				catch (Exception e)
				{
					Logger.Log("logo image not found: {0}", aData.ModelId, e);
				}
			}

			Transform nameTrans = null;
			trans = logoName.transform.Find("bikeName");
			if (trans != null)
			{
				nameTrans = trans;
				// A null or empty ModelName hides the bikeName object, but its themer is applied
				// either way.
				bool show = aData.ModelName != null && aData.ModelName != string.Empty;
				trans.gameObject.SetActive(show);

				if (show)
				{
					trans = trans.transform.Find("Text");
					Text lbl = trans != null ? trans.gameObject.GetComponent<Text>() : null;

					if (lbl != null)
					{
						lbl.text = aData.ModelName;
					}
				}
				
				// theme
				SpriteThemer thm = nameTrans.gameObject.GetComponent<SpriteThemer>();
				if (thm != null) thm.ApplyTheme();
			}

			// price
			trans = aObject.transform.Find("priceLabel");
			Text price = trans != null ? trans.gameObject.GetComponent<Text>() : null;
			if (price != null)
			{
				price.text = aData.GetPrice(true, null);
			}

			// power
			trans = aObject.transform.Find("powerLabel");
			if (trans != null)
			{
				Text power = trans.gameObject.GetComponent<Text>();
				if (power != null)
				{
					power.text = aData.ModelData.PowerString + " " + _powerLabelStr;
				}

				trans = trans.transform.Find("powerSlider");
				if (trans != null)
				{
					Slider slider = trans.gameObject.GetComponent<Slider>();
					// The slider clamps values outside its range. For example, power 200 against a
					// maximum of 150 gives 1.33, which shows as full on a 0 to 1 slider.
					float val = aData.ModelData.Power / aMaxPower;
					if (slider != null)
					{
						slider.value = val;
					}
				}
			}

			// engine size
			trans = aObject.transform.Find("engineSizeLabel");
			if (trans != null)
			{
				Text size = trans.gameObject.GetComponent<Text>();
				if (size != null)
				{
					size.text = aData.ModelData.EngineSizeString + " " + _ccLabelStr;
				}

				trans = trans.transform.Find("engineSlider");
				if (trans != null)
				{
					Slider slider = trans.gameObject.GetComponent<Slider>();
					// Same normalization as power, using the engine size and the maximum passed by
					// the caller.
					float val = aData.ModelData.EngineSize / aMaxEngineSize;
					if (slider != null)
					{
						slider.value = val;
					}
				}
			}

			// parts
			trans = aObject.transform.Find("accessoriesAddedButton");
			if (trans  != null)
			{
				// Shown whenever a Parts list exists, even an empty one, in which case the count
				// reads "0".
				bool show = aData.Parts != null;
				trans.gameObject.SetActive(show);

				if (show)
				{
					trans = trans.transform.Find("accessoriesValue");
					Text title = trans != null ? trans.gameObject.GetComponent<Text>() : null;
					if (title != null)
					{
						title.text = aData.Parts.Count.ToString();
					}
				}
			}
		}

		/// <summary>
		/// Loads a saved screenshot for the given index into aImage. It falls back to the bundled
		/// sprite when the file does not exist, and stops quietly if the user profile proxy cannot
		/// be retrieved.
		/// </summary>
		private IEnumerator LoadBikeImage(int aIndex, string modelId, Image aImage)
		{
			bool screenshotMissing = false;
			UserProfileProxy userProfileProxy = RalleriaApplicationFacade.GetInstance().RetrieveProxy("UserProfileProxy") as UserProfileProxy;
			if (userProfileProxy == null)
			{
				yield break;
			}
			// Both arguments receive aIndex.
			string path = userProfileProxy.GetFileForCompareScreenshot(aIndex, aIndex);
			if (!File.Exists(path))
			{
				screenshotMissing = true;
			}

			if (!screenshotMissing)
			{
				string bikeScreenshotPath = "file:///" + userProfileProxy.GetFileForCompareScreenshot(aIndex, aIndex);
				Logger.Log("load bike image {0} - {1}", aIndex, bikeScreenshotPath);

				WWW wwwLoad = new WWW(bikeScreenshotPath);

				// Suspends the coroutine until the load finishes, so wwwLoad.texture is complete
				// afterwards.
				yield return wwwLoad;
				Texture2D tex = wwwLoad.texture;

				if (aImage != null)
				{
					aImage.sprite = Sprite.Create(tex, new Rect(0, 0, tex.width, tex.height), new Vector2(0.5f, 0.5f));
					aImage.color  = Color.white;

					// Scales the image by the texture width over a 4:3 height. tex.height is an
					// int, so height/3 truncates before the multiplication. For example, height
					// 480 gives 160*4 = 640, so width 640 gives ratio 1.0 and width 800 gives
					// 1.25.
					float ratio = 1;
					float h = tex.height / 3 * 4;
					ratio = tex.width / h;

					aImage.transform.localScale = new Vector3(ratio, ratio, 1);
				}

				// The texture is destroyed only when no Image took it, because the new sprite
				// keeps referencing it.
				if (aImage == null) DestroyImmediate(tex, true);
				wwwLoad.Dispose();
				wwwLoad = null;
			}
			else
			{
				// Fallback to the same bundled sprite that UpdateBikeUI uses for index -1.
				aImage.sprite = Resources.Load<Sprite>("BikeImages/" + modelId);
				aImage.color  = Color.white;

				yield return null;
			}

			yield return null;
		}

		#endregion
	}
}
