/*
 * Loads the "segment_data" JSON when the proxy is constructed and turns it into the settings the
 * application reads: premiere bikes, range button groups, cached bike prefabs, file name mappings,
 * moved bikes and build version and environment. The Data object is the MainBehaviour passed to
 * the constructor, and the proxy uses it to run coroutines. onDataLoaded stores the segment name
 * in RalleriaApplicationFacade.APP_SEGMENT_NAME. It then sets Initialized and, if NotifyWhenLoaded
 * is set, sends "StartApplication". onSegmentsDataLoaded fills Segments and resolves SegmentIndex
 * by matching that stored name, so it gives a useful index only after onDataLoaded has run.
 */
using UnityEngine;
using PureMVC.Patterns;
using System.Collections;
using System.Collections.Generic;
using alsanex.ralleria.utilities.loaders;
using alsanex.ralleria.application;
using alsanex.ralleria.utilities.parsers;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.view.components;
using alsanex.ralleria.model.vo;

namespace alsanex.ralleria.model.proxies
{
	/// <summary>
	/// A proxy containing data about "segments" - regions which can be configured independently of each other; also containing build data
	/// </summary>
	public class ApplicationProxy : Proxy
	{
		/// <summary>
		/// One segment entry. Both constructors set active to true; the parameterless one leaves
		/// every string empty.
		/// </summary>
		public class SEGMENT_DATA
		{
			public SEGMENT_DATA()
			{
				name = string.Empty;
				folder = string.Empty;
				exeName = string.Empty;
				icon = string.Empty;
				label = string.Empty;
				banner = string.Empty;
				
				active = true;
			}
			
			public SEGMENT_DATA(string _name, string _folder, string _exeName, string _icon, string _label, string _banner)
			{
				name = _name;
				folder = _folder;
				icon = _icon;
				label = _label;
				exeName = _exeName;
				banner = _banner;

				active = true;
			}
			
			
			public string		name	{ get; set; }
			public string		folder	{ get; set; }
			public string		exeName	{ get; set; }
			public string		icon	{ get; set; }
			public string		label	{ get; set; }
			public string		banner	{ get; set; }

			public bool			active	{ get; set; }
		}

		public const string NAME = "ApplicationProxy";

		/// <summary>
		/// Read only once, at the end of onDataLoaded, so it must be set before loading completes
		/// for "StartApplication" to be sent.
		/// </summary>
		public bool NotifyWhenLoaded;
		

		/// <summary>
		/// Keyed by the strings in "premiere"; a repeated entry makes Dictionary.Add throw.
		/// </summary>
		public Dictionary<string, bool> PremiereBikes = new Dictionary<string, bool>();
		/// <summary>
		/// One inner list per entry of "range_buttons", kept in JSON order.
		/// </summary>
		public List<List<string>>		RangeButtons = new List<List<string>>();

		public bool						Initialized { get { return _Initialized; } }
		public List<string>				CachedBikePrefabs = new List<string>();
		private bool					_Initialized;
		public List<SEGMENT_DATA>		Segments = new List<SEGMENT_DATA>();
		public List<string>				MovedBikes = new List<string>();
		/// <summary>
		/// Stays -1 until onSegmentsDataLoaded finds a segment whose name matches the facade's
		/// segment name.
		/// </summary>
		public int						SegmentIndex = -1;
		/// <summary>
		/// Keeps STAGING unless the loaded data has a BuildInfo section with an "environment" key.
		/// </summary>
		public BuildInfoVO				BuildInfo = new BuildInfoVO(null, SERVER_ENVIRONMENT.STAGING);

		private Dictionary<string, string> _FileMappings = new Dictionary<string, string>();

		public ApplicationProxy(MainBehaviour aApplicationBehaviour) : base(NAME, aApplicationBehaviour)
		{
			CachingLoader.Load("segmentInfo", "segment_data", onDataLoaded, onDataLoadingFailed);
		}

		public MainBehaviour ApplicationBehaviour
		{
			get
			{
				return Data as MainBehaviour;
			}
		}
		
		public void StartCoroutine(System.Func<IEnumerator> aEnumerator)
		{
			ApplicationBehaviour.StartSafeCoroutine(aEnumerator);
		}

		public void InvokeNextUpdate(System.Action aAction)
		{
			// The wrapper yields once before calling the action, so the action runs on a later
			// frame rather than immediately.
			ApplicationBehaviour.StartSafeCoroutine(() => { return SingleYieldCoroutineWrapper(aAction); });
		}
		
		private IEnumerator SingleYieldCoroutineWrapper(System.Action aAction)
		{
			yield return null;
			aAction();
		}

		
		public string GetMappingFileName(string aFile)
		{
			// Falls back to the requested name, so a file without a mapping resolves to itself.
			if(_FileMappings != null && _FileMappings.ContainsKey(aFile)) return _FileMappings[aFile];
			return aFile;
		}
		
		protected void onDataLoaded(string aId, string aUrl, object aObj)
		{
			string aSegmentName = string.Empty;
			
			// Returning here leaves Initialized false and sends no notification.
			if(aObj == null)
			{
				Logger.LogWarning("Segment file: {0} not loaded! Severe error:", aUrl);
				return;
			}
			
			Hashtable aContent = (Hashtable)MiniJSON.jsonDecode(aObj.ToString());
			
			// If decoding yields null, all parsing is skipped, but the segment name is still set
			// to empty and the proxy is still marked initialized.
			if(aContent != null)
			{
				// SEGMENT DATA		
				if(aContent.ContainsKey("Segment"))
				{
					Hashtable sData = (Hashtable)aContent["Segment"];

					if(sData.ContainsKey("name"))
					{
						aSegmentName = (string)sData["name"];
					}
			
					if(sData.ContainsKey("premiere"))
					{
						ArrayList tmpArray = (ArrayList) sData["premiere"];
				
						foreach(string item in tmpArray)
						{
							PremiereBikes.Add(item, true);
						}
					}

					// Multi-Button Menu
					if(sData.ContainsKey("range_buttons"))
					{
						ArrayList buttonsArray = (ArrayList) sData["range_buttons"];
						
						// Tracks the inner list just appended, so each JSON sub-array fills its
						// own list.
						int rangeIndex = 0;

						foreach(object item in buttonsArray)
						{
							RangeButtons.Add(new List<string>());
							foreach(string str in (ArrayList)item)
							{
								RangeButtons[rangeIndex].Add(str);
							}

							rangeIndex++;
						}
					}

					if(sData.ContainsKey("cached"))
					{
						ArrayList cachedArray = (ArrayList) sData["cached"];
						
						foreach(string item in cachedArray)
						{
							CachedBikePrefabs.Add(item);
						}

						
						// The cache is filled only after the whole "cached" list is collected, and
						// only when the main camera carries a CacheBehavior.
						CacheBehavior cacheBhv = Camera.main.GetComponent<CacheBehavior>();
						if(cacheBhv)
						{
							cacheBhv.FillCache(CachedBikePrefabs);
						}
					}
				
					if(sData.ContainsKey("mappingFiles"))
					{
						Hashtable sData1 = (Hashtable)sData["mappingFiles"];
						
						if(sData1 != null)
						{
							foreach(string item in sData1.Keys)
							{
								// A key that is already in _FileMappings makes Add throw.
								_FileMappings.Add(item, (string)sData1[item]);
							}
						}
					}
					
					if(sData.ContainsKey("moved")) 
					{
						ArrayList movedArray = (ArrayList)sData["moved"];
						foreach(string item in movedArray) 
						{
							MovedBikes.Add(item);
						}
					}
				}
				
				// APPLICATION BUILD VERSION		
				if(aContent.ContainsKey("BuildInfo"))
				{
					Hashtable buildInfoData		=  (Hashtable)aContent["BuildInfo"];
					
					if(buildInfoData.ContainsKey("version"))
					{
						Hashtable vVersionData = (Hashtable)buildInfoData["version"];
						if(vVersionData.ContainsKey("major")) 		BuildInfo.VersionInfo.Major = (string)vVersionData["major"];
						if(vVersionData.ContainsKey("minor")) 		BuildInfo.VersionInfo.Minor = (string)vVersionData["minor"];
						if(vVersionData.ContainsKey("build")) 		BuildInfo.VersionInfo.Build = (string)vVersionData["build"];
					}

					if(buildInfoData.ContainsKey("environment"))
					{
						// Starts at 0, so a value that fails conversion falls through to
						// PRODUCTION. Example: 2 gives TEST, 1 gives STAGING, and 0, 7 or an
						// unparsable value give PRODUCTION.
						int environment = 0;

						try
						{
							environment = System.Convert.ToInt32(buildInfoData["environment"]);
						}
						catch(System.Exception err)
						{
							Logger.LogWarning("Cannot convert API environment property to correct value: {0}; error: {1}", buildInfoData["environment"], err);
						}
						
						switch(environment)
						{
						case 2: 
							BuildInfo.EnvironmentInfo = SERVER_ENVIRONMENT.TEST;
							break;
							
						case 1: 
							BuildInfo.EnvironmentInfo = SERVER_ENVIRONMENT.STAGING;
							break;
							
						case 0: 
						default:
							BuildInfo.EnvironmentInfo = SERVER_ENVIRONMENT.PRODUCTION;
							break;
						}
					}
					
					Debug.Log("Build version: " + BuildInfo.GetVersionString());
				}
				else
				{
					Logger.LogWarning("No BuildInfo configured in segment_data!");
				}
			}
			
			// Set even without a "Segment" section, in which case the name is empty.
			RalleriaApplicationFacade.APP_SEGMENT_NAME = aSegmentName;
			
			_Initialized = true;

			if(NotifyWhenLoaded) SendNotification("StartApplication");
		}
		
		protected void onDataLoadingFailed(string aMessage)
		{
			Logger.Log(aMessage);
		}


		protected void onSegmentsDataLoaded(string aId, string aUrl, object aObj)
		{
			Hashtable aContent = (Hashtable)MiniJSON.jsonDecode(aObj.ToString());
			
			if(aContent != null)
			{
				// SEGMENT DATA		
				if(aContent.ContainsKey("segments"))
				{
					ArrayList sData = (ArrayList)aContent["segments"];

					foreach(object s in sData)
					{
						Hashtable seg = (Hashtable)s;

						// A missing key gives null from the Hashtable indexer, so that field is
						// null rather than empty.
						string name = (string)seg["name"];
						string folder = (string)seg["folder"];
						string exeName = (string)seg["exeName"];
						string icon = (string)seg["icon"];
						string label = (string)seg["label"];
						string banner = (string)seg["banner"];


						Segments.Add(new SEGMENT_DATA(name, folder, exeName, icon, label, banner));
					}
				}

			}

			// Uses whatever name onDataLoaded stored in the facade; with no match the index
			// becomes -1.
			SegmentIndex = GetSegmentIndex();
		}
		
		protected void onSegmentsDataLoadingFailed(string aMessage)
		{
			Logger.Log(aMessage);
		}


		/// <summary>
		/// Returns the first segment whose name equals the facade's segment name, or -1.
		/// </summary>
		private int GetSegmentIndex()
		{
			for(int i = 0; i < Segments.Count; i++)
			{
				if(Segments[i].name == RalleriaApplicationFacade.APP_SEGMENT_NAME)
				{
					return i;
				}
			}
			
			return -1;
		}
		
		/// <summary>
		/// Same first-match search, using the supplied name; exact, case-sensitive comparison.
		/// </summary>
		public int GetSegmentIndexByName(string name)
		{
			for(int i = 0; i < Segments.Count; i++)
			{
				if(Segments[i].name == name)
				{
					return i;
				}
			}
			
			return -1;
		}

		/// <summary>
		/// Linear scan of MovedBikes with exact string equality; an empty list always gives false.
		/// </summary>
		public bool BikeWasMovedToAnotherSegment(string bikeCode)
		{
			for(int i = 0; i < MovedBikes.Count; i++)
			{
				if(MovedBikes[i] == bikeCode)
				{
					return true;
				}
			}

			return false;
		}

	}
}
