/*
 * Carries a list of part types, plus an optional preselected part type and part; both default to
 * null.
 */
using System.Collections.Generic;

namespace alsanex.ralleria.model.param
{
	public class PartTypesParam
	{
		public PartTypesParam(List<string> aPartTypes, string aSelectedPartType = null, string aSelectedPart = null)
		{
			partTypes = aPartTypes;
			selectedPartType = aSelectedPartType;
			selectedPart = aSelectedPart;
		}

		public List<string> partTypes {get;set;}
		public string selectedPartType {get;set;}
		public string selectedPart {get;set;} // in case its already selected
	}
}
