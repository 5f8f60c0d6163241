using System.Collections.Generic;
using System.Net.Http;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using UnityEngine;
using Xunit;

namespace Ralleria.Tests
{
	/// <summary>
	/// The account jobs after sign in: the temporary password and first-login welcome, the token
	/// refresh, the terms link, the web pages (register, forgot password, edit profile) and the in-store
	/// credentials popup.
	/// </summary>
	public class AccountTests
	{
		/// <summary>
		/// Short names for the message box paths in AppRun, used in the tree assertions below.
		/// </summary>
		private const string OkButton = AppRun.OkButton;
		private const string Caption = AppRun.Caption;

		[Fact]
		public void TemporaryAccountChangesItsPasswordAndIsShownItsNewestDealerBike()
		{
			using (AppRun theApp = SignInTests.StartAtLogin())
			{
				// The dealer's transfer is made on the server before signing in; the id it returns
				// is the configuration the bike overview must show at the end.
				int theNewest = DealerSendsBike(theApp.ServerUrl, 902, "temp@example.com");
				SignInTests.SignIn(theApp, "temp@example.com", "Temp123!");
				theApp.Click(OkButton);
				// RunUntil throws a TimeoutException with the whole UI tree if the popup is not up
				// within its default 30 s.
				theApp.RunUntil(() => theApp.Tree.Contains("ChangePasswordView/Title"), "the change-password popup");

				theApp.Type("ChangePasswordView/PasswordBox/Password", "Ride456!");
				// The repeated password differs by one character, so the first submit has to stop
				// at the mismatch error; the box is then retyped to match.
				theApp.Type("ChangePasswordView/RepeatedPasswordBox/RepeatedPassword", "Ride457!");
				theApp.Click("ChangePasswordView/SubmitButton");
				Assert.Contains("ChangePasswordView/RepeatedPasswordError text=\"The passwords differ.\"", theApp.Tree);
				theApp.Type("ChangePasswordView/RepeatedPasswordBox/RepeatedPassword", "Ride456!");
				theApp.Click("ChangePasswordView/SubmitButton");
				theApp.RunUntil(() => theApp.Tree.Contains(Caption + "\"Password changed.\""), "the success message");
				// The server's records must show the account as no longer temporary once the
				// change succeeds.
				Assert.Contains("\"email\":\"temp@example.com\",\"isTemporary\":false", Records(theApp.ServerUrl));

				theApp.Click(OkButton);
				theApp.RunUntil(() => theApp.Tree.Contains("FirstLoginWelcomeView/Title text=\"Welcome Tom Temper\""), "the welcome popup");
				Assert.Contains("FirstLoginWelcomeView/Caption text=\"Your MT-6 is in your garage.\"", theApp.Tree);
				theApp.Click("FirstLoginWelcomeView/ShowBikeButton");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.BikeOverview), "the bike's overview");
				ConfiguratorProxy theConfigurator = theApp.Proxy<ConfiguratorProxy>(ConfiguratorProxy.NAME);
				Assert.Equal(theNewest, theConfigurator.CurrentConfig.Id);
			}
		}

		[Fact]
		public void TermsAndConditionsButtonOpensTheServersLinkForThePublication()
		{
			using (AppRun theApp = SignInTests.StartAtLogin())
			{
				SignInTests.SignIn(theApp, "temp@example.com", "Temp123!");
				theApp.Click(OkButton);
				theApp.RunUntil(() => theApp.Tree.Contains("ChangePasswordView/Title"), "the change-password popup");

				theApp.Click("ChangePasswordView/TermsAndConditionsButton");
				// The button's effect is checked through the URLs the host was asked to open, not
				// through the UI tree.
				theApp.RunUntil(() => Host.OpenedUrls.Contains(theApp.ServerUrl + "/terms/114"), "the terms opened");
			}
		}

		[Fact]
		public void ExpiredAccessTokenIsRefreshedWhenTheProfileOpens()
		{
			// The extra arguments shorten the server's token lifetime to three seconds; the 3.5 s
			// sleep below relies on this so that the token has expired by the time the profile is
			// opened again.
			using (AppRun theApp = SignInTests.StartAtLogin("--TOKEN_LIFETIME", "3"))
			{
				SignInTests.SignIn(theApp, "rider@example.com", "Rider123!");
				theApp.Click(OkButton);
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.Profile), "the profile");
				theApp.Click("ProfileView/back");
				string theOldToken = WebApiProxy.Instance.GetAccessToken();

				// Real time has to pass here; running frames does not advance the server's clock.
				Thread.Sleep(3500);
				theApp.Click("MainMenuView/Login");

				theApp.RunUntil(() => theApp.State.Is(ApplicationState.Profile), "the profile");
				// A refreshed token differs from the old one, the proxy still counts as logged in,
				// and the stored login data carries the new token.
				Assert.NotEqual(theOldToken, WebApiProxy.Instance.GetAccessToken());
				Assert.True(WebApiProxy.isLoggedIn(false));
				Assert.Contains(WebApiProxy.Instance.GetAccessToken(), theApp.Proxy<UserProfileProxy>(UserProfileProxy.NAME).UserSettings.LoginData);
			}
		}

		[Fact]
		public void RegisterForgotPasswordAndEditProfileOpenTheirWebPages()
		{
			using (AppRun theApp = SignInTests.StartAtLogin())
			{
				theApp.Click("LogInView/RegisterButton");
				Assert.True(theApp.State.Is(ApplicationState.Register));
				// The register page is the app's bundled web page; the tree lists each script run
				// on it, so the page opened is checked through its openPage call.
				Assert.Contains(AppRun.WebPage + "\"file:///android_asset/app/index.html\"", theApp.Tree);
				Assert.Contains(AppRun.Script + "window.uniwebview.dataService.openPage(\"register\");", theApp.Tree);

				theApp.Click("MainMenuView/Login");
				theApp.Click("LogInView/ForgotPasswordButton");
				Assert.True(theApp.State.Is(ApplicationState.ForgotPassword));
				Assert.Contains(AppRun.Script + "window.uniwebview.dataService.openPage(\"forgotPassword\");", theApp.Tree);

				theApp.Click("MainMenuView/Login");
				SignInTests.SignIn(theApp, "rider@example.com", "Rider123!");
				theApp.Click(OkButton);
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.Profile), "the profile");
				theApp.Click("ProfileView/EditButton");
				Assert.True(theApp.State.Is(ApplicationState.EditProfile));
				Assert.Contains(AppRun.Script + "window.uniwebview.dataService.openPage(\"editProfile\");", theApp.Tree);
				string theLoginData = theApp.Proxy<UserProfileProxy>(UserProfileProxy.NAME).UserSettings.LoginData;
				// The edit profile link embeds the current access token, so it is rebuilt from the
				// token the proxy holds now.
				Assert.Contains("\"simpleprofileurl\":\"" + theApp.ServerUrl + "/en-GB/simpleprofile?token=" + WebApiProxy.Instance.GetAccessToken() + "\"", theLoginData);
				Assert.Contains("\"registrationurl\":\"" + theApp.ServerUrl + "/en-GB/simpleregistration\"", theLoginData);
			}
		}

		[Fact]
		public void CredentialsPopupLetsOnlyTheSignedInPasswordThrough()
		{
			using (AppRun theApp = SignInTests.StartAtLogin())
			{
				SignInTests.SignIn(theApp, "dealer@example.com", "Dealer123!");
				theApp.Click(OkButton);
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.Profile), "the profile");
				// Nothing in the app sends this note; the popup is started the way the code would.
				theApp.Facade.SendNotification("ShowCredentialsPopup", new AppStateVO(ApplicationState.Settings));

				theApp.Type("CredentialsView/EmailAddress", "dealer@example.com");
				// A wrong password comes first; its error box must be closed with OK before the
				// e-mail still in the field is reused with the right password.
				theApp.Type("CredentialsView/Password", "Dealer124!");
				theApp.Click("CredentialsView/OKButton");
				Assert.Contains(Caption + "\"Wrong e-mail or password.\"", theApp.Tree);
				theApp.Click(OkButton);

				theApp.Type("CredentialsView/Password", "Dealer123!");
				theApp.Click("CredentialsView/OKButton");
				// The right password leads on to the state carried by the note that opened the
				// popup.
				Assert.True(theApp.State.Is(ApplicationState.Settings));
			}
		}

		/// <summary>The dealer e-mails one of its bikes to a user (the server's record of it); the copy's id.</summary>
		internal static int DealerSendsBike(string aServerUrl, int aConfigId, string aTo)
		{
			using (HttpClient theClient = new HttpClient())
			{
				// Uses the password grant as the dealer account to get a bearer token for the
				// transfer call.
				FormUrlEncodedContent theForm = new FormUrlEncodedContent(new Dictionary<string, string>
				{
					{ "grant_type", "password" }, { "username", "dealer@example.com" }, { "password", "Dealer123!" },
				});
				string theToken = (string)JsonNode.Parse(theClient.PostAsync(aServerUrl + "/token", theForm).Result.Content.ReadAsStringAsync().Result)["access_token"];
				theClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + theToken);
				string theBody = "{\"bikeConfigurationId\":" + aConfigId + ",\"user\":{\"username\":\"" + aTo + "\",\"firstName\":\"Tom\",\"lastName\":\"Temper\"}}";
				// EnsureSuccessStatusCode throws when the transfer is refused, so a failed setup
				// ends the test here.
				theClient.PutAsync(aServerUrl + "/api/Transfer", new StringContent(theBody, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
				// The first entry in the records' configurationMails is taken as this transfer's
				// copy, and its newId is returned.
				return (int)JsonNode.Parse(Records(aServerUrl))["configurationMails"][0]["newId"];
			}
		}

		private static string Records(string aServerUrl)
		{
			using (HttpClient theClient = new HttpClient())
			{
				// Returns the raw JSON text, so a caller can either search it as a substring or
				// parse it.
				return theClient.GetStringAsync(aServerUrl + "/stand-in/records").Result;
			}
		}
	}
}

