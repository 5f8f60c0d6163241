// Stand-in for PureMVC's MacroCommand: runs its sub-commands, each a new instance, in the order
// they were added, with the same notification.
using System;
using System.Collections.Generic;
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
	public class MacroCommand : Notifier, ICommand
	{
		private readonly List<Type> _SubCommands = new List<Type>();

		public MacroCommand()
		{
			InitializeMacroCommand();
		}

		protected virtual void InitializeMacroCommand()
		{
		}

		protected void AddSubCommand(Type aCommandType)
		{
			_SubCommands.Add(aCommandType);
		}

		public void Execute(INotification aNotification)
		{
			foreach (Type theType in _SubCommands)
			{
				ICommand theCommand = (ICommand)Activator.CreateInstance(theType);
				if (theCommand is Notifier theNotifier)
				{
					theNotifier.InitializeNotifier(Facade);
				}
				theCommand.Execute(aNotification);
			}
		}
	}
}
