/*
 * Declares the contracts of the project explorer tree. Items have sub nodes, menus, drop checks
 * and detail columns. Nodes add IDs, images and options, and can be moved, copied and deleted.
 * Branches add sorting, loading and saving of the project, and the events for added, removed,
 * moved and cleared sub nodes. There are also settings variants of nodes and branches.
 * AbstractExplorerItem and AbstractExplorerNode implement the item and node parts.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lumos.GUI.GuiActions;
using LumosLIB.GUI.Facade;
using org.symefen.lumos.Kernel.Resource;

namespace LumosLIB.GUI.Windows.ProjectExplorer
{
    /// <summary>
    /// value is the new value: AbstractExplorerNode passes the new name for DisplayName and the new
    /// key for ImageKey.
    /// </summary>
    public delegate void ExplorerNodePropertyChangedEvent(IProjectExplorerNode node, ENodeChangedProperty changedProperty, object value);

    /// <summary>
    /// parent is the item whose sub nodes changed, which may be a node below the branch that raises
    /// the event.
    /// </summary>
    public delegate void ExplorerNodeEvent(IProjectExplorerItem parent, IProjectExplorerNode node);

    public delegate void ExplorerItemEvent(IProjectExplorerItem item);

    /// <summary>A branch or node of the project explorer tree.</summary>
    public interface IProjectExplorerItem
    {
        string ID { get; }
        string DisplayName { get; }
        string ImageKey { get; }
        string ExpandedImageKey { get; }
        IEnumerable<TextBlock> Description { get; }
        /// <summary>
        /// AbstractExplorerItem returns a copy taken under its lock, so changing the returned list
        /// does not change the tree.
        /// </summary>
        IList<IProjectExplorerNode> SubNodes { get; }
        IEnumerable<IProjectExplorerNode> FilteredSubNodes();
        EDisplayMode ShowSubNodesMode { get; }
        bool ShowSubNode(IProjectExplorerNode node);
        EPropertiesMode PropertiesMode { get; }
        IConfigurable PropertiesElement { get; }
        IProjectExplorerBranch ParentBranch { get; }
        IProjectExplorerItem Parent { get; }
        bool InTree { get; }
        bool SetNameAllowed { get; }
        bool CanDrop(params IProjectExplorerNode[] nodes);
        void DropNode(params IProjectExplorerNode[] nodes);
        void nodeDoubleClick();
        /// <summary>
        /// The first headline is the translated Name column and GetDetailInfo gives the remaining
        /// columns for a node, which is why DirectoryNode skips the first one when it reuses its
        /// branch's headlines.
        /// </summary>
        IEnumerable<string> DetailHeadlines { get; }
        IEnumerable<string> GetDetailInfo(IProjectExplorerNode node);
        /// <returns>the ID of the new directory, or null</returns>
        string AddDirectory();
        IProjectExplorerNode FindRecursive(string id);
        /// <summary>Moves a sub node to another position.</summary>
        void MoveSubNode(int index, IProjectExplorerNode node);
        /// <summary>Removes the node with the ID from wherever it is below this item.</summary>
        bool RemoveRecursive(string id);
        ReadOnlyCollection<ActionItemMetadata> MenuItems { get; }
        void MenuItemClicked(object sender, ActionItemMetadata item, EMouseButtons buttons, bool down);
        /// <summary>
        /// AbstractExplorerItem calls a handler directly when the change is raised on the thread it
        /// subscribed from, or when that thread had no synchronization context. Otherwise it posts
        /// the call to that context.
        /// </summary>
        event ExplorerNodePropertyChangedEvent NodePropertyChanged;
    }

    public interface IProjectExplorerNode : IProjectExplorerItem
    {
        /// <summary>IDs of the branch and all parent nodes and this node, joined by '#'.</summary>
        string FullID { get; }
        /// <summary>
        /// AbstractExplorerNode ignores a set unless SetNameAllowed is true and the name differs
        /// from the current one.
        /// </summary>
        new string DisplayName { get; set; }
        ENodeOptions NodeOptions { get; }
        EDeleteMode DeleteMode { get; }
        /// <summary>Position among the sub nodes of the parent.</summary>
        int Index { get; }
        IProjectExplorerNode ParentNode { get; }
        string ContentFQN { get; }
        string[] ImageKeys { get; }
        /// <summary>Image for large icon views; null to use none.</summary>
        string LargeImageKey { get; }
        bool UsesMultipleImages { get; }
        bool move(int pos);
        void copy();
        bool deleteItem();
    }

    public interface IProjectExplorerBranch : IProjectExplorerItem
    {
        ENodeSorting AllowedNodeSorting { get; }
        bool CanAddDir { get; }
        bool CanDrop(string[] formats, out string format);
        void DropData(object data, string format);
        ReadOnlyCollection<ActionItemMetadata> ContextMenuItems { get; }
        bool getEditLableOnAdd(IProjectExplorerNode node);
        void SortNodesInternal(ref List<IProjectExplorerNode> nodes, ENodeSorting sortMode, ESortOrder sortOrder);
        void loadProjectFromKernel();
        void closeProject();
        void connectionEstablished();
        void connectionClosing();
        void refresh();
        void linkClicked(string link);
        void saveToManagedTree(ManagedTreeItem item);
        void loadFromManagedTree(ManagedTreeItem item, Dictionary<string, int> sorting);
        /// <summary>
        /// Raised by AbstractExplorerItem after the sub node list changed and, for added and
        /// removed nodes, after the node's parent was updated.
        /// </summary>
        event ExplorerNodeEvent NodeAdded;
        event ExplorerNodeEvent NodeRemoved;
        event ExplorerNodeEvent NodeMoved;
        event ExplorerItemEvent NodesCleared;
    }

    public interface IProjectExplorerSettingsNode : IProjectExplorerNode
    {
        EDisplayCategory DisplayWhere { get; }
        bool ContainsGUISettings { get; }
        void showProperties(org.symefen.lumos.Kernel.Settings.ESettingsType type);
        IConfigurable GetPropertiesElement(org.symefen.lumos.Kernel.Settings.ESettingsType type);
    }

    public interface IProjectExplorerSettingsBranch : IProjectExplorerBranch
    {
        ReadOnlyCollection<IProjectExplorerSettingsNode> GetSubNodes(EDisplayCategory category);
    }
}
