using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components
{
	/// <summary>
	/// Big text button.
	/// This Component fulfils the Big Button with Text needs, using a IThemed
	/// the actual behavior and data is sound.
	/// </summary>
	public class BigIconButtonBehavior : MonoBehaviour, IPointerUpHandler, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
	{
		public delegate void OnButtonClick(string id);
		public OnButtonClick OnClick;
		
		protected Button 					_Button;
		protected Image						_Icon;
		protected Text						_Text;
		protected model.vo.ButtonThemeVO	_Theme;
		
		public string ID;

		// Pressed
		private bool _pressed = false;

		/// <summary>
		/// When true, the normal and pressed text colours trade places.
		/// </summary>
		private bool _swapColorsOnClick = false;
		
		private void Awake ()
		{
			_Button = this.GetComponent<Button>();
			_Text = _Button.GetComponentInChildren<Text>();
			_Button.onClick.RemoveAllListeners();
			_Button.onClick.AddListener(OnClickHandler);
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
			_Button = _Button == null ? this.GetComponent<Button>() : _Button;

			if (aData != null && _Button != null)
			{
				if (aData.ContainsKey ("id"))
				{
					ID = (string)aData ["id"];
				}

				// The child must be named "Icon". Without an "icon" key it is hidden, so the label
				// is shown alone.
				var iconTransform = transform.Find ("Icon");
                
				if (aData.ContainsKey ("icon"))
				{
					string theIconPath = (string)aData ["icon"];
					GameObject theIcon = iconTransform ? iconTransform.gameObject : null;

					if (theIcon != null)
					{
						_Icon = theIcon.GetComponent <Image> ();
					
                        if (_Icon != null)
						{
                            _Icon.sprite = Resources.Load<Sprite>("Components/Buttons/BigIcons/"+theIconPath);
                        }
					}
				}
				else if (iconTransform)
				{
					iconTransform.gameObject.SetActive (false);
				}

				// Looked up again in case Awake has not yet run.
				_Text = _Text == null ? _Button.GetComponentInChildren<Text>() : _Text;
				
				if (aData.ContainsKey ("label"))
				{
					string theText = (string)aData ["label"];

					if (_Text != null)
					{
						_Text.text = theText;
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
			
			foreach (Transform current in this.gameObject.transform)
			{
				SpriteThemer theSpriteThemer = current.gameObject.GetComponent<SpriteThemer>();
				
				if (theSpriteThemer != null)
				{
					theSpriteThemer.ApplyTheme();
				}
			}
		}
		
		public void SwapColors(bool enable)
		{
			_swapColorsOnClick = enable;

			SetTextColor(false);
		}

		/// <summary>
		/// Pointer handlers only recolour the text; the click itself still comes through
		/// Button.onClick.
		/// </summary>
		public void OnPointerDown (PointerEventData data)
		{
			// Don't do anything on Pointer-Down if button not interactable
			if (_Button != null)
			{
				if (!_Button.interactable)
				{
					return;
				}
			}

			_pressed = true;

			SetTextColor(true);
		}

		public void OnPointerUp (PointerEventData data)
		{
			// Don't do anything on Pointer-Up if button not interactable
			if (_Button != null)
			{
				if (!_Button.interactable)
				{
					return;
				}
			}

			_pressed = false;

			SetTextColor(false);
		}

		/// <summary>
		/// Dragging back onto a held button restores the pressed colour, and leaving restores the
		/// normal one.
		/// </summary>
		public void OnPointerEnter (PointerEventData data)
		{
			if (_pressed) {
				SetTextColor(true);
			}
		}

		public void OnPointerExit (PointerEventData data)
		{
			if (_pressed) {
				SetTextColor(false);
			}
		}

		protected void OnClickHandler()
		{
			if (OnClick != null && _Button != null)
			{
				OnClick(ID);
			}
		}

		public void SetInteractable(bool interactable)
		{
			// Manage Button status
			if (_Button != null)
			{
				_Button.interactable = interactable;
			}

			// Disable Icon if any
			if (_Icon != null)
			{
				// Change its color to semi-transparent (opacity = 50%)
				var theColor = _Icon.color;

				// Only alpha changes, so theme colours set earlier stay. _Icon is set only by
				// SetData with an "icon" key.
				theColor.a = (interactable) ? 1.0f : 0.5f;

				_Icon.color = theColor;
			}

			// And the text too
			if (_Text != null)
			{
				// Change its color to semi-transparent (opacity = 50%)
				var theColor = _Text.color;
				
				theColor.a = (interactable) ? 1.0f : 0.5f;
				
				_Text.color = theColor;
			}
		}
		
		protected void SetTextColor(bool aPressed)
		{
			if (_Text != null)
			{
				if (_Theme != null)
				{
					// With no theme applied yet, the text keeps its current colour.
					if(!_swapColorsOnClick)
						_Text.color = aPressed ? _Theme.colorTheme.invertColor : _Theme.colorTheme.color;
					else
						_Text.color = aPressed ? _Theme.colorTheme.color : _Theme.colorTheme.invertColor;
				}
			}
		}
	}
}
