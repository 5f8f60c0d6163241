/*
 * Registers the model notes and then every proxy with the facade as the first startup step.
 */
using PureMVC.Patterns;
using PureMVC.Interfaces;
using alsanex.ralleria.controller.notes;

using alsanex.ralleria.model.proxies;

 
namespace alsanex.ralleria.controller.commands
{
	public class PrepareControllerCommand : SimpleCommand
	{
		public PrepareControllerCommand()
			: base()
		{

		}

		override public void Execute(INotification aNote)
		{
			base.Execute(aNote);

			ModelNotes.Register(Facade);

			// WebApiProxy is registered as its existing static instance, while every other proxy
			// is created new here.
			Facade.RegisterProxy(WebApiProxy.Instance);

			Facade.RegisterProxy(new CachingLoaderProxy());
			Facade.RegisterProxy(new UserProfileProxy());
			Facade.RegisterProxy(new ProductDataProxy());
			Facade.RegisterProxy(new LocalizationProxy());
			Facade.RegisterProxy(new CameraDataProxy());
			Facade.RegisterProxy(new AssetMappingProxy());
			Facade.RegisterProxy(new ModelLoaderProxy());
			// Registering ThemesProxy runs its OnRegister, which starts loading the themes file
			// right away.
			Facade.RegisterProxy(new ThemesProxy());
			Facade.RegisterProxy(new ConfiguratorProxy());
			Facade.RegisterProxy(new CompareProxy()); 
			Facade.RegisterProxy(new GoogleAnalyticsTrackerProxy());
		}
	}
}
