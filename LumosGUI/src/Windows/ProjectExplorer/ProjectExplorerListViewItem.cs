/*
 * A list view item that mirrors one project-explorer node. Its text is the node's display name,
 * and its sub-items are detail strings that the node's parent supplies. The constructor subscribes
 * to the node's property-change event. The handler applies display-name, picture and sub-item
 * changes, re-posting itself to the UI thread when needed. After the item has been in a list view
 * and is then removed, the next event unsubscribes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;

namespace Lumos.GUI.Windows.ProjectExplorer
{
    public class ProjectExplorerListViewItem : ListViewItem
    {
        private readonly IProjectExplorerNode item;
        /// <summary>
        /// Separates "not yet added to a list view" from "removed from one", so an item that has
        /// never been shown keeps its subscription.
        /// </summary>
        private bool _wasInListView = false;

        public ProjectExplorerListViewItem(IProjectExplorerNode item)
            : base(item.DisplayName)
        {
            this.item = item;
            this.item.NodePropertyChanged += new ExplorerNodePropertyChangedEvent(item_NodePropertyChanged);
            AddOrUpdateSubItems();
        }

        private void item_NodePropertyChanged(IProjectExplorerNode node, ENodeChangedProperty changedProperty, object value)
        {
            if (ListView == null)
            {
                if (_wasInListView)
                    this.item.NodePropertyChanged -= new ExplorerNodePropertyChangedEvent(item_NodePropertyChanged);
            }
            else
            {
                _wasInListView = true;
                // Events raised for any other node are ignored.
                if (!LumosTools.EqualsReferential(this.item, node))
                    return;

                // BeginInvoke re-enters this same handler on the UI thread. There InvokeRequired
                // is false, so the switch runs.
                if (ListView.InvokeRequired)
                    ListView.BeginInvoke(new Action<IProjectExplorerNode, ENodeChangedProperty, object>(item_NodePropertyChanged), node, changedProperty, value);
                else
                    switch (changedProperty)
                    {
                        case ENodeChangedProperty.DisplayName:
                            this.Text = (string)value;
                            break;

                        case ENodeChangedProperty.Picture:
                            // IndexOfKey returns -1 when the key is absent, which leaves the item
                            // with no image.
                            this.ImageIndex = this.ImageList.Images.IndexOfKey((string)value);
                            break;

                        case ENodeChangedProperty.SubItems:
                            AddOrUpdateSubItems();
                            break;
                    }
            }
        }

        private void AddOrUpdateSubItems()
        {
            // The details come from the parent node if there is one, otherwise from the branch.
            IProjectExplorerItem parent = (IProjectExplorerItem)this.item.ParentNode ?? this.item.ParentBranch;
            List<string> list = parent.GetDetailInfo(this.item).ToList();
            // Sub-item 0 holds the item's own text, so detail i lives at sub-item i + 1. For
            // example, 5 sub-items and 2 details give 5 - 2 - 1 = 2 extra, and the loop removes
            // indices 4 and 3.
            int extraItems = this.SubItems.Count - list.Count - 1;
            if (extraItems > 0)
            {
                for (int n = this.SubItems.Count - 1;
                     !(n <= list.Count);
                     n--
                     )
                {
                    this.SubItems.RemoveAt(n);
                }
            }
            // Existing sub-items are overwritten in place, and missing ones are appended.
            for (int i = 0;
                 i < list.Count;
                 i++
                 )
            {
                if (!(i + 1 < this.SubItems.Count))
                    this.SubItems.Add(new ListViewSubItem(this, list[i]));
                else
                    this.SubItems[i + 1].Text = list[i];
            }
        }
    }
}
