using System.Drawing;
using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>The themed check box; <see cref="Draw"/> paints the same 16x16 box into grid cells.</summary>
	public class LumosCheckBox : CheckBox
	{
		public const int BoxSize = 16;

		/// <summary>Draws a check box of <see cref="BoxSize"/> pixels with its top left corner at x, y.</summary>
		public static void Draw(Graphics g, Color checkedSignColor, Color innerBackColor, Color borderColor, CheckState state, int x, int y)
		{
			var box = new Rectangle(x, y, BoxSize - 1, BoxSize - 1);
			using (var back = new SolidBrush(innerBackColor))
				g.FillRectangle(back, box);
			using (var border = new Pen(borderColor))
				g.DrawRectangle(border, box);
			if (state == CheckState.Checked) {
				using (var sign = new Pen(checkedSignColor, 2f))
					g.DrawLines(sign, new[] { new Point(x + 4, y + 8), new Point(x + 7, y + 11), new Point(x + 12, y + 4) });
			} else if (state == CheckState.Indeterminate) {
				using (var sign = new SolidBrush(checkedSignColor))
					g.FillRectangle(sign, x + 4, y + 4, BoxSize - 8, BoxSize - 8);
			}
		}
	}
}
