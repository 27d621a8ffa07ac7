/*
 * A tree node that mirrors a project-explorer item. It listens to the item's property-change event
 * and updates its text and icon on the UI thread. The first event that arrives while the node is
 * not in a tree view unsubscribes it. A picture change looks up an image key in the tree's image
 * list. When this node is the only selection, the tree's selection wrapper gets the same icon.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using Lumos.GUI.GuiActions;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using RenviTix;

namespace Lumos.GUI.Windows.ProjectExplorer
{
    public class ProjectExplorerTreeNode : TreeNode
    {
        private static readonly ILumosLog log = LumosLogger.getInstance<ProjectExplorerTreeNode>();

        private readonly IProjectExplorerItem item;

        public ProjectExplorerTreeNode(IProjectExplorerItem item)
            : base(item.DisplayName)
        {
            this.item = item;
            this.item.NodePropertyChanged += new ExplorerNodePropertyChangedEvent(item_NodePropertyChanged);
        }
        
        private void item_NodePropertyChanged(IProjectExplorerNode node, ENodeChangedProperty changedProperty, object value)
        {
            if (TreeView == null)
                this.item.NodePropertyChanged -= new ExplorerNodePropertyChangedEvent(item_NodePropertyChanged);
            else
            {
                // Events are matched against Tag, not against the item field, so a change is
                // applied only when Tag refers to the same node object.
                if (!LumosTools.EqualsReferential(Tag, node))
                    return;

                // BeginInvoke needs a window handle. Before the handle exists, the change is
                // applied directly on the calling thread.
                if (TreeView.IsHandleCreated && TreeView.InvokeRequired)
                    TreeView.BeginInvoke(new Action<IProjectExplorerNode, ENodeChangedProperty, object>(item_NodePropertyChanged), node, changedProperty, value);
                else
                    switch (changedProperty)
                    {
                        case ENodeChangedProperty.DisplayName:
                            Text = (string)value;
                            break;

                        case ENodeChangedProperty.Picture:
                            // The key must equal the value, optionally followed by an underscore
                            // and digits. For example, "timecode" matches "timecode" and
                            // "timecode_16" but not "timecode_add_16". The first matching key in
                            // list order wins.
                            Regex r = new Regex("^" + (string)value + "(_\\d+)?$");
                            int imageIndex = LumosTools.IndexOf(
                                TreeView.ImageList.Images.Keys.Cast<string>(),
                                c => r.IsMatch(c)
                            );
                            // When no key matches, the icon stays as it was and only a debug
                            // message is logged.
                            if (imageIndex == -1)
                            {
                                log.Debug("Image for ProjectExplorer not Found: {0}", value);
                                break;
                            }
                            
                            this.ImageIndex = this.SelectedImageIndex = imageIndex;
                            // The MWTreeView keeps wrapper entries for its selected nodes. When
                            // this node is the sole selection, its wrapper gets the same image
                            // index as well.
                            MWTreeView tree = (MWTreeView)this.TreeView;
                            if (Equals(tree.SelNode, this)
                             && tree.SelNodes.Count == 1)
                            {
                                var col = tree.SelNodes.Values;
                                MWTreeNodeWrapper selected = col.Cast<MWTreeNodeWrapper>().FirstOrDefault();
                                if (selected != null)
                                    selected.ImageIndex = selected.SelectedImageIndex = imageIndex;
                            }
                            break;
                    }
            }
        }
    }
}
