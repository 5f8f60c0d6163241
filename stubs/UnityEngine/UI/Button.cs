// Stand-in for UnityEngine.UI.Button: a tap (IPointerClickHandler, sent by Host.Click) calls onClick when interactable.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public class Button : Selectable, IPointerClickHandler
	{
		public class ButtonClickedEvent : UnityEvent { }

		private readonly ButtonClickedEvent _OnClick = new ButtonClickedEvent();

		public ButtonClickedEvent onClick { get { return _OnClick; } }

		public virtual void OnPointerClick(PointerEventData eventData)
		{
			if (TakesInput())
				_OnClick.Invoke();
		}
	}
}
