/*
 * The base of a top-level project explorer branch: the branch is its own branch, has no parent and
 * sorts its nodes with directories first. Saving writes, for every node in the tree, a Sort entry
 * (ID, index, directory) and, for each directory, a Directory entry, all side by side under one
 * item. Loading recreates the directories, returns the saved positions through the sorting
 * dictionary and records each node's directory in directoryOf. AddSubNode then uses that map to
 * put a node into its directory, so loading must come before the nodes are added. DropNode removes
 * nodes from the map.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lumos.GUI.GuiActions;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Resource;

namespace LumosLIB.GUI.Windows.ProjectExplorer
{
    /// <summary>
    /// A top-level branch of the project explorer. It keeps its directories (and which node is in which directory)
    /// in its managed tree, and sorts nodes.
    /// </summary>
    public abstract class AbstractExplorerBranch : AbstractExplorerItem, IProjectExplorerBranch
    {
        /// <summary>
        /// One shared empty list that ContextMenuItems returns for branches without actions.
        /// </summary>
        private static readonly ReadOnlyCollection<ActionItemMetadata> noActions = new List<ActionItemMetadata>().AsReadOnly();
        private readonly string id;
        private readonly string displayName;
        /// <summary>Directory of a node (node ID → directory ID), read from the managed tree.</summary>
        private readonly Dictionary<string, string> directoryOf = new Dictionary<string, string>();

        protected AbstractExplorerBranch(string id, string displayName)
        {
            this.id = id;
            this.displayName = displayName;
            // Name is the default allowed sorting; SortModeOnNodeAdd keeps its default value
            // unless a subclass sets it.
            AllowedNodeSorting = ENodeSorting.Name;
        }

        public override string ID { get { return id; } }
        /// <summary>A branch keeps the name it was made with; setting it does nothing.</summary>
        public override string DisplayName { get { return displayName; } set { } }
        /// <summary>A branch is its own branch (the explorer takes its sortings and whether it takes folders from here).</summary>
        public override IProjectExplorerBranch ParentBranch { get { return this; } }
        public override IProjectExplorerItem Parent { get { return null; } }
        public override bool InTree { get { return true; } }

        public virtual ENodeSorting AllowedNodeSorting { get; protected set; }

        /// <summary>How a node added without a position is placed (Name/ALPHA: sorted by name; None: appended).</summary>
        public ENodeSorting SortModeOnNodeAdd { get; protected set; }
        public virtual bool CanAddDir { get { return true; } }
        public virtual bool CanDrop(string[] formats, out string format)
        {
            // By default no drop format is accepted, and format is set to null before false is
            // returned.
            format = null;
            return false;
        }
        public virtual void DropData(object data, string format) { }
        public virtual ReadOnlyCollection<ActionItemMetadata> ContextMenuItems { get { return noActions; } }
        public virtual bool getEditLableOnAdd(IProjectExplorerNode node) { return false; }
        public virtual void linkClicked(string link) { }

        public virtual void loadProjectFromKernel() { }
        public virtual void closeProject()
        {
            // Closing a project removes the sub nodes; the other lifecycle hooks here do nothing.
            ClearSubNodes();
        }
        public virtual void connectionEstablished() { }
        public virtual void connectionClosing() { }
        public virtual void refresh() { }

        /// <summary>Directories first, then by the sort mode (name, ID, type); descending reverses the order.</summary>
        public virtual void SortNodesInternal(ref List<IProjectExplorerNode> nodes, ENodeSorting sortMode, ESortOrder sortOrder)
        {
            Func<IProjectExplorerNode, string> key;
            // The flags are tested in this order, so a mode with both SortByID and Type sorts by
            // ID; any other mode sorts by display name.
            if ((sortMode & ENodeSorting.SortByID) != 0)
                key = c => c.ID;
            else if ((sortMode & ENodeSorting.Type) != 0)
                key = c => c.GetType().Name;
            else
                key = c => c.DisplayName;
            // Directories get key 0 and other nodes 1, so directories come first; nodes with equal
            // keys keep their input order because OrderBy is stable.
            var sorted = nodes.OrderBy(c => c is DirectoryNode ? 0 : 1).ThenBy(key, new NaturalComparer()).ToList();
            // Descending reverses only the key order; directories still come first.
            if (sortOrder == ESortOrder.Descending)
                sorted = sorted.OrderBy(c => c is DirectoryNode ? 0 : 1).ThenByDescending(key, new NaturalComparer()).ToList();
            nodes = sorted;
            OnSubNodesSorted();
        }

        private sealed class NaturalComparer : IComparer<string>
        {
            public int Compare(string a, string b)
            {
                int ia, ib;
                // Two whole-number strings compare by value, so "9" comes before "10". If either
                // string is not a number, both compare as text, and null counts as empty text.
                if (int.TryParse(a, out ia) && int.TryParse(b, out ib))
                    return ia.CompareTo(ib);
                return CompareTools.StringComparer.Compare(a ?? string.Empty, b ?? string.Empty);
            }
        }

        /// <summary>Saves the directories and which node is in which directory.</summary>
        public virtual void saveToManagedTree(ManagedTreeItem item)
        {
            // Declared as null first so that the lambda can call itself for nested directories.
            Action<AbstractExplorerItem, string> save = null;
            save = (parent, parentID) =>
            {
                // All Sort and Directory entries go onto the same item rather than being nested;
                // the Directory and Parent values keep the links instead.
                foreach (IProjectExplorerNode n in parent.SubNodes)
                {
                    var sort = item.AddChild(new ManagedTreeItem("Sort"));
                    sort.setValue("ID", n.ID);
                    sort.setValue("Index", n.Index);
                    // Top-level nodes get no Directory value, which loading reads as belonging to
                    // the branch itself.
                    if (parentID != null)
                        sort.setValue("Directory", parentID);
                    var dir = n as DirectoryNode;
                    if (dir != null)
                    {
                        var d = item.AddChild(new ManagedTreeItem("Directory"));
                        d.setValue("ID", dir.ID);
                        d.setValue("Name", dir.DisplayName);
                        if (parentID != null)
                            d.setValue("Parent", parentID);
                        save(dir, dir.ID);
                    }
                }
            };
            save(this, null);
        }

        /// <summary>Creates the saved directories and fills <paramref name="sorting"/> with the saved positions (node ID → index).</summary>
        public virtual void loadFromManagedTree(ManagedTreeItem item, Dictionary<string, int> sorting)
        {
            // Mappings left from an earlier load are dropped before the new ones are read.
            lock (directoryOf)
                directoryOf.Clear();
            foreach (ManagedTreeItem d in item.GetChildren("Directory"))
            {
                // The ID is read with getValue, while the other values fall back to defaults.
                var dir = new DirectoryNode(d.getValue<string>("ID"), d.getValueOrDefault("Name", string.Empty));
                string parent = d.getValueOrDefault<string>("Parent", null);
                // A directory without a parent, or whose AddRecursive call returns false, goes to
                // the branch top level. Saving writes each directory before its children, so
                // parents already exist when their children are read.
                if (parent == null || !AddRecursive(parent, dir))
                    AddSubNode(dir);
            }
            foreach (ManagedTreeItem s in item.GetChildren("Sort"))
            {
                string nodeID = s.getValueOrDefault<string>("ID", null);
                // A Sort entry without an ID is skipped entirely: it is neither positioned nor
                // mapped.
                if (nodeID == null)
                    continue;
                // A later entry for the same ID overwrites the earlier index; a null sorting
                // dictionary skips only the positions.
                if (sorting != null)
                    sorting[nodeID] = s.getValueOrDefault("Index", 0);
                string dirID = s.getValueOrDefault<string>("Directory", null);
                if (dirID != null)
                    lock (directoryOf)
                        directoryOf[nodeID] = dirID;
            }
        }

        /// <summary>A node added to the branch itself goes into its saved directory, if there is one.</summary>
        protected override bool AddSubNode(int index, IProjectExplorerNode node)
        {
            string dirID;
            // A null node ID is looked up as the empty string, because Dictionary keys cannot be
            // null.
            lock (directoryOf)
                directoryOf.TryGetValue(node.ID ?? string.Empty, out dirID);
            var dir = dirID == null ? null : FindRecursive(dirID) as DirectoryNode;
            // Directories are never redirected, because loading has already placed them. A mapped
            // directory that cannot be found falls back to the branch. When the node goes into its
            // directory, the index is not used.
            if (dir != null && !(node is DirectoryNode))
                return dir.AddSubNodeInternal(node);
            return base.AddSubNode(index, node);
        }

        /// <summary>Nodes dropped on the branch leave their saved directory.</summary>
        public override void DropNode(params IProjectExplorerNode[] nodes)
        {
            // The mapping is removed first, so later adds of these IDs are no longer redirected to
            // their saved directory.
            lock (directoryOf)
                foreach (IProjectExplorerNode n in nodes)
                    directoryOf.Remove(n.ID ?? string.Empty);
            base.DropNode(nodes);
        }

        public event ExplorerNodeEvent NodeAdded;
        public event ExplorerNodeEvent NodeRemoved;
        public event ExplorerNodeEvent NodeMoved;
        public event ExplorerItemEvent NodesCleared;

        /// <summary>
        /// Internal helpers that raise the branch events; they do nothing when no handler is
        /// attached.
        /// </summary>
        internal void RaiseNodeAdded(IProjectExplorerItem parent, IProjectExplorerNode node) { NodeAdded?.Invoke(parent, node); }
        internal void RaiseNodeRemoved(IProjectExplorerItem parent, IProjectExplorerNode node) { NodeRemoved?.Invoke(parent, node); }
        internal void RaiseNodeMoved(IProjectExplorerItem parent, IProjectExplorerNode node) { NodeMoved?.Invoke(parent, node); }
        internal void RaiseNodesCleared(IProjectExplorerItem parent) { NodesCleared?.Invoke(parent); }
    }
}
