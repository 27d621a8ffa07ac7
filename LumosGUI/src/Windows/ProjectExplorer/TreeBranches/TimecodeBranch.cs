/*
 * Presents the project's timecodes as a project explorer branch that can be sorted by name or
 * type. loadProjectFromKernel adds one TimecodeNode per timecode. The TimecodeChanged handler
 * attached in connectionEstablished adds nodes on CREATED and removes them on DELETED, while
 * parameter changes leave the tree as it is. A detail column shows each timecode's number of
 * tracks, taken from its sub node count. The branch never accepts drops, and its Create Timecode
 * action only sends a kernel command, whose CREATED message then adds the node.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.GuiActions;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.ProjectExplorer;
using org.symefen.lumos.Kernel.Command;
using Lumos.GUI.Windows.ProjectExplorer.TreeNodes;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.ProjectExplorer.TreeBranches {
    class TimecodeBranch : AbstractExplorerBranch {
        public TimecodeBranch() : base("Timecode", T._("Timecode")){
            // The flags are combined, so sorting by name and by type are both offered.
            AllowedNodeSorting = ENodeSorting.Name | ENodeSorting.Type; 
        }
        public override string ImageKey {
            get{ return KnownIcons.TIMECODE + "_16"; }
        }

        /// <summary>
        /// Yields a single text block, with {0} filled from DisplayName.
        /// </summary>
        public override IEnumerable<TextBlock> Description {
            get {
                yield return new TextBlock() {
                    Text = T._("The \"{0}\" branch contains all timecodes. They can be used to control audiofiles, cuelists or executors and more.", DisplayName)
                };
            }
        }

        public override EDisplayMode ShowSubNodesMode {
            get {
                return EDisplayMode.ALWAYS;
            }
        }

        /// <summary>
        /// Returns the default configuration stored under "Timecode", or null when
        /// NotConnectedException is caught.
        /// </summary>
        public override IConfigurable PropertiesElement {
            get{
                try{
                    var guiSession = ConnectionManager.getInstance().GuiSession;
                    return guiSession.GetProjectDefaultConfiguration("Timecode");
                }catch(NotConnectedException ex){
                    return null;
                }
            }
        }

        public override EPropertiesMode PropertiesMode {
            get { return EPropertiesMode.ALWAYS; }
        }

        /// <summary>
        /// Returns false for any node, the opposite of SceneListGroupBranch.
        /// </summary>
        public override bool getEditLableOnAdd( IProjectExplorerNode node ) {
            return false;
        }

        /// <summary>
        /// Catches no NotConnectedException, so any exception reaches the caller after the base
        /// setup has run.
        /// </summary>
        public override void connectionEstablished() {
            base.connectionEstablished();
            var session = ConnectionManager.getInstance().GuiSession;
            session.TimecodeChanged += onTimecodeChanged;
        }

        /// <summary>
        /// Removes the handler added in connectionEstablished. The null check skips the removal
        /// when there is no session.
        /// </summary>
        public override void connectionClosing() {
            base.connectionClosing();
            var session = ConnectionManager.getInstance().GuiSession;
            if (session != null) session.TimecodeChanged -= onTimecodeChanged;
        }

        /// <summary>
        /// The single headline matches the single value GetDetailInfoInternal returns for timecode
        /// nodes.
        /// </summary>
        protected override IEnumerable<string> DetailHeadlinesInternal {
            get { return new string[] { T._("Number of tracks") }; }
        }

        /// <summary>
        /// Counts the node's sub nodes as tracks, so a timecode node with four children shows "4".
        /// Nodes that are not timecodes are handled by the base class.
        /// </summary>
        protected override IEnumerable<string> GetDetailInfoInternal( IProjectExplorerNode node ) {
            if (node is TimecodeNode) {
                var tcNode = (TimecodeNode)node;
                return new string[] { tcNode.SubNodes.Count.ToString() };
            }else{
                return base.GetDetailInfoInternal(node);
            }
        }

        /// <summary>
        /// Catches no exception, so it expects an open connection. It adds nodes without removing
        /// existing ones.
        /// </summary>
        public override void loadProjectFromKernel( ) {
            var mainFacade = ConnectionManager.getInstance().GuiSession;
            foreach (var timecode in mainFacade.Timecodes)
                AddSubNode( new TimecodeNode( timecode ) );
        }

        #region ENTITY_MGT
        #region EVENTHANDLING
        /// <summary>
        /// CREATED looks the timecode up by e.ID and adds a node, and DELETED removes it by the
        /// same ID.
        /// </summary>
        void onTimecodeChanged( object sender, Facade.Timecode.TimecodeChangedEventArgs e ) {
            switch ( e.Type ) {
                case org.symefen.lumos.Kernel.Messaging.Message.AbstractChangedMessage.EChangeType.CREATED: {
                        var mainFacade = ConnectionManager.getInstance().GuiSession;
                        var timecode = mainFacade.GetTimecodeByID( e.ID );
                        AddSubNode( new TimecodeNode( timecode ) );
                        break;
                    }
                case org.symefen.lumos.Kernel.Messaging.Message.AbstractChangedMessage.EChangeType.DELETED:
                    RemoveRecursive( e.ID );
                    break;
                // Parameter changes leave the tree untouched, and any type not listed is ignored
                // as well.
                case org.symefen.lumos.Kernel.Messaging.Message.AbstractChangedMessage.EChangeType.PARAMETER_CHANGED:
                    break;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Builds a new read-only list on each read, holding the single Create Timecode action with
        /// display type ALL.
        /// </summary>
        public override ReadOnlyCollection<ActionItemMetadata> MenuItems {
            get{ return new List<ActionItemMetadata>(){
                    new ActionItemMetadata("ActCreateTimecode", ID, T._("Create Timecode"), KnownIcons.TIMECODE + "_add_16", EActionItemDisplayType.ALL, 1, "0_TimecodeBranch", null, CreateTimecode_Click ),
                }.AsReadOnly();
            }
        }

        #region ACTION_COMMANDS
        /// <summary>
        /// Runs the kernel's createTimecode command and ignores the result. The node is added only
        /// by onTimecodeChanged.
        /// </summary>
        private void CreateTimecode_Click(){
            try{
                var mainFacade = ConnectionManager.getInstance().GuiSession;
                var createCommand = mainFacade.getCommandInstance( "Kernel", "createTimecode" );
                createCommand.execute( );
            }catch(NotConnectedException) {
            }
        }
        #endregion

        /// <summary>
        /// Rejects every drop, whatever nodes are offered.
        /// </summary>
        public override bool CanDrop(params IProjectExplorerNode[] nodes) {
            return false;
        }
    }
}
