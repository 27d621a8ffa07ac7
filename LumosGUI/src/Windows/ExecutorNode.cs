/*
 * Shows an executor in the project explorer tree. Its name, ID and properties come from the
 * wrapped executor facade, and delete, move and drop actions are sent as Kernel commands over the
 * GUI session. The constructor rebuilds the node's children, and so does every change to the
 * executor's scene list ID. After a rebuild the node holds at most one SceneListNode, and its icon
 * is green when a child was added and grey when none was. Facade event handlers are attached only
 * while the node is in the tree.
 */
using System;
using System.Linq;
using org.symefen.lumos.Kernel.Executor;
using Lumos.GUI.Facade;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using LumosLIB.GUI.Windows.ProjectExplorer;
using org.symefen.lumos.Kernel.Command;
using LumosLIB.Tools;
using LumosLIB.GUI;
using LumosLIB.GUI.Facade;
using Lumos.GUI.Facade.Executor;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.Windows.ProjectExplorer.TreeBranches;

namespace Lumos.GUI.Windows
{
    class ExecutorNode : AbstractExplorerNode
    {
        private readonly IExecutorFacade _executor;
        /// <summary>
        /// Optional ID of a second parent. When it is set, ID becomes the composite form built by
        /// CreateID, so the same executor gets a distinct node ID under each such parent.
        /// </summary>
        private readonly string _otherParentId;

        public ExecutorNode(IExecutorFacade executor) : this(executor, null) { }

        public ExecutorNode(IExecutorFacade executor, string opId) : base("cube_grey", "cube_green") {
            _executor = executor;
            _otherParentId = opId;
            var x = DisplayName;
            x = ID;
            refreshSceneList();
        }

        public override string ID {
            // Example: executor "E" with other parent "P" gives "P#E", and without an other parent
            // the ID is just "E".
            get { return _otherParentId != null ? CreateID(ExecutorID, _otherParentId) : ExecutorID; }
        }

        public string ExecutorID { get { return _executor.ID; } }

        public override string ContentFQN {
            get { return _executor.FQN; }
        }

        public override ENodeOptions NodeOptions {
            get { return ENodeOptions.AllowPreview; }
        }

        public override EPropertiesMode PropertiesMode {
            get { return EPropertiesMode.Self; }
        }

        public override IConfigurable PropertiesElement {
            get { return _executor; }
        }

        /// <summary>
        /// Starts grey to match the first image key given to the base constructor. Only SetImageKey
        /// changes it, and that also raises an ImageKey property change.
        /// </summary>
        private string _usedImageKey = "cube_grey";
        protected override string UsedImageKeyNative
        {
            get
            {
                return _usedImageKey;
            }
        }

        private void SetImageKey(string imageKey)
        {
            _usedImageKey = imageKey;
            OnNodePropertyChanged(this, ENodeChangedProperty.ImageKey, imageKey);
        }

        public override bool SetNameAllowed
        {
            get
            {
                return true;
            }
        }

        public override string DisplayName
        {
            get
            {
                return _executor.Name;
            }
            set
            {
                // The new name is not stored locally. It is written through the facade's
                // setParameter, and the getter keeps reading _executor.Name.
                if (SetNameAllowed)
                    _executor.setParameter(_executor.WithName("Name", false), value);
            }
        }

        public override EDeleteMode DeleteMode {
            get { 
                //hard deletion when node is below an executor branch
                if (ParentBranch is ExecutorBranch)
                    return EDeleteMode.Delete;

                //node is below executorpage -> delete from executor page
                if (ParentNode is ExecutorPageNode && ParentBranch is ExecutorPageBranch)
                    return EDeleteMode.RemoveFromParent;
                
                return EDeleteMode.None;
            }
        }

        /// <summary>
        /// The Kernel command depends on where the node sits. Under an ExecutorBranch the executor
        /// itself is deleted. Under an executor page only this executor's ID is removed from that
        /// page, identified by the parent's ID. A NotConnectedException is swallowed and ends in
        /// false.
        /// </summary>
        public override bool deleteItem() {
            if (ParentBranch is ExecutorBranch)
            {
                try
                {
                    var session = ConnectionManager.getInstance().GuiSession;
                    var command = session.getCommandInstance("Kernel", "deleteExecutor");
                    var x = (bool?)command.execute(_executor.ID);
                    return x != true;
                }
                catch (NotConnectedException) { }
            }
            else if (ParentNode is ExecutorPageNode && ParentBranch is ExecutorPageBranch)
            {
                try
                {
                    var session = ConnectionManager.getInstance().GuiSession;
                    var command = session.getCommandInstance("Kernel", "deleteExecutorFromExecutorPage");
                    var epID = ParentNode.ID;
                    var x = (bool?)command.execute(epID, new string[] { _executor.ID });
                    return x != true;
                }
                catch (NotConnectedException) { }
            }
            return false;
        }

        public override bool move(int pos) {
            // Only a node under an executor page can be reordered. pos is passed unchanged to
            // moveExecutorInExecutorPage along with the page and executor IDs.
            if (ParentNode is ExecutorPageNode) {
                try {
                    var session = ConnectionManager.getInstance().GuiSession;
                    var command = session.getCommandInstance("Kernel", "moveExecutorInExecutorPage");
                    command.execute(ParentNode.ID, _executor.ID, pos);
                    return false;
                } catch (NotConnectedException) {
                }
            }
            return true;
        }

        /// <summary>
        /// Accepts exactly one SceneListNode, and only while this node is under an ExecutorBranch.
        /// An empty array fails the Length &gt; 0 check before nodes[0] is read.
        /// </summary>
        public override bool CanDrop(params IProjectExplorerNode[] nodes) {
            if (nodes == null) return false;
            var x = ParentBranch is ExecutorBranch;
            x &= nodes.Length <= 1;
            x &= nodes.Length > 0 && nodes[0] is SceneListNode;
            return x;
        }

        public override void DropNode(params IProjectExplorerNode[] nodes) {
            // Repeating CanDrop guarantees that nodes[0] exists and is a SceneListNode before its
            // ID is read.
            if (!CanDrop(nodes)) return;
            var sceneId = nodes[0].ID;
            if (!String.IsNullOrEmpty(sceneId))
            {
                try
                {
                    var session = ConnectionManager.getInstance().GuiSession;
                    var command = session.getCommandInstance("Kernel", "addSceneListExecutor");
                    command.execute(_executor.ID, sceneId);
                }
                catch (NotConnectedException) { }
            }
        }

        protected override void OnInTreeChanged()
        {
            base.OnInTreeChanged();
            AssignEvents(InTree);
        }

        private void AssignEvents(bool register)
        {
            // Handlers are always removed first. Repeated calls with true therefore never attach
            // them twice, and a call with false leaves none attached.
            _executor.SceneListIDChanged -= OnSceneListIDChanged;
            _executor.NameChanged -= OnNameChanged;
            if (register)
            {
                _executor.SceneListIDChanged += OnSceneListIDChanged;
                _executor.NameChanged += OnNameChanged;
            }
        }

        private void OnNameChanged(object sender, string name)
        {
            OnNodePropertyChanged(this, ENodeChangedProperty.DisplayName, name);
        }

        private void OnSceneListIDChanged(object sender, string guiSceneListID)
        {
            refreshSceneList();
        }

        private readonly object _refreshLock = new object();
        private void refreshSceneList()
        {
            var changed = false;
            // Clearing and re-adding happen under one lock, so refreshes from the constructor and
            // from the event cannot interleave their remove and add steps.
            lock (_refreshLock)
            {
                // Removing from the end keeps the remaining indices valid while the list shrinks.
                for (var i = SubNodes.Count - 1; i >= 0; i--)
                    RemoveSubNode(SubNodes[i], true);
                var scid = _executor.SceneListID;
                if (!String.IsNullOrEmpty(scid))
                {
                    try
                    {
                        var c = ConnectionManager.getInstance().GuiSession;
                        var sl = c.GetSceneListByID(scid);
                        if (sl != null)
                            changed= AddSubNode(new SceneListNode(sl, ID));
                    }
                    catch (NotConnectedException) { }
                }
            }
            // The icon turns green only when AddSubNode reports the scene list node as added. An
            // empty ID, a missing scene list or a lost connection leaves it grey.
            if (changed) this.SetImageKey("cube_green"); else this.SetImageKey("cube_grey");
        }

        public static string CreateID(string executorId, string otherParentId)
        {
            return otherParentId + "#" + executorId;
        }
    }
}
