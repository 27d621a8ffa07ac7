/*
 * Draws a DataGridView cell as a horizontal gradient bar whose length follows the cell's numeric
 * value, read as a percentage from 0 to 100. The column only supplies the cell template. The cell
 * paints the normal background and borders without text, then fills the bar inside a 5-pixel
 * margin.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using LumosLIB.Tools;
using System.Windows.Forms.VisualStyles;

namespace Lumos.GUI.Controls
{
    public class DataGridViewProgressColumn : DataGridViewColumn
    {
        public DataGridViewProgressColumn()
            : base(new DataGridViewProgressCell())
        { }
    }

    public class DataGridViewProgressCell : DataGridViewTextBoxCell
    {
        public DataGridViewProgressCell()
            : base()
        {
            Style.Format = "0%";
            ProgressBarColor = Color.Green;
        }

        public Color ProgressBarColor { get; set; }

        /// <summary>
        /// Returning null means the cell hosts no editing control, so the bar is display-only.
        /// </summary>
        public override Type EditType { get { return null; } }

        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, int rowIndex, DataGridViewElementStates cellState, object value, object formattedValue, string errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {

            // The base call paints the background, borders and selection with empty values, so no
            // text appears under the bar.
            base.Paint(graphics, clipBounds, cellBounds, rowIndex, cellState, "", "",
                        errorText, cellStyle, advancedBorderStyle, paintParts);

            double valuePercent = Convert.ToDouble(value);
            valuePercent /= 100;
            valuePercent = valuePercent.Limit(0, 1);
            if (valuePercent >= 0 && valuePercent <= 1)
            {
                Rectangle pBounds = new Rectangle();
                pBounds.X = cellBounds.X + 5;
                pBounds.Y = cellBounds.Y + 5;
                // Example: a 110x30 cell holding 50 gives fraction 0.5 and a bar at offset (5,5)
                // that is 50 wide and 20 high.
                pBounds.Width = (int)((cellBounds.Width - 10) * valuePercent);
                pBounds.Height = cellBounds.Height - 10;

                if (pBounds.Width > 0)
                {
                    using (Brush
                        brush = new LinearGradientBrush(pBounds, Color.White, ProgressBarColor, LinearGradientMode.Vertical))
                    {
                        graphics.FillRectangle(brush, pBounds); // draw value
                        graphics.DrawRectangle(Pens.DimGray, pBounds); // draw border
                    }
                }

            }

        }
    }
}
