// Stand-in for UnityEngine.UI.InputField (Unity 4.6 names: onValueChange): keeps its text and shows it
// in its Text child; typing is done by the host (Host.Type), which sets text and then calls onEndEdit.
using UnityEngine.Events;

namespace UnityEngine.UI
{
	public class InputField : Selectable
	{
		public class SubmitEvent : UnityEvent<string> { }
		public class OnChangeEvent : UnityEvent<string> { }

		private readonly SubmitEvent _OnEndEdit = new SubmitEvent();
		private readonly OnChangeEvent _OnValueChange = new OnChangeEvent();
		private string _Text = string.Empty;
		private Text _TextComponent;
		private Graphic _Placeholder;

		public SubmitEvent onEndEdit { get { return _OnEndEdit; } }
		public OnChangeEvent onValueChange { get { return _OnValueChange; } }

		/// <summary>The label showing the text: the child "Text", made when the prefab has none.</summary>
		public Text textComponent
		{
			get { return _TextComponent != null ? _TextComponent : (_TextComponent = ChildText("Text")); }
			set { _TextComponent = value; }
		}

		/// <summary>The graphic shown while the text is empty: the child "Placeholder" (a Text), made when the prefab has none.</summary>
		public Graphic placeholder
		{
			get { return _Placeholder != null ? _Placeholder : (_Placeholder = ChildText("Placeholder")); }
			set { _Placeholder = value; }
		}

		/// <summary>The entered text (null kept as empty); a change calls onValueChange and updates the label.</summary>
		public string text
		{
			get { return _Text; }
			set
			{
				value = value ?? string.Empty;
				if (_Text == value)
					return;
				_Text = value;
				textComponent.text = value;
				placeholder.enabled = value.Length == 0;
				_OnValueChange.Invoke(value);
			}
		}

		private Text ChildText(string aName)
		{
			Transform child = transform.Find(aName);
			if (child == null)
			{
				GameObject go = new GameObject(aName);
				go.transform.SetParent(transform, false);
				child = go.transform;
			}
			Text label = child.GetComponent<Text>();
			return label != null ? label : child.gameObject.AddComponent<Text>();
		}
	}
}
