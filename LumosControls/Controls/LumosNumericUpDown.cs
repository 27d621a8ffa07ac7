using System;
using System.Linq;
using System.Drawing;
using System.Windows.Forms;
using LumosControls.Theme;

namespace LumosControls.Controls
{
	/// <summary>The themed numeric up-down box with a rich tool tip.</summary>
	public class LumosNumericUpDown : NumericUpDown, IVisualToolTipComponent
	{
		private string toolTipTitle, toolTipText, toolTipHelpURL;
		private Image toolTipImage;

		public string ToolTipTitle { get { return toolTipTitle; } set { toolTipTitle = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }
		public string ToolTipText { get { return toolTipText; } set { toolTipText = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }
		public string ToolTipHelpURL { get { return toolTipHelpURL; } set { toolTipHelpURL = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }
		public Image ToolTipImage { get { return toolTipImage; } set { toolTipImage = value; ToolTipContentChanged?.Invoke(this, EventArgs.Empty); } }

		public event EventHandler ToolTipContentChanged;
		/// <summary>Colour of the text cursor; the native caret keeps the system colour.</summary>
		public Color CursorColor { get; set; } = Color.Black;

		private TextBox EditBox { get { return Controls.OfType<TextBox>().FirstOrDefault(); } }

		/// <summary>Length of the selected text in the edit box.</summary>
		public int SelectionLength
		{
			get { var box = EditBox; return box != null ? box.SelectionLength : 0; }
			set { var box = EditBox; if (box != null) box.SelectionLength = value; }
		}

		/// <summary>
		/// Mono's NumericUpDown leaves ChangingText set when the text is already the number's (no TextChanged clears it, e.g.
		/// after the designer set Text), and then takes the next typed change for its own: Value ignores what was typed.
		/// </summary>
		protected override void UpdateEditText()
		{
			base.UpdateEditText();
			ChangingText = false;
		}

		/// <summary>Selects the whole text, so typing replaces the number.</summary>
		public void SelectAllText()
		{
			Select(0, Text.Length);
		}
	}
}
