// Stand-in for the RichTextBoxLinks library's RichTextBoxEx: a read-only rich text box in which
// pieces of text can be inserted as links; a click on a link raises LinkClicked with its text.
// Only the members the GUI calls.
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace RichTextBoxLinks
{
	public class RichTextBoxEx : RichTextBox
	{
		private readonly List<KeyValuePair<int, string>> links = new List<KeyValuePair<int, string>>();

		public RichTextBoxEx()
		{
			DetectUrls = false;
		}

		/// <summary>Removes the text and all links.</summary>
		public new void Clear()
		{
			links.Clear();
			base.Clear();
		}

		/// <summary>Appends <paramref name="text"/> as a link (blue, underlined).</summary>
		public void InsertLink(string text)
		{
			if (string.IsNullOrEmpty(text))
				return;
			int start = TextLength;
			AppendText(text);
			links.Add(new KeyValuePair<int, string>(start, text));
			Select(start, text.Length);
			SelectionColor = Color.Blue;
			SelectionFont = new Font(Font, FontStyle.Underline);
			Select(TextLength, 0);
			SelectionColor = ForeColor;
			SelectionFont = Font;
		}

		/// <summary>The link at the character under <paramref name="location"/>, or null.</summary>
		public string LinkAt(Point location)
		{
			int index = GetCharIndexFromPosition(location);
			foreach (var link in links)
				if (index >= link.Key && index < link.Key + link.Value.Length)
					return link.Value;
			return null;
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			base.OnMouseClick(e);
			string link = e.Button == MouseButtons.Left ? LinkAt(e.Location) : null;
			if (link != null)
				OnLinkClicked(new LinkClickedEventArgs(link));
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			Cursor = LinkAt(e.Location) != null ? Cursors.Hand : Cursors.IBeam;
		}
	}
}
