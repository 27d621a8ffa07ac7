/*
 * Lets the form switch its content panel between the table of connection rows and a node-graph
 * editor for one selected graph. The graph's facade is kept as the Tag of the editor's
 * ConnectionSet, and every handler below reads the current graph back from there.
 * SwitchToGraphControl and SwitchToTableControl swap the controls, rewire the toggle button and
 * attach or detach graph events through AssignGraphEvents. RefreshGraph rebuilds the nodes and
 * edges from the facade and then fetches preview values from the server. Edits made in the editor
 * go to the facade first and are mirrored in the view unless the facade returns false. Incoming
 * messages either update port previews or schedule a delayed refresh of the input and output
 * filter lists.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using org.symefen.lumos.Kernel.Input.v2;
using System.Threading.Tasks;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Controls.DataGrid;
using Lumos.GUI.Facade.Input;
using Lumos.GUI.Input.v2;
using LumosControls.Controls.ToolStrip;
using LumosLIB.Kernel;
using LumosLIB.GUI.Facade;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Messaging.Message.Input.v2;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.XNAViews.InputView;
using WeifenLuo.WinFormsUI.Docking;

namespace Lumos.GUI.Windows.InputLayer.v2
{
    public partial class InputLayerForm : ToolWindow, IMessageListener
    {
        #region Interface View <-> Table

        /// <summary>
        /// Shows the graph of the first selected row. It does nothing when the table has no parent,
        /// for example when it has already been taken out of the panel, or when no row is selected.
        /// </summary>
        private void SwitchToGraphControl()
        {
            if (ldgvEditor.Parent == null) return;

            ConnectionRow crow = GetSelectedRowsInEditor(true).FirstOrDefault();
            if (crow == null) return;

            // Remove ldgvEditor control
            if (panelContent.Controls.Contains(ldgvEditor))
                panelContent.Controls.Remove(ldgvEditor);

            // Show graph control
            if (!panelContent.Controls.Contains(_graphControl))
                panelContent.Controls.Add(_graphControl);

            // Receives the shown graph's ID here; SwitchToTableControl passes null when leaving
            // the graph view.
            SetMessageFilterForGraph(crow.Graph.ID);

            // The old handler is removed before the new one is added, so the same button toggles
            // back without handlers piling up on repeated switches.
            tsbSwitchView.Click -= tsbSwitchView_SwitchToGraph_Click;
            tsbSwitchView.Click += tsbSwitchView_SwitchToTable_Click;
            tsbSwitchView.ToolTipText = tsbSwitchView.Text = T._("Show Table");
            tsbSwitchView.Image = Properties.ResourceImages16.table2;
            tssbVisibleColumns.Visible = false;

            // Detaches from the previously shown graph, if any, so its events no longer rebuild
            // the view after the ConnectionSet is replaced.
            IGraphFacade selOld = _graphControl.ConnectionSet?.Tag as IGraphFacade;
            AssignGraphEvents(selOld, false, true);

            // A fresh ConnectionSet is built on every switch.
            var cs = new ConnectionSet(_graphControl, null, null);
            _graphControl.ConnectionSet = cs;

            // The Tag must be set before RefreshGraph runs, because RefreshGraph returns early
            // when the Tag holds no IGraphFacade.
            cs.Tag = crow.Graph;

            AssignGraphEvents(crow.Graph, true, true);

            // Add all nodes and ports!
            RefreshGraph(true);
        }

        /// <summary>
        /// Always unsubscribes first, so calling this twice with assign true still leaves a single
        /// subscription per event. Passing assign false only detaches. A null graph is ignored.
        /// </summary>
        private void AssignGraphEvents(IGraphFacade graph, bool assign, bool graphView)
        {
            if (graph == null) return;
            graph.NodeParameterChanged -= Graph_NodeParameterChanged;
            graph.NodesChanged -= Graph_NodesChanged;
            if (!assign) return;
            graph.NodeParameterChanged += Graph_NodeParameterChanged;
            graph.NodesChanged += Graph_NodesChanged;
        }

        /// <summary>
        /// Clears the view and rebuilds it from the facade. autopos is true on first display and
        /// false when called from Graph_NodesChanged, so a rebuild after an edit leaves the
        /// viewport alone.
        /// </summary>
        private void RefreshGraph(bool autopos)
        {
            ConnectionSet cs = _graphControl.ConnectionSet;
            IGraphFacade graph = cs?.Tag as IGraphFacade;
            if (graph == null) return;
            try
            {
                _graphControl.SuspendLayout();
                cs.RemoveEdges();
                cs.RemoveNodes();
                // Each node gets a fallback point that steps 150 right per node: 150, 300, 450 and
                // so on, all at y 100. mustAutoPos becomes true as soon as any node reports hasPos
                // false.
                int startX = 150;
                bool mustAutoPos = false;

                foreach (NodeMetadata n in graph.Nodes)
                {
                    bool hasPos;
                    Node newNode = CreateNodeFromGraphNode(graph, n, new Point(startX, 100), out hasPos);
                    startX += 150;
                    cs.AddNode(newNode, true);
                    mustAutoPos |= !hasPos;
                }

                // Create all the connection
                foreach (NodeMetadata n in graph.Nodes)
                {
                    foreach (PortMetadata pm in n.Ports.Where(c => !c.IsInput))
                    {
                        OutputPort op = cs.Ports.FirstOrDefault(c => Equals(c.ID, pm.ID)) as OutputPort;
                        // Ports that have no counterpart in the view are skipped rather than
                        // treated as errors.
                        if (op == null)
                            continue;
                        foreach (GraphNodePortID cp in pm.ConnectedPorts)
                        {
                            InputPort ip = cs.Ports.FirstOrDefault(c => Equals(c.ID, cp)) as InputPort;
                            if (ip != null)
                            {
                                cs.AddEdge(new Edge(op, ip, _graphControl.LineFactory), true);
                            }
                        }
                    }
                }

                // Layout is recomputed only when at least one node lacked a position. The whole
                // graph is fitted into view only on first display.
                if (autopos)
                {
                    if (mustAutoPos)
                    {
                        cs.AutoPositionNodes();
                    }
                    _graphControl.ShowTheWholeGraph();
                }

                // Preview values are optional. When there is no connection, the early return still
                // runs the outer finally, and a NotConnectedException is swallowed, so the graph
                // is shown without previews.
                try
                {
                    if (!ConnectionManager.getInstance().Connected) return;

                    var rc = ConnectionManager.getInstance().GuiSession.getLookupCommand(
                        "/Graph/PreviewValues/" + graph.ID);
                    var preview = rc.execute() as Dictionary<GraphNodePortID, string>;
                    if (preview == null)
                        return;

                    foreach (Port p in cs.Ports)
                    {
                        // Assumes every port ID is a GraphNodePortID. Ports missing from the
                        // dictionary get null, which clears any earlier preview.
                        GraphNodePortID pid = (GraphNodePortID) p.ID;
                        p.PreviewValue = preview.TryGetWithDefault(pid, null);
                    }
                }
                catch (Exceptions.NotConnectedException)
                {
                }
            }
            finally
            {
                _graphControl.ResumeLayout();
            }
        }

        /// <summary>
        /// When the sender is not the graph currently shown, the handler unsubscribes itself from
        /// that stale graph. Otherwise the view is rebuilt without auto-positioning.
        /// </summary>
        private void Graph_NodesChanged(object sender, EventArgs args)
        {
            IGraphFacade changedGraph = sender as IGraphFacade;
            if (changedGraph == null) return;
            IGraphFacade selectedGraph = _graphControl.ConnectionSet?.Tag as IGraphFacade;
            if (selectedGraph == null) return;

            if (!Equals(changedGraph.ID, selectedGraph.ID))
            {
                changedGraph.NodesChanged -= Graph_NodesChanged;
                return;
            }

            RefreshGraph(false);
        }

        /// <summary>
        /// Only node titles react to parameter changes. When the changed parameter is the name, or
        /// is marked ShowInTitle, the node's caption is recomputed from the facade; any other
        /// parameter leaves the view untouched.
        /// </summary>
        private void Graph_NodeParameterChanged(object sender, string parameterName, object newValue)
        {
            if (!(sender is NodeMetadata n)) return;
            Node node = _graphControl.ConnectionSet?.Nodes.FirstOrDefault(c => Equals(n.ID, c.ID));
            if (node == null) return;
            IGraphFacade graph = _graphControl.ConnectionSet?.Tag as IGraphFacade;

            GraphNodeParameter para = graph?.GetNodeParameters(n.ID).WithName(parameterName) as GraphNodeParameter;
            if (para == null) return;

            if (para.Name == ParameterBase.PARA_NAME || para.ShowInTitle)
                // Different name
                node.Name = graph.getNodeTitleString(n.ID);
        }

        /// <summary>
        /// Remembers the shown graph so that its row can be selected again after the table
        /// refreshes. Detaching and clearing the filter happen only if the graph editor was
        /// actually in the panel.
        /// </summary>
        private void SwitchToTableControl()
        {
            IGraphFacade toSelect = null;
            if (panelContent.Controls.Contains(_graphControl))
            {
                panelContent.Controls.Remove(_graphControl);
                toSelect = _graphControl.ConnectionSet?.Tag as IGraphFacade;

                AssignGraphEvents(toSelect, false, false);
                _graphControl.ConnectionSet = null;

                SetMessageFilterForGraph(null);
            }

            if (!panelContent.Controls.Contains(ldgvEditor))
            {
                panelContent.Controls.Add(ldgvEditor);
            }

            tsbSwitchView.Click -= tsbSwitchView_SwitchToTable_Click;
            tsbSwitchView.Click += tsbSwitchView_SwitchToGraph_Click;
            tsbSwitchView.ToolTipText = tsbSwitchView.Text = T._("Show Graph");
            tsbSwitchView.Image = Properties.ResourceImages16.branch_element;
            tssbVisibleColumns.Visible = true;

            BankTabPage tp = tcBanks.SelectedTab as BankTabPage;
            if (tp != null)
            {
                // The bank tab is refreshed before searching, so the rows searched are the current
                // ones. The first row whose graph ID matches gets selected.
                RefreshTabForBank(tp);
                if (toSelect != null)
                {
                    ConnectionRow firstMatch =
                        ldgvEditor.Rows.OfType<ConnectionRow>()
                            .FirstOrDefault(c => c.Graph.ID == toSelect.ID);
                    if (firstMatch != null)
                        firstMatch.Selected = true;
                }
            }
        }

        #endregion

        #region UI Events

        /// <summary>
        /// Syncs the menu check marks with the selected bank and connection rows. Each check mark
        /// is assigned only when it differs from the model value.
        /// </summary>
        private void CheckButtonState()
        {
            BankTabPage tp = tcBanks.SelectedTab as BankTabPage;
            if (tp != null)
            {
                if (tsmiEnableDisableBank.Checked != tp.BankFacade.Active)
                    tsmiEnableDisableBank.Checked = tp.BankFacade.Active;
            }

            IEnumerable<ConnectionRow> rows = GetSelectedRowsInEditor(true);
            // The connection-set check mark changes only when every selected row has the same
            // Active state. A mixed or empty selection leaves it as it was.
            if (rows.NotEmpty() &&
                rows.Select(c => c.Graph.Active).Same())
            {
                bool active = rows.Select(c => c.Graph.Active).First();
                if (tsmiEnableDisableConnectionset.Checked != active)
                    tsmiEnableDisableConnectionset.Checked = active;
            }

            // Deleting a bank is disabled when only one tab remains.
            tsmiDeleteBank.Enabled = tcBanks.TabCount > 1;
        }

        private void _graphControl_KeyDown(object sender, KeyEventArgs args)
        {
            if (args.KeyCode == Keys.Delete)
            {
                DeleteSelectedNodesAndEdges();
            }
        }

        /// <summary>
        /// The facade deletes the edge first. A result of true or null both remove the edge from
        /// the view; only an explicit false keeps it.
        /// </summary>
        private void _graphControl_EdgeDeleting(object sender, EdgeEventArgs args)
        {
            IGraphFacade graph = _graphControl.ConnectionSet?.Tag as IGraphFacade;
            if (graph == null) return;
            Edge edge = args.Edge;

            bool? result = graph.DeleteEdge((GraphNodePortID)edge.A.ID, (GraphNodePortID)edge.B.ID);
            if (result != false)
                _graphControl.ConnectionSet.RemoveEdge(edge, true);
        }

        private void _graphControl_EdgeAdding(object sender, EdgeEventArgs args)
        {
            IGraphFacade graph = _graphControl.ConnectionSet?.Tag as IGraphFacade;
            if (graph == null) return;
            Edge edge = args.Edge;

            // When the two ports already share an edge, nothing is added, so the same connection
            // is never added twice.
            if (edge.A.Edges.Intersect(edge.B.Edges).Count() != 0) return;

            bool? result = graph.AddEdge((GraphNodePortID)edge.A.ID, (GraphNodePortID)edge.B.ID);
            if (result != false)
                _graphControl.ConnectionSet.AddEdge(edge, true);
        }

        private void AddNode_ContextMenuItemClick(object sender, EventArgs eventArgs)
        {
            IGraphFacade graph = _graphControl.ConnectionSet?.Tag as IGraphFacade;
            if (graph == null) return;

            ToolStripMenuItem tsmi = sender as ToolStripMenuItem;
            NodeMetadata nt = tsmi?.Tag as NodeMetadata;
            if (nt == null) return;

            // NodesChanged is unsubscribed while the node is added, so AddNewNode does not trigger
            // a full RefreshGraph. The node is instead placed where the context menu opened. The
            // finally block re-subscribes even if AddNewNode throws.
            try
            {
                graph.NodesChanged -= Graph_NodesChanged;
                GraphNodeID? result = graph.AddNewNode(nt.TypeID);
                // A null result means no node was created, and the view is left unchanged.
                if (result != null)
                {
                    NodeMetadata newNode =
                        graph.Nodes.FirstOrDefault(c => Equals(result.Value, c.ID));
                    if (newNode == null)
                        log.Warn("New Node created not found!");
                    else
                    {
                        bool hasPos;
                        // add the node in the UI
                        Node node = CreateNodeFromGraphNode(graph, newNode, _ctxMenuOpenPoint, out hasPos);
                        _graphControl.ConnectionSet.AddNode(node, true);
                    }
                }
            }
            finally
            {
                graph.NodesChanged += Graph_NodesChanged;
            }
        }

        private void deleteNodeTsmi_Click(object sender, EventArgs e)
        {
            DeleteSelectedNodesAndEdges();
        }

        /// <summary>
        /// An Edge[] or Node[] stored in the context menu's Tag takes precedence over the current
        /// selection. Edges are deleted before nodes. ToArray takes a snapshot, so removing items
        /// while looping does not change the sequence being enumerated.
        /// </summary>
        private void DeleteSelectedNodesAndEdges()
        {
            IGraphFacade graph = _graphControl.ConnectionSet?.Tag as IGraphFacade;
            if (graph == null) return;

            foreach (var edge in graphContextMenu.Tag as Edge[] ?? _graphControl.ConnectionSet.SelectedEdges.ToArray())
            {
                bool? result = graph.DeleteEdge((GraphNodePortID)edge.A.ID, (GraphNodePortID)edge.B.ID);
                if (result != false)
                    _graphControl.ConnectionSet.RemoveEdge(edge, true);
            }
            foreach (Node node in (graphContextMenu.Tag as Node[] ?? _graphControl.ConnectionSet.SelectedNodes.ToArray()))
            {
                bool? result = graph.DeleteNode((GraphNodeID)node.ID);
                if (result != false)
                    _graphControl.ConnectionSet.RemoveNode(node, true);
            }
        }

        /// <summary>
        /// Wraps each selected node in a NodeConfigurableAdaptor and opens them together in a modal
        /// ItemConfig dialog. It returns without a dialog when nothing is selected or when none of
        /// the selected IDs match a node in the facade.
        /// </summary>
        private void nodePropertiesTsmi_Click(object sender, EventArgs e)
        {
            IGraphFacade graph = _graphControl.ConnectionSet?.Tag as IGraphFacade;
            if (graph == null) return;
            var selectedNodes =
                _graphControl.ConnectionSet.SelectedNodes.Select(c => (GraphNodeID) c.ID).ToHashSet();
            if (selectedNodes.Empty()) return;
            var configurables =
                graph.Nodes.Where(c => selectedNodes.Contains(c.ID))
                    .Select(c => new NodeConfigurableAdaptor(c, graph))
                    .ToList();
            if (configurables.Empty()) return;
            var ic = new ItemConfig(configurables, true);
            ic.ShowDialog(this);
        }

        #endregion

        #region Message-Handling

        /// <summary>
        /// Dispatches by message type; any other message is ignored.
        /// </summary>
        void IMessageListener.onMessage(IMessage m)
        {
            if (m is GraphProcessedMessage)
            {
                onGraphProcessedMessage((GraphProcessedMessage) m);
            } else if (m is InputSourceChangedMessage)
            {
                onInputSourceChangedMessage((InputSourceChangedMessage)m);
            }
            else if (m is InputSinkChangedMessage)
            {
                onInputSinkChangedMessage((InputSinkChangedMessage)m);
            }
            else if (m is InputClassProviderChangedMessage)
            {
                onInputClassProviderChangedMessage((InputClassProviderChangedMessage)m);
            }
        }

        /// <summary>
        /// Applies only to the graph currently shown. Ports without a value in the message keep
        /// their previous preview, unlike RefreshGraph, which clears them.
        /// </summary>
        private void onGraphProcessedMessage(GraphProcessedMessage gpm)
        {
            IGraphFacade graph = _graphControl.ConnectionSet?.Tag as IGraphFacade;
            if (graph == null || graph.ID != gpm.GraphID) return;

            foreach (Port p in _graphControl.ConnectionSet.Ports)
            {
                string val = gpm.TryGetValue((GraphNodePortID)p.ID);
                if (val != null)
                    p.PreviewValue = val;
            }
        }

        /// <summary>
        /// Only ADDED and ClassUpdate changes trigger a refresh; other change types are ignored.
        /// </summary>
        private void onInputSourceChangedMessage(InputSourceChangedMessage m)
        {
            if (m.Type != AbstractChangedMessage.EChangeType.ADDED &&
                m.Type != AbstractChangedMessage.EChangeType.ClassUpdate)
                return;
            KickoffInputSourceRefresh();
        }

        private void onInputSinkChangedMessage(InputSinkChangedMessage m)
        {
            if (m.Type != AbstractChangedMessage.EChangeType.ADDED &&
                m.Type != AbstractChangedMessage.EChangeType.ClassUpdate)
                return;
            KickoffInputSinkRefresh();
        }

        /// <summary>
        /// A class provider change can affect both lists, so both refreshes are scheduled.
        /// </summary>
        private void onInputClassProviderChangedMessage(InputClassProviderChangedMessage m)
        {
            KickoffInputSourceRefresh();
            KickoffInputSinkRefresh();
        }

        /// <summary>
        /// The first call starts a 500 ms delay. Calls made while the task field is non-null are
        /// ignored, so a burst of messages leads to one refresh. After the delay, the output filter
        /// handler is re-run on the UI thread through Invoke. The last continuation runs whether or
        /// not that step failed, and clears the field so the next message can schedule a new
        /// refresh.
        /// </summary>
        private void KickoffInputSinkRefresh()
        {
            if (_inputSinkRefreshTask == null)
            {
                _inputSinkRefreshTask = Task.Delay(500);
                _inputSinkRefreshTask.ContinueWith(
                    t => Invoke(new Action(() => tstbFilterOutput_TextChanged(tstbFilterOutput, EventArgs.Empty)))).
                    ContinueWith<Task>(t =>
                    {
                        _inputSinkRefreshTask = null;
                        return null;
                    });
            }
        }

        /// <summary>
        /// Same delay-and-collapse scheme as KickoffInputSinkRefresh, applied to the input filter
        /// list.
        /// </summary>
        private void KickoffInputSourceRefresh()
        {
            if (_inputSourceRefreshTask == null)
            {
                _inputSourceRefreshTask = Task.Delay(500);
                _inputSourceRefreshTask.ContinueWith(
                    t => Invoke(new Action(() => tstbFilterInput_TextChanged(tstbFilterInput, EventArgs.Empty)))).
                    ContinueWith<Task>(t =>
                    {
                        _inputSourceRefreshTask = null;
                        return null;
                    });
            }
        }

        #endregion
    }
}
