/*
 * Grid editing text box that decides which keys it keeps and which go to the hosting DataGridView,
 * and reports every text change to the grid. A mouse click inside the box sets TakeCursor, which
 * lets Left and Right move the caret instead of the grid's current cell; the owning cell can also
 * preset it when editing starts. Each text change marks the value changed and the current cell
 * dirty, so EditingControlDataGridView must be assigned before Text is first changed.
 */
using System;

using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using LumosControls.Controls;

using Lumos.GUI.Themes;

namespace Lumos.GUI.Controls.DataGrid
{
    class DataGridAdvancedTextBox : LumosTextBox_v2, IDataGridViewEditingControl
    {
        public DataGridAdvancedTextBox()
        {
            MouseClick += DataGridAdvancedTextBox_MouseClick;
        }

        void DataGridAdvancedTextBox_MouseClick(object sender, MouseEventArgs e)
        {
            TakeCursor = true;
        }

        public bool TakeCursor { get; set; }

        #region IDataGridViewEditingControl
        public void ApplyCellStyleToEditingControl(DataGridViewCellStyle dataGridViewCellStyle)
        {
        }

        public DataGridView EditingControlDataGridView { get; set; }

        public virtual object EditingControlFormattedValue
        {
            get { return Text; }
            // Only string values are kept: null, an empty string or any non-string value, such as
            // a boxed 5, gives an empty Text.
            set { Text = String.IsNullOrEmpty(value as String) ? String.Empty : value.ToString(); }
        }

        public int EditingControlRowIndex { get; set; }

        public bool EditingControlValueChanged { get; set; }

        public bool EditingControlWantsInputKey(Keys keyData, bool dataGridViewWantsInputKey)
        {
            // Any key combined with Control or Shift stays in the box, so Shift+Left selects text
            // even while TakeCursor is false.
            if ((keyData & Keys.Control) == Keys.Control || (keyData & Keys.Shift) == Keys.Shift)
                return true;

            switch (keyData)
            {
                case Keys.Left:
                case Keys.Right:
                    return TakeCursor;
                case Keys.Up:
                case Keys.Down:
                    // Up and Down are always left to the grid, so they move between rows during
                    // editing.
                    return false;
                default:
                    // Other keys stay in the box exactly when the grid itself does not want them.
                    return !dataGridViewWantsInputKey;
            }
        }

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // After the base handling, every key except End, Home, Return, Up, Down, Tab and
            // Escape is passed to OnKeyDown and reported as handled.
            var rv = base.ProcessCmdKey(ref msg, keyData);
            switch (keyData)
            {
                case Keys.End:
                case Keys.Home:
                case Keys.Return:
                case Keys.Up:
                case Keys.Down:
                case Keys.Tab:
                case Keys.Escape:
                    return rv;
            }
            OnKeyDown(new KeyEventArgs(keyData));
            return true;
        }

        public Cursor EditingPanelCursor { get { return Cursor; } }

        public object GetEditingControlFormattedValue(DataGridViewDataErrorContexts context)
        {
            return EditingControlFormattedValue;
        }

        public void PrepareEditingControlForEdit(bool selectAll)
        {
            if (selectAll)
                SelectAllText();
        }

        public bool RepositionEditingControlOnValueChange
        {
            get { return false; }
        }
        #endregion

        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            EditingControlValueChanged = true;
            EditingControlDataGridView.NotifyCurrentCellDirty(true);
        }
    }
}
