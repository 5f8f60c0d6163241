// Stand-in for UnityEngine.UI.Text: keeps the text and its font settings; lays out and draws nothing.
namespace UnityEngine.UI
{
	public class Text : Graphic
	{
		private string _Text = string.Empty;
		private Font _Font;
		private int _FontSize = 14;
		private FontStyle _FontStyle = FontStyle.Normal;
		private bool _ResizeTextForBestFit;
		private int _ResizeTextMinSize = 10;
		private int _ResizeTextMaxSize = 40;
		private HorizontalWrapMode _HorizontalOverflow = HorizontalWrapMode.Wrap;
		private VerticalWrapMode _VerticalOverflow = VerticalWrapMode.Truncate;

		/// <summary>The shown text; null is kept as the empty string, as Unity does.</summary>
		public virtual string text { get { return _Text; } set { _Text = value ?? string.Empty; } }
		/// <summary>
		/// These setters only store the value; Unity's Text setters also mark the label's mesh and
		/// layout dirty so it gets rebuilt.
		/// </summary>
		public Font font { get { return _Font; } set { _Font = value; } }
		public int fontSize { get { return _FontSize; } set { _FontSize = value; } }
		public FontStyle fontStyle { get { return _FontStyle; } set { _FontStyle = value; } }
		public bool resizeTextForBestFit { get { return _ResizeTextForBestFit; } set { _ResizeTextForBestFit = value; } }
		public int resizeTextMinSize { get { return _ResizeTextMinSize; } set { _ResizeTextMinSize = value; } }
		public int resizeTextMaxSize { get { return _ResizeTextMaxSize; } set { _ResizeTextMaxSize = value; } }
		public HorizontalWrapMode horizontalOverflow { get { return _HorizontalOverflow; } set { _HorizontalOverflow = value; } }
		public VerticalWrapMode verticalOverflow { get { return _VerticalOverflow; } set { _VerticalOverflow = value; } }
	}
}
