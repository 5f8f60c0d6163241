// Stand-in for PureMVC's Notifier: a proxy, mediator or command reaches its core through Facade,
// which is set when the core registers (or runs) it.
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
	public class Notifier
	{
		protected IFacade Facade { get; private set; }

		internal void InitializeNotifier(IFacade aFacade)
		{
			Facade = aFacade;
		}

		public virtual void SendNotification(string aNotificationName, object aBody = null, string aType = null)
		{
			Facade.SendNotification(aNotificationName, aBody, aType);
		}
	}
}
