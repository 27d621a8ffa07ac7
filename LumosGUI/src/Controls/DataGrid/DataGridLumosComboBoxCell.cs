/*
 * Combo box cell that paints itself in the themed combo box look and uses DataGridLumosComboBox as
 * its editor.
 */
using System;

using System.Windows.Forms;
using System.Drawing;
using System.Windows.Forms.VisualStyles;

using LumosControls.Controls;

using Lumos.GUI.Themes;

namespace Lumos.GUI.Controls.DataGrid
{
    class DataGridLumosComboBoxCell : DataGridViewComboBoxCell
    {
        public override Type EditType
        {
            get
            {
                // The grid creates or reuses an editing control of this type when the cell enters
                // edit mode.
                return typeof(DataGridLumosComboBox);
            }
        }


        protected override void Paint(Graphics graphics,
            Rectangle clipBounds, Rectangle cellBounds, int rowIndex,
            DataGridViewElementStates elementState, object value,
            object formattedValue, string errorText,
            DataGridViewCellStyle cellStyle,
            DataGridViewAdvancedBorderStyle advancedBorderStyle,
            DataGridViewPaintParts paintParts)
        {
            AbstractGUITheme Theme = ThemeManager.getInstance().SelectedTheme;
            // Paint draws only the combo box look from the cell's Value (null shows as empty text)
            // in the grid's font; base painting is skipped.
            LumosControls.Controls.LumosComboBox.Draw(graphics, (Value ?? string.Empty).ToString(), cellBounds.X, cellBounds.Y, cellBounds.Width, cellBounds.Height, Theme.ComboBoxBorderColor, Theme.ComboBoxArrowColor, Theme.ComboBoxBackColor, Theme.ForeColor, Theme.ComboBoxButtonBackColor, Theme.ComboBoxHighlightColor, DataGridView.Font);
        }
    }
}
