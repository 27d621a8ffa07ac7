/*
 * Button with an expanded flag that flips on each click before Click handlers run. It draws a
 * two-segment chevron in the left padding, pointing up when expanded and down when collapsed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>A flat button with a chevron that toggles between expanded and collapsed on each click.</summary>
	public class ChevronButton : Button
	{
		private bool expanded;

		public ChevronButton()
		{
			TextAlign = ContentAlignment.MiddleLeft;
			// The 18-pixel left padding leaves room for the chevron, which is centred at x = 9.
			Padding = new Padding(18, 0, 0, 0);
		}

		public bool Expanded
		{
			get { return expanded; }
			set
			{
				// Setting the same value does nothing: no repaint and no event.
				if (expanded == value)
					return;
				expanded = value;
				Invalidate();
				OnExpandedChanged(EventArgs.Empty);
			}
		}

		public event EventHandler ExpandedChanged;

		protected virtual void OnExpandedChanged(EventArgs e)
		{
			ExpandedChanged?.Invoke(this, e);
		}

		protected override void OnClick(EventArgs e)
		{
			// Toggled before base.OnClick, so Click handlers already see the new state.
			Expanded = !Expanded;
			base.OnClick(e);
		}

		protected override void OnPaint(PaintEventArgs pevent)
		{
			base.OnPaint(pevent);
			// With Height 24, cy is 12 and the collapsed chevron runs through (5,10), (9,14) and
			// (13,10).
			int cx = 9, cy = Height / 2;
			var pts = expanded
				? new[] { new Point(cx - 4, cy + 2), new Point(cx, cy - 2), new Point(cx + 4, cy + 2) }
				: new[] { new Point(cx - 4, cy - 2), new Point(cx, cy + 2), new Point(cx + 4, cy - 2) };
			// A disabled button draws the chevron in GrayText.
			using (var pen = new Pen(Enabled ? ForeColor : SystemColors.GrayText, 2f))
				pevent.Graphics.DrawLines(pen, pts);
		}
	}
}
