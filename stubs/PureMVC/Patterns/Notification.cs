// Stand-in for PureMVC's Notification.
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
	public class Notification : INotification
	{
		public Notification(string aName, object aBody = null, string aType = null)
		{
			Name = aName;
			Body = aBody;
			Type = aType;
		}

		public string Name { get; private set; }
		public object Body { get; set; }
		public string Type { get; set; }
	}
}
