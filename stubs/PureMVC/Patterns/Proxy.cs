// Stand-in for PureMVC's Proxy.
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
	public class Proxy : Notifier, IProxy
	{
		public const string NAME = "Proxy";

		public Proxy(string aProxyName, object aData = null)
		{
			ProxyName = aProxyName ?? NAME;
			Data = aData;
		}

		public string ProxyName { get; private set; }
		public object Data { get; set; }

		public virtual void OnRegister()
		{
		}
	}
}
