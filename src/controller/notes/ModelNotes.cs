using alsanex.ralleria.controller.commands;
using PureMVC.Interfaces;

namespace alsanex.ralleria.controller.notes
{
	/// <summary>
	/// Names of the model notifications. Only "ModelLoad" is bound to a command here; the names
	/// bound by ApplicationNotes are left to it.
	/// </summary>
	public class ModelNotes
	{
		public const string MODEL_LOAD = "ModelLoad";
		public const string MODEL_LOADED = "ModelLoaded";
		public const string MODEL_UPDATED = "ModelUpdated";
		public const string SEGMENT_UPDATED = "SegmentUpdated";

		/// <summary>
		/// Binds "ModelLoad" (body: the model code) to ModelLoadCommand; running it again binds the
		/// same command.
		/// </summary>
		public static void Register(IFacade facade)
		{
			facade.RegisterCommand(MODEL_LOAD, typeof(ModelLoadCommand));
		}
	}
}
