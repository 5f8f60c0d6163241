/*
 * Drives a Unity panel that shows one saved bike configuration with a close button, a row of big
 * action buttons, a logo, an editable name and dealer labels. Awake finds the child objects by
 * fixed paths and caches their components. It sends every button's click id to OnClick and the
 * upper-cased edited name to OnBikeNameEdited. SetUIData fills and themes the widgets from a
 * Hashtable, InitializeBikeOverview pulls the logo, name and dealer styling from the profile and
 * configurator proxies, and UpdateUI sets dealer visibility and recentres the active big buttons.
 * Awake must run first, and SetUIData should run before InitializeBikeOverview so the dealer
 * colour swap uses the themed background colour.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using alsanex.ralleria.application;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.utilities.view;
using alsanex.ralleria.view.components.ui_themers;
using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.view.components
{
	internal class BikeOverviewBehavior : MonoBehaviour
	{
		// Private members
		private SmallIconButtonBehavior _closeButton;
		private BigIconButtonBehavior _shareButton;
		private BigIconButtonBehavior _editButton;
		private BigIconButtonBehavior _compareButton;
		private BigIconButtonBehavior _generateTransferCodeButton;
		private BigIconButtonBehavior _deleteButton;
		private BigIconButtonBehavior _findDealerButton;
		private BigIconButtonBehavior _contactYourDealerButton;

		private Image _bikeLogo;
		private InputField _bikeNameEdit;
		private Text _bikeNameLabel;
		private Image _bikeLogoBackground;
		private Image _favouriteIcon;
		private Image _bikeLayer;
		private Text _configuredByLabel;
		private Text _dealerNameLabel;

		/// <summary>
		/// Themed colour of the logo background, read in SetUIData after its theme is applied. It
		/// stays white until then.
		/// </summary>
		private Color _bckgcolor = Color.white;
		/// <summary>
		/// Name label colour as set up before any dealer styling, captured in Awake.
		/// </summary>
		private Color _textColor = Color.white;

		// Public delegates
		public delegate void OnMenuButtonClickType(string id);
		public delegate void OnBikeNameEditedType(string bikeName);
		/// <summary>
		/// Gets the id that the clicked button passes on; while null, clicks are dropped.
		/// </summary>
		public OnMenuButtonClickType OnClick = null;
		public OnBikeNameEditedType OnBikeNameEdited = null;

		public void Awake()
		{
			// Grab all buttons

			Transform t = null;

			// A missing child or component leaves its field null, and the null checks that follow
			// skip it.
			t = this.transform.Find("CloseButton");
			_closeButton = (t != null) ? t.gameObject.GetComponent<SmallIconButtonBehavior>() : null;
			if (_closeButton != null) { _closeButton.OnClick = OnClickHandler; }

			t = this.transform.Find("ShareButton");
			_shareButton = (t != null) ? t.gameObject.GetComponent<BigIconButtonBehavior>() : null;
			if (_shareButton != null) { _shareButton.OnClick = OnClickHandler; }

			t = this.transform.Find("EditButton");
			_editButton = (t != null) ? t.gameObject.GetComponent<BigIconButtonBehavior>() : null;
			if (_editButton != null) { _editButton.OnClick = OnClickHandler; }

			t = this.transform.Find("CompareButton");
			_compareButton = (t != null) ? t.gameObject.GetComponent<BigIconButtonBehavior>() : null;
			if (_compareButton != null) { _compareButton.OnClick = OnClickHandler; }

			t = this.transform.Find("GenerateTransferCodeButton");
			_generateTransferCodeButton = (t != null) ? t.gameObject.GetComponent<BigIconButtonBehavior>() : null;
			if (_generateTransferCodeButton != null) { _generateTransferCodeButton.OnClick = OnClickHandler; }

			t = this.transform.Find("DeleteButton");
			_deleteButton = (t != null) ? t.gameObject.GetComponent<BigIconButtonBehavior>() : null;
			if (_deleteButton != null) { _deleteButton.OnClick = OnClickHandler; }

			t = this.transform.Find("FindDealerButton");
			_findDealerButton = (t != null) ? t.gameObject.GetComponent<BigIconButtonBehavior>() : null;
			if (_findDealerButton != null) { _findDealerButton.OnClick = OnClickHandler; }

			t = this.transform.Find("ContactYourDealerButton");
			_contactYourDealerButton = (t != null) ? t.gameObject.GetComponent<BigIconButtonBehavior>() : null;
			if (_contactYourDealerButton != null) { _contactYourDealerButton.OnClick = OnClickHandler; }

			// Dealer Configured By Label & Dealer Name Label
			t = this.transform.Find("ConfiguredByLabel");
			_configuredByLabel = (t != null) ? t.gameObject.GetComponent<Text>() : null;

			t = this.transform.Find("ConfiguredByLabel/DealerName");
			_dealerNameLabel = (t != null) ? t.gameObject.GetComponent<Text>() : null;

			// Bike Logo & Bike Name
			t = this.transform.Find("Logo/Logo");
			_bikeLogo = (t != null) ? t.gameObject.GetComponent<Image>() : null;

			t = this.transform.Find("Logo/Background");
			_bikeLogoBackground = (t != null) ? t.gameObject.GetComponent<Image>() : null;

			t = this.transform.Find("Logo/Background/Name");
			_bikeNameEdit = (t != null) ? t.gameObject.GetComponent<InputField>() : null;
			// The text passed by onEndEdit is ignored; OnBikeNameEditFinished reads the field
			// itself.
			if (_bikeNameEdit != null) { _bikeNameEdit.onEndEdit.AddListener((string a) => {OnBikeNameEditFinished(); }
			);}

			t = this.transform.Find("Logo/Background/Name/Text");
			_bikeNameLabel = (t != null) ? t.gameObject.GetComponent<Text>() : null;
			// Captured here, before InitializeBikeOverview can recolour the label for a dealer
			// config.
			if (_bikeNameLabel != null) {_textColor = _bikeNameLabel.color;}

			t = this.transform.Find("Logo/Background/Name/FavouriteIcon");
			_favouriteIcon = (t != null) ? t.gameObject.GetComponent<Image>() : null;
		}

		// Format and insert data into UI
		public void SetUIData(Hashtable data)
		{
			// Close & Share button
			if(_closeButton != null) { _closeButton.SetData((Hashtable)data["closeButton"]); _closeButton.ApplyTheme(); }
			if(_shareButton != null) { _shareButton.SetData((Hashtable)data["shareButton"]); _shareButton.ApplyTheme(); }

			// With this flag held false, the share button is set active.
			bool isShareEnabled = false;

			if (_shareButton != null) { _shareButton.gameObject.SetActive(!isShareEnabled); }

			if(_editButton != null) { _editButton.SetData((Hashtable)data["editButton"]); _editButton.ApplyTheme(); }

			// compare button
			if(_compareButton != null) { _compareButton.SetData((Hashtable)data["compareButton"]); _compareButton.ApplyTheme(); }			

			bool isDealer = false;

			// A logged-in dealer gets the compare button hidden.
			if (ProfileUtility.IsDealerLoggedIn()) {
				isDealer = true;
			}

			if (_compareButton != null) { _compareButton.gameObject.SetActive(!isDealer); }

			if(_generateTransferCodeButton != null) { _generateTransferCodeButton.SetData((Hashtable)data["generateTransferCodeButton"]); _generateTransferCodeButton.ApplyTheme(); }
			
			if(_deleteButton != null) { _deleteButton.SetData((Hashtable)data["deleteButton"]); _deleteButton.ApplyTheme(); }

			bool isDeleteEnabled = false;

			if (_deleteButton != null) { _deleteButton.gameObject.SetActive(!isDeleteEnabled); }

			if(_findDealerButton != null) { _findDealerButton.SetData((Hashtable)data["findDealerButton"]); _findDealerButton.ApplyTheme(); }
			if(_contactYourDealerButton != null) { _contactYourDealerButton.SetData((Hashtable)data["contactYourDealer"]); _contactYourDealerButton.ApplyTheme(); }

			// Dealer configured by label & dealer name label
			if(_configuredByLabel != null) {
				// The label text comes from the "label" entry of the nested "configuredByLabel"
				// table. The dealer name is cleared until UpdateUI supplies it.
				_configuredByLabel.text = (string)((Hashtable)data["configuredByLabel"])["label"];
				LabelThemer themer = _configuredByLabel.gameObject.GetComponent<LabelThemer>();
				if(themer != null) { themer.ApplyTheme(); }
			}

			if(_dealerNameLabel != null) {
				_dealerNameLabel.text = string.Empty;
				LabelThemer themer = _dealerNameLabel.gameObject.GetComponent<LabelThemer>();
				if(themer != null) { themer.ApplyTheme(); }
			}

			if(_bikeLogoBackground != null) {
				SpriteThemer themer = _bikeLogoBackground.gameObject.GetComponent<SpriteThemer>();
				if(themer != null) { themer.ApplyTheme(); }

				// Read after ApplyTheme so the stored colour is the themed one used by the dealer
				// colour swap.
				_bckgcolor = _bikeLogoBackground.color;
			}

			if(_favouriteIcon != null) {
				SpriteThemer themer = _favouriteIcon.gameObject.GetComponent<SpriteThemer>();
				if(themer != null) { themer.ApplyTheme(); }
			}
		}

		/// <summary>
		/// Expects Awake to have found every big button, since the layout loop below reads each
		/// one's gameObject.
		/// </summary>
		public void UpdateUI(bool isDealerConfig, string dealerName)
		{
			// Set dealer configured states
			if(_configuredByLabel != null) {
				_configuredByLabel.gameObject.SetActive(isDealerConfig);

				if(_dealerNameLabel != null) {
					_dealerNameLabel.text = dealerName;
				}
			}

			// Handle visibility of buttons based on user type
			if(ProfileUtility.IsUserLoggedIn()) {
				// A signed-in user sees Find Dealer for their own configs and Contact Your Dealer
				// for dealer configs. A dealer sees neither, and with nobody signed in both keep
				// their current state.
				if(_findDealerButton != null) { _findDealerButton.gameObject.SetActive(!isDealerConfig); }
				if(_contactYourDealerButton != null) { _contactYourDealerButton.gameObject.SetActive(isDealerConfig); }
			} else if(ProfileUtility.IsDealerLoggedIn()) {
				if(_findDealerButton != null) { _findDealerButton.gameObject.SetActive(false); }
				if(_contactYourDealerButton != null) { _contactYourDealerButton.gameObject.SetActive(false); }
			}

			// Count how many active and relocate buttons
			List<BigIconButtonBehavior> list = new List<BigIconButtonBehavior>();
			// List order sets the left-to-right order of the laid-out buttons.
			list.Add(_findDealerButton);
			list.Add(_contactYourDealerButton);
			list.Add(_shareButton);
			list.Add(_editButton);
			list.Add(_compareButton);
			list.Add(_generateTransferCodeButton);
			list.Add(_deleteButton);

			int count = 0;

			foreach(BigIconButtonBehavior button in list) {
				// activeSelf reads only the button's own flag, not its parents', so only buttons
				// switched on above are counted.
				if(button.gameObject.activeSelf) { count++; }
			}

			// Figure out left anchor
			float left = (.5f) - Mathf.FloorToInt((count/2)) * .1f;
			left += (count % 2 == 0) ? .05f : 0f;

			// Figure out buttons positions
			int index = 0;

			for(int i = 0; i < list.Count; i++) {
				BigIconButtonBehavior button = list[i];

				if(button.gameObject.activeSelf) {
					RectTransform rect = button.gameObject.transform as RectTransform;
					
					// Keeps each button's vertical anchor. Setting min and max to the same point
					// and zeroing anchoredPosition puts the pivot exactly on that anchor.
					float y = rect.anchorMin.y;
					rect.anchorMin = new Vector2(left + (index * .1f), y);
					rect.anchorMax = new Vector2(left + (index * .1f), y);
					rect.anchoredPosition = new Vector2(0f, 0f);

					index++;
				}
			}
		}

		private void OnClickHandler(string id)
		{
			if(OnClick != null) { OnClick(id); }
		}

		private void OnBikeNameEditFinished()
		{
			if(_bikeNameEdit != null) {
				// The upper-cased name is written back so the field shows the same value the
				// listener receives.
				string name = _bikeNameEdit.text.ToUpper();
				_bikeNameEdit.text = name;
				
				if(OnBikeNameEdited != null) { OnBikeNameEdited(name); }
			}
		}

		private IEnumerator LoadBikeImage(string aPath, Image aImage)
		{
			// Turns a local file system path into a file URL so WWW can read it.
			string bikeScreenshotPath = "file:///" + aPath;
			WWW wwwLoad = new WWW(bikeScreenshotPath);
			yield return wwwLoad;

			if (aImage != null)
			{
				if (aImage.sprite != null)
				{
					// Frees the previous sprite before replacing it. Passing true allows
					// destroying it even when it is an asset.
					UnityEngine.Object.DestroyImmediate (aImage.sprite, true);
				}

				// Builds a sprite over the whole texture with a centred pivot. White colour shows
				// it untinted.
				aImage.sprite = Sprite.Create (wwwLoad.texture, 
					new Rect (0, 0, wwwLoad.texture.width, wwwLoad.texture.height), 
					new Vector2 (0.5f, 0.5f));
				
				aImage.color = Color.white;
			}

			UnityEngine.Object.DestroyImmediate(wwwLoad.texture, true);

			wwwLoad.Dispose ();
			wwwLoad = null;
			// Waits one frame before Resources.UnloadUnusedAssets, so the objects destroyed above
			// can be released.
			yield return null;

			Resources.UnloadUnusedAssets ();
		}

		/// <summary>
		/// index selects one of the user profile's saved configurations, used for the layer check
		/// and the bike name.
		/// </summary>
		public void InitializeBikeOverview(int index)
		{
			// Grab relevant transforms
			Transform t = null;

			// Check if user have this specific configuration
			UserProfileProxy userProfileProxy = RalleriaApplicationFacade
				.GetInstance().RetrieveProxy("UserProfileProxy") as UserProfileProxy;

			// With no profile proxy the panel is left as it is.
			if (userProfileProxy == null) {
				return;
			}

			t = this.gameObject.transform.Find("BikeLayer");
			_bikeLayer = (t != null) ? t.gameObject.GetComponent<Image>() : null;

			// The BikeLayer overlay is hidden when the profile holds a configuration at this
			// index.
			if(_bikeLayer != null && userProfileProxy.IsConfiguration(index)) {
				_bikeLayer.gameObject.SetActive(false);
			}
			
			ConfiguratorProxy configuratorProxy = (ConfiguratorProxy)RalleriaApplicationFacade
				.GetInstance().RetrieveProxy("ConfiguratorProxy");

			// Logo, name, favourite icon and dealer styling all need a current configuration, so
			// without one they are left unchanged.
			if(configuratorProxy == null || configuratorProxy.CurrentConfig == null) { return; }

			// Format and display logo image
			if(_bikeLogo != null) {
				string path = configuratorProxy.CurrentConfig.GetBikeLogoPath();
				// Resources.Load returns null for an unknown path, which clears the logo sprite.
				_bikeLogo.sprite = Resources.Load<Sprite>(path);
			}

			// Format and display bike name
			if(_bikeNameEdit != null) {
				bool isEnglishMarket = false;

				// GetBikeName may set isEnglishMarket through ref.
				_bikeNameEdit.text = userProfileProxy.GetBikeName (index, ref isEnglishMarket);
			}

			// Handle favourite icon
			if(_favouriteIcon != null) {
				// The favourite icon is shown for dealer configurations and hidden otherwise.
				_favouriteIcon.gameObject.SetActive(configuratorProxy.CurrentConfig.IsDealerConfig);
			}

			// Handle dealer bike overview styles
			if (configuratorProxy.CurrentConfig.IsDealerConfig) {
				// Inverts the scheme for dealer configs: the background takes the label's original
				// colour and the label takes the themed background colour. If SetUIData has not
				// run yet, the label turns white.
				if(_bikeLogoBackground != null) { _bikeLogoBackground.color = _textColor; }
				if(_bikeNameLabel != null) { _bikeNameLabel.color = _bckgcolor; }
			}
		}
	}
}
