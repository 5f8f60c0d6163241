using System.Collections.Generic;
using System.Linq;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Ralleria.Tests
{
	/// <summary>
	/// Comparing two bikes: the garage's compare button, the two bike lists (garage and
	/// catalogue), and the compare view with its scales, accessories and spec rows.
	/// </summary>
	public class CompareTests
	{
		private const string Rows = "CompareView/ScrollView/Content/SpecsList/";

		/// <summary>Stores a garage bike in the given slot with the local write the configurator's save uses.</summary>
		private static ModelConfigVO SaveToGarage(AppRun theApp, string aModel, int aSlot, bool aWithPart = false)
		{
			ModelVO theModel = theApp.Proxy<ProductDataProxy>(ProductDataProxy.NAME).GetModelByCode(aModel);
			ModelConfigVO theConfig = new ModelConfigVO { ModelId = theModel.Code, ModelData = theModel, ModelName = "MY " + aModel, Segment = "MT", ModelColor = theModel.DefaultModelColor };
			if (aWithPart)
			{
				theConfig.Parts.Add(theModel.Parts.First(p => !p.DefaultPart));
			}
			theApp.Proxy<UserProfileProxy>(UserProfileProxy.NAME).SaveConfiguration(theConfig, aSlot);
			return theConfig;
		}

		[Fact]
		public void GarageBikeAgainstCatalogueBikeShowsBothSpecsSideBySide()
		{
			using (AppRun theApp = new AppRun())
			{
				theApp.WaitForHome();
				// Slots 0 and 2: the list of garage bikes must not stop at the number of bikes.
				SaveToGarage(theApp, "MT6", 0);
				string thePart = SaveToGarage(theApp, "MT9", 2, true).Parts[0].Name;
				theApp.Click("MainView/MyGarageBtn");
				theApp.Click("GarageView/compare");

				// First list: the garage's MY MT6 and MY MT9, then the catalogue MT6, MT9, MT1.
				theApp.Click("BikeList/ItemTemplate(Clone)[1]/Button");
				Assert.Contains("SubTitleLabel text=\"Select the second bike\"", theApp.Tree);
				// Second list, without MY MT9: MY MT6, then the catalogue MT6.
				theApp.Click("BikeList/ItemTemplate(Clone)[1]/Button");
				theApp.RunUntil(() => theApp.Tree.Contains(Rows + "SpecsItemTemplate(Clone)"), "the spec rows");

				string theTree = theApp.Tree;
				Assert.Contains("LeftBikeLogoName/bikeName/Text text=\"MY MT9\"", theTree);
				Assert.Contains("RightBike/powerLabel text=\"55 kW\"", theTree);
				Assert.Contains("partAccessorieLeftLabel text=\"" + thePart + "\"", theTree);
				// MT9 has 9 rows, MT6 7 with the same labels: 9 rows, blank on the right where MT6 has none.
				Assert.Equal(9, theTree.Split('\n').Count(l => l.Contains("/SpecsItemTemplate(Clone)[") && l.Contains("/label text=")));
				Assert.Contains("valueLeft text=\"93 Nm\"", theTree);
				Assert.Contains("valueLeft text=\"1430 mm\"", theTree);
				Assert.Contains("SpecsItemTemplate(Clone)[5]/valueRight text=\"Steel tube\"", theTree);
				// The scales share the segment's largest engine: MT9 880 cc, MT6 690 cc.
				Assert.Contains("RightBike/engineSizeLabel/engineSlider value=" + (690f / 880f).ToString("0.###", System.Globalization.CultureInfo.InvariantCulture), theTree);
			}
		}

		[Fact]
		public void ARightBikeWithFewerSpecGroupsStillGetsTheSharedGroups()
		{
			using (AppRun theApp = new AppRun())
			{
				theApp.WaitForHome();
				ProductDataProxy theData = theApp.Proxy<ProductDataProxy>(ProductDataProxy.NAME);
				ModelVO theLeft = theData.GetModelByCode("MT1");
				theData.LoadFeedData(FeedTypes.SPECIFICATIONS, "MT1");
				theApp.RunUntil(() => theLeft.Specs != null, "MT1's specs");
				// A third group on the left only (the bundled feeds all have two).
				theLeft.Specs.Add(new ModelSpecsVO { Description = "Dimensions", Specs = new List<ModelSpecsItemVO>() });

				List<ModelConfigVO> theCatalogue = theApp.Proxy<CompareProxy>(CompareProxy.NAME).GetAllBikesList();
				theApp.Facade.SendNotification("CompareRequest", new CompareParams { LeftBike = theCatalogue.Find(b => b.ModelId == "MT1"), RightBike = theCatalogue.Find(b => b.ModelId == "MT6"), GoBackToState = ApplicationState.Home });
				theApp.Facade.SendNotification("ReqApplicationStateChange", new AppStateVO(ApplicationState.CompareBikes, ApplicationSubState.Default));
				theApp.RunUntil(() => theApp.Tree.Contains("RightBike/powerLabel text=\"55 kW\""), "the compare view");

				string theTree = theApp.Tree;
				Assert.Contains("SpecsCategoryTemplate(Clone)[1]/label text=\"Chassis\"", theTree);
				Assert.Contains("valueLeft text=\"125 cc\"", theTree);
				Assert.Contains("valueRight text=\"690 cc\"", theTree);
			}
		}

		[Fact]
		public void AFirstPickWhileTheListIsStillFillingGetsAFreshSecondList()
		{
			using (AppRun theApp = new AppRun())
			{
				theApp.WaitForHome();
				SaveToGarage(theApp, "MT6", 0);
				theApp.Click("MainView/MyGarageBtn");
				Assert.StartsWith("clicked", Host.Click("GarageView/compare"));
				// Items come one a frame: MY MT6, then the catalogue MT6, MT9, MT1; pick the first at once.
				theApp.RunUntil(() => theApp.Tree.Contains("ItemTemplate(Clone)/Button"), "the first item");
				theApp.Click("BikeList/ItemTemplate(Clone)/Button");

				string theTree = theApp.Tree;
				Assert.Contains("SubTitleLabel text=\"Select the second bike\"", theTree);
				Assert.DoesNotContain("text=\"MY MT6\"", theTree);
				Assert.Equal(3, theTree.Split('\n').Count(l => l.EndsWith("/Button [button]") && l.Contains("BikeList/ItemTemplate(Clone)")));
			}
		}

		[Fact]
		public void BackFromTheRightBikeListReturnsWhereItOpenedAfterATwoStepPickWasLeft()
		{
			using (AppRun theApp = new AppRun())
			{
				theApp.WaitForHome();
				SaveToGarage(theApp, "MT6", 0);
				theApp.Click("MainView/MyGarageBtn");
				theApp.Click("GarageView/compare");
				// A first bike picked, then back from the second list and back again from the first.
				theApp.Click("BikeList/ItemTemplate(Clone)[0]/Button");
				theApp.Click("ComparePanelSelectBike/back");
				theApp.Click("ComparePanelSelectBike/back");
				Assert.True(theApp.State.Is(ApplicationState.MyGarage));

				theApp.Click("GarageView/BikeButtons_0");
				theApp.Click("BikeOverviewView/CompareButton");
				theApp.Click("ComparePanelSelectBike/back");

				Assert.True(theApp.State.Is(ApplicationState.BikeOverview));
			}
		}
	}
}
