/*
 * Body of a color change notification: a color key plus, for part requests, the part and its scene
 * object, both null by default.
 */
using UnityEngine;

using alsanex.ralleria.model.vo;

namespace alsanex.ralleria.model.param
{
	public class ColorChangeParams
	{
		public PartVO part { get; set; }
		public GameObject partObject { get; set; }
		public string colorKey { get; set; }

		public ColorChangeParams( string aColorKey, PartVO aPart = null, GameObject aObject = null)
		{
			colorKey = aColorKey;
			part = aPart;
			partObject = aObject;
		}
	}
}
