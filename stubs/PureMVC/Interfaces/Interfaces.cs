// Stand-in for the PureMVC framework's interfaces, with the members the app calls.
using System;
using System.Collections.Generic;

namespace PureMVC.Interfaces
{
	public interface INotification
	{
		string Name { get; }
		object Body { get; set; }
		string Type { get; set; }
	}

	public interface ICommand
	{
		void Execute(INotification aNotification);
	}

	public interface IProxy
	{
		string ProxyName { get; }
		object Data { get; set; }
		void OnRegister();
	}

	public interface IMediator
	{
		string MediatorName { get; }
		IEnumerable<string> ListNotificationInterests { get; }
		void HandleNotification(INotification aNotification);
		void OnRegister();
	}

	public interface IFacade
	{
		void RegisterCommand(string aNotificationName, Type aCommandType);
		void RegisterProxy(IProxy aProxy);
		IProxy RetrieveProxy(string aProxyName);
		void RegisterMediator(IMediator aMediator);
		void SendNotification(string aNotificationName, object aBody = null, string aType = null);
	}
}
