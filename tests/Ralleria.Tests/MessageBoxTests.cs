/*
 * Covers the welcome box and the message-box queue. The welcome tests restart the app on the first
 * run's data to show the box is not repeated. The German locale case shows its Yes button leads to
 * the settings. The queue tests record notifications around the clicks and check two things: a box
 * asked for while another fades out shows after it, and each answer reaches either its callback or
 * its result notification exactly once.
 */
using System.Collections.Generic;
using alsanex.ralleria.model.enums;
using alsanex.ralleria.model.param;
using alsanex.ralleria.view.components;
using PureMVC.Interfaces;
using UnityEngine;
using Xunit;

namespace Ralleria.Tests
{
	/// <summary>The welcome box and the queue of message boxes with their answers.</summary>
	public class MessageBoxTests
	{
		/// <summary>
		/// Prefix of the message box's button area; tests append the button name.
		/// </summary>
		private const string Buttons = AppRun.MessageBoxButtons;
		private const string WelcomeYes = "WelcomeMessageBoxView/BackPanel/TopSection/ButtonArea/YesButton";

		[Fact]
		public void WelcomeBoxOfTheFirstStartLeadsToRegistrationAndDoesNotComeBack()
		{
			using (AppRun theApp = new AppRun(true))
			{
				theApp.WaitForHome();
				theApp.Click(WelcomeYes);
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.Register)
					&& theApp.Tree.Contains(AppRun.Script + "window.uniwebview.dataService.openPage(\"register\");"), "the register page");

				// Stop hands back the first run's data root, so the second app starts on the state
				// the first one saved.
				using (AppRun theSecond = new AppRun(false, theApp.Stop()))
				{
					theSecond.WaitForHome();
					// A second's wait gives the box time to appear, so its absence means
					// something.
					theSecond.Run(1f);
					Assert.DoesNotContain("WelcomeMessageBoxView", theSecond.Tree);
				}
			}
		}

		[Fact]
		public void WelcomeBoxOfAFirstStartInAnotherCountryLeadsToTheSettings()
		{
			// Host.Language is shared static state, so the finally block restores English for the
			// tests that follow.
			Host.Language = SystemLanguage.German;
			try
			{
				using (AppRun theApp = new AppRun())
				{
					theApp.WaitForHome();
					// With the German system language, the welcome box's Yes button is labelled
					// Settings.
					Assert.Contains(WelcomeYes + "/Label text=\"Settings\"", theApp.Tree);
					theApp.Click(WelcomeYes);
					theApp.RunUntil(() => theApp.State.Is(ApplicationState.Settings) && theApp.Tree.Contains("SettingsView/SettingsBox"), "the settings");
				}
			}
			finally
			{
				Host.Language = SystemLanguage.English;
			}
		}

		[Fact]
		public void BoxAskedForWhileTheLastOneClosesComesAfterItAndIsAnsweredOnce()
		{
			using (AppRun theApp = new AppRun())
			{
				theApp.WaitForHomePastWelcome();
				theApp.Click("MainView/MyGarageBtn");
				// "Log in" while offline: the no-internet box is asked for while this one fades out.
				theApp.Click(Buttons + "YesButton");
				theApp.RunUntil(() => theApp.Tree.Contains("Caption text=\"No internet connection.\""), "the no-internet box");

				// Recording starts only once the no-internet box is shown, so Single counts the
				// closes from the OK click alone.
				List<INotification> theCloses = theApp.Record("CloseMessageBox");
				theApp.Click(Buttons + "OKButton");
				Assert.Single(theCloses);
			}
		}

		[Fact]
		public void QueuedBoxesShowInTurnAndEachAnswerReachesItsCallbackOrNotification()
		{
			using (AppRun theApp = new AppRun())
			{
				theApp.WaitForHomePastWelcome();
				List<string> theAnswers = new List<string>();
				// Recording starts before the boxes are sent so that neither result notification
				// is missed.
				List<INotification> theResults = theApp.Record("SecondBoxYes", "SecondBoxNo");

				MessageBoxParams theFirst = new MessageBoxParams();
				theFirst.Body = "First";
				theFirst.ID = "first";
				theFirst.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_OK;
				// The callback receives the box ID and the result code, joined here as "id:code".
				theFirst.Callback = (id, code) => theAnswers.Add(id + ":" + code);
				MessageBoxParams theSecond = new MessageBoxParams();
				theSecond.Body = "Second";
				theSecond.Mode = MessageBoxBehavior.MESSAGE_BOX_PARAMS.BUTTONS_YES_NO;
				theSecond.ResultNotification = new Dictionary<uint, NotificationParams>();
				theSecond.ResultNotification.Add(MessageBoxBehavior.RESULT_YES, new NotificationParams("SecondBoxYes", "yes"));
				theSecond.ResultNotification.Add(MessageBoxBehavior.RESULT_NO, new NotificationParams("SecondBoxNo", "no"));
				theApp.Facade.SendNotification("ShowMessageBox", theFirst);
				theApp.Facade.SendNotification("ShowMessageBox", theSecond);
				// Half a second lets the first box appear while the second waits in the queue.
				theApp.Run(0.5f);

				Assert.Contains("Caption text=\"First\"", theApp.Tree);
				Assert.DoesNotContain("Caption text=\"Second\"", theApp.Tree);
				theApp.Click(Buttons + "OKButton");
				Assert.Equal(new[] { "first:" + MessageBoxBehavior.RESULT_OK }, theAnswers);

				theApp.RunUntil(() => theApp.Tree.Contains("Caption text=\"Second\""), "the queued box");
				theApp.Click(Buttons + "NoButton");
				// Only the No entry fired, carrying the notification name and the body set in its
				// NotificationParams.
				Assert.Equal("SecondBoxNo:no", string.Join(",", theResults.ConvertAll(n => n.Name + ":" + n.Body)));
				Assert.DoesNotContain("MessageBoxView", theApp.Tree);
			}
		}
	}
}
