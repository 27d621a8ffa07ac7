/*
 * Shows the programmer state of one selected session as a tree grid of device groups and their
 * devices, with one column per property, inside a dockable tool window. RefreshTable fetches group
 * states for the current view mode and hands them to a ProgrammerModel. The model's add and remove
 * events, wired in the constructor, create or drop grid columns and nodes. Each row's
 * ColumnValueChanged event then pushes single-cell updates through AssignValue. Messages,
 * connection events and visibility changes queue their refreshes with BeginInvoke, and toolbar
 * buttons and registered actions send kernel commands carrying the selected session's name.
 */
using System;
using System.Windows.Forms;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using AdvancedDataGridView;
using System.Drawing;
using System.Diagnostics;
using log4net;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Command;
using Lumos.GUI.Exceptions;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using Lumos.GUI.Actions;
using Lumos.GUI.GuiActions;
using org.symefen.lumos.Kernel.GUISession;
using Lumos.GUI.Themes;
using LumosControls;
using LumosControls.Theme;
using LumosControls.Controls.ToolStrip;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Facade.Scene.Entry;
using System.ComponentModel;
using LumosLIB.GUI.Windows.Programmer;
using Lumos.GUI.Connection;
using org.symefen.lumos.XNAViews.ListView.Mode.DataGrid;
using org.symefen.lumos.XNAViews.ListView.Mode.TreeGrid;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.Scene.Fanning;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.XNAViews.ListView;
using org.symefen.lumos.Kernel.Messaging.Listener;

namespace Lumos.GUI.Windows.Programmer
{

    /// <summary>
    /// Besides being a tool window, the class listens for server messages and supplies its own
    /// tool-strip container and action items to GuiActionManager. It also passes a theme down to
    /// its child controls.
    /// </summary>
    public class ProgrammerTableViewXNA : ToolWindow, IMessageListener, IActionProvider, IActionContainerProvider, IThemingControl
    {
        /// <summary>
        /// ID of the tool strip this window registers with GuiActionManager. Every top-level action
        /// item adds it as a default container, and the enabled and checked refreshes target it by
        /// this ID.
        /// </summary>
        public static readonly string PROGRAMMER_STRIP_CONTROL_CONTAINER_ID = "{C35F7340-36CD-45ed-9936-42DD0BFB667F}";

        /// <summary>
        /// The current session; its setter also publishes the value as
        /// ConnectionManager.ProgrammerSession.
        /// </summary>
        private ISessionFacade selectedSession;
        /// <summary>
        /// Kept apart from selectedSession so the setter can deregister the previous session's
        /// topics after the field is overwritten. It is not reset when the session becomes null, so
        /// the next assignment deregisters that old name again.
        /// </summary>
        private string selectedSessionName;
        private EViewMode viewMode;
        /// <summary>
        /// Last filter predicate sent to the kernel; null means no filter and hides the Clear
        /// Filter button.
        /// </summary>
        private ProgrammerFilterPredicate _predicate;
        private IGUITheme theme;

        /// <summary>
        /// Its DrawMode is set to a TreeGridMode in InitializeComponent; the treeGrid property
        /// casts it back for all column, node and selection work.
        /// </summary>
        private org.symefen.lumos.XNAViews.ListView.ListView progDataGrid;
        private System.Windows.Forms.ToolStripContainer toolStripContainer1;
        private LumosToolStrip progToolStrip;
        private LumosToolStripComboBox cbViewMode;
        private LumosToolStripComboBox sessionComboBox;
        private LumosToolStrip toolStripValue;
        private LumosToolStripTextBox valueTextBox;
        private LumosToolStripLabel labelValue;
        private TreeGridColumn columnDeviceGroups;
        private LumosToolStripButton tsbSetFilter;
        private LumosToolStripButton tsbClearFilter;
        private LumosToolStripLabel labelProgrammer;
        private LumosToolStrip toolStrip1;
        private LumosToolStripLabel labelSnapshot;
        private LumosToolStripButton tsbWriteSnapshot;
        private LumosToolStripComboBox cbSnapshots;
        private LumosToolStripButton tsbClearSnapshot;
        private LumosToolStripButton tsbDeleteSelection;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Set only after every text in TranslateForm has been assigned; it stays false if any
        /// lookup throws.
        /// </summary>
        private bool IsInitTranslated { get; set; }

        /// <summary>
        /// Replaces the designer texts with localized strings from T._p; the first argument is a
        /// per-control key and the second the fallback text. Any exception is caught and logged as
        /// a warning, so a translation failure does not abort the constructor that calls this.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                TabText = T._p("ProgrammerTableViewXNA.TabText", "Programmer");
                this.tsbDeleteSelection.Text = T._p("ProgrammerTableViewXNA.tsbDeleteSelection.Text", "Delete Selection");
                this.tsbClearSnapshot.Text = T._p("ProgrammerTableViewXNA.tsbClearSnapshot.Text", "Clear Snapshots");
                this.tsbWriteSnapshot.Text = T._p("ProgrammerTableViewXNA.tsbWriteSnapshot.Text", "Write Snapshot");
                this.labelSnapshot.Text = T._p("ProgrammerTableViewXNA.labelSnapshot.Text", "Snapshot:");
                this.tsbClearFilter.Text = T._p("ProgrammerTableViewXNA.tsbClearFilter.Text", "Clear Filter");
                this.tsbSetFilter.Text = T._p("ProgrammerTableViewXNA.tsbSetFilter.Text", "Set Filter");
                this.labelProgrammer.Text = T._p("ProgrammerTableViewXNA.labelProgrammer.Text", "Programmer:");
                this.labelValue.Text = T._p("ProgrammerTableViewXNA.labelValue.Text", "Fade:");
                this.toolStripValue.Text = T._p("ProgrammerTableViewXNA.toolStripValue.Text", "Fade");
                this.Text = T._p("ProgrammerTableViewXNA.Text", "Programmer");
                this.columnDeviceGroups.HeaderText = T._p("ProgrammerTableViewXNA.columnDeviceGroups.HeaderText", "Name");

                IsInitTranslated = true;
            }
            catch (Exception e) { log.Warn("Unable to Translate Form: {0}", e, e.Message); }
        }

        public event EventHandler<VisibleChangedEventArgs> ContainerVisibleChanged;
        public event EventHandler<EventArgs> ActionsChanged;

        /// <summary>
        /// Typed view of the grid's draw mode. The `as` cast yields null for any draw mode other
        /// than TreeGridMode, and callers such as the constructor use the result directly.
        /// </summary>
        private org.symefen.lumos.XNAViews.ListView.Mode.TreeGridMode treeGrid
        {
            get
            {
                return this.progDataGrid.DrawMode as org.symefen.lumos.XNAViews.ListView.Mode.TreeGridMode;
            }
        }

        /// <summary>
        /// With a theme set, the getter reports the theme's grid background instead of the stored
        /// color. The Theme setter compares the two values to copy the theme color into
        /// base.BackColor.
        /// </summary>
        public override Color BackColor
        {
            get
            {
                return theme != null ? theme.XNADataGridViewBackColor : base.BackColor;
            }
            set
            {
                // Transparent is ignored and the previous background stays.
                if (value == Color.Transparent)
                    return;

                base.BackColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Same pattern as BackColor: the theme's foreground wins in the getter, and the setter
        /// stores the color and repaints.
        /// </summary>
        public override Color ForeColor
        {
            get
            {
                return theme != null ? theme.ForeColor : base.ForeColor;
            }

            set
            {
                base.ForeColor = value;
                Invalidate();
            }
        }

        /// <summary>
        /// These three cell colors fall back to Color.Empty without a theme; AssignValue converts
        /// them to XNA colors for the cells.
        /// </summary>
        private Color ProgrammerCellGroupOwnedForeColor
        {
            get { return this.Theme != null ? this.Theme.ProgrammerCellGroupOwnedForeColor : Color.Empty; }
        }
        private Color ProgrammerCellForeignGroupOwnedForeColor
        {
            get { return this.Theme != null ? this.Theme.ProgrammerCellForeignGroupOwnedForeColor : Color.Empty; }
        }
        private Color ProgrammerCellSavedColor
        {
            get { return this.Theme != null ? this.Theme.ProgrammerCellSavedColor : Color.Empty; }
        }

        /// <summary>
        /// Holds the rows and columns last built from the server's group states. Its events,
        /// subscribed in the constructor, are the only path by which grid columns and nodes get
        /// created or removed.
        /// </summary>
        private readonly ProgrammerModel model = new ProgrammerModel();

        /// <summary>
        /// Times the state fetch and the model update in RefreshTable. This only happens when
        /// printWatch is true and debug logging is on; printWatch is a readonly field initialized
        /// to false.
        /// </summary>
        private readonly Stopwatch updateWatch = new Stopwatch();
        private readonly bool printWatch = false;

        /// <summary>
        /// True while RefreshTable or a node expansion is rewriting cells; valueTextBox_KeyDown
        /// ignores keys during that time.
        /// </summary>
        private bool completeRefresh = false;


        /// <summary>
        /// The controls must exist before TranslateForm and before treeGrid is used. The model
        /// handlers are attached before any table refresh is queued, because while no session is
        /// selected, setting ViewMode queues nothing.
        /// </summary>
        public ProgrammerTableViewXNA()
            : base()
        {
            InitializeComponent();

            TranslateForm();

            // When a connection already exists, grid updates are paused here. Afterwards the two
            // ConnectionManager events pause and resume them as the connection closes and opens.
            if (ConnectionManager.getInstance().Connected)
            {
                this.progDataGrid.SuspendUpdate();
            }

            // These handlers are detached again in Dispose, so the ConnectionManager singleton
            // stops referencing a disposed window.
            ConnectionManager.getInstance().ConnectionEstablished += new EventHandler(ProgrammerTableViewXNA_ConnectionEstablished);
            ConnectionManager.getInstance().ConnectionClosing += new EventHandler(ProgrammerTableViewXNA_ConnectionClosing);

            // Selecting index 0 raises SelectedIndexChanged. For cbViewMode, "Value" is parsed to
            // EViewMode.VALUE. For cbSnapshots, index 0 is the "Load Snapshots" placeholder, which
            // cbSnapshots_SelectedIndexChanged skips.
            this.cbViewMode.SelectedIndex = 0;
            this.cbSnapshots.SelectedIndex = 0;

            // Needed because valueChanged skips cells under collapsed nodes; expansion fills those
            // children in.
            this.treeGrid.NodeExpanded += new EventHandler(this.progDataGrid_NodeExpanded);

            // The header cell value is wrapped in a StringWrapper, matching cells whose Value is
            // itself a wrapper holding the real value, as AssignValue assumes.
            this.treeGrid.HeaderCell.Value = new org.symefen.lumos.XNAViews.ListView.Mode.DataGrid.StringWrapper("Name");

            // If the mode actually changes, the setter enables or disables the value entry label
            // and text box accordingly.
            this.ViewMode = EViewMode.VALUE;

            // Each model event maps to one grid operation. The row events check the concrete type,
            // so device events only handle ProgrammerModelDeviceRow instances and group events
            // only ProgrammerModelGroupRow instances; any other row type is ignored.
            this.model.ColumnAdded += (ProgrammerModelColumn c, ProgrammerModel sender) => { createColumn(c); };
            this.model.ColumnRemoved += (ProgrammerModelColumn c, ProgrammerModel sender) => { removeColumn(c); };
            this.model.DeviceRowAdded += (ProgrammerModelRow dr, ProgrammerModel sender) => { if (dr is ProgrammerModelDeviceRow) createDeviceRow((ProgrammerModelDeviceRow)dr); };
            this.model.DeviceRowRemoved += (ProgrammerModelRow dr, ProgrammerModel sender) => { if (dr is ProgrammerModelDeviceRow) removeDeviceRow((ProgrammerModelDeviceRow)dr); };
            this.model.GroupRowAdded += (ProgrammerModelRow gr, ProgrammerModel sender) => { if (gr is ProgrammerModelGroupRow) createGroupRow((ProgrammerModelGroupRow)gr); };
            this.model.GroupRowRemoved += (ProgrammerModelRow gr, ProgrammerModel sender) => { if (gr is ProgrammerModelGroupRow) removeGroupRow((ProgrammerModelGroupRow)gr); };

            // Registers with GuiActionManager and inserts the action-built tool strip next to the
            // designer strips.
            this.initializeActionContainer();

            // Reassigning the current theme reruns the setter's side effects: copying the theme
            // colors into the base properties and pushing the theme to child controls.
            if (this.Theme != null)
                this.Theme = this.Theme;
        }


        /// <summary>
        /// Pauses grid redraws while the connection goes away.
        /// </summary>
        void ProgrammerTableViewXNA_ConnectionClosing(object sender, EventArgs e)
        {
            this.progDataGrid.SuspendUpdate();
        }


        /// <summary>
        /// Resumes grid redraws once a connection is up again.
        /// </summary>
        void ProgrammerTableViewXNA_ConnectionEstablished(object sender, EventArgs e)
        {
            this.progDataGrid.ResumeUpdate();
        }

        public override EMenuGroups MenuGroup
        {
            get { return EMenuGroups.Programming; }
        }


        /// <summary>
        /// On Enter, parses the text box as an absolute fanned value and stores it as the
        /// programmer scene's delay or fade, depending on the view mode. It then queues a
        /// RefreshTable so the box shows the stored value. In VALUE mode nothing is written. Keys
        /// are ignored while completeRefresh is set or when not connected.
        /// </summary>
        private void valueTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.completeRefresh)
                return;

            if (e.KeyCode == Keys.Return)
            {
                if (ConnectionManager.getInstance().Connected)
                {
                    string rawvalue = this.valueTextBox.Text;

                    try
                    {
                        // The result is cast with `as`, so the delay or fade receives whatever
                        // NumericFannedValue the conversion yields for the raw text.
                        NumericFannedValue val = FannedValueManager.getInstance().convertFannedValue(rawvalue, Lumos.GUI.UICustomization.EUiValueType.ABSOLUTE, null) as NumericFannedValue;

                        switch (ViewMode)
                        {
                            case EViewMode.DELAY:
                                this.SelectedSession.ProgrammerScene.GUIDelay = val;
                                this.BeginInvoke(new MethodInvoker(this.RefreshTable));
                                break;
                            case EViewMode.FADE:
                                this.SelectedSession.ProgrammerScene.GUIFade = val;
                                this.BeginInvoke(new MethodInvoker(this.RefreshTable));
                                break;
                        }
                    }
                    catch (ArgumentException)
                    {
                        // A parse failure selects the whole entry so the user can retype it. For
                        // example, text "abc" gives a selection from 0 with length 3.
                        this.valueTextBox.SelectionStart = 0;
                        this.valueTextBox.SelectionLength = rawvalue.Length;
                    }
                }
            }
        }

        /// <summary>
        /// Reloads the session list and snapshots asynchronously, and refreshes the strip's enabled
        /// and checked states. It also subscribes to selected device group changes so the Clear
        /// action's enabled state follows the selection.
        /// </summary>
        public override void connectionEstablished()
        {
            base.connectionEstablished();
            BeginInvoke(new MethodInvoker(this.RefreshComboBox));
            BeginInvoke(new MethodInvoker(this.RefreshSnapshotList));
            // ENABLED re-evaluates each item's CheckEnabledFunction, and all of these depend on
            // Connected.
            GuiActionManager.getInstance().tryRefreshActionContainer(PROGRAMMER_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ENABLED | ERefreshFlags.CHECKED);
            ISessionFacade s = ConnectionManager.getInstance().GuiSession;

            if (s != null)
            {
                s.SelectedDeviceGroupChanged += GuiSession_SelectedDeviceGroupChanged;
            }
        }

        /// <summary>
        /// Undoes connectionEstablished. Setting SelectedSession to null deregisters the old
        /// session's listeners and clears ConnectionManager.ProgrammerSession; then the
        /// group-change handler is removed.
        /// </summary>
        public override void connectionClosing()
        {
            base.connectionClosing();
            this.sessionComboBox.Items.Clear();
            this.SelectedSession = null;
            GuiActionManager.getInstance().tryRefreshActionContainer(PROGRAMMER_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ENABLED | ERefreshFlags.CHECKED);
            ISessionFacade s = ConnectionManager.getInstance().GuiSession;
            if (s != null) s.SelectedDeviceGroupChanged -= GuiSession_SelectedDeviceGroupChanged;
        }

        /// <summary>
        /// The setter only acts on a real change. With a session selected, it queues a
        /// RefreshTable, because getProgrammerState takes the mode. DELAY and FADE enable the value
        /// label and text box; any other mode disables them. Columns created afterwards take their
        /// settings from the new mode in createColumnFromObject.
        /// </summary>
        public EViewMode ViewMode
        {
            get { return this.viewMode; }
            set
            {
                if (this.viewMode != value)
                {
                    this.viewMode = value;
                    if (this.SelectedSession != null)
                        this.BeginInvoke(new MethodInvoker(this.RefreshTable));
                    switch (this.viewMode)
                    {
                        case EViewMode.DELAY:
                            this.labelValue.Enabled = this.valueTextBox.Enabled = true;
                            this.labelValue.Text = "Delay";
                            break;
                        case EViewMode.FADE:
                            this.labelValue.Enabled = this.valueTextBox.Enabled = true;
                            this.labelValue.Text = "Fade";
                            break;
                        default:
                            this.labelValue.Enabled = this.valueTextBox.Enabled = false;
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Moves the SceneChanged and SnapshotsChanged listeners from the old session's topic
        /// "Programmer/&lt;name&gt;" to the new one; for example, switching from "A" to "B"
        /// deregisters "Programmer/A" and registers "Programmer/B". It also publishes the choice as
        /// ConnectionManager.ProgrammerSession, which RefreshTable and the delete command read.
        /// Registration and the table refresh happen only while the window is visible;
        /// OnVisibleChangedHook covers the show case.
        /// </summary>
        public ISessionFacade SelectedSession
        {
            get { return this.selectedSession; }
            set
            {
                // Deregistration uses the remembered name, not the session object, so it still
                // works after the field is replaced.
                if (this.selectedSessionName != null)
                {
                    ConnectionManager.getInstance().deregisterMessageListener(this, "Programmer/" + this.selectedSessionName, "SceneChanged");
                    ConnectionManager.getInstance().deregisterMessageListener(this, "Programmer/" + this.selectedSessionName, "SnapshotsChanged");
                }
                this.selectedSession = value;
                // The two session references are kept equal here. RefreshTable reads the
                // ConnectionManager copy, while other code reads this one.
                ConnectionManager.getInstance().ProgrammerSession = value;
                if (this.SelectedSession != null)
                {
                    this.selectedSessionName = this.SelectedSession.Name;
                    if (this.Visible)
                    {
                        ConnectionManager.getInstance().registerMessageListener(this, "Programmer/" + this.selectedSessionName, "SceneChanged");
                        ConnectionManager.getInstance().registerMessageListener(this, "Programmer/" + this.selectedSessionName, "SnapshotsChanged");

                        this.BeginInvoke(new MethodInvoker(this.RefreshTable));
                    }
                }
            }
        }

        /// <summary>
        /// Re-evaluates only the enabled state of the Clear action in both the programmer strip and
        /// the main strip when the selected device group changes.
        /// </summary>
        private void GuiSession_SelectedDeviceGroupChanged(object sender, EventArgs e)
        {
            GuiActionManager.getInstance().tryRefreshAction(PROGRAMMER_STRIP_CONTROL_CONTAINER_ID, ((IActionProvider)this).ID, "ActClearProgrammer", ERefreshFlags.ENABLED);
            GuiActionManager.getInstance().tryRefreshAction(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, ((IActionProvider)this).ID, "ActClearProgrammer", ERefreshFlags.ENABLED);
        }

        /// <summary>
        /// Wired to SelectedIndexChanged. A null or non-session selection, as after Items.Clear, is
        /// ignored, so clearing the list does not reset the session.
        /// </summary>
        private void sessionComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            ISessionFacade session = this.sessionComboBox.SelectedItem as ISessionFacade;
            if (session != null)
            {
                this.SelectedSession = session;
            }
        }

        /// <summary>
        /// Every branch only queues work with BeginInvoke instead of touching controls directly.
        /// Scene entry changes refresh the table when they match the view mode or are DETAILS
        /// changes. Session messages rebuild the session list. A generic message with UniqueID
        /// "Snapshots" reloads the snapshot list, and any other generic message refreshes the
        /// table.
        /// </summary>
        void IMessageListener.onMessage(org.symefen.lumos.Kernel.Messaging.Message.IMessage message)
        {
            if (message is org.symefen.lumos.Kernel.Messaging.Message.SceneEntryChangedMessage)
            {
                org.symefen.lumos.Kernel.Messaging.Message.SceneEntryChangedMessage sceneEntryChangedMessage = (org.symefen.lumos.Kernel.Messaging.Message.SceneEntryChangedMessage)message;
                // The comparison casts both enums to int, so it relies on EViewMode and
                // EChangeType sharing underlying values for the matching modes.
                if (((int)this.ViewMode == (int)sceneEntryChangedMessage.Type) || (sceneEntryChangedMessage.Type == SceneEntryChangedMessage.EChangeType.DETAILS))
                {
                    this.BeginInvoke(new MethodInvoker(this.RefreshTable));
                }
            }
            else if (message is SessionMessage)
            {
                this.BeginInvoke(new MethodInvoker(this.RefreshComboBox));
            }
            else if (message is GenericMessage)
            {
                GenericMessage gm = (GenericMessage)message;
                // Object.Equals also tolerates a null UniqueID, which then counts as "not
                // Snapshots" and refreshes the table.
                if (Object.Equals(gm.UniqueID, "Snapshots"))
                    this.BeginInvoke(new MethodInvoker(this.RefreshSnapshotList));
                else
                {
                    this.BeginInvoke(new MethodInvoker(this.RefreshTable));
                }
            }
        }

        /// <summary>
        /// Rebuilds the session list sorted by name and reselects the current session, or the
        /// console's GUI session if none is chosen yet. Setting SelectedItem raises
        /// SelectedIndexChanged, which assigns SelectedSession, so the first load also picks the
        /// initial session. When not connected, the list stays empty.
        /// </summary>
        private void RefreshComboBox()
        {
            this.sessionComboBox.Items.Clear();
            try
            {
                ISessionFacade consoleSession = ConnectionManager.getInstance().GuiSession;
                // This local shadows the field and is only used to choose which entry to select.
                ISessionFacade selectedSession = this.SelectedSession ?? consoleSession;
                foreach (ISessionFacade session in consoleSession.AllSessions.OrderBy(c => c.Name))
                {
                    this.sessionComboBox.Items.Add(session);
                    if (session.Equals(selectedSession))
                        this.sessionComboBox.SelectedItem = session;
                }
            }
            catch (NotConnectedException)
            {
                // do nothing
            }

            // The combo is only shown with two or more sessions; with a single session it is
            // selected but hidden.
            this.sessionComboBox.Visible = this.sessionComboBox.Items.Count > 1;
        }

        /// <summary>
        /// Fetches the programmer state for the current mode and lets ProgrammerModel apply it,
        /// which through its events adds and removes columns and nodes and fires per-cell value
        /// changes. Layout and grid updates are suspended for the whole pass and resumed at the
        /// end. completeRefresh blocks value entry meanwhile.
        /// </summary>
        private void RefreshTable()
        {
            base.SuspendLayout();
            progDataGrid.SuspendUpdate();

            this.completeRefresh = true;
            IList<org.symefen.lumos.Kernel.Devices.GroupState> groupStates;

            // In DELAY and FADE, the text box first mirrors the scene's current value. In VALUE
            // mode it is left as is.
            switch (this.ViewMode)
            {
                case EViewMode.DELAY:
                    this.valueTextBox.Text = this.SelectedSession.ProgrammerScene.GUIDelay.ToString();
                    break;
                case EViewMode.FADE:
                    this.valueTextBox.Text = this.SelectedSession.ProgrammerScene.GUIFade.ToString();
                    break;
            }

            // Timing is logged only when printWatch and debug logging are both on.
            if (printWatch && log.IsDebugEnabled)
            {
                this.updateWatch.Reset();
                this.updateWatch.Start();
            }

            // Reads from ConnectionManager.ProgrammerSession, which the SelectedSession setter
            // keeps equal to SelectedSession.
            groupStates = ConnectionManager.getInstance().ProgrammerSession.getProgrammerState(this.ViewMode);

            if (printWatch && log.IsDebugEnabled)
            {
                this.updateWatch.Stop();
                log.Debug("Retreiving Programmer Model took {0} us", this.updateWatch.ElapsedTicks / 10);
                this.updateWatch.Reset();
                this.updateWatch.Start();
            }
            // The model compares the new states with its current rows and raises the add, remove
            // and value events that update the grid.
            this.model.UpdateModel(groupStates);
            if (printWatch && log.IsDebugEnabled)
            {
                this.updateWatch.Stop();
                log.Debug("Updating Programmer Modell took {0} us", this.updateWatch.ElapsedTicks / 10);
            }

            this.completeRefresh = false;

            progDataGrid.ResumeUpdate();
            base.ResumeLayout();
        }

        /// <summary>
        /// Row value-change handler. It finds the grid column by name; a name with no column is
        /// ignored. It then updates that row's cell only when every ancestor node is expanded. A
        /// top-level row has no parent and is always updated, while a device under a collapsed
        /// group is skipped and filled later by progDataGrid_NodeExpanded.
        /// </summary>
        private void valueChanged(string columnName, ProgrammerModelRow sender, ProgrammerModelValue value)
        {
            var c = this.treeGrid.Columns.FirstOrDefault(delegate(org.symefen.lumos.XNAViews.ListView.Mode.DataGrid.Column column)
            {
                return string.Equals(column.Name, columnName);
            });
            if (c != null)
            {
                #region Row-Filter
                // Only rows linked to a node through Tag, set in the create methods, can be
                // updated.
                if (sender.Tag is org.symefen.lumos.XNAViews.ListView.Mode.TreeGrid.Node)
                {
                    org.symefen.lumos.XNAViews.ListView.Mode.TreeGrid.Node n = (org.symefen.lumos.XNAViews.ListView.Mode.TreeGrid.Node)sender.Tag;
                    bool isActive = true;
                    org.symefen.lumos.XNAViews.ListView.Mode.TreeGrid.Node pn = n.Parent;
                    // Walks up the ancestors and stops at the first collapsed one.
                    while (pn != null && isActive)
                    {
                        isActive &= pn.IsExpanded;
                        pn = pn.Parent;
                    }
                    if (isActive)
                        this.AssignValue(value, n.Cells.First(delegate(org.symefen.lumos.XNAViews.ListView.Mode.DataGrid.Cell cell)
                        {
                            return cell.OwnerColumn == c;
                        }));
                }
                #endregion
            }
        }

        /// <summary>
        /// Adds a grid column whose name and header are the model column's name, and stores it in
        /// c.Tag so removeColumn can find it. Read-only and value type depend on the view mode at
        /// creation time.
        /// </summary>
        private void createColumn(ProgrammerModelColumn c)
        {
            var column = this.createColumnFromObject(null);
            column.HeaderText = column.Name = c.Name;
            this.treeGrid.AddColumn(column);
            c.Tag = column;
        }

        private void removeColumn(ProgrammerModelColumn c)
        {
            if (c.Tag is org.symefen.lumos.XNAViews.ListView.Mode.DataGrid.Column)
                this.treeGrid.RemoveColumn((org.symefen.lumos.XNAViews.ListView.Mode.DataGrid.Column)c.Tag);
        }

        /// <summary>
        /// Subscribes to the row's value changes and adds a top-level node. It links row and node
        /// both ways through Tag: valueChanged reads row.Tag, and node expansion reads node.Tag.
        /// Cell filling starts at column 1, leaving column 0 to the text passed to AddNode.
        /// </summary>
        private void createDeviceRow(ProgrammerModelDeviceRow dr)
        {
            dr.ColumnValueChanged += new RowColumnValueHandler(this.valueChanged);
            var node = this.treeGrid.AddNode(dr.Name);
            node.Tag = dr;
            dr.Tag = node;
            // Each column's value is looked up on the row by column name, e.g. dr["Dimmer"] for a
            // column named "Dimmer".
            for (int i = 1; i < this.treeGrid.ColumnsCount; i++)
                this.AssignValue(dr[this.treeGrid.Columns[i].Name], node.Cells[i]);
        }

        /// <summary>
        /// Unsubscribing with a new delegate instance works because delegates compare equal when
        /// target and method match.
        /// </summary>
        private void removeDeviceRow(ProgrammerModelDeviceRow dr)
        {
            dr.ColumnValueChanged -= new RowColumnValueHandler(this.valueChanged);
            if (dr.Tag is org.symefen.lumos.XNAViews.ListView.Mode.TreeGrid.Node)
                this.treeGrid.RemoveNode((org.symefen.lumos.XNAViews.ListView.Mode.TreeGrid.Node)dr.Tag);
        }

        /// <summary>
        /// Builds the group node like createDeviceRow, then adds each member device as a child node
        /// with its own subscription, two-way Tag link and cell values. Children are filled at
        /// creation even though the group may be collapsed.
        /// </summary>
        private void createGroupRow(ProgrammerModelGroupRow gr)
        {
            gr.ColumnValueChanged += new RowColumnValueHandler(this.valueChanged);
            var node = this.treeGrid.AddNode(gr.Name);
            node.Tag = gr;
            gr.Tag = node;
            for (int i = 1; i < this.treeGrid.ColumnsCount; i++)
                this.AssignValue(gr[this.treeGrid.Columns[i].Name], node.Cells[i]);

            // Every device of the group gets a child node here, in the order of gr.Devices;
            // progDataGrid_NodeExpanded later pairs rows and nodes by that index.
            foreach (ProgrammerModelDeviceRow dr in gr.Devices)
            {
                dr.ColumnValueChanged += new RowColumnValueHandler(this.valueChanged);
                var childNode = node.AddNode(dr.Name);
                childNode.Tag = dr;
                dr.Tag = childNode;
                for (int i = 1; i < this.treeGrid.ColumnsCount; i++)
                    this.AssignValue(dr[this.treeGrid.Columns[i].Name], childNode.Cells[i]);
            }
        }

        /// <summary>
        /// Removes the group node and drops the group's and its devices' value subscriptions. No
        /// separate RemoveNode call is made for the child nodes.
        /// </summary>
        private void removeGroupRow(ProgrammerModelGroupRow gr)
        {
            gr.ColumnValueChanged -= new RowColumnValueHandler(this.valueChanged);
            if (gr.Tag is org.symefen.lumos.XNAViews.ListView.Mode.TreeGrid.Node)
                this.treeGrid.RemoveNode((org.symefen.lumos.XNAViews.ListView.Mode.TreeGrid.Node)gr.Tag);
            // Without this, the device rows would keep calling valueChanged for nodes that are no
            // longer shown.
            foreach (ProgrammerModelDeviceRow dr in gr.Devices)
            {
                dr.ColumnValueChanged -= new RowColumnValueHandler(this.valueChanged);
            }
        }

        /// <summary>
        /// Writes a model value into a cell and colors it. An empty cell gets a new wrapper from
        /// the value for its column name. An existing wrapper just has its inner Value replaced, so
        /// a cell keeps its wrapper across refreshes, even when the new value is null. Every path
        /// that reaches the end makes the cell read-only.
        /// </summary>
        private void AssignValue(ProgrammerModelValue v, org.symefen.lumos.XNAViews.ListView.Mode.DataGrid.Cell cell)
        {
            if (cell == null)
                return;
            // With no wrapper yet and a null value, the cell stays empty.
            if (cell.Value == null)
                cell.Value = v == null ? null : v.GetCellValueWrapper(cell.OwnerColumn.Name);
            else
                cell.Value.Value = v;

            // A null value makes both text and background transparent.
            if (v == null)
            {
                cell.ForeColor = cell.BackColor = Microsoft.Xna.Framework.Color.Transparent;
            }
            else
            {
                // The foreground encodes ownership: NORMAL is transparent, own-group values use
                // the group-owned color, and values from a foreign group use the foreign color.
                // Other types leave the foreground as it was.
                switch (v.Type)
                {
                    case ProgrammerModelValue.EValueType.NORMAL:
                        cell.SelectedForeColor = cell.ForeColor = Microsoft.Xna.Framework.Color.Transparent;
                        break;

                    case ProgrammerModelValue.EValueType.GROUP_OWNED:
                        cell.SelectedForeColor = cell.ForeColor = LumosLIB.XNA.XNATools.FromWindowsColor(this.ProgrammerCellGroupOwnedForeColor);
                        break;

                    case ProgrammerModelValue.EValueType.FOREIGN_GROUP_OWNED:
                        cell.SelectedForeColor = cell.ForeColor = LumosLIB.XNA.XNATools.FromWindowsColor(this.ProgrammerCellForeignGroupOwnedForeColor);
                        break;
                }
                // The background marks saved values with the theme's saved color and clears it
                // otherwise.
                if (v.Saved)
                    cell.BackColor = LumosLIB.XNA.XNATools.FromWindowsColor(this.ProgrammerCellSavedColor);
                else
                    cell.BackColor = Microsoft.Xna.Framework.Color.Transparent;
            }
            cell.ReadOnly = true;
        }

        /// <summary>
        /// Returns the programmer scene entry with the given ID, or null when none matches; it
        /// needs a selected session.
        /// </summary>
        private ISceneEntryFacade findSceneEntry(string entryId)
        {
            return this.SelectedSession.ProgrammerScene.GUISceneEntrys.Cast<ISceneEntryFacade>().FirstOrDefault(c => c.ID.Equals(entryId));
        }

        /// <summary>
        /// Listeners exist only while the window is visible. Showing registers them and reloads
        /// sessions, snapshots and, with a session, the table, all synchronously on this call.
        /// Hiding deregisters them.
        /// </summary>
        protected override void OnVisibleChangedHook()
        {
            if (Visible)
            {
                registerForMessages();

                this.RefreshComboBox();
                this.RefreshSnapshotList();

                if (this.SelectedSession != null)
                    this.RefreshTable();
            }
            else
            {
                deregisterForMessages();
            }
        }

        /// <summary>
        /// Per-session topics are "Programmer/&lt;name&gt;". The two SessionManager topics are
        /// always registered so session registration and deregistration messages reach onMessage.
        /// </summary>
        private void registerForMessages()
        {
            if (this.SelectedSession != null)
            {
                ConnectionManager.getInstance().registerMessageListener(this, "Programmer/" + this.SelectedSession.Name, "SceneChanged");
                ConnectionManager.getInstance().registerMessageListener(this, "Programmer/" + this.SelectedSession.Name, "SnapshotsChanged");
            }
            ConnectionManager.getInstance().registerMessageListener(this, "SessionManager", "OnSessionRegistered");
            ConnectionManager.getInstance().registerMessageListener(this, "SessionManager", "OnSessionDeregistered");
        }

        /// <summary>
        /// Mirrors registerForMessages using the current session's name.
        /// </summary>
        private void deregisterForMessages()
        {
            if (this.SelectedSession != null)
            {
                ConnectionManager.getInstance().deregisterMessageListener(this, "Programmer/" + this.SelectedSession.Name, "SceneChanged");
                ConnectionManager.getInstance().deregisterMessageListener(this, "Programmer/" + this.SelectedSession.Name, "SnapshotsChanged");
            }
            ConnectionManager.getInstance().deregisterMessageListener(this, "SessionManager", "OnSessionRegistered");
            ConnectionManager.getInstance().deregisterMessageListener(this, "SessionManager", "OnSessionDeregistered");
        }

        /// <summary>
        /// Builds a column bound to the tree grid. Every listed mode makes it read-only, and DELAY
        /// and FADE also declare string values.
        /// </summary>
        private org.symefen.lumos.XNAViews.ListView.Mode.DataGrid.Column createColumnFromObject(object value)
        {
            var column = new org.symefen.lumos.XNAViews.ListView.Mode.DataGrid.Column(this.treeGrid);

            switch (ViewMode)
            {
                case EViewMode.VALUE:
                    column.ReadOnly = true;
                    break;
                
                case EViewMode.DELAY:
                case EViewMode.FADE:
                    column.ReadOnly = true;
                    column.ValueType = typeof(string);
                    break;
            }
            return column;
        }

        /// <summary>
        /// Upper-cases the item text and parses it into EViewMode, e.g. "Delay" becomes "DELAY" and
        /// then EViewMode.DELAY. Combo items must therefore match the enum names ignoring case.
        /// </summary>
        private void cbViewMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            string viewString = this.cbViewMode.SelectedItem.ToString();
            this.ViewMode = (EViewMode)Enum.Parse(typeof(EViewMode), viewString.ToUpperInvariant());
        }

        private void progDataGrid_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// The Delete key in the grid behaves like the Delete Selection button.
        /// </summary>
        private void progDataGrid_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                tsbDeleteSelection_Click(sender, e);
            }
        }

        /// <summary>
        /// Fills the children of a just-expanded group, which valueChanged skipped while they were
        /// hidden. Device rows and child nodes are paired by index, bounded by the shorter list: 3
        /// device rows and 2 child nodes update only the first 2. Unlike the create methods, column
        /// 0 is included here.
        /// </summary>
        void progDataGrid_NodeExpanded(object sender, EventArgs e)
        {
            var treeNode = sender as org.symefen.lumos.XNAViews.ListView.Mode.TreeGrid.Node;
            if (treeNode.Tag is ProgrammerModelGroupRow)
            {
                this.completeRefresh = true;
                var gr = (ProgrammerModelGroupRow)treeNode.Tag;
                var devicerows = gr.Devices;
                // Goes column by column, so each column's value is looked up on every child row
                // before moving on.
                for (int columnIndex = 0; columnIndex < this.treeGrid.ColumnsCount; columnIndex++)
                    for (int i = 0; i < devicerows.Count && i < treeNode.Nodes.Count; i++)
                    {
                        var v = devicerows[i][this.treeGrid.Columns[columnIndex].Name];
                        AssignValue(v, treeNode.Nodes[i].Cells[columnIndex]);
                    }
                this.completeRefresh = false;
            }
        }


        /// <summary>
        /// Both provider IDs resolve to the window ID, so the action and its container share one
        /// identifier.
        /// </summary>
        string IActionProvider.ID
        {
            get { return this.WindowID; }
        }

        /// <summary>
        /// Rebuilt on every read, so connection state and the selected device group are sampled at
        /// the moment the manager asks.
        /// </summary>
        ReadOnlyCollection<ActionItemMetadata> IActionProvider.Actions
        {
            get
            {
                List<ActionItemMetadata> temp = new List<ActionItemMetadata>();

                #region global actions
                temp.AddRange(GetGlobalItems());
                #endregion

                return temp.AsReadOnly();
            }
        }

        ReadOnlyCollection<CommandLineActionMetadata> IActionProvider.CommandLineActions
        {
            get { return null; }
        }

        void IActionProvider.ActionInvoked(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
        {
        }

        /// <summary>
        /// Builds three top-level strip items: Undo Clear, Clear and Output Mode. While connected,
        /// Clear gets a "Clear Selected" submenu. Under it sits one entry per property of the
        /// selected device group, each tagged with its property facade; the untagged parent clears
        /// without a property ID. Output Mode holds All, Filtered and Blind entries tagged with
        /// their EOutputMode, used by OutputMode_Click and by the filter buttons through aliases.
        /// </summary>
        private List<ActionItemMetadata> GetGlobalItems()
        {
            List<ActionItemMetadata> temp;

            ActionItemMetadata i, miClear, miClearSelected;
            int index;

            #region global actions
            temp = new List<ActionItemMetadata>
                {
                    new ActionItemMetadata("ActUndoClearProgrammer", ((IActionProvider)this).ID, T.@_("Undo Clear"), "undo", EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.IMAGE_ONLY, 1, "20_Programmer", null, new ActionItemCallback(UndoClear_Click)),
                };

            // The trailing callback runs Clear_Click, which sends clearProgrammer for the selected
            // session.
            miClear = new ActionItemMetadata("ActClearProgrammer", ((IActionProvider)this).ID, T.@_("Clear"), "form_blue_delete_16", EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.IMAGE_ONLY, 0, "20_Programmer", null, new ActionItemCallback(Clear_Click));
            if (ConnectionManager.getInstance().Connected)
            {
                try
                {
                    var session = ConnectionManager.getInstance().GuiSession;
                    miClearSelected = new ActionItemMetadata("ActClearSelected", ((IActionProvider)this).ID, T.@_("Clear Selected"), null, EActionItemDisplayType.TEXT_ONLY, 0, "ClearSelected", miClear, new ActionItemCallback(ClearSelected_Click));
                    // This item also needs a selected device group. The later loop only overwrites
                    // CheckEnabledFunction on top-level items, so this condition stays.
                    miClearSelected.CheckEnabledFunction = (o, s2, t) => ConnectionManager.getInstance().Connected && ConnectionManager.getInstance().GuiSession != null && ConnectionManager.getInstance().GuiSession.SelectedDeviceGroup != null;
                    var i2 = miClearSelected;
                    IDeviceGroupFacade group;
                    if (session != null && (group = session.SelectedDeviceGroup) != null)
                    {
                        index = 0;
                        foreach (var dpfacade in group.GUIProperties)
                        {
                            // Sub-item IDs append the property name, e.g. a property "Dimmer"
                            // gives "ActClearSelected_Dimmer". Their order follows GUIProperties,
                            // counting up from 0.
                            ActionItemMetadata meta = new ActionItemMetadata("ActClearSelected_" + dpfacade.Name, ((IActionProvider)this).ID, dpfacade.Name, null, EActionItemDisplayType.TEXT_ONLY, index++, "ClearSelected", i2, new ActionItemCallback(ClearSelected_Click));
                            meta.Tag = dpfacade;
                            i2.AddSubAction(meta);
                        }
                    }
                    // Added even when no group is selected, so Clear always shows the Clear
                    // Selected entry while connected.
                    miClear.AddSubAction(i2);
                }
                catch (NotConnectedException)
                {
                    // do nothing
                }
            }
            temp.Add(miClear);

            // miClear is reused for the Output Mode item after the Clear item has already gone
            // into temp. It gets the highest order value of the three.
            miClear = new ActionItemMetadata("ActOutputMode", ((IActionProvider)this).ID, T.@_("Output Mode"), "uninstall_16", EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.IMAGE_ONLY, int.MaxValue, "20_Programmer");
            i = new ActionItemMetadata("ActOutputAll", ((IActionProvider)this).ID, T.@_("All"), null, EActionItemDisplayType.TEXT_ONLY, 0, "Item", miClear, new ActionItemCallback(OutputMode_Click));
            i.Tag = EOutputMode.Default;
            miClear.AddSubAction(i);
            i = new ActionItemMetadata("ActOutputFiltered", ((IActionProvider)this).ID, T.@_("Filtered"), "funnel_16", EActionItemDisplayType.TEXT_ONLY, 1, "Item", miClear, new ActionItemCallback(OutputMode_Click));
            i.Tag = EOutputMode.Filtered;
            miClear.AddSubAction(i);
            i = new ActionItemMetadata("ActOutputBlind", ((IActionProvider)this).ID, T.@_("Blind"), "sign_warning_16", EActionItemDisplayType.TEXT_ONLY, 2, "Item", miClear, new ActionItemCallback(OutputMode_Click));
            i.Tag = EOutputMode.Blind;
            miClear.AddSubAction(i);
            temp.Add(miClear);
            #endregion

            foreach (var item in temp)
            {
                // Every top-level item is enabled only while connected and is offered to both the
                // main strip and this window's strip.
                item.CheckEnabledFunction = (o, s, t) => ConnectionManager.getInstance().Connected;
                item.AddDefaultContainers(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, PROGRAMMER_STRIP_CONTROL_CONTAINER_ID);
            }

            return temp;
        }

        private void OnActionsChanged()
        {
            if (ActionsChanged != null)
                ActionsChanged(this, EventArgs.Empty);
        }


        string IActionContainerProvider.ID
        {
            get { return ((IActionProvider)this).ID; }
        }

        /// <summary>
        /// A single tool-strip container, the one added to the top panel in
        /// initializeActionContainer.
        /// </summary>
        System.Collections.ObjectModel.ReadOnlyCollection<Lumos.GUI.GuiActions.ActionContainerMetadata> IActionContainerProvider.ActionContainers
        {
            get
            {
                List<ActionContainerMetadata> temp = new List<ActionContainerMetadata>
                {
                    new ActionContainerMetadata(PROGRAMMER_STRIP_CONTROL_CONTAINER_ID, EActionContainerType.TOOL_STRIP)
                };

                return temp.AsReadOnly();
            }
        }

        /// <summary>
        /// Registers this window as both container provider and action provider. It then adds the
        /// manager-built control for this window's strip ID to the top tool strip panel and
        /// refreshes its enabled, checked and display state.
        /// </summary>
        private void initializeActionContainer()
        {
            GuiActionManager.getInstance().registerActionContainerProvider(this);
            GuiActionManager.getInstance().registerActionProvider(this);

            // The strip sits beside the three designer strips in the same top panel.
            toolStripContainer1.TopToolStripPanel.Controls.Add(GuiActionManager.getInstance().getActionContainerProviderContainer(this, PROGRAMMER_STRIP_CONTROL_CONTAINER_ID));
            GuiActionManager.getInstance().tryRefreshActionContainer(PROGRAMMER_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ENABLED | ERefreshFlags.CHECKED | ERefreshFlags.UPDATE_DISPLAY);
        }

        /// <summary>
        /// The strip is visible exactly when the window is; OnContainerVisibleChanged reports
        /// changes to this value.
        /// </summary>
        bool IActionContainerProvider.getVisible(string containerId)
        {
            return this.Visible;
        }

        object IActionContainerProvider.getContext(string containerId)
        {
            return null;
        }


        /// <summary>
        /// Like the other action callbacks, it acts only on a left-button release (down false) with
        /// a selected session and an open connection. It sends the session name to the kernel
        /// command "clearProgrammer". A NotConnectedException from a dropped connection is
        /// swallowed.
        /// </summary>
        private void Clear_Click(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
        {
            if (this.SelectedSession != null && ConnectionManager.getInstance().Connected && !down)
            {
                if (buttons == EMouseButtons.Left)
                {
                    try
                    {
                        var session = ConnectionManager.getInstance().GuiSession;
                        ICommand c = session.getCommandInstance("Kernel", "clearProgrammer");
                        c.execute(new object[] { this.SelectedSession.Name });
                    }
                    catch (NotConnectedException)
                    {
                        // do nothing
                    }
                }
            }
        }

        /// <summary>
        /// A property sub-item sends that property's ID, so only that property is cleared; the
        /// parent item sends null instead.
        /// </summary>
        private void ClearSelected_Click(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
        {
            if (this.SelectedSession != null && ConnectionManager.getInstance().Connected && !down)
            {
                if (buttons == EMouseButtons.Left)
                {
                    string pPropID = null;
                    if (m.Tag is Lumos.GUI.Facade.DeviceProperties.IDevicePropertyFacade)
                    {
                        pPropID = ((Lumos.GUI.Facade.DeviceProperties.IDevicePropertyFacade)m.Tag).ID;
                    }

                    try
                    {
                        var session = ConnectionManager.getInstance().GuiSession;
                        ICommand c = session.getCommandInstance("Kernel", "clearProgrammerSelective");
                        c.execute(new object[] { this.SelectedSession.Name, pPropID });
                    }
                    catch (NotConnectedException)
                    { }
                }
            }
        }

        /// <summary>
        /// Sends "undoClearProgrammer" for the selected session under the same button and
        /// connection conditions as Clear_Click.
        /// </summary>
        private void UndoClear_Click(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
        {
            if (this.SelectedSession != null && ConnectionManager.getInstance().Connected && !down)
            {
                if (buttons == EMouseButtons.Left)
                {
                    try
                    {
                        var session = ConnectionManager.getInstance().GuiSession;
                        ICommand c = session.getCommandInstance("Kernel", "undoClearProgrammer");
                        c.execute(new object[] { this.SelectedSession.Name });
                    }
                    catch (NotConnectedException)
                    { }
                }
            }
        }

        /// <summary>
        /// The item's Tag carries the EOutputMode sent with the session name; items without one are
        /// ignored.
        /// </summary>
        private void OutputMode_Click(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
        {
            if (this.SelectedSession != null && ConnectionManager.getInstance().Connected && !down && m.Tag is EOutputMode)
            {
                if (buttons == EMouseButtons.Left)
                {
                    try
                    {
                        var session = ConnectionManager.getInstance().GuiSession;
                        ICommand c = session.getCommandInstance("Kernel", "setProgrammerOutputMode");
                        c.execute(new object[] { this.SelectedSession.Name, (EOutputMode)m.Tag });

                        // Marks the clicked menu item through ControlTools.CheckOnlyThisItem; when
                        // the sender is not a ToolStripMenuItem, null is passed.
                        ControlTools.CheckOnlyThisItem(sender as ToolStripMenuItem);
                    }
                    catch (NotConnectedException)
                    { }
                }
            }
        }


        private void ProgrammerTableView_VisibleChanged(object sender, EventArgs e)
        {
            OnContainerVisibleChanged();
        }

        public override void ActiveContentChanged(Lumos.GUI.BaseWindow.BaseWindow activeContent)
        {
            base.ActiveContentChanged(activeContent);
            OnContainerVisibleChanged();
        }

        /// <summary>
        /// Every assignment, including null, sends "setProgrammerFilterPredicate" for the selected
        /// session and shows Clear Filter only while a predicate is set. The getter returns the
        /// last value assigned.
        /// </summary>
        private ProgrammerFilterPredicate Predicate
        {
            get { return this._predicate; }
            set
            {
                this._predicate = value;
                this.tsbClearFilter.Visible = this._predicate != null;

                var session = ConnectionManager.getInstance().GuiSession;
                ICommand c = session.getCommandInstance("Kernel", "setProgrammerFilterPredicate");
                c.execute(new object[] { this.SelectedSession.Name, this._predicate });
            }
        }

        /// <summary>
        /// Hidden from the designer and property grid; the value is only assigned in code.
        /// </summary>
        [Browsable(false)]
        [EditorBrowsable(EditorBrowsableState.Never)]
        [DefaultValue(null)]
        public IGUITheme Theme
        {
            get
            {
                return theme;
            }
            set
            {
                theme = value;
                // The overridden getters already return the theme colors, so these lines copy them
                // into the stored base values when they differ.
                if (BackColor != base.BackColor) base.BackColor = BackColor;
                if (ForeColor != base.ForeColor) base.ForeColor = ForeColor;

                // Only direct child controls implementing IThemingControl receive the theme, and
                // only when they don't already have it.
                foreach (System.Windows.Forms.Control c in Controls)
                    if (c is IThemingControl)
                        if (((IThemingControl)c).Theme != this.Theme)
                            ((IThemingControl)c).Theme = this.Theme;

                Invalidate();
            }
        }

        /// <summary>
        /// Opens the filter dialog seeded with the current predicate. On confirm with a non-null
        /// predicate, the predicate is sent to the kernel and the Filtered output mode is triggered
        /// as if its item were clicked. Cancel or a null result changes nothing.
        /// </summary>
        private void tsbFilter_Click(object sender, EventArgs e)
        {
            ProgrammerFilterPredicate predicate = null;

            if (ConnectionManager.getInstance().Connected && ProgrammerFilter.ShowFilter(out predicate, this.Predicate, true, false, null))
            {
                if (predicate != null)
                {
                    this.Predicate = predicate;
                    GuiActionManager.getInstance().InvokeAliasMouseUp("ActOutputFiltered", PROGRAMMER_STRIP_CONTROL_CONTAINER_ID, EMouseButtons.Left);
                }
            }
        }

        /// <summary>
        /// Clears the predicate on the kernel side and switches the output mode back to All through
        /// the same alias mechanism.
        /// </summary>
        private void tsbClearFilter_Click(object sender, EventArgs e)
        {
            this.Predicate = null;
            GuiActionManager.getInstance().InvokeAliasMouseUp("ActOutputAll", PROGRAMMER_STRIP_CONTROL_CONTAINER_ID, EMouseButtons.Left);
        }

        /// <summary>
        /// Raises one event per declared container with its current visibility; nothing is computed
        /// when no handler is attached.
        /// </summary>
        private void OnContainerVisibleChanged()
        {
            if (ContainerVisibleChanged != null)
                foreach (ActionContainerMetadata am in ((IActionContainerProvider)this).ActionContainers)
                    ContainerVisibleChanged(this, new VisibleChangedEventArgs(am.ContainerID, ((IActionContainerProvider)this).getVisible(am.ContainerID)));
        }

        /// <summary>
        /// The snapshot name is "Snapshot " followed by the current local time in long time format.
        /// </summary>
        private void tsbWriteSnapshot_Click(object sender, EventArgs e)
        {
            if (ConnectionManager.getInstance().Connected)
            {
                var session = ConnectionManager.getInstance().GuiSession;
                ICommand c = session.getCommandInstance("Kernel", "writeProgrammerSnapshot");
                c.execute(new object[] { this.SelectedSession.Name, "Snapshot " + DateTime.Now.ToLongTimeString() });
            }
        }

        /// <summary>
        /// Index 0 is the "Load Snapshots" placeholder and loads nothing. Any other item's text is
        /// sent as the snapshot name to "loadProgrammerSnapshot". Choosing the already selected
        /// item raises no event, but RefreshSnapshotList resets the selection to 0.
        /// </summary>
        private void cbSnapshots_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (this.cbSnapshots.SelectedIndex > 0)
            {
                string snap = (string)this.cbSnapshots.SelectedItem;
                var session = ConnectionManager.getInstance().GuiSession;
                ICommand c = session.getCommandInstance("Kernel", "loadProgrammerSnapshot");

                c.execute(new object[] { this.SelectedSession.Name, snap });
            }
        }

        /// <summary>
        /// Clears all snapshots of the selected session; it does nothing without a connection or
        /// session.
        /// </summary>
        private void tsbClearSnapshots_Click(object sender, EventArgs e)
        {
            if (!ConnectionManager.getInstance().Connected || this.SelectedSession == null) return;
            var session = ConnectionManager.getInstance().GuiSession;
            ICommand c = session.getCommandInstance("Kernel", "clearProgrammerSnapshots");
            c.execute(new object[] { this.SelectedSession.Name });
        }

        /// <summary>
        /// Keeps the placeholder at index 0, removes every item after it and resets the selection
        /// to the placeholder, which cbSnapshots_SelectedIndexChanged ignores. It then appends the
        /// names returned by the lookup "/Session/&lt;name&gt;/Programmer/Snapshots". A result that
        /// is not a string collection leaves only the placeholder.
        /// </summary>
        private void RefreshSnapshotList()
        {
            if (this.SelectedSession == null) return;
            while (this.cbSnapshots.Items.Count > 1) this.cbSnapshots.Items.RemoveAt(1);
            this.cbSnapshots.SelectedIndex = 0;
            try
            {
                var session = ConnectionManager.getInstance().GuiSession;
                ICommand c = session.getLookupCommand("/Session/" + this.SelectedSession.Name + "/Programmer/Snapshots");
                ReadOnlyCollection<string> names = c.execute(new object[0]) as ReadOnlyCollection<string>;
                if (names != null)
                {
                    LumosTools.AddRange<object>(this.cbSnapshots.Items, names);
                }
            }
            catch (NotConnectedException)
            { }
        }

        /// <summary>
        /// Works only in VALUE mode and with a connection. Each selected cell holding a
        /// ProgrammerModelValue sends "deleteProgrammerValue" for
        /// ConnectionManager.ProgrammerSession; empty cells and other values are skipped.
        /// </summary>
        private void tsbDeleteSelection_Click(object sender, EventArgs e)
        {
            if (!ConnectionManager.getInstance().Connected) return;
            if (this.ViewMode == EViewMode.VALUE)
            {
                try
                {
                    var session = ConnectionManager.getInstance().GuiSession;
                    var sessionPr = ConnectionManager.getInstance().ProgrammerSession;
                    ICommand c = session.getCommandInstance("Kernel", "deleteProgrammerValue");
                    bool updatemodelnecessary = false;
                    foreach (org.symefen.lumos.XNAViews.ListView.Mode.DataGrid.Cell cell in this.treeGrid.SelectedCells)
                    {
                        if (cell.Value == null)
                            continue;

                        ProgrammerModelValue v = cell.Value.Value as ProgrammerModelValue;

                        if (v == null)
                            continue;

                        // A device value sends (session, GroupID, GroupOrDeviceID, EntryID). A
                        // group value moves GroupOrDeviceID to the second slot and passes null for
                        // the device.
                        if (v.IsDeviceEntry)
                        {
                            updatemodelnecessary |= (bool)c.execute(new object[] { sessionPr.Name, v.GroupID, v.GroupOrDeviceID, v.EntryID });
                        }
                        else {
                            updatemodelnecessary |= (bool)c.execute(new object[] { sessionPr.Name, v.GroupOrDeviceID, null, v.EntryID });
                        }
                    }
                }
                catch (NotConnectedException)
                { }
            }
        }

        /// <summary>
        /// Detaches the ConnectionManager handlers before disposing the designer components and the
        /// base window.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                ConnectionManager.getInstance().ConnectionEstablished -= new EventHandler(ProgrammerTableViewXNA_ConnectionEstablished);
                ConnectionManager.getInstance().ConnectionClosing -= new EventHandler(ProgrammerTableViewXNA_ConnectionClosing);
            }
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout inside a ToolStripContainer: three tool strips (value entry, programmer
        /// controls, snapshots) above the grid. The grid's DrawMode is set to TreeGridMode here,
        /// which treeGrid relies on. The value strip and cbViewMode start hidden, and cbSnapshots
        /// starts with its placeholder item.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ProgrammerTableViewXNA));
            this.progDataGrid = new org.symefen.lumos.XNAViews.ListView.ListView();
            this.columnDeviceGroups = new TreeGridColumn();
            this.toolStripContainer1 = new System.Windows.Forms.ToolStripContainer();
            this.toolStripValue = new LumosToolStrip();
            this.labelValue = new LumosToolStripLabel();
            this.valueTextBox = new LumosToolStripTextBox();
            this.progToolStrip = new LumosToolStrip();
            this.labelProgrammer = new LumosToolStripLabel();
            this.sessionComboBox = new LumosToolStripComboBox();
            this.cbViewMode = new LumosToolStripComboBox();
            this.tsbSetFilter = new LumosToolStripButton();
            this.tsbClearFilter = new LumosToolStripButton();
            this.toolStrip1 = new LumosToolStrip();
            this.labelSnapshot = new LumosToolStripLabel();
            this.tsbWriteSnapshot = new LumosToolStripButton();
            this.cbSnapshots = new LumosToolStripComboBox();
            this.tsbClearSnapshot = new LumosToolStripButton();
            this.tsbDeleteSelection = new LumosToolStripButton();
            this.toolStripContainer1.ContentPanel.SuspendLayout();
            this.toolStripContainer1.TopToolStripPanel.SuspendLayout();
            this.toolStripContainer1.SuspendLayout();
            this.toolStripValue.SuspendLayout();
            this.progToolStrip.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // progDataGrid
            // 
            this.progDataGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.progDataGrid.Location = new System.Drawing.Point(0, 0);
            this.progDataGrid.Name = "progDataGrid";
            this.progDataGrid.Size = new System.Drawing.Size(767, 201);
            this.progDataGrid.TabIndex = 0;
            this.progDataGrid.KeyUp += new System.Windows.Forms.KeyEventHandler(this.progDataGrid_KeyUp);
            this.progDataGrid.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.progDataGrid_KeyPress);
            this.progDataGrid.DrawMode = new org.symefen.lumos.XNAViews.ListView.Mode.TreeGridMode();
            // 
            // columnDeviceGroups
            // 
            this.columnDeviceGroups.DefaultNodeImage = null;
            this.columnDeviceGroups.HeaderText = "Name";
            this.columnDeviceGroups.Name = "columnDeviceGroups";
            this.columnDeviceGroups.ReadOnly = true;
            this.columnDeviceGroups.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // toolStripContainer1
            // 
            this.toolStripContainer1.ContentPanel.Controls.Add(this.progDataGrid);
            this.toolStripContainer1.ContentPanel.Size = new System.Drawing.Size(767, 201);
            this.toolStripContainer1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainer1.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainer1.Name = "toolStripContainer1";
            this.toolStripContainer1.Size = new System.Drawing.Size(767, 273);
            this.toolStripContainer1.TabIndex = 3;
            this.toolStripContainer1.Text = "toolStripContainer1";
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStripValue);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.progToolStrip);
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(this.toolStrip1);
            // 
            // toolStripValue
            // 
            this.toolStripValue.AllowMerge = false;
            this.toolStripValue.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStripValue.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labelValue,
            this.valueTextBox});
            this.toolStripValue.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            this.toolStripValue.Location = new System.Drawing.Point(3, 0);
            this.toolStripValue.MinimumSize = new System.Drawing.Size(180, 36);
            this.toolStripValue.Name = "toolStripValue";
            this.toolStripValue.Size = new System.Drawing.Size(180, 36);
            this.toolStripValue.TabIndex = 1;
            this.toolStripValue.Text = "Fade";
            this.toolStripValue.Visible = false;
            // 
            // labelValue
            // 
            this.labelValue.Enabled = false;
            this.labelValue.Name = "labelValue";
            this.labelValue.Size = new System.Drawing.Size(35, 33);
            this.labelValue.Text = "Fade:";
            // 
            // valueTextBox
            // 
            this.valueTextBox.Enabled = false;
            this.valueTextBox.Name = "valueTextBox";
            this.valueTextBox.Size = new System.Drawing.Size(100, 36);
            this.valueTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.valueTextBox_KeyDown);
            // 
            // progToolStrip
            // 
            this.progToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.progToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labelProgrammer,
            this.tsbDeleteSelection,
            this.sessionComboBox,
            this.cbViewMode,
            this.tsbSetFilter,
            this.tsbClearFilter});
            this.progToolStrip.Location = new System.Drawing.Point(3, 0);
            this.progToolStrip.Name = "progToolStrip";
            this.progToolStrip.Size = new System.Drawing.Size(564, 36);
            this.progToolStrip.TabIndex = 0;
            // 
            // labelProgrammer
            // 
            this.labelProgrammer.Name = "labelProgrammer";
            this.labelProgrammer.Size = new System.Drawing.Size(69, 33);
            this.labelProgrammer.Text = "Programmer:";
            // 
            // sessionComboBox
            // 
            this.sessionComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.sessionComboBox.Name = "sessionComboBox";
            this.sessionComboBox.Size = new System.Drawing.Size(121, 36);
            this.sessionComboBox.SelectedIndexChanged += new System.EventHandler(this.sessionComboBox_SelectedValueChanged);
            // 
            // cbViewMode
            // 
            this.cbViewMode.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            LumosTools.AddRange<object>(this.cbViewMode.Items, new object[] {
            "Value",
            "Delay",
            "Fade"});
            this.cbViewMode.Name = "cbViewMode";
            this.cbViewMode.Size = new System.Drawing.Size(122, 36);
            this.cbViewMode.Visible = false;
            this.cbViewMode.SelectedIndexChanged += new System.EventHandler(this.cbViewMode_SelectedIndexChanged);
            // 
            // tsbSetFilter
            // 
            this.tsbSetFilter.Image = Properties.ResourceImages16.funnel;
            this.tsbSetFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbSetFilter.Name = "tsbSetFilter";
            this.tsbSetFilter.Size = new System.Drawing.Size(54, 33);
            this.tsbSetFilter.Text = "Set Filter";
            this.tsbSetFilter.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbSetFilter.Click += new System.EventHandler(this.tsbFilter_Click);
            // 
            // tsbClearFilter
            // 
            this.tsbClearFilter.Image = Properties.ResourceImages16.delete;
            this.tsbClearFilter.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClearFilter.Name = "tsbClearFilter";
            this.tsbClearFilter.Size = new System.Drawing.Size(63, 33);
            this.tsbClearFilter.Text = "Clear Filter";
            this.tsbClearFilter.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbClearFilter.Visible = false;
            this.tsbClearFilter.Click += new System.EventHandler(this.tsbClearFilter_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.labelSnapshot,
            this.tsbWriteSnapshot,
            this.cbSnapshots,
            this.tsbClearSnapshot});
            this.toolStrip1.Location = new System.Drawing.Point(3, 36);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(365, 36);
            this.toolStrip1.TabIndex = 2;
            // 
            // labelSnapshot
            // 
            this.labelSnapshot.Name = "labelSnapshot";
            this.labelSnapshot.Size = new System.Drawing.Size(56, 33);
            this.labelSnapshot.Text = "Snapshot:";
            // 
            // tsbWriteSnapshot
            // 
            this.tsbWriteSnapshot.Image = Properties.ResourceImages16.history_add;
            this.tsbWriteSnapshot.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbWriteSnapshot.Name = "tsbWriteSnapshot";
            this.tsbWriteSnapshot.Size = new System.Drawing.Size(85, 33);
            this.tsbWriteSnapshot.Text = "Write Snapshot";
            this.tsbWriteSnapshot.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbWriteSnapshot.Click += new System.EventHandler(this.tsbWriteSnapshot_Click);
            // 
            // cbSnapshots
            // 
            this.cbSnapshots.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            LumosTools.AddRange<object>(this.cbSnapshots.Items, new object[] {
            "Load Snapshots"});
            this.cbSnapshots.Name = "cbSnapshots";
            this.cbSnapshots.Size = new System.Drawing.Size(121, 36);
            this.cbSnapshots.SelectedIndexChanged += new System.EventHandler(this.cbSnapshots_SelectedIndexChanged);
            // 
            // tsbClearSnapshot
            // 
            this.tsbClearSnapshot.Image = Properties.ResourceImages16.history_delete;
            this.tsbClearSnapshot.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbClearSnapshot.Name = "tsbClearSnapshot";
            this.tsbClearSnapshot.Size = new System.Drawing.Size(89, 33);
            this.tsbClearSnapshot.Text = "Clear Snapshots";
            this.tsbClearSnapshot.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbClearSnapshot.Click += new System.EventHandler(this.tsbClearSnapshots_Click);
            // 
            // tsbDeleteSelection
            // 
            this.tsbDeleteSelection.Image = ((System.Drawing.Image)(resources.GetObject("tsbDeleteSelection.Image")));
            this.tsbDeleteSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbDeleteSelection.Name = "tsbDeleteSelection";
            this.tsbDeleteSelection.Size = new System.Drawing.Size(88, 33);
            this.tsbDeleteSelection.Text = "Delete Selection";
            this.tsbDeleteSelection.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageAboveText;
            this.tsbDeleteSelection.Click += new System.EventHandler(this.tsbDeleteSelection_Click);
            // 
            // ProgrammerTableViewXNA
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.None;
            this.ClientSize = new System.Drawing.Size(767, 273);
            this.Controls.Add(this.toolStripContainer1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 13F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel, ((byte)(0)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Location = new System.Drawing.Point(0, 0);
            this.MainFormMenu = LumosLIB.GUI.Windows.MenuType.Windows;
            this.MenuIconKey = "form_blue_16";
            this.Name = "ProgrammerTableView";
            this.TabText = "Programmer";
            this.Text = "Programmer";
            this.VisibleChanged += new System.EventHandler(this.ProgrammerTableView_VisibleChanged);
            this.toolStripContainer1.ContentPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainer1.TopToolStripPanel.PerformLayout();
            this.toolStripContainer1.ResumeLayout(false);
            this.toolStripContainer1.PerformLayout();
            this.toolStripValue.ResumeLayout(false);
            this.toolStripValue.PerformLayout();
            this.progToolStrip.ResumeLayout(false);
            this.progToolStrip.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
