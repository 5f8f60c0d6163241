/*
 * Builds a vertical list of category buttons from a list of hashtables and turns their clicks into
 * callbacks for the owner. SetData destroys the previous buttons, clones ButtonTemplate into
 * ContentList for every entry after the first, and keeps one ButtonItem per entry in _buttons, so
 * a button's id, its list index and its data index are the same number. Entry 0 only gets an empty
 * placeholder, and entry 1 can open the color panel instead of selecting parts. SetCategoryEdited
 * and ApplyTheme work on whatever _buttons holds after the latest SetData.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components
{
	public class BasicOverviewMenuBehavior : MonoBehaviour 
	{
		public delegate void OnCategorySelectedType(List<string> partTypes, int index );
		public delegate void OnColorCategoryChangedType();
		public delegate void OnShowColorOptionsType( bool show );

		public float ButtonSpacing = 25.0f;
		public bool HasColorPanel = true;

		//	ui elements
		public BigIconButtonBehavior BackButton;
		public Text CategoryTitle;
		public GameObject ContentList;
		public GameObject ButtonTemplate;

		//	callbacks
		public OnCategorySelectedType OnCategorySelected;
		public OnShowColorOptionsType OnShowColorOptions;
		public OnColorCategoryChangedType OnColorCategoryChanged;



		/// <summary>
		/// Holds one created button and its components; the placeholder at index 0 has all four
		/// fields null, so code reading an item checks for null first.
		/// </summary>
		private class ButtonItem
		{
			public GameObject button;
			public BigIconButtonBehavior buttonCmp;
			public Text labelCmp;
			public List<string> partTypes;

			public ButtonItem(GameObject _button, BigIconButtonBehavior _buttonCmp, Text _labelCmp, List<string> _partTypes)
			{
				button = _button;
				buttonCmp = _buttonCmp;
				labelCmp = _labelCmp;
				partTypes = _partTypes;
			}
		}

		private Text _titleLabel;
		private List<ButtonItem> _buttons = new List<ButtonItem>();
	



		// Use this for initialization
		void Awake()
		{	
			// The title label stays null when there is no child named "Title", and SetUIData then
			// skips the title.
			Transform t = null;
			t = this.transform.Find("Title");
			_titleLabel = t != null ? t.gameObject.GetComponent<Text>() : null;
		}

		public void ApplyTheme()
		{
			if( BackButton != null )
				BackButton.ApplyTheme();

			foreach( ButtonItem item in _buttons )
			{
				if( item.buttonCmp != null )
					item.buttonCmp.ApplyTheme();
			}
		}

		public void SetData( List<Hashtable> aData )
		{
			//	destroy our existing buttons
			foreach( ButtonItem buttonData in _buttons )
			{
				if( buttonData.button != null )
					Destroy( buttonData.button );
			}

			_buttons.Clear();

			//	create the buttons
			int index = 0;
			foreach( Hashtable data in aData )
			{
				// Entry 0 keeps its slot with a null item so that button ids match _buttons
				// indexes; its hashtable is never read.
				if( index == 0 )
				{
					//	null button 
					_buttons.Add( new ButtonItem(null,null,null,null) );
				}
				else
				{
					GameObject button = Instantiate(ButtonTemplate, Vector3.zero, Quaternion.identity) as GameObject;
					button.transform.SetParent( ContentList.transform, false );

					RectTransform rectTrans = button.transform as RectTransform;
					// Buttons stack downward from the top starting at entry 1: with a template
					// height of 100 and spacing 25, entry 1 sits at y 0, entry 2 at -125 and entry
					// 3 at -250.
					rectTrans.anchoredPosition = new Vector2( rectTrans.anchoredPosition.x, -(index-1) * (rectTrans.rect.height+ButtonSpacing) );
					rectTrans.localScale = new Vector3(1.0f,1.0f,1.0f);

					button.SetActive( true );

					// The casts unbox exactly, so partCount must be stored as an int and edited as
					// a bool, or the cast throws InvalidCastException.
					string category			= (string)data["category"];
					int partCount 			= (int)data["partCount"];
					bool edited				= (bool)data["edited"];
					List<string> partTypes	= (List<string>)data["partTypes"];

					Text labelCmp = button.GetComponentInChildren<Text>();
					if( labelCmp != null )
						labelCmp.text = category.ToUpper() + " (" + partCount.ToString() + ")";

					BigIconButtonBehavior buttonCmp = button.GetComponent<BigIconButtonBehavior>();
					if( buttonCmp != null )
					{
						// The id sent back on click is the entry's index as text, which
						// OnCategoryClickHandler parses back.
						Hashtable buttonData = new Hashtable();
						buttonData["id"] = index.ToString();
						buttonCmp.SetData( buttonData );

						buttonCmp.ApplyTheme();
						buttonCmp.OnClick = OnCategoryClickHandler;
					}

					_buttons.Add( new ButtonItem(button,buttonCmp,labelCmp,partTypes) );
				}

				index += 1;
			}

			RectTransform rTransform = ContentList.transform as RectTransform;
			// index now equals aData.Count, so the height covers Count-1 buttons: four entries
			// with height 100 and spacing 25 give 3 × 125 = 375.
			rTransform.SetSizeWithCurrentAnchors( RectTransform.Axis.Vertical, ((float)(index-1))*((ButtonTemplate.transform as RectTransform).rect.height+ButtonSpacing) );


			//	update the edited status
			index = 0;
			// A second pass over the same data; SetCategoryEdited ignores indexes not in _buttons,
			// so it can only run once the items exist.
			foreach( Hashtable data in aData )
			{
				if( index != 0 )
				{
					bool edited = (bool)data["edited"];
					SetCategoryEdited( index, edited );
				}

				index += 1;
			}
		}

		public void Clear()
		{
			//	destroy our existing buttons
			foreach( ButtonItem buttonData in _buttons )
			{
				if( buttonData.button != null )
					Destroy( buttonData.button );
			}

			_buttons.Clear();
		}

		public void SetUIData( Hashtable data )
		{
			if( data == null )
				return;

			// The title text is read from a nested hashtable, data["title"]["label"].
			if( _titleLabel != null && data.ContainsKey("title") )
				_titleLabel.text = (string)( (Hashtable)data["title"] )["label"];
		}

		void OnCategoryClickHandler( string id )
		{
			// Convert.ToInt32 throws FormatException on a non-numeric id before the range check is
			// reached.
			int index = System.Convert.ToInt32(id);
			if( index < 0 || index >= _buttons.Count )
				return;

			// Index 0 is the placeholder and does nothing.
			if( index == 0 )
			{
			}
			else if( index == 1 )
			{
				// With a color panel, entry 1 announces the mode change first, then shows the
				// panel, and does not report its part types; without one it acts like any other
				// category.
				if( HasColorPanel == true )
				{
					//	call our method directly to let our facade/owner know we are swapping modes
					if( OnColorCategoryChanged != null )
						OnColorCategoryChanged();

					//	the 'color' category has everything, show the color panel
					if( OnShowColorOptions != null )
						OnShowColorOptions(true);
				}
				else
				{
					if( OnCategorySelected != null )
						OnCategorySelected(_buttons[index].partTypes,index);
				}
			}
			else
			{
				// Other categories hide the color panel before reporting their part types and
				// index.
				if( OnShowColorOptions != null )
					OnShowColorOptions(false);

				if( OnCategorySelected != null )
					OnCategorySelected(_buttons[index].partTypes,index);
			}
		}

		/// <summary>
		/// Marks a category as edited by swapping its button colors and bolding its label;
		/// out-of-range indexes and the placeholder change nothing.
		/// </summary>
		public void SetCategoryEdited( int index, bool edited )
		{
			if( index < 0 || index >= _buttons.Count )
				return;

			if( _buttons[index].buttonCmp != null )
				_buttons[index].buttonCmp.SwapColors(edited);

			if( _buttons[index].labelCmp != null )
				_buttons[index].labelCmp.fontStyle = edited ? FontStyle.Bold : FontStyle.Normal;
		}
	}
}
