/*
 * Lists the project's cuelist groups under a project explorer branch, following the same pattern
 * as ExecutorBranch. loadProjectFromKernel adds one SceneListGroupNode per group, and the
 * ScenelistGroupChanged handler attached in connectionEstablished adds or removes nodes as the
 * kernel reports creations and deletions. A detail column shows how many cuelists each group
 * holds. CanDrop accepts cuelist groups directly, and otherwise walks groups and directories so
 * that it can accept drops made only of cuelists. Unlike ExecutorBranch, connectionEstablished and
 * the change handler here do not catch NotConnectedException.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.GuiActions;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.ProjectExplorer;
using org.symefen.lumos.Kernel.Command;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.ProjectExplorer.TreeBranches {
    class SceneListGroupBranch : AbstractExplorerBranch {
        public SceneListGroupBranch() : base("Cuelist Groups", T._("Cuelist Groups")){
            // The flags are combined, so groups can be sorted by time or by name.
            AllowedNodeSorting = ENodeSorting.Time | ENodeSorting.Name;
        }

        public override string ImageKey {
            get{ return KnownIcons.SCENELISTGROUP + "_16"; }
        }

        public override EDisplayMode ShowSubNodesMode {
            get{
                return EDisplayMode.ALWAYS;
            }
        }

        /// <summary>
        /// Returns true for any node passed in.
        /// </summary>
        public override bool getEditLableOnAdd( IProjectExplorerNode node ) {
            return true;
        }

        public override IEnumerable<TextBlock> Description {
            get {
                yield return new TextBlock() {
                    Text = T._("The \"{0}\" branch contains all cuelist groups in the project. Cuelists can be added by Drag & Drop.", DisplayName)
                };
            }
        }

        /// <summary>
        /// The single headline matches the single value GetDetailInfoInternal returns for group
        /// nodes.
        /// </summary>
        protected override IEnumerable<string> DetailHeadlinesInternal {
            get { return new string[] { T._("Number of cuelists") }; }
        }

        /// <summary>
        /// For a group node the value is the count of cuelists in its ScenelistGroup, for example
        /// "3" for a group with three cuelists. Any other node is left to the base class.
        /// </summary>
        protected override IEnumerable<string> GetDetailInfoInternal( IProjectExplorerNode node ) {
            if (node is SceneListGroupNode) {
                var slgNode = (SceneListGroupNode)node;
                return new string[] { slgNode.ScenelistGroup.GUISceneLists.Count.ToString() };
            }else{
                return base.GetDetailInfoInternal(node);
            }
        }

        public override EPropertiesMode PropertiesMode {
            get{
                return EPropertiesMode.ALWAYS;
            }
        }

        /// <summary>
        /// Reads the project default configuration under "CuelistGroup" and returns null when
        /// NotConnectedException is caught.
        /// </summary>
        public override IConfigurable PropertiesElement {
            get{
                try{
                    var guiSession = ConnectionManager.getInstance().GuiSession;
                    return guiSession.GetProjectDefaultConfiguration("CuelistGroup");
                }catch(NotConnectedException ex){
                    return null;
                }
            }
        }

        /// <summary>
        /// No exception is caught here, so anything thrown while getting the session reaches the
        /// caller after the base setup has already run.
        /// </summary>
        public override void connectionEstablished() {
            base.connectionEstablished();
            var session = ConnectionManager.getInstance().GuiSession;
            session.SceneListGroupChanged += OnSceneListGroupChanged;
        }

        public override void connectionClosing() {
            base.connectionClosing();
            var session = ConnectionManager.getInstance().GuiSession;
            if (session != null) session.SceneListGroupChanged -= OnSceneListGroupChanged;
        }

        public override void loadProjectFromKernel( ) {
            var mainFacade = ConnectionManager.getInstance().GuiSession;
            foreach (var scenelistgrp in mainFacade.SceneListGroups)
                AddSubNode( new SceneListGroupNode( scenelistgrp ) );
        }

        #region ENTITY_MGT
        #region EVENTHANDLING
        /// <summary>
        /// Uses ScenelistGroupChangedMessage change types and e.ID. CREATED looks the group up and
        /// adds a node, DELETED removes it by ID, and other types are ignored.
        /// </summary>
        void OnSceneListGroupChanged( object sender, Facade.SceneList.ScenelistGroupChangedEventArgs e ) {
            switch ( e.Type ) {
                case org.symefen.lumos.Kernel.Messaging.Message.ScenelistGroupChangedMessage.EChangeType.CREATED: {
                        var mainFacade = ConnectionManager.getInstance().GuiSession;
                        var scenelistgrp = mainFacade.GetSceneListGroupByID( e.ID );
                        AddSubNode( new SceneListGroupNode( scenelistgrp ) );
                        break;
                    }
                case org.symefen.lumos.Kernel.Messaging.Message.ScenelistGroupChangedMessage.EChangeType.DELETED:
                    RemoveRecursive( e.ID );
                    break;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Builds a new read-only list on each read, holding the single Create Cuelist Group action
        /// with display type ALL.
        /// </summary>
        public override ReadOnlyCollection<ActionItemMetadata> MenuItems{
            get{ 
                return new List<ActionItemMetadata>(){
                    new ActionItemMetadata("ActCreateScenelistGroup", ID, T._("Create Cuelist Group"), KnownIcons.SCENELISTGROUP + "_add_16", EActionItemDisplayType.ALL, 0, "0_SceneListGroupBranch", null, CreateScenelistGroup_Click ),  
                }.AsReadOnly();
            }
        }

        /// <summary>
        /// Accepts the drop when the base check for SceneListGroupNode succeeds. Otherwise each
        /// node is checked in turn. A group passes when the base check accepts all its sub nodes as
        /// SceneListNode, a directory passes when this method accepts its sub nodes, and any other
        /// node fails. For example, [group, executor node] fails as soon as the executor node is
        /// reached.
        /// </summary>
        public override bool CanDrop(params IProjectExplorerNode[] nodes) {
            var retval = base.CanDrop<SceneListGroupNode>(nodes);
            if(!retval){
                var dragScenelist = true;
                // The & does not short-circuit, but the loop still ends as soon as dragScenelist
                // turns false. With an empty array the loop never runs and dragScenelist stays
                // true.
                for(var i = 0; i < nodes.Length & dragScenelist; i++){
                    var node = nodes[i];
                    if(node is SceneListGroupNode) dragScenelist &= base.CanDrop<SceneListNode>( ((SceneListGroupNode)node).SubNodes.ToArray() );
                    else if(node is DirectoryNode) dragScenelist &= CanDrop( ((DirectoryNode)node).SubNodes.ToArray() );
                    else dragScenelist = false;
                }
                // The result is true only if the base check passed or every node passed the walk
                // above.
                retval |= dragScenelist;
            }
            return retval;
        }

        #region ACTION_COMMANDS
        /// <summary>
        /// Runs the kernel's createScenelistGroup command and casts its result to string. The new
        /// node appears through the CREATED message, not here.
        /// </summary>
        private void CreateScenelistGroup_Click(){
            try{
                var mainFacade = ConnectionManager.getInstance().GuiSession;
                var createScenelistCommand = mainFacade.getCommandInstance( "Kernel", "createScenelistGroup" );
                var id = (string)createScenelistCommand.execute();
            }catch(NotConnectedException) {
            }
        }
        #endregion
    }
}
