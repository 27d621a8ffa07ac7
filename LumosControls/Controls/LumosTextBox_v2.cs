/*
 * A text box that carries its own tool tip content (title, text, help URL, image) and reports
 * every change of it through ToolTipContentChanged, so a tool tip shown for it can be rebuilt.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LumosControls.Theme;

namespace LumosControls.Controls
{
	/// <summary>The themed text box with a rich tool tip.</summary>
	public class LumosTextBox_v2 : TextBox, IVisualToolTipComponent
	{
		private string toolTipTitle, toolTipText, toolTipHelpURL;
		private Image toolTipImage;

		/// <summary>
		/// Each setter stores the value and then raises the event on every set, even when the value
		/// is unchanged or null.
		/// </summary>
		public string ToolTipTitle { get { return toolTipTitle; } set { toolTipTitle = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }
		public string ToolTipText { get { return toolTipText; } set { toolTipText = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }
		public string ToolTipHelpURL { get { return toolTipHelpURL; } set { toolTipHelpURL = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }
		public Image ToolTipImage { get { return toolTipImage; } set { toolTipImage = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }

		public event EventHandler ToolTipContentChanged;
		/// <summary>Colour of the text cursor; the native caret keeps the system colour.</summary>
		public Color CursorColor { get; set; } = Color.Black;

		public void SelectAllText()
		{
			SelectAll();
		}
	}
}
