/*
 * Builds one modal dialog that is shared through Instance and lists the opaque known colours that
 * are not system colours in a grid, numbering them in enumeration order. Picking a row, choosing a
 * colour through the Custom button, and presetting with SetSelectedDeviceColor all pass through
 * the private SelectedColor setter, which keeps the preview panel in step with the stored colour.
 * Callers preset the colour on Instance, show the dialog, and read DeviceColor afterwards. The OK
 * button, Enter and a double-click on a row close the dialog with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using LumosControls.Controls;
using org.symefen.lumos.Kernel.Devices;
using I18n = LumosLIB.Tools.I18n;

namespace Lumos.GUI.Controls.ColorPickDialog2
{
    /// <summary>
    /// Picks the colour of a device: from the list of named colours (number, swatch, name) or any
    /// colour through "Custom...". One dialog is shared by all editors (Instance).
    /// </summary>
    public class ColorPickDialog2 : LumosForm
    {
        /// <summary>
        /// Created on first use by Instance and then reused, so the last selection is still there
        /// the next time the dialog opens.
        /// </summary>
        private static ColorPickDialog2 instance;

        private readonly DataGridView grid;
        private readonly Panel preview;
        private readonly LumosButton bCustom;
        private readonly LumosButton bOK;
        private readonly LumosButton bCancel;
        /// <summary>
        /// Starts as white. The constructor sends it through the setter at the end, so the preview
        /// shows it before anything is picked.
        /// </summary>
        private Color selectedColor = Color.White;

        /// <summary>The shared dialog (created anew once disposed).</summary>
        public static ColorPickDialog2 Instance
        {
            get
            {
                // A disposed form cannot be shown again, so a new one with white selected replaces
                // it. Otherwise the same form, with its previous selection, is returned.
                if (instance == null || instance.IsDisposed)
                    instance = new ColorPickDialog2();
                return instance;
            }
        }

        private ColorPickDialog2()
        {
            grid = new DataGridView
            {
                Dock = DockStyle.Fill,
                AllowUserToAddRows = false,
                AllowUserToDeleteRows = false,
                ReadOnly = true,
                MultiSelect = false,
                RowHeadersVisible = false,
                SelectionMode = DataGridViewSelectionMode.FullRowSelect,
                AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill
            };
            // Same column order as the cells of ColorRow: number, swatch, name.
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "colNumber", FillWeight = 20 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "colColor", FillWeight = 30 });
            grid.Columns.Add(new DataGridViewTextBoxColumn { Name = "colName", FillWeight = 50 });
            // Numbers count only the colours that are kept, so skipped colours leave no gaps. The
            // first kept colour gets "1", the next "2", and so on.
            int number = 1;
            foreach (KnownColor k in Enum.GetValues(typeof(KnownColor)))
            {
                Color c = Color.FromKnownColor(k);
                // Skips system colours and every colour whose alpha is below 255. Transparent,
                // with A = 0, is left out.
                if (c.IsSystemColor || c.A != 255)
                    continue;
                grid.Rows.Add(new ColorRow((number++).ToString(), c, c.Name));
            }
            grid.SelectionChanged += (s, e) =>
            {
                // Only a single selected ColorRow changes the colour. An empty selection, as after
                // ClearSelection, keeps the current colour, so a custom colour or a preset colour
                // is not overwritten.
                ColorRow row = grid.SelectedRows.Count == 1 ? grid.SelectedRows[0] as ColorRow : null;
                if (row != null)
                    SelectedColor = row.Color;
            };
            // A RowIndex of -1 means the header row, so double-clicking a header does not close
            // the dialog.
            grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) { DialogResult = DialogResult.OK; Close(); } };

            preview = new Panel { Width = 60, Height = 29, BorderStyle = BorderStyle.FixedSingle };
            bCustom = new LumosButton { Width = 90 };
            bCustom.Click += (s, e) =>
            {
                using (var dlg = new ColorDialog { Color = SelectedColor, FullOpen = true })
                    if (dlg.ShowDialog(this) == DialogResult.OK)
                    {
                        // Removes the highlight from any listed row, since the custom colour may
                        // match none of them. The empty selection leaves SelectedColor alone, so
                        // the colour assigned next is the one that stays.
                        grid.ClearSelection();
                        SelectedColor = dlg.Color;
                    }
            };
            bOK = new LumosButton { DialogResult = DialogResult.OK, Width = 75 };
            bCancel = new LumosButton { DialogResult = DialogResult.Cancel, Width = 75 };
            var bottom = new FlowLayoutPanel { Dock = DockStyle.Bottom, Height = 35, FlowDirection = FlowDirection.RightToLeft };
            // With right-to-left flow the first control added sits at the right edge, so from
            // right to left the order is Cancel, OK, Custom and then the preview.
            bottom.Controls.AddRange(new Control[] { bCancel, bOK, bCustom, preview });

            // The Fill grid is added before the bottom panel, so the panel takes its strip at the
            // bottom and the grid fills the space that is left.
            Controls.Add(grid);
            Controls.Add(bottom);
            AcceptButton = bOK;
            CancelButton = bCancel;
            ClientSize = new Size(420, 480);
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;

            Text = I18n.T._("Device Color");
            grid.Columns["colNumber"].HeaderText = I18n.T._("Number");
            grid.Columns["colColor"].HeaderText = I18n.T._("Color");
            grid.Columns["colName"].HeaderText = I18n.T._("Name");
            bCustom.Text = I18n.T._("Custom...");
            bOK.Text = I18n.T._("OK");
            bCancel.Text = I18n.T._("Cancel");
            // Runs the setter once so the preview panel shows the starting colour.
            SelectedColor = selectedColor;
        }

        private Color SelectedColor
        {
            get { return selectedColor; }
            set
            {
                selectedColor = value;
                // This setter is the only place that updates the preview, so every colour change
                // has to go through SelectedColor and not through the field.
                preview.BackColor = value;
            }
        }

        /// <summary>The chosen colour.</summary>
        public DeviceColor DeviceColor
        {
            // Builds a new DeviceColor from the current colour on every read.
            get { return new DeviceColor(SelectedColor); }
        }

        /// <summary>Presets the dialog with the colour (its row is selected if it is a listed one).</summary>
        public void SetSelectedDeviceColor(DeviceColor color)
        {
            // A null preset leaves the previous selection and colour as they were.
            if (color == null)
                return;
            grid.ClearSelection();
            // Compares ARGB values, so any colour equal to a listed one matches whatever its name.
            // When several names share a value, such as Aqua and Cyan, the first listed row wins.
            ColorRow row = grid.Rows.OfType<ColorRow>().FirstOrDefault(r => r.Color.ToArgb() == color.Color.ToArgb());
            if (row != null)
            {
                row.Selected = true;
                // Scrolls so the matching row is the first visible one.
                grid.FirstDisplayedScrollingRowIndex = row.Index;
            }
            // The colour is taken even when no row matches; then no row is selected and only the
            // preview shows it.
            SelectedColor = color.Color;
        }
    }
}
