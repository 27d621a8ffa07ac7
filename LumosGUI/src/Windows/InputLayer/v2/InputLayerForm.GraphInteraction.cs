/*
 * Handles the input layer's graph view and its menus. The context menu hit-tests the graph at the
 * cursor to decide which items are enabled and what they act on. Input sources and sinks dragged
 * onto the graph become new nodes or replace the element of an existing node, and the position or
 * redraw waits for the graph's NodesChanged event. Node and port tooltips use two timers: a
 * pending show, and a reshow delay after a tip is hidden. Menu and key handlers send kernel
 * commands such as CloneConnection, DeleteConnections, CreateBank and DeleteBank, and some of them
 * refresh the bank tabs afterwards.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LumosControls;
using LumosControls.Controls.ToolStrip;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using LumosLIB.XNA;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.Input;
using Lumos.GUI.Properties;
using Lumos.GUI.Theme;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Messaging;
using org.symefen.lumos.Kernel.Messaging.Listener;
using Skybound.VisualTips;
using org.symefen.lumos.XNAViews.InputView;
using System.Xml.Linq;
using Lumos.GUI.Settings;
using org.symefen.lumos.Kernel.Input.v2.Bank;

namespace Lumos.GUI.Windows.InputLayer.v2
{
    public partial class InputLayerForm : ToolWindow, IMessageListener
    {
        /// <summary>
        /// Runs before the graph context menu appears. It enables the add, delete and properties
        /// items for whatever lies under the cursor, and puts the nodes or edges the commands
        /// should act on into the menu's Tag.
        /// </summary>
        private void graphContextMenu_Opening(object sender, CancelEventArgs e)
        {
            var cms = sender as ContextMenuStrip;
            if (cms == null) return;
            // The point is kept in _ctxMenuOpenPoint, and the node DrawRect and edge
            // SelectionRectangle hit tests below compare against it.
            _ctxMenuOpenPoint = _graphControl.Camera.Cursor.ToPoint();
            if (_graphControl.ConnectionSet == null)
            {
                // With no connection set loaded there is nothing to add to, delete or inspect.
                addNodeTsmi.Enabled = deleteNodeTsmi.Enabled = nodePropertiesTsmi.Enabled = false;
            }
            else
            {
                // Several overlapping nodes can all match the point, so the results are collected
                // as arrays.
                var nodes = (from n in _graphControl.ConnectionSet.Nodes
                             where n.DrawRect.Contains(_ctxMenuOpenPoint.X, _ctxMenuOpenPoint.Y)
                             select n).ToArray();
                var edges = (from ed in _graphControl.ConnectionSet.Edges
                             where ed.SelectionRectangle.Contains(_ctxMenuOpenPoint.X, _ctxMenuOpenPoint.Y)
                             select ed).ToArray();

                // Worked cases: over one node and no edge, delete and properties are enabled and
                // add is not. Over empty space, only add is enabled. Over a node and an edge at
                // once, only delete is enabled.
                deleteNodeTsmi.Enabled = nodes.NotEmpty() || edges.NotEmpty();
                addNodeTsmi.Enabled = nodes.Empty() && edges.Empty();
                nodePropertiesTsmi.Enabled = nodes.NotEmpty() && edges.Empty();

                // Nodes take precedence over edges. If any hit node is already selected, the whole
                // selection becomes the target; otherwise only the first hit node is, so an
                // unselected node is not acted on together with an unrelated selection.
                if (nodes.NotEmpty())
                {
                    if (_graphControl.ConnectionSet.SelectedNodes.Any(n => nodes.Contains(n)))
                        cms.Tag = _graphControl.ConnectionSet.SelectedNodes.ToArray();
                    else
                        cms.Tag = new Node[] { (nodes).First() };
                }
                else if (edges.NotEmpty())
                {
                    // Same rule for edges: a hit inside the current edge selection targets all
                    // selected edges, otherwise only the first hit edge.
                    if (_graphControl.ConnectionSet.SelectedEdges.Any(ed => edges.Contains(ed)))
                        cms.Tag = _graphControl.ConnectionSet.SelectedEdges.ToArray();
                    else
                        cms.Tag = new Edge[] { (edges).First() };
                }
                else
                    cms.Tag = null;
            }
        }

        private void nodeAutoPositionTsmi_Click(object sender, EventArgs e)
        {
            _graphControl.AutoPositionNodes();
        }

        /// <summary>
        /// Opens node properties only when at least one node is selected; the properties handler is
        /// called with a null sender.
        /// </summary>
        private void _graphControl_DoubleClick(object sender, EventArgs e)
        {
            var selectedNodes = _graphControl.ConnectionSet?.SelectedNodes;
            if (selectedNodes != null && selectedNodes.Count > 0)
                nodePropertiesTsmi_Click(null, EventArgs.Empty);
        }

        /// <summary>
        /// Drop handler. On empty space the dragged element becomes a new node placed at the drop
        /// point. On a matching node it replaces that node's source or sink, and the graph is
        /// redrawn once the change is reported.
        /// </summary>
        private async void _graphControl_DragDrop(object sender, DragEventArgs e)
        {
            // The drag data formats are the full type names of IInputSource and IInputSink; either
            // one may be missing.
            IInputElement source = e.Data.GetData(typeof(IInputSource).ToString()) as IInputElement;
            IInputElement sink = e.Data.GetData(typeof(IInputSink).ToString()) as IInputElement;
            if (source == null && sink == null)
            {
                e.Effect = DragDropEffects.None;
                return;
            }
            // DragEventArgs coordinates are screen coordinates, so false makes GetNodeAtPosition
            // convert them to client coordinates first.
            var node = GetNodeAtPosition(new Point(e.X, e.Y), false);
            var g = _graphControl.ConnectionSet?.Tag as IGraphFacade;
            if (g == null) return;
            // This awaitable completes through the graph's NodesChanged event. It is subscribed
            // before the kernel call so a change raised right after the call is not lost.
            var t = new LumosLIB.Tools.EventBasedAwaitable<EventArgs>();
            try
            {
                g.NodesChanged += t.Event2;
                if (node == null)
                {
                    // The returned port ID carries the ID of the node the kernel created; null
                    // means no node is expected, so nothing is awaited.
                    var droppedPortId = DropSinkOrSourceToGraph(sink, source, g);
                    if (droppedPortId != null)
                    {
                        // Waits for NodesChanged so that g.Nodes already contains the new node
                        // when it is looked up by ID.
                        await t.Task;
                        var newNode = g.Nodes.FirstOrDefault(c => object.Equals(c.ID, droppedPortId.Value.NodeID));
                        if (newNode != null)
                        {
                            // Converts screen to client coordinates and then to the graph's
                            // transformed space, so the new node sits under the drop point
                            // whatever the pan or zoom.
                            var clientPos = _graphControl.PointToClient(new Point(e.X, e.Y));
                            var pos = _graphControl.ClientPointToTransformed(clientPos);
                            g.setPositionForNode(newNode.ID, pos);
                            RefreshGraph(false);
                        }
                    }
                }
                else
                {
                    GraphNodeID? replacementNodeId = null;
                    // Dropping on an OUTPUT node replaces its source and dropping on an INPUT node
                    // replaces its sink, the same pairing DragOver shows as Link. Any other node
                    // type leaves replacementNodeId null, so nothing is awaited.
                    if (node.Type == ENodeType.OUTPUT)
                        replacementNodeId = ReplaceSourceInGraph(source, node.ID, g);
                    else if (node.Type == ENodeType.INPUT)
                        replacementNodeId = ReplaceSinkInGraph(sink, node.ID, g);
                    // A non-null ID means the kernel accepted the replacement; after that, the
                    // redraw waits for the graph to report it.
                    if (replacementNodeId != null)
                    {
                        await t.Task;
                        RefreshGraph(false);
                    }
                }
            }
            finally
            {
                // Detached in finally so an exception does not leave the awaitable's handler
                // attached to the graph.
                g.NodesChanged -= t.Event2;
            }
        }

        /// <summary>
        /// Mirrors the drop rules for the drag cursor. Empty space gives Copy, a source over an
        /// OUTPUT node or a sink over an INPUT node gives Link, and anything else gives None. For
        /// example, a sink dragged over an OUTPUT node shows None.
        /// </summary>
        private void _graphControl_DragOver(object sender, DragEventArgs e)
        {
            IInputElement source = e.Data.GetData(typeof(IInputSource).ToString()) as IInputElement;
            IInputElement sink = e.Data.GetData(typeof(IInputSink).ToString()) as IInputElement;
            if (source == null && sink == null)
                e.Effect = DragDropEffects.None;
            else
            {
                var node = GetNodeAtPosition(new Point(e.X, e.Y), false);
                if (node == null)
                    e.Effect = DragDropEffects.Copy;
                else
                {
                    if (node.Type == ENodeType.OUTPUT && source != null)
                        e.Effect = DragDropEffects.Link;
                    else if (node.Type == ENodeType.INPUT && sink != null)
                        e.Effect = DragDropEffects.Link;
                    else
                        e.Effect = DragDropEffects.None;
                }
            }
        }

        /// <summary>
        /// Finds the graph control's node at p and returns the facade's NodeMetadata with the same
        /// ID. When clientCoordinates is false, p is in screen coordinates. Returns null if the
        /// control, a node at p, the facade or a matching entry is missing.
        /// </summary>
        private NodeMetadata GetNodeAtPosition(Point p, bool clientCoordinates)
        {
            if (!clientCoordinates)
            {
                if (_graphControl != null)
                    p = _graphControl.PointToClient(p);
                else
                    return null;
            }
            var node = _graphControl.GetNodeAtPosition(p);
            if (node == null) return null;
            var g = _graphControl.ConnectionSet?.Tag as IGraphFacade;
            return (g?.Nodes)?.FirstOrDefault(c => object.Equals(c.ID, node.ID));
        }

        /// <summary>
        /// Double-clicking a bank tab reruns the same logic as changing the selected tab.
        /// </summary>
        private void tcBanks_DoubleClick(object sender, EventArgs e)
        {
            tcBanks_SelectedIndexChanged(sender, e);
        }

        private void tcBanks_TabsReorder(object sender, EventArgs e)
        {
            ReassignBankSortIndexes();
        }

        /// <summary>
        /// Sort indexes follow the current tab order starting at 0, so after a drag reorder three
        /// tabs get 0, 1 and 2.
        /// </summary>
        private void ReassignBankSortIndexes()
        {
            var banks = tcBanks.TabPages.Cast<BankTabPage>().ToList();
            for (int i = 0; i < banks.Count; i++)
                banks[i].BankFacade.SortIndex = i;
        }

        /// <summary>
        /// Clones only when exactly one editor row is selected. The kernel's CloneConnection
        /// receives that graph's ID, and a NotConnectedException turns the click into a no-op.
        /// </summary>
        private void cloneToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selectedGraphs = GetSelectedRowsInEditor(true).Select(c => c.Graph).ToList();
            if (selectedGraphs.Count != 1) return;
            try
            {
                var command = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "CloneConnection");
                string result = (string)command.execute(selectedGraphs[0].ID, null);
                if (result == null) return;
            }
            catch (NotConnectedException) { }
        }

        /// <summary>
        /// Clones the selected tab's bank through CloneBank and rebuilds the tabs only if the
        /// kernel returned a non-null result.
        /// </summary>
        private void cloneBankToolStripMenuItem_Click(object sender, EventArgs e)
        {
            var selectedBank = tcBanks.SelectedTab as BankTabPage;
            if (selectedBank?.BankFacade == null) return;
            try
            {
                var command = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "CloneBank");
                string result = (string)command.execute(selectedBank.BankFacade.ID);
                if (result != null)
                    RefreshTabsFromBanks();
            }
            catch (NotConnectedException) { }
        }

        /// <summary>
        /// The Delete key in the editor grid takes the same path as the delete connection set menu
        /// item.
        /// </summary>
        private void ldgvEditor_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                tsmiDeleteConnectionset_Click(null, EventArgs.Empty);
            }
        }

        private void nodeShowTheWholeGraphTsmi_Click(object sender, EventArgs e)
        {
            _graphControl.ShowTheWholeGraph();
        }

        /// <summary>
        /// BeginInvoke queues the filter rerun on the form's thread, so it runs after the current
        /// handler returns. Sink changes refilter the output tree.
        /// </summary>
        private void InputLayerForm_SinkDisplayNameChanged(object sender, EventArgs e)
        {
            BeginInvoke((Action)(() => tstbFilterOutput_TextChanged(tstbFilterOutput, EventArgs.Empty)));
        }

        private void InputLayerForm_SourceDisplayNameChanged(object sender, EventArgs e)
        {
            // Source changes refilter the input tree, also queued through BeginInvoke.
            BeginInvoke((Action)(() => tstbFilterInput_TextChanged(tstbFilterInput, EventArgs.Empty)));
        }

        private void InputLayerForm_SinkCategoryChanged(object sender, EventArgs e)
        {
            BeginInvoke((Action)(() => tstbFilterOutput_TextChanged(tstbFilterOutput, EventArgs.Empty)));
        }

        private void InputLayerForm_SourceCategoryChanged(object sender, EventArgs e)
        {
            BeginInvoke((Action)(() => tstbFilterInput_TextChanged(tstbFilterInput, EventArgs.Empty)));
        }

        #region tooltips

        /// <summary>
        /// While the reshow timer runs after a tip was hidden, the hovered node is only remembered.
        /// Otherwise, if no show is already pending, the node is tracked and the show timer starts
        /// with the provider's InitialDelay, or 2000 ms when no provider exists.
        /// </summary>
        private void _graphControl_NodeHover(Node node)
        {
            try
            {
                if (toolReshowTipTimer.Enabled)
                {
                    nodeMouseEnterDuringReshowDelay = node;
                }
                else if(!toolShowTipTimer.Enabled)
                {
                    if (node != null)
                    {
                        _graphControl.ToolTipTitle = _graphControl.ToolTipText = "DUMMY";  // Temporary, is overwritten in ToolShowTipTimer_Tick
                        actualVisibleToolTipNode = node;
                        toolShowTipTimer.Interval = _graphControl.GetToolTipProvider()?.InitialDelay ?? 2000;
                        // Removing before adding leaves exactly one Tick handler, however many
                        // hovers start the timer.
                        toolShowTipTimer.Tick -= ToolShowTipTimer_Tick;
                        toolShowTipTimer.Tick += ToolShowTipTimer_Tick;
                        toolShowTipTimer.Start();
                    }
                }
            }
            catch (Exception ex_)
            {
                // Any failure is logged as a warning so hovering never throws into the graph
                // control.
                log.Warn("", ex_);
            }
        }

        /// <summary>
        /// Forgets the remembered node only if it is the one being left, then closes the tooltip or
        /// cancels a pending show.
        /// </summary>
        void _graphControl_NodeLeave(Node node)
        {
            if (nodeMouseEnterDuringReshowDelay == node)
                nodeMouseEnterDuringReshowDelay = actualVisibleToolTipNode = null;
            closeToolTip();
        }

        /// <summary>
        /// Same timer logic as node hover, except that a tip already on screen is hidden before the
        /// port's tip is scheduled.
        /// </summary>
        private void _graphControl_PortHover(Port port)
        {
            try
            {
                if (toolReshowTipTimer.Enabled)
                {
                    portMouseEnterDuringReshowDelay = port;
                }
                else if (!toolShowTipTimer.Enabled)
                {
                    if (port != null)
                    {
                        if (_graphControl.GetToolTipProvider()?.IsTipDisplayed ?? false)
                            closeToolTip();
                        _graphControl.ToolTipTitle = _graphControl.ToolTipText = "DUMMY";  // Temporary, is overwritten in ToolShowTipTimer_Tick
                        actualVisibleToolTipPort = port;
                        toolShowTipTimer.Interval = _graphControl.GetToolTipProvider()?.InitialDelay ?? 2000;
                        toolShowTipTimer.Tick -= ToolShowTipTimer_Tick;
                        toolShowTipTimer.Tick += ToolShowTipTimer_Tick;
                        toolShowTipTimer.Start();
                    }
                }
            }
            catch (Exception ex_)
            {
                log.Warn("", ex_);
            }
        }

        /// <summary>
        /// Forgets the remembered port only if it is the one being left, then closes the tooltip or
        /// cancels a pending show.
        /// </summary>
        private void _graphControl_PortLeave(Port port)
        {
            if (portMouseEnterDuringReshowDelay == port)
                portMouseEnterDuringReshowDelay = actualVisibleToolTipPort = null;
            closeToolTip();
        }

        /// <summary>
        /// Cancels a pending show. If a node or port is tracked and its tip is on screen, it hides
        /// the tip and starts the reshow timer with the provider's ReshowDelay, which makes the
        /// hover handlers only remember the next target while it runs. Both tracked fields end up
        /// null.
        /// </summary>
        private void closeToolTip()
        {
            if (toolShowTipTimer.Enabled)
                toolShowTipTimer.Stop();
            // With nothing tracked, no tip from this form can be showing, so only the pending show
            // needs cancelling.
            if (actualVisibleToolTipNode == null && actualVisibleToolTipPort == null) return;
            try
            {
                var toolTip = _graphControl.GetToolTipProvider();
                if (toolTip?.IsTipDisplayed ?? false)
                {
                    _graphControl.HideToolTip();
                    toolReshowTipTimer.Interval = toolTip.ReshowDelay;
                    toolReshowTipTimer.Tick += ToolReshowTipTimer_Tick;
                    toolReshowTipTimer.Start();
                }
            }
            catch (Exception ex_)
            {
                // A failure while hiding is logged at debug level, and the tracked fields are
                // still cleared below.
                log.Debug("", ex_);
            }
            actualVisibleToolTipNode = null;
            actualVisibleToolTipPort = null;
        }

        /// <summary>
        /// Builds the node tip: the description, then "Inputs:" and "Outputs:" sections listing
        /// each port as "ShortName: ShortDescription", with both parts passed through T._.
        /// Untranslated, a node described "Mix" with one input "A" described "first" gives the
        /// lines "Mix", "Inputs:" and "A: first".
        /// </summary>
        private string getNodeToolTipText(Node node)
        {
            if (node == null) return string.Empty;
            var sb = new System.Text.StringBuilder();
            sb.Append(node.Description ?? string.Empty);
            if (node.InputHub != null)
            {
                // List input ports
                sb.AppendLine();
                sb.AppendLine(T._("Inputs:"));
                node.InputHub.Ports.ForEach(p => sb.AppendLine(string.Format("{0}: {1}", T._(p.ShortName), T._(p.ShortDescription ?? string.Empty))));
            }
            if (node.OutputHub != null)
            {
                // List output ports
                sb.AppendLine();
                sb.AppendLine(T._("Outputs:"));
                node.OutputHub.Ports.ForEach(p => sb.AppendLine(string.Format("{0}: {1}", T._(p.ShortName), T._(p.ShortDescription ?? string.Empty))));
            }
            return sb.ToString();
        }

        private string getPortToolTipText(Port port)
        {
            if (port == null) return string.Empty;
            var sb = new System.Text.StringBuilder();
            sb.Append(port.Description ?? string.Empty);
            return sb.ToString();
        }

        /// <summary>
        /// The show timer is one-shot, so it stops itself first. A tracked port wins over a tracked
        /// node. The tip is anchored at the mouse's screen position with zero size and is shown
        /// only when the provider is a VisualTipProvider.
        /// </summary>
        void ToolShowTipTimer_Tick(object sender, EventArgs e)
        {
            toolShowTipTimer.Stop();
            if (actualVisibleToolTipPort != null || actualVisibleToolTipNode != null)
            {
                Rectangle rect = new Rectangle(System.Windows.Forms.Control.MousePosition, System.Drawing.Size.Empty);
                if (_graphControl?.GetToolTipProvider() is VisualTipProvider toolTip)
                {
                    if (actualVisibleToolTipPort != null)
                    {
                        var p = actualVisibleToolTipPort;
                        _graphControl.ToolTipText = getPortToolTipText(p);
                        _graphControl.ToolTipTitle = p?.Name;
                    }
                    else if (actualVisibleToolTipNode != null)
                    {
                        var n = actualVisibleToolTipNode;
                        _graphControl.ToolTipText = getNodeToolTipText(n);
                        _graphControl.ToolTipTitle = n?.Name;
                    }
                    toolTip.DisplayMode = VisualTipDisplayMode.WinFormsTool;
                    // Max keeps the width limit at least half the form's width and never lowers a
                    // larger value already set.
                    toolTip.MaximumWidth = Math.Max(toolTip.MaximumWidth, Width / 2);
                    _graphControl.ShowToolTip(rect, true);
                }
            }
        }
        #endregion

        #region Event handler
        /// <summary>
        /// Persists the column's visibility under its settings key each time the check state
        /// changes.
        /// </summary>
        void tsmiInputColumnVisible_CheckStateChanged(object sender, EventArgs e)
        {
            SettingsManager.getInstance().setGuiSetting(INPUT_LAYER_FORM_INPUT_COLUMN, tsmiInputColumnVisible.Checked);
        }

        void tsmiNodeColumnVisible_CheckStateChanged(object sender, EventArgs e)
        {
            SettingsManager.getInstance().setGuiSetting(INPUT_LAYER_FORM_NODE_COLUMN, tsmiNodeColumnVisible.Checked);
        }
        void tsmiOutputColumnVisible_CheckStateChanged(object sender, EventArgs e)
        {
            SettingsManager.getInstance().setGuiSetting(INPUT_LAYER_FORM_OUTPUT_COLUMN, tsmiOutputColumnVisible.Checked);
        }

        /// <summary>
        /// Writes the new checked state into the Active cell of every selected editor row.
        /// </summary>
        private void tsmiEnableDisableConnectionset_CheckedChanged(object sender, EventArgs e)
        {
            foreach (var row in GetSelectedRowsInEditor(true))
            {
                row.Cells[columnActive.Index].Value = tsmiEnableDisableConnectionset.Checked;
            }
        }

        /// <summary>
        /// Needs a selection in both trees. The input node's Tag may not be an IInputSource, in
        /// which case null is passed on.
        /// </summary>
        private void tsmiAddConnectionset_Click(object sender, EventArgs e)
        {
            if (treeViewInput.SelectedNode != null && treeViewOutput.SelectedNode != null)
            {
                var inputSource = treeViewInput.SelectedNode.Tag as IInputSource;
                CreateConnectionSet(treeViewOutput.SelectedNode, inputSource);
            }
        }

        /// <summary>
        /// Asks the kernel to create an empty connection set in the selected bank; with no bank tab
        /// selected nothing is sent.
        /// </summary>
        private void tsmiAddEmptyConnectionset_Click(object sender, EventArgs e)
        {
            if (!ConnectionManager.getInstance().Connected) return;
            try
            {
                var selectedBank = tcBanks.SelectedTab as BankTabPage;
                if (selectedBank != null)
                {
                    var command = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "CreateEmptyConnectionSet");
                    var result = (bool)command.execute(selectedBank.BankFacade.ID);
                }
            }
            catch (NotConnectedException) { }
        }

        /// <summary>
        /// All selected rows' graph IDs go to the kernel in a single DeleteConnections call; an
        /// empty selection sends nothing.
        /// </summary>
        private void tsmiDeleteConnectionset_Click(object sender, EventArgs args)
        {
            var toRemove = GetSelectedRowsInEditor(false).Select(c => c.Graph.ID).ToArray();
            if (toRemove.Empty()) return;
            try
            {
                var command = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "DeleteConnections");
                var result = (bool)command.execute(toRemove, null);
            }
            catch (NotConnectedException) { }
        }

        private void tsmiRenameConnectionset_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Creates a bank on the kernel and rebuilds the tabs when a non-null result comes back.
        /// </summary>
        private void tsmiAddBank_Click(object sender, EventArgs args)
        {
            if (!ConnectionManager.getInstance().Connected) return;
            try
            {
                var command = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "CreateBank");
                object result = command.execute();
                if (result != null)
                    RefreshTabsFromBanks();
            }
            catch (NotConnectedException) { }
        }

        /// <summary>
        /// Never deletes the last remaining bank tab and always asks for confirmation first. The
        /// bank ID is read from the selected tab's Name.
        /// </summary>
        private void tsmiDeleteBank_Click(object sender, EventArgs e)
        {
            if (!ConnectionManager.getInstance().Connected) return;
            if (!(tcBanks.TabPages.Count > 1)) return;
            try
            {
                string bankId = tcBanks.SelectedTab.Name;
                // The count is 0 when the tab is not a BankTabPage, which selects the shorter
                // message.
                int connectionSetCount = (tcBanks.SelectedTab as BankTabPage)?.BankFacade.Graphs.Count() ?? 0;
                // T._n picks the singular or plural text by count. For example, three connection
                // sets give "... 3 Connection sets will be deleted as well!".
                string msg = connectionSetCount == 0 ? T._("Do you really want to delete the Bank \"{0}\"?", tcBanks.SelectedTab.Text) :
                    T._n("Do you really want to delete the Bank \"{0}\"? {1} Connection set will be deleted as well!", "Do you really want to delete the Bank \"{0}\"? {1} Connection sets will be deleted as well!", connectionSetCount, tcBanks.SelectedTab.Text, connectionSetCount);
                DialogResult result = MessageBox.Show(this,
                    msg,
                    T._("Delete Bank"), MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (result == DialogResult.Yes)
                {
                    var command = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "DeleteBank");
                    // The tabs are rebuilt only if the kernel reports that the deletion succeeded.
                    bool success = (bool)command.execute(bankId);
                    if (success)
                        RefreshTabsFromBanks();
                }
            }
            catch (NotConnectedException) { }
        }

        #endregion
    }
}
