// Stand-in for PureMVC's SimpleCommand.
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
	public class SimpleCommand : Notifier, ICommand
	{
		public virtual void Execute(INotification aNotification)
		{
		}
	}
}
