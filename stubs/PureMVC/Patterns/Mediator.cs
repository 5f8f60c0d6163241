// Stand-in for PureMVC's Mediator.
using System.Collections.Generic;
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
	public class Mediator : Notifier, IMediator
	{
		public const string NAME = "Mediator";

		/// <summary>
		/// Takes no view component, unlike PureMVC's Mediator(name, viewComponent).
		/// </summary>
		public Mediator(string aMediatorName)
		{
			MediatorName = aMediatorName ?? NAME;
		}

		public string MediatorName { get; private set; }

		public virtual IEnumerable<string> ListNotificationInterests
		{
			get { return new string[0]; }
		}

		public virtual void HandleNotification(INotification aNotification)
		{
		}

		public virtual void OnRegister()
		{
		}
	}
}
