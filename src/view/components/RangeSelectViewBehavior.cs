/*
 * Turns an array of bike buttons into index-reporting selectors: Awake makes each button's image
 * transparent, stores the button's array position as the string "id" in its data and points its
 * click at OnButtonClickHandler, which parses the id, drops out-of-range values and raises
 * OnBikeSelected with the index. SetUIData separately writes a label text.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.view.components
{
	public class RangeSelectViewBehavior : MonoBehaviour
	{
		public delegate void OnButtonClickType(int index);


		public BigIconButtonBehavior[] BikeButtons;
		public GameObject BackgroundImage;
        public GameObject SelectBikeLabel;
		
		public OnButtonClickType OnBikeSelected;
		
		
		
		//
		// LIFECYCLE
		//



		
		private void Awake()
		{
			// With no buttons or no background assigned, no button is wired, so OnBikeSelected can
			// never fire.
			if(BikeButtons.Length <= 0 || BackgroundImage == null) {
				// broken
				return;
			}

			for(int i=0; i < BikeButtons.Length; i++) {
				if(BikeButtons[i] != null) {
					Image img = BikeButtons[i].gameObject.GetComponent<Image>();
					if(img != null){
						//hide image
						img.color = new Color(1, 1, 1, 0);
						
					}
					Hashtable data = new Hashtable();
					data["id"] = i.ToString();
					
					BikeButtons[i].SetData(data);
					BikeButtons[i].OnClick = OnButtonClickHandler;
				}
			}
		}
		
		public void SetUIData(Hashtable data) {
            if(SelectBikeLabel != null && data.Contains("selectBikeLabel")) {
                string selectBikeLabel = (string)data["selectBikeLabel"];
                Text selectBikeText = SelectBikeLabel.GetComponent<Text>();
                if(selectBikeText != null) {
                    selectBikeText.text = selectBikeLabel;
                }
            }
		}


		
		//
		// HANDLERS
		//

		protected void OnButtonClickHandler(string aId) {
			int index = Convert.ToInt32(aId);
			// An index outside BikeButtons is ignored instead of being passed to listeners.
			if(index < 0 || index >= BikeButtons.Length) {
				return;
			}

			if(OnBikeSelected != null) {
				OnBikeSelected(index);
			}
		}
	}
}
