/*
 * Keeps the user's settings and saved bike configurations on disk under the app's persistent data
 * folder. Settings go to one settings.json that is written with defaults when missing and then
 * read back on register. Each configuration lives in its own slot folder config_N, holding
 * bike.json plus screenshot and position files, with N from 0 to MAX_CONFIGS - 1. Reads of the
 * whole set go through an in-memory list that is rebuilt from disk only after a save, delete or
 * move marks it stale. Converting between a config object and JSON needs the product catalogue
 * proxy, because a config whose model code and year are not found there is dropped.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.utilities.parsers;
using alsanex.ralleria.utilities.view;
using PureMVC.Patterns;
using UnityEngine;
using Application = UnityEngine.Application;
using Logger = alsanex.ralleria.utilities.logging.Logger;

namespace alsanex.ralleria.model.proxies
{
	internal class UserProfileProxy : Proxy
	{
		public new const string NAME = "UserProfileProxy";
		/// <summary>
		/// Upper bound of slot numbers scanned; slot indexes run from 0 to 511.
		/// </summary>
		public const int MAX_CONFIGS = 512;
		/// <summary>
		/// Slots below this number make up the garage; higher slots form the overflow list in
		/// SplitConfigurations.
		/// </summary>
		public const int MAX_GARAGE_CONFIGS = 8;

		/// <summary>
		/// Holds the in-memory settings; SaveSettings writes it and LoadSettings overwrites only
		/// the keys found in the file.
		/// </summary>
		public UserSettingsVO UserSettings = new UserSettingsVO();
		public int startAmountOfChangedScreenshots;
		/// <summary>
		/// Starts empty and is filled in OnRegister; every slot path is built from it, so no slot
		/// method works before registration.
		/// </summary>
		public bool remoteGarageAlreadyFetched;

		private string _userProfileFolder = string.Empty;
		private string _userConfigFolder = string.Empty;

		/// <summary>
		/// Parsed configs from every readable slot, each with its index set; served by
		/// GetLocalConfigs until marked stale.
		/// </summary>
		private List<ModelConfigVO> _localCachedConfigs = new List<ModelConfigVO>();
		/// <summary>
		/// Starts true so the first GetLocalConfigs call scans the disk; SaveConfiguration,
		/// DeleteConfiguration and MoveConfiguration set it again.
		/// </summary>
		private bool _localCacheNeedsUpdating = true;

		/// <summary>
		/// Seeds eleven tutorial keys as not shown, so each known tutorial has an entry before any
		/// file is read; ResetTutorials sets the same keys back.
		/// </summary>
		public UserProfileProxy() : base(NAME)
		{
			UserSettings.TutorialsShown["TUTORIAL_BIKE_SELECT"] = false;
			UserSettings.TutorialsShown["TUTORIAL_CONFIGURATOR_WHEEL"] = false;
			UserSettings.TutorialsShown["TUTORIAL_CONFIGURATOR_PRICE_LIST"] = false;
			UserSettings.TutorialsShown["TUTORIAL_GARAGE"] = false;
			UserSettings.TutorialsShown["TUTORIAL_PHOTO_MODE_CAMERA"] = false;
			UserSettings.TutorialsShown["TUTORIAL_PHOTO_MODE_LIGHTING"] = false;
			UserSettings.TutorialsShown["TUTORIAL_2D_CAROUSEL_OPTIONS"] = false;
			UserSettings.TutorialsShown["TUTORIAL_2D_CAROUSEL_BACK_BUTTON"] = false;
			UserSettings.TutorialsShown["TUTORIAL_2D_CAROUSEL_DONE_BUTTON"] = false;
			UserSettings.TutorialsShown["TUTORIAL_3D_CAROUSEL"] = false;
			UserSettings.TutorialsShown["TUTORIAL_2D_CAROUSEL"] = false;
		}

		/// <summary>
		/// Order matters: the folders must be set before the start check, and the check may write a
		/// default settings.json that LoadSettings then reads back.
		/// </summary>
		override public void OnRegister()
		{
			_userProfileFolder = Application.persistentDataPath;
			_userConfigFolder = _userProfileFolder + Path.DirectorySeparatorChar + "configs" +
								Path.DirectorySeparatorChar;
			CheckAndInitProfileOnStart();
			LoadSettings();
		}

		private string GetConfigurationFolder(int index)
		{
			// Example: with the persistent folder P and index 3 this gives P/configs/config_3/
			// with the platform separator.
			return _userConfigFolder + "config_" + index + Path.DirectorySeparatorChar;
		}

		private string GetConfigurationFile(int index)
		{
			return _userConfigFolder + "config_" + index + Path.DirectorySeparatorChar + "bike.json";
		}

		/// <summary>
		/// Writes settings.json from the constructor defaults when it is missing and creates the
		/// configs folder, so later reads and slot creation find their parents.
		/// </summary>
		private void CheckAndInitProfileOnStart()
		{
			string profileFile = string.Empty;
			profileFile = _userProfileFolder + Path.DirectorySeparatorChar + "settings.json";

			if (!File.Exists(profileFile)) SaveSettings();

			profileFile = _userConfigFolder;

			if (!Directory.Exists(profileFile)) Directory.CreateDirectory(profileFile);
		}

		/// <summary>
		/// Decodes settings.json into a Hashtable and copies each known key that is present; keys
		/// absent from the file leave the current value in place.
		/// </summary>
		private void LoadSettings()
		{
			string profileFile = _userProfileFolder + Path.DirectorySeparatorChar + "settings.json";
			if (File.Exists(profileFile))
			{
				string contents = File.ReadAllText(profileFile);
				if (contents != null && contents != string.Empty)
				{
					Hashtable table = (Hashtable) MiniJSON.jsonDecode(contents, false);
					if (table != null)
					{
						if (table.ContainsKey("editMode"))
						{
							// A stored 0 gives BASIC and any other number EXPERT, which matches
							// SaveSettings writing only 0 or 1.
							int valueEditMode = Convert.ToInt16(table["editMode"]);
							UserSettings.EditMode = valueEditMode == 0
								? UserSettingsVO.EDIT_MODE.BASIC
								: UserSettingsVO.EDIT_MODE.EXPERT;
						}

						if (table.ContainsKey("units"))
						{
							int valueUnits = Convert.ToInt16(table["units"]);
							UserSettings.Units = valueUnits == 0
								? UserSettingsVO.UNITS.METRIC
								: UserSettingsVO.UNITS.IMPERIAL;
						}

						if (table.Contains("showHints"))
						{
							bool value = (bool) table["showHints"];
							UserSettings.ShowHints = value;
						}

						if (table.Contains("audioOn"))
						{
							bool value = (bool) table["audioOn"];
							UserSettings.AudioOn = value;
						}

						if (table.Contains("firstConfiguration"))
						{
							bool value = (bool) table["firstConfiguration"];
							UserSettings.FirstConfiguration = value;
						}

						if (table.Contains("firstStartup"))
						{
							bool value = (bool) table["firstStartup"];
							UserSettings.FirstStartup = value;
						}

						if (table.Contains("receiveNotifications"))
						{
							bool value = (bool) table["receiveNotifications"];
							UserSettings.ReceiveNotifications = value;
						}

						// Each saved row overwrites the constructor default of the same name;
						// saved names not seeded there are added, and seeded names missing from
						// the file stay false.
						if (table.Contains("tutorialsShown"))
						{
							ArrayList tutoSaved = (ArrayList) table["tutorialsShown"];
							foreach (Hashtable row in tutoSaved)
							{
								string tutoName = (string) row["name"];
								bool tutoShown = (bool) row["shown"];
								UserSettings.TutorialsShown[tutoName] = tutoShown;
							}
						}

						if (table.Contains("lastUsedDealer"))
						{
							// Rebuilds the dealer from the five fields SaveSettings writes; the
							// key only exists when a dealer was set.
							Hashtable dealerSerializedVO = (Hashtable) table["lastUsedDealer"];
							string vicinityId = (string) dealerSerializedVO["vicinityId"];
							string name = (string) dealerSerializedVO["name"];
							string address = (string) dealerSerializedVO["address"];
							string city = (string) dealerSerializedVO["city"];
							float distance = (float) dealerSerializedVO["distance"];
							UserSettings.LastUsedDealer = new DealerInfoVO(vicinityId, name, address, city, distance);
						}

						if (table.Contains("loginData"))
							UserSettings.LoginData = (string) table["loginData"];

						if (table.Contains("publicationID"))
							UserSettings.PublicationID = (string) table["publicationID"];

						if (table.Contains("publicationLastModDate"))
							UserSettings.PublicationLastModDate = (string) table["publicationLastModDate"];
					}
				}
			}
		}

		/// <summary>
		/// Serializes the whole settings object and replaces settings.json; called at start when
		/// the file is missing and after each settings change made here.
		/// </summary>
		public void SaveSettings()
		{
			Hashtable settingsTable = new Hashtable();
			// Any enum value other than 0 is stored as 1, so only the first two values of each
			// enum survive a save and load.
			settingsTable["editMode"] = (int) UserSettings.EditMode == 0 ? 0 : 1;
			settingsTable["units"] = (int) UserSettings.Units == 0 ? 0 : 1;
			settingsTable["showHints"] = UserSettings.ShowHints;
			settingsTable["audioOn"] = UserSettings.AudioOn;
			settingsTable["firstConfiguration"] = UserSettings.FirstConfiguration;
			settingsTable["firstStartup"] = UserSettings.FirstStartup;
			settingsTable["receiveNotifications"] = UserSettings.ReceiveNotifications;
			settingsTable["loginData"] = UserSettings.LoginData;
			settingsTable["publicationID"] = UserSettings.PublicationID;
			settingsTable["publicationLastModDate"] = UserSettings.PublicationLastModDate;

			ArrayList tutorials = new ArrayList();
			foreach (KeyValuePair<string, bool> entry in UserSettings.TutorialsShown)
			{
				Hashtable row = new Hashtable();
				row["name"] = entry.Key;
				row["shown"] = entry.Value;
				tutorials.Add(row);
			}
			settingsTable["tutorialsShown"] = tutorials;

			// The dealer key is written only for a set dealer, so LoadSettings leaves
			// LastUsedDealer unchanged when it was null at save time.
			if (UserSettings.LastUsedDealer != null)
			{
				Hashtable dealerSerializedVO = new Hashtable();
				dealerSerializedVO["vicinityId"] = UserSettings.LastUsedDealer.VicinityId;
				dealerSerializedVO["name"] = UserSettings.LastUsedDealer.Name;
				dealerSerializedVO["address"] = UserSettings.LastUsedDealer.Address;
				dealerSerializedVO["city"] = UserSettings.LastUsedDealer.City;
				dealerSerializedVO["distance"] = UserSettings.LastUsedDealer.Distance;
				settingsTable["lastUsedDealer"] = dealerSerializedVO;
			}

			string path = _userProfileFolder + Path.DirectorySeparatorChar + "settings.json";
			string contents = MiniJSON.jsonEncode(settingsTable);
			if (contents != null)
				File.WriteAllText(path, contents);
		}

		/// <summary>
		/// Rebuilds the cache by trying every slot from 0 to 511 in order, so the list is sorted by
		/// slot index; slots whose file is missing or whose model is unknown are left out.
		/// </summary>
		public List<ModelConfigVO> GetLocalConfigs()
		{
			if (_localCacheNeedsUpdating || _localCachedConfigs == null)
			{
				_localCachedConfigs = new List<ModelConfigVO>();
				for (int i = 0; i < MAX_CONFIGS; i++)
				{
					if (IsConfiguration(i))
					{
						ModelConfigVO c = LoadConfigurationFromFile(i);
						if (c != null)
						{
							// JSONToModelConfigVO already sets the index; it is set again here so
							// the cached entry always names the slot it came from.
							c.index = i;
							_localCachedConfigs.Add(c);
						}
					}
				}

				_localCacheNeedsUpdating = false;
			}

			return _localCachedConfigs;
		}

		/// <summary>
		/// Returns the first cached config with that Id; configs read without an id carry -1, so
		/// asking for -1 returns the first of those.
		/// </summary>
		public ModelConfigVO GetConfigById(int aId)
		{
			List<ModelConfigVO> savedConfigs = GetLocalConfigs();
			foreach (ModelConfigVO config in savedConfigs)
			{
				if (config.Id == aId)
					return config;
			}

			return null;
		}

		/// <summary>
		/// Counts cached configs flagged as changed; StartRegenerateAllScreenshots uses this as its
		/// starting total.
		/// </summary>
		public int GetAmountOfChangedConfigs()
		{
			int amount = 0;
			List<ModelConfigVO> savedConfigs = GetLocalConfigs();
			foreach (ModelConfigVO config in savedConfigs)
			{
				if (config.IsChanged)
					amount++;
			}

			Logger.Log("GetAmountOfChangedConfigs: " + amount);
			return amount;
		}

		/// <summary>
		/// Reads the slot from disk rather than the cache; an unreadable slot or an empty model
		/// name yields the localized default name and sets isDefaultValue.
		/// </summary>
		public string GetBikeName(int aIndex, ref bool isDefaultValue)
		{
			isDefaultValue = false;
			string name = string.Empty;
			ModelConfigVO c = LoadConfigurationFromFile(aIndex);
			if (c != null)
				name = c.ModelName;

			if (name == null || name == string.Empty)
			{
				isDefaultValue = true;
				name = GetDefaultBikeName(aIndex);
			}
			
			// The result is upper-cased in both cases, including the default name.
			return name.ToUpper();
		}

		/// <summary>
		/// Formats the localized template with a one-based number: slot 0 becomes 1, slot 7 becomes
		/// 8. Without the localization proxy it returns an empty string.
		/// </summary>
		public string GetDefaultBikeName(int aIndex)
		{
			LocalizationProxy localizationProxy =
				(this.Facade.RetrieveProxy("LocalizationProxy") as LocalizationProxy);
			if (localizationProxy != null)
				return string.Format(localizationProxy.GetText("BIKE_DEFAULT_NAME", "NA"), aIndex + 1);

			return string.Empty;
		}

		/// <summary>
		/// A slot counts as a configuration only when both its folder and its bike.json exist; a
		/// folder made by AddEmptyConfiguration alone does not count.
		/// </summary>
		public bool IsConfiguration(int index)
		{
			string directory = GetConfigurationFolder(index);
			if (!Directory.Exists(directory))
				return false;
			string file = GetConfigurationFile(index);
			return File.Exists(file);
		}

		public bool ConfigurationHasScreenshot(int index)
		{
			// Checks the screenshot whose position number equals the slot, e.g.
			// config_2/bike_2.png for slot 2.
			return File.Exists(GetFileForBikeScreenshot(index, index));
		}

		/// <summary>
		/// Counts only slots that parse with a known model, so it can be lower than the number of
		/// slot folders on disk.
		/// </summary>
		public int GetStoredConfigurationCount()
		{
			List<ModelConfigVO> savedConfigs = GetLocalConfigs();
			return savedConfigs.Count;
		}

		public string GetFileForBikeScreenshot(int configIndex, int positionIndex)
		{
			string directory = GetConfigurationFolder(configIndex);
			string file = directory + "bike_" + positionIndex + ".png";
			return file;
		}

		/// <summary>
		/// The .pos file holds the JSON written by SaveBikeScreenshotPosition, e.g.
		/// config_4/bike_4.pos for slot 4.
		/// </summary>
		public string GetFileForBikeScreenshotPositionAndSize(int index)
		{
			string directory = GetConfigurationFolder(index);
			string file = directory + "bike_" + index + ".pos";
			return file;
		}

		public string GetFileForCompareScreenshot(int configIndex, int positionIndex)
		{
			string directory = GetConfigurationFolder(configIndex);
			string file = directory + "cmp_" + positionIndex + ".png";
			return file;
		}

		/// <summary>
		/// Builds the JSON for one config; aLocalFormat adds the isChanged and lastModDate keys
		/// kept on disk. ModelData, UserInfo and DealerInfo are read without null checks, so they
		/// must be set.
		/// </summary>
		public string ModelConfigToJSON(ModelConfigVO aConfig, bool aLocalFormat = true)
		{
			if (aConfig == null)
				return string.Empty;

			// An empty or null chosen color falls back to the model's default color, and that key
			// also picks the color keyword id below.
			string colorKey = aConfig.DefaultModelColor;
			if (aConfig.ModelColor != null && aConfig.ModelColor != string.Empty)
				colorKey = aConfig.ModelColor;

			Hashtable configTable = new Hashtable();
			configTable["id"] = aConfig.Id;
			configTable["ProductId"] = aConfig.ModelData.ID;
			configTable["segment"] = aConfig.Segment;
			configTable["modelName"] = aConfig.ModelName == null ? string.Empty : aConfig.ModelName;
			configTable["model"] = aConfig.ModelData.ModelDetails.ProductModelCode;
			configTable["year"] = aConfig.ModelData.ModelDetails.ProductModelYear;
			configTable["color"] = colorKey;
			configTable["isABSModel"] = aConfig.IsABSModel;
			configTable["isFavourite"] = aConfig.IsFavorite;
			configTable["transferId"] = aConfig.TransferId;
			if (aLocalFormat)
			{
				configTable["isChanged"] = aConfig.IsChanged;
				configTable["lastModDate"] = aConfig.LastModDate;
			}

			Hashtable userTable = new Hashtable();
			userTable["id"] = aConfig.UserInfo.Id;
			userTable["prefix"] = aConfig.UserInfo.Prefix;
			userTable["firstName"] = aConfig.UserInfo.FirstName;
			userTable["lastName"] = aConfig.UserInfo.LastName;
			userTable["username"] = aConfig.UserInfo.EmailAddress;
			configTable["transferredFrom"] = userTable;

			Hashtable dealerTable = new Hashtable();
			dealerTable["id"] = aConfig.DealerInfo.Id;
			dealerTable["name"] = aConfig.DealerInfo.Name;
			dealerTable["number"] = aConfig.DealerInfo.Number;
			dealerTable["vicinityId"] = aConfig.DealerInfo.VicinityId;
			dealerTable["inStore"] = aConfig.DealerInfo.InStore;
			configTable["dealer"] = dealerTable;

			ModelColorDetailsVO colDetails = aConfig.ModelData.GetModelColorOfKey(colorKey);
			configTable["colorKeywordId"] = colDetails != null ? colDetails.KeywordId : string.Empty;

			configTable["items"] = new ArrayList();
			foreach (PartVO part in aConfig.Parts)
			{
				// Default parts are skipped, so only parts the user chose are written and read
				// back by JSONToModelConfigVO.
				if (part.DefaultPart) //send parts that are changeable by the user
					continue;

				Hashtable p = new Hashtable();
				p["id"] = part.ID;
				p["type"] = part.PartType.ToLower();
				p["category"] = part.PartCategory;
				p["componentId"] = part.ComponentID;
				p["name"] = part.Name;
				p["description"] = part.Description;
				p["price"] = part.Price;
				p["qty"] = "1";

				// A part with no selected color takes the key of its first listed color; with no
				// colors at all the color stays null.
				string colorKeySelected = part.SelectedColorKey;
				p["colors"] = new ArrayList();
				if (part.Colors != null)
				{
					foreach (PartColorDetailsVO colorDetails in part.Colors)
					{
						Hashtable p2 = new Hashtable();

						if (colorKeySelected == null)
							colorKeySelected = colorDetails.Key;

						p2["code"] = colorDetails.Key;
						p2["image"] = colorDetails.Image;
						p2["keywordId"] = colorDetails.KeywordId;
						p2["mainVariation"] = colorDetails.IsMainVariation;
						p2["name"] = colorDetails.Name;
						p2["variationPartcode"] = colorDetails.VariationPartCode;
						p2["variationPrice"] = colorDetails.VariationPrice;

						(p["colors"] as ArrayList).Add(p2);
					}
				}

				p["color"] = colorKeySelected;

				(configTable["items"] as ArrayList).Add(p);
			}

			return MiniJSON.jsonEncode(configTable);
		}

		/// <summary>
		/// Returns null for empty text, for text that does not decode to an object, or when the
		/// model code and year are not in the catalogue; otherwise a config marked as saved.
		/// </summary>
		public ModelConfigVO JSONToModelConfigVO(int index, string contents)
		{
			ModelConfigVO config = null;

			if (contents != null && contents != string.Empty)
			{
				Hashtable table = (Hashtable) MiniJSON.jsonDecode(contents, false);
				if (table != null)
				{
					// Mandatory part:
					ProductDataProxy productProxy = (ProductDataProxy) this.Facade.RetrieveProxy("ProductDataProxy");
					// A missing year is passed as 0 to the catalogue lookup.
					int year = 0;
					if (table.ContainsKey("year"))
					{
						year = Convert.ToInt32(table["year"]);
					}
					// Keys looked up on a Hashtable that lacks them give null, so missing string
					// fields arrive as null rather than failing.
					string modelId = (string) table["model"];
					config = new ModelConfigVO();
					config.index = index;
					config.Segment = (string) table["segment"];
					config.ModelId = (string) table["model"];
					config.ModelName = (string) table["modelName"];
					config.ModelColor = (string) table["color"];
					if (table.ContainsKey("isABSModel"))
						config.IsABSModel = Convert.ToBoolean(table["isABSModel"]);

					if (table.ContainsKey("lastModDate"))
						config.LastModDate = (string) table["lastModDate"];
					if (table.ContainsKey("isChanged"))
						config.IsChanged = Convert.ToBoolean(table["isChanged"]);

					ModelVO model = productProxy.GetModelByCode(config.ModelId, year);
					if (model == null)
						return null;

					config.IsSaved = true;
					// The catalogue's own code replaces the stored one so later lookups use the
					// catalogue spelling.
					config.ModelId = model.Code;
					config.ModelData = model;

					// Optional part:
					int id = -1;
					if (table.ContainsKey("id"))
					{
						id = Convert.ToInt32(table["id"]);
					}
					config.Id = id;
					if (table.ContainsKey("isFavourite"))
					{
						config.IsFavorite = (bool) table["isFavourite"];
					}
					if (table.ContainsKey("transferId"))
					{
						config.TransferId = Convert.ToInt32(table["transferId"]);
					}

					config.IsUserConfig = false;
					if (table.ContainsKey("transferredFrom"))
					{
						Hashtable table2 = (Hashtable) table["transferredFrom"];
						if (table2 != null)
						{
							config.UserInfo.Id = Convert.ToInt32(table2["id"]);
							config.UserInfo.Prefix = (string) table2["prefix"];
							config.UserInfo.FirstName = (string) table2["firstName"];
							config.UserInfo.LastName = (string) table2["lastName"];
							config.UserInfo.EmailAddress = (string) table2["username"];
							// Marks a user config only when the stored user id is not -1; same
							// rule for dealers below.
							config.IsUserConfig = config.UserInfo.Id != -1;
						}
					}

					config.IsDealerConfig = false;
					if (table.ContainsKey("dealer"))
					{
						Hashtable table2 = (Hashtable) table["dealer"];
						if (table2 != null)
						{
							config.DealerInfo.Id = Convert.ToInt32(table2["id"]);
							config.DealerInfo.Name = (string) table2["name"];
							config.DealerInfo.Number = Convert.ToInt32(table2["number"]);
							config.DealerInfo.VicinityId = (string) table2["vicinityId"];
							config.DealerInfo.InStore = (bool) table2["inStore"];
							config.IsDealerConfig = config.DealerInfo.Id != -1;
						}
					}

					if (table.ContainsKey("items"))
					{
						foreach (Hashtable selectedPart in (ArrayList) table["items"])
						{
							// Parts are looked up by id in the catalogue model, and ids not found
							// there are dropped from the config.
							PartVO part = config.ModelData.GetPartOfId((string) selectedPart["id"]);
							if (part != null)
							{
								part = new PartVO(part); //create a clone of the part so we don't overwrite the original

								part.SelectedColorKey = (string) selectedPart["color"];
								config.Parts.Add(part);
							}
						}
					}
				}
				else
					return null;
			}

			return config;
		}

		/// <summary>
		/// A -1 index returns null at once; any other index only parses the text and writes nothing
		/// to disk.
		/// </summary>
		public ModelConfigVO LoadConfigurationFromAPI(int index, string contents)
		{
			if (index == -1)
			{
				return null;
			}

			ModelConfigVO config = JSONToModelConfigVO(index, contents);
			return config;
		}

		/// <summary>
		/// Reads bike.json straight from disk, bypassing the cache; an empty or missing file
		/// returns null.
		/// </summary>
		public ModelConfigVO LoadConfigurationFromFile(int index)
		{
			ModelConfigVO config = null;
			string contents = string.Empty;
			if (IsConfiguration(index))
			{
				string file = GetConfigurationFile(index);
				contents = File.ReadAllText(file);

				if (contents != null && contents != string.Empty)
				{
					config = JSONToModelConfigVO(index, contents);
				}
			}

			return config;
		}

		/// <summary>
		/// Reloads the slot, stores the server id and date, clears the changed flag and writes it
		/// back; returns false and writes nothing when the slot cannot be loaded.
		/// </summary>
		public bool UpdateConfiguration(int aIndex, int aRalleriaId = -1, string aLastModDate = "")
		{
			ModelConfigVO c = LoadConfigurationFromFile(aIndex);
			if (c != null)
			{
				Logger.Log("UpdateConfiguration: {0} - {1} - {2}", aIndex, aRalleriaId, aLastModDate);
				c.Id = aRalleriaId;
				c.LastModDate = aLastModDate;
				c.IsChanged = false;

				SaveConfiguration(c, aIndex, true);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Creating an existing folder is accepted by Directory.CreateDirectory; the cache is not
		/// touched because the slot still has no bike.json.
		/// </summary>
		public void AddEmptyConfiguration(int index)
		{
			Logger.Log("AddEmptyConfiguration: " + index);
			Directory.CreateDirectory(_userConfigFolder + "config_" + index + Path.DirectorySeparatorChar);
		}

		/// <summary>
		/// Each call handles at most one changed config: it clears the flag, saves, sends the two
		/// notifications and returns. Only a call that finds no changed config resets the counter
		/// and sends the end notice.
		/// </summary>
		public void StartRegenerateAllScreenshots()
		{
			// The starting count is taken only when the counter is 0, so it keeps the total from
			// the first call of a run until the run ends.
			if (startAmountOfChangedScreenshots == 0)
				startAmountOfChangedScreenshots = GetAmountOfChangedConfigs();

			List<ModelConfigVO> savedConfigs = GetLocalConfigs();
			foreach (ModelConfigVO config in savedConfigs)
			{
				if (config.IsChanged)
				{
					Logger.Log("StartRegenerateAllScreenshots() needs updating: " + config.index + " " + config.Id);

					SaveConfigurationParams newP = new SaveConfigurationParams(config, null, null,
						SaveConfigurationParams.SAVE_ACTION.GARAGE);
					newP.SaveSuccessful = true;
					newP.GenerateScreenshots = true;
					// Clearing the flag and saving before notifying means the stale cache is
					// rebuilt on the next call and this config is not picked again.
					config.IsChanged = false;
					SaveConfiguration(config, config.index, true);
					Resources.UnloadUnusedAssets();

					//Send to garage, request it to generate a new screenshot
					SendNotification("ConfigRequestLoadForScreenShot", config);
					SendNotification("ConfigRequestSaveComplete", newP);
					return;
				}
			}

			//All screenshots regenerated
			startAmountOfChangedScreenshots = 0;
			Logger.Log("StartRegenerateAllScreenshots() completed!");
			SendNotification("LoginStatus", LoginState.USER_REGENERATE_END_ALL_BIKES);
		}

		/// <summary>
		/// Always returns the JSON; with writeToFile false nothing is written and the cache stays
		/// as it is.
		/// </summary>
		public string SaveConfiguration(ModelConfigVO aConfig, int index, bool writeToFile = true)
		{
			string contents = ModelConfigToJSON(aConfig, true);

			if (writeToFile)
			{
				if (contents != null)
				{
					// Creates the slot folder first so the temporary file and the move have a
					// directory to land in.
					if (!IsConfiguration(index))
					{
						AddEmptyConfiguration(index);
					}
					Logger.LogWarning("SaveConfiguration: " + index + " - contents: " + contents);
					// Written beside the slot file, then moved over it: the web answers write slots
					// from their own thread, and a reader must never find the file half written.
					string theTemp = GetConfigurationFile(index) + "." + Guid.NewGuid().ToString("N");
					File.WriteAllText(theTemp, contents);
					// The three-argument File.Move replaces an existing bike.json.
					File.Move(theTemp, GetConfigurationFile(index), true);
					_localCacheNeedsUpdating = true;
				}
			}

			return contents;
		}

		/// <summary>
		/// With deleteScreenshot true the whole slot folder goes, screenshots and .pos included;
		/// with false only bike.json is removed, which is enough for IsConfiguration to treat the
		/// slot as free.
		/// </summary>
		public void DeleteConfiguration(int index, bool deleteScreenshot = true,
			bool resetLastModDateLocal = true)
		{
			string directory = GetConfigurationFolder(index);
			if (Directory.Exists(directory))
			{
				if (deleteScreenshot)
					Directory.Delete(directory, true);
				else
				{
					ArrayList toBeDeleted = new ArrayList();
					toBeDeleted.Add(directory + "bike.json");

					foreach (string file in toBeDeleted)
					{
						File.Delete(file);
					}
				}

				// The cache is marked stale only when the folder existed; deleting an absent slot
				// changes nothing.
				_localCacheNeedsUpdating = true;
				Logger.Log("DeleteConfiguration() deleted: " + index);
			}
		}

		/// <summary>
		/// Example: configs in slots 0, 3, 9 and 20 give 2, the ones at slot 8 or above.
		/// </summary>
		public int GetCountOfMoreConfigurations()
		{
			List<ModelConfigVO> mostRecentIndices = new List<ModelConfigVO>();
			List<ModelConfigVO> moreIndices = new List<ModelConfigVO>();

			SplitConfigurations(ref mostRecentIndices, ref moreIndices);
			int amount = moreIndices.Count;

			return amount;
		}

		public void SplitConfigurations(ref List<ModelConfigVO> mostRecentIndices,
			ref List<ModelConfigVO> moreIndices)
		{
			mostRecentIndices.Clear();
			moreIndices.Clear();

			List<ModelConfigVO> savedConfigs = GetLocalConfigs();
			for (int i = 0; i < savedConfigs.Count; i++)
			{
				// Slots 0 to 7 (the garage's eight places) go to the garage list and every slot
				// from 8 upward goes to the overflow list. Both lists are cleared first, so
				// callers can reuse the same lists between calls.
				if (savedConfigs[i].index < MAX_GARAGE_CONFIGS)
				{
					mostRecentIndices.Add(savedConfigs[i]);
				}
				else
				{
					moreIndices.Add(savedConfigs[i]);
				}
			}
		}

		/// <summary>
		/// Returns the lowest slot without a readable bike.json, or -1 when all 512 are taken; a
		/// slot holding only screenshots counts as free.
		/// </summary>
		public int GetNextAvailableConfigurationSlot()
		{
			for (int i = 0; i < MAX_CONFIGS; i++)
			{
				if (!IsConfiguration(i))
					return i;
			}

			return -1;
		}

		/// <summary>
		/// Starts from the current time, so only configs dated no later than now can be picked;
		/// configs with Id -1 are ignored, and -1 comes back when none qualify.
		/// </summary>
		public int GetOldestConfigurationInGarage()
		{
			DateTime oldestDate = DateTime.Now;
			int indexToDelete = -1;

			List<ModelConfigVO> savedConfigs = GetLocalConfigs();
			foreach (ModelConfigVO config in savedConfigs)
			{
				if (config.Id != -1)
				{
					DateTime savedDate = DateTime.Parse(config.LastModDate);
					// Using <= lets a later config with an equal date win, so ties go to the
					// higher slot since the cache is ordered by index.
					if (savedDate.CompareTo(oldestDate) <= 0)
					{
						oldestDate = savedDate;
						indexToDelete = config.index;
					}
				}
			}

			return indexToDelete;
		}

		/// <summary>
		/// Copies every file of the source slot into the target and leaves the source in place;
		/// File.Copy without overwrite fails if the target already has a file of the same name.
		/// </summary>
		public void MoveConfiguration(int fromIndex, int toIndex)
		{
			string from = GetConfigurationFolder(fromIndex);
			string to = GetConfigurationFolder(toIndex);

			if (!Directory.Exists(to))
				Directory.CreateDirectory(to);

			foreach (string newPath in Directory.GetFiles(from))
			{
				File.Copy(newPath, Path.Combine(to, Path.GetFileName(newPath)));
			}

			_localCacheNeedsUpdating = true;
		}

		/// <summary>
		/// Stores the raw position and size together with the scale they were taken at;
		/// GetBikeScreenshotPositions divides by that scale when reading.
		/// </summary>
		public void SaveBikeScreenshotPosition(int index, Vector2 pos, Vector2 size, float aScale)
		{
			string path = GetFileForBikeScreenshotPositionAndSize(index);
			Hashtable h = new Hashtable();
			Hashtable posH = new Hashtable();
			posH["x"] = pos.x;
			posH["y"] = pos.y;
			Hashtable sizeH = new Hashtable();
			sizeH["width"] = size.x;
			sizeH["height"] = size.y;

			h["position"] = posH;
			h["size"] = sizeH;
			h["scale"] = aScale; //we need this because we have a scaled bike in two different views

			string contents = MiniJSON.jsonEncode(h);
			if (contents != null)
			{
				File.WriteAllText(path, contents);
			}
		}

		/// <summary>
		/// Appends exactly one position and one size for each garage slot 0 to 7, so entry i of the
		/// added part always belongs to slot i. The lists are not cleared, so callers pass empty
		/// ones.
		/// </summary>
		public void GetBikeScreenshotPositions(ref List<Vector2> positions, ref List<Vector2> sizes)
		{
			for (int i = 0; i < MAX_GARAGE_CONFIGS; i++)
			{
				if (IsConfiguration(i))
				{
					string path = GetFileForBikeScreenshotPositionAndSize(i);
					int countBefore = positions.Count;

					if (File.Exists(path))
					{
						string contents = File.ReadAllText(path);
						if (contents != null && contents != string.Empty)
						{
							Hashtable h = (Hashtable) MiniJSON.jsonDecode(contents, false);
							if (h != null)
							{
								// A file without a scale is read at scale 1; example: x 200 saved
								// with scale 2 reads back as 100.
								float scale = 1.0f;
								if (h.ContainsKey("scale"))
								{
									scale = (float) h["scale"];
								}

								if (h.ContainsKey("position"))
								{
									Hashtable posH = (Hashtable) h["position"];
									Vector2 pos = new Vector2((float) posH["x"]/scale, (float) posH["y"]/scale);
									positions.Add(pos);
								}
								else
								{
									positions.Add(new Vector2());
								}

								if (h.ContainsKey("size"))
								{
									Hashtable sizeH = (Hashtable) h["size"];
									Vector2 siz = new Vector2((float) sizeH["width"]/scale, (float) sizeH["height"]/scale);
									sizes.Add(siz);
								}
								else
								{
									sizes.Add(new Vector2());
								}
							}
						}
					}

					// When the file is missing, empty or undecodable nothing was added for this
					// slot, so a zero pair keeps both lists aligned.
					if (positions.Count == countBefore)
					{
						positions.Add(new Vector2());
						sizes.Add(new Vector2());
					}
				}
				else
				{
					positions.Add(new Vector2());
					sizes.Add(new Vector2());
				}
			}
		}

		/// <summary>
		/// Reloads the slot from disk, changes only the favourite flag and saves; a slot that
		/// cannot be loaded is left alone.
		/// </summary>
		public void UpdateFavouriteFlag(int index, bool value)
		{
			ModelConfigVO c = LoadConfigurationFromFile(index);
			if (c != null)
			{
				c.IsFavorite = value;
				SaveConfiguration(c, index, true);
			}
		}

		#region tutorial

		/// <summary>
		/// Unknown tutorial names count as not shown.
		/// </summary>
		public bool WasTutorialShown(string tutorialName)
		{
			if (UserSettings.TutorialsShown.ContainsKey(tutorialName))
			{
				return UserSettings.TutorialsShown[tutorialName];
			}

			return false;
		}

		/// <summary>
		/// Changes memory only; the value reaches disk on the next SaveSettings.
		/// </summary>
		public void SetTutorialShown(string tutorialName, bool shown = true)
		{
			UserSettings.TutorialsShown[tutorialName] = shown;
		}

		/// <summary>
		/// Sets only the eleven seeded keys back to false; other names loaded from the file keep
		/// their values. The reset is tracked and then saved.
		/// </summary>
		public void ResetTutorials()
		{
			UserSettings.TutorialsShown["TUTORIAL_BIKE_SELECT"] = false;
			UserSettings.TutorialsShown["TUTORIAL_CONFIGURATOR_WHEEL"] = false;
			UserSettings.TutorialsShown["TUTORIAL_CONFIGURATOR_PRICE_LIST"] = false;
			UserSettings.TutorialsShown["TUTORIAL_GARAGE"] = false;
			UserSettings.TutorialsShown["TUTORIAL_PHOTO_MODE_CAMERA"] = false;
			UserSettings.TutorialsShown["TUTORIAL_PHOTO_MODE_LIGHTING"] = false;
			UserSettings.TutorialsShown["TUTORIAL_2D_CAROUSEL_OPTIONS"] = false;
			UserSettings.TutorialsShown["TUTORIAL_2D_CAROUSEL_BACK_BUTTON"] = false;
			UserSettings.TutorialsShown["TUTORIAL_2D_CAROUSEL_DONE_BUTTON"] = false;
			UserSettings.TutorialsShown["TUTORIAL_3D_CAROUSEL"] = false;
			UserSettings.TutorialsShown["TUTORIAL_2D_CAROUSEL"] = false;

			TrackerUtil.TrackEvent(
				TrackerUtil.CAT_TUTORIALS,
				TrackerUtil.ACTION_RESET,
				null,
				0f);

			SaveSettings();
		}

		#endregion

		/// <summary>
		/// Saves right away, so the dealer is kept across restarts.
		/// </summary>
		public void SetLastUsedDealer(DealerInfoVO dealerInfo)
		{
			UserSettings.LastUsedDealer = dealerInfo;
			SaveSettings();
		}
	}
}
