// Stand-in for UnityEngine.UI.Selectable (with its ColorBlock and SpriteState): the interactable flag,
// transition colours and sprites kept as set; no visual state changes.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
	public struct ColorBlock
	{
		public Color normalColor;
		public Color highlightedColor;
	}

	public struct SpriteState
	{
		public Sprite highlightedSprite;
		public Sprite pressedSprite;
		public Sprite disabledSprite;
	}

	[RequireComponent(typeof(RectTransform))]
	public class Selectable : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
	{
		private bool _Interactable = true;
		private ColorBlock _Colors = new ColorBlock { normalColor = Color.white, highlightedColor = new Color(0.96f, 0.96f, 0.96f, 1f) };
		private SpriteState _SpriteState;
		private Graphic _TargetGraphic;

		/// <summary>The component's own flag; IsInteractable() also honours the CanvasGroups above it.</summary>
		public bool interactable { get { return _Interactable; } set { _Interactable = value; } }
		public ColorBlock colors { get { return _Colors; } set { _Colors = value; } }
		public SpriteState spriteState { get { return _SpriteState; } set { _SpriteState = value; } }
		public Graphic targetGraphic { get { return _TargetGraphic; } set { _TargetGraphic = value; } }

		/// <summary>True when the flag is set and no CanvasGroup on this object or a parent disallows interaction.</summary>
		public bool IsInteractable()
		{
			if (!_Interactable)
				return false;
			for (Transform t = transform; t != null; t = t.parent)
			{
				CanvasGroup group = t.GetComponent<CanvasGroup>();
				if (group != null && !group.interactable)
					return false;
			}
			return true;
		}

		/// <summary>Active in the hierarchy, enabled and interactable: able to take a tap.</summary>
		internal bool TakesInput()
		{
			return enabled && gameObject.activeInHierarchy && IsInteractable();
		}

		/// <summary>Gives this control the focus; without a keyboard or a highlight to draw, nothing follows from it.</summary>
		public virtual void Select()
		{
		}

		/// <summary>A press selects the control, so the nearest control, not a handler above it, takes the press.</summary>
		public virtual void OnPointerDown(PointerEventData eventData)
		{
			if (TakesInput())
				Select();
		}

		public virtual void OnPointerUp(PointerEventData eventData)
		{
		}
	}
}
