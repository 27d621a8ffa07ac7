/*
 * A project-explorer branch that lists executor pages. When a project loads, it adds one
 * ExecutorPageNode per page in the session. It then stays in sync through the session's
 * ExecutorPageChanged event, which is attached in connectionEstablished and detached in
 * connectionClosing. It also supplies detail columns (UI order index and column count) and a menu
 * action that runs the kernel's createExecutorPage command. It sets drop rules and a "name" sort
 * that actually orders pages by UI order index. Its properties panel shows the project's default
 * configuration for executor pages.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Executor;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Windows.ProjectExplorer.TreeNodes;
using LumosLIB.Tools;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Executor;

namespace Lumos.GUI.Windows.ProjectExplorer.TreeBranches
{
    class ExecutorPageBranch : AbstractExplorerBranch
    {
        public ExecutorPageBranch()
            : base("Executor Pages", T._("Executor Pages"))
        {
            // Both custom and name sorting are allowed. Name sorting is handled in
            // SortNodesInternal.
            AllowedNodeSorting = ENodeSorting.Custom | ENodeSorting.Name;
        }

        /// <summary>
        /// The icon key is the executor-page constant with a "_16" suffix.
        /// </summary>
        public override string ImageKey { get { return KnownIcons.EXECUTOR_PAGE + "_16"; } }
        public override IEnumerable<TextBlock> Description
        {
            get
            {
                yield return new TextBlock
                {
                    Text = T._("The \"{0}\" Branch contains all the Executor Pages. An Executor Page is a group of Executors. You can Drag & Drop Executors into an Executor Page", DisplayName)
                };
            }
        }

        protected override IEnumerable<string> DetailHeadlinesInternal
        {
            get
            {
                // The headline order must match the value order returned by GetDetailInfoInternal.
                return new[] { T._("UI Order Index"), T._(ExecutorPageParameter.COL_COUNT)};
            }
        }

        protected override IEnumerable<string> GetDetailInfoInternal(IProjectExplorerNode node)
        {
            ExecutorPageNode epNode = node as ExecutorPageNode;
            if(epNode != null)
            {
                // For a page, the values are its UI order index and column count, in headline
                // order. Every other node type falls back to the base details.
                return new[] { epNode.ExecutorPage.UIOrderIndex.ToString(), epNode.ExecutorPage.ColumnCount.ToString() };
            }
            return base.GetDetailInfoInternal(node);
        }

        public override EDisplayMode ShowSubNodesMode
        {
            get { return EDisplayMode.Expanded; }
        }

        public override EPropertiesMode PropertiesMode
        {
            get { return EPropertiesMode.Normal; }
        }

        public override IConfigurable PropertiesElement
        {
            get
            {
                // With no connection, NotConnectedException is swallowed and the property returns
                // null.
                try
                {
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    return session.GetProjectDefaultConfiguration("ExecutorPage");
                }
                catch (NotConnectedException)
                {
                }
                return null;
            }
        }

        public override bool getEditLableOnAdd(IProjectExplorerNode node)
        {
            return false;
        }

        public override void connectionEstablished()
        {
            base.connectionEstablished();
            ISessionFacade session = ConnectionManager.getInstance().GuiSession;
            // The handler is added on each connect and removed again in connectionClosing.
            session.ExecutorPageChanged += new System.EventHandler<ExecutorPageChangedEventArgs>(onExecutorPageChanged);
        }

        public override void connectionClosing()
        {
            base.connectionClosing();

            ISessionFacade session = ConnectionManager.getInstance().GuiSession;
            // The session may already be null while closing, in which case there is nothing to
            // detach.
            if (session != null)
                session.ExecutorPageChanged -= new System.EventHandler<ExecutorPageChangedEventArgs>(onExecutorPageChanged);
        }

        public override void loadProjectFromKernel()
        {
            ISessionFacade session = ConnectionManager.getInstance().GuiSession;
            // One node is added per executor page the session currently knows.
            foreach (IExecutorPageFacade ep in session.ExecutorPages)
            {
                this.AddSubNode(new ExecutorPageNode(ep));
            }
        }

        private void onExecutorPageChanged(object sender, ExecutorPageChangedEventArgs e)
        {
            switch (e.Type)
            {
                // ADDED looks the page facade up by ID and appends a new node for it.
                case org.symefen.lumos.Kernel.Messaging.Message.AbstractChangedMessage.EChangeType.ADDED:
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    IExecutorPageFacade epc = session.GetExecutorPageByID(e.ExecutorPageID);
                    this.AddSubNode(new ExecutorPageNode(epc));
                    break;

                case org.symefen.lumos.Kernel.Messaging.Message.AbstractChangedMessage.EChangeType.REMOVED:
                    // REMOVED drops the node with that page ID, together with its subnodes.
                    this.RemoveRecursive(e.ExecutorPageID);
                    break;

                case org.symefen.lumos.Kernel.Messaging.Message.AbstractChangedMessage.EChangeType.MODIFIED:
                    // MODIFIED only refreshes the page's executors. If no node has that ID,
                    // FindNode gives null and the event is ignored.
                    ExecutorPageNode n = this.FindNode(e.ExecutorPageID) as ExecutorPageNode;
                    if (n != null)
                        n.RefreshExecutors();
                    break;
            }
        }

        public override ReadOnlyCollection<ActionItemMetadata> MenuItems
        {
            get
            {
                List<ActionItemMetadata> items = new List<ActionItemMetadata>();
                // The action is tied to this branch's ID and shown in both the tool strip and the
                // context menu, with the "_add_16" variant of the executor-page icon.
                items.Add(new ActionItemMetadata(
                    "ActCreateExecutorPage",
                    this.ID,
                    T._("Create Executor Page"),
                    KnownIcons.EXECUTOR_PAGE + "_add_16",
                    EActionItemDisplayType.TOOL_STRIP | EActionItemDisplayType.CONTEXT_MENU,
                    1,
                    "0_ExecutorPageBranch",
                    null,
                    new ActionItemClick(CreateExecutorPage_Click),
                    null, null));

                return items.AsReadOnly();
            }
        }

        /// <summary>
        /// Only NotConnectedException is caught. Any other failure from the command propagates to
        /// the caller.
        /// </summary>
        void CreateExecutorPage_Click()
        {
            try
            {
                ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                ICommand c = session.getCommandInstance("Kernel", "createExecutorPage");
                c.execute();
            }
            catch (NotConnectedException)
            {
            }
        }

        /// <summary>
        /// A drop is accepted if the base check for ExecutorPageNode passes. Failing that, it is
        /// accepted if every dropped node is an ExecutorPageNode and every non-empty page's
        /// subnodes pass the base check for ExecutorNode. For example, one empty page plus one page
        /// whose executors are accepted gives true. An empty array also gives true when the base
        /// check fails.
        /// </summary>
        public override bool CanDrop(params IProjectExplorerNode[] nodes)
        {
            bool result = base.CanDrop<ExecutorPageNode>(nodes);
            if (!result)
            {
                bool allPagesAccepted = true;
                for (int i = 0; i < nodes.Length && allPagesAccepted; i++)
                {
                    ExecutorPageNode pageNode = nodes[i] as ExecutorPageNode;
                    allPagesAccepted &= pageNode != null;

                    // pageNode is known to be non-null here, because allPagesAccepted just became
                    // false for a non-page node.
                    if (allPagesAccepted && pageNode.SubNodes.Count > 0)
                        allPagesAccepted &= base.CanDrop<ExecutorNode>(pageNode.SubNodes.ToArray());
                }
                result = result || allPagesAccepted;
            }
            return result;
        }

        public override void SortNodesInternal(ref List<IProjectExplorerNode> nodes, ENodeSorting sortMode, ESortOrder sortOrder)
        {
            // "Name" sorting orders by UIOrderIndex, not by name. Other sort modes leave the list
            // unchanged here. For example, indexes 3, 1, 2 sort to 1, 2, 3, and descending negates
            // the comparison to give 3, 2, 1. Pairs involving a non-page node compare as equal.
            if (sortMode == ENodeSorting.Name)
            {
                nodes.Sort(delegate(IProjectExplorerNode a, IProjectExplorerNode b)
                {
                    var aNode = a as ExecutorPageNode;
                    var bNode = b as ExecutorPageNode;
                    if (aNode != null && bNode != null)
                    {
                        int c = aNode.ExecutorPage.UIOrderIndex.CompareTo(bNode.ExecutorPage.UIOrderIndex);
                        return sortOrder == ESortOrder.Descending ? -c : c;
                    }
                    return 0;
                });
            }
        }
    }
}
