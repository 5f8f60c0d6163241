/*
 * Bundles a configuration to save with the next state, an optional completion callback, the kind
 * of save, and flags describing the request and its outcome.
 */
using alsanex.ralleria.model.vo;

namespace alsanex.ralleria.model.param
{
	public class SaveConfigurationParams
	{
		public ModelConfigVO ModelConfigVO;
		public AppStateVO NextStateVO;
		
		public bool SkipLocalGarage;
		public bool ConfigUpdated;
		public bool SaveSuccessful;
		public bool GenerateScreenshots;
		public bool DeleteConfig;

		// Delegate for a save complete callback function.
		public delegate void OnCompletedCallback();
		public OnCompletedCallback OnCompleted = null;

		//Save actions
		public enum SAVE_ACTION {
			GARAGE,
			MAIL_CONFIG,
			TRANSFER_CODE
		};
		public SAVE_ACTION SaveAction;

		//---------------------------------------------------------------------------
		public SaveConfigurationParams( ModelConfigVO modelConfigVO, AppStateVO nextStateVO, OnCompletedCallback onCompleted = null, SAVE_ACTION aAction = SAVE_ACTION.GARAGE )
		{
			ModelConfigVO = modelConfigVO;
			NextStateVO = nextStateVO;
			OnCompleted = onCompleted;
			SaveAction = aAction;
			
			// Only SkipLocalGarage is set here; the other flags keep the bool default false, and
			// SaveAction is GARAGE unless given.
			SkipLocalGarage = false;
		}
	}
}
