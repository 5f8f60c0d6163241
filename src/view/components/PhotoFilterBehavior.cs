/*
 * Drives a photo filter panel: a back and a done button, a bike logo with a name, and a radio
 * group of filter buttons with a label naming the chosen filter. Awake looks up each part by child
 * path and hooks the buttons and radio group to local handlers; SetUIData then fills in button
 * data and filter names and selects filter 0. Both buttons report their id through the single
 * OnClick callback. A selection change updates the label and raises OnApplyFilter with the filter
 * index, which also indexes _filterNames.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.UI;

using alsanex.ralleria.view.components.ui_themers;

namespace alsanex.ralleria.view.components
{
	internal class PhotoFilterBehavior : MonoBehaviour 
	{
		// types for our event classes
		public delegate void OnMenuButtonClickType(string id);
		public delegate void OnApplyFilterType( int index );

		//	callbacks
		public OnMenuButtonClickType OnClick;
		public OnApplyFilterType OnApplyFilter;


		/// <summary>
		/// Each child reference stays null when its path is missing, and every later use checks for
		/// null first.
		/// </summary>
		SmallIconButtonBehavior _backButton;
		BigIconButtonBehavior _doneButton;

		Image _bikeLogo;
		Text _bikeName;
		Image _bikeLogoBackground;

		RadioButtonGroupBehavior _filtersRadioGroup;
		Text _filterName;

		/// <summary>
		/// Labels of the filters, in the order given to SetUIData; a filter index from the radio
		/// group reads its label here.
		/// </summary>
		List<string> _filterNames = new List<string>();
		



		// Use this for initialization
		void Awake()
		{
			Transform t = null;

			//	back button
			t = this.transform.Find("BackButton");
			_backButton = t != null ? t.gameObject.GetComponent<SmallIconButtonBehavior>() : null;
			if( _backButton != null )
			{
				_backButton.OnClick = OnClickHandler;
			}

			//	done button
			t = this.transform.Find("DoneButton");
			_doneButton = t != null ? t.gameObject.GetComponent<BigIconButtonBehavior>() : null;
			if( _doneButton != null )
			{
				_doneButton.OnClick = OnClickHandler;
			}

			//	bike logo
			t = this.transform.Find("Logo/Logo");
			_bikeLogo = t != null ? t.gameObject.GetComponent<Image>() : null;

			//	logo background
			t = this.transform.Find("Logo/Background");
			_bikeLogoBackground = t != null ? t.gameObject.GetComponent<Image>() : null;

			//	bike name
			t = this.transform.Find("Logo/Name");
			_bikeName = t != null ? t.gameObject.GetComponent<Text>() : null;

			//	filters
			t = this.transform.Find("FilterButtonGroup");
			_filtersRadioGroup = t != null ? t.gameObject.GetComponent<RadioButtonGroupBehavior>() : null;			
			if( _filtersRadioGroup != null )
			{
				_filtersRadioGroup.OnSelectionChanged = OnFilterSelectionChanged;
			}
		
			t = this.transform.Find("FilterButtonGroup/Label");
			_filterName = t != null ? t.gameObject.GetComponent<Text>() : null;			
		}

		/// <summary>
		/// data must not be null; the back and done entries are cast to Hashtable and passed on as
		/// they are. The back button is themed here, while the done button is themed only in
		/// ApplyTheme.
		/// </summary>
		public void SetUIData( Hashtable data )
		{
			if( _backButton != null )
			{
				_backButton.SetData( (Hashtable)data["backButton"] );
				_backButton.ApplyTheme();
			}

			if( _doneButton != null )
			{
				_doneButton.SetData( (Hashtable)data["doneButton"] );
			}

			if( _bikeLogoBackground != null )
			{
				GameObject gameObject = _bikeLogoBackground.gameObject;
				SpriteThemer themer = gameObject.GetComponent<SpriteThemer>();
				if( themer != null )
					themer.ApplyTheme();
			}

			// Names are added after those already held rather than replacing them; each item is a
			// hashtable whose "label" is the name.
			if( data.Contains("filterNames") == true )
			{
				ArrayList items = (ArrayList)data["filterNames"];
				for( int i=0; i < items.Count; i ++ )
				{
					Hashtable item = (Hashtable)items[i];
					
					_filterNames.Add( (string)item["label"] );
				}
			}

			if( _filtersRadioGroup != null )
			{
				// Themes the ActiveImage of each filter button through its SpriteThemer when one
				// is present.
				for( int i=0; i < _filtersRadioGroup.ButtonCount; i ++ )
				{
					GameObject buttonGo = _filtersRadioGroup.GetButton( i );
					if( buttonGo != null )
					{
						Transform t = buttonGo.transform.Find("ActiveImage");
						if( t != null )
						{
							GameObject gameObject = t.gameObject;
							SpriteThemer themer = gameObject.GetComponent<SpriteThemer>();
							if( themer != null )
								themer.ApplyTheme();
						}
					}
				}
			}

			// Shows the first filter's name and raises OnApplyFilter(0) if any names are loaded;
			// with none, nothing happens.
			OnFilterSelectionChanged( 0, 0 );
		}

		public void ApplyTheme()
		{
			if( _doneButton != null )
			{
				_doneButton.ApplyTheme();		
			}
		}


		void OnClickHandler( string id )
		{
			//	send a notification for the button click 
			if( OnClick != null )
				OnClick( id );
		}

		/// <summary>
		/// A null logo keeps the current sprite, while the name is set in every case.
		/// </summary>
		public void SetBikeLogo( Sprite logo, string bikeName )
		{
			if( _bikeLogo != null && logo != null )
				_bikeLogo.sprite = logo;

			if( _bikeName != null )
				_bikeName.text = bikeName;
		}

		public void SetSelectedFilter( int index )
		{
			if( _filtersRadioGroup != null )
			{
				// Only sets the radio group's selection; whether that reaches
				// OnFilterSelectionChanged depends on RadioButtonGroupBehavior.
				_filtersRadioGroup.Selected = index;
			}
		}

		void OnFilterSelectionChanged( int fromIndex, int toIndex )
		{
			// fromIndex is not used; an index outside the loaded names changes nothing and raises
			// no callback.
			if( toIndex < 0 || toIndex >= _filterNames.Count )
				return;
			
			string filter = _filterNames[toIndex];
			if( _filterName != null )
				_filterName.text = filter;

			if( OnApplyFilter != null )
				OnApplyFilter(toIndex);
		}
	}

}
