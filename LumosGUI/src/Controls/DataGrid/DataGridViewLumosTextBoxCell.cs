/*
 * Text box cell that edits through DataGridAdvancedTextBox and tells it whether editing began with
 * a click in this cell, so that Left and Right then move the caret instead of the current cell.
 */
using System;

using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using LumosControls.Controls;

using Lumos.GUI.Themes;

namespace Lumos.GUI.Controls.DataGrid
{
    class DataGridViewLumosTextBoxCell : DataGridViewTextBoxCell
    {
        public override Type EditType
        {
            get
            {
                return typeof(DataGridAdvancedTextBox);
            }
        }

        private bool ClickFlag { get; set; }

        public override void InitializeEditingControl(int rowIndex, 
            object initialFormattedValue, 
            DataGridViewCellStyle dataGridViewCellStyle)
        {
            base.InitializeEditingControl(rowIndex, initialFormattedValue, dataGridViewCellStyle);

            var atb = DataGridView.EditingControl as DataGridAdvancedTextBox;
            if (atb != null)
                atb.Text = (Value ?? string.Empty).ToString();

            if (atb != null)
                atb.TakeCursor = ClickFlag;

            if (atb != null)
            {
                // Removing before adding keeps one subscription when the same editing control is
                // initialized again; the handler is static, so the removal matches no matter which
                // cell attached it.
                atb.KeyDown -= Atb_KeyDown;
                atb.KeyDown += Atb_KeyDown;
            }
        }

        private static void Atb_KeyDown(object sender, KeyEventArgs e)
        {
            // Only plain Return or Escape ends the edit, since KeyData includes modifier keys.
            if (e.KeyData == Keys.Return || e.KeyData == Keys.Escape)
                (sender as IDataGridViewEditingControl)?.EditingControlDataGridView?.EndEdit();
        }

        protected override void OnClick(DataGridViewCellEventArgs e)
        {
            ClickFlag = true;
            base.OnClick(e);
        }

        protected override void OnLeave(int rowIndex, bool throughMouseClick)
        {
            ClickFlag = false;
            base.OnLeave(rowIndex, throughMouseClick);
        }
    }
}
