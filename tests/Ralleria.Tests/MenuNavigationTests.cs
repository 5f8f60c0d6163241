/*
 * Checks that the main menu opens with a blocker behind it and that the blocker closes it. Also
 * checks that menu items leave every loading indicator they opened closed, both when a web screen
 * is reached and when the offline app refuses a screen. Loading notifications are recorded right
 * before the menu click, and `AssertLoaderClosed` balances them per id.
 */
using System.Collections.Generic;
using System.Linq;
using PureMVC.Interfaces;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.proxies;
using UnityEngine;
using Xunit;

namespace Ralleria.Tests
{
	/// <summary>The main menu and its blocker, navigation through it, the loading indicator and the tracked pages.</summary>
	public class MenuNavigationTests
	{
		/// <summary>Each id recorded is finished as often as it was started.</summary>
		private static void AssertLoaderClosed(List<INotification> aNotes)
		{
			// Without this guard an empty recording would pass the balance check vacuously.
			Assert.NotEmpty(aNotes);
			// Groups by body, the loader id. Only the three loading names are recorded, so every
			// note that is not LoadingFinish is a start. For example, one LoadingStart, one
			// LoadingStartForced and two LoadingFinish for the same id balance at 2 and 2.
			foreach (IGrouping<object, INotification> theId in aNotes.GroupBy(n => n.Body))
			{
				Assert.True(theId.Count(n => n.Name != "LoadingFinish") == theId.Count(n => n.Name == "LoadingFinish"), "unclosed " + theId.Key);
			}
		}

		[Fact]
		public void MenuOpensOverItsBlockerAndTheBlockerClosesIt()
		{
			using (AppRun theApp = new AppRun())
			{
				theApp.WaitForHomePastWelcome();
				ApplicationStateProxy theState = theApp.Proxy<ApplicationStateProxy>(ApplicationStateProxy.NAME);

				theApp.Click("MainMenuView/OpenButton");
				Assert.Equal(MenuState.Open, theState.MenuState);
				Assert.Contains("UI/BlockerView", theApp.Tree);

				theApp.Click("BlockerView/CloseButton");
				Assert.Equal(MenuState.Close, theState.MenuState);
				Assert.DoesNotContain("UI/BlockerView", theApp.Tree);
			}
		}

		[Fact]
		public void MenuItemOfAWebScreenReachesItClosesTheLoaderAndTracksThePage()
		{
			using (AppRun theApp = new AppRun(true))
			{
				theApp.WaitForHomePastWelcome();
				theApp.Click("MainMenuView/OpenButton");
				// Recording starts after the menu is open, so only loading caused by the item
				// click is counted.
				List<INotification> theLoader = theApp.Record("LoadingStart", "LoadingStartForced", "LoadingFinish");
				theApp.Click("MainMenuView/Dealer");

				theApp.RunUntil(() => theApp.State.Is(ApplicationState.FindDealers), "the dealer screen");
				// The state changes before the loader's finish arrives, so another second passes
				// before the balance is checked.
				theApp.Run(1f);
				AssertLoaderClosed(theLoader);
				// ^1 is the last screen tracked, the one just reached.
				Assert.Equal("FindDealers", Camera.main.GetComponent<GoogleAnalyticsV3>().Screens[^1]);
			}
		}

		[Fact]
		public void ScreenThatNeedsTheInternetStaysShutOfflineWithAMessage()
		{
			using (AppRun theApp = new AppRun())
			{
				theApp.WaitForHomePastWelcome();
				theApp.Click("MainMenuView/OpenButton");
				List<INotification> theLoader = theApp.Record("LoadingStart", "LoadingStartForced", "LoadingFinish");
				theApp.Click("MainMenuView/Login");

				theApp.RunUntil(() => theApp.Tree.Contains("MessageBoxView"), "the no-internet box");
				// The refused screen leaves the app on Home behind the no-internet box.
				Assert.True(theApp.State.Is(ApplicationState.Home), theApp.State.ToString());
				AssertLoaderClosed(theLoader);
			}
		}
	}
}
