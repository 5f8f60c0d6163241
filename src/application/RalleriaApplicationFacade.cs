/*
 * Keyed PureMVC facade for the application. GetInstance creates it on first use, StartApplication
 * stores the host behaviour and sends the start notification, and InitializeController binds the
 * names from the three note classes to commands.
 */
using alsanex.ralleria.application;
using alsanex.ralleria.controller.notes;
using PureMVC.Interfaces;
using PureMVC.Patterns;

namespace alsanex.ralleria.application
{
	public class RalleriaApplicationFacade : Facade
	{
		public string instanceKey;
		public MainBehaviour AppBehavior;

		// Important because of version not specific resources
		public static string APP_SEGMENT_NAME = string.Empty;

		public RalleriaApplicationFacade(string key) : base(key)
		{
			instanceKey = key;
		}

		public static IFacade GetInstance ()
		{
			return GetInstance ("RalleriaApplicationFacade");
		}

		public static IFacade GetInstance(string key)
		{
			if ( !Facade.m_instanceMap.ContainsKey( key ) )
			{
				// Called only for its side effect: the base Facade constructor stores the new
				// instance in m_instanceMap under key, which the next line reads.
				new RalleriaApplicationFacade(key);
			}
			return Facade.m_instanceMap[key];
		}

		public void StartApplication(MainBehaviour aApplication)
		{
			// Set before the notification goes out, because commands reach the host MonoBehaviour
			// through AppBehavior to run their coroutines.
			AppBehavior = aApplication;
			SendNotification(ApplicationNotes.START_APPLICATION, aApplication);
		}

		public void SendResizeChange()
		{
			SendNotification(ApplicationNotes.SCREEN_SIZE_CHANGED);
		}

		protected override void InitializeController()
		{
			base.InitializeController ();

			// Runs after the base controller exists, so commands are bound before any notification
			// is sent.
			ApplicationNotes.Register(this);
			ModelNotes.Register(this);
			ViewNotes.Register(this);
		}
	}
}
