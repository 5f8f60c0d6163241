/*
 * Drives the app's login and profile views end to end, then checks the resulting state, the UI
 * tree and the stored login data. StartAtLogin and SignIn are shared helpers that the transfer
 * tests also call. StartAtLogin brings a server-backed run to the login view. SignIn fills the
 * form and waits for the success popup but leaves it open, so every caller clicks OK next. Each
 * test owns its AppRun in a using block, so each run is disposed when its test ends.
 */
using System.IO;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using Xunit;

namespace Ralleria.Tests
{
	/// <summary>Sign in, sign out and the profile view, driven through the login and profile views.</summary>
	public class SignInTests
	{
		private const string OkButton = AppRun.OkButton;
		private const string YesButton = AppRun.YesButton;
		private const string Caption = AppRun.Caption;

		/// <summary>Home with the welcome box answered, then the login view from the main menu.</summary>
		internal static AppRun StartAtLogin(params string[] aServerArgs)
		{
			// True runs the app against the server, as the online start test relies on. Null fills
			// the data-root slot, where a restarted run passes a saved root instead. aServerArgs
			// is passed through unchanged.
			AppRun theApp = new AppRun(true, null, aServerArgs);
			theApp.WaitForHomePastWelcome();
			theApp.Click("MainMenuView/Login");
			// The menu click is followed by a wait on the state, so callers can type into the form
			// as soon as this returns.
			theApp.RunUntil(() => theApp.State.Is(ApplicationState.Login), "the login view");
			return theApp;
		}

		/// <summary>
		/// Returns with the success popup still shown; callers click OK and then wait for the next
		/// view.
		/// </summary>
		internal static void SignIn(AppRun aApp, string aEmail, string aPassword)
		{
			aApp.Type("LogInView/UserNameEditBox", aEmail);
			aApp.Type("LogInView/PasswordEditBox", aPassword);
			aApp.Click("LogInView/SignInButton");
			aApp.RunUntil(() => aApp.Tree.Contains(Caption + "\"You are logged in.\""), "the login message");
		}

		[Fact]
		public void ConsumerSignsInAndReachesTheProfile()
		{
			using (AppRun theApp = StartAtLogin())
			{
				SignIn(theApp, "rider@example.com", "Rider123!");
				theApp.Click(OkButton);

				theApp.RunUntil(() => theApp.State.Is(ApplicationState.Profile), "the profile after OK");
				Assert.True(WebApiProxy.isLoggedIn(false));
				Assert.Contains("MainMenuView/Login/Label text=\"My profile\"", theApp.Tree);
				// LoginData is a JSON string in which the flag is the string "True", so the check
				// matches text rather than a boolean.
				Assert.Contains("\"loggedIn\":\"True\"", theApp.Proxy<UserProfileProxy>(UserProfileProxy.NAME).UserSettings.LoginData);
			}
		}

		[Fact]
		public void DealerSignInSwitchesTheHomeAndGarageViews()
		{
			using (AppRun theApp = StartAtLogin())
			{
				SignIn(theApp, "dealer@example.com", "Dealer123!");
				theApp.Click(OkButton);
				theApp.RunUntil(() => theApp.Tree.Contains("ProfileView/usernameLabel text=\"Hilltop Motors\""), "the dealer's profile");

				theApp.Click("ProfileView/back");
				// On a dealer's home the track-ride button becomes the transfer-code entry, which
				// the transfer tests click.
				Assert.Contains("MainView/TrackRideBtn/Label text=\"Transfer code\"", theApp.Tree);
				theApp.Click("MainView/MyGarageBtn");
				theApp.RunUntil(() => theApp.Tree.Contains("DealerGarageView/Title text=\"HILLTOP MOTORS\""), "the dealer garage");
			}
		}

		[Fact]
		public void SignInMistakesKeepTheUserOnTheForm()
		{
			using (AppRun theApp = StartAtLogin())
			{
				// Each step fixes one field and checks that only the matching warning shows. The
				// steps cover no e-mail, then an address without an @, then a cleared password,
				// where the e-mail warning is gone.
				theApp.Type("LogInView/PasswordEditBox", "Rider123!");
				theApp.Click("LogInView/SignInButton");
				Assert.Contains("LogInView/EmailAddressWarning text=\"Enter your e-mail.\"", theApp.Tree);

				theApp.Type("LogInView/UserNameEditBox", "rider.example.com");
				theApp.Click("LogInView/SignInButton");
				Assert.Contains("LogInView/EmailAddressWarning text=\"This e-mail is not valid.\"", theApp.Tree);

				theApp.Type("LogInView/UserNameEditBox", "rider@example.com");
				theApp.Type("LogInView/PasswordEditBox", "");
				theApp.Click("LogInView/SignInButton");
				Assert.Contains("LogInView/PasswordWarning text=\"Enter your password.\"", theApp.Tree);
				Assert.DoesNotContain("LogInView/EmailAddressWarning", theApp.Tree);

				theApp.Type("LogInView/PasswordEditBox", "Wrong123!");
				theApp.Click("LogInView/SignInButton");
				// The client checks pass here, so the wrong password reaches the server. Its
				// answer comes back as a popup that has to be awaited, and after OK the form stays
				// up with nobody signed in.
				theApp.RunUntil(() => theApp.Tree.Contains(Caption + "\"Wrong e-mail or password.\""), "the wrong-password message");
				theApp.Click(OkButton);
				Assert.True(theApp.State.Is(ApplicationState.Login));
				Assert.False(WebApiProxy.isLoggedIn(false));
			}
		}

		[Fact]
		public void SignInOnTheWayToTheGarageSyncsItFirst()
		{
			using (AppRun theApp = new AppRun(true))
			{
				theApp.WaitForHomePastWelcome();
				// What BikeOverviewMediator sends when a signed-out user asks to contact the dealer.
				AppStateVO theLogin = new AppStateVO(ApplicationState.Login);
				theLogin.NextState = new AppStateVO(ApplicationState.MyGarage);
				// A Login state with NextState set is the route a signed-out garage request takes.
				// After sign-in the app goes on to MyGarage rather than to the profile.
				theApp.Facade.SendNotification("ReqApplicationStateChange", theLogin);
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.Login), "the login view");

				SignIn(theApp, "rider@example.com", "Rider123!");
				theApp.Click(OkButton);

				// The rider's synced garage holds no bikes, so the garage answers with a prompt,
				// and Yes leads on to range selection.
				theApp.RunUntil(() => theApp.Tree.Contains(Caption + "\"No bikes yet. Configure one now?\""), "the empty-garage prompt");
				theApp.Click(YesButton);
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.RangeSelect), "range select");
			}
		}

		[Fact]
		public void ProfileShowsTheSignedInAccount()
		{
			using (AppRun theApp = StartAtLogin())
			{
				SignIn(theApp, "rider@example.com", "Rider123!");
				theApp.Click(OkButton);
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.Profile), "the profile");
				theApp.Click("ProfileView/back");

				// With a user signed in, the menu's login entry opens the profile, which shows
				// that account's name, e-mail and location.
				theApp.Click("MainMenuView/Login");
				theApp.RunUntil(() => theApp.Tree.Contains("ProfileView/usernameLabel text=\"Rita Rider\""), "the profile's name");
				Assert.Contains("ProfileView/emailLabel text=\"rider@example.com\"", theApp.Tree);
				Assert.Contains("ProfileView/locationLabel text=\"Utrecht\"", theApp.Tree);
				Assert.DoesNotContain("ChangePasswordView", theApp.Tree);
			}
		}

		[Fact]
		public void SignOutClearsTheGarageSlotsAndTheLoginData()
		{
			using (AppRun theApp = StartAtLogin())
			{
				SignIn(theApp, "dealer@example.com", "Dealer123!");
				theApp.Click(OkButton);
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.Profile), "the profile");
				theApp.Click("ProfileView/back");
				theApp.Click("MainView/MyGarageBtn");
				// Files only: the test thread keeps off the proxy's slot cache, which the delete's worker thread updates.
				string theConfigs = Path.Combine(theApp.DataPath, "configs");
				// Slot 1's file is awaited so that the garage holds two bikes before one is
				// deleted.
				theApp.RunUntil(() => File.Exists(Path.Combine(theConfigs, "config_1", "bike.json")), "the synced garage");
				// Deleting the bike in slot 0 leaves a garage with a gap: the other bike in slot 1.
				if (File.ReadAllText(Path.Combine(theConfigs, "config_0", "bike.json")).Contains("transferredFrom"))
				{
					theApp.Click("DealerGarageView/CustomersConfigsButton");
					theApp.Click("CustomersConfigItemTemplate(Clone)/InputButton");
				}
				else
				{
					theApp.Click("DealerConfigItemTemplate(Clone)/InputButton");
				}
				theApp.Click("BikeOverviewView/DeleteButton");
				theApp.Click(YesButton);
				theApp.RunUntil(() => !File.Exists(Path.Combine(theConfigs, "config_0", "bike.json")), "the deleted bike");

				theApp.Click("MainMenuView/Login");
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.Profile), "the profile");
				theApp.Click("ProfileView/logout");
				theApp.Click(YesButton);

				theApp.RunUntil(() => theApp.State.Is(ApplicationState.Home), "home after sign out");
				Assert.False(WebApiProxy.isLoggedIn(false));
				Assert.Null(theApp.Proxy<UserProfileProxy>(UserProfileProxy.NAME).UserSettings.LoginData);
				// No bike.json is left in any slot directory, so sign-out clears every slot, the
				// gap at slot 0 included.
				Assert.Empty(Directory.GetFiles(theConfigs, "bike.json", SearchOption.AllDirectories));
				Assert.Contains("MainMenuView/Login/Label text=\"Log in\"", theApp.Tree);
			}
		}
	}
}
