// Stand-in for UnityEngine.EventSystems: the pointer and drag handler interfaces and the pointer event
// data that the host's taps (Host.Click) hand to them.
namespace UnityEngine.EventSystems
{
	public interface IEventSystemHandler { }
	public interface IPointerEnterHandler : IEventSystemHandler { void OnPointerEnter(PointerEventData eventData); }
	public interface IPointerExitHandler : IEventSystemHandler { void OnPointerExit(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IBeginDragHandler : IEventSystemHandler { void OnBeginDrag(PointerEventData eventData); }
	public interface IDragHandler : IEventSystemHandler { void OnDrag(PointerEventData eventData); }
	public interface IEndDragHandler : IEventSystemHandler { void OnEndDrag(PointerEventData eventData); }

	/// <summary>Base of the data handed to event handlers.</summary>
	public class BaseEventData
	{
	}

	/// <summary>One pointer's event: the screen position and the camera of the press (null, as for an overlay canvas).</summary>
	public class PointerEventData : BaseEventData
	{
		public Vector2 position;
		public Camera pressEventCamera;
	}
}
