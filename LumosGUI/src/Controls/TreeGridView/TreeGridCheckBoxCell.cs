/*
 * Check-box cell that toggles its value when a click lands inside a 13-by-13 box centred in the
 * cell, before the base click handling runs.
 */
using System.Drawing;
using System.Windows.Forms;

using Lumos.GUI.Controls.DataGrid;

namespace Lumos.GUI.Controls.TreeGridView
{
    internal class TreeGridCheckBoxCell : DataGridLumosCheckBoxCell
    {
        protected override void OnMouseClick(DataGridViewCellMouseEventArgs e)
        {
            Size checkBoxSize = new Size(13, 13);

            // Example: a 100 by 20 cell puts the box at X 43, Y 3.
            Rectangle checBoxRectangle = new Rectangle
            {
                Y = (Size.Height - checkBoxSize.Height) / 2,
                X = (Size.Width - checkBoxSize.Width) / 2,
                Size = checkBoxSize
            };

            if (checBoxRectangle.Contains(e.Location))
            {
                // Any value other than true, null included, becomes true.
                if (object.Equals(Value, true))
                    Value = false;
                else
                    Value = true;
            }

            base.OnMouseClick(e);
        }

        protected override bool SetValue(int rowIndex, object value)
        {
            return base.SetValue(rowIndex, value);
        }
    }
}
