/*
 * A dialog that lists the DMX devices of the connected GUI session, sub-devices included, sorted
 * by lowest DMX address and then by number. FillGrid builds one row per device and keeps the
 * device in the row's Tag, which every other method reads back. MarkConflicts colours red each row
 * whose channels overlap another row's. Editing the address cell writes the new address to the
 * device, re-reads the address the device actually has and marks conflicts again. ExportCsv takes
 * its format from a GUI setting, or the default, and writes the text that FormatCsv builds from
 * the rows in grid order.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Settings;
using LumosControls.Controls;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Devices;

namespace Lumos.GUI.Windows
{
    /// <summary>
    /// Patching and CSV export: lists every DMX device (sub-devices included) with its number,
    /// name, type, DMX start address and channel count. The address can be edited in place;
    /// devices whose channels overlap are marked red. Export writes one line per device in the
    /// format of the GUI setting "CSV Export Format".
    /// </summary>
    public class DevicePatching : LumosForm
    {
        /// <summary>
        /// This is the settings key that ExportCsv reads the format string from.
        /// </summary>
        public const string CSV_EXPORT_FORMAT_STRING_SETTING = "DEVICE_PATCHING.CSV_EXPORT_FORMAT";
        public const string CSV_EXPORT_FORMAT_DESCRIPTION = "Line per device: {0} number, {1} name, {2} type, {3} DMX start address, {4} start address as universe.channel, {5} number of DMX channels";
        /// <summary>
        /// The default prefixes the number with '#' and the universe.channel field with an
        /// apostrophe, separated by semicolons. Device 3 "Spot" of type "Wash" at address 1 with 16
        /// channels gives "#3;Spot;Wash;1;'" followed by its universe.channel text and ";16".
        /// </summary>
        private const string DEFAULT_CSV_FORMAT = "#{0};{1};{2};{3};'{4};{5}";

        private readonly DataGridView grid;
        private readonly LumosButton bExport;
        private readonly LumosButton bClose;

        public DevicePatching()
        {
            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                MultiSelect = false,
                RowHeadersVisible = false,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "colNumber", ReadOnly = true, FillWeight = 10 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "colName", ReadOnly = true, FillWeight = 35 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "colType", ReadOnly = true, FillWeight = 30 });
            // The address is the only column the user can edit.
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "colAddress", FillWeight = 15 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "colCount", ReadOnly = true, FillWeight = 10 });
            grid.CellEndEdit += Grid_CellEndEdit;

            bExport = new LumosButton { Width = 110 };
            bClose = new LumosButton { DialogResult = DialogResult.Cancel, Width = 75 };
            bExport.Click += (s, e) => ExportCsv();
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            buttons.Controls.AddRange(new Control[] { bClose, bExport });
            Controls.Add(grid);
            Controls.Add(buttons);
            CancelButton = bClose;
            ClientSize = new Size(640, 480);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            Text = T._("Patching and CSV Export");
            grid.Columns["colNumber"].HeaderText = T._("Number");
            grid.Columns["colName"].HeaderText = T._("Name");
            grid.Columns["colType"].HeaderText = T._("Type");
            grid.Columns["colAddress"].HeaderText = T._("DMX Address");
            grid.Columns["colCount"].HeaderText = T._("Channels");
            bExport.Text = T._("CSV Export...");
            bClose.Text = T._("Close");

            FillGrid();
        }

        private static IEnumerable<IDeviceFacade> DmxDevices()
        {
            // Without a connection the grid stays empty instead of throwing.
            if (!ConnectionManager.getInstance().Connected)
                return Enumerable.Empty<IDeviceFacade>();
            try
            {
                // ToList runs the query inside the try, so a NotConnectedException raised while
                // enumerating is caught here. Devices without an address sort last through
                // int.MaxValue, and ties are ordered by number.
                return ConnectionManager.getInstance().GuiSession.Devices
                    .Traverse(c => c.GUISubDevices)
                    .Where(d => d.IsDMXDevice())
                    .OrderBy(d => d.GetDmxAddress().HasValue ? d.GetDmxAddress().Value.Adresses.Min() : int.MaxValue)
                    .ThenBy(d => d.Number)
                    .ToList();
            }
            catch (NotConnectedException)
            {
                // This covers a connection lost between the check above and the read.
                return Enumerable.Empty<IDeviceFacade>();
            }
        }

        private void FillGrid()
        {
            grid.Rows.Clear();
            foreach (IDeviceFacade device in DmxDevices())
            {
                DMXAddress? address = device.GetDmxAddress();
                // The values follow the column order. A device without an address gets an empty
                // address cell.
                int index = grid.Rows.Add(device.Number, device.Name, device.Type, address.HasValue ? address.Value.ToString() : string.Empty, device.GetDmxAddressCount());
                // MarkConflicts, the cell edit, EnsureVisible and the export all read the device
                // back from this Tag.
                grid.Rows[index].Tag = device;
            }
            MarkConflicts();
        }

        /// <summary>Marks the devices whose channels overlap with those of another device.</summary>
        private void MarkConflicts()
        {
            // This maps each channel number to how many devices occupy it.
            var used = new Dictionary<int, int>();
            var ranges = new List<KeyValuePair<DataGridViewRow, int[]>>();
            foreach (DataGridViewRow row in grid.Rows)
            {
                var device = (IDeviceFacade)row.Tag;
                DMXAddress? address = device.GetDmxAddress();
                int count = device.GetDmxAddressCount() ?? 0;
                // Each start address expands to count channels, at least one. For example, start
                // 10 with 4 channels covers 10 to 13; a second device at 12 with 2 channels covers
                // 12 and 13, so both channels are counted twice and both rows turn red. A device
                // without an address has no channels and is never marked.
                int[] channels = address.HasValue ? address.Value.Adresses.SelectMany(a => Enumerable.Range(a, Math.Max(count, 1))).ToArray() : new int[0];
                ranges.Add(new KeyValuePair<DataGridViewRow, int[]>(row, channels));
                foreach (int c in channels)
                    used[c] = used.TryGetValue(c, out int n) ? n + 1 : 1;
            }
            foreach (var range in ranges)
                range.Key.DefaultCellStyle.ForeColor = range.Value.Any(c => used[c] > 1) ? Color.Red : grid.DefaultCellStyle.ForeColor;
        }

        private void Grid_CellEndEdit(object sender, DataGridViewCellEventArgs e)
        {
            if (grid.Columns[e.ColumnIndex].Name != "colAddress")
                return;
            DataGridViewRow row = grid.Rows[e.RowIndex];
            var device = (IDeviceFacade)row.Tag;
            DMXAddress address;
            string text = Convert.ToString(row.Cells[e.ColumnIndex].Value);
            try
            {
                // A warning appears when the text doesn't parse or the device rejects the address.
                // A NotConnectedException is ignored.
                if (!DMXAddress.TryFromString(text, out address) || !device.TrySetDmxAddress(address))
                    MessageBox.Show(this, T._("\"{0}\" is no valid DMX address for {1}.", text, device.Name), Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            catch (NotConnectedException)
            {
            }
            // The cell is always rewritten from the device, so rejected input reverts to the
            // address the device currently has.
            DMXAddress? now = device.GetDmxAddress();
            row.Cells[e.ColumnIndex].Value = now.HasValue ? now.Value.ToString() : string.Empty;
            MarkConflicts();
        }

        /// <summary>Selects and shows the device (or else the first device at the address).</summary>
        public void EnsureVisible(int address, string deviceId)
        {
            // The device ID is matched first. Otherwise the first row whose start addresses
            // contain the address is used; channels after a start address do not match.
            DataGridViewRow row = grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => ((IDeviceFacade)r.Tag).ID == deviceId)
                ?? grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r =>
                {
                    DMXAddress? a = ((IDeviceFacade)r.Tag).GetDmxAddress();
                    return a.HasValue && a.Value.Adresses.Contains(address);
                });
            if (row == null)
                return;
            grid.ClearSelection();
            row.Selected = true;
            // This scrolls the chosen row to the top of the grid.
            grid.FirstDisplayedScrollingRowIndex = row.Index;
        }

        /// <summary>One line per listed device in the given format (see CSV_EXPORT_FORMAT_DESCRIPTION).</summary>
        public static string FormatCsv(string format, IEnumerable<IDeviceFacade> devices)
        {
            var sb = new StringBuilder();
            foreach (IDeviceFacade device in devices)
            {
                DMXAddress? address = device.GetDmxAddress();
                // The lowest of the device's addresses is its start; the 0 used without an address
                // is never printed, because fields {3} and {4} are then empty.
                int start = address.HasValue ? address.Value.Adresses.Min() : 0;
                string universeChannel = address.HasValue ? DMXAddress.FromInt(start).ToString("U") : string.Empty;
                // A null channel count prints as empty. A format with placeholders beyond {5}
                // throws FormatException, which ExportCsv catches and reports.
                sb.AppendLine(string.Format(format, device.Number, device.Name, device.Type, address.HasValue ? start.ToString() : string.Empty, universeChannel, device.GetDmxAddressCount()));
            }
            return sb.ToString();
        }

        private void ExportCsv()
        {
            string format = null;
            try
            {
                // A setting that can't be read is only logged, and the default format is used.
                format = SettingsManager.getInstance().getGuiSetting<string>(CSV_EXPORT_FORMAT_STRING_SETTING, false);
            }
            catch (Exception ex)
            {
                log.Debug("CSV format setting not readable: {0}", ex.Message);
            }
            if (string.IsNullOrEmpty(format))
                format = DEFAULT_CSV_FORMAT;

            using (var dlg = new SaveFileDialog { Filter = T._("CSV files") + "|*.csv|" + T._("All files") + "|*.*", DefaultExt = "csv", FileName = "Patch.csv" })
            {
                if (dlg.ShowDialog(this) != DialogResult.OK)
                    return;
                try
                {
                    // Rows are exported in grid order, the same lowest-address order used for
                    // display.
                    string text = FormatCsv(format, grid.Rows.Cast<DataGridViewRow>().Select(r => (IDeviceFacade)r.Tag));
                    // Encoding.UTF8 makes WriteAllText write a byte order mark before the text.
                    File.WriteAllText(dlg.FileName, text, Encoding.UTF8);
                }
                catch (Exception ex)
                {
                    MessageBox.Show(this, T._("Unable to write {0}: {1}", dlg.FileName, ex.Message), Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
        }
    }
}
