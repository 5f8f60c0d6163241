/*
 * Holds an application state and sub-state, with the sub-state defaulting to Default, plus
 * settable links to a previous and a next state.
 */
using alsanex.ralleria.model.enums;

namespace alsanex.ralleria.model.vo
{
	public class AppStateVO
	{
		public ApplicationState State
		{
			get;
			set;
		}

		public ApplicationSubState SubState
		{
			get;
			set;
		}

		public AppStateVO PreviousState
		{
			get;
			set;
		}

		public AppStateVO NextState
		{
			get;
			set;
		}

		public AppStateVO(ApplicationState aState, ApplicationSubState aSubState = ApplicationSubState.Default)
		{
			State = aState;
			SubState = aSubState;
		}
	}
}
