/*
 * Starts the app offline, online, and offline again over a saved data root. Each test checks what
 * that start loads and which connectivity flag it keeps.
 */
using System.IO;
using System.Linq;
using alsanex.ralleria.model.proxies;
using Xunit;

namespace Ralleria.Tests
{
	public class StartTests
	{
		[Fact]
		public void OfflineStartReachesHomeWithTheSegmentsModels()
		{
			using (AppRun theApp = new AppRun())
			{
				theApp.WaitForHome();

				ProductDataProxy theData = theApp.Proxy<ProductDataProxy>(ProductDataProxy.NAME);
				// The model codes are sorted before the comparison, so the check does not depend
				// on feed order.
				Assert.Equal(new[] { "MT1", "MT6", "MT9" }, theData.CurrentSegment.Models.Select(m => m.Code).OrderBy(c => c));
				Assert.Contains("UI/MainView/ConfigureBikeBtn/Label text=\"Configure a bike\"", theApp.Tree);
			}
		}

		[Fact]
		public void OnlineStartLoadsTheFeedsFromTheServer()
		{
			using (AppRun theApp = new AppRun(true))
			{
				theApp.WaitForHome();

				CachingLoaderProxy theLoader = theApp.Proxy<CachingLoaderProxy>(CachingLoaderProxy.NAME);
				Assert.StartsWith(theApp.ServerUrl + "/api/", theLoader.ServerPath);
				Assert.True(theLoader.HasInternet);
				Assert.Equal(3, theApp.Proxy<ProductDataProxy>(ProductDataProxy.NAME).CurrentSegment.Models.Count);
			}
		}

		[Fact]
		public void OfflineStartDoesNotKeepTheSavedSessionsInternetFlag()
		{
			string theDataRoot;
			using (AppRun theFirst = new AppRun())
			{
				theFirst.WaitForHome();
				string theSettings = Path.Combine(theFirst.DataPath, "settings.json");
				// Rewrites the saved settings so that loginData holds a JSON string claiming
				// internet access. The Replace changes nothing unless the file has loginData null
				// in exactly this compact form.
				File.WriteAllText(theSettings, File.ReadAllText(theSettings).Replace("\"loginData\":null", "\"loginData\":\"{\\\"internetAvailable\\\":\\\"True\\\"}\""));
				// Stop returns the data root, which the second run reuses while offline.
				theDataRoot = theFirst.Stop();

				using (AppRun theSecond = new AppRun(false, theDataRoot))
				{
					theSecond.WaitForHome();
					theSecond.RunUntil(() => !theSecond.Proxy<CachingLoaderProxy>(CachingLoaderProxy.NAME).HasInternet, "the offline path");
					// The serialized proxy state must carry the flag as False, not the saved True.
					Assert.Contains("\"internetAvailable\":\"False\"", WebApiProxy.Instance.serialize());
				}
			}
		}
	}
}
