using PureMVC.Interfaces;
using PureMVC.Patterns;

namespace alsanex.ralleria.controller.commands
{
	/// <summary>
	/// Bound to "LoginStatusComplete" (body: the LoginState). The views that listen for the note
	/// (LoginViewMediator, ProfileViewMediator) do the work, so the command adds nothing.
	/// </summary>
	public class LoginStatusCompleteCommand : SimpleCommand
	{
		public LoginStatusCompleteCommand()
		{
		}

		public override void Execute(INotification aNote)
		{
			base.Execute(aNote);
		}
	}
}
