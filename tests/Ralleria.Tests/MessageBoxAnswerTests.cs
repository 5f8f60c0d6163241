/*
 * Answers the empty-garage prompt both ways on an online app. No moves to range select. Yes, on
 * the prompt raised again from the menu's garage item, moves to the login screen.
 */
using alsanex.ralleria.model.enums;
using Xunit;

namespace Ralleria.Tests
{
	public class MessageBoxAnswerTests
	{
		[Fact]
		public void AnswersOfTheEmptyGaragePromptReachTheirBranches()
		{
			using (AppRun theApp = new AppRun(true))
			{
				theApp.WaitForHomePastWelcome();

				theApp.Click("MainView/MyGarageBtn");
				Assert.Contains("Caption text=\"Your garage is empty. Configure a bike?\"", theApp.Tree);
				theApp.Click(AppRun.NoButton);
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.RangeSelect), "range select after Skip");

				theApp.Click("MainMenuView/Garage");
				theApp.Click(AppRun.YesButton);
				theApp.RunUntil(() => theApp.State.Is(ApplicationState.Login), "log in after Log in");
			}
		}
	}
}
