/*
 * Drives a three-field day, month and year entry where each field is reached through its own
 * button. A button click focuses its field, hides the placeholder of an empty field and disables
 * the button until editing ends. Ending the edit range-checks the number, tints the text white or
 * red, re-enables the button, restores the placeholder and raises OnDateEdited. Start wires these
 * handlers, so the inspector fields must be set before it runs.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.view.components.ui
{
	public class DateInput : MonoBehaviour
	{
		public InputField 					DayValue;
		public InputField 					MonthValue;
		public InputField 					YearValue;

		public Button 						DayButton;
		public Button 						MonthButton;
		public Button						YearButton;

		public delegate void				OnDateEditedType();
		public OnDateEditedType 			OnDateEdited;

		/// <summary>
		/// Default text tint, replaced in Start by the day field's normal color; Reset and the
		/// button handlers restore the text to it.
		/// </summary>
		private Color						_valueColor 			= Color.gray;
		private string 						_dayValuePlaceholder 	= string.Empty;
		private string 						_monthValuePlaceholder 	= string.Empty;
		private string 						_yearValuePlaceholder 	= string.Empty;

		void Start() {
			if (DayValue != null) {
				_valueColor = DayValue.colors.normalColor;
				// The entered string is discarded; the handlers read the field's text directly.
				DayValue.onValueChange.AddListener((string a) => OnDayValueChanged());
				DayValue.onEndEdit.AddListener((string a) => OnDayValueEndEdit());
			}
			if (MonthValue != null) {
				MonthValue.onValueChange.AddListener((string a) => OnMonthValueChanged());
				MonthValue.onEndEdit.AddListener((string a) => OnMonthValueEndEdit());
			}
			if (YearValue != null) {
				YearValue.onValueChange.AddListener((string a) => OnYearValueChanged());
				YearValue.onEndEdit.AddListener((string a) => OnYearValueEndEdit());
			}

			if (DayButton != null) {
				DayButton.onClick.AddListener(() => OnDayButtonClicked());
			}
			if (MonthButton != null) {
				MonthButton.onClick.AddListener(() => OnMonthButtonClicked());
			}
			if (YearButton != null) {
				YearButton.onClick.AddListener(() => OnYearButtonClicked());
			}
		}

		/// <summary>
		/// Stores the placeholder strings and writes them to each field's placeholder, which is
		/// expected to be a Text component.
		/// </summary>
		public void SetPlaceholders(string dayPlaceholder, string monthPlaceholder, string yearPlaceholder) {
			_dayValuePlaceholder 	= dayPlaceholder;
			_monthValuePlaceholder 	= monthPlaceholder;
			_yearValuePlaceholder 	= yearPlaceholder;

			if (DayValue != null) {
				(DayValue.placeholder as Text).text = _dayValuePlaceholder;
			}
			if (MonthValue != null) {
				(MonthValue.placeholder as Text).text = _monthValuePlaceholder;
			}
			if (YearValue != null) {
				(YearValue.placeholder as Text).text = _yearValuePlaceholder;
			}
		}

		private void OnDayButtonClicked()
		{
			// The placeholder is hidden only when the field is empty; the matching end-edit
			// handler turns it back on.
			if (DayValue != null && string.IsNullOrEmpty(DayValue.text)) {
				DayValue.placeholder.gameObject.SetActive(false);
			}
			DayValue.Select();
			DayValue.textComponent.color = _valueColor;
			if (DayButton != null) {
				// Disabled while its field is being edited; the matching end-edit handler
				// re-enables it.
				DayButton.interactable = false;
			}
		}
		private void OnMonthButtonClicked()
		{
			if (MonthValue != null && string.IsNullOrEmpty(MonthValue.text)) {
				MonthValue.placeholder.gameObject.SetActive(false);
			}
			MonthValue.Select();
			MonthValue.textComponent.color = _valueColor;
			if (MonthButton != null) {
				MonthButton.interactable = false;
			}
		}
		private void OnYearButtonClicked()
		{
			if (YearValue != null && string.IsNullOrEmpty(YearValue.text)) {
				YearValue.placeholder.gameObject.SetActive(false);
			}
			YearValue.Select();
			YearValue.textComponent.color = _valueColor;
			if (YearButton != null) {
				YearButton.interactable = false;
			}
		}

		private void OnDayValueChanged()
		{
		}
		private void OnDayValueEndEdit()
		{
			if (DayValue == null) {
				return;
			}
			// Check whether day value is valid
			int value = 0;
			// A value that does not parse leaves the text color as it was, but OnDateEdited is
			// still raised below.
			bool isValid = int.TryParse(DayValue.text, out value);
			if (isValid) {
				// The day is checked only against 1 to 31, with no regard to month or year: 31
				// passes even with month 2.
				isValid = (value > 0 && value <= 31);
				DayValue.textComponent.color = isValid ? Color.white : Color.red;
			}

			if (DayButton != null) {
				DayButton.interactable = true;
			}

			DayValue.placeholder.gameObject.SetActive(true);

			if (OnDateEdited != null) {
				OnDateEdited();
			}
		}
		private void OnMonthValueChanged()
		{
		}
		private void OnMonthValueEndEdit()
		{
			if (MonthValue == null) {
				return;
			}
			// Check whether month value is valid
			int value = 0;
			bool isValid = int.TryParse(MonthValue.text, out value);
			if (isValid) {
				// Accepts 1 to 12.
				isValid &= (value > 0 && value <= 12);
				MonthValue.textComponent.color = isValid ? Color.white : Color.red;
			}

			if (MonthButton != null) {
				MonthButton.interactable = true;
			}

			MonthValue.placeholder.gameObject.SetActive(true);
			
			if (OnDateEdited != null) {
				OnDateEdited();
			}
		}
		private void OnYearValueChanged()
		{
		}
		private void OnYearValueEndEdit()
		{
			if (YearValue == null) {
				return;
			}
			// Check whether year value is valid
			int value = 0;
			bool isValid = int.TryParse(YearValue.text, out value);
			if (isValid) {
				// Accepts only the current clock year or the next one, read from local time when
				// editing ends.
				isValid &= (value>= DateTime.Now.Year && value <= DateTime.Now.Year + 1);
				YearValue.textComponent.color = isValid ? Color.white : Color.red;
			}

			if (YearButton != null) {
				YearButton.interactable = true;
			}

			YearValue.placeholder.gameObject.SetActive(true);
			
			if (OnDateEdited != null) {
				OnDateEdited();
			}
		}

		/// <summary>
		/// Clears the text and restores the default tint; placeholders and button states are left
		/// as they are.
		/// </summary>
		public void Reset() {
			if (DayValue != null) {
				DayValue.textComponent.color = _valueColor;
				DayValue.text = string.Empty;
			}
			if (MonthValue != null) {
				MonthValue.textComponent.color = _valueColor;
				MonthValue.text = string.Empty;
			}
			if (YearValue != null) {
				YearValue.textComponent.color = _valueColor;
				YearValue.text = string.Empty;
			}
		}

		public string GetDisplayedDate()
		{
			// Joins the raw texts with slashes and no validation: day "5" with empty month and
			// year gives "5//".
			return DayValue.text + "/" + MonthValue.text + "/" + YearValue.text;
		}

		public bool IsValidDate()
		{
			return false;
		}
	}
}
