/*
 * Runs a row of radio-style buttons that it finds by child name under this object and keeps track
 * of which one is selected. Awake looks up the children "RadioButton_0", "RadioButton_1" and so
 * on, stopping at the first missing index. For each one it caches the images, the optional label
 * and the optional input button, and hooks the button's clicks to OnRadioButtonClicked. Every
 * selection change goes through SetSelected, which redraws the buttons and then raises
 * OnSelectionChanged with the old and new index. Labels passed to SetLabels before Awake are
 * stored and applied once the buttons exist. Label colours follow the theme only after ApplyTheme
 * has stored one.
 */
using alsanex.ralleria.model.vo;
using alsanex.ralleria.view.components.ui_themers;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

using Image = UnityEngine.UI.Image;
using Object = UnityEngine.Object;
using Color = UnityEngine.Color;
using Text = UnityEngine.UI.Text;
using Debug = UnityEngine.Debug;
using Button = UnityEngine.UI.Button;

using System;
using System.Collections;
using System.Collections.Generic;

namespace alsanex.ralleria.view.components
{
	public class RadioButtonGroupBehavior : MonoBehaviour
{
		public delegate void OnSelectionChangedType(int fromIndex, int toIndex);
		public OnSelectionChangedType OnSelectionChanged;
		
		// Members

		struct RADIO_BUTTON
		{
			public GameObject gameObject;
			public GameObject activeImage;
			public GameObject inactiveImage;
			public Text label;
			public Button buttonCmp;
		}
		
		[SerializeField] public bool CanHaveNoSelection = true;
		[SerializeField] public bool HideInactiveImage = true;
		
		private ArrayList _labelData;

		private RadioGroupThemeVO _theme;

		private int _selected = -1;
		private List<RADIO_BUTTON> _buttons = new List<RADIO_BUTTON>();

		// Interface properties

		public int Selected { get { return this._selected; } set { this.SetSelected(value); } }
		public int ButtonCount { get { return this._buttons.Count; } }
		
		// Interface

		public void Awake ()
		{
			_buttons.Clear();
			
			Transform button = null;

			int i = 0;
			// Lookup stops at the first gap: children RadioButton_0, RadioButton_1 and
			// RadioButton_3 yield two buttons.
			button = this.gameObject.transform.Find("RadioButton_" + i);
			while (button)
			{
				RADIO_BUTTON b = new RADIO_BUTTON();
				b.gameObject = button.gameObject;
				// Each RadioButton_ child must have ActiveImage and InactiveImage children; Label
				// and InputButton are optional.
				b.activeImage = button.gameObject.transform.Find("ActiveImage").gameObject;
				b.inactiveImage = button.gameObject.transform.Find("InactiveImage").gameObject;
				b.buttonCmp = null;
				
				Transform l = button.gameObject.transform.Find("Label");
				if (l != null )
				{
					b.label = l.gameObject.GetComponent<Text>();
				}
				
				Transform ib = b.gameObject.transform.Find("InputButton");
				if (ib != null )
				{
					var buttonCmp = ib.gameObject.GetComponent<Button>();
					if (buttonCmp != null)
					{
						b.buttonCmp = buttonCmp;
						// Copying i per iteration gives each listener its own index; capturing i
						// itself would hand every listener the final loop count.
						int buttonIndex = 0;
						buttonIndex = i;
						buttonCmp.onClick.AddListener(() => {
							this.OnRadioButtonClicked(buttonIndex);
						});
					}
				}
				
				_buttons.Add (b);
				
				i++;
				button = gameObject.transform.Find("RadioButton_" + i);
			}
			
			// The starting selection is set directly, so no OnSelectionChanged is raised for it.
			_selected = this.CanHaveNoSelection ? -1 : 0;
			this.UpdateButtonStates();
			
			if (_labelData != null)
			{
				SetLabels(_labelData);
			}
		}
		
		public void ApplyTheme()
		{
			RadioGroupThemer themer = this.gameObject.GetComponent<RadioGroupThemer>();
			
			if (themer != null)
			{
				// Only stores the theme; label colours change on the next UpdateButtonStates.
				_theme = (RadioGroupThemeVO)themer.ApplyTheme();
			}
		}

// Implementation

		private void UpdateButtonStates()
		{
			int i = 0;
			foreach (RADIO_BUTTON b in _buttons)
			{
				// A button lacking either image keeps its current look untouched.
				if (b.activeImage != null && b.inactiveImage != null)
				{
					b.activeImage.SetActive (i == this._selected);
					if (this.HideInactiveImage)
					{
						b.inactiveImage.SetActive (i != this._selected);
					}
					else
					{
						b.inactiveImage.SetActive(true);
					}
					
					if (b.label != null && _theme != null)
					{
						// The selected label takes the theme's invertColor and the others take its
						// normal color. The whole colour is assigned, so any alpha dimming from
						// SetInteractable may be replaced.
						b.label.color = ((i == this._selected) ? _theme.labelTheme.colorTheme.invertColor : _theme.labelTheme.colorTheme.color);
					}
				}
				
				++i;
			}
		}

		private void OnRadioButtonClicked(int i)
		{
			if (CanHaveNoSelection)
			{
				// Clicking the selected button clears the selection to -1. Without
				// CanHaveNoSelection, a repeat click does nothing because SetSelected ignores an
				// unchanged index.
				SetSelected(i == this._selected ? -1 : i);
			}
			else
			{
				SetSelected(i);
			}
		}
		
		public void SetLabels(ArrayList labels)
		{
			this._labelData = labels;
			
			// Extra labels or extra buttons are skipped. Each label entry is cast to string.
			int numLabels = Mathf.Min(labels.Count, _buttons.Count);
			for (int i = 0; i < numLabels; ++i)
			{
				if (_buttons[i].gameObject != null)
				{
					Text text = _buttons[i].label;
					if (text != null)
					{
						text.text = (string)labels[i];
					}
				}
			}
		}
		
		private void SetSelected (int index)
		{
			// Any int is stored without a range check; an index outside the buttons shows every
			// button as unselected.
			if (this._selected != index)
			{
				int prevSel = this._selected;
				this._selected = index;
				this.UpdateButtonStates ();
				if (OnSelectionChanged != null)
				{
					OnSelectionChanged(prevSel, this._selected);
				}
			}
		}
		
		public void SetButtonVisible(int index, bool show)
		{
			if (index < 0 || index >= this._buttons.Count)
			{
				return;
			}
			// Does not change the selection or the layout; call SetButtonEvenSpacing afterwards to
			// re-spread the visible buttons.
			this._buttons[index].gameObject.SetActive(show);
		}
		
		public void SetButtonEvenSpacing()
		{
			// Get number of enabled buttons.
			int activeButtons = 0;
			for (int i = 0; i < this._buttons.Count; ++i)
			{
				if (this._buttons[i].gameObject.activeSelf)
				{
					++activeButtons;
				}
			}

			// Calculate the anchor poiont for each enabled button.
			int currentButton = 0;
			// With 3 of 4 buttons active, spacing is 1/3 and the anchors run 0–0.33, 0.33–0.67 and
			// 0.67–1. Hidden buttons keep their old anchors.
			float buttonSpacing = activeButtons > 0 ? 1.0f/activeButtons : 1.0f;
			for (int i = 0; i < this._buttons.Count; ++i)
			{
				if (this._buttons[i].gameObject.activeSelf)
				{
					RectTransform rt = this._buttons[i].gameObject.transform as RectTransform;
					rt.anchorMin = new Vector2(currentButton*buttonSpacing, 0.0f);
					rt.anchorMax = new Vector2((currentButton+1)*buttonSpacing, 1.0f);
					++currentButton;
				}
			}
		}
		
		public void SetInteractable(bool interactable)
		{
			for (int i = 0; i < this._buttons.Count; ++i)
			{
				if (this._buttons[i].activeImage != null)
				{
					Image image = this._buttons[i].activeImage.GetComponent<Image>();
					if (image != null)
					{
						Color c = image.color;
						// When not interactable, images and labels drop to half alpha and the
						// input button is disabled.
						c.a = interactable ? 1.0f : 0.5f;
						image.color = c;
					}
				}
				
				if (this._buttons[i].inactiveImage != null)
				{
					Image image = this._buttons[i].inactiveImage.GetComponent<Image>();
					if (image != null)
					{
						Color c = image.color;
						c.a = interactable ? 1.0f : 0.5f;
						image.color = c;
					}
				}
				
				if (this._buttons[i].label != null)
				{
					Text text = this._buttons[i].label.GetComponent<Text>();
					if (text != null)
					{
						Color c = text.color;
						c.a = interactable ? 1.0f : 0.5f;
						text.color = c;
					}
				}
				
				if (this._buttons[i].buttonCmp != null)
				{
					this._buttons[i].buttonCmp.interactable = interactable;
				}
			}
		}
		
		public GameObject GetButton(int index)
		{
			// Returns null for an index outside the found buttons.
			if (index < 0 || index >= this._buttons.Count)
			{
				return null;
			}
			else
			{
				return this._buttons[index].gameObject;
			}
		}
	}
}
