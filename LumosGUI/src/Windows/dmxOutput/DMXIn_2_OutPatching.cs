/*
 * Lets the user edit DMX-in to DMX-out mappings in a grid and send them to the kernel. Fill runs
 * on Load and copies each mapping from the kernel lookup into a MappingRow. While the user edits,
 * CellParsing turns typed text into DMXAddress values and CellFormatting turns them back into
 * text. On OK, Send writes the cell values back into each row's mapping and sends, as one array,
 * only the rows that have both addresses set.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using LumosControls.Controls;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.DMX;

namespace Lumos.GUI.Windows.dmxOutput
{
    /// <summary>
    /// Edits which DMX-in address is passed on to which DMX-out address (one row per mapping).
    /// The mappings are read from the kernel on opening (lookup /KernelPluginManager/DMXIn2OutMapping)
    /// and sent back with OK (command setDMXIn2OutMapping).
    /// </summary>
    public class DMXIn_2_OutPatching : LumosForm
    {
        public const string LOOKUP_MAPPING = "/KernelPluginManager/DMXIn2OutMapping";
        public const string COMMAND_SET_MAPPING = "setDMXIn2OutMapping";

        private readonly DataGridView grid;
        private readonly LumosButton bAdd;
        private readonly LumosButton bRemove;
        private readonly LumosButton bOK;
        private readonly LumosButton bCancel;

        public DMXIn_2_OutPatching()
        {
            // Both the automatic new-row line and Delete-key removal are off, so rows are added
            // and removed only through the Add and Remove buttons.
            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill,
                RowHeadersVisible = false
            };
            // Same column order as the cells of MappingRow: in, out.
            grid.Columns.Add("colIn", T._("DMX-In"));
            grid.Columns.Add("colOut", T._("DMX-Out"));
            // Cells store DMXAddress values rather than text; these two handlers convert between
            // the typed text and the stored value in both directions.
            grid.CellParsing += Grid_CellParsing;
            grid.CellFormatting += Grid_CellFormatting;
            // Attaching a handler suppresses the grid's default error dialog, and with
            // ThrowException false a value that fails to convert raises no exception either.
            grid.DataError += (s, e) => e.ThrowException = false;

            bAdd = new LumosButton { Width = 75 };
            bRemove = new LumosButton { Width = 75 };
            bOK = new LumosButton { DialogResult = DialogResult.OK, Width = 75 };
            bCancel = new LumosButton { DialogResult = DialogResult.Cancel, Width = 75 };
            // A new row starts with both addresses null, so Send leaves it out until both cells
            // hold an address.
            bAdd.Click += (s, e) => grid.Rows.Add(new MappingRow(new DMXIn_2_OutMapping()));
            bRemove.Click += (s, e) =>
            {
                // The selection is copied first because removing a row changes SelectedRows while
                // it is being enumerated.
                foreach (DataGridViewRow row in grid.SelectedRows.Cast<DataGridViewRow>().ToList())
                    grid.Rows.Remove(row);
            };
            // The OK button's DialogResult lets the dialog close once Send returns, which also
            // happens after the not-connected warning.
            bOK.Click += (s, e) => Send();
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            // With right-to-left flow the first control added sits at the right edge, so the
            // buttons read Add, Remove, OK, Cancel from left to right.
            buttons.Controls.AddRange(new Control[] { bCancel, bOK, bRemove, bAdd });
            // The grid is added before the button bar, so the bar is docked first and keeps the
            // bottom strip, and the grid fills the rest.
            Controls.Add(grid);
            Controls.Add(buttons);
            CancelButton = bCancel;
            ClientSize = new Size(400, 360);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            Text = T._("DMX-In => DMX-Out Mapping");
            bAdd.Text = T._("Add");
            bRemove.Text = T._("Remove");
            bOK.Text = T._("OK");
            bCancel.Text = T._("Cancel");

            // The mappings are read when the form loads, not when it is constructed.
            Load += (s, e) => Fill();
        }

        private void Fill()
        {
            // Clearing first means a second Fill replaces the rows instead of adding duplicates.
            grid.Rows.Clear();
            try
            {
                // Without a connection the grid stays empty, and nothing is logged.
                if (!ConnectionManager.getInstance().Connected)
                    return;
                // If the lookup returns anything other than a sequence of mappings, the cast
                // yields null and no rows are added.
                var mappings = ConnectionManager.getInstance().GuiSession.getLookupCommand(LOOKUP_MAPPING).execute() as IEnumerable<DMXIn_2_OutMapping>;
                // Each row gets a new mapping object with the same In and Out, so edits in the
                // grid change only these copies.
                if (mappings != null)
                    foreach (DMXIn_2_OutMapping m in mappings)
                        grid.Rows.Add(new MappingRow(new DMXIn_2_OutMapping { In = m.In, Out = m.Out }));
            }
            catch (NotConnectedException)
            {
            }
            catch (Exception ex)
            {
                // Rows added before the failure stay in the grid.
                log.Warn("Unable to read the DMX-In => DMX-Out mapping: {0}", ex.Message);
            }
        }

        private void Send()
        {
            // Commits the cell still being edited so that its parsed value is read below.
            grid.EndEdit();
            var mappings = new List<DMXIn_2_OutMapping>();
            foreach (MappingRow row in grid.Rows.OfType<MappingRow>())
            {
                // A cell value that is not a DMXAddress, such as null or text that did not parse,
                // becomes null here.
                row.Mapping.In = row.Cells[0].Value as DMXAddress?;
                row.Mapping.Out = row.Cells[1].Value as DMXAddress?;
                // Incomplete rows are dropped without a message, but their mapping objects have
                // still been updated.
                if (row.Mapping.In != null && row.Mapping.Out != null)
                    mappings.Add(row.Mapping);
            }
            try
            {
                // The array is wrapped in an object array so that execute receives it as one
                // parameter; otherwise its elements would be spread over the params array.
                ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", COMMAND_SET_MAPPING).execute(new object[] { mappings.ToArray() });
            }
            catch (NotConnectedException)
            {
                MessageBox.Show(this, T._("Not connected: the mapping was not sent."), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }

        private static void Grid_CellParsing(object sender, DataGridViewCellParsingEventArgs e)
        {
            // Blank text clears the cell, valid text becomes a single-address DMXAddress (for
            // example "2.1" becomes 513 with a universe size of 512), and any other text is left
            // to the grid's own parsing.
            string text = Convert.ToString(e.Value);
            DMXAddress address;
            if (string.IsNullOrWhiteSpace(text))
                e.Value = null;
            else if (DMXAddress.TryFromStringSingle(text, out address))
                e.Value = address;
            else
                return;
            // Reached only in the first two cases; returning earlier leaves ParsingApplied false.
            e.ParsingApplied = true;
        }

        private static void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            // A DMXAddress is shown in the form it was read in, so "2.1" stays "2.1" rather than
            // turning into "513".
            e.Value = e.Value == null ? string.Empty : e.Value.ToString();
            e.FormattingApplied = true;
        }
    }
}
