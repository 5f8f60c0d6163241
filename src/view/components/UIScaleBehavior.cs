/*
 * Sets the CanvasScaler on the same GameObject to DPIUtility's scale, on Awake and on any later
 * UpdateScale call; uiDPI is only recorded, and without a scaler only the fields change.
 */
using UnityEngine;
using UnityEngine.UI;
using alsanex.ralleria.utilities.view;


namespace alsanex.ralleria.view.components
{
	public class UIScaleBehavior : MonoBehaviour 
	{
		public float uiScale;
		public float uiDPI;
		
		void Awake()
		{
			UpdateScale();
		}
		
		public void UpdateScale()
		{
			CanvasScaler theCanvasScaler =  null;
			uiScale = DPIUtility.UIScale;
			uiDPI = Screen.dpi;
			
			theCanvasScaler = this.gameObject.GetComponent<CanvasScaler>();
			
			if(theCanvasScaler != null)
			{
				theCanvasScaler.scaleFactor = uiScale;
			}
		}
	}
}
