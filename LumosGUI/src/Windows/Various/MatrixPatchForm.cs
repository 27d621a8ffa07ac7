/*
 * Shows a MatrixPatching as an editable grid, one grid cell per array cell. Setting Patching
 * rebuilds the grid; CellValidating accepts only whole numbers of 0 or more, and CellEndEdit
 * writes each accepted value straight back into the array. The device name in the title is looked
 * up once over the connection and is optional.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.Devices;
using LumosControls.Controls;
using org.symefen.lumos.Kernel.Devices;
using I18n = LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.Various
{
    /// <summary>
    /// Edits the patch of a device's matrix: one cell per matrix cell holding the number of the
    /// pixel that drives it (0 = none). OK keeps the edited patch.
    /// </summary>
    public class MatrixPatchForm : LumosForm
    {
        private readonly DataGridView grid;
        private readonly LumosButton buttonOK;
        private readonly LumosButton buttonCancel;
        private MatrixPatching patching;

        /// <param name="deviceId">the device whose matrix is patched (shown in the title); may be null</param>
        public MatrixPatchForm(string deviceId)
        {
            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false,
                SelectionMode = DataGridViewSelectionMode.CellSelect,
                RowHeadersWidth = 50,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            // Validation runs before EndEdit, so EndEdit only sees values that passed it.
            grid.CellValidating += Grid_CellValidating;
            grid.CellEndEdit += Grid_CellEndEdit;
            buttonOK = new LumosButton { DialogResult = DialogResult.OK, Width = 75 };
            buttonCancel = new LumosButton { DialogResult = DialogResult.Cancel, Width = 75 };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.Add(buttonCancel);
            buttons.Controls.Add(buttonOK);
            Controls.Add(grid);
            Controls.Add(buttons);
            // No AcceptButton is set, so Enter does not close the form.
            CancelButton = buttonCancel;
            ClientSize = new Size(500, 400);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            string deviceName = null;
            // The name is only for the title: a null id, no connection, an unknown device or any
            // exception leaves it null and the plain title is used.
            try
            {
                if (deviceId != null && ConnectionManager.getInstance().Connected)
                {
                    IDeviceFacade device = ConnectionManager.getInstance().GuiSession.GetDeviceByID(deviceId);
                    deviceName = device == null ? null : device.Name;
                }
            }
            catch (Exception ex)
            {
                log.Debug("Device name not available: {0}", ex.Message);
            }
            Text = deviceName == null ? I18n.T._("Matrix Patch") : I18n.T._("Matrix Patch: {0}", deviceName);
            buttonOK.Text = I18n.T._("OK");
            buttonCancel.Text = I18n.T._("Cancel");
        }

        /// <summary>The patch edited (the form works on the object given).</summary>
        public MatrixPatching Patching
        {
            get { return patching; }
            set
            {
                // Edits are written into this object as each cell is left, not when OK is pressed.
                patching = value;
                FillGrid();
            }
        }

        private void FillGrid()
        {
            grid.Rows.Clear();
            grid.Columns.Clear();
            if (patching == null)
                return;
            // Dimension 0 is rows, dimension 1 columns; headers count from 1 and the array from 0,
            // so grid row 2, column 3 holds Cells[1, 2].
            int rows = patching.Cells.GetLength(0), columns = patching.Cells.GetLength(1);
            for (int c = 0; c < columns; c++)
                grid.Columns.Add("c" + c, (c + 1).ToString());
            for (int r = 0; r < rows; r++)
            {
                int index = grid.Rows.Add();
                grid.Rows[index].HeaderCell.Value = (r + 1).ToString();
                for (int c = 0; c < columns; c++)
                    grid.Rows[index].Cells[c].Value = patching.Cells[r, c];
            }
        }

        private void Grid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            int value;
            // Text that is not a whole number, empty text included, or a value below 0 cancels the
            // edit and keeps the user in the cell.
            if (!int.TryParse(Convert.ToString(e.FormattedValue), out value) || value < 0)
                e.Cancel = true;
        }

        private void Grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (patching == null)
                return;
            int value;
            // Row and column indexes are used directly as array indexes; rows cannot be added or
            // deleted by the user.
            if (int.TryParse(Convert.ToString(grid.Rows[e.RowIndex].Cells[e.ColumnIndex].Value), out value))
                patching.Cells[e.RowIndex, e.ColumnIndex] = value;
        }
    }
}
