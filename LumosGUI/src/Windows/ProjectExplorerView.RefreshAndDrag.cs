/*
 * Keeps the project explorer's list view and tree in step with the project item model, decides
 * which edit, clipboard and sort actions are enabled, and handles drag-and-drop onto both views.
 * The list view shows the children of the node selected in the tree. _listViewShowing records
 * which tree node is shown, so repeated refreshes can be skipped. The CheckButtonState methods
 * read the selection in each view, the shared paste buffer and the cut flag to set enabled flags,
 * then ask GuiActionManager to refresh the menus. Drag handlers accept either a
 * List<IProjectExplorerNode> payload or another data format that a branch reports it can take; the
 * drop itself is applied only in the tree handler.
 */
namespace Lumos.GUI.Windows
{
    using Lumos.GUI.BaseWindow;
    using Lumos.GUI.Controls;
    using Lumos.GUI.Windows.ProjectExplorer;
    using LumosControls.Controls;
    using LumosLIB.GUI.Windows.ProjectExplorer;
    using RenviTix;
    using System;
    using System.Collections.Generic;
    using System.Drawing;
    using System.Linq;
    using System.Windows.Forms;
    using WeifenLuo.WinFormsUI.Docking;
    using LumosLIB.Tools;
    using Lumos.GUI.GuiActions;
    using Lumos.GUI.Actions;


    public partial class ProjectExplorerView : ToolWindow, IActionProvider, IActionContainerProvider
    {
        /// <summary>
        /// Rebuilds the list from the tree's selected node and keeps the previous selection by item
        /// ID; the force flag bypasses the early return when the same node is still selected, so
        /// changed children are picked up.
        /// </summary>
        private void RefreshListView(bool force)
        {
            if (_listViewShowing == projectTree.SelNode && !force) return;
            _listViewShowing = projectTree.SelNode;
            try
            {
                listView.BeginUpdate();
                // IDs are captured before Clear, because clearing drops the old items and their
                // selection; items whose Tag is not an IProjectExplorerItem are ignored.
                var toRestoreSelection = listView.Items.Cast<ListViewItem>().Where(c=>c.Selected && c.Tag is IProjectExplorerItem).Select(c => ((IProjectExplorerItem)c.Tag).ID).ToHashSet();
                listView.Items.Clear();
                // A return inside the try still reaches the finally block, so EndUpdate runs and
                // the list stays empty.
                if (projectTree.SelectedNode == null) return;
                var item = projectTree.SelectedNode.Tag as IProjectExplorerItem;
                if (item == null) return;
                var oldView = listView.View;
                // The view is forced to Details while filling and restored afterwards, but image
                // keys are chosen from oldView, the view the user will actually see.
                listView.View = View.Details;
                // The handler is detached so that re-selecting restored items does not fire it
                // once per item; if anything was restored, it is invoked a single time after the
                // loop with null event args.
                listView.ItemSelectionChanged -= listView_ItemSelectionChanged;
                bool selectedNew = false;
                // Only sub-nodes marked InTree are listed, in ascending Index order.
                item.SubNodes.Where(n => n.InTree).OrderBy(n => n.Index).ForEach(n =>
                    {
                        var addItem = new ProjectExplorerListViewItem(n);
                        // LargeIcon and Tile use the large image key; Details, List and SmallIcon
                        // use ImageKey.
                        if (oldView == View.LargeIcon || oldView == View.Tile)
                        {
                            if (n.LargeImageKey != null)
                                addItem.ImageIndex = _imageList.loadImage(n.LargeImageKey);
                        }
                        else
                        {
                            if (n.ImageKey != null)
                                addItem.ImageIndex = _imageList.loadImage(n.ImageKey);
                        }
                        addItem.Tag = n;
                        listView.Items.Add(addItem);
                        // Example: if IDs {A, C} were selected and the new children are A, B and
                        // C, then A and C are selected again and selectedNew becomes true.
                        if (toRestoreSelection.Contains(n.ID))
                        {
                            addItem.Selected = true;
                            selectedNew = true;
                        }
                    });
                listView.ItemSelectionChanged += listView_ItemSelectionChanged;
                if (selectedNew)
                    listView_ItemSelectionChanged(listView, null);
                listView.View = oldView;
                // Columns are rebuilt from the selected item's DetailHeadlines on every refresh.
                listView.Columns.Clear();
                foreach (var c_hl in item.DetailHeadlines)
                    listView.Columns.Add(c_hl);
                // Columns are auto-sized to their header text only when the restored view is
                // Details.
                if (listView.View == View.Details)
                    listView.AutoResizeColumns(ColumnHeaderAutoResizeStyle.HeaderSize);
                // Focus is restored only when exactly one item had been selected; if two new items
                // share that ID, SingleOrDefault throws and the error is logged below.
                if (toRestoreSelection.Count == 1)
                {
                    var item2 = listView.Items.Cast<ListViewItem>().SingleOrDefault(l => ((IProjectExplorerItem)l.Tag).ID.Equals(toRestoreSelection.ElementAt(0)));
                    if (item2 != null)
                        item2.Focused = true;
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged and not rethrown, so a failed refresh leaves the list
                // partly filled.
                log.Error("Error in refreshing ListView: {0}", ex, ex.Message);
            }
            finally
            {
                // Pairs with the BeginUpdate call above on every path, including the early
                // returns.
                listView.EndUpdate();
            }
        }

        /// <summary>
        /// Reorders the node's existing child TreeNodes to follow the model's SubNodes by Index. No
        /// TreeNodes are created here: a sub-node without a matching child stays absent, and a
        /// child whose Tag matches no sub-node is dropped. Unlike the list view, SubNodes is not
        /// filtered by InTree.
        /// </summary>
        private void RefreshTreeNode(TreeNode node)
        {
            if (node == null) return;
            var entry = node.Tag as IProjectExplorerItem;
            if (entry == null) return;
            try
            {
                projectTree.BeginUpdate();
                // The children are copied to a list before Clear so that the same TreeNode
                // objects, with their expansion state and subtrees, can be added back.
                var nodeBack = node.Nodes.Cast<TreeNode>().ToList();
                node.Nodes.Clear();
                entry.SubNodes.OrderBy(n => n.Index).ForEach(n =>
                {
                    // Children are matched to sub-nodes through LumosTools.EqualsReferential on
                    // Tag; two matching children make SingleOrDefault throw, and the error is
                    // logged below.
                    var tn = nodeBack.SingleOrDefault(t => LumosTools.EqualsReferential(t.Tag, n));
                    if (tn != null)
                    {
                        node.Nodes.Add(tn);
                    }
                });
            }
            catch (Exception ex)
            {
                log.Error("Error in refreshing TreeNode: {0}", ex, ex.Message);
            }
            finally
            {
                projectTree.EndUpdate();
            }
        }
        /// <summary>
        /// Sets the list view's action flags from the number of selected list items.
        /// </summary>
        private void CheckButtonStateListView()
        {
            // The sort flags are cleared first because only the no-selection case sets them again.
            SortByNameEnabledListView = SortByNumberEnabledListView = SortByShuffleEnabledListView = false;
            switch (listView.SelectedItems.Count)
            {
                case 0:
                    CopyEnabledListView = CutEnabledListView = RenameEnabledListView = DeleteEnabledListView = SortByNameEnabledListView = SortByNumberEnabledListView = SortByShuffleEnabledListView = false;
                    // With nothing selected in the list, paste takes the value
                    // CheckButtonStateTree last computed for the tree selection.
                    PasteEnabledListView = PasteEnabledTree;
                    PropertiesEnabledListView = UpDownEnabledListView = false;
                    // The sort options come from the parent branch of the node shown in the tree.
                    // Example: AllowedNodeSorting = Name | Shuffle enables sorting by name and
                    // shuffle, but not by number.
                    if (projectTree.SelNode != null)
                    {
                        var item = projectTree.SelNode.Tag as IProjectExplorerItem;
                        if (item.ParentBranch != null)
                        {
                            IProjectExplorerBranch parentBranch = item.ParentBranch;
                            SortByNameEnabledListView = (parentBranch.AllowedNodeSorting & ENodeSorting.Name) == ENodeSorting.Name;
                            SortByNumberEnabledListView = (parentBranch.AllowedNodeSorting & ENodeSorting.Numeric) == ENodeSorting.Numeric;
                            SortByShuffleEnabledListView = (parentBranch.AllowedNodeSorting & ENodeSorting.Shuffle) == ENodeSorting.Shuffle;
                        }
                    }
                    break;
                case 1:
                    var item2 = listView.SelectedItems[0].Tag as IProjectExplorerItem;
                    var node = item2 as IProjectExplorerNode;
                    CutEnabledListView = node != null && (node.NodeOptions & ENodeOptions.Cut) == ENodeOptions.Cut;
                    CopyEnabledListView = node != null && ((node.NodeOptions & ENodeOptions.Copy) == ENodeOptions.Copy);
                    // Paste needs a non-empty buffer and either a target that accepts the buffered
                    // nodes or a copied rather than cut buffer, so a copy is offered even when
                    // CanDrop returns false.
                    PasteEnabledListView = item2 != null && pePasteBuffer.Count > 0 && (item2.CanDrop(pePasteBuffer.ToArray()) || !pePasteCutFlag);
                    PropertiesEnabledListView = item2 != null && item2.PropertiesMode != EPropertiesMode.None;
                    DeleteEnabledListView = node != null && node.DeleteMode != EDeleteMode.None;
                    RenameEnabledListView = node != null && node.SetNameAllowed;
                    // Up/down movement depends on the Cut option bit, the same bit that controls
                    // cut.
                    UpDownEnabledListView = node != null && (node.NodeOptions & ENodeOptions.Cut) == ENodeOptions.Cut;
                    break;
                default:
                    var nodes = listView.SelectedItems;
                    // With several items selected, Properties needs every item in
                    // PropertiesMode.Single; the other flags need every Tag to be a node with the
                    // relevant option.
                    PropertiesEnabledListView = nodes.Cast<ListViewItem>().All(c => c.Tag is IProjectExplorerItem && ((IProjectExplorerItem)c.Tag).PropertiesMode == EPropertiesMode.Single);
                    DeleteEnabledListView = nodes.Cast<ListViewItem>().Select(c => c.Tag).All(c => c is IProjectExplorerNode && ((IProjectExplorerNode)c).DeleteMode != EDeleteMode.None);
                    CutEnabledListView = nodes.Cast<ListViewItem>().Select(c => c.Tag).All(c => c is IProjectExplorerNode && (((IProjectExplorerNode)c).NodeOptions & ENodeOptions.Cut) == ENodeOptions.Cut);
                    CopyEnabledListView = nodes.Cast<ListViewItem>().Select(c => c.Tag).All(c => c is IProjectExplorerNode && (((IProjectExplorerNode)c).NodeOptions & ENodeOptions.Copy) == ENodeOptions.Copy);
                    // A cut buffer can be pasted onto several targets only when Same() holds for
                    // their Parent values.
                    PasteEnabledListView = pePasteBuffer.Count > 0 && nodes.Cast<ListViewItem>().All(c => c.Tag is IProjectExplorerItem) 
                        && (!pePasteCutFlag || nodes.Cast<ListViewItem>().Select(c => c.Tag).Cast<IProjectExplorerItem>().Select(c => c.Parent).Same());
                    UpDownEnabledListView = nodes.Cast<ListViewItem>().Select(c => c.Tag).All(c => c is IProjectExplorerNode && (((IProjectExplorerNode)c).NodeOptions & ENodeOptions.Cut) == ENodeOptions.Cut);
                    // Rename is never enabled for a multi-selection.
                    RenameEnabledListView = false;
                    break;
            }

            // The toolstrip container is shared with the tree, so it is refreshed by both
            // CheckButtonState methods.
            GuiActionManager.getInstance().tryRefreshActionContainer(PE_LISTVIEW_CONTEXT_CONTAINER_ID, ERefreshFlags.ALL);
            GuiActionManager.getInstance().tryRefreshActionContainer(PE_TOOLSTRIP_CONTAINER_ID, ERefreshFlags.ALL);
        }

        /// <summary>
        /// Sets the tree's action flags from the selected tree nodes. PasteEnabledTree also feeds
        /// the list view when the list has no selection.
        /// </summary>
        private void CheckButtonStateTree()
        {
            // The new-directory flag is set again only in the single-selection case.
            NewDirectoryEnabledTree = false;
            SortByNameEnabledTree = SortByNumberEnabledTree = SortByShuffleEnabledTree = false;
            switch (projectTree.SelNodes.Count)
            {
                case 0:
                // This guard comes before case 1, so a count with no SelNode is treated as an
                // empty selection and the SelNode.Tag read below is not reached.
                case int _ when projectTree.SelNode == null:
                    PasteEnabledTree = CopyEnabledTree = CutEnabledTree = RenameEnabledTree = DeleteEnabledTree = SortByNameEnabledTree = SortByNumberEnabledTree = SortByShuffleEnabledTree = false;
                    PropertiesEnabledTree = UpDownEnabledTree = false;
                    break;
                case 1:
                    var item = projectTree.SelNode.Tag as IProjectExplorerItem;
                    var node = item as IProjectExplorerNode;
                    CutEnabledTree = node != null && (node.NodeOptions & ENodeOptions.Cut) == ENodeOptions.Cut;
                    CopyEnabledTree = node != null && ((node.NodeOptions & ENodeOptions.Copy) == ENodeOptions.Copy);
                    PasteEnabledTree = item != null && pePasteBuffer.Count > 0 && (item.CanDrop(pePasteBuffer.ToArray()) || !pePasteCutFlag);
                    PropertiesEnabledTree = item != null && item.PropertiesMode != EPropertiesMode.None;
                    DeleteEnabledTree = node != null && node.DeleteMode != EDeleteMode.None;
                    RenameEnabledTree = node != null && node.SetNameAllowed;
                    UpDownEnabledTree = node != null && (node.NodeOptions & ENodeOptions.Cut) == ENodeOptions.Cut;
                    // The sort and new-directory options come only from a parent branch; an item
                    // without one keeps them disabled.
                    if (item.ParentBranch != null)
                    {
                        IProjectExplorerBranch parentBranch = item.ParentBranch;
                        // A new directory is allowed when the parent branch allows directories and
                        // the item itself is a DirectoryNode or a branch.
                        NewDirectoryEnabledTree = parentBranch.CanAddDir && (item is DirectoryNode || (item is IProjectExplorerBranch));
                        SortByNameEnabledTree = (parentBranch.AllowedNodeSorting & ENodeSorting.Name) == ENodeSorting.Name;
                        SortByNumberEnabledTree = (parentBranch.AllowedNodeSorting & ENodeSorting.Numeric) == ENodeSorting.Numeric;
                        SortByShuffleEnabledTree = (parentBranch.AllowedNodeSorting & ENodeSorting.Shuffle) == ENodeSorting.Shuffle;
                    }
                    break;
                default:
                    var nodes = projectTree.SelNodes.Values.Cast<MWTreeNodeWrapper>();
                    PropertiesEnabledTree = projectTree.SelNodes.Values.Cast<MWTreeNodeWrapper>().All(c => c.Node.Tag is IProjectExplorerItem && ((IProjectExplorerItem)c.Node.Tag).PropertiesMode == EPropertiesMode.Single);
                    DeleteEnabledTree = nodes.Select(c => c.Node.Tag).All(c => c is IProjectExplorerNode && ((IProjectExplorerNode)c).DeleteMode != EDeleteMode.None);
                    CutEnabledTree = nodes.Select(c => c.Node.Tag).All(c => c is IProjectExplorerNode && (((IProjectExplorerNode)c).NodeOptions & ENodeOptions.Cut) == ENodeOptions.Cut);
                    CopyEnabledTree = nodes.Select(c => c.Node.Tag).All(c => c is IProjectExplorerNode && (((IProjectExplorerNode)c).NodeOptions & ENodeOptions.Copy) == ENodeOptions.Copy);
                    // Same paste rule as the list view: every Tag must be an item, and a cut
                    // buffer needs Same() to hold for the targets' Parent values.
                    PasteEnabledTree = pePasteBuffer.Count > 0 && nodes.All(c => c.Node.Tag is IProjectExplorerItem) 
                        && (!pePasteCutFlag || nodes.Select(c => c.Node.Tag).Cast<IProjectExplorerItem>().Select(c => c.Parent).Same());
                    UpDownEnabledTree = nodes.Select(c => c.Node.Tag).All(c => c is IProjectExplorerNode && (((IProjectExplorerNode)c).NodeOptions & ENodeOptions.Cut) == ENodeOptions.Cut);
                    RenameEnabledTree = false;
                    break;
            }

            GuiActionManager.getInstance().tryRefreshActionContainer(PE_TREE_CONTEXT_CONTAINER_ID, ERefreshFlags.ALL);
            GuiActionManager.getInstance().tryRefreshActionContainer(PE_TOOLSTRIP_CONTAINER_ID, ERefreshFlags.ALL);
        }

        /// <summary>
        /// Only loads the item's ImageKey into _imageList; the returned index is discarded and the
        /// node's image is not set here.
        /// </summary>
        private void projectTree_AfterCollapse(object sender, TreeViewEventArgs e)
        {
            var its = e.Node.Tag as IProjectExplorerItem;
            if (its != null && its.ImageKey != null)
            {
                _imageList.loadImage(its.ImageKey);
            }
        }

        /// <summary>
        /// Loads ExpandedImageKey into _imageList in the same way; the node's image index is not
        /// changed here.
        /// </summary>
        private void projectTree_AfterExpand(object sender, TreeViewEventArgs e)
        {
            var its = e.Node.Tag as IProjectExplorerItem;
            if (its != null && its.ExpandedImageKey != null)
            {
                _imageList.loadImage(its.ExpandedImageKey);
            }
        }

        /// <summary>
        /// Entering the tree always offers Copy; DragOver then narrows the effect per hovered node.
        /// </summary>
        private void projectTree_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy;
        }

        private void listView_DragEnter(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.Copy | DragDropEffects.Move;
        }

        private void projectTree_DragOver(object sender, DragEventArgs e)
        {
            // The effect starts as None, so a node that accepts neither the payload nor its
            // formats rejects the drop.
            e.Effect = DragDropEffects.None;
            //retrieving the node over which pos the drag-thingy is dragged
            Point targetPoint = projectTree.PointToClient(new Point(e.X, e.Y));
            TreeNode targetNode = projectTree.GetNodeAt(targetPoint);
            // This is null when the drag carries no project-node list, for example a drag from
            // outside the explorer.
            var dragNodes = e.Data.GetData(typeof(List<IProjectExplorerNode>)) as List<IProjectExplorerNode>;
            
            if (targetNode != null && targetNode.Tag is IProjectExplorerItem)
            {
                var targetEntry = (IProjectExplorerItem)targetNode.Tag;
                if (dragNodes.NotEmpty() && targetEntry.CanDrop(dragNodes.ToArray()))
                { 
                    e.Effect = DragDropEffects.Copy;
                }
                else if(targetEntry is IProjectExplorerBranch && ((IProjectExplorerBranch)targetEntry).CanDrop(e.Data.GetFormats(), out string format))
                {
                    e.Effect = DragDropEffects.Copy;
                }
                else if (!targetNode.IsExpanded)
                {
                    // Hovering over a collapsed node that cannot take the drop hands that node to
                    // expandTimer.
                    expandTimer.Node2Expand = targetNode;
                }
            }
            // DragScroll runs for every drag-over event, whether or not the drop is accepted.
            DragScroll(sender, e);
        }

        private void listView_DragOver(object sender, DragEventArgs e)
        {
            e.Effect = DragDropEffects.None;
            //retrieving the node over which pos the drag-thingy is dragged
            Point targetPoint = listView.PointToClient(new Point(e.X, e.Y));
            ListViewItem targetNode = listView.GetItemAt(targetPoint.X, targetPoint.Y);
            var dragNodes = e.Data.GetData(typeof(List<IProjectExplorerNode>)) as List<IProjectExplorerNode>;

            // In the list, the target must be a node rather than just an item; a node-list payload
            // is then checked only against that node.
            if (targetNode != null && targetNode.Tag is IProjectExplorerNode)
            {
                var targetEntry = (IProjectExplorerNode)targetNode.Tag;
                if (dragNodes.NotEmpty())
                {
                    if (targetEntry.CanDrop(dragNodes.ToArray()))
                        e.Effect = DragDropEffects.Copy;
                }
            }
            else 
            {
                // Over empty list space, format-based drops are checked against the first selected
                // branch from getSelectedNodes; a node-list payload gets no Copy effect here.
                var dirs = getSelectedNodes<IProjectExplorerBranch>();
                if (dirs.NotEmpty())
                {
                    if (dirs[0].CanDrop(e.Data.GetFormats(), out string format) && format != null)
                        e.Effect = DragDropEffects.Copy;
                }
            }
            // When the list view rejects the drop, the effect ends as Move rather than None.
            if (sender == listView && e.Effect == DragDropEffects.None)
            {
                //https://stackoverflow.com/q/11840991
                e.Effect = DragDropEffects.Move;
            }
        }

        /// <summary>
        /// A node payload takes priority; only when it is absent or empty is the drop offered to a
        /// target branch as data in the format it reports.
        /// </summary>
        private void projectTree_DragDrop(object sender, DragEventArgs e)
        {
            //retrieving the node over which pos the drag-thingy is dragged
            Point targetPoint = projectTree.PointToClient(new Point(e.X, e.Y));
            TreeNode targetNode = projectTree.GetNodeAt(targetPoint);
            var dragNodes = e.Data.GetData(typeof(List<IProjectExplorerNode>)) as List<IProjectExplorerNode>;
            if (targetNode != null && targetNode.Tag is IProjectExplorerItem)
            {
                var targetEntry = (IProjectExplorerItem)targetNode.Tag;
                if(dragNodes.NotEmpty())
                {
                    targetEntry.DropNode(dragNodes.ToArray());
                }
                else if (targetEntry is IProjectExplorerBranch br)
                {
                    var drag = br;
                    if (drag.CanDrop(e.Data.GetFormats(), out string format) && format != null)
                    {
                        var data = e.Data.GetData(format);
                        // Drops whose data for the chosen format is null are ignored.
                        if(data != null)
                            drag.DropData(data, format);
                    }
                }
            }
        }
    }
}
