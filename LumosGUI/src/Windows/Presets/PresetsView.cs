/*
 * Shows the session's presets in a docked grid and lets the user store, apply, copy, paste,
 * delete, rename and drag them. Every change goes to the kernel as a named command obtained from
 * the GUI session. The grid is filled from session.Presets on connect, on project load and
 * whenever the window becomes visible. After that, PresetChangedMessage notifications add, remove
 * or update single rows on the UI thread. Selection changes run CheckButtonState, which sets the
 * enabled state of the copy, delete, modify and edit items and then rebuilds the Apply drop-down
 * through RefreshMenuItems.
 */
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.Scene.Preset;
using LumosLIB.Tools;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls.DataGrid;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Facade.Scene.Preset;
using Lumos.GUI.Properties;
using Lumos.GUI.Windows.Error;
using Lumos.GUI.Windows.Programmer;
using Lumos.GUI.BaseWindow;
using LumosControls;
using LumosControls.Controls.ToolStrip;
using LumosLIB.GUI.Windows;
using LumosLIB.GUI.Windows.Programmer;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Facade.DeviceProperties;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Misc;
using org.symefen.lumos.Kernel;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.Presets
{
    /// <summary>
    /// Also acts as a kernel message listener, but only while the window is visible, because
    /// OnVisibleChangedHook registers and deregisters it.
    /// </summary>
    public class PresetsView : ToolWindow, IMessageListener
    {

        /// <summary>
        /// Set on a left mouse-down over a cell while exactly one preset row is selected, and
        /// Rectangle.Empty otherwise; MouseMove starts a drag once the pointer leaves it.
        /// </summary>
        private Rectangle _dragDropRectangle;
        /// <summary>
        /// Both fonts are derived from the tsmiAllOnDevices font in the constructor; the bold one
        /// marks the Apply entry that the main Apply button will run, and both are disposed in
        /// Dispose.
        /// </summary>
        private readonly Font _boldFont;
        private readonly Font _normalFont;

        /// <summary>
        /// Column index 0 is columnName, which the validation and value-changed handlers rely on
        /// when they switch on ColumnIndex.
        /// </summary>
        private LumosDataGridView presetGrid;
        private LumosToolStrip toolStrip1;
        private LumosToolStripDropDownButton tsddbEdit;
        private LumosToolStripMenuItem tsbCopyPreset;
        private LumosToolStripMenuItem tsbDeletePreset;
        private LumosToolStripMenuItem tsbPastePreset;
        private ToolStripContainer toolStripContainer1;
        private DataGridViewLumosTextBoxColumn columnName;
        private DataGridViewLumosTextBoxColumn columnDevices;
        private DataGridViewLumosTextBoxColumn columnProperties;
        /// <summary>
        /// Split button whose main part runs Add, while its drop-down offers Add, Replace, Merge,
        /// Append and Subtract.
        /// </summary>
        private LumosToolStripSplitButton tsbStorePresets;
        private LumosToolStripMenuItem tsbAddPreset;
        private LumosToolStripMenuItem tsbReplacePreset;
        private LumosToolStripMenuItem tsbMergePreset;
        private LumosToolStripMenuItem tsbAppendPreset;
        private LumosToolStripMenuItem tsbSubtractPreset;
        private ContextMenuStrip presetContextMenu;
        private LumosToolStripMenuItem editInProgrammerLumosToolStripMenuItem;
        private ToolStripSeparator toolStripSeparator1;
        private LumosToolStripMenuItem cmbCopyPreset;
        private LumosToolStripMenuItem cmbPastePreset;
        private LumosToolStripMenuItem cmbDeletePreset;
        /// <summary>
        /// Split button whose main part runs whichever whole-preset Apply entry RefreshMenuItems
        /// left enabled and bold.
        /// </summary>
        private LumosToolStripSplitButton tssbApply;
        private LumosToolStripMenuItem tsmiAllOnDevices;
        private LumosToolStripMenuItem tsmiPropertyOnDevices;
        private LumosToolStripMenuItem tsmiAll;
        private LumosToolStripMenuItem tsmiProperty;
        private LumosToolStripMenuItem editInProgrammerBlindtsmi;
        /// <summary>
        /// Checked by default and toggled on click; when unchecked, RefreshMenuItems disables every
        /// Apply entry and invokeAll applies globally.
        /// </summary>
        private LumosToolStripMenuItem tsmiSelectedOnly;
        private ToolStripSeparator toolStripSeparator2;

        #region Translation

        /// <summary>
        /// Get/Set if the Screen has been translated
        /// </summary>
        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Translate this Form into current language
        /// </summary>
        private void TranslateForm()
        {
            // If any lookup throws partway through, the texts already set stay translated, the
            // rest keep their designer defaults, and the failure is only logged as a warning.
            try
            {
                editInProgrammerLumosToolStripMenuItem.Text = T._p("PresetsView.editInProgrammerLumosToolStripMenuItem.Text", "Edit in Programmer");
                editInProgrammerBlindtsmi.Text = T._p("PresetsView.editInProgrammerBlindtsmi.Text", "Edit in Programmer Blind");
                cmbCopyPreset.Text = T._p("PresetsView.cmbCopyPreset.Text", "Copy Preset");
                cmbPastePreset.Text = T._p("PresetsView.cmbPastePreset.Text", "Paste Preset");
                cmbDeletePreset.Text = T._p("PresetsView.cmbDeletePreset.Text", "Delete Preset");
                tsbStorePresets.Text = T._p("PresetsView.tsbStorePresets.Text", "Add Preset");
                tsbAddPreset.Text = T._p("PresetsView.tsbAddPreset.Text", "Add");
                tsbReplacePreset.Text = T._p("PresetsView.tsbReplacePreset.Text", "Replace");
                tsbMergePreset.Text = T._p("PresetsView.tsbMergePreset.Text", "Merge");
                tsbAppendPreset.Text = T._p("PresetsView.tsbAppendPreset.Text", "Append");
                tsbSubtractPreset.Text = T._p("PresetsView.tsbSubtractPreset.Text", "Subtract");
                tsddbEdit.Text = T._p("PresetsView.tsddbEdit.Text", "Edit");
                tsbCopyPreset.Text = T._p("PresetsView.tsbCopyPreset.Text", "Copy Preset");
                tsbPastePreset.Text = T._p("PresetsView.tsbPastePreset.Text", "Paste Preset");
                tsbDeletePreset.Text = T._p("PresetsView.tsbDeletePreset.Text", "Delete Preset");
                tssbApply.Text = T._p("PresetsView.tssbApply.Text", "Apply");
                tsmiSelectedOnly.Text = T._p("PresetsView.tsmiSelectedOnly.Text", "Only on selected Devices");
                tsmiAllOnDevices.Text = T._p("PresetsView.tsmiAllOnDevices.Text", "All on stored Devices");
                tsmiPropertyOnDevices.Text = T._p("PresetsView.tsmiPropertyOnDevices.Text", "Property on stored Devices");
                tsmiAll.Text = T._p("PresetsView.tsmiAll.Text", "All");
                tsmiProperty.Text = T._p("PresetsView.tsmiProperty.Text", "Property");
                this.Text = T._p("PresetsView.Text", "Presets");
                TabText = T._p("PresetsView.TabText", "Presets");
                columnName.HeaderText = T._p("PresetsView.columnName.HeaderText", "Name");
                columnDevices.HeaderText = T._p("PresetsView.columnDevices.HeaderText", "Devices");
                columnProperties.HeaderText = T._p("PresetsView.columnProperties.HeaderText", "Properties");

                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }

        #endregion Translation

        /// <summary>
        /// True while rows are inserted or removed by code, so CellValidating and CellValueChanged
        /// do not treat those changes as user edits of a preset name.
        /// </summary>
        private bool refreshing = false;

        /// <summary>
        /// Holds the presets captured by the last copy; paste reads it, delete prunes it, and its
        /// count decides whether paste is enabled.
        /// </summary>
        private readonly List<IPresetFacade> presetPasteBuffer = new List<IPresetFacade>();

        private IContainer components = null;

        /// <summary>
        /// The order matters here: controls must exist before TranslateForm sets their texts and
        /// before the fonts are cloned from tsmiAllOnDevices.Font. CheckButtonState then runs with
        /// an empty grid and an empty buffer, so every selection-dependent item starts disabled.
        /// </summary>
        public PresetsView()
        {
            InitializeComponent();
            TranslateForm();

            _boldFont = new Font(tsmiAllOnDevices.Font, FontStyle.Bold);
            _normalFont = new Font(tsmiAllOnDevices.Font, FontStyle.Regular);

            saveShortcuts();
            CheckButtonState();

            // Replaces the designer's fixed shortcut texts with the platform's name for the
            // Control key; the context-menu item and the toolbar item always get the same string.
            var strgc = ControlTools.GetShortcutKeyString(Keys.Control) + "+C";
            cmbCopyPreset.ShortcutKeyDisplayString = tsbCopyPreset.ShortcutKeyDisplayString = strgc;

            var strgv = ControlTools.GetShortcutKeyString(Keys.Control) + "+V";
            cmbPastePreset.ShortcutKeyDisplayString = tsbPastePreset.ShortcutKeyDisplayString = strgv;

            var del = ControlTools.GetShortcutKeyString(Keys.Delete);
            cmbDeletePreset.ShortcutKeyDisplayString = tsbDeletePreset.ShortcutKeyDisplayString = del;
        }

        public override EMenuGroups MenuGroup
        {
            get { return EMenuGroups.Control; }
        }

        /// <summary>
        /// These write-only properties keep each toolbar item and its context-menu twin in the same
        /// enabled state.
        /// </summary>
        private bool PastePresetEnabled
        {
            set
            {
                tsbPastePreset.Enabled = value;
                cmbPastePreset.Enabled = value;
            }
        }

        private bool CopyPresetEnabled
        {
            set
            {
                tsbCopyPreset.Enabled = value;
                cmbCopyPreset.Enabled = value;
            }
        }

        private bool DeletePresetEnabled
        {
            set
            {
                tsbDeletePreset.Enabled = value;
                cmbDeletePreset.Enabled = value;
            }
        }

        private bool EditInProgrammerEnabled
        {
            set
            {
                editInProgrammerLumosToolStripMenuItem.Enabled = value;
                editInProgrammerBlindtsmi.Enabled = value;
            }
        }

        /// <summary>
        /// Covers Append, Merge, Replace and Subtract, which all act on one selected preset; Add is
        /// left out because it needs no selection.
        /// </summary>
        private bool PresetModifyEnabled
        {
            set
            {
                tsbAppendPreset.Enabled = value;
                tsbMergePreset.Enabled = value;
                tsbReplacePreset.Enabled = value;
                tsbSubtractPreset.Enabled = value;
            }
        }

        /// <summary>
        /// Subscribes to group selection so the Apply drop-down follows the current device group,
        /// then loads all presets into the grid.
        /// </summary>
        public override void connectionEstablished()
        {
            base.connectionEstablished();
            var s = ConnectionManager.getInstance().GuiSession;
            s.SelectedDeviceGroupChanged += onSelectedDeviceGroupChanged;
            RefreshTable();
        }

        /// <summary>
        /// Unsubscribes only when a session still exists, then empties the grid so no rows from the
        /// closed connection remain.
        /// </summary>
        public override void connectionClosing()
        {
            base.connectionClosing();
            ISessionFacade s = ConnectionManager.getInstance().GuiSession;
            if (s != null)
            {
                s.SelectedDeviceGroupChanged -= onSelectedDeviceGroupChanged;
            }
            presetGrid.Rows.Clear();
        }

        /// <summary>
        /// Clears the grid on project close; loadProject refills it from the session.
        /// </summary>
        public override void closeProject()
        {
            base.closeProject();
            presetGrid.Rows.Clear();
        }

        public override void loadProject()
        {
            base.loadProject();
            RefreshTable();
        }

        /// <summary>
        /// Built fresh from the grid on each read, in grid row order, skipping any row that is not
        /// a PresetRow. It is empty when nothing is selected, which CheckButtonState and every
        /// single-preset action check against.
        /// </summary>
        private ReadOnlyCollection<IPresetFacade> SelectedPresets
        {
            get
            {
                List<IPresetFacade> l = presetGrid.Rows.OfType<PresetRow>()
                    .Where(c => c.Selected)
                    .Select(c => c.Preset)
                    .ToList();
                return l.AsReadOnly();
            }
        }

        /// <summary>
        /// Rebuilds the grid from session.Presets. A NotConnectedException is swallowed, which
        /// leaves the grid empty or only partly filled. The finally block always lowers the
        /// refreshing flag, even on failure.
        /// </summary>
        private void RefreshTable()
        {
            try
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                presetGrid.Rows.Clear();

                refreshing = true;

                foreach (IPresetFacade p in session.Presets)
                {
                    addRowToTable(p);
                }
            }
            catch (NotConnectedException)
            {
            }
            finally
            {
                refreshing = false;
            }
        }

        /// <summary>
        /// Handles an Add message. An ID the session cannot resolve is ignored. The row is added
        /// with select set, so it becomes current and its name cell opens for editing. The grid
        /// then scrolls so that the last row is the first one displayed.
        /// </summary>
        private void AddPresetEntry(string presetID)
        {
            IPresetFacade preset = ConnectionManager.getInstance().GuiSession.GetPresetByID(presetID);
            if (preset != null)
            {
                try
                {
                    refreshing = true;
                    addRowToTable(preset, true);
                    try
                    {
                        // Rows.Add appends, so a newly added row sits at Count - 1.
                        presetGrid.FirstDisplayedScrollingRowIndex = presetGrid.Rows.Count - 1;
                    }
                    catch (InvalidOperationException ex)
                    {
                        // Scrolling throws InvalidOperationException while the window is in an
                        // auto-hide dock state; that case is silently ignored. Any other state is
                        // logged together with the window size.
                        switch (DockState)
                        {
                            case WeifenLuo.WinFormsUI.Docking.DockState.DockLeftAutoHide:
                            case WeifenLuo.WinFormsUI.Docking.DockState.DockRightAutoHide:
                            case WeifenLuo.WinFormsUI.Docking.DockState.DockTopAutoHide:
                            case WeifenLuo.WinFormsUI.Docking.DockState.DockBottomAutoHide:
                                return; // Ignore
                        }
                        var size = Size;
                        log.Warn("Unable to Scroll to last row. Window Size {1}x{2}: {0}", ex, ex.Message, size.Width, size.Height);
                    }
                    catch (Exception ex)
                    {
                        log.Warn("Unable to Scroll to last row: {0}", ex, ex.Message);
                    }
                }
                finally
                {
                    refreshing = false;
                }
            }
        }

        /// <summary>
        /// Removes every row for the ID under the refreshing flag, so no grid handler treats the
        /// removal as an edit.
        /// </summary>
        private void RemovePresetEntry(string presetID)
        {
            try
            {
                refreshing = true;
                removeRowFromTable(presetID);
            }
            finally
            {
                refreshing = false;
            }
        }

        /// <summary>
        /// Handles an Update message by refreshing only the matching row; an ID with no row is
        /// ignored.
        /// </summary>
        private void UpdatePresetEntry(string presetID)
        {
            PresetRow p = getPresetRow(presetID);
            if (p != null)
            {
                p.Update();
            }
        }

        /// <summary>
        /// Refuses a second row for the same ID. This makes an Add message for a preset already
        /// loaded by RefreshTable harmless, and keeps IDs unique for getPresetRow.
        /// </summary>
        private void addRowToTable(IPresetFacade p, bool select = false)
        {
            if (presetGrid.Rows.OfType<PresetRow>().Any(c => c.Preset.ID == p.ID))
                return;

            PresetRow r = new PresetRow(p);
            r.Height = r.MinimumHeight = 22;
            presetGrid.Rows.Add(r);

            if (select)
            {
                presetGrid.ClearSelection();
                r.Selected = true;
                // Making the name cell current and calling BeginEdit(true) selects its whole text,
                // so the user can type a name for the new preset right away.
                presetGrid.CurrentCell = r.Cells["columnName"];
                presetGrid.BeginEdit(true);
            }
        }

        private void removeRowFromTable(string presetID)
        {
            // The loop walks backwards so that RemoveAt never shifts rows still to be checked;
            // every row with a matching ID is removed.
            for (int i = presetGrid.Rows.Count - 1; i >= 0; i--)
            {
                PresetRow r = presetGrid.Rows[i] as PresetRow;
                if (r != null && r.Preset.ID.Equals(presetID))
                {
                    presetGrid.Rows.RemoveAt(i);
                }
            }
        }

        private PresetRow getPresetRow(string presetId)
        {
            // SingleOrDefault returns null when no row matches and would throw on two matches,
            // which the duplicate check in addRowToTable prevents.
            return presetGrid.Rows.OfType<PresetRow>().SingleOrDefault(c => c.Preset.ID.Equals(presetId));
        }

        /// <summary>
        /// Messages may arrive off the UI thread, so each case marshals to it with a synchronous
        /// Invoke. Other message types and change types are ignored.
        /// </summary>
        void IMessageListener.onMessage(IMessage message)
        {
            if (message is PresetChangedMessage)
            {
                PresetChangedMessage pcm = (PresetChangedMessage)message;
                switch (pcm.Type)
                {
                    case PresetChangedMessage.EChangeType.Add:
                        if (InvokeRequired)
                            Invoke(new Action<string>(AddPresetEntry), pcm.PresetID);
                        else
                            AddPresetEntry(pcm.PresetID);
                        break;

                    case PresetChangedMessage.EChangeType.Remove:
                        if (InvokeRequired)
                            Invoke(new Action<string>(RemovePresetEntry), pcm.PresetID);
                        else
                            RemovePresetEntry(pcm.PresetID);
                        break;

                    case PresetChangedMessage.EChangeType.Update:
                        if (InvokeRequired)
                            Invoke(new Action<string>(UpdatePresetEntry), pcm.PresetID);
                        else
                            UpdatePresetEntry(pcm.PresetID);
                        break;
                }
            }  
        }

        #region Listener

        /// <summary>
        /// A change of the selected device group changes which presets can be applied, so only the
        /// Apply drop-down is rebuilt.
        /// </summary>
        private void onSelectedDeviceGroupChanged(object sender, EventArgs e)
        {
            RefreshMenuItems();
        }

        #endregion Listener

        /// <summary>
        /// Update the Menu
        /// </summary>
        private void RefreshMenuItems()
        {
            // When called from another thread, the method re-invokes itself on the UI thread and
            // only logs a failure of that call.
            if (InvokeRequired)
            {
                try
                {
                    Invoke(new Action(RefreshMenuItems));
                }
                catch (Exception ex)
                {
                    log.Error(string.Empty, ex);
                }
            }
            else
            {
                // Resets every Apply entry first: all four disabled, both submenus emptied, both
                // fonts normal. Each early return below leaves this state. This happens when "only
                // selected" is unchecked, when not connected, or when there is no group or the
                // group has no devices; the main Apply button then falls back to tsmiAll_Click.
                tsmiProperty.Enabled = false;
                tsmiAll.Enabled = false;
                tsmiPropertyOnDevices.Enabled = false;
                tsmiAllOnDevices.Enabled = false;
                tsmiProperty.DropDownItems.Clear();
                tsmiPropertyOnDevices.DropDownItems.Clear();
                tsmiAll.Font = _normalFont;
                tsmiAllOnDevices.Font = _normalFont;

                if (!tsmiSelectedOnly.Checked)
                    return;

                if (!ConnectionManager.getInstance().Connected)
                    return;
                var session = ConnectionManager.getInstance().GuiSession;
                // canAttachPresetToGroup returns a set of property IDs; a non-empty set means the
                // preset holds entries that fit the group for the given preset type.
                var command = session.getCommandInstance("Kernel", "canAttachPresetToGroup");

                IDeviceGroupFacade g = session.SelectedDeviceGroup;
                if (g == null || LumosTools.Empty(g.GUIDevices)) return;
                try
                {
                    // Each entry is enabled if at least one selected preset matches, so the
                    // command runs once per selected row and type until a match is found.
                    tsmiAllOnDevices.Enabled = presetGrid.SelectedRows
                        .OfType<PresetRow>()
                        .Any(r => LumosTools.NotEmpty((HashSet<string>)command.execute(r.Preset.ID, g.ID,
                            EPresetType.Device)));

                    tsmiAll.Enabled = presetGrid.SelectedRows
                        .OfType<PresetRow>()
                        .Any(r => LumosTools.NotEmpty((HashSet<string>)command.execute(r.Preset.ID, g.ID,
                            EPresetType.Property)));
                }
                catch (NotConnectedException)
                {
                }

                // Only one item is bolded, preferring the stored-devices variant, which is the
                // same preference tssbApply_ButtonClick uses.
                if (tsmiAllOnDevices.Enabled)
                {
                    tsmiAllOnDevices.Font = _boldFont;
                }
                else if (tsmiAll.Enabled)
                {
                    tsmiAll.Font = _boldFont;
                }

                // Per-property submenus are built only for a single selected preset, because each
                // submenu item applies one property of that preset.
                if (presetGrid.SelectedRows.Count == 1)
                {
                    PresetRow presetRow = (PresetRow) presetGrid.SelectedRows[0];
                    try
                    {

                        // The same command is queried again for this preset, once for the Device
                        // sets and once for the Property sets used by the two submenus.
                        HashSet<string> itemsDevice = (HashSet<string>)command.execute(presetRow.Preset.ID, g.ID, EPresetType.Device);
                        HashSet<string> itemsProperty = (HashSet<string>)command.execute(presetRow.Preset.ID, g.ID, EPresetType.Property);

                        tsmiPropertyOnDevices.Enabled = LumosTools.NotEmpty(itemsDevice);
                        if (tsmiPropertyOnDevices.Enabled)
                        {
                            // Keeps only the group's properties whose IDs are in the returned set,
                            // sorted by property type and then name. Each item's Tag carries the
                            // property and the preset type for handlePresetInvokeItemEvent.
                            foreach (IDevicePropertyFacade p in g.GUIProperties.Where(c => itemsDevice.Contains(c.ID))
                                .OrderBy(c => c.PropertyType).ThenBy(c => c.Name))
                            {
                                ToolStripMenuItem i = new ToolStripMenuItem(p.Name)
                                {
                                    Tag = Pair.Create(p, EPresetType.Device)
                                };
                                i.Click += handlePresetInvokeItemEvent;
                                tsmiPropertyOnDevices.DropDownItems.Add(i);
                            }
                        }

                        tsmiProperty.Enabled = LumosTools.NotEmpty(itemsProperty);
                        if (tsmiProperty.Enabled)
                        {
                            foreach (IDevicePropertyFacade p in g.GUIProperties.Where(c => itemsProperty.Contains(c.ID))
                                .OrderBy(c => c.PropertyType).ThenBy(c => c.Name))
                            {
                                ToolStripMenuItem i = new ToolStripMenuItem(p.Name)
                                {
                                    Tag = Pair.Create(p, EPresetType.Property)
                                };
                                i.Click += handlePresetInvokeItemEvent;
                                tsmiProperty.DropDownItems.Add(i);
                            }
                        }

                    }
                    catch (NotConnectedException)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Re-reads the selection and the group at click time and does nothing unless there is
        /// exactly one selected row, a connection, a group and a Pair tag. The command comes from
        /// the GUI session, but it is told the programmer session's name as its target.
        /// </summary>
        private void handlePresetInvokeItemEvent(object sender, EventArgs args)
        {
            ToolStripMenuItem m = sender as ToolStripMenuItem;
            if (m != null && presetGrid.SelectedRows.Count == 1 && ConnectionManager.getInstance().Connected)
            {
                IDeviceGroupFacade g = ConnectionManager.getInstance().GuiSession.SelectedDeviceGroup;
                PresetRow presetRow = presetGrid.SelectedRows[0] as PresetRow;
                Pair<IDevicePropertyFacade, EPresetType> p = m.Tag as Pair<IDevicePropertyFacade, EPresetType>;
                if (presetRow != null && p != null && g != null)
                {
                    try
                    {
                        ISessionFacade b1 = ConnectionManager.getInstance().GuiSession;
                        ISessionFacade b2 = ConnectionManager.getInstance().ProgrammerSession;
                        ICommand cmd = b1.getCommandInstance("Kernel", "invokePresetEntry");
                        cmd.execute(b2.Name, presetRow.Preset.ID, g.ID, p.Left.ID, p.Right);
                    }
                    catch (NotConnectedException) { }
                }
            }
        }

        /// <summary>
        /// Messages are received only while visible, so the RefreshTable call on show brings in any
        /// preset changes missed while hidden.
        /// </summary>
        protected override void OnVisibleChangedHook()
        {
            if (Visible)
            {
                registerForMessages();
                RefreshTable();
            }
            else
            {
                deregisterForMessages();
            }
        }

        private void registerForMessages()
        {
            ConnectionManager.getInstance().registerMessageListener(this, "PresetManager", "OnPresetChanged");
        }

        private void deregisterForMessages()
        {
            ConnectionManager.getInstance().deregisterMessageListener(this, "PresetManager", "OnPresetChanged");
        }

        #region Grid

        /// <summary>
        /// For the name column, cancels validation when the edited text is null or empty, which
        /// keeps the user in the cell; the other columns are read-only.
        /// </summary>
        private void presetGrid_CellValidating(object sender, DataGridViewCellValidatingEventArgs e)
        {
            if (refreshing)
                return; // This is just Loading

            if (e.RowIndex >= 0)
            {
                switch (e.ColumnIndex)
                {
                    case 0:
                        e.Cancel = string.IsNullOrEmpty(e.FormattedValue as string);
                        break;
                }
            }
        }

        /// <summary>
        /// Writes an edited name to the preset facade. A null value is skipped, and rows that are
        /// not PresetRows are ignored.
        /// </summary>
        private void presetGrid_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            if (refreshing)
                return; // This is just Loading

            if (e.RowIndex >= 0)
            {
                var v = presetGrid[e.ColumnIndex, e.RowIndex].Value;
                PresetRow r = presetGrid.Rows[e.RowIndex] as PresetRow;
                if (r == null) return;

                switch (e.ColumnIndex)
                {
                    case 0:
                        if (v != null)
                            r.Preset.Name = v.ToString();
                        break;
                }
            }
        }

        /// <summary>
        /// Double-clicking a row header applies the whole preset: as Device by default, or as
        /// Property while Ctrl is held. invokeAll may still turn this into a Global apply.
        /// </summary>
        private void presetGrid_RowHeaderMouseDoubleClick(object sender, DataGridViewCellMouseEventArgs e)
        {
            if (e.RowIndex >= 0)
            {
                PresetRow r = presetGrid.Rows[e.RowIndex] as PresetRow;
                if (r == null) return;

                EPresetType t = EPresetType.Device;
                if ((ModifierKeys & Keys.Control) == Keys.Control)
                    t = EPresetType.Property;
                
                invokeAll(r, t);
            }
        }

        /// <summary>
        /// Applies every selected preset in grid order as Device.
        /// </summary>
        private void tsmiAllOnDevices_Click(object sender, EventArgs e)
        {
            foreach (PresetRow r in presetGrid.SelectedRows.OfType<PresetRow>())
                invokeAll(r, EPresetType.Device);
        }

        /// <summary>
        /// Applies every selected preset in grid order as Property.
        /// </summary>
        private void tsmiAll_Click(object sender, EventArgs e)
        {
            foreach (PresetRow r in presetGrid.SelectedRows.OfType<PresetRow>())
                invokeAll(r, EPresetType.Property);
        }

        /// <summary>
        /// Sends invokePreset targeting the programmer session. A group ID is passed only when
        /// "only selected" is checked and the selected group has devices; otherwise the group is
        /// null and the type becomes Global. For example, with the option unchecked, the call is
        /// (programmer name, preset ID, null, Global).
        /// </summary>
        private void invokeAll(PresetRow r, EPresetType type)
        {
            try
            {
                ISessionFacade programmerSession = ConnectionManager.getInstance().ProgrammerSession;
                ISessionFacade s = ConnectionManager.getInstance().GuiSession;
                ICommand cmd = s.getCommandInstance("Kernel", "invokePreset");
                String devid = null;
                var g = s.SelectedDeviceGroup;
                if (tsmiSelectedOnly.Checked && g != null && LumosTools.NotEmpty(g.GUIDevices))
                    devid = g.ID;
                else
                    type = EPresetType.Global;

                cmd.execute(programmerSession.Name, r.Preset.ID, devid, type);
            }
            catch (NotConnectedException) { }
        }

        /// <summary>
        /// Applies one property entry of a preset to the selected group, and sends nothing when
        /// there is no group or the group has no devices.
        /// </summary>
        private void invokeProperty(PresetRow r, String propID, EPresetType type)
        {
            try
            {
                ISessionFacade programmerSession = ConnectionManager.getInstance().ProgrammerSession;
                ISessionFacade s = ConnectionManager.getInstance().GuiSession;
                ICommand cmd = s.getCommandInstance("Kernel", "invokePresetEntry");
                IDeviceGroupFacade g = s.SelectedDeviceGroup;
                if (g != null && g.GUIDevices.Count > 0)
                    cmd.execute(programmerSession.Name, r.Preset.ID, g.ID, propID, type);

            }
            catch (NotConnectedException) { }
        }

        /// <summary>
        /// A single selected row publishes its preset's FQN to the window manager's highlight; a
        /// multi-selection leaves the previous highlight in place.
        /// </summary>
        private void presetGrid_SelectionChanged(object sender, EventArgs e)
        {
            if (presetGrid.SelectedRows.Count == 1)
            {
                PresetRow r = presetGrid.SelectedRows[0] as PresetRow;
                if (r != null)
                    WindowManager.getInstance().HighlightedFQN = r.Preset.FQN;
            }

            CheckButtonState();
        }

        /// <summary>
        /// Check if the Button State is the same as it should.
        /// </summary>
        private void CheckButtonState()
        {
            // For example, with two rows selected, copy and delete are enabled while modify and
            // edit stay disabled; paste depends only on the buffer.
            DeletePresetEnabled = CopyPresetEnabled = SelectedPresets.Count > 0;
            PastePresetEnabled = presetPasteBuffer.Count > 0;
            PresetModifyEnabled = EditInProgrammerEnabled = SelectedPresets.Count == 1;
            RefreshMenuItems();
        }

        #endregion Grid

        #region Add

        /// <summary>
        /// Runs Add only when the main part of the split button is clicked, not its arrow.
        /// </summary>
        private void tsbStoreCue_Click(object sender, EventArgs e)
        {
            ToolStripSplitButton b = sender as ToolStripSplitButton;
            if (b != null && !b.DropDownButtonPressed)
            {
                tsbAddPreset_Click(sender, e);
            }
        }

        /// <summary>
        /// Needs no selection. The kernel creates the preset from the programmer through the chosen
        /// filter, and its row then arrives through an Add message that selects it and opens the
        /// name for editing.
        /// </summary>
        private void tsbAddPreset_Click(object sender, EventArgs e)
        {
            ProgrammerFilterPredicate programmerFilter;
            if (ConnectionManager.getInstance().Connected && showProgrammerFilter(out programmerFilter))
            {
                try
                {
                    var session = ConnectionManager.getInstance().GuiSession;
                    ICommand cmd = session.getCommandInstance("Kernel", "addProgrammerPreset");
                    cmd.execute(session.Name, programmerFilter);
                }
                catch (NotConnectedException) { }
            }
        }

        /// <summary>
        /// Replace an Existing Preset with a new One based on the Filter
        /// </summary>
        /// <param name="sender">Event-Sender</param>
        /// <param name="e">Event Details</param>
        private void tsbReplacePreset_Click(object sender, EventArgs e)
        {
            // Works in two steps. A preview returns the preset's dependencies, and a null result
            // aborts the action. If there are child references, the user must confirm with Yes.
            // The dependency solutions are then processed before the replace command runs.
            var selectedPresets = SelectedPresets;
            ProgrammerFilterPredicate programmerFilter;
            if (ConnectionManager.getInstance().Connected && selectedPresets.Count == 1 && showProgrammerFilter(out programmerFilter))
            {
                IPresetFacade p = selectedPresets.Single();
                try
                {
                    var session = ConnectionManager.getInstance().GuiSession;
                    ICommand previewCmd = session.getCommandInstance("Kernel", "previewReplacePresetWithProgrammer");
                    DependencyMetadata d = (DependencyMetadata)previewCmd.execute(session.Name, p.ID, programmerFilter);
                    bool cont = d != null;
                    if (cont && d.Children.Count > 0)
                    {
                        cont = new ReferenceErrorScreen
                        {
                            Dependencys = new List<DependencyMetadata> { d },
                            ErrorMessage = T._("There are References to the Presets.") + " "
                                + T._("Replace anyway?")
                        }.ShowDialog(this) == DialogResult.Yes;
                    }

                    if (cont)
                    {
                        ReferenceErrorScreen.ProcessSolutions(d);
                        ICommand replaceCmd = session.getCommandInstance("Kernel", "replacePresetWithProgrammer");
                        replaceCmd.execute(session.Name, p.ID, programmerFilter);
                    }
                }
                catch (NotConnectedException) { }
            }
        }

        /// <summary>
        /// Unlike Replace and Subtract, the merge runs in a single command with no preview and no
        /// confirmation.
        /// </summary>
        private void tsbMergePreset_Click(object sender, EventArgs e)
        {
            var selectedPresets = SelectedPresets;
            ProgrammerFilterPredicate programmerFilter;
            if (ConnectionManager.getInstance().Connected && selectedPresets.Count == 1 && showProgrammerFilter(out programmerFilter))
            {
                IPresetFacade p = selectedPresets.Single();
                try
                {
                    var session = ConnectionManager.getInstance().GuiSession;
                    ICommand previewCmd = session.getCommandInstance("Kernel", "mergePresetWithProgrammer");
                    previewCmd.execute(session.Name, p.ID, programmerFilter);
                }
                catch (NotConnectedException) { }
            }
        }

        /// <summary>
        /// Append the current programmer Items to then given Preset.
        /// </summary>
        /// <param name="sender">Event-Sender.</param>
        /// <param name="e">Event Details.</param>
        private void tsbAppendPreset_Click(object sender, EventArgs e)
        {
            // Sent in a single command with no dependency preview.
            var selectedPresets = SelectedPresets;
            ProgrammerFilterPredicate programmerFilter;
            if (ConnectionManager.getInstance().Connected && selectedPresets.Count == 1 && showProgrammerFilter(out programmerFilter))
            {
                IPresetFacade p = selectedPresets.Single();
                try
                {
                    ISessionFacade s = ConnectionManager.getInstance().GuiSession;
                    ICommand appendCmd = s.getCommandInstance("Kernel", "appendPresetWithProgrammer");
                    appendCmd.execute(s.Name, p.ID, programmerFilter);
                }
                catch (NotConnectedException) { }
            }
        }

        /// <summary>
        /// Remove from the Preset all Items that are present in the Programmer.
        /// </summary>
        /// <param name="sender">Event-Sender.</param>
        /// <param name="e">Event Details.</param>
        private void tsbSubtractPreset_Click(object sender, EventArgs e)
        {
            // Follows the same preview, confirm, process-solutions, execute pattern as Replace,
            // using the subtract commands.
            var selectedPresets = SelectedPresets;
            ProgrammerFilterPredicate programmerFilter;
            if (ConnectionManager.getInstance().Connected && selectedPresets.Count == 1 && showProgrammerFilter(out programmerFilter))
            {
                IPresetFacade p = selectedPresets.Single();
                try
                {
                    ISessionFacade s = ConnectionManager.getInstance().GuiSession;
                    ICommand cmdPreview = s.getCommandInstance("Kernel", "previewSubtractPresetWithProgrammer");
                    DependencyMetadata d = (DependencyMetadata)cmdPreview.execute(s.Name, p.ID, programmerFilter);

                    bool cont = d != null;
                    if (cont && d.Children.Count > 0)
                    {
                        cont = new ReferenceErrorScreen
                        {
                            Dependencys = new List<DependencyMetadata> { d },
                            ErrorMessage = T._("There are References to the Presets.") + " "
                                + T._("Subtract anyway?")
                        }.ShowDialog(this) == DialogResult.Yes;
                    }

                    if (cont)
                    {
                        ReferenceErrorScreen.ProcessSolutions(d);
                        ICommand cmd = s.getCommandInstance("Kernel", "subtractPresetWithProgrammer");
                        cmd.execute(s.Name, p.ID, programmerFilter);
                    }
                }
                catch (NotConnectedException) { }
            }
        }

        /// <summary>
        /// Show the End-User Dialog for the selection and filtering of the items to store.
        /// </summary>
        /// <param name="p">Out-Reference of the Filter.</param>
        /// <returns>true when the User pressed Apply.</returns>
        private bool showProgrammerFilter(out ProgrammerFilterPredicate p)
        {
            // Holding Shift skips the filter dialog and reports success with a null filter, which
            // the callers pass on to the kernel unchanged.
            if ((ModifierKeys & Keys.Shift) == Keys.Shift)
            {
                p = null;
                return true;
            }

            return ProgrammerFilter.ShowFilter(out p);
        }

        #endregion Add

        #region Drag & Drop

        /// <summary>
        /// Centres a rectangle of the system drag size on the pointer. For example, a 4x4 drag size
        /// at (100,50) gives a rectangle from (98,48) with size 4x4. Any other press clears it,
        /// which prevents a drag.
        /// </summary>
        private void presetGrid_MouseDown(object sender, MouseEventArgs e)
        {
            DataGridView.HitTestInfo info = presetGrid.HitTest(e.X, e.Y);

            if (info != null && info.ColumnIndex >= 0 && info.RowIndex >= 0 && e.Button == MouseButtons.Left && presetGrid.SelectedRows.Count == 1 && presetGrid.SelectedRows[0] is PresetRow)
            {
                Size dragSize = SystemInformation.DragSize;
                _dragDropRectangle = new Rectangle(new Point(e.X - (dragSize.Width / 2), e.Y - (dragSize.Height / 2)), dragSize);
            }
            else
            {
                _dragDropRectangle = Rectangle.Empty;
            }
        }

        private void presetGrid_MouseMove(object sender, MouseEventArgs e)
        {
            var info = presetGrid.HitTest(e.X, e.Y);

            // A drag starts only while the same conditions still hold and the pointer has left the
            // rectangle. The data is keyed by the full type name of PresetMetadata and carries
            // only the preset ID.
            if (info != null && info.ColumnIndex >= 0 && info.RowIndex >= 0 && e.Button == MouseButtons.Left && presetGrid.SelectedRows.Count == 1 && presetGrid.SelectedRows[0] is PresetRow)
            {
                if (_dragDropRectangle != Rectangle.Empty)
                {
                    if (!_dragDropRectangle.Contains(e.X, e.Y))
                    {
                        PresetRow p = presetGrid.SelectedRows[0] as PresetRow;
                        DataObject data = new DataObject(typeof(PresetMetadata).ToString(), new PresetMetadata(p.Preset.ID));
                        presetGrid.DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Link);
                    }
                }
            }
        }

        #endregion Drag & Drop

        #region Context Menu

        private void editInProgrammerLumosToolStripMenuItem_Click(object sender, EventArgs e)
        {
            editInProgrammer(false);
        }

        private void editInProgrammerBlindtsmi_Click(object sender, EventArgs e)
        {
            editInProgrammer(true);
        }

        /// <summary>
        /// Sends the single selected preset to the programmer, and passes the blind flag straight
        /// to the kernel command.
        /// </summary>
        private void editInProgrammer(bool blind)
        {
            var selectedPresets = SelectedPresets;
            if (ConnectionManager.getInstance().Connected && selectedPresets.Count == 1)
            {
                IPresetFacade p = selectedPresets[0];
                try
                {
                    var session = ConnectionManager.getInstance().GuiSession;
                    ICommand cmd = session.getCommandInstance("Kernel", "editPresetInProgrammer");
                    cmd.execute(session.Name, p.ID, blind);
                }
                catch (NotConnectedException) { }
            }
        }

        /// <summary>
        /// Replaces the buffer with the current selection, which is empty if nothing is selected,
        /// and then updates paste enablement.
        /// </summary>
        private void bCopyPreset_Click(object sender, EventArgs e)
        {
            lock (presetPasteBuffer)
            {
                presetPasteBuffer.Clear();
                presetPasteBuffer.AddRange(SelectedPresets);
            }

            CheckButtonState();
        }

        /// <summary>
        /// Asks the kernel to copy each buffered preset by ID. The buffer is kept so the same
        /// presets can be pasted again, and the new rows arrive through Add messages.
        /// </summary>
        private void bPastePreset_Click(object sender, EventArgs e)
        {
            lock (presetPasteBuffer)
            {
                try
                {
                    var session = ConnectionManager.getInstance().GuiSession;
                    ICommand cmdPaste = session.getCommandInstance("Kernel", "copyPreset");
                    foreach (IPresetFacade p in presetPasteBuffer)
                        cmdPaste.execute(p.ID);
                }
                catch (NotConnectedException) { }
            }
        }

        /// <summary>
        /// The Delete key is routed here as well, so while a name cell is being edited, the
        /// selected text in the editor is removed instead of any presets being deleted.
        /// </summary>
        private void bDeletePreset_Click(object sender, EventArgs e)
        {
            PresetRow editRow = presetGrid.Rows.OfType<PresetRow>().FirstOrDefault(c => c.IsNameInEditMode);
            if (editRow != null)
            {
                // ReSharper disable PossibleNullReferenceException
                TextBox textBox = presetGrid.EditingControl as TextBox;
                // ReSharper restore PossibleNullReferenceException
                if (textBox != null)
                    ControlTools.RemoveSelectedText(textBox);
            }
            else if (ConnectionManager.getInstance().Connected)
            {
                try
                {
                    var presets = SelectedPresets;
                    var session = ConnectionManager.getInstance().GuiSession;
                    ICommand lookupCmd = session.getLookupCommand();
                    // Looks up each selected preset's dependencies under "/Dependency" plus its
                    // FQN, keeping only results with children; all of them are shown in one
                    // dialog.
                    var dependencies = presets.Select(c => (DependencyMetadata)lookupCmd.execute("/Dependency" + c.FQN))
                        .Where(c => c != null && c.Children.Count > 0).ToList();
                    bool cont = true;
                    if (dependencies.Count > 0)
                    {
                        cont = new ReferenceErrorScreen
                        {
                            Dependencys = dependencies,
                            ErrorMessage = T._("There are References to the Presets.") + " "
                                + T._("Delete anyway?")
                        }.ShowDialog(this) == DialogResult.Yes;
                    }

                    if (cont)
                    {
                        // Solutions are processed before any delete command runs. Deleted presets
                        // are then dropped from the paste buffer, and button state is refreshed
                        // only if the buffer shrank. The rows themselves leave the grid through
                        // Remove messages.
                        ReferenceErrorScreen.ProcessSolutions(dependencies);
                        ICommand cmdDelete = session.getCommandInstance("Kernel", "deletePreset");
                        foreach (IPresetFacade p in presets)
                            cmdDelete.execute(p.ID);
                        int count = presetPasteBuffer.Count;
                        presetPasteBuffer.RemoveAll(c => presets.Any(p => p.ID == c.ID));
                        if (count != presetPasteBuffer.Count)
                            CheckButtonState();
                    }
                }
                catch (NotConnectedException) { }
            }
        }

        #endregion Context Menu

        #region Shortcuts

        /// <inheritdoc/>
        protected override IEnumerable<ToolStrip> ToolStrips
        {
            // Yields only the main toolbar.
            get { yield return toolStrip1; }
        }

        /// <summary>
        /// Mirrors the bold choice made by RefreshMenuItems: the stored-devices apply when it is
        /// enabled, otherwise the general apply.
        /// </summary>
        private void tssbApply_ButtonClick(object sender, EventArgs e)
        {
            if (!tssbApply.DropDownButtonPressed)
            {
                if (tsmiAllOnDevices.Enabled)
                    tsmiAllOnDevices_Click(sender, e);
                else
                    tsmiAll_Click(sender, e);
            }
        }

        /// <summary>
        /// Handles only Ctrl+C, Ctrl+V, and Delete without Ctrl; all other keys fall through to the
        /// grid.
        /// </summary>
        private void presetGrid_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Control)
            {
                switch (e.KeyCode)
                {
                    case Keys.C:
                        bCopyPreset_Click(this, EventArgs.Empty);
                        break;

                    case Keys.V:
                        bPastePreset_Click(this, EventArgs.Empty);
                        break;
                }
            }
            else if (e.KeyCode == Keys.Delete)
                bDeletePreset_Click(this, EventArgs.Empty);
        }

        #endregion Shortcuts

        /// <summary>
        /// Toggling the option changes which Apply entries are valid, so the drop-down is rebuilt.
        /// </summary>
        private void tsmiSelectedOnly_CheckedChanged(object sender, EventArgs e)
        {
            RefreshMenuItems();
        }

        /// <summary>
        /// The two derived fonts are disposed only on the disposing path, after the base class has
        /// released the window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
            if (disposing)
            {
                _boldFont.Dispose();
                _normalFont.Dispose();
            }
        }

        /// <summary>
        /// Builds the layout and wires every grid, toolbar and menu handler above. The texts set
        /// here are later overwritten by TranslateForm, and the shortcut display strings by the
        /// constructor. tsmiAllOnDevices starts bold, which is why the constructor creates
        /// _normalFont with an explicit Regular style.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            DataGridViewCellStyle dataGridViewCellStyle2 = new DataGridViewCellStyle();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(PresetsView));
            presetGrid = new LumosDataGridView();
            columnName = new DataGridViewLumosTextBoxColumn();
            columnDevices = new DataGridViewLumosTextBoxColumn();
            columnProperties = new DataGridViewLumosTextBoxColumn();
            presetContextMenu = new ContextMenuStrip(components);
            editInProgrammerLumosToolStripMenuItem = new LumosToolStripMenuItem();
            editInProgrammerBlindtsmi = new LumosToolStripMenuItem();
            toolStripSeparator1 = new ToolStripSeparator();
            cmbCopyPreset = new LumosToolStripMenuItem();
            cmbPastePreset = new LumosToolStripMenuItem();
            cmbDeletePreset = new LumosToolStripMenuItem();
            toolStrip1 = new LumosToolStrip();
            tsbStorePresets = new LumosToolStripSplitButton();
            tsbAddPreset = new LumosToolStripMenuItem();
            tsbReplacePreset = new LumosToolStripMenuItem();
            tsbMergePreset = new LumosToolStripMenuItem();
            tsbAppendPreset = new LumosToolStripMenuItem();
            tsbSubtractPreset = new LumosToolStripMenuItem();
            tsddbEdit = new LumosToolStripDropDownButton();
            tsbCopyPreset = new LumosToolStripMenuItem();
            tsbPastePreset = new LumosToolStripMenuItem();
            tsbDeletePreset = new LumosToolStripMenuItem();
            tssbApply = new LumosToolStripSplitButton();
            tsmiSelectedOnly = new LumosToolStripMenuItem();
            toolStripSeparator2 = new ToolStripSeparator();
            tsmiAllOnDevices = new LumosToolStripMenuItem();
            tsmiPropertyOnDevices = new LumosToolStripMenuItem();
            tsmiAll = new LumosToolStripMenuItem();
            tsmiProperty = new LumosToolStripMenuItem();
            toolStripContainer1 = new ToolStripContainer();
            ((ISupportInitialize)presetGrid).BeginInit();
            presetContextMenu.SuspendLayout();
            toolStrip1.SuspendLayout();
            toolStripContainer1.ContentPanel.SuspendLayout();
            toolStripContainer1.TopToolStripPanel.SuspendLayout();
            toolStripContainer1.SuspendLayout();
            SuspendLayout();
            // 
            // presetGrid
            // 
            presetGrid.AllowUserToAddRows = false;
            presetGrid.AllowUserToResizeRows = false;
            presetGrid.AllowUserToDeleteRows = false;
            presetGrid.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
            presetGrid.BackgroundColor = SystemColors.AppWorkspace;
            presetGrid.BorderColor = Color.FromArgb(127, 127, 127);
            presetGrid.CellBackColor = Color.FromArgb(40, 40, 40);
            dataGridViewCellStyle1.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = SystemColors.Control;
            dataGridViewCellStyle1.Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = DataGridViewTriState.True;
            presetGrid.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            presetGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            presetGrid.Columns.AddRange(new DataGridViewColumn[] { columnName, columnDevices, columnProperties });
            presetGrid.ContextMenuStrip = presetContextMenu;
            dataGridViewCellStyle2.Alignment = DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = SystemColors.Window;
            dataGridViewCellStyle2.Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = DataGridViewTriState.False;
            presetGrid.DefaultCellStyle = dataGridViewCellStyle2;
            presetGrid.Dock = DockStyle.Fill;
            presetGrid.HeaderBackColor = Color.FromArgb(18, 18, 18);
            presetGrid.HighlightColor = Color.FromArgb(63, 63, 63);
            presetGrid.Location = new Point(0, 0);
            presetGrid.Margin = new Padding(2);
            presetGrid.Name = "presetGrid";
            presetGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            presetGrid.Size = new Size(528, 160);
            presetGrid.TabIndex = 0;
            presetGrid.Theme = null;
            presetGrid.CellValidating += presetGrid_CellValidating;
            presetGrid.CellValueChanged += presetGrid_CellValueChanged;
            presetGrid.RowHeaderMouseDoubleClick += presetGrid_RowHeaderMouseDoubleClick;
            presetGrid.SelectionChanged += presetGrid_SelectionChanged;
            presetGrid.KeyUp += presetGrid_KeyUp;
            presetGrid.MouseDown += presetGrid_MouseDown;
            presetGrid.MouseMove += presetGrid_MouseMove;
            // 
            // columnName
            // 
            columnName.HeaderText = "Name";
            columnName.Name = "columnName";
            // 
            // columnDevices
            // 
            columnDevices.HeaderText = "Devices";
            columnDevices.Name = "columnDevices";
            columnDevices.ReadOnly = true;
            // 
            // columnProperties
            // 
            columnProperties.HeaderText = "Properties";
            columnProperties.Name = "columnProperties";
            columnProperties.ReadOnly = true;
            // 
            // presetContextMenu
            // 
            presetContextMenu.ImageScalingSize = new Size(20, 20);
            presetContextMenu.Items.AddRange(new ToolStripItem[] { editInProgrammerLumosToolStripMenuItem, editInProgrammerBlindtsmi, toolStripSeparator1, cmbCopyPreset, cmbPastePreset, cmbDeletePreset });
            presetContextMenu.Name = "sceneListContextMenu";
            presetContextMenu.Size = new Size(212, 140);
            // 
            // editInProgrammerLumosToolStripMenuItem
            // 
            editInProgrammerLumosToolStripMenuItem.Image = ResourceImages16.drawing_utensils;
            editInProgrammerLumosToolStripMenuItem.Name = "editInProgrammerLumosToolStripMenuItem";
            editInProgrammerLumosToolStripMenuItem.Size = new Size(211, 26);
            editInProgrammerLumosToolStripMenuItem.Text = "Edit in Programmer";
            editInProgrammerLumosToolStripMenuItem.Click += editInProgrammerLumosToolStripMenuItem_Click;
            // 
            // editInProgrammerBlindtsmi
            // 
            editInProgrammerBlindtsmi.Name = "editInProgrammerBlindtsmi";
            editInProgrammerBlindtsmi.Size = new Size(211, 26);
            editInProgrammerBlindtsmi.Text = "Edit in Programmer Blind";
            editInProgrammerBlindtsmi.Click += editInProgrammerBlindtsmi_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new Size(208, 6);
            // 
            // cmbCopyPreset
            // 
            cmbCopyPreset.Image = ResourceImages16.copy;
            cmbCopyPreset.Name = "cmbCopyPreset";
            cmbCopyPreset.ShortcutKeyDisplayString = "Strg+C";
            cmbCopyPreset.Size = new Size(211, 26);
            cmbCopyPreset.Text = "Copy Preset";
            cmbCopyPreset.Click += bCopyPreset_Click;
            // 
            // cmbPastePreset
            // 
            cmbPastePreset.Image = ResourceImages16.paste;
            cmbPastePreset.Name = "cmbPastePreset";
            cmbPastePreset.ShortcutKeyDisplayString = "Strg+V";
            cmbPastePreset.Size = new Size(211, 26);
            cmbPastePreset.Text = "Paste Preset";
            cmbPastePreset.Click += bPastePreset_Click;
            // 
            // cmbDeletePreset
            // 
            cmbDeletePreset.Image = ResourceImages16.delete;
            cmbDeletePreset.Name = "cmbDeletePreset";
            cmbDeletePreset.ShortcutKeyDisplayString = "Entf";
            cmbDeletePreset.Size = new Size(211, 26);
            cmbDeletePreset.Text = "Delete Preset";
            cmbDeletePreset.Click += bDeletePreset_Click;
            // 
            // toolStrip1
            // 
            toolStrip1.Dock = DockStyle.None;
            toolStrip1.GripStyle = ToolStripGripStyle.Hidden;
            toolStrip1.ImageScalingSize = new Size(20, 20);
            toolStrip1.Items.AddRange(new ToolStripItem[] { tsbStorePresets, tsddbEdit, tssbApply });
            toolStrip1.Location = new Point(3, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new Size(177, 42);
            toolStrip1.TabIndex = 2;
            toolStrip1.Text = "toolStrip1";
            // 
            // tsbStorePresets
            // 
            tsbStorePresets.DropDownItems.AddRange(new ToolStripItem[] { tsbAddPreset, tsbReplacePreset, tsbMergePreset, tsbAppendPreset, tsbSubtractPreset });
            tsbStorePresets.Image = ResourceImages16.add;
            tsbStorePresets.ImageTransparentColor = Color.Magenta;
            tsbStorePresets.Name = "tsbStorePresets";
            tsbStorePresets.Size = new Size(80, 39);
            tsbStorePresets.Text = "Add Preset";
            tsbStorePresets.TextImageRelation = TextImageRelation.ImageAboveText;
            tsbStorePresets.Click += tsbStoreCue_Click;
            // 
            // tsbAddPreset
            // 
            tsbAddPreset.Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Bold, GraphicsUnit.Pixel, ((byte)(0)));
            tsbAddPreset.Name = "tsbAddPreset";
            tsbAddPreset.ShortcutKeys = Keys.Control | Keys.N;
            tsbAddPreset.Size = new Size(159, 22);
            tsbAddPreset.Text = "Add";
            tsbAddPreset.Click += tsbAddPreset_Click;
            // 
            // tsbReplacePreset
            // 
            tsbReplacePreset.Name = "tsbReplacePreset";
            tsbReplacePreset.ShortcutKeys = Keys.Control | Keys.R;
            tsbReplacePreset.Size = new Size(159, 22);
            tsbReplacePreset.Text = "Replace";
            tsbReplacePreset.Click += tsbReplacePreset_Click;
            // 
            // tsbMergePreset
            // 
            tsbMergePreset.Name = "tsbMergePreset";
            tsbMergePreset.ShortcutKeys = Keys.Control | Keys.M;
            tsbMergePreset.Size = new Size(159, 22);
            tsbMergePreset.Text = "Merge";
            tsbMergePreset.Click += tsbMergePreset_Click;
            // 
            // tsbAppendPreset
            // 
            tsbAppendPreset.Name = "tsbAppendPreset";
            tsbAppendPreset.ShortcutKeys = Keys.Control | Keys.P;
            tsbAppendPreset.Size = new Size(159, 22);
            tsbAppendPreset.Text = "Append";
            tsbAppendPreset.Click += tsbAppendPreset_Click;
            // 
            // tsbSubtractPreset
            // 
            tsbSubtractPreset.Name = "tsbSubtractPreset";
            tsbSubtractPreset.Size = new Size(159, 22);
            tsbSubtractPreset.Text = "Subtract";
            tsbSubtractPreset.Click += tsbSubtractPreset_Click;
            // 
            // tsddbEdit
            // 
            tsddbEdit.DropDownItems.AddRange(new ToolStripItem[] { tsbCopyPreset, tsbPastePreset, tsbDeletePreset });
            tsddbEdit.Image = ResourceImages16.copy;
            tsddbEdit.ImageTransparentColor = Color.Magenta;
            tsddbEdit.Name = "tsddbEdit";
            tsddbEdit.Size = new Size(40, 39);
            tsddbEdit.Text = "Edit";
            tsddbEdit.TextImageRelation = TextImageRelation.ImageAboveText;
            // 
            // tsbCopyPreset
            // 
            tsbCopyPreset.Image = ResourceImages16.copy;
            tsbCopyPreset.Name = "tsbCopyPreset";
            tsbCopyPreset.ShortcutKeyDisplayString = "Strg+C";
            tsbCopyPreset.Size = new Size(181, 22);
            tsbCopyPreset.Text = "Copy Preset";
            tsbCopyPreset.Click += bCopyPreset_Click;
            // 
            // tsbPastePreset
            // 
            tsbPastePreset.Image = ResourceImages16.paste;
            tsbPastePreset.Name = "tsbPastePreset";
            tsbPastePreset.ShortcutKeyDisplayString = "Strg+V";
            tsbPastePreset.Size = new Size(181, 22);
            tsbPastePreset.Text = "Paste Preset";
            tsbPastePreset.Click += bPastePreset_Click;
            // 
            // tsbDeletePreset
            // 
            tsbDeletePreset.Image = ResourceImages16.delete;
            tsbDeletePreset.Name = "tsbDeletePreset";
            tsbDeletePreset.ShortcutKeyDisplayString = "Entf";
            tsbDeletePreset.Size = new Size(181, 22);
            tsbDeletePreset.Text = "Delete Preset";
            tsbDeletePreset.Click += bDeletePreset_Click;
            // 
            // tssbApply
            // 
            tssbApply.BackColor = SystemColors.Control;
            tssbApply.DropDownItems.AddRange(new ToolStripItem[] { tsmiSelectedOnly, toolStripSeparator2, tsmiAllOnDevices, tsmiPropertyOnDevices, tsmiAll, tsmiProperty });
            tssbApply.Image = ResourceImages16.element_into;
            tssbApply.ImageTransparentColor = Color.Magenta;
            tssbApply.Name = "tssbApply";
            tssbApply.Size = new Size(54, 39);
            tssbApply.Text = "Apply";
            tssbApply.TextImageRelation = TextImageRelation.ImageAboveText;
            tssbApply.ButtonClick += tssbApply_ButtonClick;
            // 
            // tsmiSelectedOnly
            // 
            tsmiSelectedOnly.Checked = true;
            tsmiSelectedOnly.CheckOnClick = true;
            tsmiSelectedOnly.CheckState = CheckState.Checked;
            tsmiSelectedOnly.Name = "tsmiSelectedOnly";
            tsmiSelectedOnly.Size = new Size(215, 22);
            tsmiSelectedOnly.Text = "Only on selected Devices";
            tsmiSelectedOnly.CheckedChanged += tsmiSelectedOnly_CheckedChanged;
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new Size(212, 6);
            // 
            // tsmiAllOnDevices
            // 
            tsmiAllOnDevices.Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Bold, GraphicsUnit.Pixel, ((byte)(0)));
            tsmiAllOnDevices.Name = "tsmiAllOnDevices";
            tsmiAllOnDevices.Size = new Size(215, 22);
            tsmiAllOnDevices.Text = "All on stored Devices";
            tsmiAllOnDevices.Click += tsmiAllOnDevices_Click;
            // 
            // tsmiPropertyOnDevices
            // 
            tsmiPropertyOnDevices.Name = "tsmiPropertyOnDevices";
            tsmiPropertyOnDevices.Size = new Size(215, 22);
            tsmiPropertyOnDevices.Text = "Property on stored Devices";
            // 
            // tsmiAll
            // 
            tsmiAll.Name = "tsmiAll";
            tsmiAll.Size = new Size(215, 22);
            tsmiAll.Text = "All";
            tsmiAll.Click += tsmiAll_Click;
            // 
            // tsmiProperty
            // 
            tsmiProperty.Name = "tsmiProperty";
            tsmiProperty.Size = new Size(215, 22);
            tsmiProperty.Text = "Property";
            // 
            // toolStripContainer1
            // 
            toolStripContainer1.BottomToolStripPanelVisible = false;
            toolStripContainer1.ContentPanel.Controls.Add(presetGrid);
            toolStripContainer1.ContentPanel.Margin = new Padding(2);
            toolStripContainer1.ContentPanel.Size = new Size(528, 160);
            toolStripContainer1.Dock = DockStyle.Fill;
            toolStripContainer1.LeftToolStripPanelVisible = false;
            toolStripContainer1.Location = new Point(0, 0);
            toolStripContainer1.Margin = new Padding(2);
            toolStripContainer1.Name = "toolStripContainer1";
            toolStripContainer1.RightToolStripPanelVisible = false;
            toolStripContainer1.Size = new Size(528, 202);
            toolStripContainer1.TabIndex = 3;
            toolStripContainer1.Text = "toolStripContainer1";
            toolStripContainer1.TopToolStripPanel.Controls.Add(toolStrip1);
            // 
            // PresetsView
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.None;
            ClientSize = new Size(528, 202);
            Controls.Add(toolStripContainer1);
            Font = new Font("Microsoft Sans Serif", 13F, FontStyle.Regular, GraphicsUnit.Pixel, ((byte)(0)));
            Icon = (Icon)resources.GetObject("$this.Icon");
            Location = new Point(0, 0);
            MainFormMenu = MenuType.Windows;
            Margin = new Padding(2);
            MenuIconKey = "text_rich_colored_16";
            Name = "PresetsView";
            TabText = "Presets";
            Text = "Presets";
            ((ISupportInitialize)presetGrid).EndInit();
            presetContextMenu.ResumeLayout(false);
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            toolStripContainer1.ContentPanel.ResumeLayout(false);
            toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            toolStripContainer1.TopToolStripPanel.PerformLayout();
            toolStripContainer1.ResumeLayout(false);
            toolStripContainer1.PerformLayout();
            ResumeLayout(false);
        }
    }
}
