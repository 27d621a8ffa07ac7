using System.Drawing;
using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The themed combo box; its static helpers paint a closed combo box and its list items elsewhere (grid cells).</summary>
	public class LumosComboBox : ComboBox
	{
		public const int ButtonWidth = 16;

		/// <summary>Paints a closed combo box showing <paramref name="text"/> into the given bounds.</summary>
		public static void Draw(Graphics g, string text, int x, int y, int width, int height, Color borderColor, Color arrowColor, Color backColor, Color foreColor, Color buttonBackColor, Color highlightColor, Font font)
		{
			var bounds = new Rectangle(x, y, width - 1, height - 1);
			var button = new Rectangle(x + width - ButtonWidth - 1, y, ButtonWidth, height - 1);
			using (var back = new SolidBrush(backColor))
				g.FillRectangle(back, bounds);
			using (var buttonBack = new SolidBrush(buttonBackColor))
				g.FillRectangle(buttonBack, button);
			using (var border = new Pen(borderColor)) {
				g.DrawRectangle(border, bounds);
				g.DrawLine(border, button.Left, button.Top, button.Left, button.Bottom);
			}
			int cx = button.Left + button.Width / 2, cy = button.Top + button.Height / 2;
			using (var arrow = new SolidBrush(arrowColor))
				g.FillPolygon(arrow, new[] { new Point(cx - 4, cy - 2), new Point(cx + 4, cy - 2), new Point(cx, cy + 2) });
			var textBounds = new Rectangle(x + 2, y, width - ButtonWidth - 4, height);
			TextRenderer.DrawText(g, text ?? string.Empty, font, textBounds, foreColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
		}

		/// <summary>Paints one list item of an owner-drawn combo box, highlighted when selected.</summary>
		public static void _DrawItem(ComboBox box, DrawItemEventArgs e, Color highlightColor, Color backColor, Color foreColor)
		{
			if (e.Index < 0)
				return;
			bool selected = (e.State & DrawItemState.Selected) == DrawItemState.Selected;
			using (var back = new SolidBrush(selected ? highlightColor : backColor))
				e.Graphics.FillRectangle(back, e.Bounds);
			TextRenderer.DrawText(e.Graphics, box.GetItemText(box.Items[e.Index]), e.Font ?? box.Font, e.Bounds, foreColor, TextFormatFlags.VerticalCenter | TextFormatFlags.Left);
		}
	}
}
