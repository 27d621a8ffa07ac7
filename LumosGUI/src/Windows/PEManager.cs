/*
 * A singleton registry of project explorer branches that relays each branch's node events through
 * its own events, so views subscribe once instead of once per branch. Connection and project
 * lifecycle calls are fanned out through ForEachBranch, so one failing branch doesn't stop the
 * rest. On save, each branch writes into its own "Branch" child, tagged with its ID, of the
 * ProjectExplorer.xml resource. On load, each branch gets back the child with its ID before it
 * loads its data from the kernel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lumos.GUI.Actions;
using Lumos.GUI.Connection;
using Lumos.GUI.Project;
using Lumos.GUI.Resource;
using Lumos.GUI.Run;
using Lumos.GUI.Windows.Electricity.PE;
using Lumos.GUI.Windows.ItemList.PE;
using Lumos.GUI.Windows.ProjectExplorer.TreeBranches;
using LumosLIB.GUI.Windows.ProjectExplorer;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;

namespace Lumos.GUI.Windows
{
    /// <summary>
    /// Holds the branches of the project explorer and passes their node events on to the views.
    /// Creates the project's own branches itself; other managers register theirs. Tells every
    /// branch about the connection and the project.
    /// </summary>
    public sealed class PEManager : AbstractManagerAndService, IGuiProjectManager
    {
        /// <summary>
        /// Created eagerly when the type is first used; the private constructor leaves getInstance
        /// as the only way in.
        /// </summary>
        private static readonly PEManager instance = new PEManager();
        /// <summary>The branches' directories (and which node is in which), one child per branch.</summary>
        private static readonly LumosResourceMetadata PE_META = new LumosResourceMetadata("ProjectExplorer.xml", ELumosResourceType.ProjectData);

        /// <summary>
        /// Guarded by locking on the list itself; readers get snapshot copies through
        /// ExplorerBranches.
        /// </summary>
        private readonly List<IProjectExplorerBranch> _branches = new List<IProjectExplorerBranch>();

        public static PEManager getInstance()
        {
            return instance;
        }

        private PEManager()
        {
        }

        public event Action<IProjectExplorerBranch> BranchAdded;
        public event Action<IProjectExplorerBranch> BranchRemoved;
        public event ExplorerNodeEvent NodeAdded;
        public event ExplorerNodeEvent NodeRemoved;
        public event ExplorerNodeEvent NodeMoved;
        public event ExplorerItemEvent NodesCleared;
        public event ExplorerNodePropertyChangedEvent NodePropertyChanged;

        public ReadOnlyCollection<IProjectExplorerBranch> ExplorerBranches
        {
            get
            {
                // Copies under the lock so callers can enumerate while another thread registers a
                // branch.
                lock (_branches)
                    return _branches.ToList().AsReadOnly();
            }
        }

        public void registerProjectExplorerBranch(IProjectExplorerBranch branch)
        {
            lock (_branches)
            {
                // IDs must be unique because GetBranchByID and loadProject match branches by ID;
                // two equal IDs would both be given the first saved child on load.
                if (_branches.Any(c => c.ID == branch.ID))
                    throw new AlreadyRegisteredException("A project explorer branch with this ID is already registered: " + branch.ID);
                _branches.Add(branch);
            }
            // Events are wired after the lock is released, so the branch is already in
            // ExplorerBranches a moment before its node events are relayed.
            branch.NodeAdded += OnNodeAdded;
            branch.NodeRemoved += OnNodeRemoved;
            branch.NodeMoved += OnNodeMoved;
            branch.NodesCleared += OnNodesCleared;
            branch.NodePropertyChanged += OnNodePropertyChanged;
            BranchAdded?.Invoke(branch);
        }

        public IProjectExplorerBranch GetBranchByID(string id)
        {
            lock (_branches)
                return _branches.FirstOrDefault(c => c.ID == id);
        }

        /// <summary>
        /// Looks for the node in every branch.
        /// </summary>
        public IProjectExplorerNode GetNodeByID(string id)
        {
            // Branches are searched in registration order and the first non-null match wins; null
            // when no branch has the node.
            return ExplorerBranches.Select(b => b.FindRecursive(id)).FirstOrDefault(n => n != null);
        }

        /// <summary>
        /// These relays pass the branch's arguments on unchanged; the branch that raised the event
        /// is not passed on.
        /// </summary>
        private void OnNodeAdded(IProjectExplorerItem parent, IProjectExplorerNode node)
        {
            NodeAdded?.Invoke(parent, node);
        }

        private void OnNodeRemoved(IProjectExplorerItem parent, IProjectExplorerNode node)
        {
            NodeRemoved?.Invoke(parent, node);
        }

        private void OnNodeMoved(IProjectExplorerItem parent, IProjectExplorerNode node)
        {
            NodeMoved?.Invoke(parent, node);
        }

        private void OnNodesCleared(IProjectExplorerItem item)
        {
            NodesCleared?.Invoke(item);
        }

        private void OnNodePropertyChanged(IProjectExplorerNode node, ENodeChangedProperty changedProperty, object value)
        {
            NodePropertyChanged?.Invoke(node, changedProperty, value);
        }

        /// <summary>
        /// Each branch on its own: one that fails is logged, the others go on.
        /// </summary>
        private void ForEachBranch(Action<IProjectExplorerBranch> action)
        {
            foreach (IProjectExplorerBranch branch in ExplorerBranches)
            {
                try
                {
                    // A failure is logged with its exception and the loop goes on, so for example
                    // a branch that fails to load leaves the others loaded.
                    action(branch);
                }
                catch (Exception e)
                {
                    log.Error("Project explorer branch {0} failed: {1}", e, branch.ID, e.Message);
                }
            }
        }

        #region IManager

        void IManager.initialize()
        {
            // Registration order sets the order of ExplorerBranches, and so of node lookup, saving
            // and lifecycle calls.
            registerProjectExplorerBranch(new DeviceBranch());
            registerProjectExplorerBranch(new DeviceGroupBranch());
            registerProjectExplorerBranch(new PresetBranch());
            registerProjectExplorerBranch(new SceneListBranch());
            registerProjectExplorerBranch(new SceneListGroupBranch());
            registerProjectExplorerBranch(new ExecutorBranch());
            registerProjectExplorerBranch(new ExecutorPageBranch());
            registerProjectExplorerBranch(new TimecodeBranch());
            registerProjectExplorerBranch(new ItemListBranch());
            registerProjectExplorerBranch(new ElectricityBranch());
            registerProjectExplorerBranch(new FileBranch());
            // Runs after all built-in branches are registered.
            initializeManager();
        }

        void IManager.shutdown()
        {
            shutdownManager();
        }

        ReadOnlyCollection<Type> IManager.ManagerDependencies
        {
            // A new list is built on each read.
            get { return new List<Type> { typeof(ConnectionManager), typeof(GuiActionManager), typeof(ResourceManager) }.AsReadOnly(); }
        }

        bool IManager.IsInitialized
        {
            get { return base.IsInitialized; }
        }

        #endregion

        #region IGuiProjectManager

        void IGuiProjectManager.connectionEstablished(LumosGUIIOContext context)
        {
            ForEachBranch(b => b.connectionEstablished());
            // If a project is already loaded when the connection comes up, the branches load it at
            // once through the same path as loadProject.
            if (ProjectManager.getInstance().IsProjectLoaded)
                ((IGuiProjectManager)this).loadProject(context);
        }

        void IGuiProjectManager.connectionClosing(LumosGUIIOContext context)
        {
            ForEachBranch(b => b.connectionClosing());
        }

        bool IGuiProjectManager.Dirty
        {
            // Always false: the explorer layout never counts as an unsaved change; it is written
            // whenever saveProject runs.
            get { return false; }
        }

        void IGuiProjectManager.loadProject(LumosGUIIOContext context)
        {
            // The directories come first, so the branches' nodes land in their saved directories.
            ManagedTreeItem meta = ResourceManager.getInstance().existsResource(EResourceType.ProjectData, PE_META)
                ? ResourceManager.getInstance().loadResource(EResourceAccess.Read, EResourceType.ProjectData, PE_META).ManagedData : new ManagedTreeItem();
            ForEachBranch(b =>
            {
                // A branch with no saved child, for example one not present when the project was
                // saved, gets a new empty item instead of null.
                b.loadFromManagedTree(meta.GetChildren("Branch").FirstOrDefault(c => c.getValueOrDefault<string>("ID", null) == b.ID) ?? new ManagedTreeItem(), null);
                b.loadProjectFromKernel();
            });
        }

        void IGuiProjectManager.closeProject(LumosGUIIOContext context)
        {
            ForEachBranch(b => b.closeProject());
        }

        void IGuiProjectManager.saveProject(LumosGUIIOContext context)
        {
            ManagedTreeItem meta = new ManagedTreeItem("ProjectExplorer");
            ForEachBranch(b =>
            {
                // The child is added and its ID set before the branch writes, so a branch that
                // throws still leaves a "Branch" child holding only its ID.
                ManagedTreeItem branch = meta.AddChild(new ManagedTreeItem("Branch"));
                branch.setValue("ID", b.ID);
                b.saveToManagedTree(branch);
            });
            // Saved under PE_META.Name, the name loadProject checks and reads.
            ResourceManager.getInstance().saveResource(EResourceType.ProjectData, new LumosResource(PE_META.Name, meta));
        }

        #endregion
    }
}
