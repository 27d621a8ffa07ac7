/*
 * Lists every DMX interface the plugin manager reports as used, with one grid row per port; the
 * first port's row is the parent of that interface's other rows. RefreshInterfaceList rebuilds all
 * rows and refills _availableCache, which is keyed by grid row index, and RowPrePaint reads that
 * cache together with the enabled and port states to pick each row's back colour. The toolbar
 * handlers add, configure or delete interfaces through PluginManager and then rebuild the list,
 * and so do the connection and project callbacks. Edited cells are handed to
 * DMXInterfaceRow.CellValueChanged, which can ask for the advanced settings dialog to open.
 * SortCompare keeps each parent row ahead of its own port rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls.DataGrid;
using Lumos.GUI.Plugin;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Plugin;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.DMXInterface
{
    public partial class DMXInterfaceForm : Lumos.GUI.BaseWindow.ToolWindow
    {
        #region translateform

        /// <summary>
        /// Becomes true only once every text assignment in TranslateForm has completed without an
        /// exception.
        /// </summary>
        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Each T._p call takes a translation key and the designer's English text. If one call
        /// throws, the texts after it keep their designer values and the failure is only logged as
        /// a warning.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                this.tsbAdd.Text = T._p("DMXInterfaceForm.tsbAdd.Text", "Add Interface");
                this.tsbRefresh.Text = T._p("DMXInterfaceForm.tsbRefresh.Text", "Refresh");
                this.tsbAdvanced.Text = T._p("DMXInterfaceForm.tsbAdvanced.Text", "Advanced Interface Settings");
                this.tsbDelete.Text = T._p("DMXInterfaceForm.tsbDelete.Text", "Delete Interface");
                this.Text = T._p("DMXInterfaceForm.Text", "DMX Interfaces");
                this.TabText = T._p("DMXInterfaceForm.TabText", "DMX Interfaces");
                this.columnEnabled.HeaderText = T._p("DMXInterfaceForm.columnEnabled.HeaderText", "Interface Enabled");
                this.columnVendor.HeaderText = T._p("DMXInterfaceForm.columnVendor.HeaderText", "Vendor");
                this.columnModel.HeaderText = T._p("DMXInterfaceForm.columnModel.HeaderText", "Model");
                this.columnSerial.HeaderText = T._p("DMXInterfaceForm.columnSerial.HeaderText", "Serial Number");
                this.columnPort.HeaderText = T._p("DMXInterfaceForm.columnPort.HeaderText", "Port");
                this.columnOutaddress.HeaderText = T._p("DMXInterfaceForm.columnOutaddress.HeaderText", "DMX-Out Address");
                this.columnOutEnabled.HeaderText = T._p("DMXInterfaceForm.columnOutEnabled.HeaderText", "DMX-Out Enabled");
                this.columnInaddress.HeaderText = T._p("DMXInterfaceForm.columnInaddress.HeaderText", "DMX-In Address");
                this.columnInEnabled.HeaderText = T._p("DMXInterfaceForm.columnInEnabled.HeaderText", "DMX-In Enabled");
                this.columnComment.HeaderText = T._p("DMXInterfaceForm.columnComment.HeaderText", "Comment");
                                   
                IsInitTranslated = true;
            }
            catch (Exception e)
            {
                log.Warn("Unable to Translate Form: {0}",e, e.Message);
            }
        }
        #endregion

        // View coloring
        private readonly Dictionary<int, bool> _availableCache = new Dictionary<int, bool>();

        #region init

        public DMXInterfaceForm() : base()
        {
            this.InitializeComponent();
            // Must run after InitializeComponent, because it writes to controls that
            // InitializeComponent creates.
            TranslateForm();

            this.interfacegrid.RowPrePaint += interfacegrid_RowPrePaint;
            this.interfacegrid.SortCompare += interfacegrid_SortCompare;

            // Every column is set to NotSortable, so clicking a header does not sort the grid.
            this.interfacegrid.Columns.OfType<DataGridViewColumn>().ForEach(c => c.SortMode = DataGridViewColumnSortMode.NotSortable);
        }

        #endregion

        #region docking

        public override EMenuGroups MenuGroup
        {
            // Files this window under the configuration menu group.
            get { return EMenuGroups.Configuration; }
        }
 
        /// <summary>
        /// The interface list comes from PluginManager, so the grid is rebuilt whenever the
        /// connection or the project state changes; see the comment inside RefreshInterfaceList
        /// about which thread these callbacks arrive on.
        /// </summary>
        public override void connectionEstablished()
        {
            base.connectionEstablished();
            this.RefreshInterfaceList();
        }

        public override void connectionClosing()
        {
            base.connectionClosing();
            this.RefreshInterfaceList();
        }

        public override void loadProject()
        {
            base.loadProject();
            this.RefreshInterfaceList();
        }

        public override void saveProject()
        {
            base.saveProject();
            this.RefreshInterfaceList();
        }

        public override void closeProject()
        {
            base.closeProject();
            this.RefreshInterfaceList();
        }
        #endregion

        #region events from menu

        private void btnadvanced_Click_1(object sender, EventArgs e)
        {
            DMXInterfaceRow selectedRow = null;
            // Uses a single selected row, or else the row of a single selected cell; any other
            // selection leaves selectedRow null and nothing happens.
            if (this.interfacegrid.SelectedRows.Count == 1)
            {
                selectedRow = this.interfacegrid.SelectedRows[0] as DMXInterfaceRow;
            }
            else if (this.interfacegrid.SelectedCells.Count == 1)
            {
                selectedRow = this.interfacegrid.Rows[this.interfacegrid.SelectedCells[0].RowIndex] as DMXInterfaceRow;
            }

            if (selectedRow != null)
            {
                // IsInterfaceAvailable returns a nullable bool, and null is treated as
                // unavailable.
                if (PluginManager.getInstance().IsInterfaceAvailable(selectedRow.Metadata.InterfaceID) ?? false)
                {
                    using (var configItem = new ItemConfig(new DMXConfigurableAdapter(selectedRow.Metadata), false))
                    {
                        configItem.ShowDialog(this);
                    }
                }
                else
                {
                    // Rebuilds the list before showing the message, so the row is repainted with
                    // the NAValue colour behind the dialog.
                    RefreshInterfaceList();
                    MessageBox.Show(this, T.@_("Interface is not available"));
                }

            }
        }

        private void tsbAdd_Click(object sender, EventArgs e)
        {
            // Does nothing while there is no connection.
            if (ConnectionManager.getInstance().Connected)
            {
                var available = PluginManager.getInstance().AvailableInterfaces;
                var used = PluginManager.getInstance().UsedInterfaces;

                // Offers only the interfaces that are available but not yet used, filtered by
                // Except with the items' own equality.
                var newDMXForm = new NewDMXInterfaceForm(available.Except(used));

                // An interface is added only when the dialog ends with OK and the selection is
                // non-null and not marked UnusableInterface.
                if (newDMXForm.ShowDialog(this) == DialogResult.OK && newDMXForm.SelectedInterface != null && !newDMXForm.SelectedInterface.UnusableInterface)
                {
                    var newInterface = PluginManager.getInstance().AddNewInterface(newDMXForm.SelectedInterface.Metadata);

                    if (newInterface != null)
                    {
                        // The configuration dialog opens before any port is enabled, so settings
                        // can be changed first.
                        if (newInterface.Metadata.OpenConfiguration)
                        {
                            var config = new DMXConfigurableAdapter(newInterface.Metadata);

                            using (var configItem = new ItemConfig(config, false))
                            {
                                configItem.ShowDialog(this);
                            }
                        }

                        // Switches every output port of the new interface on and then enables the
                        // interface itself; input ports keep their state.
                        foreach (DMXLIB.DMXPortMetadata port in newInterface.Metadata.PortMetadata.Where(c => c.IsOutput))
                        {
                            PluginManager.getInstance().SetOutputState(newInterface.Metadata.InterfaceID, port.Port, true);
                        }

                        PluginManager.getInstance().SetEnabled(newInterface.Metadata.InterfaceID, true);
                        this.RefreshInterfaceList();
                    }
                }

                // Disposes the selection dialog whatever its result was.
                newDMXForm.Dispose();
            }
        }

        private void btndelete_Click(object sender, EventArgs e)
        {
            DMXInterfaceRow selectedRow = null;
            // Uses the same selection rule as the advanced settings button. Every row of an
            // interface shares its metadata, so selecting a child port row still deletes the whole
            // interface, and no confirmation is asked.
            if (this.interfacegrid.SelectedRows.Count == 1)
                selectedRow = this.interfacegrid.SelectedRows[0] as DMXInterfaceRow;
            else if (this.interfacegrid.SelectedCells.Count == 1)
                selectedRow = this.interfacegrid.Rows[this.interfacegrid.SelectedCells[0].RowIndex] as DMXInterfaceRow;

            if (selectedRow != null)
            {
                PluginManager.getInstance().DeleteInterface(selectedRow.Metadata.InterfaceID);
                this.RefreshInterfaceList();
            }
        }

        private void btnRefresh_Click(object sender, EventArgs e)
        {
            this.RefreshInterfaceList();
        }

        #endregion

        #region Grid

        private void RefreshInterfaceList()
        {
            // The project callbacks come from the kernel on a remoting thread.
            if (this.InvokeRequired)
            {
                this.Invoke(new MethodInvoker(RefreshInterfaceList));
                return;
            }
            this.SuspendLayout();
            // Clears the rows before taking the lock; the row indices used as cache keys start
            // again from zero.
            this.interfacegrid.Rows.Clear();

            // Shares this lock with RowPrePaint and UpdateAvailabilityCache. Monitor locks are
            // reentrant, so nested calls on the UI thread do not block.
            lock (_availableCache)
            {
                _availableCache.Clear();

                var interfaces = PluginManager.getInstance().UsedInterfaces;

                foreach (var interfaceData in interfaces)
                {
                    DMXInterfaceRow parent = null;

                    // Counts ports within one interface and restarts at zero for each interface.
                    // SortCompare uses it as the tie-break between sibling rows.
                    var i = 0;
                    foreach (var metadata in interfaceData.Metadata.PortMetadata)
                    {
                        // The third argument is true only for the first port's row. For an
                        // interface with three ports, this gives rows with InitialIndex 0, 1 and
                        // 2, and rows 1 and 2 get row 0 as their Parent. An interface with no
                        // ports adds no rows.
                        var row = new DMXInterfaceRow(interfaceData.Metadata, metadata, parent == null)
                        {
                            InitialIndex = i++
                        };

                        this.interfacegrid.Rows.Add(row);

                        if (parent == null)
                            parent = row;
                        else
                            row.Parent = parent;

                        // RowCount - 1 is the index of the row just added. It is cached with the
                        // Available flag from UsedInterfaces, not from IsInterfaceAvailable.
                        _availableCache[this.interfacegrid.RowCount - 1] = interfaceData.Available;
                    }
                }
            }

            // The advanced and delete buttons stay enabled only while the grid has at least one
            // row.
            this.tsbAdvanced.Enabled = this.tsbDelete.Enabled = this.interfacegrid.Rows.Count > 0;

            this.ResumeLayout();
            this.interfacegrid.Refresh();
        }

        private void interfacegrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // The bounds check skips header cells, which report RowIndex -1.
            if (e.RowIndex >= 0 && e.RowIndex < this.interfacegrid.Rows.Count)
            {
                var row = this.interfacegrid.Rows[e.RowIndex] as DMXInterfaceRow;
                if (row != null)
                {
                    var result = row.CellValueChanged(e.ColumnIndex);
                    // Re-queries availability for the edited row, so the next paint uses the
                    // current value.
                    UpdateAvailabilityCache(e.RowIndex);

                    if (result == DMXInterfaceRow.ECellChangeResult.OPEN_SETTINGS)
                    {
                        // PerformClick runs btnadvanced_Click_1, which opens the settings for
                        // whichever row is currently selected.
                        this.tsbAdvanced.PerformClick();
                    }
                }
            }
        }

        /// <summary>
        /// Die Werte für die Adressen validieren
        /// </summary>
        /// <param name="sender">Das DataGridView</param>
        /// <param name="e">Event Informationen</param>
        private void interfacegrid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            // Validates only the two address columns, whose input the designer limits to 5
            // characters.
            if (e.ColumnIndex == this.columnInaddress.Index || e.ColumnIndex == this.columnOutaddress.Index)
            {
                if (e.RowIndex < 0)
                    return;

                DataGridViewCell cell = this.interfacegrid[e.ColumnIndex, e.RowIndex];

                if (!cell.ReadOnly)
                {
                    // An empty cell is accepted without parsing.
                    if (string.IsNullOrEmpty((string)e.FormattedValue))
                        return;

                    DMXAddress temp;

                    // Cancelling keeps the editor open until the text parses as a single DMX
                    // address.
                    if (!DMXAddress.TryFromStringSingle((string)e.FormattedValue, out temp))
                        e.Cancel = true;
                }
            }
        }

        private void interfacegrid_RowPrePaint(object sender, DataGridViewRowPrePaintEventArgs args)
        {
            // Rows that are not DMXInterfaceRow are left with their default colouring.
            var row = this.interfacegrid.Rows[args.RowIndex] as DMXInterfaceRow;
            if (row == null)
            {
                return;
            }

            lock (_availableCache)
            {
                // Fills the cache on demand for any row index the last refresh did not record.
                if (!_availableCache.ContainsKey(args.RowIndex))
                {
                    UpdateAvailabilityCache(args.RowIndex);
                }

                // Colours are checked in order: unavailable gives NAValue, no data flow gives
                // Empty, and everything else gives Plue.
                if (!_availableCache[args.RowIndex])
                {
                    row.CellBackColor = LumosControls.Theme.EBackColor.NAValue;
                    return;
                }

                // Counts as no data when the interface is disabled, or when every output and every
                // input state is false. For example, an enabled interface with outputs [false,
                // false] and input [false] paints Empty. All returns true on an empty array, so an
                // interface with no ports at all also paints Empty.
                var zeroData =
                    !PluginManager.getInstance().GetEnabled(row.Metadata.InterfaceID) ||
                    (
                        PluginManager.getInstance().GetOutputStates(row.Metadata.InterfaceID, row.Metadata.OutputPorts.ToArray()).All(c => !c) &&
                        PluginManager.getInstance().GetInputStates(row.Metadata.InterfaceID, row.Metadata.InputPorts.ToArray()).All(c => !c)
                    );

                if (zeroData)
                {
                    row.CellBackColor = LumosControls.Theme.EBackColor.Empty;
                    return;
                }

                row.CellBackColor = LumosControls.Theme.EBackColor.Plue;
            }
        }

        private void UpdateAvailabilityCache(int i)
        {
            lock (_availableCache)
            {
                // A row that is not DMXInterfaceRow leaves the cache unchanged at that index.
                var row = this.interfacegrid.Rows[i] as DMXInterfaceRow;
                if (row != null)
                {
                    _availableCache[i] = PluginManager.getInstance().IsInterfaceAvailable(row.Metadata.InterfaceID) ?? false;
                }
            }
        }

        private void interfacegrid_SortCompare(object sender, DataGridViewSortCompareEventArgs e)
        {
            // Rows are grouped by interface. Two parent rows compare by their own cell text, and
            // two rows of the same parent compare by their text and then by InitialIndex. Rows of
            // different parents compare by their parents' cell text, so each interface's rows stay
            // together.
            var row1 = (DMXInterfaceRow) this.interfacegrid.Rows[e.RowIndex1];
            var row2 = (DMXInterfaceRow) this.interfacegrid.Rows[e.RowIndex2];

            if (row1.Parent == null && row2.Parent == null)
            {
                e.SortResult = string.Compare(LumosTools.ObjectToString(e.CellValue1, LumosTools.EStringBehavior.Empty), LumosTools.ObjectToString(e.CellValue2, LumosTools.EStringBehavior.Empty), StringComparison.InvariantCulture);
            }
            else if (row1.Parent != null && row2.Parent != null)
            {
                if (row1.Parent == row2.Parent)
                {
                    e.SortResult = string.Compare(LumosTools.ObjectToString(e.CellValue1, LumosTools.EStringBehavior.Empty), LumosTools.ObjectToString(e.CellValue2, LumosTools.EStringBehavior.Empty), StringComparison.InvariantCulture);
                    if (e.SortResult == 0)
                        e.SortResult = row1.InitialIndex.CompareTo(row2.InitialIndex);
                }
                else
                {
                    var parentValue1 = row1.Parent.Cells[e.Column.Index].Value;
                    var parentValue2 = row2.Parent.Cells[e.Column.Index].Value;

                    e.SortResult = string.Compare(LumosTools.ObjectToString(parentValue1, LumosTools.EStringBehavior.Empty), LumosTools.ObjectToString(parentValue2, LumosTools.EStringBehavior.Empty), StringComparison.InvariantCulture);
                }
            }
            else
            {
                // A parent always sorts before its own child. For a parent P and its child C,
                // comparing (P, C) gives -1 and comparing (C, P) gives 1.
                if (row1 == row2.Parent)
                    e.SortResult = -1;
                else if (row2 == row1.Parent)
                    e.SortResult = 1;
                else if (row1.Parent != null)
                {
                    // A child compared with an unrelated parent row takes its own parent's value
                    // for the chosen column. Equal text gives 0, so that order is left to the
                    // grid.
                    var parentValue1 = row1.Parent.Cells[e.Column.Index].Value;
                    e.SortResult = string.Compare(LumosTools.ObjectToString(parentValue1, LumosTools.EStringBehavior.Empty), LumosTools.ObjectToString(e.CellValue2, LumosTools.EStringBehavior.Empty), StringComparison.InvariantCulture);

                }
                else
                {
                    var parentValue2 = row2.Parent.Cells[e.Column.Index].Value;
                    e.SortResult = string.Compare(LumosTools.ObjectToString(e.CellValue1, LumosTools.EStringBehavior.Empty), LumosTools.ObjectToString(parentValue2, LumosTools.EStringBehavior.Empty), StringComparison.InvariantCulture);
                }
            }

            // Marks the comparison as handled, so the grid uses this result instead of its default
            // value comparison.
            e.Handled = true;
        }

        #endregion
    }
}
