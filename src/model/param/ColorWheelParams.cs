/*
 * Holds a list of colors, each with a display name and an optional key.
 */
using UnityEngine;
using System.Collections.Generic;
using alsanex.ralleria.model.vo;
namespace alsanex.ralleria.model.param
{
	class ColorWheelParams
	{
		public class ColorWheelColor
		{
			public UnityEngine.Color32 colorValue { get; set; }
			public string colorName { get; set; }
			public string colorKey { get; set; }

			public ColorWheelColor(UnityEngine.Color32 aColorValue, string aColorName, string aColorKey = "")
			{
				colorValue = aColorValue;
				colorName = aColorName;
				colorKey = aColorKey;
			}
		}

		public List<ColorWheelColor> colors;

		public ColorWheelParams() 
		{
			colors = new List<ColorWheelColor>();
		}

		/// <summary>
		/// The copy gets its own list but shares the ColorWheelColor objects, so editing an entry
		/// shows in both copies; adding or removing entries does not.
		/// </summary>
		public ColorWheelParams(ColorWheelParams other)
		{
			colors = new List<ColorWheelColor>();
			for(int i=0;i<other.colors.Count;i++)
			{
				colors.Add(other.colors[i]);
			}
		}
	}
}
