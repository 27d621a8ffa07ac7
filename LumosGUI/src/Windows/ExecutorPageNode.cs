/*
 * Represents an executor page as a project-explorer tree node whose children are ExecutorNode
 * entries for the page's executors. Copy, delete, adding dropped executors and the two
 * context-menu actions are sent to the kernel as named commands through the connection manager's
 * GUI session, and a NotConnectedException silently cancels each of them. RefreshExecutors brings
 * the child nodes in line with the facade's GUIExecutors list; it runs at construction, after a
 * drop and whenever the page reports an executor list change. Facade events are subscribed only
 * while the node is in the tree, so the handlers follow InTree.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;

using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;

using Lumos.GUI.GuiActions;
using Lumos.GUI.Facade.Executor;
using Lumos.GUI.Windows.ProjectExplorer.TreeBranches;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;

using org.symefen.lumos.Kernel.Executor;
using org.symefen.lumos.Kernel.Command;

using org.symefen.lumos.Kernel.Naming;

namespace Lumos.GUI.Windows {
    internal class ExecutorPageNode : AbstractGuiExplorerNode {
        private readonly IExecutorPageFacade _executorPage;
        /// <summary>
        /// Optional ID of another parent; when set, it is prefixed to the page ID to form this
        /// node's ID.
        /// </summary>
        private readonly string otherParentId;

        #region Constructors
        public ExecutorPageNode(IExecutorPageFacade executorPage) : this(executorPage, null) {

        }

        public ExecutorPageNode(IExecutorPageFacade executorPage, string opid) : base(KnownIcons.EXECUTOR_PAGE) {
            this._executorPage = executorPage;
            this.otherParentId = opid;
            // Name and ID are read and the values discarded before the first refresh.
            var temp = this._executorPage.Name;
            temp = this._executorPage.ID;
            RefreshExecutors();
        }
        #endregion

        #region AbstractExplorerNode-Members
        public override string ID {
            get {
                // With opid "P1" and page ID "E7" this yields "P1#E7"; without one it is the bare
                // page ID. Child executor node IDs are derived from this value.
                if (otherParentId != null) return CreateID(ExecutorPage.ID, otherParentId);
                else return ExecutorPage.ID;
            }
        }

        public IExecutorPageFacade ExecutorPage {
            get { return _executorPage; }
        }

        public override string ContentFQN {
            get { return ExecutorPage.FQN; }
        }

        public override ENodeOptions NodeOptions {
            get {
                // Copy is offered only when the node sits directly under an ExecutorPageBranch;
                // anywhere else the node has no options at all, not even the base ones.
                if (this.ParentBranch is ExecutorPageBranch) return base.NodeOptions | ENodeOptions.Copy;
                else return ENodeOptions.None;
            }
        }

        public override EPropertiesMode PropertiesMode {
            get { return EPropertiesMode.Properties; }
        }

        public override IConfigurable PropertiesElement {
            get { return ExecutorPage; }
        }

        public override EDeleteMode DeleteMode {
            get {
                // Deletion follows the same rule as NodeOptions: it is allowed only under an
                // ExecutorPageBranch.
                if (this.ParentBranch is ExecutorPageBranch) return EDeleteMode.Normal;
                else return EDeleteMode.None;
            }
        }

        public override bool SetNameAllowed {
            get { return true; }
        }

        public override string DisplayName {
            get { return ExecutorPage.Name; }
            set { if (SetNameAllowed) ExecutorPage.Name = value; }
        }

        public override void copy() {
            try {
                var cm = ConnectionManager.getInstance();
                var session = cm.GuiSession;
                var c = session.getCommandInstance("Kernel", "copyExecutorPage");
                // The kernel returns the new page's ID, or null when nothing was copied; the copy
                // is then looked up and given a "Copy of ..." name that NextName picks against all
                // existing page names.
                string result = (string)c.execute(ExecutorPage.ID);

                if (result != null) {
                    var ex = session.GetExecutorPageByID(result);
                    ex.Name = LumosTools.NextName(session.ExecutorPages.Select((n) => n.Name), T._("Copy of {0}", ExecutorPage.Name));
                }
            }
            catch (NotConnectedException) { }
        }

        public override bool deleteItem() {
            // Pages shown under another parent are not deleted from here; the method returns false
            // for them and when the session is not connected.
            if (this.ParentBranch is ExecutorPageBranch) {
                try {
                    var cm = ConnectionManager.getInstance();
                    var session = cm.GuiSession;
                    var c = session.getCommandInstance("Kernel", "deleteExecutorPage");
                    bool? result = (bool?)c.execute(ExecutorPage.ID);

                    return result != true;
                }
                catch (NotConnectedException) { }
            }

            return false;
        }

        public override bool CanDrop(params IProjectExplorerNode[] nodes) {

            if (nodes == null) return false;

            // Drops are accepted only under an ExecutorPageBranch; the loop stops at the first
            // rejected node, and an empty array returns just this parent check.
            bool all = ParentBranch is ExecutorPageBranch;

            for (int i = 0; i < nodes.Length && all; i++) {

                IProjectExplorerNode n = nodes[i];
                if (n is ExecutorNode) {
                    var en = (ExecutorNode)n;
                    // An executor already on the page is rejected, compared by executor ID; other
                    // node types fall back to the base rule.
                    all &= !ExecutorPage.GUIExecutors.Any(c => c.ID.Equals(en.ExecutorID));
                }
                else all &= base.CanDrop(n);
            }
            return all;
        }


        public override void DropNode(params IProjectExplorerNode[] nodes) {

            // check nodes.
            if (!CanDrop(nodes)) return;

            // Only ExecutorNode items not already on the page are collected; if none remain, no
            // command is issued.
            string[] executorIds = (from c in nodes.OfType<ExecutorNode>()
                                 where !ExecutorPage.GUIExecutors.Any(d => d.ID.Equals(c.ExecutorID))
                                 select c.ExecutorID).ToArray();


            if (executorIds.Length != 0) {
                try {
                    var cm = ConnectionManager.getInstance();
                    var session = cm.GuiSession;
                    var c = session.getCommandInstance("Kernel", "addExecutorToExecutorPage");
                    // The kernel receives the page ID and the whole ID array in one command, after
                    // which the child nodes are resynchronised.
                    c.execute(ExecutorPage.ID, executorIds);
                    // refresh execs
                    RefreshExecutors();
                }
                catch (NotConnectedException) { }
            }

        }

        public override ReadOnlyCollection<ActionItemMetadata> MenuItems {
            get {
                List<ActionItemMetadata> menu = new List<ActionItemMetadata>();

                // Both entries are keyed by this node's ID and share the group
                // "0_ExecutorPageNode".
                menu.Add(new ActionItemMetadata("ActCreateExecutorEPN", ID, T._("Create Executor"), "cube_grey", EActionItemDisplayType.CONTEXT_MENU, 1, "0_ExecutorPageNode", null, new ActionItemClick(CreateExecutor_Click)));
                menu.Add(new ActionItemMetadata("ActCreateExecutorPageSetEPN", ID, T._("Create Executor Page Set"), "cube_grey", EActionItemDisplayType.CONTEXT_MENU, 2, "0_ExecutorPageNode", null, new ActionItemClick(CreateExecutorPageSet_Click)));
                return menu.AsReadOnly();
            }
        }

        private void CreateExecutor_Click() {
            try {
                var cm = ConnectionManager.getInstance();
                var session = cm.GuiSession;
                var c = session.getCommandInstance("Kernel", "createExecutor");
                // Two commands run in sequence: createExecutor returns the new executor's ID, and
                // only a non-empty ID is then added to this page.
                var createdExec = c.execute() as string;
                if (!string.IsNullOrEmpty(createdExec)) {
                    c = session.getCommandInstance("Kernel", "addExecutorToExecutorPage");
                    c.execute(ExecutorPage.ID, new string[] { createdExec });
                }
            }
            catch (NotConnectedException) { }
        }

        private void CreateExecutorPageSet_Click() {
            try {
                var cm = ConnectionManager.getInstance();
                var session = cm.GuiSession;
                var c = session.getCommandInstance("Kernel", "createExecutorPageSet");
                // The kernel command receives this page's ID; no result is read.
                c.execute(this.ExecutorPage.ID);
            }
            catch (NotConnectedException) { }
        }
        #endregion

        /// <summary>
        /// Serialises refreshes so that the remove, reorder and add phases of one call never
        /// interleave with another call's.
        /// </summary>
        private readonly object refreshExecutorsLock = new object();
        public void RefreshExecutors() {

            lock (refreshExecutorsLock) {
                // Target child IDs in page order, built through ExecutorNode.CreateID from each
                // executor ID and this node's ID so they can be matched against SubNodes IDs.
                List<string> execIDs = this.ExecutorPage.GUIExecutors.Select(c => ExecutorNode.CreateID(c.ID, this.ID)).ToList();

                // remove execs, that are no longer contained in execIDs
                for (int i = this.SubNodes.Count - 1; i >= 0; i--) {
                    // Walking backwards keeps the indices of not yet visited nodes valid while
                    // nodes are removed.
                    var subNode = this.SubNodes[i];
                    if (!execIDs.Contains(subNode.ID)) RemoveSubNode(subNode, true);
                }

                // order execs.
                for (int i = 0; i < this.SubNodes.Count; i++) {
                    // Each remaining node is looked up in the target list from its own position
                    // onward and, if found at a later index, moved there.
                    var subNode = this.SubNodes[i];
                    for (int j = i; j < execIDs.Count; j++) {
                        if (subNode.ID.Equals(execIDs[j])) {
                            if (i != j) MoveSubNode(j, subNode);
                            break;
                        }
                    }
                }

                // add new exec nodes.
                for (int i = this.SubNodes.Count; i < execIDs.Count; i++) {
                    // Executors at positions from the current child count onward get new
                    // ExecutorNode children, appended in page order with this node's ID as parent
                    // ID.
                    var executor = ExecutorPage.GUIExecutors[i];
                    AddSubNode(new ExecutorNode(executor, this.ID));
                }
            }
        }

        protected override void OnInTreeChanged() {
            base.OnInTreeChanged();
            // Handlers are attached while the node is in the tree and detached when it leaves.
            AssignEvents(this.InTree);
        }
        private void AssignEvents(bool register) {
            // Detaching first means a handler is never attached twice across repeated calls, and
            // with register false all four stay detached.
            this.ExecutorPage.NameChanged -= OnPageNameChanged;
            this.ExecutorPage.ExecutorListChanged -= OnExecutorListChanged;
            this.ExecutorPage.FacadeParameterChanged -= OnParameterChanged;
            this.ExecutorPage.ParameterChanged -= OnParameterChanged;
            if (register) {
                this.ExecutorPage.NameChanged += OnPageNameChanged;
                this.ExecutorPage.ExecutorListChanged += OnExecutorListChanged;
                this.ExecutorPage.FacadeParameterChanged += OnParameterChanged;
                this.ExecutorPage.ParameterChanged += OnParameterChanged;
            }
        }

        private void OnParameterChanged(object sender, string parameterName, object newValue) {
            // Only ColCount and UIOrderIndex changes are forwarded, both as SubnodeUIDetails
            // carrying the new value; other parameters are ignored.
            if (parameterName == "ColCount") this.OnNodePropertyChanged(this, ENodeChangedProperty.SubnodeUIDetails, newValue);
            else if (parameterName == "UIOrderIndex") this.OnNodePropertyChanged(this, ENodeChangedProperty.SubnodeUIDetails, newValue);
        }

        private void OnPageNameChanged(object sender, string newName) {
            this.OnNodePropertyChanged(this, ENodeChangedProperty.Name, newName);
        }

        private void OnExecutorListChanged(object sender, ReadOnlyCollection<IExecutorFacade> list) {
            // Any change to the page's executor list triggers a full resync of the children.
            RefreshExecutors();
        }

        public static string CreateID(string groupId, string otherParentId) {
            // "P1" and "E7" give "P1#E7"; a null otherParentId concatenates as empty, giving
            // "#E7".
            return otherParentId + '#' + groupId;
        }
    }
}
