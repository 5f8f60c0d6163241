using System.Linq;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using UnityEngine;
using Xunit;

namespace Ralleria.Tests
{
	/// <summary>
	/// Choosing a bike: the range buttons, the range overview and its filters, the bike selection
	/// with its model load, the specs, the gallery, and the catalogue checks of the first start.
	/// </summary>
	public class BikeChoiceTests
	{
		private const string Items = "RangeOverviewView/BikesCarousel/MaskedListContainer/ItemList/";

		/// <summary>Starts offline, answers the welcome box and opens the range selection.</summary>
		private static AppRun StartAtRangeSelect()
		{
			AppRun theApp = new AppRun();
			theApp.WaitForHomePastWelcome();
			theApp.Click("MainView/ConfigureBikeBtn");
			theApp.RunUntil(() => theApp.State.Is(ApplicationState.RangeSelect), "range select");
			return theApp;
		}

		/// <summary>Waits until the bike selection shows a loaded model and returns its code.</summary>
		private static string LoadedModel(AppRun theApp, string aPrevious = null)
		{
			ConfiguratorProxy theConfig = theApp.Proxy<ConfiguratorProxy>(ConfiguratorProxy.NAME);
			theApp.RunUntil(() => theApp.State.Is(ApplicationState.BikeSelect) && theConfig.CurrentModelData != null
				&& theConfig.CurrentModelData.Code != aPrevious, "a model loaded in bike select");
			theApp.Run(1f);
			return theConfig.CurrentModelData.Code;
		}

		[Fact]
		public void RangeButtonLoadsTheFirstModelOfItsRange()
		{
			using (AppRun theApp = StartAtRangeSelect())
			{
				// XT7, the third range, has no model in the feed.
				theApp.Click("RangeSelectView/BikeButtons_2");
				Assert.Contains("Caption text=\"This bike is not available in your country.\"", theApp.Tree);
				theApp.Click(AppRun.OkButton);
				Assert.True(theApp.State.Is(ApplicationState.RangeSelect));

				// MT6 and MT9 of the first range are both on sale: the first of the segment is shown.
				theApp.Click("RangeSelectView/BikeButtons_0");
				Assert.Equal("MT6", LoadedModel(theApp));
				Assert.Contains("BikeSelectView/DescriptionLabel/TitleLabel text=\"MT-6 overview\"", theApp.Tree);
			}
		}

		[Fact]
		public void SwipingTheBikeSelectShowsTheNextBikeAndBack()
		{
			using (AppRun theApp = StartAtRangeSelect())
			{
				theApp.Click("RangeSelectView/BikeButtons_0");
				Assert.Equal("MT6", LoadedModel(theApp));

				theApp.Swipe(1);
				Assert.Equal("MT9", LoadedModel(theApp, "MT6"));
				Assert.Contains("BikeSelectView/DescriptionLabel/TitleLabel text=\"MT-9 overview\"", theApp.Tree);

				theApp.Swipe(-1);
				Assert.Equal("MT6", LoadedModel(theApp, "MT9"));
			}
		}

		[Fact]
		public void LicenceAndEngineFiltersFadeAndSortTheRangeOverview()
		{
			using (AppRun theApp = StartAtRangeSelect())
			{
				theApp.Click("RangeSelectView/BikeButtons_0");
				LoadedModel(theApp);
				theApp.Click("BikeSelectView/overview");
				theApp.RunUntil(() => theApp.Tree.Contains(Items), "the range overview");
				// The feeds list licences A, A2 and A1, no AM.
				Assert.DoesNotContain("LicenceButtonGroup/RadioButton_3", theApp.Tree);

				// A1 (licence button 1) is MT1's alone: MT-6 and MT-9 fade and get the info button.
				theApp.Click("LicenceButtonGroup/RadioButton_1/InputButton");
				string theTree = theApp.Tree;
				Assert.Contains(Items + "ItemTemplate(Clone)[0]/iButton", theTree);
				Assert.Contains(Items + "ItemTemplate(Clone)[1]/iButton", theTree);
				Assert.DoesNotContain(Items + "ItemTemplate(Clone)[2]/iButton", theTree);

				// Triple (engine button 2) moves MT9, the second card, to the first slot.
				theApp.Click("EngineButtonGroup/RadioButton_2/InputButton");
				string[] theLines = theApp.Tree.Split('\n');
				float[] theX = Enumerable.Range(0, 3).Select(i => float.Parse(theLines.Single(l => l.Contains(Items + "ItemTemplate(Clone)[" + i + "] pos=("))
					.Split("pos=(")[1].Split(',')[0], System.Globalization.CultureInfo.InvariantCulture)).ToArray();
				Assert.True(theX[1] < theX[0] && theX[0] < theX[2], string.Join(", ", theX));
			}
		}

		[Fact]
		public void BikeSelectLoadsTheModelPickedInTheOverviewWithItsPremiereLogo()
		{
			using (AppRun theApp = StartAtRangeSelect())
			{
				theApp.Click("RangeSelectView/BikeButtons_0");
				Assert.Equal("MT6", LoadedModel(theApp));
				Assert.DoesNotContain("BikeSelectView/WorldPremiereLogo", theApp.Tree);

				theApp.Click("BikeSelectView/overview");
				theApp.Click(Items + "ItemTemplate(Clone)[1]/ItemGroup/InputButton");
				Assert.Equal("MT9", LoadedModel(theApp, "MT6"));
				Assert.Contains("BikeSelectView/WorldPremiereLogo", theApp.Tree);
				Assert.Equal("MT9", theApp.Proxy<ModelLoaderProxy>(ModelLoaderProxy.NAME).CurrentBike.name);
			}
		}

		[Fact]
		public void SpecsButtonLoadsAndShowsTheSpecsOfTheShownBike()
		{
			using (AppRun theApp = StartAtRangeSelect())
			{
				theApp.Click("RangeSelectView/BikeButtons_1");
				Assert.Equal("MT1", LoadedModel(theApp));

				theApp.Click("DescriptionLabel/Separator/ViewSpecsButton");
				theApp.RunUntil(() => theApp.Tree.Contains("SpecItemTemplate"), "the specs table");
				string theTree = theApp.Tree;
				Assert.Contains("SpecsView/Title text=\"MT-1 specs\"", theTree);
				// MT1's feed: three engine rows and two chassis rows.
				Assert.Equal(5, theTree.Split('\n').Count(l => l.Contains("/LeftSideLabel text=")));
				Assert.Contains("LeftSideLabel text=\"Displacement\"", theTree);
				Assert.Contains("RightSideLabel text=\"125 cc\"", theTree);

				// The first chapter opens expanded; the second starts closed and toggles.
				const string theSecond = "ChapterContent/ChapterTemplate(Clone)/";
				Assert.Contains(theSecond + "ExpandButton [button]", theTree);
				Assert.DoesNotContain(theSecond + "CollapseButton", theTree);
				theApp.Click(theSecond + "ExpandButton");
				Assert.Contains(theSecond + "CollapseButton [button]", theApp.Tree);
				Assert.DoesNotContain(theSecond + "ExpandButton", theApp.Tree);
			}
		}

		[Fact]
		public void GalleryButtonOpensTheImpressionsPageWithTheBikesImagesAndGoesBackToTheBike()
		{
			// Web pages open only online.
			using (AppRun theApp = new AppRun(true))
			{
				theApp.WaitForHomePastWelcome();
				theApp.Click("MainView/ConfigureBikeBtn");
				theApp.Click("RangeSelectView/BikeButtons_0");
				Assert.Equal("MT6", LoadedModel(theApp));
				theApp.Click("DescriptionLabel/Separator/GalleryButton");
				theApp.RunUntil(() => theApp.Tree.Contains(AppRun.Script + "window.uniwebview.dataService.openPage(\"impressions\");"), "the gallery page");

				theApp.Command("page uniwebview://requestdata?type=localized&view=impressions");
				theApp.Command("page uniwebview://requestdata?type=impressions");
				theApp.RunUntil(() => Host.Execute("scripts").Contains("endData(\"impressions\")"), "the gallery's data");
				string theScripts = Host.Execute("scripts");
				Assert.Contains("^VIEW_IMPRESSIONS_HEADER^:^MT-6 gallery^", theScripts);
				Assert.Contains("^images^:[{^url^:^gallery/MT6_1.jpg^},{^url^:^gallery/MT6_2.jpg^}]", theScripts);
				Assert.Contains("^video^:[{^id^:^vid-mt6^}]", theScripts);

				theApp.Command("page uniwebview://bikeselectview");
				Assert.True(theApp.State.Is(ApplicationState.BikeSelect));
				Assert.DoesNotContain(AppRun.WebPage, theApp.Tree);
				Assert.Contains("BikeSelectView/DescriptionLabel/TitleLabel text=\"MT-6 overview\"", theApp.Tree);
			}
		}

		[Fact]
		public void FirstStartDropsTheModelWithoutBikeMappingAndWelcomesOnce()
		{
			using (AppRun theFirst = new AppRun())
			{
				theFirst.WaitForHome();
				// MT3 is in the segment feed but not in the bike mapping.
				Assert.Null(theFirst.Proxy<ProductDataProxy>(ProductDataProxy.NAME).GetModelByCode("MT3"));
				Assert.Contains("WelcomeMessageBoxView/BackPanel/TopSection/Caption text=\"Register to save your bikes online.\"", theFirst.Tree);

				string theDataRoot = theFirst.Stop();
				using (AppRun theSecond = new AppRun(false, theDataRoot))
				{
					theSecond.WaitForHome();
					theSecond.Run(1f);
					Assert.DoesNotContain("WelcomeMessageBoxView", theSecond.Tree);
				}
			}
		}
	}
}
