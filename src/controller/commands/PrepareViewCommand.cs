/*
 * Creates and registers each view mediator with the facade. This happens after the controller and
 * model steps have registered the proxies. PureMVC subscribes a mediator to its listed
 * notification interests when it is registered. Any notification sent before this command runs is
 * therefore missed by these mediators.
 */
using PureMVC.Patterns;
using PureMVC.Interfaces;

using alsanex.ralleria.view.mediators;


namespace alsanex.ralleria.controller.commands
{
	public class PrepareViewCommand : SimpleCommand
	{
		public PrepareViewCommand()
			: base()
		{

		}

		override public void Execute(INotification aNote)
		{
			base.Execute(aNote);

			// Registration order is the order in which each mediator's OnRegister runs. Audio and
			// loader indicator mediators go first, then environment and wheel, then background and
			// main views, and the individual screens come last.
			Facade.RegisterMediator(new AudioMediator());
			Facade.RegisterMediator(new LoaderIndicatorMediator());

			Facade.RegisterMediator(new EnvironmentMediator());
			Facade.RegisterMediator(new EditWheelMediator());

			Facade.RegisterMediator(new BackgroundViewMediator());
			Facade.RegisterMediator(new MainViewMediator());
			Facade.RegisterMediator(new RangeSelectMediator());
			Facade.RegisterMediator(new BlockerViewMediator());
			
			Facade.RegisterMediator(new MainMenuMediator());
			Facade.RegisterMediator(new MessageBoxMediator());
			
			// Screen mediators are each created once here and stay registered for the life of the
			// facade.
			Facade.RegisterMediator(new ShareViewMediator());
			Facade.RegisterMediator(new BikePartConfiguratorViewMediator());
			Facade.RegisterMediator(new BikeSelectViewMediator());
			Facade.RegisterMediator(new GarageViewMediator());
			Facade.RegisterMediator(new BikeOverviewMediator());
			Facade.RegisterMediator(new ColorWheelViewMediator());
			Facade.RegisterMediator(new RangeOverviewMediator());
			Facade.RegisterMediator(new LoginViewMediator());
			Facade.RegisterMediator(new ProfileViewMediator());
			Facade.RegisterMediator(new SettingsViewMediator());
			Facade.RegisterMediator(new PhotoStudioMediator());
			Facade.RegisterMediator(new PhotoFilterMediator());
			Facade.RegisterMediator(new SpecsViewMediator());
			Facade.RegisterMediator(new ContactADealerMediator());
			Facade.RegisterMediator(new WebViewMediator());
			Facade.RegisterMediator(new CameraMediator());
			Facade.RegisterMediator(new BikesCompareMediator());
			Facade.RegisterMediator(new SelectBikeCompareMediator());
			Facade.RegisterMediator(new EnterTransferCodeMediator());
			Facade.RegisterMediator(new EmailConfigurationMediator());
			Facade.RegisterMediator(new EmailConfigurationSuccessMediator());
			Facade.RegisterMediator(new GenerateTransferCodeMediator());
			Facade.RegisterMediator(new ContactYourDealerMediator());
			Facade.RegisterMediator(new ChangePasswordMediator());
			Facade.RegisterMediator(new FirstLoginWelcomeMediator());
			Facade.RegisterMediator(new UserConfigListMediator());
			Facade.RegisterMediator(new CredentialsViewMediator());
		}
	}
}
