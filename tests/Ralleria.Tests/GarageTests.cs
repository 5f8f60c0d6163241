/*
 * Drives the running app through the garage jobs and checks each result in two places: the slot
 * files `configs/config_N/bike.json` under the app's data path, and the server's configuration
 * records fetched over HTTP. `Start` gives each test a fresh root, writes any seeded bikes before
 * the app launches, and dismisses the welcome box. `SignIn`, `Slot` and `ServerBikes` are the
 * shared helpers the tests call. Syncs and uploads finish asynchronously, so each test first waits
 * with `RunUntil` on a combined condition and only then asserts. `Rename` runs the same rename
 * check for the overview's name field and for the garage's inline field.
 */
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
		private const string OK = AppRun.OkButton;
		private const string YES = AppRun.YesButton;
		private const string NO = AppRun.NoButton;
		/// <summary>
		/// Path of a cloned item in the dealer's configuration list. Tests append a child name, and
		/// sometimes its text, to it when searching the tree dump.
		/// </summary>
		private const string DEALER_ITEM = "DealerGarageView/DealerList/DealerConfigList/DealerConfigItemTemplate(Clone)";

		/// <summary>Starts online with aBikes MT-9 builds already in slots 0.., past the welcome box.</summary>
		private static AppRun Start(int aBikes = 0)
		{
			// A GUID in "N" format gives every run its own empty root, so no test sees another's
			// slot files or settings.
			string theRoot = Path.Combine(Path.GetTempPath(), "ralleria-test-" + Guid.NewGuid().ToString("N"));
			// Bikes are seeded under the root's "persistent" folder before the app is created, so
			// they are already on disk when the app first reads its garage.
			for (int i = 0; i < aBikes; i++)
			{
				Seed(Path.Combine(theRoot, "persistent"), i);
			}
			AppRun theApp = new AppRun(true, theRoot);
			theApp.WaitForHome();
			// The welcome box must be in the tree before its No button can be clicked, so the wait
			// comes first.
			theApp.RunUntil(() => theApp.Tree.Contains("WelcomeMessageBoxView"), "the welcome box");
			theApp.Click("WelcomeMessageBoxView/BackPanel/TopSection/ButtonArea/NoButton");
			return theApp;
		}

		/// <summary>
		/// Writes a minimal MT9 bike with id 0, an empty name and no parts into slot aSlot,
		/// creating its folder. The tests treat an id above 0 as the server's id after a sync.
		/// </summary>
		private static void Seed(string aDataPath, int aSlot)
		{
			string theFolder = Path.Combine(aDataPath, "configs", "config_" + aSlot);
			Directory.CreateDirectory(theFolder);
			File.WriteAllText(Path.Combine(theFolder, "bike.json"), "{\"id\":0,\"segment\":\"MT\",\"modelName\":\"\",\"model\":\"MT9\",\"year\":2021,\"color\":\"grey\",\"items\":[]}");
		}

		/// <summary>
		/// Opens the login view from the main menu and waits for its user-name field before filling
		/// it. The final OK closes the box shown once the login is done.
		/// </summary>
		private static void SignIn(AppRun aApp, string aEmail, string aPassword)
		{
			aApp.Click("MainMenuView/Login");
			aApp.RunUntil(() => aApp.Tree.Contains("LogInView/UserNameEditBox"), "the login view");
			SignInTests.SignIn(aApp, aEmail, aPassword);
			aApp.Click(OK);
		}

		/// <summary>
		/// Reads the slot file afresh on each call and returns null when it does not exist. Callers
		/// therefore use ?. and null checks to detect a deleted or not yet written slot.
		/// </summary>
		private static JsonObject Slot(AppRun aApp, int aSlot)
		{
			string theFile = Path.Combine(aApp.DataPath, "configs", "config_" + aSlot, "bike.json");
			return File.Exists(theFile) ? JsonNode.Parse(File.ReadAllText(theFile)).AsObject() : null;
		}

		/// <summary>
		/// Blocks on a GET of the server's records and keeps the configurations whose owner
		/// matches. Each call makes a new request, so calling it inside RunUntil polls the server.
		/// </summary>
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
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.Configurator), "the configurator");
				theApp.Click("SaveToGarageButton/InputButton");

				// Waiting for the garage state alone is not enough; the server record may land
				// later, so its count is part of the condition.
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.MyGarage) && ServerBikes(theApp, "rider@example.com").Length == 1, "the garage after the save");
				JsonObject theRecord = ServerBikes(theApp, "rider@example.com")[0];
				Assert.Equal("MT6", (string)theRecord["model"]);
				// Slot 0 must hold the id the server gave the record, not the local 0.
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
				// Slot order is not fixed, so both ids are sorted before comparing; the two slots
				// hold the dealer's server bikes 900 and 902.
				Assert.Equal(new[] { 900, 902 }, new[] { (int)Slot(theApp, 0)["id"], (int)Slot(theApp, 1)["id"] }.OrderBy(x => x));
			}
		}

		[Fact]
		public void SigningInUploadsTheLocalBikeAndKeepsItsServerIdInItsSlot()
		{
			using (AppRun theApp = Start(1))
			{
				// Signing in from the overview's transfer-code prompt leads back to the garage through a sync.
				theApp.Click("MainView/MyGarageBtn");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.MyGarage), "the garage");
				theApp.Click("GarageView/BikeButtons_0");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.BikeOverview), "the overview");
				theApp.Click("BikeOverviewView/GenerateTransferCodeButton");
				theApp.Click(YES);
				SignInTests.SignIn(theApp, "rider@example.com", "Rider123!");
				theApp.Click(OK);

				// (int?) with ?. yields null while the slot file is missing, and null > 0 is
				// false, so the wait keeps going instead of throwing.
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.MyGarage) && ServerBikes(theApp, "rider@example.com").Length == 1 && (int?)Slot(theApp, 0)?["id"] > 0, "the uploaded bike's id in its slot");
				Assert.Equal((int)ServerBikes(theApp, "rider@example.com")[0]["id"], (int)Slot(theApp, 0)["id"]);
				// The upload rewrote slot 0 in place; no second slot was created for the same
				// bike.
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
				// One more second lets the overview finish loading before CurrentConfig is read.
				theApp.Run(1);
				alsanex.ralleria.model.vo.ModelConfigVO theLoaded = theApp.Proxy<ConfiguratorProxy>(ConfiguratorProxy.NAME).CurrentConfig;
				// index 1 matches the tapped BikeButtons_1, the second seeded slot.
				Assert.Equal(1, theLoaded.index);
				Assert.Equal("MT9", theLoaded.ModelId);
			}
		}

		[Fact]
		public void RenamingKeepsTheNameOnDiskAndOnTheServerAndAnUnchangedNameSendsNothing()
		{
			using (AppRun theApp = Start(2))
			{
				SignIn(theApp, "rider@example.com", "Rider123!");
				theApp.Click("MainMenuView/Garage");
				// Both seeded slots must carry server ids before renaming, because Rename looks
				// its record up by that id.
				theApp.RunUntil(() => theApp.Tree.Contains("GarageView/Logos/Logo_1") && (int?)Slot(theApp, 0)?["id"] > 0 && (int?)Slot(theApp, 1)?["id"] > 0, "the synced garage");
				int theFirst = (int)Slot(theApp, 0)["id"];
				int theSecond = (int)Slot(theApp, 1)["id"];

				theApp.Click("GarageView/BikeButtons_0");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.BikeOverview), "the overview");
				Rename(theApp, "BikeOverviewView/Logo/Background/Name", "Weekend", 0, theFirst);
				theApp.Click("BikeOverviewView/close");
				theApp.RunUntil(() => theApp.Tree.Contains("GarageView/Logos/Logo_1"), "the garage");
				Rename(theApp, "GarageView/Logos/Logo_1/NameEdit/InputField", "Commute", 1, theSecond);

				// Renaming from the garage list leaves the current configuration on the first bike
				// opened in the overview.
				Assert.Equal(theFirst, theApp.Proxy<ConfiguratorProxy>(ConfiguratorProxy.NAME).CurrentConfig.Id);
				// Renames update existing records; they add none.
				Assert.Equal(2, ServerBikes(theApp, "rider@example.com").Length);
			}
		}

		/// <summary>Renames, then enters the same name again, which must not reach the server.</summary>
		private static void Rename(AppRun aApp, string aField, string aName, int aSlot, int aId)
		{
			// The lambda fetches the server records again on every call, so each check sees the
			// latest state.
			Func<JsonObject> theRecord = () => ServerBikes(aApp, "rider@example.com").Single(x => (int)x["id"] == aId);
			aApp.Type(aField, aName);
			// The server stores the name in upper case, for example "Weekend" becomes "WEEKEND".
			// The wait also requires the slot's lastModDate to equal the server's, which shows the
			// local copy took the server's write.
			aApp.RunUntil(() => (string)theRecord()["modelName"] == aName.ToUpper() && (string)Slot(aApp, aSlot)["lastModDate"] == (string)theRecord()["lastModDate"], "the renamed record and its date in the slot");
			Assert.Equal(aName.ToUpper(), (string)Slot(aApp, aSlot)["modelName"]);

			string theDate = (string)theRecord()["lastModDate"];
			// The lower-case form matches the stored upper-case name, so it counts as unchanged.
			// After a second the server date must still be the same, proving no update was sent.
			aApp.Type(aField, aName.ToLower());
			aApp.Run(1);
			Assert.Equal(theDate, (string)theRecord()["lastModDate"]);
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
				// Tapping the star only marks the item; the update button sends the favourites.
				theApp.Click("DealerGarageView/UpdateFavouritesButton");

				theApp.RunUntil(() => (bool)ServerBikes(theApp, "dealer@example.com").Single(x => (int)x["id"] == 900)["isFavourite"], "the favourite on the server");
				// The dealer's two bikes fill slots 0 and 1 in either order, so 900 is picked out
				// by id.
				Assert.True((bool)new[] { Slot(theApp, 0), Slot(theApp, 1) }.Single(x => (int)x["id"] == 900)["isFavourite"]);
				// Leaving and reopening the garage runs a sync, and the active icon shows the
				// favourite came back from it.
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
				theApp.RunUntil(() => theApp.Tree.Contains("GarageView/BikeButtons_0") && (int?)Slot(theApp, 0)?["id"] > 0, "the synced garage");
				theApp.Click("GarageView/BikeButtons_0");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.BikeOverview), "the overview");
				theApp.Click("BikeOverviewView/DeleteButton");
				theApp.Click(YES);

				// The slot file is gone once the app is back in the garage; the server record is
				// checked afterwards.
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.MyGarage) && Slot(theApp, 0) == null, "the garage without the bike");
				Assert.Empty(ServerBikes(theApp, "rider@example.com"));
			}
		}

		[Fact]
		public void TheMoreConfigurationsPopupListsOnlyBikesPastTheEightGaragePlaces()
		{
			// Nine bikes fill the eight garage places plus one, so the dot counts 1 and the popup
			// lists only the ninth.
			using (AppRun theApp = Start(9))
			{
				theApp.Click("MainView/MyGarageBtn");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.MyGarage), "the garage");
				Assert.Contains("GarageView/MoreConfigsButton/Dot/Count text=\"1\"", theApp.Tree);
				theApp.Click("GarageView/MoreConfigsButton");
				// An unnamed bike is named after its slot, as everywhere else.
				Assert.Contains("UserConfigListView/ConfigList/ConfigItemTemplate(Clone)/ConfigName text=\"My MT 9\"", theApp.Tree);
				theApp.Click("UserConfigListView/ConfigList/ConfigItemTemplate(Clone)/InputButton");

				theApp.RunUntil(() => theApp.State.Is(ApplicationState.BikeOverview), "the overview");
				theApp.Run(1);
				// The popup's single item is slot 8, the ninth slot counted from 0.
				Assert.Equal(8, theApp.Proxy<ConfiguratorProxy>(ConfiguratorProxy.NAME).CurrentConfig.index);
			}
		}

		[Fact]
		public void ANewBikeIsRefusedSignedOutPastOneAndSignedInWhenTheGarageIsFull()
		{
			using (AppRun theApp = Start(1))
			{
				// Signed out with one bike already saved, a new bike is refused with a login
				// prompt; No dismisses it.
				theApp.Click("MainView/ConfigureBikeBtn");
				Assert.Contains("Caption text=\"Log in to save more bikes.\"", theApp.Tree);
				theApp.Click(NO);

				SignIn(theApp, "rider@example.com", "Rider123!");
				theApp.Click("MainMenuView/Garage");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.MyGarage), "the synced garage");
				// Fills slots 1 to MAX_CONFIGS - 1 on disk while the app runs. With slot 0 already
				// seeded, every slot is then taken.
				for (int i = 1; i < UserProfileProxy.MAX_CONFIGS; i++)
				{
					Seed(theApp.DataPath, i);
				}
				// Going home and configuring again makes the app count the slots anew.
				theApp.Click("MainMenuView/Home");
				theApp.Click("MainView/ConfigureBikeBtn");
				Assert.Contains("Caption text=\"Your garage is full (512 bikes).\"", theApp.Tree);
			}
		}
	}
}
