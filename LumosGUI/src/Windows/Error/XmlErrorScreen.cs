using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using LumosControls.Controls;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.Error
{
    /// <summary>
    /// Shows an error in an XML file (for example a DDF): the message above, the XML below with
    /// line numbers and the lines the error is in marked.
    /// </summary>
    public class XmlErrorScreen : LumosForm
    {
        private readonly TextBox tbMessage;
        private readonly RichTextBox rtbXml;
        private readonly LumosButton bClose;
        private int[] selectedLines = new int[0];
        private string displayedXml = string.Empty;

        public XmlErrorScreen()
        {
            tbMessage = new TextBox { Dock = DockStyle.Top, Height = 60, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical };
            rtbXml = new RichTextBox { Dock = DockStyle.Fill, ReadOnly = true, WordWrap = false, Font = new Font(FontFamily.GenericMonospace, 9f), DetectUrls = false };
            bClose = new LumosButton { Dock = DockStyle.Bottom, Height = 30, DialogResult = DialogResult.OK };
            Controls.Add(rtbXml);
            Controls.Add(tbMessage);
            Controls.Add(bClose);
            AcceptButton = CancelButton = bClose;
            ClientSize = new Size(720, 520);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = T._("XML Error");
            bClose.Text = T._("Close");
        }

        public string ErrorMessage
        {
            get { return tbMessage.Text; }
            set { tbMessage.Text = value ?? string.Empty; }
        }

        /// <summary>The numbers (1-based) of the lines the error is in.</summary>
        public int[] SelectedLines
        {
            get { return selectedLines; }
            set
            {
                selectedLines = value ?? new int[0];
                ShowXml();
            }
        }

        public string DisplayedXML
        {
            get { return displayedXml; }
            set
            {
                displayedXml = value ?? string.Empty;
                ShowXml();
            }
        }

        private void ShowXml()
        {
            string[] lines = displayedXml.Replace("\r\n", "\n").Split('\n');
            int width = lines.Length.ToString().Length;
            rtbXml.Clear();
            rtbXml.Text = string.Join("\n", lines.Select((l, i) => (i + 1).ToString().PadLeft(width) + "  " + l));
            int first = -1;
            foreach (int line in selectedLines.Where(l => l >= 1 && l <= lines.Length).Distinct())
            {
                int start = rtbXml.GetFirstCharIndexFromLine(line - 1);
                if (start < 0)
                    continue;
                rtbXml.Select(start, rtbXml.Lines[line - 1].Length);
                rtbXml.SelectionBackColor = Color.LightCoral;
                if (first < 0 || start < first)
                    first = start;
            }
            rtbXml.Select(Math.Max(first, 0), 0);
            rtbXml.ScrollToCaret();
        }
    }
}
