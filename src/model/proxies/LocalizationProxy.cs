/*
 * Loads and serves localized texts and the country/publication list that decides which text set is
 * loaded. LoadCountryList clears both stores and queues the settings feed on CachingLoaderProxy.
 * OnCountryCodesLoaded fills the country list, optionally filtered by the allowed publication ids,
 * and CheckComplete then sends CountryDataLoaded while no texts are present. Setting
 * CurrentPublicationID queues the locale feed, and OnLocaleDataLoaded fills the key/value table
 * and a static NumberFormat for that publication's culture. CheckComplete then marks the proxy
 * complete, picks the segment prefix and sends LocaleDataLoaded. GetText and the lookup helpers
 * read these stores and fall back to fixed defaults when nothing matches.
 */
using PureMVC.Interfaces;
using PureMVC.Patterns;

using System;
using System.Globalization;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using alsanex.ralleria.application;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.vo;

using alsanex.ralleria.utilities;
using alsanex.ralleria.utilities.parsers;
using Logger = alsanex.ralleria.utilities.logging.Logger;

namespace alsanex.ralleria.model.proxies
{
	public class LocalizationProxy : Proxy
	{
		public new const string NAME = "LocalizationProxy";
		/// <summary>
		/// Returned by the GetPubIdBy lookups when nothing matches, and always kept by the
		/// allowed-id filter in OnCountryCodesLoaded.
		/// </summary>
		public const string DEFAULT_PUBID = "114";
		public const string DEFAULT_LOCALE = "en-EU"; 
		
		/// <summary>
		/// Reset to null by CheckComplete once both texts and countries are present.
		/// </summary>
		public string TrySwitchingToPubId = null;

		/// <summary>
		/// Keys are stored exactly as the feed names them, so GetText puts _localePrefix, and
		/// optionally _segmentPrefix, in front of the requested name.
		/// </summary>
		private Hashtable _LocaleData = new Hashtable();
		private string _CurrentPubID = string.Empty;
		/// <summary>
		/// Fallback for GetLastModDateByPubId; overwritten by the top-level lastModDate of the
		/// settings feed.
		/// </summary>
		private string _globalLastModDate="0";
		private string _segmentPrefix = string.Empty;
		private string _localePrefix = "APP_";
		private string _dealerService="MC";
		/// <summary>
		/// Longer keys are still stored; OnLocaleDataLoaded only logs a warning about them.
		/// </summary>
		private const int MAX_KEY_LENGTH = 50;
		private List<string> _availablePubIds = new List<string>();
        private List<CountryCode> _countries = new List<CountryCode>();
		/// <summary>
		/// Static, so it is shared by all instances. It is replaced after each successful culture
		/// creation in OnLocaleDataLoaded and left unchanged when the culture cannot be created.
		/// </summary>
		public static NumberFormatInfo NumberFormat = null;

		public LocalizationProxy(): base(NAME) { }

		/// <summary>
		/// Write-only. An empty list turns off filtering of the country list, and the value only
		/// takes effect if it is set before the settings feed arrives.
		/// </summary>
		public List<string> SetAvailablePubIds
		{
			set{_availablePubIds = value;}
		}
		
		public bool IsCountryListLoaded()
		{
			return (_countries != null && _countries.Count > 0);
		}
		
		
		public bool isComplete{
			get
			{
				return _isComplete;
			}
		}
		protected bool _isComplete = false;
		
		public string DealerService
		{
			get { return _dealerService; }
		}

		public string CurrentPublicationID
		{
			get { return _CurrentPubID; }
			set
			{
				// Setting the same id again does not reload the texts unless they are empty.
				if (value != _CurrentPubID || _LocaleData.Count == 0) 
				{
					_CurrentPubID = value;
					LoadNewLocaleData(value);
				}
			}
		}
		
        public override void OnRegister()
        {
        }
		
		/// <summary>
		/// Lookup order is the segment-specific key first, then the generic key, and otherwise
		/// aDefault. For example, with segment prefix "MT_", GetText("TITLE") tries "APP_MT_TITLE"
		/// and then "APP_TITLE". A null or empty name returns an empty string, not aDefault.
		/// </summary>
		public string GetText(string aName, string aDefault = "NA")
		{
			if (aName == null || aName == string.Empty) return string.Empty;
			if (_segmentPrefix != string.Empty && _LocaleData.ContainsKey(_localePrefix + _segmentPrefix + aName))
				return (string)_LocaleData[_localePrefix + _segmentPrefix + aName];
			if (_LocaleData.ContainsKey(_localePrefix + aName))
				return (string)_LocaleData[_localePrefix + aName];
			
			return aDefault;
		}
		
		public string GetPubIdBySystemLanguage()
		{
			// An unmapped system language gives DEFAULT_LOCALE, and a locale that is not in the
			// country list gives DEFAULT_PUBID.
			string theLocale = MapLanguageToLocale(UnityEngine.Application.systemLanguage);
			return GetPubIdByLocale(theLocale);
		}

		public string GetPubIdByCountryCode(string aCode)
		{
			foreach (CountryCode country in _countries)
			{
				if (country.Code == aCode) return country.PubId;
			}
			return DEFAULT_PUBID;
		}

		public string GetPubIdByLocale(string aLocale)
		{
			foreach (CountryCode country in _countries)
			{
				if (country.Locale == aLocale) return country.PubId;
			}
			return DEFAULT_PUBID;
		}
		
		public string GetPubIdByIndex(int index)
		{
			if( index < 0 || index >= _countries.Count)
				return DEFAULT_PUBID;
				
			return _countries[index].PubId;
		}

		/// <summary>
		/// Returns 0 both for the first entry and for an unknown id, so index 0 also stands for
		/// "not found".
		/// </summary>
		public int GetIndexByPubId(string aPubId)
		{
			 int theIndex = 0;
			 foreach (CountryCode country in _countries)
			{
				if (country.PubId == aPubId) return theIndex;
				theIndex++;
			}
			return 0;
		}
		
		public string GetLocaleByPubId(string aPubId)
		{
			foreach (CountryCode country in _countries)
			{
				if (country.PubId == aPubId) return country.Locale;
			}
			return DEFAULT_LOCALE;
		}
		
		public string GetCurrentCountry()
		{
			foreach (CountryCode country in _countries)
			{
				if (country.PubId == _CurrentPubID) return country.Name;
			}
			return DEFAULT_LOCALE;
		}

		public string GetCurrentCountryCode()
		{
			foreach (CountryCode country in _countries)
			{
				if (country.PubId == _CurrentPubID) return country.Code;
			}
			return string.Empty;
		}
		
		public string GetLastModDateByPubId(string aPubId)
		{
			string theLastModDate = string.Empty;
			foreach (CountryCode country in _countries)
			{
				if (country.PubId == aPubId)
				{
					theLastModDate = country.LastModDate;
					break;
				}
			}
			if (theLastModDate == string.Empty)
			{
				// Country not found or no lastModDate for it - get from global
				theLastModDate = _globalLastModDate;
			}
			return theLastModDate;
		}

		public bool HasPubId(string aPubId)
		{
			foreach (CountryCode country in _countries)
			{
				if (country.PubId == aPubId) return true;
			}
			return false;
		}
		
		public List<string> GetCountryNamesList()
		{
			List<string> theList = new List<string>();
			foreach (CountryCode country in _countries)
			{
				// Names are upper-cased and kept in country-list order, so an index into this list
				// matches GetPubIdByIndex.
				theList.Add(country.Name.ToUpper());
			}
			return theList;
		}
		
		public class CountryCode
		{
			public CountryCode(string _name, string _pubId, string _locale, string _countryCode, string _lastModDate)
			{
				Name = _name;
				PubId = _pubId;
				Locale = _locale;
				LastModDate = _lastModDate;
				Code = _countryCode;
			}
			public string Name { get; set; }
			public string PubId { get; set; }
			public string Locale { get; set; }
			public string LastModDate { get; set; }
			public string Code { get; set; }
		}
		
        /// <summary>
        /// Does nothing if CachingLoaderProxy is not registered. Otherwise it clears the complete
        /// flag until CheckComplete runs again, and the old texts remain readable until the new
        /// feed replaces them.
        /// </summary>
        protected void LoadNewLocaleData(string aPubId)
        {
            CachingLoaderProxy theProxy = Facade.RetrieveProxy(CachingLoaderProxy.NAME) as CachingLoaderProxy;
            if (theProxy != null)
            {
				_isComplete = false;
                theProxy.AddRequest(new FeedItemVO(aPubId, FeedTypes.LOCALE, OnLocaleDataLoaded, OnDataLoadingFailed));
                theProxy.StartLoading();
            }
        }
		
		public void LoadCountryList()
		{
            CachingLoaderProxy theProxy = Facade.RetrieveProxy(CachingLoaderProxy.NAME) as CachingLoaderProxy;
            if (theProxy != null)
            {
				_isComplete = false;
				// Clearing both stores first means the CheckComplete that follows the settings
				// feed sees no texts, so it sends CountryDataLoaded rather than LocaleDataLoaded.
				_LocaleData.Clear();
				_countries.Clear();
                theProxy.AddRequest(new FeedItemVO("settings", FeedTypes.SETTINGS, OnCountryCodesLoaded, OnCountryCodesLoadingFailed));
                theProxy.StartLoading();
            }
		}

        protected void OnLocaleDataLoaded(string aId, FeedTypes aType, object aObj)
        {
			// Legacy locale files
            ArrayList theData = null;
			// Two feed formats are accepted: a bare JSON array of name/value objects, or an object
			// whose "resources" field holds that array. If the first cast fails, the exception is
			// logged and the second form is tried.
			try {
				theData = (ArrayList)MiniJSON.jsonDecode(aObj.ToString(), false);
			}
			catch(Exception e){
				Logger.Log("Old locale feed format: {0}", e);
			}

			if (theData == null)
			{
				// New locale files
				Hashtable theHash = (Hashtable)MiniJSON.jsonDecode(aObj.ToString(), false);
				if (theHash != null && theHash["resources"] != null)
				{
					theData = (ArrayList)theHash["resources"];
				}
			}

			if (theData != null)
			{
				// The table is replaced rather than merged, and only when data was decoded; for
				// duplicate names the first value is kept.
				_LocaleData = new Hashtable();
                Logger.Log("### OnLocaleDataLoaded {0}", aId);
                foreach (Hashtable theObj in theData)
                {
                    string theKey = (string)theObj["name"];
                    string theValue = (string)theObj["value"];
                    
                    if (theKey.Length > MAX_KEY_LENGTH) {
                        Logger.LogWarning("Locale entry "+theKey+" exceeds the "+MAX_KEY_LENGTH+" chars limit("+theKey.Length+")");
                    }
                    if (!_LocaleData.ContainsKey(theKey))
                    {
                        _LocaleData.Add(theKey, theValue);
                    }
                }
			}
			
			// If the country list has no entry for aId, DEFAULT_LOCALE is used to build the
			// culture.
			string theLocale = GetLocaleByPubId(aId);
			try {
				Dictionary<string, string> currenMap = new Dictionary<string, string>();	// Default currency symbol
				currenMap.Add("sl-SI", "€");

				CultureInfo culture = new CultureInfo(theLocale);
				if (culture != null)
				{
					// A CURRENCY_SYMBOL text overrides the culture's currency symbol. Without one,
					// sl-SI uses the euro sign from currenMap, and other locales keep the
					// culture's own symbol.
					string theSymbol = GetText("CURRENCY_SYMBOL", string.Empty);
					if (theSymbol == string.Empty && currenMap.ContainsKey(theLocale))
					{
						theSymbol = currenMap[theLocale];
					}
					if (theSymbol != null && theSymbol != string.Empty)
					{
						culture.NumberFormat.CurrencySymbol = theSymbol;
					}
					NumberFormat = culture.NumberFormat;
				}
			}
			catch (Exception e) {
				// An invalid culture name makes the CultureInfo constructor throw and lands here,
				// which leaves NumberFormat unchanged.
				Logger.Log("Error setting CultureInfo: {0}", e.Message);
			}

            // Runs even when no data was decoded; if the text table is still empty and countries
            // are loaded, it sends CountryDataLoaded again.
            CheckComplete();
        }

		/*
		 There are 3 steps for a language change:
		 1) Load country list in order to retrieve the proper publication ID
		 2) OnCountryCodesLoaded → Load strings file for the locale determined by the publication ID and continue to load country list
		 3) OnLocaleDataLoaded → strings are valid for the target country of the selected locale  
		 * */
		 
        protected void OnCountryCodesLoaded(string aId, FeedTypes aType, object aObj)
        {
            // A settings object without "publications" leaves the current country list as it is.
            Hashtable theData = (Hashtable)MiniJSON.jsonDecode(aObj.ToString(), false);
            if (theData != null)
			{
				if (theData.Contains("lastModDate"))
				{
					_globalLastModDate = (string)theData["lastModDate"];
				}
                if (theData.Contains("publications"))
				{
					// New api
					_countries = new List<CountryCode>();
					ArrayList thePubs = (ArrayList)theData["publications"];
                    foreach (Hashtable theObj in thePubs)
					{
						string theName = (string)theObj["countryname"];
						// Convert.ToString accepts the id whether the JSON holds it as a number or
						// as a string.
						string thePubId = Convert.ToString(theObj["publicationid"]);
						string theLocale = (string)theObj["culturename"];
						string theLastModDate = string.Empty;
						if (theObj.Contains("lastModDate"))
						{
							theLastModDate = (string)theObj["lastModDate"];
						}
						string theCountryCode = string.Empty;
						if (theObj.Contains("countrycode"))
						{
							theCountryCode = (string)theObj["countrycode"];
						}
						
						// For example, with allowed ids ["120"], entries 120 and 114 are kept and
						// every other entry is skipped; with an empty allowed list every entry is
						// kept.
						if (_availablePubIds.Count > 0 && !_availablePubIds.Contains(thePubId) && thePubId!=DEFAULT_PUBID)
						{	
							Logger.Log("Skipping Locale Pub ID: {0}", thePubId);
							continue;
						}
						
						_countries.Add(new CountryCode(theName, thePubId, theLocale, theCountryCode, theLastModDate));
						
                    }
				}
				CheckComplete(); // ** Trigger Locale loading
			}

        }

        protected void OnDataLoadingFailed(string aMessage, FeedTypes aType)
        {
            Logger.Log(aMessage);
            CheckComplete();
        }

        protected void OnCountryCodesLoadingFailed(string aMessage, FeedTypes aType)
        {
            Logger.Log(aMessage);
            CheckComplete();
        }

        protected void CheckComplete()
        {
			// There are three outcomes. Countries without texts sends CountryDataLoaded, and
			// countries with texts completes the proxy and sends LocaleDataLoaded with the current
			// publication id. With no countries nothing is sent, which includes a failure callback
			// that arrives before any settings.
			if (_countries.Count > 0 && _LocaleData.Count == 0)
			{
				this.SendNotification("CountryDataLoaded");
			}
			else if (_countries.Count > 0 && _LocaleData.Count > 0)
			{
				_isComplete = true;
                TrySwitchingToPubId = null;
				UpdateSegmentPrefix();
                SendNotification("LocaleDataLoaded", CurrentPublicationID);
            }
        }
		
		protected void UpdateSegmentPrefix()
		{
            // The segment name sets both the key prefix used by GetText and the dealer service
            // value; unknown segments get no prefix and "MC".
            switch (RalleriaApplicationFacade.APP_SEGMENT_NAME.ToLower()){
			case "mt" :
			_segmentPrefix="MT_";
			_dealerService="MC";
			break;
			case "supersport" :
			_segmentPrefix="SP_";
			_dealerService="MC";
			break;
			case "sportscooter":
			_segmentPrefix="SSC_";
			_dealerService="MC\", \"SC\", \"MSC\", \"SCMSC";
			break;
			case "sporttouring":
			_segmentPrefix="ST_";
			_dealerService="MC";
			break;
			default:
			_segmentPrefix=string.Empty;
			_dealerService="MC";
			break;
			}
		}
		
		/// <summary>
		/// Maps Unity's system language to a culture name that is matched against
		/// CountryCode.Locale; any language not listed gives DEFAULT_LOCALE.
		/// </summary>
		protected string MapLanguageToLocale(SystemLanguage language)
		{
			switch (language)
			{
			case SystemLanguage.Afrikaans:
				return "af-ZA";
			case SystemLanguage.Arabic:
				return "ar-SA";
			case SystemLanguage.Basque:
				return "eu-ES";
			case SystemLanguage.Belarusian:
				return "be-BY";
			case SystemLanguage.Catalan:
				return "ca-ES";
			case SystemLanguage.ChineseSimplified:
				return "zh-CN";
			case SystemLanguage.Czech:
				return "cs-CZ";
			case SystemLanguage.Danish:
				return "da-DK";
			case SystemLanguage.Dutch:
				return "nl-NL";
			case SystemLanguage.English:
				return "en-GB";
			case SystemLanguage.Estonian:
				return "et-EE";
			case SystemLanguage.Faroese:
				return "fo-FO";
			case SystemLanguage.Finnish:
				return "fi-FI";
			case SystemLanguage.French:
				return "fr-FR";
			case SystemLanguage.German:
				return "de-DE";
			case SystemLanguage.Greek:
				return "el-GR";
			case SystemLanguage.Hebrew:
				return "iw-IL";
			case SystemLanguage.Hungarian:
				return "hu-HU";
			case SystemLanguage.Icelandic:
				return "is-IS";
			case SystemLanguage.Indonesian:
				return "in-ID";
			case SystemLanguage.Italian:
				return "it-IT";
			case SystemLanguage.Japanese:
				return "ja-JP";
			case SystemLanguage.Korean:
				return "ko-KR";
			case SystemLanguage.Latvian:
				return "lv-LV";
			case SystemLanguage.Lithuanian:
				return "lt-LT";
			case SystemLanguage.Norwegian:
				return "no-NO";
			case SystemLanguage.Polish:
				return "pl-PL";
			case SystemLanguage.Portuguese:
				return "pt-PT";
			case SystemLanguage.Romanian:
				return "ro-RO";
			case SystemLanguage.Russian:
				return "ru-RU";
			case SystemLanguage.SerboCroatian:
				return "sr-RS";
			case SystemLanguage.Slovak:
				return "sk-SK";
			case SystemLanguage.Slovenian:
				return "sl-SI";
			case SystemLanguage.Spanish:
				return "es-ES";
			case SystemLanguage.Swedish:
				return "sv-SE";
			case SystemLanguage.Thai:
				return "th-TH";
			case SystemLanguage.Turkish:
				return "tr-TR";
			case SystemLanguage.Ukrainian:
				return "uk-UA";
			case SystemLanguage.Vietnamese:
				return "vi-VN";
			default:
				return DEFAULT_LOCALE;
			}
		}
	}
}
