/*
 * Check box cell that paints its own themed check box glyph, centered in the cell, instead of the
 * standard one.
 */
using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.VisualStyles;

using Lumos.GUI.Themes;

namespace Lumos.GUI.Controls.DataGrid
{
    public class DataGridLumosCheckBoxCell : DataGridViewCheckBoxCell
    {
        public DataGridLumosCheckBoxCell() : base() { }
        public DataGridLumosCheckBoxCell(bool threeState) : base(threeState) { }

        protected override void Paint(Graphics graphics,
            Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates elementState, object value,
            object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            // tile cell background
            using (SolidBrush backBrush = new SolidBrush(cellStyle.BackColor))
                graphics.FillRectangle(backBrush, cellBounds);

            // The glyph state comes from the cell's Value, not the value argument; only a boxed
            // true is drawn checked, so false, null or any other value draws unchecked.
            AbstractGUITheme theme = ThemeManager.getInstance().SelectedTheme;
            // Subtracting 8 from the center centers the 16-pixel glyph: a 100x20 cell at (0,0)
            // puts it at (42,2).
            LumosControls.Controls.LumosCheckBox.Draw(graphics,
                theme.CheckBoxCheckedSignColor,
                theme.CheckBoxInnerBackColor,
                theme.CheckBoxBorderColor,
                (Value is bool && (bool)Value) ? CheckState.Checked : CheckState.Unchecked,
                cellBounds.X + cellBounds.Width / 2 - 8, cellBounds.Y + cellBounds.Height / 2 - 8
                ); // hard coded size is original render in native user interfaces (16x16px)
        }
    }
}
