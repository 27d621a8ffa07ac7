/*
 * Shows the kernel's executors as sub nodes of a project explorer branch. loadProjectFromKernel
 * adds one ExecutorNode per executor from the GUI session. Once connectionEstablished has attached
 * OnExecutorChanged, the kernel's CREATED and DELETED messages add or remove single nodes. The
 * context menu's create action only sends a kernel command, and the new node appears through the
 * CREATED event rather than through the click. Most members that reach the session catch
 * NotConnectedException and then do nothing or return null.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Forms;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.Executor;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.GuiActions;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.ProjectExplorer;
using org.symefen.lumos.Kernel.Command;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.ProjectExplorer.TreeBranches {
    class ExecutorBranch : AbstractExplorerBranch {
        /// <summary>
        /// The first argument is the fixed branch name and the second is its translated display
        /// name.
        /// </summary>
        public ExecutorBranch() : base("Executor", T._("Executor")){
            // Executors can be sorted by name only.
            AllowedNodeSorting = ENodeSorting.Name; 
        }

        public override string ImageKey {
            get { return "cube_grey"; }
        }

        /// <summary>
        /// Yields a single text block, with {0} filled from DisplayName.
        /// </summary>
        public override IEnumerable<TextBlock> Description { 
            get {
                yield return new TextBlock() {
                    Text = T._("The \"{0}\" branch contains all executors. They can be used to control cuelists. You can assign a cuelist to an executor using Drag & Drop. You can assign an executor to an executor page using Drag & Drop as well.", DisplayName)
                };
            }
        }
        
        /// <summary>
        /// Returns the project's default configuration stored under "Executor", shown as the
        /// branch's properties. It is null when NotConnectedException is caught, so callers must
        /// accept null.
        /// </summary>
        public override IConfigurable PropertiesElement {
            get{
                try{
                    var guiSession = ConnectionManager.getInstance().GuiSession;
                    return guiSession.GetProjectDefaultConfiguration("Executor");
                }catch(NotConnectedException ex){
                    return null;
                }
            }
        }

        public override EPropertiesMode PropertiesMode {
            get{
                return EPropertiesMode.ALWAYS;
            }
        }

        public override EDisplayMode ShowSubNodesMode {
            get{
                return EDisplayMode.ALWAYS;
            }
        }

        /// <summary>
        /// Subscribes after the base setup. If NotConnectedException is caught, no handler is
        /// attached and the branch gets no live updates until the next call.
        /// </summary>
        public override void connectionEstablished() {
            base.connectionEstablished();
            try{
                var session = ConnectionManager.getInstance().GuiSession;
                session.ExecutorChanged += OnExecutorChanged;
            } catch(NotConnectedException) { }
        }

        /// <summary>
        /// Detaches the handler added in connectionEstablished, guarding against both a null
        /// session and NotConnectedException.
        /// </summary>
        public override void connectionClosing() {
            base.connectionClosing();
            try{
                var session = ConnectionManager.getInstance().GuiSession;
                if (session != null) session.ExecutorChanged -= OnExecutorChanged;
            } catch(NotConnectedException) { }
        }

        /// <summary>
        /// Catches no NotConnectedException, so it expects an open connection. It only adds nodes
        /// and removes none.
        /// </summary>
        public override void loadProjectFromKernel( ) {
            var mainFacade = ConnectionManager.getInstance().GuiSession;
            foreach (var executor in mainFacade.Executors)
                AddSubNode( new ExecutorNode( executor ) );
        }

        #region ENTITY_MGT
        #region EVENTHANDLING
        /// <summary>
        /// CREATED fetches the executor by e.ExecutorID and adds a node for it, and DELETED removes
        /// the matching node by the same ID. All other change types are ignored.
        /// </summary>
        void OnExecutorChanged( object sender, ExecutorChangedEventArgs e ) {
            switch ( e.Type ) {
                case org.symefen.lumos.Kernel.Messaging.Message.AbstractChangedMessage.EChangeType.CREATED: {
                        try{
                            var mainFacade = ConnectionManager.getInstance().GuiSession;
                            var exe = mainFacade.GetExecutorByID( e.ExecutorID );
                            AddSubNode( new ExecutorNode( exe ) );
                        }catch(NotConnectedException) { }
                        break;
                    }
                case org.symefen.lumos.Kernel.Messaging.Message.AbstractChangedMessage.EChangeType.DELETED:
                    RemoveRecursive( e.ExecutorID );
                    break;
            }
        }
        #endregion
        #endregion

        /// <summary>
        /// Accepts a drop only when the base check for ExecutorNode items succeeds.
        /// </summary>
        public override bool CanDrop(params IProjectExplorerNode[] nodes) {
            return base.CanDrop<ExecutorNode>(nodes);
        }

        /// <summary>
        /// Builds a new read-only list on each read, holding the single Create Executor action
        /// bound to this branch's ID and CreateExecutor_Click and shown as MENU.
        /// </summary>
        public override ReadOnlyCollection<ActionItemMetadata> MenuItems {
            get{ return new List<ActionItemMetadata>(){
                        new ActionItemMetadata("ActCreateExecutorEB", ID, T._("Create Executor"), ImageKey, EActionItemDisplayType.MENU, 0, "0_ExecutorBranch", null, CreateExecutor_Click ),  
                }.AsReadOnly();
            }
        }

       #region ACTION_COMMANDS
        /// <summary>
        /// Runs the kernel's createExecutor command and ignores its result. The tree changes only
        /// when OnExecutorChanged receives the CREATED message.
        /// </summary>
        private void CreateExecutor_Click( ){
            try{
                var mainFacade = ConnectionManager.getInstance().GuiSession;
                var createCommand = mainFacade.getCommandInstance( "Kernel", "createExecutor" );
                createCommand.execute( );
            }catch(NotConnectedException) {
            }
        }
        #endregion
    }
}
