using PureMVC.Patterns;
using PureMVC.Interfaces;
using alsanex.ralleria.utilities.logging;
using alsanex.ralleria.model.proxies;
using alsanex.ralleria.model.enums;

namespace alsanex.ralleria.controller.commands
{
	/// <summary>
	/// Command that sets the MenuState model property in ApplicationStateProxy.
	/// requires aNote.Body to be cast-able to MenuState.
	/// </summary>
	public class SetMenuStateCommand : SimpleCommand
	{
		public SetMenuStateCommand()
		{
		}

		/// <summary>
		/// Returns silently if ApplicationStateProxy is not registered. A Body that is not a
		/// MenuState throws an InvalidCastException.
		/// </summary>
		public override void Execute(INotification aNote)
		{
			base.Execute(aNote);

			ApplicationStateProxy theProxy = (ApplicationStateProxy)Facade.RetrieveProxy(ApplicationStateProxy.NAME);
			if(theProxy == null) return;
			
			MenuState theState = (MenuState)aNote.Body;

			theProxy.SetMenuState(theState);
		}
	}
}
