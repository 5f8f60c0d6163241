/*
 * Runs four startup commands in order (controller, model, view, then application start), each
 * receiving the same notification.
 */
using PureMVC.Patterns;

namespace alsanex.ralleria.controller.commands
{
	public class StartUpCommand : MacroCommand
	{
		public StartUpCommand() : base()
		{

		}
	    protected override void InitializeMacroCommand()
		{
			AddSubCommand( typeof( PrepareControllerCommand ) );
			AddSubCommand( typeof( PrepareModelCommand ) );
			AddSubCommand( typeof( PrepareViewCommand ) );
			AddSubCommand( typeof( StartApplicationCommand ) );
		}
	}
}
