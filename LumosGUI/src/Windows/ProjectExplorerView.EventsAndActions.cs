/*
 * Handles the project explorer's drag-and-drop, label editing, mouse, key and timer events, and
 * registers the window with GuiActionManager as both an action container provider and an action
 * provider. A drag from the tree or the list carries the selected nodes as an ordered
 * List<IProjectExplorerNode>. A drop on a list item either hands those nodes to that item (copy)
 * or reorders them (move); a drop on empty space goes to the first selected tree branch. While a
 * label edit runs, LabelEditFlag makes getVisible report false for every container.
 * initializeActionContainer attaches the menus and toolbars the manager builds for the container
 * IDs, and getContext gives their actions the current selection.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LumosControls.Controls;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Kernel.Project;
using LumosLIB.Tools;
using WeifenLuo.WinFormsUI.Docking;
using LumosLIB.Tools.I18n;
using Lumos.GUI.GuiActions;
using System.Collections.ObjectModel;
using LumosLIB.Kernel.Log;
using Lumos.GUI.Actions;
using ICSharpCode.SharpZipLib;
using Lumos.GUI.BaseWindow;
using RenviTix;

namespace Lumos.GUI.Windows
{
    /// <summary>
    /// Displays a Project as a tree in a toolwindow
    /// </summary>
    public partial class ProjectExplorerView : ToolWindow, IActionContainerProvider, IActionProvider
    {
        #region DragAndDrop

        /// <summary>
        /// Drop target for the list view. e.X and e.Y are screen coordinates, so they are converted
        /// to list coordinates before looking up the item under the cursor.
        /// </summary>
        private void listView_DragDrop(object sender, DragEventArgs e)
        {
            Point point = listView.PointToClient(new Point(e.X, e.Y));
            ListViewItem selItem = listView.GetItemAt(point.X, point.Y);

            // The "as" cast yields null when the drag did not carry a node list, such as data
            // dragged in from outside. The NotEmpty check below then skips the node branch.
            List<IProjectExplorerNode> data = e.Data.GetData(typeof(List<IProjectExplorerNode>)) as List<IProjectExplorerNode>;
            if (selItem != null && selItem.Tag is IProjectExplorerNode)
            {
                IProjectExplorerNode node = (IProjectExplorerNode)selItem.Tag;
                if (LumosTools.NotEmpty(data))
                {
                    if (e.Effect == DragDropEffects.Copy)
                    {
                        // Copy hands every dragged node to the target node in one call, and the
                        // target decides what dropping means.
                        node.DropNode(data.ToArray());
                    }
                    else if (e.Effect == DragDropEffects.Move)
                    {
                        // Move inserts the dragged nodes one by one at the target index, working
                        // in their current order. A node that came from below the target (Index >
                        // start) advances start so the next one lands after it. For example, with
                        // the target at 2 and nodes at 5 and 7, node 5 goes to 2, start becomes 3,
                        // and node 7 goes to 3, so their order is kept.
                        int start = node.Index;
                        foreach (IProjectExplorerNode pe in data.OrderBy(c => c.Index))
                        {
                            bool down = pe.Index > start;
                            int index = start;
                            // The view is updated with moveNode, and start is advanced, only when
                            // the model reports that the move succeeded.
                            if (pe.move(index))
                            {
                                moveNode(index, pe);
                                if (down)
                                    start++;
                            }
                        }
                    }
                }
            }
            else
            {
                // When no item lies under the cursor, the drop goes to the first selected tree
                // branch instead. CanDrop picks one of the offered data formats and returns it
                // through type, and that format is then read from the drag data.
                List<IProjectExplorerBranch> bSelNode = getSelectedNodes<IProjectExplorerBranch>();
                if (LumosTools.NotEmpty(bSelNode))
                {
                    string type;
                    if (bSelNode[0].CanDrop(e.Data.GetFormats(), out type) && type != null)
                    {
                        object o = e.Data.GetData(type);
                        if (o != null)
                            bSelNode[0].DropData(o, type);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the selection of whichever control has focus, as items whose Tag is of type T,
        /// ordered by position. If the list has focus but nothing of type T is selected there,
        /// useTreeAsDefault falls back to the tree selection. When neither control has focus the
        /// result is null, so callers must check for it.
        /// </summary>
        public List<T> GetSelection<T>(bool useTreeAsDefault = false)
        {
            if (listView.Focused)
            {
                List<T> list = getSelectedItems<T>();

                if (useTreeAsDefault && LumosTools.Empty(list))
                    return getSelectedNodes<T>();

                return list;
            }
            else if (projectTree.Focused)
                return getSelectedNodes<T>();

            return null;
        }

        /// <summary>
        /// Reads the tree's multi-selection, sorts it by each node's Index among its siblings, and
        /// keeps only the Tags that are of type T. Selected nodes whose Tag is of another type are
        /// silently dropped.
        /// </summary>
        private List<T> getSelectedNodes<T>()
        {
            return projectTree.SelNodes.Values
                                .Cast<MWTreeNodeWrapper>()
                                .OrderBy(c => c.Node.Index)
                                .Select(c => c.Node.Tag)
                                .OfType<T>()
                                .ToList();
        }

        /// <summary>
        /// Does the same for the list view: selected items are ordered by list index and filtered
        /// to Tags of type T.
        /// </summary>
        private List<T> getSelectedItems<T>()
        {
            return listView.SelectedItems.Cast<ListViewItem>()
                                 .OrderBy(c => c.Index)
                                 .Select(c => c.Tag)
                                 .OfType<T>()
                                 .ToList();
        }

        /// <summary>
        /// Starts a drag only if at least one selected item carries a project explorer node. Copy
        /// and Move are both allowed, and the effect chosen during the drag decides which branch
        /// listView_DragDrop takes.
        /// </summary>
        private void listView_ItemDrag(object sender, ItemDragEventArgs e)
        {
            List<IProjectExplorerNode> data = getSelectedItems<IProjectExplorerNode>();
            if (data.Count > 0)
                listView.DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move);
        }

        private void projectTree_ItemDrag(object sender, ItemDragEventArgs e)
        {
            List<IProjectExplorerNode> data = getSelectedNodes<IProjectExplorerNode>();
            if (data.Count > 0)
                projectTree.DoDragDrop(data, DragDropEffects.Copy | DragDropEffects.Move);
        }

        #endregion

        #region Node and ListView Events

        private void projectTree_NodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
        {
        }

        /// <summary>
        /// Finds the node under the double-click and forwards it to the node itself, but only when
        /// its Tag is a project explorer item.
        /// </summary>
        private void projectTree_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            TreeNode node = projectTree.GetNodeAt(e.Location);
            if (node != null && node.Tag is IProjectExplorerItem)
            {
                IProjectExplorerItem proNode = (IProjectExplorerItem)node.Tag;
                proNode.nodeDoubleClick();
            }
        }

        /// <summary>
        /// The setter notifies listeners only on a real change, so the containers re-query
        /// getVisible exactly when an edit starts or ends.
        /// </summary>
        private bool LabelEditFlag
        {
            get { return _labelEditFlag; }
            set
            {
                if (_labelEditFlag == value)
                    return;
                _labelEditFlag = value;
                OnContainerVisibleChanged();
            }
        }

        #region ProjectTree LabelEdit

        /// <summary>
        /// _allowedLabelEditFlag acts as a one-shot permit. It is cleared as soon as an edit is
        /// allowed past this check, so every tree rename must set it again, and any edit started
        /// without it is cancelled.
        /// </summary>
        private void projectTree_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (!_allowedLabelEditFlag)
            {
                e.CancelEdit = true;
                return;
            }

            _allowedLabelEditFlag = false;

            if (e.Node.Tag is IProjectExplorerNode)
            {
                IProjectExplorerNode node = (IProjectExplorerNode)e.Node.Tag;
                // Edits go ahead only when the node allows renaming. Nodes whose Tag is not a
                // project explorer node are never editable.
                e.CancelEdit = !node.SetNameAllowed;
            }
            else
                e.CancelEdit = true;

            if (!e.CancelEdit)
            {
                LabelEditFlag = true;
            }
        }

        /// <summary>
        /// Renames only when the new label is non-blank and differs from the current name. WinForms
        /// passes a null Label when the text was not changed, and IsNullOrWhiteSpace covers that
        /// case. Every other path cancels the edit, so the old text stays.
        /// </summary>
        private void projectTree_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
        {
            if (e.Node.Tag is IProjectExplorerNode && !e.CancelEdit)
            {
                IProjectExplorerNode node = (IProjectExplorerNode)e.Node.Tag;
                if (node.SetNameAllowed && !Equals(node.DisplayName, e.Label) && !string.IsNullOrWhiteSpace(e.Label))
                {
                    node.DisplayName = e.Label;
                    LabelEditFlag = false;
                    return;
                }
            }

            e.CancelEdit = true;
        }

        /// <summary>
        /// Ends the label-edit state when the tree reports a cancelled edit.
        /// </summary>
        private void projectTree_CancelLableEdit(object sender, NodeLabelEditEventArgs e)
        {
            LabelEditFlag = false;
        }

        #endregion

        #region ListView LabelEdit

        /// <summary>
        /// Unlike the tree, the list view needs no one-shot permit here. Whether an item can be
        /// edited depends only on SetNameAllowed.
        /// </summary>
        private void listView_BeforeLabelEdit(object sender, LabelEditEventArgs e)
        {
            ListViewItem item = listView.Items[e.Item];
            if (item.Tag is IProjectExplorerNode)
            {
                IProjectExplorerNode node = (IProjectExplorerNode)item.Tag;
                e.CancelEdit = !node.SetNameAllowed;
            }
            else
                e.CancelEdit = true;

            if (!e.CancelEdit)
            {
                LabelEditFlag = true;
            }
        }

        /// <summary>
        /// Applies the same rules as the tree, but both the success path and the cancel path reset
        /// LabelEditFlag in this handler.
        /// </summary>
        private void listView_AfterLabelEdit(object sender, LabelEditEventArgs e)
        {
            ListViewItem item = listView.Items[e.Item];
            if (item.Tag is IProjectExplorerNode && !e.CancelEdit)
            {
                IProjectExplorerNode node = (IProjectExplorerNode)item.Tag;
                if (!string.IsNullOrWhiteSpace(e.Label) && node.SetNameAllowed && !Equals(node.DisplayName, e.Label))
                {
                    node.DisplayName = e.Label;
                    LabelEditFlag = false;
                    return;
                }
            }

            e.CancelEdit = true;
            LabelEditFlag = false;
        }

        #endregion

        /// <summary>
        /// Blocking tree selection changes while the menu is open keeps the context its actions
        /// read from getSelectedNodes unchanged.
        /// </summary>
        private void projectTree_BeforeSelNodesAdd(object sender, MWCancelEventArgs e)
        {
            //disable selection while the contextmenu is visible
            if (projectTree.ContextMenuStrip.Visible)
                e.Cancel = true;
        }

        /// <summary>
        /// Only a press on a node's label selects it, so clicks on the expander, the indent or
        /// empty space leave the selection alone. A right press also records the node in
        /// _treeContextRefreshed.
        /// </summary>
        private void projectTree_MouseDown(object sender, MouseEventArgs e)
        {
            if (projectTree.HitTest(e.Location).Location != TreeViewHitTestLocations.Label)
                return;

            projectTree.SelectNode(projectTree.GetNodeAt(e.Location), true); //select node there

            if (e.Button == MouseButtons.Right)
                _treeContextRefreshed = projectTree.SelNode;
        }

        #region KeyUp
        /// <summary>
        /// F2 renames, F5 refreshes, and the arrow and Enter keys treat the key press as a
        /// selection change.
        /// </summary>
        private void projectTree_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F2)
            {
                renameButton_Click();
            }
            else
                if (e.KeyCode == Keys.F5)
                {
                    refreshButton_Click();
                }
                else
                    if (e.KeyCode == Keys.Up || e.KeyCode == Keys.Down || e.KeyCode == Keys.Enter)
                    {
                        projectTree_SelectedNodeChanged();
                    }
        }

        private void projectTree_SelectedNodeChanged()
        {
            // Switching the timer off and on restarts its interval. Fast repeated key presses
            // therefore trigger only one deferred selection refresh, after the last press, while
            // the context and text box refresh at once.
            timerRefreshSelectionTreeView.Enabled = false;
            timerRefreshSelectionTreeView.Enabled = true;

            RefreshPEContextAndTextBox();
        }

        #endregion

        /// <summary>
        /// One-shot handler: the timer disables itself first. Once a node has been added, it
        /// locates the new node under its parent, and if the parent branch asks for a rename on
        /// add, it opens the parent in the list and starts editing the new item.
        /// </summary>
        private void timerNodeAdded_Tick(object sender, EventArgs e)
        {
            timerNodeAdded.Enabled = false;
            if (NodeKey != null && Visible && ParentNodeKey != null)
            {
                TreeNode node = FindTreeNode(ParentNodeKey);
                IProjectExplorerNode peNode = null;
                if (node != null)
                {
                    if (node.Tag is IProjectExplorerBranch)
                    {
                        IProjectExplorerBranch branch = (IProjectExplorerBranch)node.Tag;
                        peNode = branch.FindRecursive(NodeKey);
                    }
                    else
                    if (node.Tag is IProjectExplorerNode)
                    {
                        IProjectExplorerNode pen = (IProjectExplorerNode)node.Tag;
                        peNode = pen.FindRecursive(NodeKey);
                    }

                    // Selects the parent, then runs the selection refresh directly instead of
                    // waiting for its timer, so the list holds the new item before
                    // FindListViewItem looks for it.
                    if (peNode != null && peNode.ParentBranch.getEditLableOnAdd(peNode))
                    {
                        projectTree.SelectNode(node, true);
                        timerRefreshSelectionTreeView_Tick(null, null);
                        ListViewItem itemNode = FindListViewItem(NodeKey);
                        if (itemNode != null)
                        {
                            itemNode.EnsureVisible();
                            itemNode.BeginEdit();
                        }
                    }
                }
            }
            // Both keys are cleared on every path, including when nothing was found, so one
            // addition can never start an edit twice.
            NodeKey = null;
            ParentNodeKey = null;
        }
        #endregion

        #region Factory
        /// <summary>
        /// Registration must come first, because the containers are then fetched from the manager
        /// by the IDs declared in ActionContainers. Both context menus are attached, and both
        /// toolbars are added to the top panel before they are refreshed and the button states are
        /// set.
        /// </summary>
        private void initializeActionContainer()
        {
            GuiActionManager.getInstance().registerActionContainerProvider(this);
            GuiActionManager.getInstance().registerActionProvider(this);

            //tree context menu
            ContextMenuStrip treeContext = (ContextMenuStrip)GuiActionManager.getInstance().getActionContainerProviderContainer(this, PE_TREE_CONTEXT_CONTAINER_ID);
            projectTree.ContextMenuStrip = treeContext;

            ContextMenuStrip listViewContext = (ContextMenuStrip)GuiActionManager.getInstance().getActionContainerProviderContainer(this, PE_LISTVIEW_CONTEXT_CONTAINER_ID);
            listView.ContextMenuStrip = listViewContext;
            listViewContext.Opening += lcm_Opening;

            //toolbar
            ToolStrip tmpStrip = (ToolStrip)GuiActionManager.getInstance().getActionContainerProviderContainer(this, PE_TOOLSTRIP_CONTAINER_ID);
            toolStripContainer1.TopToolStripPanel.Controls.Add(tmpStrip);

            tmpStrip = (ToolStrip)GuiActionManager.getInstance().getActionContainerProviderContainer(this, PE_EDIT_TOOLSTRIP_CONTAINER_ID);
            toolStripContainer1.TopToolStripPanel.Controls.Add(tmpStrip);

            GuiActionManager.getInstance().tryRefreshActionContainer(PE_EDIT_TOOLSTRIP_CONTAINER_ID);
            GuiActionManager.getInstance().tryRefreshActionContainer(PE_TOOLSTRIP_CONTAINER_ID);

            CheckButtonStateTree();
        }

        private void lcm_Opening(object sender, CancelEventArgs e)
        {
            // Mono begins the label edit of a selected item on a right-click too, and its edit box takes the focus
            // that the menu's actions read the list's selection by (GetSelection): the list takes it back.
            listView.Focus();
            // Button states are recomputed after the list has the focus again, so they match the
            // selection the menu actions will read.
            CheckButtonStateListView();
        }

        #endregion

        #region IActionContainerProvider

        /// <summary>
        /// The window ID doubles as the container provider ID, and the action provider ID below
        /// reuses it.
        /// </summary>
        string IActionContainerProvider.ID
        {
            get { return WindowID; }
        }

        /// <summary>
        /// Declares four containers, two toolbars and two context menus, built as a new list on
        /// every read.
        /// </summary>
        ReadOnlyCollection<ActionContainerMetadata> IActionContainerProvider.ActionContainers
        {
            get
            {
                List<ActionContainerMetadata> actionContainers = new List<ActionContainerMetadata>
                {
                    new ActionContainerMetadata(PE_EDIT_TOOLSTRIP_CONTAINER_ID, EActionContainerType.TOOL_STRIP),
                    new ActionContainerMetadata(PE_TOOLSTRIP_CONTAINER_ID, EActionContainerType.TOOL_STRIP),
                    new ActionContainerMetadata(PE_TREE_CONTEXT_CONTAINER_ID, EActionContainerType.CONTEXT_MENU),
                    new ActionContainerMetadata(PE_LISTVIEW_CONTEXT_CONTAINER_ID, EActionContainerType.CONTEXT_MENU)
                };

                return actionContainers.AsReadOnly();
            }
        }

        /// <summary>
        /// Gives the same answer for every container: shown only while the window is visible and no
        /// label edit is in progress.
        /// </summary>
        bool IActionContainerProvider.getVisible(string containerId)
        {
            return Visible && !LabelEditFlag;
        }

        /// <summary>
        /// The tree menu works on the tree selection alone. The list menu gets the tree selection
        /// followed by the list selection, with duplicates removed by Union. Any other ID gets
        /// null.
        /// </summary>
        object IActionContainerProvider.getContext(string containerId)
        {
            if (PE_TREE_CONTEXT_CONTAINER_ID.Equals(containerId))
                return getSelectedNodes<IProjectExplorerItem>();
            else
            if (PE_LISTVIEW_CONTEXT_CONTAINER_ID.Equals(containerId))
            {
                return getSelectedNodes<IProjectExplorerItem>().Union(getSelectedItems<IProjectExplorerItem>()).ToList();
            }

            return null;
        }

        #endregion IActionContainerProvider

        #region IActionProvider

        public string ID
        {
            get { return ((IActionContainerProvider)this).ID; }
        }

        /// <summary>
        /// Collects the edit, generic, context and item actions in that order into one list that is
        /// rebuilt on each read.
        /// </summary>
        ReadOnlyCollection<ActionItemMetadata> IActionProvider.Actions
        {
            get
            {
                List<ActionItemMetadata> actionItems = new List<ActionItemMetadata>();
                actionItems.AddRange(GetEditActions());
                actionItems.AddRange(GetGenericActions());
                actionItems.AddRange(GetContextActions());
                actionItems.AddRange(GetItemActions());
                return actionItems.AsReadOnly();
            }
        }

        ReadOnlyCollection<CommandLineActionMetadata> IActionProvider.CommandLineActions
        {
            get
            {
                // Returns null instead of an empty collection: this window offers no command-line
                // actions.
                return null;
            }
        }

        /// <summary>
        /// Left empty because each action's work is done by the callback passed into its metadata,
        /// such as cutButton_Click.
        /// </summary>
        void IActionProvider.ActionInvoked(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
        {

        }

        #region Action Getter
        /// <summary>
        /// An iterator, so each enumeration creates new metadata objects. Cut, Copy and Paste share
        /// group "1_CCP" in orders 1 to 3, and Delete sits alone in "2_Delete". All of them are
        /// nested under the Edit item and placed in the edit toolbar.
        /// </summary>
        private IEnumerable<ActionItemMetadata> GetEditActions()
        {
            ActionItemMetadata edit = new ActionItemMetadata("ActEdit", ((IActionProvider)this).ID, T._("Edit"), "copy", EActionItemDisplayType.TOOL_STRIP, 1, "-3_Edit");

            //create subitems
            edit.AddSubAction(new ActionItemMetadata("ActCutEdit", ((IActionProvider)this).ID, T._("Cut"), "cut", EActionItemDisplayType.TOOL_STRIP, 1, "1_CCP", edit, cutButton_Click) { ShortcutKeys = (int)(Keys.Control | Keys.X) });
            edit.AddSubAction(new ActionItemMetadata("ActCopyEdit", ((IActionProvider)this).ID, T._("Copy"), "copy", EActionItemDisplayType.TOOL_STRIP, 2, "1_CCP", edit, copyButton_Click) { ShortcutKeys = (int)(Keys.Control | Keys.C) });
            edit.AddSubAction(new ActionItemMetadata("ActPasteEdit", ((IActionProvider)this).ID, T._("Paste"), "paste", EActionItemDisplayType.TOOL_STRIP, 3, "1_CCP", edit, pasteButton_Click) { ShortcutKeys = (int)(Keys.Control | Keys.V) });
            edit.AddSubAction(new ActionItemMetadata("ActDeleteEdit", ((IActionProvider)this).ID, T._("Delete"), "delete", EActionItemDisplayType.TOOL_STRIP, 1, "2_Delete", edit, deleteButton_Click) { ShortcutKeys = (int)(Keys.Delete) });

            edit.AddDefaultContainers(PE_EDIT_TOOLSTRIP_CONTAINER_ID);
            yield return edit;

            // The View item's icon comes from IconKeyFunction, so it follows the list's current
            // view mode. Each sub-item switches to its mode through ListView_ViewModeChanged.
            ActionItemMetadata a = new ActionItemMetadata("ActListView", ((IActionProvider)this).ID, T._("View"), null, EActionItemDisplayType.TOOL_STRIP, 2, "-3_Edit") { IconKeyFunction = () => ListView_IconKey(listView.View) };
            ActionItemMetadata list = a;
            list.AddSubAction(new ActionItemMetadata("ActViewLarge", ((IActionProvider)this).ID, T._("Large Icon"), ListView_IconKey(View.LargeIcon), EActionItemDisplayType.TOOL_STRIP, 1, "View", list, () => ListView_ViewModeChanged(View.LargeIcon)));
            list.AddSubAction(new ActionItemMetadata("ActViewSmall", ((IActionProvider)this).ID, T._("Small Icon"), ListView_IconKey(View.SmallIcon), EActionItemDisplayType.TOOL_STRIP, 2, "View", list, () => ListView_ViewModeChanged(View.SmallIcon)));
            list.AddSubAction(new ActionItemMetadata("ActViewList", ((IActionProvider)this).ID, T._("List"), ListView_IconKey(View.List), EActionItemDisplayType.TOOL_STRIP, 3, "View", list, () => ListView_ViewModeChanged(View.List)));
            list.AddSubAction(new ActionItemMetadata("ActViewDetails", ((IActionProvider)this).ID, T._("Details"), ListView_IconKey(View.Details), EActionItemDisplayType.TOOL_STRIP, 4, "View", list, () => ListView_ViewModeChanged(View.Details)));

            list.AddDefaultContainers(PE_EDIT_TOOLSTRIP_CONTAINER_ID);
            yield return list;

            // Refresh has no parent item and no sub-items, and it calls the same handler as the F5
            // key.
            ActionItemMetadata refresh = new ActionItemMetadata("ActRefresh", ((IActionProvider)this).ID, T._("Refresh"), "refresh", EActionItemDisplayType.TOOL_STRIP, 3, "-3_Edit", null, refreshButton_Click);

            refresh.AddDefaultContainers(PE_EDIT_TOOLSTRIP_CONTAINER_ID);
            yield return refresh;
        }

        #endregion

        #endregion
    }
}
