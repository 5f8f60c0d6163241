/*
 * Queues feed requests and loads them one at a time, from a disk cache, from the server through a
 * coroutine, or from bundled fallback resources. Callers add items with AddRequest and then call
 * StartLoading. LoadNextItem picks a source for the head of the queue, and every path ends in
 * CheckLoadComplete, which removes the item, calls its callback and continues until the queue is
 * empty. GetURLItem builds the relative path used by all three sources from the publication ID,
 * feed type and item ID. Downloaded content is written to the cache so later runs can reuse it.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.application;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.controller.commands;
using alsanex.ralleria.utilities.net;


namespace alsanex.ralleria.model.proxies
{
	public class CachingLoaderProxy : Proxy
	{
		/// <summary>
		/// Hides the base NAME so the facade registers and retrieves this proxy under its own key.
		/// </summary>
		public new const string NAME = "CachingLoaderProxy";
		
		public const string DEFAULT_SERVER_PATH = "http://203.0.113.10/api/";
		public const string STAGING_SERVER_PATH = "http://203.0.113.10/api-staging/";
		public const string DEFAULT_PUBLICATION_ID = "114";

		protected bool _isLoading = false;
		protected bool _needsUpdate = false;
		protected bool _forceNeedsUpdate = false;
		protected bool _forceFallback = false;
		protected bool _forceStaging = false;
		/// <summary>
		/// A float so the progress division in LoadFile is not integer division.
		/// </summary>
		protected float _totalFeeds = 0;
		
		protected MainBehaviour _mainBehavior;
		protected ApplicationProxy _ApplicationProxy;

		public int API_VERSION = 2;
		public string API_VERSION_V2_PATH = "v2.1/";
		
		protected string FALLBACK_RESOURCE_PATH = string.Empty;	// set in constructor

		protected List<FeedItemVO> _feedQueue = new List<FeedItemVO>();
		protected bool _hasInternet = true;
		protected string _publicationID = DEFAULT_PUBLICATION_ID;
		protected string _serverPath = DEFAULT_SERVER_PATH;

		public CachingLoaderProxy() : base( NAME )
		{
			// With API_VERSION 2 this becomes "Segments/Current/Resources/Data/fallback/v2.1/".
			FALLBACK_RESOURCE_PATH = "Segments/Current/Resources/Data/fallback/";
			if( API_VERSION == 2 )
			{
				FALLBACK_RESOURCE_PATH += API_VERSION_V2_PATH;
			}
		}
		
		/// <summary>
		/// Fetched lazily from the application facade on first use; coroutines need a MonoBehaviour
		/// to run on.
		/// </summary>
		protected MainBehaviour AppBehavior { get
			{
				if( _mainBehavior == null )
				{
					RalleriaApplicationFacade appFacade = RalleriaApplicationFacade.GetInstance() as RalleriaApplicationFacade;
					_mainBehavior = appFacade.AppBehavior;
				}
				return _mainBehavior;
			}
		}

		protected ApplicationProxy AppProxy { get
			{
				if( _ApplicationProxy == null )
				{
					_ApplicationProxy = (ApplicationProxy) Facade.RetrieveProxy( ApplicationProxy.NAME );
				}
				return _ApplicationProxy;
			}
		}

		public bool IsLoading { get { return _isLoading; } }

		/// <summary>
		/// Creates the cache directory at registration, so later reads and writes can assume it
		/// exists.
		/// </summary>
		public override void OnRegister()
		{
			CheckAndCreatePaths();
		}

		public void AddRequest(FeedItemVO aItem)
		{
			if( aItem != null )
			{
				_feedQueue.Add(aItem);
			}
		}

		/// <summary>
		/// The total is recorded before the IsLoading check. A call during a run only updates the
		/// total, and newly queued items are picked up by the running loop.
		/// </summary>
		public void StartLoading()
		{
			_totalFeeds = _feedQueue.Count;
			Logger.Log( "StartLoading {0}", _totalFeeds );
			if(IsLoading) return;

			_isLoading = true;
			LoadNextItem();
		}

		public string PublicationID
		{
			get { return _publicationID; }
			set { if( value == null || value == string.Empty )
				{
					_publicationID = DEFAULT_PUBLICATION_ID;
				}
				else
				{
					_publicationID = value;
				}
			}
		}

		public string ServerPath
		{
			get { return _serverPath; }
			set { 
				if( value == null || value == string.Empty )
				{
					_serverPath = DEFAULT_SERVER_PATH;
				}
				else
				{
					_serverPath = value;
				}
				// Each assignment passes the value through ApiBaseUrl.Apply and appends the
				// version folder once. Assigning the getter's result back would therefore append
				// "v2.1/" a second time.
				_serverPath = ApiBaseUrl.Apply(_serverPath);
				if( API_VERSION == 2 )
				{
					_serverPath += API_VERSION_V2_PATH;
				}
			}
		}

		public bool HasInternet
		{
			get { return _hasInternet; }
			set { _hasInternet = value; }
		}

		public bool NeedsUpdate
		{
			// The setter only changes the ordinary flag, so while ForceNeedsUpdated is true this
			// stays true.
			get { return _needsUpdate || _forceNeedsUpdate; }
			set { _needsUpdate = value; }
		}

		public bool ForceFallback
		{
			get { return _forceFallback; }
			set { _forceFallback = value; }
		}

		public bool ForceNeedsUpdated
		{
			get { return _forceNeedsUpdate; }
			set { _forceNeedsUpdate = value; }
		}

		public bool ForceStaging
		{
			get { return _forceStaging; }
			set { _forceStaging = value; }
		}

		protected string GetCachedFilesPath()
		{
			// Gives, for example, persistentDataPath + "/cache/" on platforms that use "/".
			string rootDir = Application.persistentDataPath;
			return rootDir + Path.DirectorySeparatorChar + "cache" + Path.DirectorySeparatorChar; 
		}

		protected void CheckAndCreatePaths()
		{
			string path = GetCachedFilesPath();
			if( !Directory.Exists(path) )
			{
				Directory.CreateDirectory(path);
			}
		}

		protected void LoadNextItem()
		{
			// An empty queue goes to CheckLoadComplete with no item, which ends the run and sends
			// the finish notifications.
			if(_feedQueue.Count > 0)
			{
				SendNotification("LoadingStart", NAME);
				FeedItemVO item =  _feedQueue[0];
				string content = null;

				// depending on the update flag we look for a locale cached file or not
				if( !NeedsUpdate || !HasInternet )
				{
					if( !ForceFallback )
					{
						content = GetCachedFile( item );
					}
				}

				if(content!=null && content!=string.Empty)
				{
					item.Content = content;
					CheckLoadComplete(item);
				}
				else
				{
					// Overwrites the cache path that GetCachedFile left in URL. LoadFallback
					// builds its own path, so on fallback failure the message still shows this
					// server URL.
					item.URL = ServerPath + GetURLItem( item );
					if( HasInternet && !ForceFallback )
					{
						AppBehavior.StartCoroutine( LoadFile(item) );
					}
					else
					{
						LoadFallback( item );
					}
				}
			}
			else
			{
				CheckLoadComplete();
			}
		}

		protected void CheckLoadComplete(FeedItemVO aItem = null)
		{
			// The item is removed by reference. Any non-null Content, even an empty string, counts
			// as success; otherwise OnFailure runs, or a warning is logged when there is no
			// failure callback.
			if(aItem != null)
			{
				_feedQueue.Remove(aItem);

				if(aItem.Content != null)
				{
					if(aItem.OnSuccess != null)
					{
						aItem.OnSuccess(aItem.ID, aItem.Type, aItem.Content);
					}
				}
				else if(aItem.OnFailure != null)
				{
					aItem.OnFailure("Failed loading content: " + aItem.URL, aItem.Type);
				}
				else
				{
					Logger.LogWarning("Failed loading content: {0}", aItem.URL);
				}
			}
			else
			{
				// Without an item, the head of the queue is dropped if there is one.
				if(_feedQueue.Count > 0)
				{
					_feedQueue.RemoveAt(0);
				}
			}
			// Cached and fallback items complete synchronously, so a run of them chains
			// LoadNextItem calls on one stack. Server items continue after their coroutine
			// resumes.
			if(_feedQueue.Count > 0)
			{
				LoadNextItem ();
			}
			else // done all!
			{
				Logger.Log( "Loading finished" );
				_isLoading = false;
				_totalFeeds = 0;
				SendNotification("LoadingFinish", NAME);

				// Progress is reported as inactive at 0 so any feed progress display can hide.
				SendNotification("LoadingProgressInfo", new LoadingProgressVO( false, LoadingProgressVO.PROGRESS_TYPE.FEED, 0 ));
			}
		}

		protected string GetCachedFile( FeedItemVO aItem )
		{
			string content = null;

			string path = GetCachedFilesPath();
			// Cached names use "_" and ".json". For example, a v2 SEGMENT with publication "P" and
			// app name "app" gives "P_app_segment.json".
			string filePath = GetURLItem( aItem, true ); //cached == true

			aItem.URL = path + filePath;

			if( File.Exists( aItem.URL ) )
			{
				Logger.Log( "GetCachedFile: {0}", aItem.URL );
				content = File.ReadAllText( path + filePath );
			}
			return content;
		}

		/// <summary>
		/// Returns false and writes nothing when there is no content. An existing file with the
		/// same name is overwritten.
		/// </summary>
		protected bool StoreCachedFile( FeedItemVO aItem )
		{
			bool success = false;
			if( aItem != null && aItem.Content != null)
			{
				string path = GetCachedFilesPath();
				string filePath = GetURLItem( aItem, true ); //cached == true
				Logger.Log( "StoreCachedFile: {0}", path + filePath );
				File.WriteAllText( path + filePath, aItem.Content );
				success = true;
			}
			else
			{
				Logger.Log( "StoreCachedFile - no content for {0}", aItem.URL );
			}
			return success;
		}

		/// <summary>
		/// Builds the path from the publication ID (the default ID in fallback mode), the
		/// lowercased app name for most v2 types, a type folder, and the item ID where allowed.
		/// SETTINGS and the mapping types start a fresh list without the publication ID. An
		/// unlisted type yields only the publication ID plus item ID. For example, PRODUCT with ID
		/// "42" online gives "P/product/details/42", and in fallback mode gives the default ID
		/// followed by "/product/details/42/index".
		/// </summary>
		protected string GetURLItem( FeedItemVO aItem, bool aCached = false, bool aFallback = false  )
		{
			List<string> arr = new List<string>();
			arr.Add( aFallback ? DEFAULT_PUBLICATION_ID : PublicationID );

			string appName = RalleriaApplicationFacade.APP_SEGMENT_NAME.ToLower();

			string apiFolder = "app";
			string jsonFile;

			bool addIDInUrl = true;
			bool isRootFolderFile = false;

			switch (aItem.Type)
			{
			case FeedTypes.SEGMENT:
				if( API_VERSION == 2 ) {
					addIDInUrl = false;
					arr.Add( appName );
				}
				arr.Add("segment");
				break;
			case FeedTypes.CONFIG:
				arr.Add("configurator");
				break;
			case FeedTypes.PRODUCT: // can load all or single product
				arr.Add("product");
				arr.Add("details");
				break;
			case FeedTypes.SPECIFICATIONS:
				if( API_VERSION == 2 )
					arr.Add( appName );
				arr.Add("techspecstable");
				break;
			case FeedTypes.ASSETS:
				if( API_VERSION == 2 )
					arr.Add( appName );
				arr.Add("assets");
				break;
			case FeedTypes.VIDEO:
				arr.Add("video");
				break;
			case FeedTypes.ACCESSORIES:
				if( API_VERSION == 2 )
					arr.Add( appName );
				arr.Add("accessories");
				addIDInUrl = false;
				break;
			case FeedTypes.LOCALE:
				if( API_VERSION == 2 )
					arr.Add( appName );
				arr.Add("locale");
				addIDInUrl = false;
				break;
			case FeedTypes.LICENSE:
				if( API_VERSION == 2 )
					arr.Add( appName );
				arr.Add("productselectorlicence");
				addIDInUrl = false;
				break;
			case FeedTypes.YARDBUILTS:
				if( API_VERSION == 2 )
					arr.Add( appName );
				arr.Add("yardbuilts");
				addIDInUrl = false;
				break;
			case FeedTypes.SETTINGS:
				arr = new List<string>();
				arr.Add("appsettings");
				arr.Add(appName);
				addIDInUrl = false;
				break;
			case FeedTypes.CATEGORIES:
				arr = new List<string>();
				addIDInUrl = false;
				isRootFolderFile = true;
				jsonFile = AppProxy.GetMappingFileName( "categories" );
				arr.Add(apiFolder);
				arr.Add(appName);
				arr.Add(jsonFile);
				break;
			case FeedTypes.LOGIC:
				arr = new List<string>();
				addIDInUrl = false;
				isRootFolderFile = true;
				jsonFile = AppProxy.GetMappingFileName( "logic" );
				arr.Add(apiFolder);
				arr.Add(appName);
				arr.Add(jsonFile);
				break;
			case FeedTypes.COLORMAP:
				arr = new List<string>();
				addIDInUrl = false;
				isRootFolderFile = true;
				jsonFile = AppProxy.GetMappingFileName( "colormapping" );
				arr.Add(apiFolder);
				arr.Add(appName);
				arr.Add(jsonFile);
				break;
			case FeedTypes.FILTERS:
				arr = new List<string>();
				addIDInUrl = false;
				isRootFolderFile = true;
				jsonFile = AppProxy.GetMappingFileName( "filters" );
				arr.Add(apiFolder);
				arr.Add(appName);
				arr.Add(jsonFile);
				break;
			case FeedTypes.CAMERADATA:
				arr = new List<string>();
				addIDInUrl = false;
				isRootFolderFile = true;
				jsonFile = AppProxy.GetMappingFileName( "cameradata" );
				arr.Add(apiFolder);
				arr.Add(appName);
				arr.Add(jsonFile);
				break;
			case FeedTypes.PHOTOTARGETS:
				arr = new List<string>();
				addIDInUrl = false;
				isRootFolderFile = true;
				jsonFile = AppProxy.GetMappingFileName( "phototargets" );
				arr.Add(apiFolder);
				arr.Add(appName);
				arr.Add(jsonFile);
				break;
			case FeedTypes.BIKEMAPPING:
				arr = new List<string>();
				addIDInUrl = false;
				isRootFolderFile = true;
				jsonFile = AppProxy.GetMappingFileName( "bikemapping" );
				arr.Add(apiFolder);
				arr.Add(appName);
				arr.Add(jsonFile);
				break;
			}
			
			// A null or empty ID adds nothing, so the path addresses the whole feed.
			if( addIDInUrl && aItem.ID != null && aItem.ID != string.Empty )
			{
				arr.Add(aItem.ID);
			}

			string delimiter = (aCached == true) ? "_" : "/";
			string filename = string.Empty;
			// Fallback paths are Resources.Load paths, which take no file extension. Non-root
			// files resolve to an "index" asset inside the folder.
			if( aFallback ) // fallback
			{
				if(!isRootFolderFile) filename = "/index";
			}
			else // online 
			{
				// Online, only root-folder files end in ".json". Other feeds use the bare folder
				// URL unless staging is forced, which appends "/index.json".
				if(isRootFolderFile || aCached) filename = ".json";
				if( ForceStaging && !aCached && !isRootFolderFile )
				{
					filename += "/index.json";
				}
			}
			return String.Join( delimiter, arr.ToArray() ) + filename;
		}

		/// <summary>
		/// Runs as a coroutine; the yield waits until the request finishes. Any request error goes
		/// to the bundled fallback.
		/// </summary>
		protected IEnumerator LoadFile(FeedItemVO aItem)
		{
			WWW loader = new WWW( aItem.URL );
			yield return loader;
			Logger.Log( "LoadFile: {0}", aItem.URL );
			
			if ( loader.error == null )
			{
				if ( _totalFeeds > 1 )
				{
					// The current item is still queued here. With 4 queued in total and 2 left,
					// progress is (4-2)/4*100 = 50. Single-item runs report no progress.
					int progress = (int) (((_totalFeeds - _feedQueue.Count) / _totalFeeds) * 100);
					Logger.Log( "progress: {0} - total: {1} - current: {2}", progress, _totalFeeds, _feedQueue.Count );
					SendNotification("LoadingProgressInfo", new LoadingProgressVO( true, LoadingProgressVO.PROGRESS_TYPE.FEED, progress ));
				}
				aItem.Content = loader.text;
				// Written to the cache before callbacks run, so a later offline or no-update run
				// can read it.
				StoreCachedFile( aItem );
				CheckLoadComplete( aItem );
			}
			else
			{
				LoadFallback ( aItem );
			}
		}

		protected void LoadFallback( FeedItemVO aItem )
		{
			string url = FALLBACK_RESOURCE_PATH + GetURLItem( aItem, false, true );
			Logger.Log( "LoadFallback: {0}", url );

			TextAsset loader = (TextAsset) Resources.Load( url );

			// When the resource is missing, Content is left as it was, null for a fresh item, so
			// CheckLoadComplete reports a failure.
			if(loader!=null && loader.text!=null)
			{
				aItem.Content = loader.text;
			}
			else
			{
				Logger.LogWarning("LoadFallback failed: {0}", url);
			}
			CheckLoadComplete( aItem );
		}

	}
}
