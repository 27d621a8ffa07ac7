using System;
using System.Linq;

namespace LumosLIB.GUI.Windows.ProjectExplorer
{
    /// <summary>A node of the project explorer tree.</summary>
    public abstract class AbstractExplorerNode : AbstractExplorerItem, IProjectExplorerNode
    {
        private readonly string[] imageKeys;
        private string imageKey;
        private string id;
        private string displayName;
        private IProjectExplorerItem parent;
        private bool inTree;

        protected AbstractExplorerNode(string imageKey, params string[] imageKeys)
        {
            this.imageKey = imageKey;
            this.imageKeys = imageKeys ?? new string[0];
        }

        /// <summary>A node whose small and large image keys are worked out when they are asked for.</summary>
        protected AbstractExplorerNode(Func<string> imageKey, Func<string> largeImageKey)
            : this((string)null)
        {
            imageKeyFunc = imageKey;
            largeImageKeyFunc = largeImageKey;
        }

        private readonly Func<string> imageKeyFunc;
        private readonly Func<string> largeImageKeyFunc;

        public override string ID
        {
            get { return id ?? (id = Guid.NewGuid().ToString()); }
        }

        /// <summary>The name shown; nodes that keep their name elsewhere override both accessors.</summary>
        public override string DisplayName
        {
            get { return displayName ?? ID; }
            set { SetDisplayName(value); }
        }

        /// <summary>Raised by <see cref="showProperties"/>: the view that shows properties subscribes to it.</summary>
        public static event Action<IProjectExplorerNode> ShowPropertiesRequested;

        /// <summary>Asks the view that shows properties to show this node's properties.</summary>
        public virtual void showProperties()
        {
            var handler = ShowPropertiesRequested;
            if (handler != null)
                handler(this);
        }

        /// <summary>Renames the node (if allowed); tells the change.</summary>
        protected virtual void SetDisplayName(string name)
        {
            if (!SetNameAllowed || name == displayName)
                return;
            displayName = name;
            OnNodePropertyChanged(this, ENodeChangedProperty.DisplayName, name);
        }

        protected void SetID(string newID)
        {
            id = newID;
        }

        public override string ImageKey { get { return UsedImageKeyNative; } }

        protected virtual string UsedImageKeyNative { get { return imageKeyFunc != null ? imageKeyFunc() : imageKey; } }

        protected void SetImageKey(string key)
        {
            imageKey = key;
            OnNodePropertyChanged(this, ENodeChangedProperty.ImageKey, key);
        }

        public string[] ImageKeys { get { return imageKeys; } }
        public virtual string LargeImageKey { get { return largeImageKeyFunc != null ? largeImageKeyFunc() : imageKey; } }
        public bool UsesMultipleImages { get { return imageKeys.Length > 0; } }

        public override IProjectExplorerItem Parent { get { return parent; } }
        public IProjectExplorerNode ParentNode { get { return parent as IProjectExplorerNode; } }

        public override IProjectExplorerBranch ParentBranch
        {
            get
            {
                IProjectExplorerItem p = parent;
                while (p != null && !(p is IProjectExplorerBranch))
                    p = p.Parent;
                return p as IProjectExplorerBranch;
            }
        }

        public string FullID
        {
            get
            {
                string parentID = ParentNode != null ? ParentNode.FullID : (ParentBranch != null ? ParentBranch.ID : null);
                return parentID == null ? ID : parentID + "#" + ID;
            }
        }

        public int Index
        {
            get
            {
                var p = parent as AbstractExplorerItem;
                return p == null ? -1 : p.IndexOf(this);
            }
        }

        public override bool InTree { get { return inTree; } }

        internal void SetParent(IProjectExplorerItem newParent)
        {
            parent = newParent;
            UpdateInTree();
        }

        private void UpdateInTree()
        {
            bool now = parent != null && parent.InTree;
            if (now == inTree)
                return;
            inTree = now;
            OnInTreeChanged();
            foreach (var n in SubNodes.OfType<AbstractExplorerNode>())
                n.UpdateInTree();
        }

        /// <summary>Called when the node enters or leaves the tree (see <see cref="InTree"/>).</summary>
        protected virtual void OnInTreeChanged() { }

        public virtual string ContentFQN { get { return null; } }
        /// <summary>A node can be cut, copied (<see cref="copy"/>) and moved unless it says otherwise.</summary>
        public virtual ENodeOptions NodeOptions { get { return ENodeOptions.Cut | ENodeOptions.Copy | ENodeOptions.Move; } }
        /// <summary>A node is deleted after the user confirmed it and saw what refers to it, unless it says otherwise.</summary>
        public virtual EDeleteMode DeleteMode { get { return EDeleteMode.AllowedConfirmationDependenceCheck; } }

        /// <summary>Moves the node to another position among its siblings.</summary>
        public virtual bool move(int pos)
        {
            var p = parent as AbstractExplorerItem;
            if (p == null)
                return false;
            p.MoveSubNodeInternal(pos, this);
            return true;
        }

        public virtual void copy() { }

        /// <summary>Removes the node from its parent, unless deleting is not allowed.</summary>
        public virtual bool deleteItem()
        {
            var p = parent as AbstractExplorerItem;
            return DeleteMode != EDeleteMode.NotAllowed && p != null && p.RemoveSubNodeInternal(this);
        }
    }

    /// <summary>A folder that the user creates in a branch to order its nodes.</summary>
    public class DirectoryNode : AbstractExplorerNode
    {
        public const string IMAGE_KEY = "folder";

        public DirectoryNode(string id, string name)
            : base(IMAGE_KEY)
        {
            SetID(id);
            SetDisplayName(name);
        }

        public override bool SetNameAllowed { get { return true; } }
        public override ENodeOptions NodeOptions { get { return ENodeOptions.Cut | ENodeOptions.Move | ENodeOptions.CAN_DROP; } }
        public override EDeleteMode DeleteMode { get { return SubNodes.Count == 0 ? EDeleteMode.Delete : EDeleteMode.NotAllowed; } }
        public override EDisplayMode ShowSubNodesMode { get { return EDisplayMode.All; } }

        /// <summary>A directory lists its branch's nodes, so it has the branch's detail columns.</summary>
        protected override System.Collections.Generic.IEnumerable<string> DetailHeadlinesInternal
        {
            get { return ParentBranch == null ? base.DetailHeadlinesInternal : ParentBranch.DetailHeadlines.Skip(1); }
        }

        protected override System.Collections.Generic.IEnumerable<string> GetDetailInfoInternal(IProjectExplorerNode node)
        {
            return ParentBranch == null ? base.GetDetailInfoInternal(node) : ParentBranch.GetDetailInfo(node);
        }

        /// <summary>Nodes of the same branch may be dropped into the directory, but not the directory into itself or below itself.</summary>
        public override bool CanDrop(params IProjectExplorerNode[] nodes)
        {
            return nodes != null && nodes.Length > 0 && nodes.All(c => c != this && c.ParentBranch == ParentBranch && c.FindRecursive(ID) == null);
        }
    }
}
