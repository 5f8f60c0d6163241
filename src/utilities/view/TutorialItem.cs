using UnityEngine;
using UnityEngine.UI;

namespace alsanex.ralleria.utilities.view
{
	/// <summary>
	/// A tutorial hint on a view: a GameObject with a Text somewhere below it, shown and hidden
	/// as a whole.
	/// </summary>
	public class TutorialItem
	{
		private GameObject _Item;
		private Text _Label;

		/// <summary>
		/// Wraps a hint object; with aHideAtStart set the hint is hidden until Show(true).
		/// </summary>
		/// <param name="aItem">The hint object.</param>
		/// <param name="aHideAtStart">Hide the hint now.</param>
		public TutorialItem(GameObject aItem, bool aHideAtStart)
		{
			_Item = aItem;
			_Label = aItem != null ? aItem.GetComponentInChildren<Text>() : null;

			if(aHideAtStart)
			{
				Show(false);
			}
		}

		/// <summary>
		/// Sets the hint's text.
		/// </summary>
		public void SetLabel(string aText)
		{
			if(_Label != null)
			{
				_Label.text = aText;
			}
		}

		/// <summary>
		/// Shows or hides the hint.
		/// </summary>
		public void Show(bool aShow)
		{
			if(_Item != null)
			{
				_Item.SetActive(aShow);
			}
		}
	}
}
