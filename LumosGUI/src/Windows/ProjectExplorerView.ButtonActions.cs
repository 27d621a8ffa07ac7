/*
 * Runs the project explorer's button actions (cut, copy, paste, rename, delete, add directory,
 * move up) on whichever of the tree or the list view has focus. Cut and copy fill the shared
 * pePasteBuffer and set pePasteCutFlag, paste reads both, and delete removes deleted nodes from
 * the buffer again. After the buffer changes, CheckButtonStateTree and CheckButtonStateListView
 * refresh the button states. Deleting goes through performDelete, which confirms with
 * askDeleteOneItem or askDeleteItemsCheckDependencies. Both of those ask the GUI server for
 * dependency metadata through getDependencyMetadata.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using Lumos.GUI.Connection;
using LumosControls.Controls;
using LumosLIB.GUI.Windows.ProjectExplorer;
using RenviTix;
using Lumos.GUI.GuiActions;
using org.symefen.lumos.Kernel.Command;
using LumosLIB.Tools.I18n;
using Lumos.GUI.Windows.Error;

using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Misc;

namespace Lumos.GUI.Windows
{
    public partial class ProjectExplorerView
    {
        #region GUI-Actions
        /**
          * --- GUI - Actions
          */

        #region Button-Actions
        private void cutButton_Click()
        {
            // The buffer is emptied before the selection is checked, so a rejected cut still
            // discards the previous cut or copy.
            pePasteBuffer.Clear();

            bool execCmd = false;
            IEnumerable<IProjectExplorerNode> nodePath = Enumerable.Empty<IProjectExplorerNode>();

            if (projectTree.Focused)
            {
                // sel and nodePath are lazy queries, so they are evaluated against the current
                // selection only when All and AddRange enumerate them below.
                var sel = projectTree.SelNodes.Values.Cast<MWTreeNodeWrapper>().Select(c => c.Node);
                // All is true on an empty selection, so with nothing selected the buffer is set to
                // empty with the cut flag on and the button states are rechecked.
                execCmd = sel.All(c => c.Tag is IProjectExplorerNode);
                if (execCmd)
                    nodePath = sel.OrderBy(c => c.Index).Select(c => (IProjectExplorerNode)c.Tag);
            }

            // This is a separate if, not an else, so if both controls reported focus the list
            // view's selection would replace the tree's.
            if (listView.Focused)
            {
                var sel = listView.SelectedItems.Cast<ListViewItem>();
                execCmd = sel.All(c => c.Tag is IProjectExplorerNode);
                if (execCmd)
                    nodePath = sel.OrderBy(c => c.Index).Select(c => (IProjectExplorerNode)c.Tag);
            }

            // Every node must carry all bits of ENodeOptions.Cut. One node without them rejects
            // the whole selection.
            if (execCmd && nodePath.All(c => (c.NodeOptions & ENodeOptions.Cut) == ENodeOptions.Cut))
            {
                pePasteBuffer.AddRange(nodePath);
                // The flag tells pasteButton_Click to move the buffered nodes rather than copy
                // them.
                pePasteCutFlag = true;

                CheckButtonStateTree();
                CheckButtonStateListView();
            }
        }

        private void copyButton_Click()
        {
            pePasteBuffer.Clear();

            bool execCmd = false;
            IEnumerable<IProjectExplorerNode> nodePath = Enumerable.Empty<IProjectExplorerNode>();

            if (projectTree.Focused)
            {
                var sel = projectTree.SelNodes.Values.Cast<MWTreeNodeWrapper>().Select(c => c.Node);
                execCmd = sel.All(c => c.Tag is IProjectExplorerNode);
                if (execCmd)
                    nodePath = sel.OrderBy(c => c.Index).Select(c => (IProjectExplorerNode)c.Tag);
            }

            if (listView.Focused)
            {
                var sel = listView.SelectedItems.Cast<ListViewItem>();
                execCmd = sel.All(c => c.Tag is IProjectExplorerNode);
                if (execCmd)
                    nodePath = sel.OrderBy(c => c.Index).Select(c => (IProjectExplorerNode)c.Tag);
            }

            if (execCmd && nodePath.All(c => (c.NodeOptions & ENodeOptions.Copy) == ENodeOptions.Copy))
            {
                pePasteBuffer.AddRange(nodePath);
                // False makes pasteButton_Click call copy() on each buffered node instead of
                // dropping them onto a target.
                pePasteCutFlag = false;

                CheckButtonStateTree();
                CheckButtonStateListView();
            }
        }

        private void pasteButton_Click()
        {
            // Only the tree's selected node is used as the paste target, whichever control has
            // focus.
            if (pePasteBuffer.Count > 0 && projectTree.SelectedNode != null && projectTree.SelectedNode.Tag is IProjectExplorerItem)
            {
                IProjectExplorerItem node = (IProjectExplorerItem)projectTree.SelectedNode.Tag;

                //  move existing nodes
                if (pePasteCutFlag)
                {
                    var pasteNodePath = pePasteBuffer.ToArray();

                    // If the target cannot take the nodes, its parent is tried once. For example,
                    // pasting with a leaf selected drops into that leaf's parent. No further
                    // levels are tried.
                    if (!node.CanDrop(pasteNodePath) && node.Parent != null)
                        node = node.Parent;

                    if (node.CanDrop(pasteNodePath))
                    {
                        node.DropNode(pasteNodePath);
                        // The buffer is cleared only after a successful drop, so a second paste of
                        // cut nodes does nothing. A failed drop keeps the buffer.
                        pePasteBuffer.Clear();
                    }
                }
                else
                {
                    // In copy mode the selected target is not used and the buffer is kept, so the
                    // same copy can be pasted repeatedly.
                    foreach (var item in pePasteBuffer)
                        item.copy();
                }
            }
        }

        private void renameButton_Click()
        {
            if (projectTree.Focused)
            {
                // && binds tighter than ||, so this returns when the selected node is already
                // being edited or when exactly one node is not selected.
                if (projectTree.SelNode != null && projectTree.SelNode.IsEditing || projectTree.SelNodes.Count != 1)
                    return;

                IProjectExplorerItem node = projectTree.SelNode.Tag as IProjectExplorerItem;
                if (node == null || node.SetNameAllowed == false)
                    return;

                // The flag is set only on the tree path, before BeginEdit. The list view path
                // starts editing without it.
                _allowedLabelEditFlag = true;

                projectTree.SelNode.BeginEdit();
            }
            else if (listView.Focused)
            {
                if (listView.SelectedItems.Count != 1)
                    return;

                IProjectExplorerItem node = listView.SelectedItems[0].Tag as IProjectExplorerItem;
                if (node == null || node.SetNameAllowed == false)
                    return;

                listView.SelectedItems[0].BeginEdit();
            }
        }

        private void deleteButton_Click()
        {
            bool valueChanged = false;

            if (projectTree.Focused)
            {
                // A label edit in progress blocks deleting from the tree.
                if (projectTree.SelectedNode != null && projectTree.SelectedNode.IsEditing)
                    return;

                var selNodes = projectTree.SelNodes.Values.Cast<MWTreeNodeWrapper>().Select(c => c.Node).ToList();
                // If any selected node is not an IProjectExplorerNode, nothing is deleted.
                if (selNodes.Any(c=>!(c.Tag is IProjectExplorerNode)))
                    return;

                // Selection is cleared only when performDelete reports a confirmed delete.
                if (performDelete(selNodes.Select(c => (IProjectExplorerNode)c.Tag)))
                {
                    valueChanged = true;
                    foreach (var node in selNodes)
                        projectTree.DeselectNode(node, true);
                }
            }

            if (listView.Focused)
            {
                var selNodes = listView.SelectedItems.Cast<ListViewItem>().ToList();
                if (selNodes.Any(c => !(c.Tag is IProjectExplorerNode)))
                    return;

                if (performDelete(selNodes.Select(c => (IProjectExplorerNode)c.Tag)))
                {
                    valueChanged = true;
                    // The handler is detached while Selected is cleared, so
                    // listView_ItemSelectionChanged does not run once per item. It is re-attached
                    // afterwards.
                    listView.ItemSelectionChanged -= listView_ItemSelectionChanged;
                    foreach (var node in selNodes)
                        node.Selected = false;
                    listView.ItemSelectionChanged += listView_ItemSelectionChanged;
                }
            }

            if (valueChanged)
            {
                // Setting Enabled to false and then true restarts the timer, so the selection
                // refresh runs one interval after the last delete.
                timerRefreshSelectionListView.Enabled = false;
                timerRefreshSelectionListView.Enabled = true;
            }

        }

        /// <summary>
        /// Löscht alle Nodes in der Collection, fragt den User ggf. ob er wirklich löschen will, etc.
        /// </summary>
        /// <returns>Gibt true zurück wenn mind. 1 Node gelöscht worden ist, sonst false</returns>
        private bool performDelete(IEnumerable<IProjectExplorerNode> toDelete)
        {
            // The list is materialised once because it is enumerated several times below.
            List<IProjectExplorerNode> nodeList = toDelete.ToListIfRequired();

            // An empty list, or any node whose DeleteMode is NotAllowed, cancels the whole delete
            // without a dialog.
            if (nodeList.Empty() || nodeList.Any(c => c.DeleteMode == EDeleteMode.NotAllowed))
                return false;

            bool confirmation;

            // Dialogs are skipped only when every node is AllowedNoConfirmationNoDependenceCheck.
            // In a mixed list, all nodes go through confirmation.
            if (!nodeList.All(c => c.DeleteMode == EDeleteMode.AllowedNoConfirmationNoDependenceCheck))
            {
                int countNodes = nodeList.Count;
                if (countNodes == 1)
                    confirmation = askDeleteOneItem(nodeList.Single());
                else if (countNodes > 1)
                {
                    // Button2 makes No the default answer.
                    confirmation = MessageBox.Show(this,
                                    T._("Do you really want to delete the selected {0} Items?", countNodes),
                                    T._("Delete {0} Items?", countNodes), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
                    // The dependency screen appears only after the user answers Yes.
                    if (confirmation)
                        confirmation = askDeleteItemsCheckDependencies(nodeList);
                }
                else
                    return false;
            }
            else
                confirmation = true;

            if (confirmation)
            {
                // The old count shows whether any deleted node was sitting in the paste buffer.
                int oldPasteCount = pePasteBuffer.Count;

                foreach (var node in nodeList)
                {
                    // A node is removed from its parent branch only when deleteItem returns true,
                    // but it is taken out of the paste buffer either way.
                    if (node.deleteItem())
                        node.ParentBranch.RemoveRecursive(node.ID);
                    pePasteBuffer.Remove(node);
                }

                if (oldPasteCount != pePasteBuffer.Count)
                {
                    CheckButtonStateTree();
                    CheckButtonStateListView();
                }

                // True is returned once deletion is confirmed, whatever deleteItem returned for
                // the individual nodes.
                return true;
            }
            else
                return false;
        }

        /// <summary>
        /// fragt den User ob er einen Node wirklich löschen will, wenn nötig noch Abhängigkeiten anzeigen
        /// </summary>
        /// <returns>false wenn der User abbricht, sonst true</returns>
        private bool askDeleteOneItem(IProjectExplorerNode n)
        {
            bool result = false;

            // For a directory, the dependency check covers its direct SubNodes, filtered by their
            // own DeleteMode inside askDeleteItemsCheckDependencies. The directory node itself is
            // not looked up.
            if (n is DirectoryNode)
            {
                result = MessageBox.Show(this,
                                    T._("Do you really want to delete the selected Directory \"{0}\" including all Items?", n.DisplayName),
                                    T._("Delete Directory {0}?", n.DisplayName), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
                if (result)
                    result = askDeleteItemsCheckDependencies(n.SubNodes);
            }
            else
            {
                result = MessageBox.Show(this,
                                    T._("Do you really want to delete the selected Item: \"{0}\"?", n.DisplayName),
                                    T._("Delete Item {0}?", n.DisplayName), MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
                // For a single item, dependencies are checked only when its DeleteMode is
                // AllowedConfirmationDependenceCheck.
                if (result && n.DeleteMode == EDeleteMode.AllowedConfirmationDependenceCheck)
                {
                    var dmd = getDependencyMetadata(n);
                    // Null metadata (no ContentFQN, or no connection) or metadata with no children
                    // and no dependencies skips the reference screen, so the delete goes ahead.
                    if (dmd != null && (dmd.Children.Count > 0 || dmd.Dependencys.Count > 0))
                    {
                        ReferenceErrorScreen screen = new ReferenceErrorScreen();
                        screen.Dependencys = dmd.ToEnumerable();
                        screen.ErrorMessage = T._("There are References to the Item.") + " " + T._("Delete anyway?");
                        var r = screen.ShowDialog(this);
                        // Yes applies the solutions chosen on the screen before the delete
                        // continues. Any other result cancels it.
                        if (r == DialogResult.Yes)
                            ReferenceErrorScreen.ProcessSolutions(screen);
                        else
                            result = false;
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Prüft ob von den zu löschenden Nodes noch andere Nodes abhängig sind, und fragt
        /// ggf. den User ob er trotzdem löschen will.
        /// </summary>
        /// <returns>False wenn der User noch weitere Referencen anzeigen lässt, und es sich anders überlegt.
        /// Sonst true.
        /// </returns>
        private bool askDeleteItemsCheckDependencies(IEnumerable<IProjectExplorerNode> nodes)
        {
            bool result = true;
            
            // ToList runs one server lookup per qualifying node right away. Nulls are dropped, and
            // only metadata with children or dependencies is kept for a single combined screen.
            var dependencyMetadatas = nodes.
                Where(c => c.DeleteMode == EDeleteMode.AllowedConfirmationDependenceCheck).
                Select(c => getDependencyMetadata(c)).NotNull().Where(c => (c.Children.Count > 0 || c.Dependencys.Count > 0)).ToList();

            // When no references are found, deleting proceeds without a dialog.
            if (dependencyMetadatas.Count>0)
            {
                ReferenceErrorScreen screen = new ReferenceErrorScreen();
                screen.Dependencys = dependencyMetadatas;
                screen.ErrorMessage = T._("There are References to the Items.") + " " + T._("Delete anyway?");
                var r = screen.ShowDialog(this);
                if (r == DialogResult.Yes)
                    ReferenceErrorScreen.ProcessSolutions(screen);
                else
                    result = false;
            }

            return result;
        }

        /// <summary>
        /// Holt die DependencyMetadata vom GUIServer für einen Node
        /// </summary>
        private DependencyMetadata getDependencyMetadata(IProjectExplorerNode n)
        {
            // A lookup happens only when the node has a ContentFQN and the ConnectionManager is
            // connected. Otherwise null is returned and callers treat the node as having no
            // references.
            if (n.ContentFQN != null && ConnectionManager.getInstance().Connected)
            {
                var session = ConnectionManager.getInstance().GuiSession;
                // The command path is "/Dependency/" followed by the node's ContentFQN, and it is
                // executed with an empty argument array.
                ICommand command = session.getLookupCommand("/Dependency/" + n.ContentFQN);
                DependencyMetadata cl = (DependencyMetadata)command.execute(new object[0]);

                return cl;
            }
            else
                return null;
        }

        private void addDirButton_Click()
        {
            if (projectTree.SelNode != null)
            {
                IProjectExplorerItem node = (projectTree.SelNode.Tag as IProjectExplorerItem);
                if (node != null)
                {
                    // NodeKey receives the key returned by AddDirectory, and ParentNodeKey
                    // receives the ID of the node it was added under.
                    NodeKey = node.AddDirectory();
                    ParentNodeKey = node.ID;
                }
            }
        }

        private void moveNode(int index, IProjectExplorerNode node)
        {
            // Nodes without a parent cannot be reordered, so they are ignored.
            if (node == null || node.Parent == null)
                return;
            node.Parent.MoveSubNode(index, node);
        }

        private bool CheckEnableUpDownButton(object o, String s, EActionContainerType t)
        {
            // Only the container ID is used. The toolbar is enabled according to whichever control
            // has focus, while context menus use their own control's flag.
            if (s.Equals(PE_TREE_CONTEXT_CONTAINER_ID))
                return UpDownEnabledTree;
            else if (s.Equals(PE_LISTVIEW_CONTEXT_CONTAINER_ID))
                return UpDownEnabledListView;
            else if (s.Equals(PE_TOOLSTRIP_CONTAINER_ID))            
                return (projectTree.Focused && UpDownEnabledTree) || (listView.Focused && UpDownEnabledListView);
            else
                return false;

        }

        private void upButton_Click()
        {
            if (projectTree.Focused)
            {
                var sel = projectTree.SelNodes.Values.Cast<MWTreeNodeWrapper>().Select(c => c.Node);
                // Every selected tree node must be an explorer node with a parent, must not
                // already be first among its siblings, and must carry all ENodeOptions.Move bits.
                // Otherwise nothing moves.
                bool execCmd =
                    sel.All(c => c.Tag is IProjectExplorerNode && c.Parent != null && c.Index > 0)
                    &&
                    sel.Select(c => (IProjectExplorerNode)c.Tag).All(c => (c.NodeOptions & ENodeOptions.Move) == ENodeOptions.Move);

                if (execCmd)
                {
                    // Ascending order keeps the block together. With items at 2 and 3 selected,
                    // the one at 2 moves to 1 first, then the one at 3 moves to 2, so their
                    // relative order is kept.
                    foreach (var node in sel.OrderBy(c => c.Index))
                    {
                        int index = node.Index;
                        IProjectExplorerNode container = (IProjectExplorerNode)node.Tag;

                        --index;
                        // The node's own move(index) is asked first. Only when it returns true
                        // does the parent's MoveSubNode reorder it.
                        if (container.move(index))
                            moveNode(index, (IProjectExplorerNode)node.Tag);
                    }

                }
            }
            else if (listView.Focused)
            {
                var sel = listView.SelectedItems.Cast<ListViewItem>();
                // The list view check has no parent test. Index here is the item's position in the
                // list, and 0 means it is already at the top.
                bool execCmd =
                    sel.All(c => c.Tag is IProjectExplorerNode && c.Index > 0)
                    &&
                    sel.Select(c => (IProjectExplorerNode)c.Tag).All(c => (c.NodeOptions & ENodeOptions.Move) == ENodeOptions.Move);

                if (execCmd)
                {
                    // Same ascending order as in the tree branch, so adjacent selected items shift
                    // up one place together.
                    foreach (var node in sel.OrderBy(c => c.Index))
                    {
                        int index = node.Index;
                        IProjectExplorerNode container = (IProjectExplorerNode)node.Tag;

                        --index;
                        if (container.move(index))
                            moveNode(index, (IProjectExplorerNode)node.Tag);
                    }

                }
            }
        }

        #endregion

        #endregion
    }
}
