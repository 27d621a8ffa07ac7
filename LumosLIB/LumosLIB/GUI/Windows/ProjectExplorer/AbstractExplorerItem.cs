using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using Lumos.GUI.GuiActions;
using LumosLIB.GUI.Facade;
using LumosLIB.Tools.I18n;

namespace LumosLIB.GUI.Windows.ProjectExplorer
{
    /// <summary>
    /// Common part of branches and nodes: the sub nodes and the tree operations on them. Adding, removing and
    /// moving a node is told to the branch (NodeAdded, NodeRemoved, NodeMoved, NodesCleared).
    /// </summary>
    public abstract class AbstractExplorerItem : IProjectExplorerItem
    {
        private readonly List<IProjectExplorerNode> subNodes = new List<IProjectExplorerNode>();
        private static readonly ReadOnlyCollection<ActionItemMetadata> noActions = new List<ActionItemMetadata>().AsReadOnly();

        public abstract string ID { get; }
        public abstract string DisplayName { get; set; }
        public abstract IProjectExplorerBranch ParentBranch { get; }
        public abstract IProjectExplorerItem Parent { get; }
        public abstract bool InTree { get; }

        public virtual string ImageKey { get { return null; } }
        public virtual string ExpandedImageKey { get { return null; } }
        public virtual IEnumerable<TextBlock> Description { get { return Enumerable.Empty<TextBlock>(); } }

        public virtual IList<IProjectExplorerNode> SubNodes
        {
            get { lock (subNodes) return subNodes.ToList(); }
        }

        public virtual IEnumerable<IProjectExplorerNode> FilteredSubNodes()
        {
            return SubNodes.Where(ShowSubNode).ToList();
        }

        public virtual EDisplayMode ShowSubNodesMode { get { return EDisplayMode.ALWAYS; } }
        public virtual bool ShowSubNode(IProjectExplorerNode node) { return true; }
        public virtual EPropertiesMode PropertiesMode { get { return EPropertiesMode.None; } }
        public virtual IConfigurable PropertiesElement { get { return null; } }
        public virtual bool SetNameAllowed { get { return false; } }
        public virtual bool CanDrop(params IProjectExplorerNode[] nodes) { return false; }

        /// <summary>True if there are nodes, all of type <typeparamref name="TNode"/>, all from the same branch as this item.</summary>
        protected bool CanDrop<TNode>(IProjectExplorerNode[] nodes) where TNode : IProjectExplorerNode
        {
            return CanDrop(new[] { typeof(TNode) }, nodes);
        }

        /// <summary>
        /// True if there are nodes, each of one of <paramref name="types"/>; a branch takes only nodes of its own, a node
        /// takes them from any branch (devices dropped on a power source).
        /// </summary>
        protected bool CanDrop(Type[] types, params IProjectExplorerNode[] nodes)
        {
            IProjectExplorerBranch branch = ParentBranch ?? this as IProjectExplorerBranch;
            return nodes != null && nodes.Length > 0
                   && nodes.All(n => n != null && n != this && types.Any(t => t.IsInstanceOfType(n)) && (this is IProjectExplorerNode || n.ParentBranch == branch));
        }
        /// <summary>Moves the nodes from where they are into this item.</summary>
        public virtual void DropNode(params IProjectExplorerNode[] nodes)
        {
            foreach (var n in nodes.Where(c => c.Parent != this).OfType<AbstractExplorerNode>())
            {
                var oldParent = n.Parent as AbstractExplorerItem;
                if (oldParent != null && oldParent.RemoveSubNodeInternal(n))
                    AddSubNode(n);
            }
        }
        public virtual void nodeDoubleClick() { }

        /// <summary>The list's columns: the name (the item's text), then the item's detail columns.</summary>
        public IEnumerable<string> DetailHeadlines { get { return new[] { T._("Name") }.Concat(DetailHeadlinesInternal ?? Enumerable.Empty<string>()); } }
        protected virtual IEnumerable<string> DetailHeadlinesInternal { get { return Enumerable.Empty<string>(); } }
        public IEnumerable<string> GetDetailInfo(IProjectExplorerNode node) { return GetDetailInfoInternal(node); }
        protected virtual IEnumerable<string> GetDetailInfoInternal(IProjectExplorerNode node) { return Enumerable.Empty<string>(); }

        public virtual ReadOnlyCollection<ActionItemMetadata> MenuItems { get { return noActions; } }
        public virtual void MenuItemClicked(object sender, ActionItemMetadata item, EMouseButtons buttons, bool down) { }

        private readonly List<KeyValuePair<ExplorerNodePropertyChangedEvent, SynchronizationContext>> propertyChangedHandlers = new List<KeyValuePair<ExplorerNodePropertyChangedEvent, SynchronizationContext>>();

        /// <summary>
        /// A change reaches each handler on the thread it subscribed from (a tree node or list item: the GUI's thread), after
        /// the work that thread is doing: changes told by the kernel's messages come on another thread, and a tree node that
        /// is being added to its tree would hear them before it is in the tree.
        /// </summary>
        public event ExplorerNodePropertyChangedEvent NodePropertyChanged
        {
            add { lock (propertyChangedHandlers) propertyChangedHandlers.Add(new KeyValuePair<ExplorerNodePropertyChangedEvent, SynchronizationContext>(value, SynchronizationContext.Current)); }
            remove
            {
                lock (propertyChangedHandlers)
                {
                    int i = propertyChangedHandlers.FindLastIndex(h => h.Key == value);
                    if (i >= 0) propertyChangedHandlers.RemoveAt(i);
                }
            }
        }

        protected void OnNodePropertyChanged(IProjectExplorerNode node, ENodeChangedProperty changedProperty, object value = null)
        {
            KeyValuePair<ExplorerNodePropertyChangedEvent, SynchronizationContext>[] handlers;
            lock (propertyChangedHandlers)
                handlers = propertyChangedHandlers.ToArray();
            foreach (var h in handlers)
            {
                if (h.Value == null || h.Value == SynchronizationContext.Current)
                    h.Key(node, changedProperty, value);
                else
                    h.Value.Post(_ => h.Key(node, changedProperty, value), null);
            }
        }

        /// <summary>Adds a directory (if the branch allows directories) below this item.</summary>
        public virtual string AddDirectory()
        {
            IProjectExplorerBranch branch = ParentBranch ?? this as IProjectExplorerBranch;
            if (branch == null || !branch.CanAddDir)
                return null;
            var dir = new DirectoryNode(Guid.NewGuid().ToString(), T._("New Folder"));
            return AddSubNode(dir) ? dir.ID : null;
        }

        private AbstractExplorerBranch Branch
        {
            get { return (ParentBranch ?? this as IProjectExplorerBranch) as AbstractExplorerBranch; }
        }

        protected bool AddSubNode(IProjectExplorerNode node)
        {
            return AddSubNode(-1, node);
        }

        /// <param name="index">position among the sub nodes; -1 (or past the end) to append</param>
        /// <returns>false if a node with that ID is already a sub node</returns>
        protected virtual bool AddSubNode(int index, IProjectExplorerNode node)
        {
            if (node == null) throw new ArgumentNullException("node");
            ENodeSorting sortOnAdd = Branch != null ? Branch.SortModeOnNodeAdd : ENodeSorting.None;
            lock (subNodes)
            {
                if (subNodes.Contains(node) || subNodes.Any(c => c.ID == node.ID))
                    return false;
                if (index < 0 && (sortOnAdd & (ENodeSorting.Name | ENodeSorting.ALPHA)) != 0)
                {
                    // Directories first, then by name.
                    bool isDir = node is DirectoryNode;
                    index = subNodes.FindIndex(c => (isDir && !(c is DirectoryNode))
                        || ((c is DirectoryNode) == isDir && LumosLIB.Tools.CompareTools.StringComparer.Compare(c.DisplayName ?? string.Empty, node.DisplayName ?? string.Empty) > 0));
                }
                if (index < 0 || index > subNodes.Count)
                    subNodes.Add(node);
                else
                    subNodes.Insert(index, node);
            }
            var n = node as AbstractExplorerNode;
            if (n != null)
                n.SetParent(this);
            Branch?.RaiseNodeAdded(this, node);
            return true;
        }

        /// <param name="removeFromTree">true to detach the node (it leaves the tree)</param>
        protected bool RemoveSubNode(IProjectExplorerNode node, bool removeFromTree = true)
        {
            bool removed;
            lock (subNodes)
                removed = subNodes.Remove(node);
            if (!removed)
                return false;
            var n = node as AbstractExplorerNode;
            if (n != null && removeFromTree)
                n.SetParent(null);
            Branch?.RaiseNodeRemoved(this, node);
            return true;
        }

        public void MoveSubNode(int index, IProjectExplorerNode node)
        {
            lock (subNodes)
            {
                if (!subNodes.Remove(node))
                    return;
                if (index < 0 || index > subNodes.Count)
                    subNodes.Add(node);
                else
                    subNodes.Insert(index, node);
            }
            Branch?.RaiseNodeMoved(this, node);
        }

        protected void ClearSubNodes()
        {
            List<IProjectExplorerNode> old;
            lock (subNodes)
            {
                old = subNodes.ToList();
                subNodes.Clear();
            }
            foreach (var n in old.OfType<AbstractExplorerNode>())
                n.SetParent(null);
            Branch?.RaiseNodesCleared(this);
        }

        internal int IndexOf(IProjectExplorerNode node)
        {
            lock (subNodes)
                return subNodes.IndexOf(node);
        }

        internal void MoveSubNodeInternal(int index, IProjectExplorerNode node)
        {
            MoveSubNode(index, node);
        }

        internal bool RemoveSubNodeInternal(IProjectExplorerNode node)
        {
            return RemoveSubNode(node, true);
        }

        internal bool AddSubNodeInternal(IProjectExplorerNode node)
        {
            return AddSubNode(node);
        }

        /// <summary>The node with the ID among all sub nodes (depth first), or null.</summary>
        public IProjectExplorerNode FindRecursive(string id)
        {
            foreach (IProjectExplorerNode n in SubNodes)
            {
                if (n.ID == id)
                    return n;
                IProjectExplorerNode found = n.FindRecursive(id);
                if (found != null)
                    return found;
            }
            return null;
        }

        protected IProjectExplorerNode FindNode(string id)
        {
            return FindRecursive(id);
        }

        /// <summary>Removes the node with the ID from wherever it is below this item.</summary>
        public bool RemoveRecursive(string id)
        {
            IProjectExplorerNode node = FindRecursive(id);
            if (node == null)
                return false;
            var parent = node.Parent as AbstractExplorerItem;
            return parent != null && parent.RemoveSubNode(node, true);
        }

        /// <summary>Adds the node below the item with the ID <paramref name="parentID"/> (this item or one below it).</summary>
        public bool AddRecursive(string parentID, IProjectExplorerNode node)
        {
            AbstractExplorerItem parent = parentID == ID ? this : FindRecursive(parentID) as AbstractExplorerItem;
            return parent != null && parent.AddSubNode(node);
        }

        /// <summary>Called after the sub nodes were sorted.</summary>
        protected virtual void OnSubNodesSorted() { }

        public override string ToString()
        {
            return DisplayName ?? ID;
        }
    }
}
