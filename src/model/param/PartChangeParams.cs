/*
 * Parameter object for adding or removing parts. It carries the part that started the change, the
 * action, a view state, and lists of the parts added and removed.
 */
using System;
using System.Collections.Generic;
using alsanex.ralleria.model.vo;

namespace alsanex.ralleria.model.param
{
	public class PartChangeParams
	{
		public PartChangeParams( PartVO aPart, ACTION aAction, VIEW_STATE aState, List<PartVO> aAdded = null, List<PartVO> aRemoved = null )
        {
			InitialPart = aPart;
            Action = aAction;
			ViewState = aState;
			
			// Both lists are never null after construction. A list that is passed in is assigned
			// by reference, not copied.
			AddedParts = new List<PartVO>();
			RemovedParts = new List<PartVO>();
			if( aAdded != null )
			{
				AddedParts = aAdded;
			}
			if( aRemoved != null )
			{
				RemovedParts = aRemoved;
			}
        }
		
        public PartVO InitialPart { get; set; }
        public ACTION Action { get; set; }
		public VIEW_STATE ViewState { get; set; }
		public List<PartVO> AddedParts { get; set; }
		public List<PartVO> RemovedParts { get; set; }

		
		public enum ACTION
		{
			ADD,
			REMOVE,
		}
		
		
		public enum VIEW_STATE
		{
			NONE,
			BACK,
			DONE,
		}
	}

}
