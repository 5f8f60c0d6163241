// Stand-in for UnityEngine.UI.Toggle: isOn kept; a change calls onValueChanged; a tap flips it when interactable.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Toggle : Selectable, IPointerClickHandler
	{
		public class ToggleEvent : UnityEvent<bool> { }

		private readonly ToggleEvent _OnValueChanged = new ToggleEvent();
		private bool _IsOn;

		public ToggleEvent onValueChanged { get { return _OnValueChanged; } }

		/// <summary>Setting a new value calls onValueChanged with it; setting the same value does nothing.</summary>
		public bool isOn
		{
			get { return _IsOn; }
			set
			{
				if (_IsOn == value)
					return;
				_IsOn = value;
				_OnValueChanged.Invoke(value);
			}
		}

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (TakesInput())
				isOn = !isOn;
		}
	}
}
