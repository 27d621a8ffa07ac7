/*
 * Keeps the input layer window's bank tabs and connection grid in step with the kernel's banks and
 * graphs, and sends grid actions back to the kernel as named "Kernel" commands through the GUI
 * session. RefreshTabsFromBanks matches tabs to bank facades by ID, hooks events on banks that get
 * a new tab, and then rebuilds the move-to menus. RefreshTabForBank fills the grid with one row
 * per graph of a tab's bank. Menu clicks and drops onto a row issue commands, and a
 * NotConnectedException is swallowed. The graph helpers build view nodes from node metadata and
 * detach Graph_NodesChanged while a command edits the graph, reattaching it in a finally block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using LumosLIB.XNA;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.Input;
using Lumos.GUI.Input.v2;
using org.symefen.lumos.Kernel;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Input.v2.Bank;
using org.symefen.lumos.Kernel.Messaging;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message.Input.v2;
using org.symefen.lumos.XNAViews.InputView;
using EFilterOption = org.symefen.lumos.Kernel.Messaging.EFilterOption;
using Lumos.GUI.Controls.DataGrid;
using System.Dynamic;
using org.symefen.lumos.Kernel.Input;
using LumosControls.Controls;
using LumosControls.Controls.ToolStrip;
using org.symefen.lumos.Kernel.Messaging.Message.Input;

namespace Lumos.GUI.Windows.InputLayer.v2 {
    public partial class InputLayerForm : Lumos.GUI.BaseWindow.ToolWindow, IMessageListener {

        /// <summary>
        /// Updates the list of banks/tabs.
        /// Is final action after get list from kernel in base class.
        /// </summary>
        private void RefreshTabsFromBanks() {
            // While disconnected nothing is reconciled, and the existing tabs stay as they are.
            if (!ConnectionManager.getInstance().Connected)
                return;
            // Layout is suspended across the remove and insert passes, so the tab control lays out
            // once at ResumeLayout.
            tcBanks.SuspendLayout();
            // Banks are ordered by SortIndex, with Name breaking ties. The query is deferred, so
            // it is evaluated again at each enumeration below.
            var banks = InputManager.getInstance().BankFacades.OrderBy(c => c.SortIndex).ThenBy(c => c.Name);
            var index = 0;
            // Tab pages are named by bank ID in CreateTabFromBank, so this set of IDs decides
            // which pages survive.
            var visibilites = banks.Select(c => c.ID).ToHashSet();
            // Remove
            for (var i = tcBanks.TabPages.Count - 1; i >= 0; --i) {
                // Walking backwards lets RemoveAt drop a page without shifting the pages that are
                // still to be visited.
                var page = tcBanks.TabPages[i];
                if (!visibilites.Contains(page.Name))
                    tcBanks.TabPages.RemoveAt(i);
            }
            // Add
            foreach (var bank in banks) {
                // Finds the page already showing this bank by its Name, or -1 when there is none.
                var matchIndex = tcBanks.TabPages.Cast<LumosTabPage>().IndexOf(p => p.Name == bank.ID);
                // New
                if (matchIndex == -1) {
                    var np = CreateTabFromBank(bank);
                    // Inserting at index puts the tab straight into its sorted slot; for example,
                    // the third bank in order goes to position 2.
                    tcBanks.TabPages.Insert(index, np);
                    // When this is the only tab, the grid and buttons are filled for it right
                    // away.
                    if (tcBanks.TabPages.Count == 1) {
                        RefreshTabForBank(np);
                        CheckButtonState();
                    }
                    // Handlers are hooked only for banks that get a new tab. Existing tabs keep
                    // the handlers they were given when they were created.
                    AssignEvents(bank, true);
                //Move
                } else if (matchIndex != index) {
                    // A misplaced page is removed and reinserted at index. For example, with
                    // sorted banks A, B and tabs B, A, bank A has matchIndex 1 and index 0, so its
                    // tab moves to the front.
                    var tp = tcBanks.TabPages[matchIndex];
                    tcBanks.TabPages.RemoveAt(matchIndex);
                    tcBanks.TabPages.Insert(index, tp);
                }
                ++index;
            }
            // Once the order is settled, sort indexes are reassigned. Then the buttons and both
            // move-to menus are refreshed for the new set of banks.
            ReassignBankSortIndexes();
            CheckButtonState();
            RefreshMoveToMenu();
            tcBanks.ResumeLayout();
        }

        /// <summary>
        /// The handlers are removed first in every case, so registering twice never subscribes
        /// twice, and register false only detaches them.
        /// </summary>
        private void AssignEvents(IBankFacade bank, bool register) {
            // Safety
            bank.GraphsChanged -= bank_GraphsChanged;
            bank.NameChanged -= bank_NameChanged;
            bank.ActiveChanged -= bank_ActiveChanged;
            if (register) {
                bank.GraphsChanged += bank_GraphsChanged;
                bank.NameChanged += bank_NameChanged;
                bank.ActiveChanged += bank_ActiveChanged;
            }
        }
        
        /// <summary>
        /// Get a list of selected graphs.
        /// </summary>
        /// <returns>Selected connection rows in DataGridView.</returns>
        private IEnumerable<ConnectionRow> GetSelectedRowsInEditor(bool useCells = true) {
            // Whole-row selection is preferred. When it is empty and useCells is set, the rows
            // owning the selected cells are used instead, and Distinct turns several cells in one
            // row into one entry.
            var result = ldgvEditor.SelectedRows.OfType<ConnectionRow>().ToList();
            if (useCells && result.Empty()) {
                result = ldgvEditor.SelectedCells.Cast<DataGridViewCell>().Select(c => c.OwningRow).OfType<ConnectionRow>().Distinct().ToList();
            }
            return result;
        }

        /// <summary>
        /// Rebuilds the main-menu and context-menu move-to dropdowns from scratch, with one item
        /// per bank sorted by name and tagged with its facade. The selected tab's bank is disabled,
        /// so connections can't be moved to the bank they are already in.
        /// </summary>
        private void RefreshMoveToMenu() {
            var banks = InputManager.getInstance().BankFacades;
            tsmiMoveConnectionset.DropDownItems.Clear();
            tscmiMoveConnection.DropDownItems.Clear();
            // When no BankTabPage is selected, ourID is null, and entries are enabled whenever
            // their bank ID isn't null.
            var ourbank = (tcBanks.SelectedTab as BankTabPage)?.BankFacade;
            var ourID = ourbank?.ID;
            foreach (var bank in banks.OrderBy(c => c.Name)) {
                //Main Menu Entry
                var tmp = new LumosToolStripMenuItem(bank.Name);
                tmp.Tag = bank;
                tmp.Click += MoveToBank_Click;
                tmp.Enabled = bank.ID != ourID;
                tsmiMoveConnectionset.DropDownItems.Add(tmp);
                //Context Menu Entry
                tmp = new LumosToolStripMenuItem(bank.Name);
                tmp.Tag = bank;
                tmp.Click += MoveToBank_Click;
                tmp.Enabled = bank.ID != ourID;
                tscmiMoveConnection.DropDownItems.Add(tmp);
            }
        }
        /// <summary>
        /// Yields at most two items: the first main-menu entry and the first context-menu entry
        /// whose tagged bank has the given ID. It runs lazily, only when enumerated.
        /// </summary>
        private IEnumerable<ToolStripMenuItem> GetMoveToItemByID(String bankId) {
            ToolStripMenuItem mi;

            mi = tsmiMoveConnectionset.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(c => (c.Tag is IBankFacade && ((IBankFacade)c.Tag).ID == bankId));
            if (mi != null)
                yield return mi;
            mi = tscmiMoveConnection.DropDownItems.OfType<ToolStripMenuItem>().FirstOrDefault(c => (c.Tag is IBankFacade && ((IBankFacade)c.Tag).ID == bankId));
            if (mi != null)
                yield return mi;
        }

        /// <summary>
        /// Moves the graphs of the selected rows, or of the rows under the selected cells, into the
        /// bank tagged on the clicked item with "MoveConnections". Nothing is sent when nothing is
        /// selected.
        /// </summary>
        private void MoveToBank_Click(object sender, EventArgs args) {
            var mi = sender as ToolStripMenuItem;
            var bank = mi?.Tag as IBankFacade;
            if (bank == null)
                return;
            // Get selected items
            var selectedGraphs = GetSelectedRowsInEditor().Select(c => c.Graph.ID).ToArray();
            if (selectedGraphs.Empty()) return;
            try {
                ICommand command = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "MoveConnections");
                bool success = (bool)command.execute(selectedGraphs, bank.ID);
            } catch (NotConnectedException) {
            }
            return;
         }


        /// <summary>
        /// Create a new tab based on kernel object.
        /// </summary>
        /// <param name="bank">Kernel object to create tab from.</param>
        /// <returns>Created tab.</returns>
        private BankTabPage CreateTabFromBank(IBankFacade bank) {
            // The page Name is the bank ID, which RefreshTabsFromBanks uses to pair pages with
            // banks.
            return new BankTabPage(bank) {
                Name = bank.ID,
                UseVisualStyleBackColor = true
            };
        }

        private void RefreshTabForBank(BankTabPage tp) {
            if (tp == null) return;
            // Calls from other threads are posted to the UI thread with BeginInvoke, so the caller
            // doesn't wait for the refresh.
            if (InvokeRequired) { BeginInvoke(new Action<BankTabPage>(RefreshTabForBank), tp); return; }

            ldgvEditor.SuspendLayout();
            // Remove all rows if available
            ldgvEditor.Rows.Clear();
            // Add all graphs
            var list = new List<DataGridViewRow>();
            // Rows are collected first and added with a single AddRange call.
            foreach (var g in tp.BankFacade.Graphs) {
                ConnectionRow r = new ConnectionRow(g);
                list.Add(r);
            }
            ldgvEditor.Rows.AddRange(list.ToArray());
            // Done
            ldgvEditor.ResumeLayout();
            ldgvEditor.Invalidate();

            // Set menu items to default
            tsmiMoveConnectionset.DropDownItems.OfType<ToolStripMenuItem>().Concat(tscmiMoveConnection.DropDownItems.OfType<ToolStripItem>()).ForEach(c => c.Enabled = true);
            // Disable menu for current bank
            var compatibles = GetMoveToItemByID(tp.BankFacade.ID);
            // ForEach drives the lazy enumeration, so the matching entry in each menu is disabled.
            compatibles.ForEach(c => c.Enabled = false);
        }

        /// <summary>
        /// Set message filters for messages from engine regarding graphs.
        /// To clear filter finishes with empty filter.
        /// </summary>
        /// <param name="graph">Graph to set filter for, can be null to remove filter.</param>
        private void SetMessageFilterForGraph(String graph) {
            // The graph ID becomes the pattern of a REGEX filter on the ID parameter of
            // GraphProcessed messages from KernelInputManager. With null, the filter is set
            // without a pattern.
            _lastGraphMessageFilter = graph;
            if (graph != null)
                ConnectionManager.getInstance().setMessageFilter(new MessageFilter(GraphProcessedMessage.PARA_GRAPH_ID, EFilterOption.REGEX, graph), this, "KernelInputManager", "GraphProcessed");
            else
                ConnectionManager.getInstance().setMessageFilter(new MessageFilter(GraphProcessedMessage.PARA_GRAPH_ID, EFilterOption.REGEX), this, "KernelInputManager", "GraphProcessed");
        }

        private void DataGridView_CellValueChanged(object sender, DataGridViewCellEventArgs args) {
            var dgv = sender as LumosDataGridView;
            // Events from any other sender, and row indexes outside the grid such as the header's
            // -1, are ignored.
            if (dgv == null || !args.RowIndex.Between(0, dgv.RowCount))
                return;
            var cr = dgv.Rows[args.RowIndex] as ConnectionRow;
            // changed is null when the row isn't a ConnectionRow, so only a true result refreshes
            // the context menu and the buttons.
            var changed = cr?.CellValueChanged(args.ColumnIndex);
            if (changed == true) {
                RefreshContextMenu();
                CheckButtonState();
            }
        }

        private void DataGridView_DoubleClick(object sender, EventArgs args) {
            SwitchToGraphControl();
        }

        /// <summary>
        /// A node with no input ports becomes an InputNode, and one with no output ports becomes an
        /// OutputNode, so a node with neither ports is an InputNode. If the graph stores no
        /// position, defaultPos is used, noPos is set, and the position is written back to the
        /// graph.
        /// </summary>
        private Node CreateNodeFromGraphNode(IGraphFacade g, NodeMetadata n, Point defaultPos, out bool noPos) {
            var inputPorts = GetNodeInputPorts(n);
            var outputPorts = GetNodeOutputPorts(n);
            var storedPos = g.getPositionForNode(n.ID);
            var pos = storedPos ?? defaultPos;
            noPos = storedPos == null;
            Node result = null;
            if (inputPorts.Empty()) {
                result = new InputNode(n.ID, g.getNodeTitleString(n.ID), pos.ToVector2(), outputPorts) {
                    Description = n.Description._()
                };
            } else if (outputPorts.Empty()) {
                result = new OutputNode(n.ID, g.getNodeTitleString(n.ID), pos.ToVector2(), inputPorts) {
                    Description = n.Description._()
                };
            } else {
                result = new Node(n.ID, g.getNodeTitleString(n.ID), pos.ToVector2(), inputPorts, outputPorts) {
                    Description = n.Description._()
                };
            }

            result.PositionChanged += Node_PositionChanged;
            if (noPos)
                g.setPositionForNode(n.ID, pos);
            return result;
        }

        private InputPort[] GetNodeInputPorts(NodeMetadata n) {
            // The last constructor argument is the inverse of IsDefaultHidden, and the texts pass
            // through the _() extension.
            return n.Ports.Where(c => c.IsInput).Select(c => new InputPort(c.ID, c.DisplayName._(), c.ShortName._(), !c.IsDefaultHidden) {
                Description = c.Description._(),
                ShortDescription = c.ShortDescription._()
            }).ToArray();
        }

        private OutputPort[] GetNodeOutputPorts(NodeMetadata n) {
            return n.Ports.Where(c => !c.IsInput).Select(c => new OutputPort(c.ID, c.DisplayName._(), c.ShortName._(), !c.IsDefaultHidden) {
                Description = c.Description._(),
                ShortDescription = c.ShortDescription._()
            }).ToArray();
        }

        /// <summary>
        /// Saves the moved node's position into the graph of the first selected row. If that graph
        /// has no node with this ID, the handler unsubscribes, so the node is no longer tracked.
        /// </summary>
        private void Node_PositionChanged(object sender, EventArgs eventArgs) {
            var node = sender as Node;
            if (node == null)
                return;
            var row = GetSelectedRowsInEditor(true).FirstOrDefault();
            if (row == null)
                return;
            if (row.Graph.Nodes.Any(c => Equals(c.ID, node.ID)))
                row.Graph.setPositionForNode((GraphNodeID)node.ID, (node.Position.ToPoint()));
            else
                node.PositionChanged -= Node_PositionChanged;
        }

        private void DataGridView_DragDrop(object sender, DragEventArgs e) {
            if (!ConnectionManager.getInstance().Connected)
                return;
            var cr = GetConnectionRowForDragDrop(sender as LumosDataGridView, e);
            // The drop payload is read under the type-name keys of IInputSource and IInputSink,
            // and the drop is ignored unless it lands on a ConnectionRow and carries at least one
            // of them.
            var srcElm = e.Data.GetData(typeof(IInputSource).ToString()) as IInputElement;
            var snkElm = e.Data.GetData(typeof(IInputSink).ToString()) as IInputElement;
            if (cr == null || (srcElm == null && snkElm == null))
                return;
            DropSinkOrSourceToGraph(snkElm, srcElm, cr.Graph);
        }

        /// <summary>
        /// The source is tried first with "CreateInput", and its port ID is returned if the command
        /// yields one. Only otherwise is the sink tried with "CreateOutput". The result is null
        /// when neither yields an ID or the session is disconnected.
        /// </summary>
        private GraphNodePortID? DropSinkOrSourceToGraph(IInputElement sink, IInputElement source, IGraphFacade gf) {
            try {
                // NodesChanged is detached while the command edits the graph, and the finally
                // block reattaches it even after an early return or an exception.
                gf.NodesChanged -= Graph_NodesChanged;
                if (source != null) {
                    ICommand command = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "CreateInput");
                    GraphNodePortID? id = command.execute(source.ID, gf.ID) as GraphNodePortID?;
                    if (id != null)
                        return id;
                }
                if (sink != null) {
                    ICommand command = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "CreateOutput");
                    GraphNodePortID? id = command.execute(sink.ID, gf.ID) as GraphNodePortID?;
                    if (id != null)
                        return id;
                }
            } catch (NotConnectedException) {
            } finally {
                gf.NodesChanged += Graph_NodesChanged;
            }
            return null;
        }

        /// <summary>
        /// Runs "ReplaceOutput" with the sink ID, the node to replace and the graph ID. It returns
        /// the command's node ID, or null when sink is null, the result isn't a GraphNodeID, or the
        /// session is disconnected.
        /// </summary>
        private GraphNodeID? ReplaceSinkInGraph(IInputElement sink, GraphNodeID toReplace, IGraphFacade gf) {
            try {
                gf.NodesChanged -= Graph_NodesChanged;
                if (sink != null) {
                    ICommand command = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "ReplaceOutput");
                    return command.execute(sink.ID, toReplace, gf.ID) as GraphNodeID?;
                }
            } catch (NotConnectedException) {
            } finally {
                gf.NodesChanged += Graph_NodesChanged;
            }
            return null;
        }

        /// <summary>
        /// Mirrors ReplaceSinkInGraph with "ReplaceInput" and a source element, detaching and
        /// reattaching NodesChanged in the same way.
        /// </summary>
        private GraphNodeID? ReplaceSourceInGraph(IInputElement source, GraphNodeID toReplace, IGraphFacade gf) {
            try {
                gf.NodesChanged -= Graph_NodesChanged;
                if (source != null) {
                    ICommand command = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "ReplaceInput");
                    return command.execute(source.ID, toReplace, gf.ID) as GraphNodeID?;
                }
            } catch (NotConnectedException) {
            } finally {
                gf.NodesChanged += Graph_NodesChanged;
            }
            return null;
        }

        private void DataGridView_DragOver(object sender, DragEventArgs e) {
            var cr = GetConnectionRowForDragDrop(sender as LumosDataGridView, e);
            var srcElm = e.Data.GetData(typeof(IInputSource).ToString()) as IInputElement;
            var snkElm = e.Data.GetData(typeof(IInputSink).ToString()) as IInputElement;
            // A Link effect is offered under the same row and payload conditions that DragDrop
            // checks, though DragDrop also requires a connection.
            e.Effect = cr != null && (srcElm != null || snkElm != null) ? DragDropEffects.Link : DragDropEffects.None;
        }

        private ConnectionRow GetConnectionRowForDragDrop(LumosDataGridView ldgv, DragEventArgs args) {
            if (ldgv == null)
                return null;
            // Drag coordinates come in screen space, so they are converted to client space before
            // the hit test. Headers and empty area give a RowIndex below 0.
            var pnt = ldgv.PointToClient(new Point(args.X, args.Y));
            var hit = ldgv.HitTest(pnt.X, pnt.Y);
            if (hit.RowIndex >= 0) {
                return ldgv.Rows[hit.RowIndex] as ConnectionRow;
            }
            return null;
        }

    }
}
