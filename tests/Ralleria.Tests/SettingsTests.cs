/*
 * Changes settings through the settings box and checks the effects on open views and audio, and in
 * settings.json, which is read fresh from disk on each check. The country test and the audio and
 * notifications test both restart a second app on the first one's data, to show the choices
 * persist. The audio test also edits settings.json while the app runs, then checks that a later
 * save keeps the field it did not touch. The reset test marks a tutorial as shown before resetting
 * all of them.
 */
using System.Collections.Generic;
using System.IO;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.view.components;
using PureMVC.Interfaces;
using Xunit;
using UnityEngine;

namespace Ralleria.Tests
{
	/// <summary>The settings screen: country and language, audio, notifications, tutorials reset, kept in settings.json.</summary>
	public class SettingsTests
	{
		private const string Box = "SettingsView/SettingsBox/";
		/// <summary>
		/// The audio toggle sits under the reset-tutorials button in the view tree, so its path
		/// goes through it.
		/// </summary>
		private const string AudioToggle = Box + "ResetTutorialsButton/AudioToggleButton";

		private static void OpenSettings(AppRun aApp)
		{
			aApp.Click("MainMenuView/OpenButton");
			aApp.Click("MainMenuView/Settings");
		}

		private static string Settings(AppRun aApp)
		{
			return File.ReadAllText(Path.Combine(aApp.DataPath, "settings.json"));
		}

		/// <summary>
		/// Music counts as playing when the tree dump shows the Music source with a playing
		/// attribute.
		/// </summary>
		private static bool MusicPlays(AppRun aApp)
		{
			return aApp.Tree.Contains("UI/AudioContainer/Music playing=\"");
		}

		[Fact]
		public void CountryPickedInSettingsRelabelsTheOpenViewsAndStaysAfterARestart()
		{
			using (AppRun theApp = new AppRun(true))
			{
				theApp.WaitForHomePastWelcome();
				OpenSettings(theApp);
				theApp.Click(Box + "CountriesList/ExpandButton");
				// The second country in the list; the assertions that follow show it switches to
				// the German texts.
				theApp.Click("ItemList/ItemTemplate(Clone)[1]");

				theApp.RunUntil(() => theApp.Tree.Contains("MainView/ConfigureBikeBtn/Label text=\"DE Configure a bike\""), "the German texts on Home");
				Assert.Contains("MainMenuView/Settings/Label text=\"DE Settings\"", theApp.Tree);
				// The German choice is stored as publication 131.
				Assert.Contains("\"publicationID\":\"131\"", Settings(theApp));

				// The restarted app reads the saved publication and shows the German labels
				// without any further choice.
				using (AppRun theSecond = new AppRun(true, theApp.Stop()))
				{
					theSecond.WaitForHome();
					Assert.Contains("MainView/ConfigureBikeBtn/Label text=\"DE Configure a bike\"", theSecond.Tree);
				}
			}
		}

		[Fact]
		public void AudioAndNotificationsSwitchedOffStayOffAfterARestart()
		{
			using (AppRun theApp = new AppRun())
			{
				theApp.WaitForHomePastWelcome();
				Assert.True(MusicPlays(theApp));
				OpenSettings(theApp);
				theApp.Click(AudioToggle + "/InputAreaButton");
				theApp.Click(Box + "NotificationsToggleButton/InputAreaButton");

				Assert.False(MusicPlays(theApp));
				Assert.Contains("\"audioOn\":false", Settings(theApp));
				Assert.Contains("\"receiveNotifications\":false", Settings(theApp));
				string theFile = Path.Combine(theApp.DataPath, "settings.json");
				// Sets units to 1 directly on disk; the final assertion checks that saving audio
				// later keeps this field rather than overwriting it.
				File.WriteAllText(theFile, Settings(theApp).Replace("\"units\":0", "\"units\":1"));

				using (AppRun theSecond = new AppRun(false, theApp.Stop()))
				{
					theSecond.WaitForHome();
					Assert.False(MusicPlays(theSecond));
					OpenSettings(theSecond);
					// State 1 is what both toggles show after being switched off in the first run.
					Assert.Equal(1u, GameObject.Find("UI/" + AudioToggle).GetComponent<ToggleButtonBehavior>().State);
					Assert.Equal(1u, GameObject.Find("UI/" + Box + "NotificationsToggleButton").GetComponent<ToggleButtonBehavior>().State);

					List<INotification> theSounds = theSecond.Record("PlaySound");
					theSecond.Click(AudioToggle + "/InputAreaButton");
					Assert.True(MusicPlays(theSecond));
					// Turning audio back on sends a PlaySound notification for MUSIC.
					Assert.Contains(theSounds, n => ((alsanex.ralleria.model.param.SoundPlayParams)n.Body).sndName == "MUSIC");
					Assert.Contains("\"audioOn\":true", Settings(theSecond));
					Assert.Contains("\"units\":1", Settings(theSecond));
				}
			}
		}

		[Fact]
		public void ResetTutorialsClearsTheShownOnesAndTellsTheUser()
		{
			using (AppRun theApp = new AppRun())
			{
				theApp.WaitForHomePastWelcome();
				UserProfileProxy theProfile = theApp.Proxy<UserProfileProxy>(UserProfileProxy.NAME);
				// Marks one tutorial as shown and saves, so settings.json holds a shown entry for
				// the reset to clear.
				theProfile.UserSettings.TutorialsShown["TUTORIAL_GARAGE"] = true;
				theProfile.SaveSettings();
				OpenSettings(theApp);

				theApp.Click(Box + "ResetTutorialsButton");

				Assert.Contains(AppRun.Caption + "\"Show all tutorials again?\"", theApp.Tree);
				Assert.DoesNotContain("\"shown\":true", Settings(theApp));
				// The reset also sends a "Tutorials"/"reset" event to analytics.
				Assert.Contains(Camera.main.GetComponent<GoogleAnalyticsV3>().Events, e => e.Category == "Tutorials" && e.Action == "reset");
			}
		}
	}
}
