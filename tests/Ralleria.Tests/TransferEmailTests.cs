/*
 * Drives a signed-in dealer through transfer codes and configuration e-mails, then checks the
 * results against records fetched from the test server. StartAsDealer reuses the sign-in helpers
 * and ends on Home, and OpenOverview then opens a bike from one garage list. Records reads the
 * server's JSON log of issued transfers and sent mails. CodeFromAnotherAccount talks to the server
 * directly, as a second account's device would. Both helpers block on .Result, so each call
 * completes before the test goes on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Nodes;
using alsanex.ralleria.model.enums;
using Xunit;

namespace Ralleria.Tests
{
	/// <summary>Transfer codes and configuration e-mails, driven through the garage, overview, configurator and popups.</summary>
	public class TransferEmailTests
	{
		private const string OkButton = AppRun.OkButton;
		private const string Caption = AppRun.Caption;

		/// <summary>The dealer signed in, back on Home.</summary>
		private static AppRun StartAsDealer()
		{
			AppRun theApp = SignInTests.StartAtLogin();
			SignInTests.SignIn(theApp, "dealer@example.com", "Dealer123!");
			theApp.Click(OkButton);
			theApp.RunUntil(() => theApp.State.Is(ApplicationState.Profile), "the profile");
			theApp.Click("ProfileView/back");
			return theApp;
		}

		/// <summary>From Home: the dealer garage, one of its lists, its only bike's overview.</summary>
		private static void OpenOverview(AppRun aApp, string aList, string aItem)
		{
			aApp.Click("MainView/MyGarageBtn");
			// The dealer item appearing means the garage has synced, so the list and item clicks
			// below find their targets.
			aApp.RunUntil(() => aApp.Tree.Contains("DealerConfigItemTemplate(Clone)/InputButton"), "the synced dealer garage");
			aApp.Click("DealerGarageView/" + aList);
			// aItem is a list-item template path, and its InputButton opens the bike's overview.
			aApp.Click(aItem + "/InputButton");
			aApp.RunUntil(() => aApp.State.Is(ApplicationState.BikeOverview), "the bike's overview");
		}

		private static JsonNode Records(AppRun aApp)
		{
			using (HttpClient theClient = new HttpClient())
			{
				// The tests index into the transfers and configurationMails arrays of this body,
				// taking [0] as the first record.
				return JsonNode.Parse(theClient.GetStringAsync(aApp.ServerUrl + "/stand-in/records").Result);
			}
		}

		/// <summary>A transfer code issued by the server to another account, as that account's device would ask for it.</summary>
		private static string CodeFromAnotherAccount(AppRun aApp, string aEmail, string aPassword, int aConfigId)
		{
			using (HttpClient theClient = new HttpClient())
			{
				// The password grant yields a bearer token. The token is set on the client before
				// the transfer request, so the request is made as that account.
				FormUrlEncodedContent theForm = new FormUrlEncodedContent(new Dictionary<string, string> { { "grant_type", "password" }, { "username", aEmail }, { "password", aPassword } });
				string theTokens = theClient.PostAsync(aApp.ServerUrl + "/token", theForm).Result.Content.ReadAsStringAsync().Result;
				theClient.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", (string)JsonNode.Parse(theTokens)["access_token"]);
				return (string)JsonNode.Parse(theClient.GetStringAsync(aApp.ServerUrl + "/api/Transfer/" + aConfigId).Result)["data"]["transferCode"];
			}
		}

		[Fact]
		public void GenerateTransferCodeShowsTheIssuedCodeAndExpiry()
		{
			using (AppRun theApp = StartAsDealer())
			{
				OpenOverview(theApp, "DealerConfigsButton", "DealerConfigItemTemplate(Clone)");
				theApp.Click("BikeOverviewView/GenerateTransferCodeButton");
				theApp.Click("GenerateTransferCodeView/GenerateTransferCodeButton");
				theApp.RunUntil(() => theApp.Tree.Contains("TransferCodeLayer/TransferCodeSubTitle"), "the code");

				// The first recorded transfer is the one this generate click issued, for bike 900.
				JsonNode theIssued = Records(theApp)["transfers"][0];
				Assert.Equal(900, (int)theIssued["configurationId"]);
				Assert.Contains("TransferCodeContainer/TransferCode text=\"" + (string)theIssued["code"] + "\"", theApp.Tree);
				// The expiry is formatted with the full date-and-time pattern in the test's
				// current culture. The app's label must use the same culture for the check to
				// match.
				string theExpiry = DateTime.Parse((string)theIssued["expirationDate"]).ToString("F");
				Assert.Contains("TransferCodeLayer/TransferCodeValidity text=\"" + theExpiry + "\"", theApp.Tree);
			}
		}

		[Fact]
		public void EnterTransferCodePutsTheBikeInTheDealersGarage()
		{
			using (AppRun theApp = StartAsDealer())
			{
				// Tom Temper's bike 901, handed over by the code his own device got.
				string theCode = CodeFromAnotherAccount(theApp, "temp@example.com", "Temp123!", 901);
				theApp.Click("MainView/TrackRideBtn");

				// A made-up code is rejected with a popup first. The real code is then typed in
				// lower case and is still accepted.
				theApp.Type("EnterTransferCodeView/TransferCode", "WRONG1");
				theApp.Click("EnterTransferCodeView/TransferButton");
				theApp.RunUntil(() => theApp.Tree.Contains(Caption + "\"This code is not valid.\""), "the wrong-code message");
				theApp.Click(OkButton);

				theApp.Type("EnterTransferCodeView/TransferCode", theCode.ToLowerInvariant());
				theApp.Click("EnterTransferCodeView/TransferButton");
				theApp.RunUntil(() => theApp.Tree.Contains(Caption + "\"The bike is in your garage.\""), "the success message");
				theApp.Click(OkButton);

				theApp.RunUntil(() => theApp.Tree.Contains("DealerGarageView/Title"), "the dealer garage");
				// transfers[1] is the redemption, since the code fetched above is transfers[0].
				// Its newId is the id the bike gets in the dealer's garage.
				int theNewId = (int)Records(theApp)["transfers"][1]["newId"];
				string theConfigs = Path.Combine(theApp.DataPath, "configs");
				// A third slot file means the received bike has synced next to the two bikes
				// already there.
				theApp.RunUntil(() => File.Exists(Path.Combine(theConfigs, "config_2", "bike.json")), "the synced garage of three bikes");
				theApp.Click("DealerGarageView/CustomersConfigsButton");
				Assert.Contains("CustomersConfigItemTemplate(Clone)[1]", theApp.Tree);
				JsonNode theBike = null;
				// Each slot's bike.json is scanned for the new id, and a later match replaces an
				// earlier one. If none matches, theBike stays null and the last line throws.
				foreach (string theFile in Directory.GetFiles(theConfigs, "bike.json", SearchOption.AllDirectories))
				{
					JsonNode theConfig = JsonNode.Parse(File.ReadAllText(theFile));
					theBike = (int)theConfig["id"] == theNewId ? theConfig : theBike;
				}
				Assert.Equal("temp@example.com", (string)theBike["transferredFrom"]["username"]);
			}
		}

		[Fact]
		public void DealerEmailsAConfigurationAfterTheFieldChecks()
		{
			using (AppRun theApp = StartAsDealer())
			{
				OpenOverview(theApp, "DealerConfigsButton", "DealerConfigItemTemplate(Clone)");
				theApp.Click("BikeOverviewView/EditButton");
				// Editing this bike first shows a brand-new notice, which is dismissed with OK
				// before the contact button is reached.
				theApp.RunUntil(() => theApp.Tree.Contains(Caption + "\"This bike is brand new.\""), "the configurator's premiere box");
				theApp.Click(OkButton);
				theApp.Click("ContactDealerButton/InputButton");

				// The first send has a last name, a malformed e-mail, no first name and unticked
				// terms. So three errors show, and the last-name error does not.
				theApp.Type("EmailConfigurationView/LastNameBox/LastName", "New");
				theApp.Type("EmailConfigurationView/EmailAddressBox/EmailAddress", "nina.example.com");
				theApp.Click("EmailConfigurationView/SendButton");
				Assert.Contains("EmailConfigurationView/FirstNameError text=\"This field is required.\"", theApp.Tree);
				Assert.Contains("EmailConfigurationView/EmailAddressError text=\"This e-mail is not valid.\"", theApp.Tree);
				Assert.Contains("EmailConfigurationView/TermsAndConditionsError text=\"Please accept the terms.\"", theApp.Tree);
				Assert.DoesNotContain("EmailConfigurationView/LastNameError", theApp.Tree);

				theApp.Type("EmailConfigurationView/FirstNameBox/FirstName", "Nina");
				theApp.Type("EmailConfigurationView/EmailAddressBox/EmailAddress", "nina@example.com");
				theApp.Click("EmailConfigurationView/TermsAndConditionsCheckbox");
				theApp.Click("EmailConfigurationView/SendButton");
				// The success caption names the recipient, the model and a new account.
				theApp.RunUntil(() => theApp.Tree.Contains("EmailConfigurationSuccessView/Caption text=\"Nina New got the MT-9 and a new account.\""), "the success popup");

				JsonNode theMail = Records(theApp)["configurationMails"][0];
				Assert.Equal("nina@example.com", (string)theMail["to"]);
				Assert.Equal(900, (int)theMail["configurationId"]);
				// The selected locale goes with the request (it was dropped).
				Assert.Equal("en-GB", (string)theMail["locale"]);
			}
		}

		[Fact]
		public void DealerSendsACustomersConfigurationBack()
		{
			using (AppRun theApp = StartAsDealer())
			{
				OpenOverview(theApp, "CustomersConfigsButton", "CustomersConfigItemTemplate(Clone)");
				theApp.Click("BikeOverviewView/EditButton");
				// For a customer's configuration the contact button sends it back to that
				// customer. Clicking it sends at once, with no form.
				theApp.RunUntil(() => theApp.Tree.Contains("ContactDealerButton/InputButton/Label text=\"Send back to RITA RIDER\""), "the send-back button");
				theApp.Click("ContactDealerButton/InputButton");

				theApp.RunUntil(() => theApp.Tree.Contains(Caption + "\"Configuration sent.\""), "the sent message");
				JsonNode theMail = Records(theApp)["configurationMails"][0];
				Assert.Equal("rider@example.com", (string)theMail["to"]);
				Assert.Equal(902, (int)theMail["configurationId"]);
			}
		}
	}
}
