/*
 * Registers two base proxies: an ApplicationProxy wrapping the MainBehaviour passed as the
 * notification body, and an ApplicationStateProxy already set to Init/Default before registration.
 * A body of another type makes the cast throw.
 */
using alsanex.ralleria.utilities.logging;
using PureMVC.Interfaces;
using PureMVC.Patterns;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.vo;
using alsanex.ralleria.model.enums;

namespace alsanex.ralleria.controller.commands
{
	public class PrepareModelCommand: SimpleCommand, ICommand
	{
		public PrepareModelCommand() 
			:	base()
		{
		}
		
		public override void Execute(INotification aNote)
		{
			base.Execute(aNote);

			MainBehaviour theApp = (MainBehaviour)aNote.Body;
			ApplicationProxy theApplicationProxy = new ApplicationProxy(theApp);
			Facade.RegisterProxy(theApplicationProxy);

			ApplicationStateProxy theAppState = new ApplicationStateProxy();
			theAppState.SetState(new AppStateVO(ApplicationState.Init, ApplicationSubState.Default));
			Facade.RegisterProxy(theAppState);

		}
	}
}
