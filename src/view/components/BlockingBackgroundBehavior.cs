/*
 * Shows or hides the assigned home background object, and does nothing if none is assigned.
 */
using System;
using UnityEngine;      // Required when Using Type unity classes
using UnityEngine.UI;

namespace alsanex.ralleria.view.components
{
	public class BlockingBackgroundBehavior : MonoBehaviour
	{
		public GameObject HomeBackground;

		public void EnableHomeBackground(bool aShow)
		{
			if(HomeBackground == null)
				return;

			HomeBackground.SetActive(aShow);
		}
	}
}
