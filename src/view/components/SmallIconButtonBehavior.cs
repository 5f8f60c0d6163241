using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components
{
	/// <summary>
	/// Small icon button.
	/// This Component fulfils the Small Icon Button needs, setting its data and applying its themes.
	/// </summary>
	public class SmallIconButtonBehavior : MonoBehaviour
	{
		public delegate void OnButtonClick(string id);
		public OnButtonClick OnClick;

		protected Button 						_Button;
		protected Image							_Icon;
		protected model.vo.ButtonThemeVO	_Theme;

		/// <summary>
		/// Listeners are cleared first so the button reports only through OnClick, even if the
		/// prefab had others wired up.
		/// </summary>
		private void Awake ()
		{
			_Button = this.GetComponent<Button>();
			_Button.onClick.RemoveAllListeners();
			_Button.onClick.AddListener(OnClickHandler);
		}

		public Image Icon
		{
			get { 
				if (_Icon == null && _Button != null)
				{
					_Icon = _Button.GetComponent<Image>();
				}
				
				return _Icon;
			}
		}

		/// <summary>
		/// Sets the data. This Button will set its name (via gameObject.name) from the data id field,
		/// sets the Label from the default Text Component found as a child of the gameObject,
		/// and will swap the icon sprite on the image attached to the gameObject, using a provided reference
		/// name for the Resource Path.
		/// </summary>
		/// <param name="aData">Data.</param>
		public void SetData(Hashtable aData)
		{
			// Fetched again here because SetData may run before Awake on a freshly instantiated
			// object.
			_Button = this.GetComponent<Button>();
	
			if (aData != null && _Button != null)
			{
				if (aData.ContainsKey ("id"))
				{
					// The id is stored in the GameObject name, and OnClickHandler reads it back
					// from there as the click id.
					_Button.name = (string)aData ["id"];
				}
				
				if (aData.ContainsKey ("label"))
				{
					string theText = (string)aData ["label"];
					
					Text aCmp = _Button.gameObject.GetComponentInChildren<Text>();
					
					if (aCmp != null)
					{
						aCmp.text = theText;
					}
				}
				
				if (aData.ContainsKey ("icon"))
				{
					string icon = (string)aData ["icon"];
					Image aCmp = _Button.GetComponent<Image> ();
					
					if (aCmp != null)
					{
						// A missing sprite loads as null and blanks the image rather than keeping
						// the old one.
						aCmp.sprite = Resources.Load<Sprite>("Components/Buttons/SmallIcons/"+icon);
					}
				}
			}
		}

		/// <summary>
		/// Applies the theme to any themed components found on this gameObject, and its children.
		/// </summary>
		public void ApplyTheme()
		{
			ButtonThemer theButtonThemer = this.gameObject.GetComponent<ButtonThemer>();
			
			if(theButtonThemer != null)
			{
				_Theme = (model.vo.ButtonThemeVO)theButtonThemer.ApplyTheme();
			}
			
			// Only direct children are themed; deeper descendants are not visited.
			foreach (Transform current in this.gameObject.transform)
			{
				SpriteThemer theSpriteThemer = current.gameObject.GetComponent<SpriteThemer>();
				
				if (theSpriteThemer != null)
				{
					theSpriteThemer.ApplyTheme();
				}
			}
		}

		protected void OnClickHandler()
		{
			if (OnClick != null && _Button != null)
			{
				OnClick(_Button.name);
			}
		}
	}
}
