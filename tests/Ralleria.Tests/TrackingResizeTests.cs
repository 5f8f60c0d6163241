/*
 * Checks what the Google Analytics component on the main camera recorded on a first start. Also
 * checks that a screen-size command rescales the home background.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Ralleria.Tests
{
	/// <summary>Tracking through TrackerUtil to the tracker, and a screen resize reaching the views.</summary>
	public class TrackingResizeTests
	{
		[Fact]
		public void FirstStartTracksTheLanguageSetAndPagesByTheirNames()
		{
			using (AppRun theApp = new AppRun())
			{
				theApp.WaitForHomePastWelcome();
				theApp.Click("MainMenuView/OpenButton");
				theApp.Click("MainMenuView/Settings");

				GoogleAnalyticsV3 theTracker = Camera.main.GetComponent<GoogleAnalyticsV3>();
				Assert.True(theTracker.SessionStarted);
				Assert.Contains(theTracker.Events, e => e.Category == "Language" && e.Action == "set" && e.Label == "114");
				// Only the last two screens are compared, so any screens tracked earlier don't
				// matter.
				Assert.Equal(new[] { "Home", "Settings" }, theTracker.Screens.Skip(theTracker.Screens.Count - 2));
			}
		}

		[Fact]
		public void ResizedScreenRescalesTheHomeBackground()
		{
			using (AppRun theApp = new AppRun())
			{
				theApp.WaitForHome();
				Transform theBackground = GameObject.Find("UI/MainView/Background").transform;
				Assert.Equal(1.2f, theBackground.localScale.x, 3);

				// The command resizes the screen to 768 by 1024. The background scale is checked
				// to three decimals before and after.
				theApp.Command("screen 768 1024");

				Assert.Equal(1.778f, theBackground.localScale.x, 3);
			}
		}
	}
}
