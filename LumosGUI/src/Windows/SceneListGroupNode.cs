/*
 * Represents a scene list group as a project-explorer tree node whose children are SceneListNode
 * entries for the group's scene lists. Copy, delete and adding dropped scene lists are sent to the
 * kernel as named commands through the GUI session, and a NotConnectedException silently cancels
 * them. RefreshSceneLists rebuilds every child from the facade's GUISceneLists; it runs at
 * construction, after a drop and on each scene-list list change. Facade events are subscribed only
 * while the node is in the tree, and colour, BPM, loop count and play mode changes are reported as
 * SubnodeUIDetails updates.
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
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.Windows.ProjectExplorer.TreeBranches;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;

using org.symefen.lumos.Kernel.SceneList;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;


namespace Lumos.GUI.Windows {
    internal class SceneListGroupNode : AbstractGuiExplorerNode {
        private readonly ISceneListGroupFacade sceneListGroup;

        #region Constructors

        public SceneListGroupNode(ISceneListGroupFacade sceneListGroup) : base(KnownIcons.SCENELISTGROUP) {
            this.sceneListGroup = sceneListGroup;
            // DisplayName and ID are read and discarded before the scene lists are loaded.
            var temp = this.DisplayName;
            temp = this.ID;

            // get scenelists
            RefreshSceneLists();
        }
        #endregion

        #region ISceneListGroupPage-Members

        public ISceneListGroupFacade ScenelistGroup {
            get { return sceneListGroup; }
        }

        public override string ID {
            get { return sceneListGroup.ID; }
        }

        public override string ContentFQN {
            get { return sceneListGroup.FQN; }
        }

        public override ENodeOptions NodeOptions {
            get {
                // Copy is added regardless of which branch holds the node.
                return base.NodeOptions | ENodeOptions.Copy;
            }
        }

        public override bool SetNameAllowed {
            get { return true; }
        }

        public override string DisplayName {
            get { return sceneListGroup.Name; }
            // The name is kept on the facade; the node stores none of its own.
            set { if (SetNameAllowed) { sceneListGroup.Name = value; } }
        }



        public override EPropertiesMode PropertiesMode {
            get { return EPropertiesMode.Properties; }
        }

        public override IConfigurable PropertiesElement {
            get { return sceneListGroup; }
        }

        public override void copy() {
            try {
                var cm = ConnectionManager.getInstance();
                var session = cm.GuiSession;
                var c = session.getCommandInstance("Kernel", "copyScenelistGroup");
                // The kernel returns the copy's ID or null; the copy then gets a "Copy of ..."
                // name picked by NextName against all existing group names.
                string result = (string)c.execute(sceneListGroup.ID);

                if (result != null) {
                    var lg = session.GetSceneListGroupByID(result);
                    lg.Name = LumosTools.NextName(session.SceneListGroups.Select((g) => g.Name), T._("Copy of {0}", sceneListGroup.Name));
                }
            }
            catch (NotConnectedException) { }
        }

        public override bool deleteItem() {
            // No parent-branch check here: deletion is attempted wherever the node sits, and false
            // comes back when the session is not connected.
            try {
                var cm = ConnectionManager.getInstance();
                var session = cm.GuiSession;
                var c = session.getCommandInstance("Kernel", "deleteScenelistGroup");
                bool? result = (bool?)c.execute(sceneListGroup.ID);

                return result != true;
            }
            catch (NotConnectedException) { }

            return false;
        }
        #endregion


        public override ReadOnlyCollection<ActionItemMetadata> MenuItems {
            get {
                List<ActionItemMetadata> menu = new List<ActionItemMetadata>();
                // The group offers no context-menu entries.
                return menu.AsReadOnly();
            }
        }

        public override bool CanDrop(params IProjectExplorerNode[] nodes) {

            if (nodes == null) return false;

            // Drops are accepted only under a SceneListGroupBranch; a SceneListNode is rejected if
            // a scene list with the same ID is already in the group, and the loop stops at the
            // first rejection.
            bool all = ParentBranch is SceneListGroupBranch;

            for (int i = 0; i < nodes.Length && all; i++) {

                IProjectExplorerNode n = nodes[i];
                if (n is SceneListNode) {
                    var sln = (SceneListNode)n;
                    all &= !sceneListGroup.GUISceneLists.Any(c => c.ID.Equals(sln.Scenelist.ID));
                }
                else all &= base.CanDrop(n);
            }
            return all;
        }


        public override void DropNode(params IProjectExplorerNode[] nodes) {

            // check nodes.
            if (!CanDrop(nodes)) return;

            // Only scene lists not yet in the group are sent, together with the group ID in one
            // command; if none remain, nothing is sent.
            string[] ids = (from c in nodes.OfType<SceneListNode>()
                            where !sceneListGroup.GUISceneLists.Any(d => d.ID.Equals(c.Scenelist.ID))
                            select c.Scenelist.ID).ToArray();

            if (ids.Length != 0) {
                try {
                    var cm = ConnectionManager.getInstance();
                    var session = cm.GuiSession;
                    var c = session.getCommandInstance("Kernel", "addScenelistToScenelistGroup");
                    c.execute(sceneListGroup.ID, ids);
                    // refresh SLs
                    RefreshSceneLists();
                }
                catch (NotConnectedException) { }
            }
        }

        private readonly object refreshScenelistsLock = new object();
        public void RefreshSceneLists() {
            lock (refreshScenelistsLock) {
                // The list is captured before clearing, then every child is recreated, so existing
                // SceneListNode instances are replaced rather than reused; each new node gets this
                // group's ID as parent ID.
                ReadOnlyCollection<ISceneListFacade> ids = this.sceneListGroup.GUISceneLists;
                this.ClearSubNodes();

                foreach (var item in ids) {
                    AddSubNode(new SceneListNode(item, this.ID));
                }
            }
        }

        protected override void OnInTreeChanged() {
            base.OnInTreeChanged();
            // Handlers follow InTree: attached while the node is in the tree, detached otherwise.
            AssignEvents(this.InTree);
        }

        private void AssignEvents(bool register) {
            // Detaching all four first keeps any handler from being attached twice across repeated
            // calls.
            this.sceneListGroup.NameChanged -= OnScenelistGroupNameChanged;
            this.sceneListGroup.PropertyChanged -= SceneListGroup_PropertyChanged;
            this.sceneListGroup.SceneListGroupChanged -= SceneListGroup_SceneListGroupChanged;
            this.sceneListGroup.SceneListListChanged -= SceneListGroup_SceneListListChanged;

            if (register) {
                this.sceneListGroup.NameChanged += OnScenelistGroupNameChanged;
                this.sceneListGroup.PropertyChanged += SceneListGroup_PropertyChanged;
                this.sceneListGroup.SceneListGroupChanged += SceneListGroup_SceneListGroupChanged;
                this.sceneListGroup.SceneListListChanged += SceneListGroup_SceneListListChanged;
            }
        }

        private void SceneListGroup_SceneListGroupChanged(object sender, ScenelistGroupChangedEventArgs args) {
            // Colour, BPM and loop count changes are reported as SubnodeUIDetails with an empty
            // value; other change types are ignored.
            switch (args.Type) {
                case ScenelistGroupChangedMessage.EChangeType.ColourChanged:
                case ScenelistGroupChangedMessage.EChangeType.BPMChanged:
                case ScenelistGroupChangedMessage.EChangeType.LoopCountChanged:
                    this.OnNodePropertyChanged(this, ENodeChangedProperty.SubnodeUIDetails, string.Empty);
                    break;
            }
        }

        private void SceneListGroup_PropertyChanged(object sender, PropertyChangedEventArgs args) {
            switch (args.PropertyName) {
                // Only PlayMode is forwarded, in the same way as the group change types above.
                case "PlayMode":
                    this.OnNodePropertyChanged(this, ENodeChangedProperty.SubnodeUIDetails, string.Empty);
                    break;
            }
        }


        private void OnScenelistGroupNameChanged(object sender, string newName) {
            this.OnNodePropertyChanged(this, ENodeChangedProperty.Name, newName);
        }

        private void SceneListGroup_SceneListListChanged(object sender, IEnumerable<ISceneListFacade> list) {
            // Any change to the group's scene lists rebuilds all children.
            RefreshSceneLists();
        }
    }
}
