/*
 * Gives a tool strip combo box tool tip content: title, help URL and image, each raising
 * ToolTipContentChanged when set, next to the inherited ToolTipText, which raises no such event.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using LumosControls.Theme;

namespace LumosControls.Controls.ToolStrip
{
	/// <summary>The GUI's tool strip combo box with a rich tool tip (title, text, image, help link).</summary>
	public class LumosToolStripComboBox : ToolStripComboBox, IVisualToolTipComponent
	{
		public LumosToolStripComboBox()
		{
		}

		/// <summary>
		/// The string is the item's Name, not text shown in the box.
		/// </summary>
		public LumosToolStripComboBox(string name) : base(name)
		{
		}

		private string toolTipTitle, toolTipHelpURL;
		private Image toolTipImage;

		public string ToolTipTitle { get { return toolTipTitle; } set { toolTipTitle = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }
		public string ToolTipHelpURL { get { return toolTipHelpURL; } set { toolTipHelpURL = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }
		public Image ToolTipImage { get { return toolTipImage; } set { toolTipImage = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }

		public event EventHandler ToolTipContentChanged;
	}
}
