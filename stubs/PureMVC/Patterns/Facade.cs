// Stand-in for PureMVC's multicore Facade: one core per key in m_instanceMap, holding the
// commands, proxies and mediators of that core. Notifications reach their observers
// synchronously, in the sender's thread: first the command bound to the name (a new instance
// each time), then the interested mediators in the order they were registered.
using System;
using System.Collections.Generic;
using PureMVC.Interfaces;

namespace PureMVC.Patterns
{
	public class Facade : IFacade
	{
		protected static IDictionary<string, IFacade> m_instanceMap = new Dictionary<string, IFacade>();

		private readonly string _Key;
		private readonly object _Lock = new object();
		private readonly Dictionary<string, Type> _Commands = new Dictionary<string, Type>();
		private readonly Dictionary<string, IProxy> _Proxies = new Dictionary<string, IProxy>();
		private readonly Dictionary<string, IMediator> _Mediators = new Dictionary<string, IMediator>();
		private readonly Dictionary<string, List<IMediator>> _Interests = new Dictionary<string, List<IMediator>>();

		protected Facade(string aKey)
		{
			_Key = aKey;
			// A second core made with a key already in use replaces the first in the map in this
			// stub, where PureMVC's Facade throws.
			m_instanceMap[aKey] = this;
			// Only InitializeController runs here; PureMVC's Facade also initializes its model and
			// view when it is built.
			InitializeController();
		}

		public static IFacade GetInstance(string aKey)
		{
			if (!m_instanceMap.ContainsKey(aKey))
			{
				new Facade(aKey);
			}
			return m_instanceMap[aKey];
		}

		protected virtual void InitializeController()
		{
		}

		/// <summary>Removes this core: its commands, proxies and mediators, and its key.</summary>
		public void Dispose()
		{
			lock (_Lock)
			{
				_Commands.Clear();
				_Proxies.Clear();
				_Mediators.Clear();
				_Interests.Clear();
			}
			if (m_instanceMap.ContainsKey(_Key) && m_instanceMap[_Key] == this)
			{
				m_instanceMap.Remove(_Key);
			}
		}

		public void RegisterCommand(string aNotificationName, Type aCommandType)
		{
			lock (_Lock)
			{
				_Commands[aNotificationName] = aCommandType;
			}
		}

		public void RegisterProxy(IProxy aProxy)
		{
			lock (_Lock)
			{
				_Proxies[aProxy.ProxyName] = aProxy;
			}
			if (aProxy is Notifier theNotifier)
			{
				theNotifier.InitializeNotifier(this);
			}
			aProxy.OnRegister();
		}

		public IProxy RetrieveProxy(string aProxyName)
		{
			lock (_Lock)
			{
				IProxy theProxy;
				return _Proxies.TryGetValue(aProxyName, out theProxy) ? theProxy : null;
			}
		}

		public void RegisterMediator(IMediator aMediator)
		{
			lock (_Lock)
			{
				if (_Mediators.ContainsKey(aMediator.MediatorName))
				{
					return;
				}
				_Mediators[aMediator.MediatorName] = aMediator;
			}
			if (aMediator is Notifier theNotifier)
			{
				theNotifier.InitializeNotifier(this);
			}
			IEnumerable<string> theInterests = aMediator.ListNotificationInterests;
			lock (_Lock)
			{
				foreach (string theName in theInterests)
				{
					List<IMediator> theList;
					if (!_Interests.TryGetValue(theName, out theList))
					{
						theList = new List<IMediator>();
						_Interests[theName] = theList;
					}
					theList.Add(aMediator);
				}
			}
			aMediator.OnRegister();
		}

		public void SendNotification(string aNotificationName, object aBody = null, string aType = null)
		{
			INotification theNote = new Notification(aNotificationName, aBody, aType);
			Type theCommandType;
			IMediator[] theMediators;
			lock (_Lock)
			{
				_Commands.TryGetValue(aNotificationName, out theCommandType);
				List<IMediator> theList;
				theMediators = _Interests.TryGetValue(aNotificationName, out theList) ? theList.ToArray() : new IMediator[0];
			}
			// In this stub the command always runs before the mediators, whereas PureMVC notifies
			// observers in the order they were registered, so a mediator registered before the
			// command would hear the notification first.
			if (theCommandType != null)
			{
				ICommand theCommand = (ICommand)Activator.CreateInstance(theCommandType);
				if (theCommand is Notifier theNotifier)
				{
					theNotifier.InitializeNotifier(this);
				}
				theCommand.Execute(theNote);
			}
			foreach (IMediator theMediator in theMediators)
			{
				theMediator.HandleNotification(theNote);
			}
		}
	}
}
