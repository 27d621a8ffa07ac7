/*
 * Adds tool tip content to a tool strip button: title, help URL and image each sit in a field
 * whose setter raises ToolTipContentChanged; the text part is the inherited ToolTipText, which
 * raises no such event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LumosControls.Theme;

namespace LumosControls.Controls.ToolStrip
{
	/// <summary>The GUI's ToolStripButton with a rich tool tip (title, text, image, help link).</summary>
	public class LumosToolStripButton : ToolStripButton, IVisualToolTipComponent
	{
		public LumosToolStripButton()
		{
		}

		public LumosToolStripButton(string text) : base(text)
		{
		}

		private string toolTipTitle, toolTipHelpURL;
		private Image toolTipImage;

		/// <summary>
		/// Raised on every set, even with an unchanged or null value.
		/// </summary>
		public string ToolTipTitle { get { return toolTipTitle; } set { toolTipTitle = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }
		public string ToolTipHelpURL { get { return toolTipHelpURL; } set { toolTipHelpURL = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }
		public Image ToolTipImage { get { return toolTipImage; } set { toolTipImage = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }

		public event EventHandler ToolTipContentChanged;
	}
}
