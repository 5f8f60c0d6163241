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
	}
}
