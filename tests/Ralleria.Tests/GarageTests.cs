using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json.Nodes;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using Xunit;

namespace Ralleria.Tests
{
	/// <summary>The garage jobs: save, sync, open, rename, favourite, delete.</summary>
	public class GarageTests
	{
		private const string OK = "MessageBoxView/BackPanel/TopSection/ButtonArea/OKButton";
		private const string YES = "MessageBoxView/BackPanel/TopSection/ButtonArea/YesButton";
		private const string NO = "MessageBoxView/BackPanel/TopSection/ButtonArea/NoButton";
		private const string DEALER_ITEM = "DealerGarageView/DealerList/DealerConfigList/DealerConfigItemTemplate(Clone)";

		/// <summary>Starts online with aBikes MT-9 builds already in slots 0.., past the welcome box.</summary>
		private static AppRun Start(int aBikes = 0)
		{
			string theRoot = Path.Combine(Path.GetTempPath(), "ralleria-test-" + Guid.NewGuid().ToString("N"));
			for (int i = 0; i < aBikes; i++)
			{
				Seed(Path.Combine(theRoot, "persistent"), i);
			}
			AppRun theApp = new AppRun(true, theRoot);
			theApp.WaitForHome();
			theApp.RunUntil(() => theApp.Tree.Contains("WelcomeMessageBoxView"), "the welcome box");
			theApp.Click("WelcomeMessageBoxView/BackPanel/TopSection/ButtonArea/NoButton");
			return theApp;
		}

		private static void Seed(string aDataPath, int aSlot)
		{
			string theFolder = Path.Combine(aDataPath, "configs", "config_" + aSlot);
			Directory.CreateDirectory(theFolder);
			File.WriteAllText(Path.Combine(theFolder, "bike.json"), "{\"id\":0,\"segment\":\"MT\",\"modelName\":\"\",\"model\":\"MT9\",\"year\":2021,\"color\":\"grey\",\"items\":[]}");
		}

		private static void SignIn(AppRun aApp, string aEmail, string aPassword)
		{
			aApp.Click("MainMenuView/Login");
			aApp.Type("LogInView/UserNameEditBox", aEmail);
			aApp.Type("LogInView/PasswordEditBox", aPassword);
			aApp.Click("LogInView/SignInButton");
			aApp.RunUntil(() => aApp.Tree.Contains("Caption text=\"You are logged in.\""), "signed in");
			aApp.Click(OK);
		}

		private static JsonObject Slot(AppRun aApp, int aSlot)
		{
			string theFile = Path.Combine(aApp.DataPath, "configs", "config_" + aSlot, "bike.json");
			return File.Exists(theFile) ? JsonNode.Parse(File.ReadAllText(theFile)).AsObject() : null;
		}

		private static JsonObject[] ServerBikes(AppRun aApp, string aOwner)
		{
			using (HttpClient theClient = new HttpClient())
			{
				JsonNode theRecords = JsonNode.Parse(theClient.GetStringAsync(aApp.ServerUrl + "/stand-in/records").Result);
				return theRecords["configurations"].AsArray().Select(x => x.AsObject()).Where(x => (string)x["owner"] == aOwner).ToArray();
			}
		}

		[Fact]
		public void SavingFromTheConfiguratorSignedInFillsTheSlotAndTheServerRecord()
		{
			using (AppRun theApp = Start())
			{
				SignIn(theApp, "rider@example.com", "Rider123!");
				theApp.Click("MainMenuView/Bike");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.RangeSelect), "range select");
				theApp.Click("RangeSelectView/BikeButtons_0");
				theApp.Click("BikeSelectView/ConfigureButton");
				theApp.RunUntil(() => theApp.Tree.Contains(OK), "the premiere box");
				theApp.Click(OK);
				theApp.Click("SaveToGarageButton/InputButton");

				theApp.RunUntil(() => theApp.State.Is(ApplicationState.MyGarage) && ServerBikes(theApp, "rider@example.com").Length == 1, "the garage after the save");
				JsonObject theRecord = ServerBikes(theApp, "rider@example.com")[0];
				Assert.Equal("MT9", (string)theRecord["model"]);
				Assert.Equal((int)theRecord["id"], (int)Slot(theApp, 0)["id"]);
			}
		}

		[Fact]
		public void OpeningTheGarageAsADealerListsTheServersBikesByType()
		{
			using (AppRun theApp = Start())
			{
				SignIn(theApp, "dealer@example.com", "Dealer123!");
				theApp.Click("MainMenuView/Garage");
				theApp.RunUntil(() => theApp.Tree.Contains(DEALER_ITEM + "/ModelName text=\"MT-9\""), "the dealer's own bike");
				theApp.Click("DealerGarageView/CustomersConfigsButton");

				Assert.Contains("CustomerName text=\"Rita Rider\"", theApp.Tree);
				Assert.Equal(new[] { 900, 902 }, new[] { (int)Slot(theApp, 0)["id"], (int)Slot(theApp, 1)["id"] }.OrderBy(x => x));
			}
		}

		[Fact]
		public void SigningInUploadsTheLocalBikeAndKeepsItsServerIdInItsSlot()
		{
			using (AppRun theApp = Start(1))
			{
				SignIn(theApp, "rider@example.com", "Rider123!");
				theApp.Click("MainMenuView/Garage");

				theApp.RunUntil(() => theApp.State.Is(ApplicationState.MyGarage) && ServerBikes(theApp, "rider@example.com").Length == 1 && (int)Slot(theApp, 0)["id"] > 0, "the uploaded bike's id in its slot");
				Assert.Equal((int)ServerBikes(theApp, "rider@example.com")[0]["id"], (int)Slot(theApp, 0)["id"]);
				Assert.Null(Slot(theApp, 1));
			}
		}

		[Fact]
		public void ABikeTappedInTheGarageOpensInTheOverview()
		{
			using (AppRun theApp = Start(2))
			{
				theApp.Click("MainView/MyGarageBtn");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.MyGarage), "the garage");
				theApp.Click("GarageView/BikeButtons_1");

				theApp.RunUntil(() => theApp.State.Is(ApplicationState.BikeOverview), "the overview");
				theApp.Run(1);
				Assert.Equal(1, theApp.Proxy<ConfiguratorProxy>(ConfiguratorProxy.NAME).CurrentConfig.index);
				Assert.Contains("BikeOverviewView/Logo/Background/Name input=\"", theApp.Tree);
			}
		}

		[Fact]
		public void RenamingKeepsTheNameOnDiskAndOnTheServerAndAnUnchangedNameSendsNothing()
		{
			using (AppRun theApp = Start(1))
			{
				SignIn(theApp, "rider@example.com", "Rider123!");
				theApp.Click("MainMenuView/Garage");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.MyGarage) && (int)Slot(theApp, 0)["id"] > 0, "the synced garage");

				theApp.Type("GarageView/Logos/Logo_0/NameEdit/InputField", "Weekend");
				theApp.RunUntil(() => (string)ServerBikes(theApp, "rider@example.com")[0]["modelName"] == "WEEKEND", "the renamed server record");
				Assert.Equal("WEEKEND", (string)Slot(theApp, 0)["modelName"]);
				Assert.Single(ServerBikes(theApp, "rider@example.com"));

				// The same name again, in the garage and in the overview: no server save.
				string theDate = (string)ServerBikes(theApp, "rider@example.com")[0]["lastModDate"];
				theApp.Type("GarageView/Logos/Logo_0/NameEdit/InputField", "weekend");
				theApp.Click("GarageView/BikeButtons_0");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.BikeOverview), "the overview");
				theApp.Type("BikeOverviewView/Logo/Background/Name", "weekend");
				theApp.Run(1);
				Assert.Equal(theDate, (string)ServerBikes(theApp, "rider@example.com")[0]["lastModDate"]);
			}
		}

		[Fact]
		public void ADealersFavouriteIsKeptLocallyOnTheServerAndAfterTheNextSync()
		{
			using (AppRun theApp = Start())
			{
				SignIn(theApp, "dealer@example.com", "Dealer123!");
				theApp.Click("MainMenuView/Garage");
				theApp.RunUntil(() => theApp.Tree.Contains(DEALER_ITEM + "/FavoriteInputButton"), "the dealer's list");
				theApp.Click(DEALER_ITEM + "/FavoriteInputButton");
				theApp.Click("DealerGarageView/UpdateFavouritesButton");

				theApp.RunUntil(() => (bool)ServerBikes(theApp, "dealer@example.com").Single(x => (int)x["id"] == 900)["isFavourite"], "the favourite on the server");
				Assert.True((bool)Slot(theApp, 1)["isFavourite"]);
				theApp.Click("MainMenuView/Home");
				theApp.Click("MainMenuView/Garage");
				theApp.RunUntil(() => theApp.Tree.Contains(DEALER_ITEM + "/ActiveFavouriteIcon"), "the favourite after the sync");
			}
		}

		[Fact]
		public void DeletingABikeRemovesItsSlotAndItsServerRecord()
		{
			using (AppRun theApp = Start(1))
			{
				SignIn(theApp, "rider@example.com", "Rider123!");
				theApp.Click("MainMenuView/Garage");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.MyGarage) && (int)Slot(theApp, 0)["id"] > 0, "the synced garage");
				theApp.Click("GarageView/BikeButtons_0");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.BikeOverview), "the overview");
				theApp.Click("BikeOverviewView/DeleteButton");
				theApp.Click(YES);

				theApp.RunUntil(() => theApp.State.Is(ApplicationState.MyGarage) && Slot(theApp, 0) == null, "the garage without the bike");
				Assert.Empty(ServerBikes(theApp, "rider@example.com"));
			}
		}

		[Fact]
		public void TheMoreConfigurationsPopupListsOnlyBikesPastTheEightGaragePlaces()
		{
			using (AppRun theApp = Start(9))
			{
				theApp.Click("MainView/MyGarageBtn");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.MyGarage), "the garage");
				Assert.Contains("GarageView/MoreConfigsButton/Dot/Count text=\"1\"", theApp.Tree);
				theApp.Click("GarageView/MoreConfigsButton");
				theApp.Click("UserConfigListView/ConfigList/ConfigItemTemplate(Clone)/InputButton");

				theApp.RunUntil(() => theApp.State.Is(ApplicationState.BikeOverview), "the overview");
				theApp.Run(1);
				Assert.Equal(8, theApp.Proxy<ConfiguratorProxy>(ConfiguratorProxy.NAME).CurrentConfig.index);
			}
		}

		[Fact]
		public void ANewBikeIsRefusedSignedOutPastOneAndSignedInWhenTheGarageIsFull()
		{
			using (AppRun theApp = Start(1))
			{
				theApp.Click("MainView/ConfigureBikeBtn");
				Assert.Contains("Caption text=\"Log in to save more bikes.\"", theApp.Tree);
				theApp.Click(NO);

				SignIn(theApp, "rider@example.com", "Rider123!");
				theApp.Click("MainMenuView/Garage");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.MyGarage), "the synced garage");
				for (int i = 1; i < UserProfileProxy.MAX_CONFIGS; i++)
				{
					Seed(theApp.DataPath, i);
				}
				theApp.Click("MainMenuView/Home");
				theApp.Click("MainView/ConfigureBikeBtn");
				Assert.Contains("Caption text=\"Your garage is full (512 bikes).\"", theApp.Tree);
			}
		}
	}
}
