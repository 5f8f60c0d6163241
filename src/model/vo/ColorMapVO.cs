/*
 * Pairs a string color key with a Unity color value.
 */
using UnityEngine;

namespace alsanex.ralleria.model.vo
{
	public class ColorMapVO
	{
		public string ColorKey { get; set; }
		public Color ColorValue { get; set; }

		public ColorMapVO ()
		{
		}
	}
}
