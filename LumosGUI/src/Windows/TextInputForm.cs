/*
 * Builds a fixed-size modal dialog in code with a label, a text box and two buttons whose
 * DialogResult closes the form. Headline and InputText pass straight through to the label and the
 * text box, so the caller sets them before ShowDialog and reads InputText afterwards.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows
{
	/// <summary>
	/// Asks for one line of text: Headline tells what to enter, InputText holds the text (preset
	/// and answer); OK (Enter) or Cancel (Esc) close it.
	/// </summary>
	public class TextInputForm : LumosForm
	{
		private readonly Label lHeadline;
		private readonly TextBox tbInput;
		private readonly Button bOK;
		private readonly Button bCancel;

		public TextInputForm()
		{
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			ShowInTaskbar = false;
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(340, 105);

			lHeadline = new Label { Location = new Point(12, 12), Size = new Size(316, 20) };
			tbInput = new TextBox { Location = new Point(12, 38), Width = 316 };
			bOK = new Button { Location = new Point(172, 70), Size = new Size(75, 25), DialogResult = DialogResult.OK };
			bCancel = new Button { Location = new Point(253, 70), Size = new Size(75, 25), DialogResult = DialogResult.Cancel };
			AcceptButton = bOK;
			CancelButton = bCancel;
			Controls.AddRange(new Control[] { lHeadline, tbInput, bOK, bCancel });

			Text = T._("Input");
			bOK.Text = T._("OK");
			bCancel.Text = T._("Cancel");
		}

		public string Headline
		{
			get { return lHeadline.Text; }
			set { lHeadline.Text = value; }
		}

		public string InputText
		{
			get { return tbInput.Text; }
			set { tbInput.Text = value; }
		}

		protected override void OnShown(EventArgs e)
		{
			base.OnShown(e);
			// The preset text is selected when the form appears, so typing replaces it, and focus
			// starts in the box.
			tbInput.SelectAll();
			tbInput.Focus();
		}
	}
}
