/*
 * Builds and drives a Unity main menu as a vertical column of buttons. SetData turns each
 * Hashtable entry into an instance of a button prefab, fits the column to the screen height and
 * applies themes to the fixed open, close, login and settings buttons. Clicks on real buttons, or
 * positions given to HandleClickOnPosition, reach OnClick with the button's name, which holds the
 * entry's "type". SetState drives the Animator's "Active" bool and OnStateUpdate. Login and save
 * changes are flagged in public fields and delivered from Update, and lookups by type depend on
 * the "button" key that SetData adds to each entry.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using alsanex.ralleria.utilities.view;
using UnityEngine;
using UnityEngine.UI;
using alsanex.ralleria.view.components.ui_themers;
using alsanex.ralleria.model.param;
using alsanex.ralleria.model.enums;

namespace alsanex.ralleria.view.components
{
	public class MainMenuBehavior : MonoBehaviour 
	{
		/// <summary>
		/// Initial open state, applied once by Start through SetState.
		/// </summary>
		public bool Active = true;
		public float PreferedItemHeight = 90f;
		public float LogoHeight = 300.0f;

		public OnMenuButtonClick OnClick;
		public OnMenuStateUpdate OnStateUpdate;
		public SmallIconButtonBehavior CloseButton;
		public SmallIconButtonBehavior OpenButton;
		public GameObject ButtonsReferencePoint;
		public GameObject Logo;
		public SmallIconButtonBehavior LoginButton;
		public SmallIconButtonBehavior SettingsButton;

		/// <summary>
		/// Set together with loginStatus and loginType; Update clears it and raises LoginChanged
		/// once on the next frame.
		/// </summary>
		public bool loginStatusChanged;
		public LoginState loginStatus;
		public string loginType;

		public bool saveStatusChanged;
		public SaveConfigurationParams saveData;

		public OnLoginChanged LoginChanged;
		public OnSaveStatusChanged SaveStatusChanged;

		protected Animator _Animator;
		protected CanvasGroup _CanvasGroup;
		protected List<Hashtable> _Data;
		/// <summary>
		/// Starts false, so Start with Active false changes nothing and raises no OnStateUpdate.
		/// </summary>
		protected bool _IsOpen;
		protected bool _IsVisible = true;

		private Color32 _buttonIconColor = Color.white;
		private Color32 _buttonLabelColor = Color.white;

		void Start()
		{
			_Animator = GetComponent<Animator>();
			_CanvasGroup = GetComponent<CanvasGroup>();
			SetState(Active);
		}

		public bool IsOpen()
		{
			return _IsOpen;
		}

		public void ShowMenuButton(bool aShow)
		{
			_IsVisible = aShow;
			// Without both the open button and the Animator, only _IsVisible is recorded and
			// nothing is hidden or shown.
			if ((this.OpenButton != null) && (this._Animator != null)) 
			{
				this._Animator.enabled = aShow;
				this.OpenButton.gameObject.SetActive(aShow);
			}
		}

		void Update()
		{
			if (saveStatusChanged)
			{
				// The flag is cleared before the handler runs, so a handler that sets it again
				// gets one more call on the next frame.
				saveStatusChanged = false;
				if (SaveStatusChanged != null)
				{
					SaveStatusChanged(saveData);
				}
			}

			if (loginStatusChanged)
			{
				loginStatusChanged = false;
				if (LoginChanged != null)
				{
					LoginChanged(loginStatus, loginType);
				}
			}
		}

		public void SetState(bool aOpen)
		{
			// Repeating the current state is a no-op, so the Animator and listeners see only real
			// changes.
			if (_IsOpen != aOpen)
			{
				_IsOpen = aOpen;
				// window may not yet be inited!
				if (_Animator)
				{
					_Animator.SetBool("Active", aOpen);
				}
				if (OnStateUpdate != null) 
				{
					OnStateUpdate(aOpen);
				}
			}
		}

		public void SetData(List<Hashtable> aData)
		{
			_Data = aData;
			// SetData may run before Unity calls Start, so Start is called here to fetch the
			// components; this also applies SetState(Active).
			if (_CanvasGroup == null) 
			{
				Start ();
			}
			if (_CanvasGroup != null && _Data != null)
			{
				// Example with item height 90, UIScale 1, screen height 1080 and 4 items: bh =
				// 180, totalHeight = 360, availableHeight = 900, itemHeightR = min(90, 225) = 90,
				// startHeight = 360. With 12 items, itemHeightR drops to 75 so the column fits.
				float  itemHeight = PreferedItemHeight;
				float  uis = DPIUtility.UIScale;
				float  bh = itemHeight * 2.0f * uis;
				float  totalHeight = _Data.Count * itemHeight;
				float  availableHeight = (Screen.height - bh) / uis;
				float  itemHeightR = Math.Min( itemHeight, availableHeight / _Data.Count );
				float  startHeight = _Data.Count * itemHeightR;
				bool showLogo = false;

				// The spare height is 540, which is above a LogoHeight of 300, so the logo shows
				// and startHeight becomes 360 + (900 - 300 - 360) * 0.5 = 480. When the items
				// don't fit, no centering offset is added.
				if( availableHeight > totalHeight )
				{
					if( ( availableHeight - totalHeight ) > LogoHeight )
					{
						showLogo = true;
						startHeight += ( availableHeight - LogoHeight - totalHeight ) * 0.5f;
					}
					else
					{
						startHeight += ( availableHeight - totalHeight ) * 0.5f;
						showLogo = false;
					}
				}

				if( Logo != null )
				{
					Logo.SetActive( showLogo );
				}

				if( ButtonsReferencePoint )
				{
					RectTransform trans = ButtonsReferencePoint.transform as RectTransform;
					// The column is shifted by the reference point's local y.
					startHeight += trans.localPosition.y;
				}

				for (int i=0; i < _Data.Count; i++) 
				{
					var item = _Data[i];
					var spedel = (GameObject)Instantiate( UnityEngine.Resources.Load("Prefabs/Components/MainMenuButton" ) );
				
					spedel.transform.SetParent( _CanvasGroup.transform );
					spedel.transform.localScale = new Vector3( 1, 1, 1 );
					// Buttons step downward from startHeight by itemHeightR at a fixed x of 40.
					spedel.transform.localPosition = new Vector3( 40f, startHeight - i * itemHeightR, 0 );
				
					Button theButton = spedel.GetComponentInChildren<Button>();
					UpdateButtonLabel( theButton, (string)item["label"] );

					Text txt = theButton.GetComponentInChildren<Text>(); 
					if( txt != null )
					{
						_buttonLabelColor = txt.color;
					}

					Image icon = spedel.GetComponent<Image>();
					if( icon != null )
					{
						icon.sprite = Resources.Load<Sprite>("UI/MainMenu/Icons/MainMenu_" + (string)item["type"]);
						_buttonIconColor = icon.color;
					}

					// The name carries the entry type; OnButtonClick reports it, and the lookups
					// by type match against it.
					theButton.name = (string)item["type"];
					theButton.onClick.RemoveAllListeners();
					theButton.onClick.AddListener( () => { OnButtonClick (theButton); });
					// Hashtable.Add throws on a duplicate key, so an entry that already holds
					// "button" cannot pass through here again.
					item.Add( "button", theButton );

				}
			}

			if (OpenButton != null)
			{
				OpenButton.ApplyTheme();
			}
			if (CloseButton != null)
			{
				CloseButton.ApplyTheme();
			}
			if (LoginButton != null)
			{
				LoginButton.ApplyTheme();
				Transform child = LoginButton.gameObject.transform.Find("Icon");
				if (child != null)
				{
					SpriteThemer _spriteThemer = child.gameObject.GetComponent<SpriteThemer>();
					if (_spriteThemer != null)
					{
						_spriteThemer.ApplyTheme();
					}
				}
				Button button = LoginButton.gameObject.GetComponent<Button>();
				Image _image = LoginButton.gameObject.GetComponent<Image>();
				if (button != null && _image != null)
				{
					// The highlighted color is set to the image's own color so that hovering does
					// not change the tint.
					ColorBlock buttonColors = new ColorBlock();
					buttonColors = button.colors;
					buttonColors.highlightedColor = _image.color;
					button.colors = buttonColors;
				}
			}
			if (SettingsButton != null)
			{
				SettingsButton.ApplyTheme();
				Transform child = SettingsButton.gameObject.transform.Find("Icon");
				if (child != null)
				{
					SpriteThemer _spriteThemer = child.gameObject.GetComponent<SpriteThemer>();
					if (_spriteThemer != null)
					{
						_spriteThemer.ApplyTheme();
					}
				}
				Button button = SettingsButton.gameObject.GetComponent<Button>();
				Image _image = SettingsButton.gameObject.GetComponent<Image>();
				if (button != null && _image != null)
				{
					ColorBlock buttonColors = new ColorBlock();
					buttonColors = button.colors;
					buttonColors.highlightedColor = _image.color;
					button.colors = buttonColors;
				}
			}
		}

		public void HandleThemesUpdated()
		{
			if (OpenButton != null)
			{
				OpenButton.ApplyTheme();
			}
			if (CloseButton != null)
			{
				CloseButton.ApplyTheme();
			}
			if (LoginButton != null)
			{
				LoginButton.ApplyTheme();
			}
			if (SettingsButton != null)
			{
				SettingsButton.ApplyTheme();
			}
		}

		/// <summary>
		/// Transform.Find matches a child by name or path, so type must name a child of this
		/// object.
		/// </summary>
		public void DisableButton( string type, bool disable )
		{
			Transform child = gameObject.transform.Find(type);
			if (child != null)
			{
				child.gameObject.SetActive(!disable);
			}
		}

		/// <summary>
		/// The first button whose name equals type gets the new label and icon and is renamed to
		/// data's "type". Later lookups must then use the new type.
		/// </summary>
		public void SetMenuButtonData(string type, Hashtable data)
		{
			foreach (Hashtable item in _Data)
			{
				Button theButton = (Button)item["button"];
				if(theButton && theButton.name == type)
				{
					UpdateButtonLabel( theButton, (string)data["label"] );

					Image icon = theButton.gameObject.GetComponent<Image>();
					if(icon != null)
					{
						icon.sprite = Resources.Load<Sprite>("UI/MainMenu/Icons/MainMenu_" + (string)data["type"]);
					}
					theButton.name = (string)data["type"];
					break;
				}
			}
		}

		public void UpdateButtonLabelByType( string aType, string aLabel )
		{
			foreach (Hashtable item in _Data)
			{
				Button theButton = (Button)item["button"];
				if(theButton && theButton.name == aType )
				{
					UpdateButtonLabel( theButton, aLabel );
					return;
				}
			}
		}

		/// <summary>
		/// aPos is normalized with y measured from the bottom; it is flipped to match the layout.
		/// Example: (0.5, 0.25) on 1920x1080 at UIScale 1 gives (960, 810). Bounds are strict, and
		/// the first hit wins: menu entries are checked before the login button, then the settings
		/// button.
		/// </summary>
		public void HandleClickOnPosition( Vector2 aPos )
		{
			float  uis = DPIUtility.UIScale;

			float  x = Screen.width * aPos.x / uis;
			float  y = Screen.height * ( 1.0f - aPos.y ) / uis ;

			Vector2  p = new Vector2( x, y );

			foreach (Hashtable item in _Data)
			{
				Button theButton = (Button)item["button"];
				if( theButton )
				{
					RectTransform rt = theButton.GetComponent<RectTransform>();
					if( rt != null )
					{
						if( ( p.x > rt.localPosition.x ) && ( p.x < ( rt.localPosition.x + rt.rect.width ) ) )
						{
							if( ( p.y > rt.localPosition.y ) && ( p.y < ( rt.localPosition.y + rt.rect.height ) ) )
							{
								OnButtonClick( theButton );
								return;
							}
						}
					}
				}
			}

			if( LoginButton != null )
			{
				RectTransform rt = LoginButton.transform as RectTransform;
				if( ( p.x > rt.localPosition.x ) && ( p.x < ( rt.localPosition.x + rt.rect.width ) ) )
				{
					if( ( p.y > rt.localPosition.y ) && ( p.y < ( rt.localPosition.y + rt.rect.height ) ) )
					{
						if( LoginButton.OnClick != null )
						{
							// The login button's handler is called with an empty string rather
							// than a type.
							LoginButton.OnClick( string.Empty );
						}
						return;
					}
				}
			}

			if( SettingsButton != null )
			{
				RectTransform rt = SettingsButton.transform as RectTransform;
				if( ( p.x > rt.localPosition.x ) && ( p.x < ( rt.localPosition.x + rt.rect.width ) ) )
				{
					if( ( p.y > rt.localPosition.y ) && ( p.y < ( rt.localPosition.y + rt.rect.height ) ) )
					{
						if( SettingsButton.OnClick != null )
						{
							SettingsButton.OnClick( string.Empty );
						}
						return;
					}
				}
			}
		}

		/// <summary>
		/// Does nothing for a null button or a button with no Text child.
		/// </summary>
		protected void UpdateButtonLabel( Button aButton, string aLabel )
		{
			if( aButton == null )
			{
				return;
			}

			Text txt = aButton.GetComponentInChildren<Text>(); 
			if( txt != null )
			{
				txt.text = aLabel;
			}
		}

		/// <summary>
		/// Reports the button's name, meaning the entry type set in SetData or SetMenuButtonData.
		/// </summary>
		protected void OnButtonClick( Button aButton )
		{
			if ((OnClick != null) && (aButton != null)) 
			{
				OnClick(aButton.name);
			}
		}

		/// <summary>
		/// Callback signatures for menu clicks, open or close changes, login changes and save
		/// changes.
		/// </summary>
		public delegate void OnMenuButtonClick( string state );
		public delegate void OnMenuStateUpdate( bool open );
		public delegate void OnLoginChanged( LoginState aState, string aType );
		public delegate void OnSaveStatusChanged( SaveConfigurationParams aParams );

	}
}
