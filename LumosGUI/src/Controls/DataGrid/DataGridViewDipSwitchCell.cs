using System;
using System.Drawing;
using System.Windows.Forms;
using DMXLIB;

namespace Lumos.GUI.Controls.DataGrid
{
    /// <summary>
    /// A simple, custom cell to draw DIP switches.
    /// </summary>
    internal class DataGridViewDipSwitchCell : DataGridViewCell, IDataGridViewEditingCell
    {
        /// <summary>
        /// Stored and exposed through DipControl; nothing in this cell reads it during painting.
        /// </summary>
        private bool x_ControlMode = true;
        private bool x_SelectMode = false;

        private int i_DipCount = 9;
        /// <summary>
        /// These three arrays must always hold DipCount entries; the DipCount setter reallocates
        /// all of them together.
        /// </summary>
        private Rectangle[] dipRectangles = new Rectangle[9];
        private char[] switchPos = new char[9];
        private bool[] switchSelected = new bool[9];

        private bool editingControlValueChanged;

        private const int FONT_SIZE = 6;
        private const int TEXT_HEIGHT = 10;
        private const int SWITCH_OFFSET = 6;
        private const int WHITE_SWITCH_OFFSET = 4;

        /// <summary>
        /// Initializes a new instance of the <see cref="DataGridViewDipSwitchCell"/> class.
        /// </summary>
        public DataGridViewDipSwitchCell()
        {
            // Starts at 0 so that DipValue's cast to int does not fail on a fresh cell.
            this.Value = 0;
        }

        /// <summary>
        /// Paints the current cell.
        /// </summary>
        /// <param name="graphics">The <see cref="Graphics"/> to paint with.</param>
        /// <param name="clipBounds">The bounds in which to paint.</param>
        /// <param name="cellBounds">The bounds of the cell.</param>
        /// <param name="rowIndex">The index of the row in which the cell is painted.</param>
        /// <param name="cellState">A <see cref="DataGridViewElementStates"/> value specifying the state of the cell.</param>
        /// <param name="value">The cell value.</param>
        /// <param name="formattedValue">The cell value, formatted for rendering.</param>
        /// <param name="errorText">The error text that describes the cell's state.</param>
        /// <param name="cellStyle">A <see cref="DataGridViewCellStyle"/> that specifies the appearance of the cell.</param>
        /// <param name="advancedBorderStyle">The advanced border style of the cell.</param>
        /// <param name="paintParts">A value indicating which parts of the cell to paint.</param>
        protected override void Paint(Graphics graphics, Rectangle clipBounds, Rectangle cellBounds, Int32 rowIndex, DataGridViewElementStates cellState, Object value, Object formattedValue, String errorText, DataGridViewCellStyle cellStyle, DataGridViewAdvancedBorderStyle advancedBorderStyle, DataGridViewPaintParts paintParts)
        {
            // One slot per switch plus one for the "On" label; e.g. a 100 px wide cell with 9
            // switches gives 10 px per slot.
            var switchInterval = cellBounds.Width / (double)(this.DipCount + 1);

            // Below TEXT_HEIGHT per slot the labels and switches would overlap, so only the notice
            // is drawn.
            if (switchInterval < TEXT_HEIGHT)
            {
                this.DrawMessage(graphics, cellBounds);
            }
            else
            {
                // One pixel is taken off the bottom so the 2 px grid line drawn below is not
                // covered by the background.
                var paintingCellBounds = new Rectangle(
                    cellBounds.X,
                    cellBounds.Y,
                    cellBounds.Width,
                    cellBounds.Height - 1);

                this.DrawBackground(graphics, paintingCellBounds);
                this.DrawText(graphics, paintingCellBounds);
                this.DrawSwitches(graphics, paintingCellBounds);
            }

            // Drawn in both branches so every row keeps its separator line, including when the
            // notice is shown.
            using (var pen = new Pen(this.DataGridView.GridColor, 2))
            {
                graphics.DrawLine(pen, cellBounds.Left, cellBounds.Bottom, cellBounds.Right, cellBounds.Bottom);
            }
        }

        /// <summary>
        /// The cell's formatted value type.
        /// </summary>
        public override Type FormattedValueType
        {
            get
            {
                return typeof(int);
            }
        }

        /// <summary>
        /// Editing cell's formatted value.
        /// </summary>
        public Object EditingCellFormattedValue
        {
            get
            {
                // The editing value is the same number the switches show, so editing and display
                // cannot disagree.
                return this.DipValue;
            }

            set
            {
                // Throws if the grid hands over anything but a boxed int, which matches
                // FormattedValueType.
                this.DipValue = (int)value;
            }
        }

        /// <summary>
        /// Gets or sets whether the editing cell's value has changed.
        /// </summary>
        public bool EditingCellValueChanged
        {
            get
            {
                return this.editingControlValueChanged;
            }

            set
            {
                this.editingControlValueChanged = value;
            }
        }

        /// <summary>
        /// Gets the formatted value of the cell during editing.
        /// </summary>
        /// <param name="context">The context of the value.</param>
        /// <returns></returns>
        public Object GetEditingCellFormattedValue(DataGridViewDataErrorContexts context)
        {
            // PrepareEditingCellForEdit below is empty because there is no separate editing
            // control to prepare.
            return this.EditingCellFormattedValue;
        }

        /// <summary>
        /// Prepares the cell for editing.
        /// </summary>
        /// <param name="selectAll">Notifies if the control's content should be selected.</param>
        public void PrepareEditingCellForEdit(Boolean selectAll)
        {
        }

        /// <summary>
        /// Draws a message telling that the cell is too small.
        /// </summary>
        /// <param name="graphics">The <see cref="Graphics"/> in which to paint the message.</param>
        /// <param name="clipRectangle">The rectangle in which to paint.</param>
        private void DrawMessage(Graphics graphics, Rectangle clipRectangle)
        {
            using (Brush brush = new SolidBrush(Color.White))
            {
                using (Font font = new Font(FontFamily.GenericSansSerif, 6F, FontStyle.Regular))
                    graphics.DrawString("Control to small", font, brush, clipRectangle);
            }
        }

        /// <summary>
        /// Draws the background.
        /// </summary>
        /// <param name="graphics">The <see cref="Graphics"/> in which to paint the background.</param>
        /// <param name="clipRectangle">The rectangle in which to paint.</param>
        private void DrawBackground(Graphics graphics, Rectangle clipRectangle)
        {
            using (Brush brush = new SolidBrush(Color.FromArgb(23,111,175)))
            {
                graphics.FillRectangle(brush, clipRectangle);
            }
        }

        /// <summary>
        /// Draws the label 'On' and the switch numbers.
        /// </summary>
        /// <param name="graphics">The <see cref="Graphics"/> in which to paint the labels.</param>
        /// <param name="clipRectangle">The rectangle in which to paint.</param>
        private void DrawText(Graphics graphics, Rectangle clipRectangle)
        {
            // Must use the same slot width as Paint and DrawSwitch so that labels line up under
            // their switches.
            double switchInterval = clipRectangle.Width / (double) (this.DipCount + 1);

            using (Brush brush = new SolidBrush(Color.White))
            {
                using (Font font = new Font(FontFamily.GenericSansSerif, FONT_SIZE, FontStyle.Regular))
                for (int i = 0; i <= this.DipCount; i++)
                {
                    // Slot 0 carries the "On" label and slots 1..DipCount carry the switch
                    // numbers, so numbering starts at 1.
                    string text = i == 0 ? "On" : i.ToString();

                    Rectangle rectangle = new Rectangle();
                    rectangle.X = clipRectangle.X + (int)(i * switchInterval);

                    // Text width is estimated as FONT_SIZE per character; e.g. a 10 px slot and
                    // "On" give (10 - 12) / 2 = -1, so the label is not shifted.
                    int centerOffset = (int)(switchInterval - (text.Length * FONT_SIZE)) / 2;

                    if (centerOffset > 0)
                    {
                        rectangle.X += centerOffset;
                    }

                    rectangle.Y = clipRectangle.Y + clipRectangle.Height - TEXT_HEIGHT;
                    rectangle.Width = (int)switchInterval;
                    rectangle.Height = TEXT_HEIGHT;

                    graphics.DrawString(text, font, brush, rectangle);
                }
            }
        }

        /// <summary>
        /// Draws the switches.
        /// </summary>
        /// <param name="graphics">The <see cref="Graphics"/> in which to paint the switches.</param>
        /// <param name="clipRectangle">The rectangle in which to paint.</param>
        private void DrawSwitches(Graphics graphics, Rectangle clipRectangle)
        {
            // Convert value to string
            string mask = Convert.ToString(this.DipValue, 2).PadLeft(this.DipCount, '0');

            // Draw switches
            for (int i = 1; i <= this.DipCount; i++)
            {
                // Switch 1 reads the last character, the lowest bit; e.g. with "000000101"
                // switches 1 and 3 are down.
                this.DrawSwitch(graphics, clipRectangle, i, mask[this.DipCount - i] == '1');
                // Records each switch position as the character '0' or '1', indexed from 0.
                this.switchPos[i - 1] = mask[this.DipCount - i];
            }
        }

        /// <summary>
        /// Draws a switch.
        /// </summary>
        /// <param name="graphics">The <see cref="Graphics"/> in which to paint the switch.</param>
        /// <param name="clipRectangle">The rectangle in which to paint.</param>
        /// <param name="index">The index of the switch, starting at 1.</param>
        /// <param name="down">True if drawing a down-pointing switch; otherwise, false.</param>
        private void DrawSwitch(Graphics graphics, Rectangle clipRectangle, int index, bool down)
        {
            // Every repaint clears the selection flag for the switch being drawn.
            this.switchSelected[index - 1] = false;

            var switchWidth = clipRectangle.Width / (double)(this.DipCount + 1);

            // Draw wire behind dip
            Rectangle wireRectangle = new Rectangle();

            // The wire is 3 px wide at most and narrows when a slot leaves less than 2 *
            // SWITCH_OFFSET of margin.
            wireRectangle.Width = Math.Min((int)(switchWidth - (SWITCH_OFFSET * 2)), 3);
            wireRectangle.Height = clipRectangle.Height - (SWITCH_OFFSET * 2) - TEXT_HEIGHT;
            // Centred in slot "index"; slot 0 is the label column, so the switches start one slot
            // to the right.
            wireRectangle.X = clipRectangle.X + (int)(index * switchWidth + (switchWidth - wireRectangle.Width) / 2);
            wireRectangle.Y = clipRectangle.Y + SWITCH_OFFSET;

            // The gradient is reversed for a down switch so that the dark end sits on the side
            // where the knob is.
            if (wireRectangle.Width > 0 && wireRectangle.Height > 0)
            using (var gradientBrush = new System.Drawing.Drawing2D.LinearGradientBrush(wireRectangle, down ? Color.Black : Color.White, down ? Color.White : Color.Black, System.Drawing.Drawing2D.LinearGradientMode.Vertical))
            {
                graphics.FillRectangle(gradientBrush, wireRectangle);
            }

            // Draw dip
            using (Brush brush = new SolidBrush(Color.White))
            {
                Rectangle dipRectangle = new Rectangle();

                // The knob is a square of at most 7 px; in very narrow slots this size can turn
                // zero or negative.
                dipRectangle.Height = dipRectangle.Width = Math.Min((int)(switchWidth - (WHITE_SWITCH_OFFSET * 2)), 7);
                dipRectangle.X = clipRectangle.X + (int)(index * switchWidth + (switchWidth - dipRectangle.Width) / 2);
                dipRectangle.Y = clipRectangle.Y + SWITCH_OFFSET - 2;

                if (down)
                {
                    // A down knob sits just above the label strip, and an up knob sits near the
                    // top edge.
                    dipRectangle.Y = clipRectangle.Y + clipRectangle.Height - TEXT_HEIGHT - WHITE_SWITCH_OFFSET - dipRectangle.Height;
                }

                graphics.FillRectangle(brush, dipRectangle);

                // Keeps each knob's drawn bounds so they can be looked up later by switch index.
                this.dipRectangles[index - 1] = dipRectangle;
            }
        }

        /// <summary>
        /// Gets or sets the value of the current cell as a number.
        /// </summary>
        public int DipValue
        {
            get
            {
                return (int)this.Value;
            }
            set
            {
                // Negative values are dropped without a change, so the previous value is kept.
                if (value < 0) return;

                int dmxValue = value;
                // Values are wrapped into 0..UNIVERSE_SIZE-1. A nonzero multiple of UNIVERSE_SIZE
                // wraps to 0.
                if (dmxValue >= LumosDMXConstants.UNIVERSE_SIZE)
                    dmxValue %= LumosDMXConstants.UNIVERSE_SIZE;

                this.Value = dmxValue;

                // A cell that is not yet part of a grid has nothing to repaint.
                if (this.DataGridView != null)
                    this.DataGridView.InvalidateCell(this.ColumnIndex, this.RowIndex);
            }
        }

        /// <summary>
        /// Gets or sets the control/monitor mode of the cell.
        /// </summary>
        public bool DipControl
        {
            get
            {
                return x_ControlMode;
            }
            set
            {
                x_ControlMode = value;
            }
        }

        /// <summary>
        /// Gets or sets whether value changes should be animated.
        /// </summary>
        public bool SelectAnimation
        {
            get
            {
                return x_SelectMode;
            }
            set
            {
                x_SelectMode = value;
            }
        }

        /// <summary>
        /// Gets or sets the number of Dip Switches to draw.
        /// </summary>
        public int DipCount
        {
            get
            {
                return i_DipCount;
            }
            set
            {
                // Zero switches are refused because the painting code divides by DipCount + 1 and
                // pads to DipCount.
                if (value <= 0)
                    throw new ArgumentOutOfRangeException("value", "Value must be greater than 0.");

                i_DipCount = value;
                // Replacing the arrays drops the stored switch rectangles, positions and
                // selections until the next paint.
                dipRectangles = new Rectangle[value];
                switchPos = new char[value];
                switchSelected = new bool[value];

                if (this.DataGridView != null)
                    this.DataGridView.InvalidateCell(this.ColumnIndex, this.RowIndex);
            }
        }
    }
}
