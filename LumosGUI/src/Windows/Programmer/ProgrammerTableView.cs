/*
 * Shows the programmer state of one GUI session as a tree grid of groups and devices, with one
 * column per model column, and sends the user's edits, filters, snapshots and clear commands to
 * the kernel as named commands. Kernel messages and view-mode or session changes queue
 * RefreshTable, which fetches group states and hands them to ProgrammerModel; the model's add and
 * remove events then build or tear down grid columns and rows. Each row and its TreeGridNode point
 * at each other through Tag, and the cell values are the ProgrammerModelValue objects themselves,
 * which delete reads back. The selected session is stored both here and in
 * ConnectionManager.ProgrammerSession, and RefreshTable and delete read the latter.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using AdvancedDataGridView;
using LumosLIB.Kernel.Scene.Fanning;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Facade.Scene;
using Lumos.GUI.Facade.Scene.Entry;
using Lumos.GUI.Facade.Scene.Fanning;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Connection;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.Scene.Entry;
using org.symefen.lumos.Kernel.Command;
using LumosLIB.GUI.Windows;
using LumosLIB.GUI.Windows.Programmer;
using Lumos.GUI.Actions;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Properties;

namespace Lumos.GUI.Windows.Programmer
{
    public partial class ProgrammerTableView : ToolWindow, IMessageListener, IActionProvider, IActionContainerProvider
    {
        #region Member
        /// <summary>
        /// Holds the columns and rows built from the last group states; its events are the only
        /// path by which grid columns and rows are created or removed.
        /// </summary>
        private readonly ProgrammerModel model = new ProgrammerModel();
        /// <summary>
        /// Used only for the optional debug timing in RefreshTable.
        /// </summary>
        private readonly Stopwatch updateWatch = new Stopwatch();
        #endregion

        #region Constructor
        public ProgrammerTableView()
        {
            // Setting SelectedIndex below raises the combo handlers, so InitializeComponent must
            // run first; index 0 of cbViewMode is "Value", which the handler parses into
            // EViewMode.VALUE.
            InitializeComponent();
            this.cbViewMode.SelectedIndex = 0;
            // Index 0 is the "Load Snapshots" placeholder, which the selection handler ignores, so
            // this loads nothing.
            this.cbSnapshots.SelectedIndex = 0;
            // Replaces the designer's edit mode, but AssignValue marks every filled cell
            // read-only.
            this.progDataGrid.EditMode = DataGridViewEditMode.EditOnKeystrokeOrF2;

            // Collapsed child rows are skipped by valueChanged, so expanding a group has to fill
            // its children's cells.
            this.progDataGrid.NodeExpanded += new ExpandedEventHandler(progDataGrid_NodeExpanded);

            // setup the cell styles
            this.normalStyle = this.progDataGrid.DefaultCellStyle;
            // Clone of normalStyle is taken per cell in AssignValue, so these shared styles are
            // never changed by the per-cell green background.
            this.groupOwnedStyle = new DataGridViewCellStyle();
            this.groupOwnedStyle.ForeColor = Color.Black;
            this.groupOwnedStyle.SelectionForeColor = Color.Black;

            this.foreignGroupStyle = new DataGridViewCellStyle();
            this.foreignGroupStyle.ForeColor = Color.Gray;
            this.foreignGroupStyle.SelectionForeColor = Color.Gray;

            // The setter acts only when the value differs from the stored one, so this has an
            // effect only if the combo handler has not already set VALUE.
            this.ViewMode = EViewMode.VALUE;

            // register for model changes
            this.model.ColumnAdded += (c, sender) => createColumn(c);
            this.model.ColumnRemoved += (c, sender) => removeColumn(c);

            // The model events are typed by base row classes; rows of any other runtime type are
            // ignored here and get no grid node.
            this.model.DeviceRowAdded += (dr, sender) => { if (dr is ProgrammerModelDeviceRow) createDeviceRow((ProgrammerModelDeviceRow) dr); };
            this.model.DeviceRowRemoved += (dr, sender) => { if (dr is ProgrammerModelDeviceRow) removeDeviceRow((ProgrammerModelDeviceRow)dr); };

            this.model.GroupRowAdded += (gr, sender) => { if (gr is ProgrammerModelGroupRow) createGroupRow((ProgrammerModelGroupRow)gr); };
            this.model.GroupRowRemoved += (gr, sender) => { if (gr is ProgrammerModelGroupRow) removeGroupRow((ProgrammerModelGroupRow)gr); };

            initializeActionContainer();
        }
        #endregion

        #region Metadata
        public override EMenuGroups MenuGroup { get { return EMenuGroups.Programming; } }
        #endregion

        #region Input
        /// <summary>
        /// True while RefreshTable or a node expansion is writing to the controls; key input to the
        /// value box is ignored during that time.
        /// </summary>
        private bool completeRefresh;
        private void valueTextBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (this.completeRefresh)
                return;

            // Only the Return key commits, and only while connected, because the value is written
            // straight into the programmer scene of the selected session.
            if (e.KeyCode == Keys.Return && ConnectionManager.getInstance().Connected)
            {
                string text = this.valueTextBox.Text;
                try
                {
                    // The "as" cast yields null when the parsed value is not numeric, and that
                    // null is what gets assigned in DELAY or FADE mode.
                    NumericFannedValue val = FannedValueManager.getInstance().convertFannedValue(text, null) as NumericFannedValue;

                    // In VALUE mode the text is parsed but nothing is stored.
                    switch (this.ViewMode)
                    {
                        case EViewMode.DELAY:
                            this.SelectedSession.ProgrammerScene.GUIDelay = val;
                            // BeginInvoke runs the refresh after this key event has finished, so
                            // the text box is refilled from the scene rather than from what was
                            // typed.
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
                    // Selecting the whole text on a rejected value lets the user type over it at
                    // once.
                    this.valueTextBox.SelectionStart = 0;
                    this.valueTextBox.SelectionLength = text.Length;
                }
            }
        }
        #endregion

        #region Connection
        public override void connectionEstablished()
        {
            base.connectionEstablished();
            // Both refreshes are queued with BeginInvoke so they run on the window's UI thread
            // after this call returns.
            this.BeginInvoke(new MethodInvoker(this.RefreshComboBox));
            this.BeginInvoke(new MethodInvoker(this.RefreshSnapshotList));

            // Re-evaluates the enabled state of the strip's action items, whose
            // CheckEnabledFunction tests ConnectionManager.Connected.
            GuiActionManager.getInstance().tryRefreshActionContainer(PROGRAMMER_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ENABLED);
        }

        public override void connectionClosing()
        {
            base.connectionClosing();
            this.sessionComboBox.Items.Clear();
            // Going through the setter deregisters the scene and snapshot listeners of the old
            // session and clears ConnectionManager.ProgrammerSession as well.
            this.SelectedSession = null;

            GuiActionManager.getInstance().tryRefreshActionContainer(PROGRAMMER_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.ENABLED);
        }
        #endregion

        #region Filter
        /// <summary>
        /// The filter last sent to the kernel; null means no filter, and it is only changed through
        /// Predicate.
        /// </summary>
        private ProgrammerFilterPredicate _predicate;
        /// <summary>
        /// The setter sends the predicate to the kernel at once, and null clears the filter there.
        /// Without a connection or a SelectedSession only the button is updated.
        /// </summary>
        private ProgrammerFilterPredicate Predicate
        {
            get
            {
                return _predicate;
            }
            set
            {
                this._predicate = value;
                // The Clear Filter button is shown exactly while a predicate is set.
                this.tsbClearFilter.Visible = this._predicate != null;

                if (!ConnectionManager.getInstance().Connected || this.SelectedSession == null)
                    return;

                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                ICommand filterCommand = session.getCommandInstance("Kernel", "setProgrammerFilterPredicate");
                // The command takes the session name and the predicate, so passing null for the
                // predicate clears the filter for that session.
                filterCommand.execute(SelectedSession.Name, _predicate);
            }
        }
        #endregion

        #region View mode 
        /// <summary>
        /// Holds the mode the grid and value box are showing; only the ViewMode setter writes it.
        /// </summary>
        private EViewMode viewMode;
        public EViewMode ViewMode
        {
            get
            {
                return viewMode;
            }
            set
            {
                // Skipping equal values avoids a redundant refresh when the combo and code set the
                // same mode.
                if (this.viewMode != value)
                {
                    this.viewMode = value;

                    // Without a selected session RefreshTable would dereference null, so the
                    // refresh is only queued when one exists.
                    if (this.SelectedSession != null)
                        this.BeginInvoke(new MethodInvoker(this.RefreshTable));

                    switch (this.viewMode)
                    {
                        case EViewMode.DELAY:
                            // Only DELAY and FADE have a single scene-wide value, so only these
                            // modes enable the value box; its label names which value it edits.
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
        #endregion

        #region Scene selection
        /// <summary>
        /// Backing field; the setter also mirrors the value into
        /// ConnectionManager.ProgrammerSession, which RefreshTable and delete read.
        /// </summary>
        private ISessionFacade selectedSession;
        public ISessionFacade SelectedSession
        {
            get
            {
                return this.selectedSession;
            }
            set
            {
                // Listeners are removed by the remembered name rather than by the session object,
                // because the subscription topic was built from that name string.
                if (this.selectedSessionName != null)
                {
                    ConnectionManager.getInstance().deregisterMessageListener(this, "Programmer/" + this.selectedSessionName, "SceneChanged");
                    ConnectionManager.getInstance().deregisterMessageListener(this, "Programmer/" + this.selectedSessionName, "SnapshotsChanged");
                }

                this.selectedSession = value;
                // RefreshTable and tsbDeleteSelection_Click read the session from here, so it must
                // be set before the refresh below is queued.
                ConnectionManager.getInstance().ProgrammerSession = value;

                if (this.SelectedSession != null)
                {
                    this.selectedSessionName = this.SelectedSession.Name;
                    // A hidden window gets no subscription or refresh here; OnVisibleChanged
                    // registers and refreshes once it is shown. Example: switching from session A
                    // to B while visible removes the Programmer/A listeners and adds Programmer/B
                    // ones.
                    if (Visible)
                    {
                        ConnectionManager.getInstance().registerMessageListener(this, "Programmer/" + this.selectedSessionName, "SceneChanged");
                        ConnectionManager.getInstance().registerMessageListener(this, "Programmer/" + this.selectedSessionName, "SnapshotsChanged");
                        this.BeginInvoke(new MethodInvoker(this.RefreshTable));
                    }
                }
            }
        }
        /// <summary>
        /// Name of the session whose listeners are registered, kept so they can be removed after
        /// the selection changes.
        /// </summary>
        private string selectedSessionName;

        private void sessionComboBox_SelectedValueChanged(object sender, EventArgs e)
        {
            // Clearing the combo raises this handler with no selected item; that case is ignored
            // so the current session stays selected.
            ISessionFacade v = sessionComboBox.SelectedItem as ISessionFacade;
            if (v != null)
                this.SelectedSession = v;
        }
        #endregion

        #region Colors
        private readonly DataGridViewCellStyle normalStyle;
        private readonly DataGridViewCellStyle groupOwnedStyle;
        private readonly DataGridViewCellStyle foreignGroupStyle;

        /// <summary>
        /// Stores the model value object itself in the cell, so later code can cast cell.Value back
        /// to ProgrammerModelValue; a null cell is skipped.
        /// </summary>
        private void AssignValue(ProgrammerModelValue v, DataGridViewCell cell)
        {
            if (cell == null)
                return;

            cell.Value = v;

            if (v == null)
            {
                // A cleared value resets the cell to the normal look, dropping any earlier group
                // colour or green background.
                cell.Style = this.normalStyle.Clone();
            }
            else
            {
                // Group-owned values are drawn black and values owned by another group grey; a
                // type outside these three cases keeps the cell's current style.
                switch (v.Type)
                {
                    case ProgrammerModelValue.EValueType.NORMAL:
                        cell.Style = this.normalStyle.Clone();
                        break;
                    case ProgrammerModelValue.EValueType.GROUP_OWNED:
                        cell.Style = this.groupOwnedStyle.Clone();
                        break;
                    case ProgrammerModelValue.EValueType.FOREIGN_GROUP_OWNED:
                        cell.Style = this.foreignGroupStyle.Clone();
                        break;
                }

                // Safe to change because the style was cloned just above; a saved value shows a
                // light green background over its type colour.
                if (v.Saved)
                    cell.Style.BackColor = Color.LightGreen;
            }
            // Cells are always read-only, so values change only through the model and the commands
            // on this window.
            cell.ReadOnly = true;
        }
        #endregion

        #region Data updating
        private ISceneEntryFacade findSceneEntry(string entryId)
        {
            // Returns the first programmer-scene entry whose ID equals entryId, or null when none
            // does; requires a selected session.
            return this.SelectedSession.ProgrammerScene.GUISceneEntrys.Cast<ISceneEntryFacade>().FirstOrDefault(c => c.ID.Equals(entryId));
        }

        private void RefreshComboBox()
        {
            // The list is rebuilt from scratch each time, in name order.
            this.sessionComboBox.Items.Clear();
            try
            {
                ISessionFacade appSession = ConnectionManager.getInstance().GuiSession;
                // With nothing selected yet the GUI session itself is preselected.
                ISessionFacade selected = this.SelectedSession ?? appSession;

                foreach (ISessionFacade f in appSession.AllSessions.OrderBy((c) => c.Name))
                {
                    sessionComboBox.Items.Add(f);
                    // Setting SelectedItem raises the combo's selection handler, which is how the
                    // first session gets selected after connecting.
                    if (f.Equals(selected))
                        sessionComboBox.SelectedItem = f;
                }
            }
            catch (NotConnectedException) { }
            // With a single session there is nothing to choose, so the combo is hidden. Example:
            // one session gives Count 1 and a hidden combo; two sessions show it.
            this.sessionComboBox.Visible = sessionComboBox.Items.Count > 1;
        }

        /// <summary>
        /// Gates the debug timing in RefreshTable together with the log's debug level.
        /// </summary>
        private readonly bool printWatch = false;
        /// <summary>
        /// Requires a selected session and a ConnectionManager.ProgrammerSession, both dereferenced
        /// below. Layout is suspended while the model update adds or removes many rows and columns.
        /// </summary>
        private void RefreshTable()
        {
            this.SuspendLayout();
            this.completeRefresh = true;

            switch (ViewMode)
            {
                case EViewMode.DELAY:
                    // In DELAY and FADE mode the value box is refilled from the scene;
                    // completeRefresh is already set so key input is ignored meanwhile.
                    this.valueTextBox.Text = this.SelectedSession.ProgrammerScene.GUIDelay.ToString();
                    break;
                case EViewMode.FADE:
                    this.valueTextBox.Text = this.SelectedSession.ProgrammerScene.GUIFade.ToString();
                    break;
            }

            if (this.printWatch && log.IsDebugEnabled)
            {
                this.updateWatch.Reset();
                this.updateWatch.Start();
            }

            // The state for the current view mode comes from the session stored in
            // ConnectionManager, which the SelectedSession setter keeps in step.
            IList<GroupState> groupStates = ConnectionManager.getInstance().ProgrammerSession.getProgrammerState(this.ViewMode);

            if (this.printWatch && log.IsDebugEnabled)
            {
                this.updateWatch.Stop();
                this.log.Debug("Retreiving Programmer Model took {0} us", this.updateWatch.ElapsedTicks / 10);
                this.updateWatch.Reset();
                this.updateWatch.Start();
            }

            // update the model
            this.model.UpdateModel(groupStates);

            if (this.printWatch && log.IsDebugEnabled)
            {
                this.updateWatch.Stop();
                this.log.Debug("Updating Programmer Modell took {0} us", this.updateWatch.ElapsedTicks / 10);
            }


            this.completeRefresh = false;
            this.ResumeLayout();
        }

        /// <summary>
        /// Handler for a row's ColumnValueChanged event; it finds the grid node through the row's
        /// Tag and the column by its name.
        /// </summary>
        private void valueChanged(string columnName, ProgrammerModelRow sender, ProgrammerModelValue value)
        {
            DataGridViewColumn column = this.progDataGrid.Columns[columnName];
            if (column != null && sender.Tag is TreeGridNode)
            {
                TreeGridNode row = (TreeGridNode)sender.Tag;
                bool expanded = true;
                // Walks up from the node's parent and stops at the first collapsed ancestor.
                // Example: a device under a collapsed group gives expanded false and its cell is
                // left alone.
                for (TreeGridNode n = row.Parent; n != null && expanded != false; n = n.Parent)
                {
                    expanded &= n.IsExpanded;
                }

                // Cells of collapsed children are filled later by progDataGrid_NodeExpanded.
                if (expanded)
                    this.AssignValue(value, row.Cells[column.Index]);
            }
        }

        private void createColumn(ProgrammerModelColumn c)
        {
            DataGridViewColumn column = this.createColumnFromObject(null);
            // Name and header both take the model column name, which is how rows look up values
            // and how valueChanged finds the column.
            column.HeaderText = column.Name = c.Name;
            this.progDataGrid.Columns.Add(column);
            // The Tag link lets removeColumn find the grid column again.
            c.Tag = column;
        }

        private void removeColumn(ProgrammerModelColumn c)
        {
            if (c.Tag is DataGridViewColumn)
                this.progDataGrid.Columns.Remove((DataGridViewColumn)c.Tag);
        }

        private void createDeviceRow(ProgrammerModelDeviceRow dr)
        {
            // Subscribed here and removed in removeDeviceRow, so each live row updates its own
            // cells.
            dr.ColumnValueChanged += new RowColumnValueHandler(this.valueChanged);

            TreeGridNode newNode = this.progDataGrid.Nodes.Add(dr.Name);
            newNode.Tag = dr;
            // The two-way Tag link lets valueChanged reach the node from the row and NodeExpanded
            // reach the row from the node.
            dr.Tag = newNode;
            // Starts at 1 because column 0 is the Name tree column added by the designer; the
            // other columns carry model values.
            for (int i = 1; i < this.progDataGrid.Columns.Count; i++)
            {
                this.AssignValue(dr[this.progDataGrid.Columns[i].Name], newNode.Cells[i]);
            }
        }

        private void removeDeviceRow(ProgrammerModelDeviceRow dr)
        {
            // A new delegate on the same method and target equals the one added, so this removes
            // the subscription.
            dr.ColumnValueChanged -= new RowColumnValueHandler(this.valueChanged);
            if (dr.Tag is TreeGridNode)
                this.progDataGrid.Nodes.Remove((TreeGridNode)dr.Tag);
        }

        private void createGroupRow(ProgrammerModelGroupRow gr)
        {
            gr.ColumnValueChanged += new RowColumnValueHandler(this.valueChanged);

            // Groups are top-level nodes and their devices become child nodes below.
            TreeGridNode groupNode = this.progDataGrid.Nodes.Add(gr.Name);
            groupNode.Tag = gr;
            gr.Tag = groupNode;

            for (int i = 1; i < this.progDataGrid.Columns.Count; i++)
            {
                this.AssignValue(gr[this.progDataGrid.Columns[i].Name], groupNode.Cells[i]);
            }

            // Each child node is added in the order of gr.Devices; progDataGrid_NodeExpanded
            // relies on that order to pair devices with nodes.
            foreach (ProgrammerModelDeviceRow dr in gr.Devices)
            {
                dr.ColumnValueChanged += new RowColumnValueHandler(this.valueChanged);

                TreeGridNode newNode = groupNode.Nodes.Add(dr.Name);
                newNode.Tag = dr;
                dr.Tag = newNode;
                for (int i = 1; i < this.progDataGrid.Columns.Count; i++)
                {
                    this.AssignValue(dr[this.progDataGrid.Columns[i].Name], newNode.Cells[i]);
                }
            }
        }

        private void removeGroupRow(ProgrammerModelGroupRow gr)
        {
            gr.ColumnValueChanged -= new RowColumnValueHandler(this.valueChanged);
            if (gr.Tag is TreeGridNode)
                this.progDataGrid.Nodes.Remove((TreeGridNode)gr.Tag);

            foreach (ProgrammerModelDeviceRow dr in gr.Devices)
            {
                dr.ColumnValueChanged -= new RowColumnValueHandler(this.valueChanged);
            }
        }
        #endregion

        #region Registrierung fuer MessageListener
        /// <summary>
        /// Subscriptions exist only while the window is shown, and the combo, snapshot list and
        /// table are reloaded on each show.
        /// </summary>
        protected override void OnVisibleChanged(EventArgs e)
        {
            base.OnVisibleChanged(e);
            if (this.Visible)
            {
                this.registerForMessages();
                this.RefreshComboBox();
                this.RefreshSnapshotList();
                if (this.SelectedSession != null)
                    this.RefreshTable();
            }
            else
                this.deregisterForMessages();
        }

        /// <summary>
        /// Session topics are registered only when a session is selected; the SessionManager topics
        /// are always registered so the combo can follow added and removed sessions.
        /// </summary>
        private void registerForMessages()
        {
            if (this.SelectedSession != null)
            {
                ConnectionManager.getInstance().registerMessageListener(this, "Programmer/" + this.SelectedSession.Name, "SceneChanged");
                ConnectionManager.getInstance().registerMessageListener(this, "Programmer/" + this.SelectedSession.Name, "SnapshotsChanged");
            }

            //register for session changes
            ConnectionManager.getInstance().registerMessageListener(this, "SessionManager", "OnSessionRegistered");
            ConnectionManager.getInstance().registerMessageListener(this, "SessionManager", "OnSessionDeregistered");

        }

        /// <summary>
        /// Mirrors registerForMessages, so a hidden window receives no programmer or session
        /// messages.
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
        /// Every branch queues its work with BeginInvoke, so controls are only touched on the
        /// window's UI thread.
        /// </summary>
        void IMessageListener.onMessage(IMessage message)
        {
            if (message is SceneEntryChangedMessage)
            {
                SceneEntryChangedMessage sceMessage = (SceneEntryChangedMessage)message;
                // Compares the numeric values of EViewMode and the message's change type, so a
                // change refreshes only the matching view unless it is marked as affecting all
                // types.
                if ((int)this.ViewMode == (int)sceMessage.Type || sceMessage.Type == SceneEntryChangedMessage.EChangeType.EChangeTypesAll)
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
                GenericMessage m = (GenericMessage)message;
				// A generic message tagged "Snapshots" updates only the snapshot list; any other
				// generic message reloads the table.
				if (object.Equals(m.UniqueID, "Snapshots"))
					this.BeginInvoke(new MethodInvoker(this.RefreshSnapshotList));
				else
                	this.BeginInvoke(new MethodInvoker(this.RefreshTable));
            }
        }
        #endregion

        #region Misc Data Grid Stuff
        /// <summary>
        /// Every new model column gets a text column; in the three listed modes it is read-only,
        /// and DELAY and FADE also declare string values.
        /// </summary>
        private DataGridViewColumn createColumnFromObject(object value)
        {
            DataGridViewColumn dataGridViewColumn = new DataGridViewTextBoxColumn();
            switch (this.ViewMode)
            {
                case EViewMode.VALUE:
                    dataGridViewColumn.ReadOnly = true;
                    break;
                case EViewMode.DELAY:
                case EViewMode.FADE:
                    dataGridViewColumn.ReadOnly = true;
                    dataGridViewColumn.ValueType = typeof(string);
                    break;
            }
            return dataGridViewColumn;
        }

        private void cbViewMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            string cur = this.cbViewMode.SelectedItem.ToString();
            // Item text is upper-cased to match the enum name. Example: "Fade" becomes "FADE" and
            // parses to EViewMode.FADE.
            this.ViewMode = (EViewMode)Enum.Parse(typeof(EViewMode), cur.ToUpperInvariant());
        }

        private void progDataGrid_KeyPress(object sender, KeyPressEventArgs e)
        {

        }

        private void progDataGrid_KeyUp(object sender, KeyEventArgs e)
        {
            // The Delete key runs the same path as the Delete Selection button.
            if (e.KeyCode == Keys.Delete)
            {
                this.tsbDeleteSelection_Click(sender, e);
            }
        }

        /// <summary>
        /// Fills the child rows of a group once it is opened, since valueChanged skips cells below
        /// collapsed nodes.
        /// </summary>
        private void progDataGrid_NodeExpanded(object sender, ExpandedEventArgs e)
        {
            if (e.Node.Tag is ProgrammerModelGroupRow)
            {
                this.completeRefresh = true;
                // need to set all cells
                ProgrammerModelGroupRow groupRow = (ProgrammerModelGroupRow)e.Node.Tag;
                ReadOnlyCollection<ProgrammerModelDeviceRow> deviceRows = groupRow.Devices;

                for (int j = 1; j < this.progDataGrid.Columns.Count; j++)
                {
                    // Device i is paired with child node i, matching the order used in
                    // createGroupRow; the bound on both counts avoids an index error if they
                    // differ.
                    for (int i = 0; i < deviceRows.Count && i < e.Node.Nodes.Count; i++)
                    {
                        ProgrammerModelValue v = deviceRows[i][this.progDataGrid.Columns[j].Name];
                        this.AssignValue(v, e.Node.Nodes[i].Cells[j]);
                    }
                }
                this.completeRefresh = false;
            }
        }
        #endregion

        #region Actions
        /// <summary>
        /// Identifies this window's own action tool strip; the action items are added to it and it
        /// is refreshed by this ID.
        /// </summary>
        public static readonly string PROGRAMMER_STRIP_CONTROL_CONTAINER_ID = "{C35F7340-36CD-45ed-9936-42DD0BFB667F}";

        #region ActionProvider Implementation
        public event EventHandler<EventArgs> ActionsChanged;

        string IActionProvider.ID
        {
            get { return WindowID; }
        }

        /// <summary>
        /// A new list is built on each read, so the items always reflect the current metadata from
        /// GetGlobalItems.
        /// </summary>
        ReadOnlyCollection<ActionItemMetadata> IActionProvider.Actions
        {
            get 
            { 
                List<ActionItemMetadata> actions = new List<ActionItemMetadata>();
                
                actions.AddRange(GetGlobalItems());

                return actions.AsReadOnly();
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
        /// Builds the three top-level programmer actions: Undo Clear, Clear Programmer with a Clear
        /// Input sub-item, and Output Mode with All, Filtered and Blind sub-items.
        /// </summary>
        private List<ActionItemMetadata> GetGlobalItems()
        {
            List<ActionItemMetadata> actions = new List<ActionItemMetadata>()
            {
                new ActionItemMetadata("ActUndoClearProgrammer", ((IActionProvider) this).ID, "Undo Clear", "undo", EActionItemDisplayType.TOOL_STRIP, 1, "20_Programmer", null, this.UndoClear_Click)
            };

            ActionItemMetadata clear = new ActionItemMetadata("ActClearProgrammer", ((IActionProvider)this).ID, "Clear Programmer", "form_blue_delete_16", EActionItemDisplayType.TOOL_STRIP, 0, "20_Programmer", null, this.Clear_Click);
            clear.AddSubAction(new ActionItemMetadata("ActClearInputListenerRegister", ((IActionProvider)this).ID, "Clear Input", "form_blue_delete_16", EActionItemDisplayType.MENU, 0, "Item", clear, this.ClearInput_Click));

            actions.Add(clear);

            // Int32.MaxValue as the order places Output Mode after the other items; each sub-item
            // carries its EOutputMode in Tag, which OutputMode_Click reads.
            ActionItemMetadata outputMode = new ActionItemMetadata("ActOutputMode", ((IActionProvider)this).ID, "Output Mode", "uninstall_16", EActionItemDisplayType.TOOL_STRIP, Int32.MaxValue, "20_Programmer", null);
            outputMode.AddSubAction(new ActionItemMetadata("ActOutputAll", ((IActionProvider)this).ID, "All", null, EActionItemDisplayType.MENU, 0, "Item", outputMode, this.OutputMode_Click) { Tag = EOutputMode.All });
            outputMode.AddSubAction(new ActionItemMetadata("ActOutputFiltered", ((IActionProvider)this).ID, "Filtered", "funnel_16", EActionItemDisplayType.MENU, 1, "Item", outputMode, this.OutputMode_Click) { Tag = EOutputMode.Filtered });
            outputMode.AddSubAction(new ActionItemMetadata("ActOutputBlind", ((IActionProvider)this).ID, "Blind", "sign_warning_16", EActionItemDisplayType.MENU, 2, "Item", outputMode, this.OutputMode_Click) { Tag = EOutputMode.Blind });

            actions.Add(outputMode);

            // Only the top-level items get the connected check and the two default containers;
            // sub-items are reached through their parent.
            foreach (ActionItemMetadata meta in actions)
            {
                meta.CheckEnabledFunction = (o, s, t) => ConnectionManager.getInstance().Connected;
                meta.AddDefaultContainers(MainForm.MAIN_STRIP_CONTROL_CONTAINER_ID, PROGRAMMER_STRIP_CONTROL_CONTAINER_ID);
            }

            return actions;
        }
        #endregion

        #region ActionContainerProvider Implementation
        string IActionContainerProvider.ID
        {
            get { return ((IActionProvider)this).ID; }
        }

        ReadOnlyCollection<ActionContainerMetadata> IActionContainerProvider.ActionContainers
        {
            get 
            {
                List<ActionContainerMetadata> containers = new List<ActionContainerMetadata>()
                {
                    new ActionContainerMetadata(PROGRAMMER_STRIP_CONTROL_CONTAINER_ID, EActionContainerType.TOOL_STRIP)
                };

                return containers.AsReadOnly();
            }
        }

        private void initializeActionContainer()
        {
            GuiActionManager.getInstance().registerActionContainerProvider(this);
            GuiActionManager.getInstance().registerActionProvider(this);

            // The strip built by the action manager is placed in the top panel next to the
            // designer's tool strips, then refreshed so its items are drawn.
            this.toolStripContainer1.TopToolStripPanel.Controls.Add(GuiActionManager.getInstance().getActionContainerProviderContainer(this, PROGRAMMER_STRIP_CONTROL_CONTAINER_ID));
            GuiActionManager.getInstance().tryRefreshActionContainer(PROGRAMMER_STRIP_CONTROL_CONTAINER_ID, ERefreshFlags.UPDATE_DISPLAY);
        }

        /// <summary>
        /// Every container of this provider is visible exactly when the window is.
        /// </summary>
        bool IActionContainerProvider.getVisible(string containerId)
        {
            return Visible;
        }

        object IActionContainerProvider.getContext(string containerId)
        {
            return null;
        }
        #endregion

        #region Action Latches
        private void Clear_Click(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
        {
			// Commands fire on the release of the left button only, and need both a selected
			// session and a connection.
			if (this.SelectedSession != null && ConnectionManager.getInstance().Connected && !down && buttons == EMouseButtons.Left)
			{
                try
                {
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    ICommand inputCommand = session.getCommandInstance("Kernel", "clearProgrammer");
                    inputCommand.execute(((IGUISession)this.SelectedSession).Name);
                }
                catch (NotConnectedException) { }
			}
        }

        private void ClearInput_Click(object sender, ActionItemMetadata m, EMouseButtons b, bool down)
        {
            // Acts on left-button release; unlike the other actions it needs no selected session,
            // as the command takes no arguments.
            if (down || b != EMouseButtons.Left)
                return;
            try
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                ICommand inputCommand = session.getCommandInstance("Kernel", "clearInputListenerRegister");
                inputCommand.execute();
            }
            catch (NotConnectedException) { }
        }

        private void UndoClear_Click(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
        {
            if (this.SelectedSession != null && ConnectionManager.getInstance().Connected && !down && buttons == EMouseButtons.Left)
            {
                try
                {
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    ICommand inputCommand = session.getCommandInstance("Kernel", "undoClearProgrammer");
                    inputCommand.execute(((IGUISession)this.SelectedSession).Name);
                }
                catch (NotConnectedException) { }
            }
        }

        private void OutputMode_Click(object sender, ActionItemMetadata m, EMouseButtons buttons, bool down)
        {
            // The mode to send is read from the item's Tag, so an item without an EOutputMode tag
            // does nothing.
            if (this.SelectedSession != null && ConnectionManager.getInstance().Connected && !down && buttons == EMouseButtons.Left && m.Tag is EOutputMode)
            {
                try
                {
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    ICommand inputCommand = session.getCommandInstance("Kernel", "setProgrammerOutputMode");
                    inputCommand.execute(((IGUISession)this.SelectedSession).Name, (EOutputMode)m.Tag);

                    // The menu tick moves to the clicked mode only after the command was sent
                    // without a NotConnectedException.
                    this.CheckOnlyThisItem(sender as ToolStripMenuItem);
                }
                catch (NotConnectedException) { }
            }
        }

        /// <summary>
        /// Unchecks every menu item beside the given one under the same owner, then checks it, so
        /// exactly one mode shows as chosen; a null item is ignored.
        /// </summary>
        private void CheckOnlyThisItem(ToolStripMenuItem item)
        {
            if (item == null)
                return;

            if (item.OwnerItem is ToolStripDropDownItem)
            {
                ToolStripDropDownItem owner = (ToolStripDropDownItem)item.OwnerItem;
                foreach (ToolStripMenuItem t in owner.DropDownItems.OfType<ToolStripMenuItem>())
                {
                    t.Checked = false;
                }
            }

            item.Checked = true;
        }
        #endregion

        #endregion
        #region VisibleChanged
        private void ProgrammerTableView_VisibleChanged(object sender, EventArgs e)
        {
            // Lets the action manager show or hide this window's tool strip along with the window.
            OnContainerVisibleChanged();
        }

        public override void ActiveContentChanged(BaseWindow.BaseWindow activeContent)
        {
            base.ActiveContentChanged(activeContent);
            OnContainerVisibleChanged();
        }

        public event EventHandler<VisibleChangedEventArgs> ContainerVisibleChanged;

        /// <summary>
        /// Raises one event per container of this provider, each carrying the window's current
        /// visibility.
        /// </summary>
        private void OnContainerVisibleChanged()
        {
            EventHandler<VisibleChangedEventArgs> handler = ContainerVisibleChanged;

            if (handler != null)
            {
                foreach (ActionContainerMetadata a in ((IActionContainerProvider)this).ActionContainers)
                {
                    handler(this, new VisibleChangedEventArgs(a.ContainerID, ((IActionContainerProvider)this).getVisible(a.ContainerID)));
                }
            }
        }
        #endregion

        private void tsbFilter_Click(object sender, EventArgs e)
        {
			ProgrammerFilterPredicate p = null;
            // The predicate is applied only when the dialog reports success and returns a non-null
            // predicate.
            if (ConnectionManager.getInstance().Connected && ProgrammerFilter.ShowFilter(this.Predicate, out p, true, false) && p != null)
            {
                this.Predicate = p;
                // Setting a filter also switches the output mode to Filtered by simulating a
                // left-button release on that action item.
                GuiActionManager.getInstance().InvokeAliasMouseUp("ActOutputFiltered", PROGRAMMER_STRIP_CONTROL_CONTAINER_ID, EMouseButtons.Left);
            }
        }

        private void tsbClearFilter_Click(object sender, EventArgs e)
        {
            this.Predicate = null;
            // Clearing the filter likewise switches the output mode back to All.
            GuiActionManager.getInstance().InvokeAliasMouseUp("ActOutputAll", PROGRAMMER_STRIP_CONTROL_CONTAINER_ID, EMouseButtons.Left);
        }

        private void tsbWriteSnapshot_Click(object sender, EventArgs e)
        {
            if (ConnectionManager.getInstance().Connected)
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                ICommand command = session.getCommandInstance("Kernel", "writeProgrammerSnapshot");
                // The snapshot is named from the current local time, so two snapshots written
                // within the same second get the same name.
                command.execute(SelectedSession.Name, "Snapshot " + DateTime.Now.ToLongTimeString());
            }
        }

        private void cbSnapshots_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Index 0 is the "Load Snapshots" placeholder, so only a real snapshot name is loaded;
            // RefreshSnapshotList resets the index to 0 without loading anything.
            if (this.cbSnapshots.SelectedIndex > 0 && this.SelectedSession != null && ConnectionManager.getInstance().Connected)
            {
                string snapshot = (string)this.cbSnapshots.SelectedItem;
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                ICommand command = session.getCommandInstance("Kernel", "loadProgrammerSnapshot");
                command.execute(SelectedSession.Name, snapshot);
            }
        }

        private void tsbClearSnapshots_Click(object sender, EventArgs e)
        {
            if (!ConnectionManager.getInstance().Connected || this.SelectedSession == null)
                return;
            try
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                ICommand command = session.getCommandInstance("Kernel", "clearProgrammerSnapshots");
                command.execute(SelectedSession.Name);
            }
            catch (NotConnectedException) { }
        }

        private void RefreshSnapshotList()
        {
            // Removes every entry after the placeholder, leaving only index 0.
            while (this.cbSnapshots.Items.Count > 1)
                this.cbSnapshots.Items.RemoveAt(1);
            this.cbSnapshots.SelectedIndex = 0;

            try
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                // The snapshot names come from a lookup path built from the selected session name;
                // a result of any other type than a read-only string collection adds nothing.
                ICommand command = session.getLookupCommand("/Session/" + this.SelectedSession.Name + "/Programmer/Snapshots");
                ReadOnlyCollection<string> result = command.execute() as ReadOnlyCollection<string>;
                if (result != null)
                    this.cbSnapshots.Items.AddRange(result.ToArray());

            }
            catch (NotConnectedException) { }
        }

        private void tsbDeleteSelection_Click(object sender, EventArgs e)
        {
            if (!ConnectionManager.getInstance().Connected)
                return;

            // Deletion applies only in VALUE mode; in DELAY and FADE mode it does nothing.
            if (ViewMode == EViewMode.VALUE)
            {
                try
                {
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    ISessionFacade programmerSession = ConnectionManager.getInstance().ProgrammerSession;
                    ICommand deleteValue = session.getCommandInstance("Kernel", "deleteProgrammerValue");
                    bool result = false;
                    foreach (DataGridViewCell cell in this.progDataGrid.SelectedCells)
                    {
                        // Cells of the Name column and empty cells hold no ProgrammerModelValue
                        // and are skipped.
                        ProgrammerModelValue value = cell.Value as ProgrammerModelValue;

                        if (value != null)
                        {
                            // A device entry is deleted with its group ID, device ID and entry ID;
                            // a group entry passes its group ID, null for the device and the entry
                            // ID.
                            if (value.IsDeviceEntry)
                                result |= (bool)deleteValue.execute(programmerSession.Name, value.GroupID, value.GroupOrDeviceID, value.EntryID);
                            else
                                result |= (bool)deleteValue.execute(programmerSession.Name, value.GroupOrDeviceID, null, value.EntryID);
                        }
                    }
                }
                catch (NotConnectedException) { }
            }
        }
    }
}
