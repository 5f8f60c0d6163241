/*
 * Drives the dealer contact flows through the UI, then checks both the screen and the mail records
 * kept by the server at the run's ServerUrl, fetched as JSON over HTTP. StartAtContactForm signs a
 * rider in, changes the country in settings, and opens the configurator of the first range bike.
 * It sets or clears the simulated location before opening the dealer list. PickOnTheMap plays the
 * map page's side of the exchange: it sends the page's URLs through Command and answers the app's
 * request for a position. Records is read after a submit, so a test sees the first mail sent
 * during its run.
 */
using System;
using System.Globalization;
using System.Net.Http;
using System.Text.Json.Nodes;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using UnityEngine;
using Xunit;

namespace Ralleria.Tests
{
	/// <summary>
	/// Contact a dealer from the configurator, contact your dealer from a dealer's bike, and find
	/// dealers on the web view's map, each ending in the dealer mail the server records or the
	/// contact form the map leads to.
	/// </summary>
	public class DealerContactTests
	{
		private const string Rows = "DealerList/MiddleSection/ScrollList/ItemList/";
		/// <summary>
		/// The list's last row, which leads to the map and also reports the location state.
		/// </summary>
		private const string FindDealerRow = Rows + "LastItemTemplate(Clone)";
		private const string Buttons = AppRun.MessageBoxButtons;

		/// <summary>
		/// The rider signed in, with Germany (131) as country, contacts a dealer from the
		/// configurator of a fresh MT-6, at a made-up position in Utrecht or with no location.
		/// </summary>
		private static AppRun StartAtContactForm(bool aLocation)
		{
			AppRun theApp = SignInTests.StartAtLogin();
			SignInTests.SignIn(theApp, "rider@example.com", "Rider123!");
			// Dismisses the message box that follows sign-in.
			theApp.Click(Buttons + "OKButton");
			theApp.RunUntil(() => theApp.State.Is(ApplicationState.Profile), "the profile");
			theApp.Click("ProfileView/back");
			theApp.Click("MainMenuView/OpenButton");
			theApp.Click("MainMenuView/Settings");
			theApp.Click("SettingsView/SettingsBox/CountriesList/ExpandButton");
			theApp.Click("ItemList/ItemTemplate(Clone)[1]");
			theApp.Click("MainMenuView/OpenButton");
			theApp.Click("MainMenuView/Bike");
			theApp.RunUntil(() => theApp.State.Is(ApplicationState.RangeSelect), "range select");
			theApp.Click("RangeSelectView/BikeButtons_0");
			theApp.RunUntil(() => theApp.Tree.Contains("BikeSelectView/ConfigureButton"), "bike select");
			theApp.Click("BikeSelectView/ConfigureButton");
			theApp.RunUntil(() => theApp.Tree.Contains("ContactDealerButton/InputButton"), "the configurator");
			// The location is set just before the dealer list opens, because the list is built
			// from whatever location is set at that point.
			theApp.Command(aLocation ? "location 52.09 5.12" : "location off");
			theApp.Click("ContactDealerButton/InputButton");
			theApp.RunUntil(() => theApp.Tree.Contains(FindDealerRow), "the dealer list");
			return theApp;
		}

		/// <summary>What the map page does: a search for a place, whose position it gives when asked, then a tap on a dealer.</summary>
		private static void PickOnTheMap(AppRun aApp, string aVicinityId)
		{
			// Waits for both the FindDealers state and the web page, so the URLs below reach a
			// loaded page.
			aApp.RunUntil(() => aApp.State.Is(ApplicationState.FindDealers) && aApp.Tree.Contains(AppRun.WebPage), "the dealer map");
			Assert.StartsWith("page sent", aApp.Command("page uniwebview://search"));
			aApp.RunUntil(() => aApp.Tree.Contains(AppRun.Script + "getData(\"position\");"), "the position asked for");
			// Answers the getData call the app made after the search, giving the position it asked
			// for.
			aApp.Command("answer position:NL 52.09 5.12");
			aApp.RunUntil(() => aApp.Tree.Contains(AppRun.Script + "window.uniwebview.dataService.endData(\"dealers\");"), "the dealers on the map");
			// A tap on a dealer arrives as a page URL carrying its vicinity ID and leads back to
			// the configurator's form.
			aApp.Command("page uniwebview://selectDealer?dealerId=" + aVicinityId);
			aApp.RunUntil(() => aApp.State.Is(ApplicationState.Configurator), "the contact form");
			aApp.Run(1f);
		}

		private static JsonNode Records(AppRun aApp)
		{
			using (HttpClient theClient = new HttpClient())
			{
				// Result blocks until the request finishes. The caller indexes into the parsed
				// JSON, for example its dealerMails array.
				return JsonNode.Parse(theClient.GetStringAsync(aApp.ServerUrl + "/stand-in/records").Result);
			}
		}

		[Fact]
		public void ContactADealerSendsTheSavedBikeToTheDealerPickedFromTheNearestFirstList()
		{
			using (AppRun theApp = StartAtContactForm(true))
			{
				string theTree = theApp.Tree;
				string[] theDealers = { "Dom Cycles", "Hilltop Motors", "Canal Bikes", "Harbour Moto" };
				for (int i = 0; i < theDealers.Length; i++)
				{
					// Each expected name is matched without its closing quote, so anything
					// following the name on the row still passes.
					Assert.Contains(Rows + "ItemTemplate(Clone)[" + i + "]/Column_1 text=\"" + theDealers[i], theTree);
				}

				theApp.Click("DealerList/ExpandButton");
				theApp.Click(Rows + "ItemTemplate(Clone)[1]");
				// Submit stays disabled until an action is chosen and a phone number is typed.
				Assert.Contains("ContactADealerView/SubmitButton interactable=false", theApp.Tree);
				theApp.Click("ActionRadioGroup/RadioButton_0/InputButton");
				theApp.Type("CustomInfoPhoneNo", "+31 6 1234 5678");
				theApp.Click("ContactADealerView/SubmitButton");

				theApp.RunUntil(() => theApp.Tree.Contains("Title text=\"DE Thank you\""), "the thanks");
				JsonNode theMail = Records(theApp)["dealerMails"][0];
				Assert.Equal("V1001", (string)theMail["vicinityId"]);
				// The mail carries the current configuration's ID, so contacting a dealer saved
				// the bike first.
				Assert.Equal(theApp.Proxy<ConfiguratorProxy>(ConfiguratorProxy.NAME).CurrentConfig.Id, (int)theMail["configurationId"]);
				Assert.Equal("DE Please call me: +31 6 1234 5678", (string)theMail["message"]);
				// The chosen dealer is stored as the last used dealer, which the later test
				// expects back after leaving the map.
				Assert.Equal("V1001", theApp.Proxy<UserProfileProxy>(UserProfileProxy.NAME).UserSettings.LastUsedDealer.VicinityId);

				// Back in the configurator, the saved bike is still shown.
				theApp.Click(Buttons + "OKButton");
				theApp.Click("ContactADealerView/close");
				theApp.RunUntil(() => theApp.Tree.Contains("EditWheelView/EditWheel"), "the configurator");
				Assert.NotNull(GameObject.Find("MT6_frame"));
			}
		}

		[Fact]
		public void ContactYourDealerMailsTheDealerOfTheBikeWithATestRideDate()
		{
			using (AppRun theApp = SignInTests.StartAtLogin())
			{
				// Puts a dealer's bike into the rider's account on the server before sign-in, so
				// the garage has a bike with a dealer.
				AccountTests.DealerSendsBike(theApp.ServerUrl, 900, "rider@example.com");
				SignInTests.SignIn(theApp, "rider@example.com", "Rider123!");
				theApp.Click(Buttons + "OKButton");
				theApp.Click("MainMenuView/OpenButton");
				theApp.Click("MainMenuView/Garage");
				theApp.Click("GarageView/BikeButtons_0");
				theApp.Click("BikeOverviewView/ContactYourDealerButton");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.Configurator), "the contact form");
				Assert.Contains("ContactYourDealerView/DealerPhoneNumber text=\"+31 33 000 0001\"", theApp.Tree);

				theApp.Type("MessageBox/Message", "Is it in stock?");
				theApp.Click("RequestTestDriveCheckbox");
				theApp.Type("DateInput/Day/DayValue", "32");
				// An out-of-range day is shown in red and then retyped to a valid one.
				Assert.Contains("DateInput/Day/DayValue/Text text=\"32\" color=#FF0000FF", theApp.Tree);
				theApp.Type("DateInput/Day/DayValue", "12");
				theApp.Type("DateInput/Month/MonthValue", "5");
				// The current year is used for the test ride date, which the mail then gives as
				// day/month/year.
				theApp.Type("DateInput/Year/YearValue", DateTime.Now.Year.ToString());
				theApp.Click("ContactYourDealerView/SubmitButton");

				theApp.RunUntil(() => theApp.Tree.Contains("Title text=\"Thank you\""), "the thanks");
				JsonNode theMail = Records(theApp)["dealerMails"][0];
				Assert.Equal("V1001", (string)theMail["vicinityId"]);
				Assert.Equal("Is it in stock?\nTest ride on 12/5/" + DateTime.Now.Year, (string)theMail["message"]);
				theApp.Click(Buttons + "OKButton");
				// OK on the thanks box returns to the bike overview the form was opened from.
				Assert.True(theApp.State.Is(ApplicationState.BikeOverview), theApp.State.ToString());
			}
		}

		[Fact]
		public void DealerPickedOnTheMapWithoutLocationOpensTheContactFormWithIt()
		{
			using (AppRun theApp = new AppRun(true))
			{
				theApp.WaitForHomePastWelcome();
				theApp.Click("MainMenuView/OpenButton");
				theApp.Click("MainMenuView/Dealer");
				PickOnTheMap(theApp, "V1002");

				Assert.True(theApp.State.Is(ApplicationState.Configurator), theApp.State.ToString());
				string theTree = theApp.Tree;
				// The dealer picked on the map shows with its distance, while the find-dealer row
				// still reports that the app has no location.
				Assert.Contains("DealerList/SelectedLabel text=\"35.1 KM Canal Bikes\"", theTree);
				Assert.Contains(FindDealerRow + "/Label text=\"No location\"", theTree);
			}
		}

		[Fact]
		public void UnsentMailOffersHomeOrTheFormAndAMapChoiceIsPreselectedOnce()
		{
			using (AppRun theApp = StartAtContactForm(true))
			{
				// Harbour Moto has no e-mail address: the server refuses the mail.
				theApp.Click("DealerList/ExpandButton");
				// Row 3 is the dealer the server refuses mail for.
				theApp.Click(Rows + "ItemTemplate(Clone)[3]");
				theApp.Click("ActionRadioGroup/RadioButton_0/InputButton");
				theApp.Type("CustomInfoPhoneNo", "+31 6 1234 5678");
				theApp.Click("ContactADealerView/SubmitButton");
				theApp.RunUntil(() => theApp.Tree.Contains("Title text=\"DE Not sent\""), "the not-sent box");
				Assert.Contains(Buttons + "YesButton/Label text=\"DE Back to home\"", theApp.Tree);
				// No keeps the rider on the form instead of going home.
				theApp.Click(Buttons + "NoButton");
				Assert.True(theApp.State.Is(ApplicationState.Configurator), theApp.State.ToString());

				theApp.Click("DealerList/ExpandButton");
				theApp.Click(FindDealerRow);
				PickOnTheMap(theApp, "V1002");
				Assert.Contains("DealerList/SelectedLabel text=\"35.1 KM Canal Bikes\"", theApp.Tree);

				// Back from the map without a pick: the last used dealer, not the old map choice.
				theApp.Click("DealerList/ExpandButton");
				theApp.Click(FindDealerRow);
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.FindDealers), "the dealer map");
				// Sends the page's goBack URL, which leaves the map without a dealer pick.
				theApp.Command("page uniwebview://goBack");
				theApp.RunUntil(() => theApp.Tree.Contains(FindDealerRow), "the contact form");
				Assert.Contains("DealerList/SelectedLabel text=\"47.7 KM Harbour Moto\"", theApp.Tree);
			}
		}

		[Fact]
		public void UnderADecimalCommaLocaleTheMapGetsItsNumbersWithPoints()
		{
			CultureInfo thePrevious = CultureInfo.CurrentCulture;
			// The culture is switched for the whole run and restored in finally, so a failed
			// assert can't leave later tests on a decimal-comma culture.
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			try
			{
				using (AppRun theApp = new AppRun(true))
				{
					theApp.WaitForHomePastWelcome();
					theApp.Command("location 52.09 5.12");
					theApp.Click("MainMenuView/OpenButton");
					theApp.Click("MainMenuView/Dealer");
					theApp.RunUntil(() => theApp.Tree.Contains(AppRun.Script + "window.uniwebview.dataService.openPage("), "the dealer map");
					string theScripts = theApp.Command("scripts");
					Assert.Contains("setUIScale(0.6);", theScripts);
					// The coordinates must reach the page as 52.09 and not 52,09 even under the
					// German culture.
					Assert.Contains("openPage(\"findDealers/False/52.09", theScripts);
				}
			}
			finally
			{
				CultureInfo.CurrentCulture = thePrevious;
			}
		}
	}
}
