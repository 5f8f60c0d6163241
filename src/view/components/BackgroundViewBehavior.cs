/*
 * Scales the attached Image uniformly by how far the screen's aspect ratio differs from the target
 * 1024 by 768 aspect, on Awake and whenever UpdateScale is called.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.view.components {
	public class BackgroundViewBehavior : MonoBehaviour {

		protected Image BackgroundImage;
				
		public float targetWidth = 1024.0f;
		public float targetHeight = 768.0f;
		public float uiScale = 1.0f;

		private void Awake() {
			BackgroundImage = GetComponent <Image>();
			UpdateScale();
		}
		
		public void UpdateScale() {
		    if (BackgroundImage == null) {
		        return;
			}        
			float w = Screen.width;
			float h = Screen.height;
			float targetAspect = targetWidth / targetHeight;
			float screenAspect = w / h;
			uiScale = 1f;
			// The larger ratio keeps the scale at least 1; e.g. a 16:9 screen gives max(0.75,
			// 1.333) = 1.333.
			uiScale = Math.Max(targetAspect / screenAspect, screenAspect / targetAspect);
			BackgroundImage.transform.localScale = new Vector3(uiScale, uiScale, 1);
        }
	}
}
