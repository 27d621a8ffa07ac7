using Lumos.GUI.Actions;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Controls;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Settings;
using Lumos.GUI.Windows.ProjectExplorer;
using LumosControls;
using LumosControls.Controls;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using RenviTix;
using org.symefen.lumos.Kernel.Settings;
using RichTextBoxLinks;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Lumos.GUI.Windows
{
    /// <summary>
    /// The Project Explorer
    /// </summary>
    public partial class ProjectExplorerView : ToolWindow, IActionContainerProvider
    {
        /// <summary>
        /// Generic Constructor handling the Language
        /// </summary>
        public ProjectExplorerView()
        {
            InitializeComponent();
            TranslateForm();

            // The help toolbox visibility is a boolean GUI setting filed under this window's
            // title. Text is translated above, so the translated title is registered.
            SettingsManager.getInstance().registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:GUI", new[] { Text }, T._("Show Help Toolbox"), PROJECT_EXPLORER_SHOW_HELP_TEXTBOX, string.Empty), true);
            SettingsManager.getInstance().GUISettingChanged += new SettingEvent(ProjectExplorerView_GUISettingChanged);

            SetListViewHelpToolbox();

            // The small list (16 px) is used by the tree and the list's detail views. The large
            // list (32 px) is used by the list's large-icon view.
            _imageList = new DoubleLazyImageList(Resource.ResourceManager.getInstance());
            _imageList.ImageList.ColorDepth = ColorDepth.Depth32Bit;
            _imageList.ImageList.ImageSize = new Size(16, 16);
            _imageList.ImageList.TransparentColor = Color.Transparent;
            _imageList.LargeImageList.ColorDepth = ColorDepth.Depth32Bit;
            _imageList.LargeImageList.ImageSize = new Size(32, 32);
            _imageList.LargeImageList.TransparentColor = Color.Transparent;
            _imageList.AppendSizeOnLoad = true;

            projectTree.ImageList = this._imageList.ImageList;
            listView.LargeImageList = _imageList.LargeImageList;
            listView.SmallImageList = _imageList.ImageList;

            // Create the Handle
            _imageList.CreateHandle();

            PEManager.getInstance().BranchAdded += ProjectExplorerView_BranchAdded;
            PEManager.getInstance().BranchRemoved += ProjectExplorerView_BranchRemoved;
            PEManager.getInstance().NodeAdded += ProjectExplorerView_NodeAdded;
            PEManager.getInstance().NodeRemoved += ProjectExplorerView_NodeRemoved;
            PEManager.getInstance().NodesCleared += ProjectExplorerView_NodesCleared;
            PEManager.getInstance().NodeMoved += ProjectExplorerView_NodeMoved;
            PEManager.getInstance().NodePropertyChanged += ProjectExplorerView_NodePropertyChanged;

            expandTimer.ReferencedTree = projectTree;
            expandTimer.Interval = 1500;

            initializeActionContainer();

            // Starts empty. The content is filled by loadProject or connectionEstablished.
            ClearProjectExplorer();
        }

        /// <summary>
        /// Cleanup for unmanaged objects
        /// </summary>
        private void DisposeControl()
        {
            if (expandTimer != null)
                expandTimer.Dispose();
            if (_imageList != null)
                _imageList.Dispose();
        }

        #region Controls

        private System.ComponentModel.IContainer components = null;
        private ToolStripContainer toolStripContainer1;
        private MWTreeView projectTree;
        private Timer timerNodeAdded;
        private SplitContainer splitContainer1;
        private LumosListView listView;
        private SplitContainer splitContainer2;
        private RichTextBoxEx richTextBoxHelp;
        private Timer timerRefreshSelectionListView;
        private Timer timerRefreshSelectionTreeView;

        [DllImport("user32.dll", EntryPoint = "SendMessage")]
        private static extern int SendMessage(IntPtr hWnd, uint wMsg, int wParam, int lParam);

        #endregion

        #region Members
        // Just simple Members reused for performance reasons

        /// <summary>
        /// The Image Lists
        /// </summary>
        private readonly DoubleLazyImageList _imageList;
        /// <summary>
        /// Flag for allowed LabelEditing
        /// </summary>
        private bool _allowedLabelEditFlag = false;
        /// <summary>
        /// Property to ensure Event Processing
        /// </summary>
        private bool IsInitTranslated { get; set; }
        #endregion

        #region Translate

        /// <summary>
        /// Translate self&components
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                Text = T._p("ProjectExplorerView.Text", "Project Explorer");
                TabText = T._p("ProjectExplorerView.TabText", "Project Explorer");
                IsInitTranslated = true;
            }
            catch (Exception ex)
            {
                log.Warn("Unable to Translate Form: {0}", ex, ex.Message);
            }
        }

        #endregion

        #region ToolWindow Overrides

        /// <summary>
        /// Set the MenuGroup
        /// </summary>
        public override EMenuGroups MenuGroup
        {
            get { return EMenuGroups.Configuration; }
        }

        #endregion

        #region Events

        /// <summary>
        /// Event for changed visiblity of the actionContainer
        /// </summary>
        public event EventHandler<VisibleChangedEventArgs> ContainerVisibleChanged;

        /// <summary>
        /// Event(-Queue) for processing Events outside of the EventThread
        /// </summary>
        private readonly ConcurrentQueue<EventBag> eventQueue = new ConcurrentQueue<EventBag>();

        /// <summary>
        /// Flag to block Event
        /// </summary>
        private volatile bool eventProcessFlag = false;

        #endregion

        #region Project/Connection

        /// <summary>
        /// Reset and reload the Form when a connection is established
        /// </summary>
        public override void connectionEstablished()
        {
            base.connectionEstablished();
            // Clears first because ReLoadProjectExplorer only adds nodes that are missing. Stale
            // nodes would otherwise stay in the tree.
            ClearProjectExplorer();
            ReLoadProjectExplorer();
        }

        /// <summary>
        /// Handle the Event when the Connection closes
        /// </summary>
        public override void connectionClosing()
        {
            base.connectionClosing();
            ClearProjectExplorer();
        }

        /// <summary>
        /// Reset the Form when a project is closed
        /// </summary>
        public override void closeProject()
        {
            base.closeProject();

            if (InvokeRequired) //메인스레드로 Control 생성시 HandleCreated가 만들어 진.
                Invoke(new MethodInvoker(ClearProjectExplorer));
            else
                ClearProjectExplorer();
        }
        /// <summary>
        /// Reload the Items for the loaded project
        /// </summary>
        public override void loadProject()
        {
            base.loadProject();

            // Invoke blocks until done, so the clear always finishes before the reload starts on
            // the UI thread.
            if (InvokeRequired) // 메인스레드로 Control 생성시 HandleCreated가 만들어 진.
            {
                Invoke(new MethodInvoker(ClearProjectExplorer));
                Invoke(new MethodInvoker(ReLoadProjectExplorer));
            }
            else
            {
                ClearProjectExplorer();
                ReLoadProjectExplorer();
            }
        }

        /// <summary>
        /// Select a single Node
        /// </summary>
        /// <param name="nodeId">ID of the NOde</param>
        public void SingleSelectNodeTree(string nodeId, bool selectOnCreate = false)
        {
            // Selects the node now if it exists. Otherwise, when selectOnCreate is set, the ID is
            // remembered and selected once a NodeAdded event creates it. Only the last remembered
            // ID is kept.
            var node = FindTreeNode(nodeId);
            if (node != null)
            {
                projectTree.ClearSelNodes();
                projectTree.SelectNode(node, true);
                return;
            }

            if (selectOnCreate)
            {
                _selectOnCreateID = nodeId;
            }
        }

        #endregion

        #region Fill Treeview

        /// <summary>
        /// Clear the Project Explorer
        /// </summary>
        private void ClearProjectExplorer()
        {
            projectTree.Nodes.Clear();
            listView.Items.Clear();
        }

        /// <summary>
        /// Reload lump Nodes in the Project Explorer
        /// </summary>
        private void ReLoadProjectExplorer()
        {
            // Branches already in the tree are kept, and only their missing children are added.
            // New branches are built complete by CreateNewBranch.
            foreach (var branch in PEManager.getInstance().ExplorerBranches)
            {
                TreeNode branchNode;
                if (!CreateNewBranch(branch, out branchNode))
                    DrawNodes(branchNode, branch.FilteredSubNodes());
            }

            GuiActionManager.getInstance().tryRefreshActionContainer(PE_TOOLSTRIP_CONTAINER_ID, ERefreshFlags.ALL);
            // The first branch is selected so the list view has something to show after a load.
            if (projectTree.Nodes.Count > 0)
            {
                projectTree.SelectBranch(projectTree.Nodes[0], forceSelection: true, scrollToNode: true, selfInvoke: true);
            }
        }


        /// <summary>
        /// Create and register a new Branch unless it already exists
        /// </summary>
        /// <param name="branch">The Branch to add as new Node/Branch</param>
        /// <param name="branchNode">The TreeNode for the Branch, either created or found</param>
        private bool CreateNewBranch(IProjectExplorerBranch branch, out TreeNode branchNode)
        {
            // Returns true only when a new TreeNode was built, and in that case its children are
            // already drawn. On false the existing node is handed back so the caller can add any
            // missing children.
            branchNode = FindTreeNode(branch.ID);
            if (branchNode == null)
            {
                branchNode = new ProjectExplorerTreeNode(branch);

                if (branch.ImageKey != null)
                    branchNode.ImageIndex = branchNode.SelectedImageIndex = _imageList.loadImage(branch.ImageKey, null, null);

                branchNode.Tag = branch;
                projectTree.Nodes.Add(branchNode);

                // Children are drawn right after the branch is attached, so FindTreeNode can reach
                // them through projectTree.Nodes.
                DrawNodes(branchNode, branch.FilteredSubNodes());
                return true;
            }
            return false;
        }

        /// <summary>
        /// Refresh/Add the Nodes in a TreeNode
        /// </summary>
        /// <param name="parent">Parent Node</param>
        /// <param name="nodes">Nodes to add in Parent</param>
        private void DrawNodes(TreeNode parent, IEnumerable<IProjectExplorerNode> nodes)
        {
            foreach (var node in nodes)
            {
                TreeNode nodeNode;
                // The node already exists, so only its children are checked for missing entries.
                // New nodes draw their own children inside CreateNewNode.
                if (!CreateNewNode(node, null, parent, out nodeNode))
                    DrawNodes(nodeNode, node.FilteredSubNodes());
            }
        }

        /// <summary>
        /// Create and register a new Node unless it already exists
        /// </summary>
        /// <param name="node">The Node to add in the Parent</param>
        /// <param name="parentNode">Parent-TreeNode where the Node will be added</param>
        /// <param name="nodeNode">The TreeNode, either created or found</param>
        private bool CreateNewNode(IProjectExplorerNode node, IProjectExplorerItem parentItem, TreeNode parentNode, out TreeNode nodeNode)
        {
            // The search is limited to the subtree under the parent. The same ID under another
            // parent counts as a different place.
            nodeNode = FindTreeNode(parentNode, node.ID);
            if (nodeNode == null)
            {
                nodeNode = new ProjectExplorerTreeNode(node);

                // Extra images are loaded ahead so they are ready in the shared image list. Only
                // ImageKey sets the index shown for this node.
                if (node.UsesMultipleImages)
                    node.ImageKeys.ForEach(c => _imageList.loadImage(c, null, null), false);
       
                if (node.ImageKey != null)
                    nodeNode.ImageIndex = nodeNode.SelectedImageIndex = _imageList.loadImage(node.ImageKey, null, null);
                
                nodeNode.Tag = node;

                // An Index of -1 means append at the end. Any other value is used as the insert
                // position among the siblings (past the shown ones, as the last; Mono doesn't clamp).
                if (node.Index == -1)
                    parentNode.Nodes.Add(nodeNode);
                else
                    parentNode.Nodes.Insert(Math.Min(node.Index, parentNode.Nodes.Count), nodeNode);

                DrawNodes(nodeNode, node.FilteredSubNodes());

                // A pending NodeKey is overwritten only when no activation is waiting or the timer
                // has already stopped. Within one burst of adds, the first match under
                // ParentNodeKey is the one kept.
                if (NodeKey == null || !timerNodeAdded.Enabled)
                {
                    if (parentItem != null && parentItem.ID.Equals(ParentNodeKey))
                    {
                        NodeKey = node.ID;
                    }
                }

                // Do le delayed avtivation of the item
                timerNodeAdded.Enabled = false;
                // Turning the timer off and on again restarts its interval. A burst of adds
                // therefore fires the delayed activation once, one interval after the last add.
                timerNodeAdded.Enabled = true;

                return true;
            }
            return false;
        }

        #endregion

        #region Events for PEManager

        /// <summary>
        /// Process the new Event given to the queue
        /// </summary>
        private void ProcessEventQueue()
        {
            // Drains every queued event in one UI-thread pass. The list view is refreshed at most
            // once per pass, however many events asked for it, and moved parents are refreshed
            // once each at the end.
            bool triggerListViewRefresh = false;
            // A set, so a parent that gets several NodeMoved events in one batch has its tree node
            // refreshed only once.
            HashSet<IProjectExplorerItem> updatedNodes = new HashSet<IProjectExplorerItem>();

            try
            {
                int ci = 0;
                // Events enqueued by other threads during this loop are picked up by the same
                // pass. That is why the flag is cleared only after the queue reports empty.
                while (eventQueue.TryDequeue(out EventBag eb))
                {
                    switch (eb.Event)
                    {
                        case "NodeAdded":
                            triggerListViewRefresh |= ProcessNodeAddedEvent(eb.Parent, eb.Node);
                            break;
                        case "NodeMoved":
                            triggerListViewRefresh = true;
                            updatedNodes.Add(eb.Parent);
                            break;
                        case "NodeRemoved":
                            triggerListViewRefresh |= ProcessNodeRemovedEvent(eb.Parent, eb.Node);
                            break;
                        case "NodesCleared":
                            triggerListViewRefresh |= ProcessNodesClearedEvent(eb.Parent);
                            break;
                        case "BranchAdded":
                            ProcessBranchAddedEvent(eb.Parent as IProjectExplorerBranch);
                            break;
                        case "BranchRemoved":
                            ProcessBranchRemovedEvent(eb.Parent as IProjectExplorerBranch);
                            break;
                        case "NodePropertyChanged":
                            triggerListViewRefresh |= ProcessNodePropertyChanged(eb.Node, eb.ChangedProperty, eb.Value);
                            break;
                        default: log.Fatal("Unable to Process Event: " + eb.Event); break;
                    }

                    ci++;
                }
            }
            catch (Exception ex)
            {
                log.Error("Error in EventProcessing: {0}", ex, ex.Message);
            }
            finally
            {
                // Cleared even when an event throws, so later events can schedule a new pass.
                // Events still left in the queue, or enqueued just before the flag was cleared,
                // get a new pass scheduled right away.
                eventProcessFlag = false;
                if (!eventQueue.IsEmpty)
                    TriggerEventProcessing();
            }

            // Refreshing after the flag is cleared lets new events schedule their own pass instead
            // of being lost.
            if (triggerListViewRefresh)
                RefreshListView(true);

            // Parents that are no longer in the tree give no TreeNode and are skipped.
            LumosLIB.Tools.LumosTools.ForEach(updatedNodes
                 .Select(c => FindTreeNode(c.ID))
                 .NotNull(),
                             node => RefreshTreeNode(node), false);
        }

        /// <summary>
        /// Processing a Branch added Event
        /// </summary>
        /// <param name="branch">Branch to add</param>
        private void ProcessBranchAddedEvent(IProjectExplorerBranch branch)
        {
            if (branch != null)
            {
                try
                {
                    TreeNode branchNode;
                    CreateNewBranch(branch, out branchNode);
                    GuiActionManager.getInstance().tryRefreshActionContainer(PE_TOOLSTRIP_CONTAINER_ID, ERefreshFlags.ALL);
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Processing a Branch aremoved Event
        /// </summary>
        /// <param name="branch">Branch to remove</param>
        private void ProcessBranchRemovedEvent(IProjectExplorerBranch branch)
        {
            if (branch != null)
            {
                try
                {
                    var node = FindTreeNode(branch.ID);
                    if (node != null)
                        node.Remove();

                    GuiActionManager.getInstance().tryRefreshActionContainer(PE_TOOLSTRIP_CONTAINER_ID, ERefreshFlags.ALL);
                }
                finally
                {
                }
            }
        }

        /// <summary>
        /// Proccessing a node removed event
        /// </summary>
        /// <param name="parent">Parent Branch/Node without thr removed Node</param>
        /// <param name="node">The removed Node</param>
        /// <returns>Flag wether the ListView should be updated</returns>
        private bool ProcessNodeRemovedEvent(IProjectExplorerItem parent, IProjectExplorerNode node)
        {
            try
            {
                // The removed node is also dropped from the paste buffer, so a later paste does
                // not refer to it.
                pePasteBuffer.Remove(node);
                var parentNode = FindTreeNode(parent.ID);
                var removedNode = parentNode != null ? FindTreeNode(parentNode, node.ID) : FindTreeNode(node.ID);
                if (removedNode != null)
                    removedNode.Remove();

                // The list only needs a refresh when it currently shows the parent that lost a
                // child.
                if (parentNode == projectTree.SelectedNode)
                    return true;
            }
            finally
            {
            }
            return false;
        }

        /// <summary>
        /// Process Cleared Nodes Event
        /// </summary>
        /// <param name="parent">Parent Node/Branch with no more subNodes</param>
        /// <returns>Flag if the ListView should update</returns>
        private bool ProcessNodesClearedEvent(IProjectExplorerItem parent)
        {
            try
            {
                var parentNode = FindTreeNode(parent.ID);
                // The cleared nodes leave the tree too; those added again come back with their NodeAdded events.
                parentNode?.Nodes.Clear();
                // Clearing changes the list only if the cleared parent is the one being shown.
                if (parentNode == projectTree.SelectedNode)
                    return true;
            }
            finally
            {
            }
            return false;
        }

        /// <summary>
        /// Process newly addad Node Event
        /// </summary>
        /// <param name="parent">Parent Node/Branch of the new Node</param>
        /// <param name="node">The new Node</param>
        /// <returns>Flag if the ListView should be updated</returns>
        private bool ProcessNodeAddedEvent(IProjectExplorerItem parent, IProjectExplorerNode node)
        {
            try
            {
                TreeNode newNode;
                var parentNode = FindTreeNode(parent.ID);

                if (parentNode != null)
                {
                    // Children hidden by the parent's display mode get no TreeNode. They still
                    // restart the activation timer below.
                    if (parent.ShowSubNodesMode == EDisplayMode.All ||
                        (parent.ShowSubNodesMode == EDisplayMode.Directories && node is DirectoryNode) ||
                        (parent.ShowSubNodesMode == EDisplayMode.ShowSpecified && parent.ShowSubNode(node)))
                    {
                        CreateNewNode(node, parent, parentNode, out newNode);

                        // The remembered ID is cleared after use, so it selects at most once.
                        if (newNode != null
                            && _selectOnCreateID != null
                            && node.ID.Equals(_selectOnCreateID))
                        {
                            projectTree.ClearSelNodes();
                            projectTree.SelectNode(newNode, true);
                            _selectOnCreateID = null;
                        }
                    }
                    else
                    {
                        if (NodeKey == null || !timerNodeAdded.Enabled)
                        {
                            if (parent != null && parent.ID == ParentNodeKey)
                            {
                                NodeKey = node.ID;
                            }
                        }

                        // Do le delayed avtivation of the Node
                        timerNodeAdded.Enabled = false;
                        timerNodeAdded.Enabled = true;
                    }
                }


                // is the new added Node visible?
                if (parentNode == projectTree.SelectedNode)
                    return true;
            }
            finally
            {
            }

            return false;
        }

        /// <summary>
        /// Process changed Node-properties
        /// </summary>
        /// <param name="node">Chagend Node</param>
        /// <param name="changedProperty">Key addressing the changed Property</param>
        /// <param name="value">New Value</param>
        /// <returns>Flag if the ListView should be updated</returns>
        private bool ProcessNodePropertyChanged(IProjectExplorerNode node, ENodeChangedProperty changedProperty, object value)
        {
            return false;
        }

        // Event Handling work...
        /// <summary>
        /// Event for node removal. Adds the Event to the eventqueue and causes the EventThread the get started
        /// </summary>
        /// <param name="parent">Parent Node/Branch without the removed node</param>
        /// <param name="node">The removed node</param>
        private void ProjectExplorerView_NodeRemoved(IProjectExplorerItem parent, IProjectExplorerNode node)
        {
            eventQueue.Enqueue(new EventBag("NodeRemoved", parent, node));
            TriggerEventProcessing();

            // Raised after enqueuing, so listeners run before the tree has been updated.
            OnActionsChanged();
        }

        /// <summary>
        /// Event for clearing of nodes. Adds the Event to the eventqueue and causes the EventThread the get started
        /// </summary>
        /// <param name="parent">Parent Node/Branch without subnodes</param>
        private void ProjectExplorerView_NodesCleared(IProjectExplorerItem parent)
        {
            eventQueue.Enqueue(new EventBag("NodesCleared", parent));
            TriggerEventProcessing();

            OnActionsChanged();
        }

        /// <summary>
        /// Event for nodes added. Adds the Event to the eventqueue and causes the EventThread the get started
        /// </summary>
        /// <param name="parent">Parent Node/Branch of the new Node</param>
        /// <param name="node">The added Node</param>
        private void ProjectExplorerView_NodeAdded(IProjectExplorerItem parent, IProjectExplorerNode node)
        {
            eventQueue.Enqueue(new EventBag("NodeAdded", parent, node));
            TriggerEventProcessing();

            OnActionsChanged();
        }

        /// <summary>
        /// Event for a moved node. Adds the Event to the eventqueue and causes the EventThread the get started
        /// </summary>
        /// <param name="parent">Parent Node/Branch of the moved node</param>
        /// <param name="node">The moved node</param>
        private void ProjectExplorerView_NodeMoved(IProjectExplorerItem parent, IProjectExplorerNode node)
        {
            eventQueue.Enqueue(new EventBag("NodeMoved", parent, node));
            TriggerEventProcessing();
        }

        /// <summary>
        /// Branch removed event. Adds the Event to the queue and causes the EventThread the get started
        /// </summary>
        /// <param name="branch">The removed Branch</param>
        private void ProjectExplorerView_BranchRemoved(IProjectExplorerBranch branch)
        {
            eventQueue.Enqueue(new EventBag("BranchRemoved", branch));
            TriggerEventProcessing();

            OnActionsChanged();
        }

        /// <summary>
        /// Branch added event. Adds the Event to the queue and causes the EventThread the get started
        /// </summary>
        /// <param name="branch">The new Branch</param>
        private void ProjectExplorerView_BranchAdded(IProjectExplorerBranch branch)
        {
            eventQueue.Enqueue(new EventBag("BranchAdded", branch));
            TriggerEventProcessing();

            OnActionsChanged();
        }

        /// <summary>
        /// Node property changed event. Adds the Event to the queue and causes the EventThread the get started
        /// </summary>
        /// <param name="node">The changed Node</param>
        /// <param name="changedProperty">Key addressing the changed Property</param>
        /// <param name="value">New value</param>
        private void ProjectExplorerView_NodePropertyChanged(IProjectExplorerNode node, ENodeChangedProperty changedProperty, object value)
        {
            eventQueue.Enqueue(new EventBag("NodePropertyChanged", node, changedProperty, value));
            TriggerEventProcessing();
        }

        /// <summary>
        /// Raise the ActionsChanged event
        /// </summary>
        private void OnActionsChanged()
        {
            // Copying the handler is not needed here, because it is only raised from event
            // handlers on this instance.
            if (ActionsChanged != null)
                ActionsChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Start the eventProcessing
        /// </summary>
        private void TriggerEventProcessing()
        {
            // The flag allows only one pending ProcessEventQueue call at a time. Events that
            // arrive while a pass is queued or running are only enqueued, and that pass drains
            // them. Disposed views never schedule work.
            if (!eventProcessFlag && !IsDisposed)
            {
                // BeginInvoke needs a window handle. An event can arrive before the window has
                // ever been shown, so the handle is created here, on the main form's thread,
                // rather than waiting for the form to appear.
                if (!IsHandleCreated)
                    ControlTools.Invoke(WindowManager.getInstance().MainFormWindow, CreateHandle);

                // Hello, let's work
                eventProcessFlag = true;
                // The backend events can fire on any thread. All tree and list changes are
                // marshalled to the UI thread through this call, and the handlers themselves never
                // touch controls.
                ControlTools.BeginInvoke(this, ProcessEventQueue);
            }
        }

        /// <summary>
        /// Event triggered when the form visibility changes
        /// </summary>
        private void ProjectExplorerView_VisibleChanged(object sender, EventArgs e)
        {
            OnContainerVisibleChanged();
        }

        /// <summary>
        /// Event triggered when bord contected did change
        /// </summary>
        public override void ActiveContentChanged(BaseWindow.BaseWindow activeContent)
        {
            base.ActiveContentChanged(activeContent);
            OnContainerVisibleChanged();
        }

        /// <summary>
        /// Take a look if the Id is in the hat
        /// </summary>
        /// <param name="id">ID to look for</param>
        /// <returns>The new Item of null</returns>
        private ListViewItem FindListViewItem(string id)
        {
            // A linear scan over the list items. It returns the first item whose tag has the ID.
            foreach (ListViewItem item in listView.Items)
            {
                IProjectExplorerItem peItem = item.Tag as IProjectExplorerItem;
                if (peItem != null && peItem.ID.Equals(id))
                    return item;
            }

            return null;
        }

        /// <summary>
        /// Search all Branches for the TreeNode with the given ID
        /// </summary>
        /// <param name="id">ID to look for</param>
        /// <returns>The found TreeNode or null</returns>
        private TreeNode FindTreeNode(string id)
        {
            // Depth-first over every branch, returning the first match. The cost grows with the
            // whole tree and is paid on every event.
            foreach (TreeNode branchNode in projectTree.Nodes)
            {
                var found = FindTreeNode(branchNode, id);
                if (found != null)
                    return found;
            }

            return null;
        }

        /// <summary>
        /// Search a TreeNode and its children for the TreeNode with the given ID
        /// </summary>
        /// <param name="parent">TreeNode to start with</param>
        /// <param name="id">ID to look for</param>
        /// <returns>The found TreeNode or null</returns>
        private TreeNode FindTreeNode(TreeNode parent, string id)
        {
            // Items without an IProjectExplorerItem tag are never matched, but their children are
            // still searched.
            IProjectExplorerItem peItem = parent.Tag as IProjectExplorerItem;
            if (peItem != null && peItem.ID.Equals(id))
                return parent;

            foreach (TreeNode child in parent.Nodes)
            {
                var found = FindTreeNode(child, id);
                if (found != null)
                    return found;
            }

            return null;
        }
        #endregion

        #region Control Events

        private void projectTree_AfterSelNodeChanged(object sender, MWPropertyEventArgs e)
        {
            projectTree_SelectedNodeChanged();
        }

        private void projectTree_AfterSelNodesChanged(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Delay the refresh of the selection in the ListView
        /// </summary>
        private void listView_ItemSelectionChanged(object sender, ListViewItemSelectionChangedEventArgs e)
        {
            // Restarting the timer collapses a run of selection changes into one refresh.
            timerRefreshSelectionListView.Enabled = false;
            timerRefreshSelectionListView.Enabled = true;
        }

        /// <summary>
        /// Toggle the sort order by name when the first column is clicked
        /// </summary>
        private void listView_ColumnClick(object sender, ColumnClickEventArgs e)
        {
            // Sorting applies to the selected tree node's branch, so nothing happens without a
            // selection, or when the branch disallows name sorting.
            if (projectTree.SelectedNode == null)
                return;

            IProjectExplorerItem peItem = projectTree.SelectedNode.Tag as IProjectExplorerItem;
            if (peItem == null)
                return;

            IProjectExplorerBranch branch = peItem.ParentBranch;
            if ((branch.AllowedNodeSorting & ENodeSorting.Name) == 0)
                return;

            if (e.Column != 0)
                return;

            // The order starts out null, so the first click sorts ascending and each later click
            // flips it.
            if (_listViewColumnSortOrder == ESortOrder.Ascending)
                _listViewColumnSortOrder = ESortOrder.Descending;
            else
                _listViewColumnSortOrder = ESortOrder.Ascending;

            sort(ENodeSorting.Name, _listViewColumnSortOrder == ESortOrder.Ascending);
        }

        /// <summary>
        /// Open the double-clicked Item in the Treeview or let the Item handle it
        /// </summary>
        private void listView_DoubleClick(object sender, EventArgs e)
        {
            // Only a single selection reacts. An item that has a tree node is opened by selecting
            // it in the tree, and any other item handles the double-click itself.
            if (listView.SelectedItems.Count == 1)
            {
                ListViewItem item = listView.SelectedItems[0];
                IProjectExplorerItem peItem = item.Tag as IProjectExplorerItem;
                if (peItem != null)
                {
                    TreeNode treeNode = FindTreeNode(peItem.ID);
                    if (treeNode != null)
                        projectTree.SelectNode(treeNode, true);
                    else
                        peItem.nodeDoubleClick();
                }
            }
        }

        #endregion

        #region Private class members
        private bool _labelEditFlag = false; // Flag for getting double-click in List_Item area
        private readonly Stopwatch logSw = new Stopwatch(); // Stopwatch for the DD-Click function
        private TreeNode _listViewShowing; // Attached to a specific node
        private TreeNode _treeContextRefreshed; // Attached to the last rightclicked node
        /// <summary>
        /// Nodes held for paste. Entries are removed when their node is deleted.
        /// </summary>
        private List<IProjectExplorerNode> pePasteBuffer = new List<IProjectExplorerNode>();
        private bool pePasteCutFlag = false;
        private readonly ExpandTimer expandTimer = new ExpandTimer();
        /// <summary>
        /// Null until the first column click.
        /// </summary>
        private ESortOrder? _listViewColumnSortOrder = null;
        private string _selectOnCreateID = null;
        private const string PROJECT_EXPLORER_SHOW_HELP_TEXTBOX = "PROJECT_EXPLORER.LIST_VIEW.SHOW_HELP_TOOLBOX";

        #endregion

        /// <summary>
        /// Attach the IActionContainerProvider to the PEView to ensure Action &menues
        /// </summary>

        public event EventHandler<EventArgs> ActionsChanged;


        /// <summary>
        /// Variables for checking change in Selected Tree Key
        /// </summary>
        private string _nodeKey = null;
        private string _parentNodeKey = null;

        private string NodeKey
        {
            get
            {
                return _nodeKey;
            }
            set 
            {
                _nodeKey = value;
            }
        }
        private string ParentNodeKey
        {
            get
            {
                return _parentNodeKey;
            }
            set
            {
                _parentNodeKey = value;
            }
        }


        #region Actions Enabled Properties

        #region Treeview

        /// <summary>
        /// Flag for Cutting Nodes in the Treeview
        /// </summary>
        private bool CutEnabledTree { get; set; }

        /// <summary>
        /// Flag for Pasting Nodes in the Treeview
        /// </summary>
        private bool PasteEnabledTree { get; set; }

        /// <summary>
        /// Flag for Copying Nodes in the Treeview
        /// </summary>
        private bool CopyEnabledTree { get; set; }

        /// <summary>
        /// Flag for Deleting Nodes in the Treeview
        /// </summary>
        private bool DeleteEnabledTree { get; set; }

        /// <summary>
        /// Flag for Renaming Nodes in the Treeview
        /// </summary>
        private bool RenameEnabledTree { get; set; }

        /// <summary>
        /// Flag for Showing Node-Properties in the Treeview
        /// </summary>
        private bool PropertiesEnabledTree { get; set; }

        /// <summary>
        /// Flag for New Directory Nodes in the Treeview
        /// </summary>
        private bool NewDirectoryEnabledTree { get; set; }

        /// <summary>
        /// Flag for Moving Nodes up & down in the Treeview
        /// </summary>
        private bool UpDownEnabledTree { get; set; }

        /// <summary>
        /// Flag for Sorting enabled in the Treeview
        /// </summary>
        private bool SortEnabledTree
        {
            get
            {
                // Derived, not stored: true when any sort mode is enabled.
                return SortByNameEnabledTree || SortByNumberEnabledTree || SortByShuffleEnabledTree;
            }
        }

        /// <summary>
        /// Flag for Sorting by Alpha enabled in the Treeview
        /// </summary>
        private bool SortByNameEnabledTree { get; set; }

        /// <summary>
        /// Flag for Sorting by Numeric enabled in the Treeview
        /// </summary>
        private bool SortByNumberEnabledTree { get; set; }

        /// <summary>
        /// Flag for Sorting by Shuffle enabled in the Treeview
        /// </summary>
        private bool SortByShuffleEnabledTree { get; set; }

        #endregion

        #region ListView

        /// <summary>
        /// Flag for Cutting Nodes in the ListView
        /// </summary>
        private bool CutEnabledListView { get; set; }

        /// <summary>
        /// Flag for Pasting Nodes in the ListView
        /// </summary>
        private bool PasteEnabledListView { get; set; }

        /// <summary>
        /// Flag for Copying Nodes in the ListView
        /// </summary>
        private bool CopyEnabledListView { get; set; }

        /// <summary>
        /// Flag for Deleting Nodes in the ListView
        /// </summary>
        private bool DeleteEnabledListView { get; set; }

        /// <summary>
        /// Flag for Renaming Nodes in the ListView
        /// </summary>
        private bool RenameEnabledListView { get; set; }

        /// <summary>
        /// Flag for Showing Node-Properties in the ListView
        /// </summary>
        private bool PropertiesEnabledListView { get; set; }

        /// <summary>
        /// Flag for Moving Nodes up & down in the Listview
        /// </summary>
        private bool UpDownEnabledListView { get; set; }

        /// <summary>
        /// Flag for Sorting enabled in the Listview
        /// </summary>
        private bool SortEnabledListView
        {
            get
            {
                // Derived, not stored: true when any sort mode is enabled.
                return SortByNameEnabledListView || SortByNumberEnabledListView || SortByShuffleEnabledListView;
            }
        }

        /// <summary>
        /// Flag for Sorting by Alpha enabled in the Listview
        /// </summary>
        private bool SortByNameEnabledListView { get; set; }

        /// <summary>
        /// Flag for Sorting by Numeric enabled in the Listview
        /// </summary>
        private bool SortByNumberEnabledListView { get; set; }

        /// <summary>
        /// Flag for Sorting by Shuffle enabled in the Listview
        /// </summary>
        private bool SortByShuffleEnabledListView { get; set; }

        #endregion

        #endregion
    }
}
