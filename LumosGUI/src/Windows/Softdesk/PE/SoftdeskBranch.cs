/*
 * Lists softdesks in the project explorer, keeping its child nodes in step with events raised by
 * the SoftdeskManager singleton. The constructor subscribes to the added and removed events. Each
 * added softdesk becomes a SoftdeskNode, and a removal drops the node whose ID matches the
 * softdesk's ID. The branch menu offers one action, which asks the manager to create a softdesk.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using Lumos.GUI.GuiActions;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.Softdesk.PE {
    internal class SoftdeskBranch: AbstractExplorerBranch {
        public SoftdeskBranch( ) :
            base( "Softdesk", T._( "Softdesk" ) ) {
            // Child softdesk nodes are kept in alphabetical order.
            AllowedNodeSorting = ENodeSorting.ALPHA;

            var manager = SoftdeskManager.getInstance( );
            // Handlers are attached only here, so this branch only gets nodes for softdesks
            // announced after it is constructed.
            manager.SoftdeskAdded += OnSoftdeskAdded;
            manager.SoftdeskRemoved += OnSoftdeskRemoved;
        }

        public override string ImageKey {
            get {
                // The "_16" suffix picks the 16-pixel size of the branch icon.
                return KnownIcons.SOFTDESK_BRANCH + "_16";
            }
        }

        public override void loadProjectFromKernel( ) {
            // Done from SoftdeskManager
        }

        public override ReadOnlyCollection<ActionItemMetadata> MenuItems {
            get {
                // The softdesk is WPF, which Mono doesn't have (as in the Windows menu).
                if ( LumosLIB.Tools.OSTools.IsRunningOnMono )
                    return new List<ActionItemMetadata>( ).AsReadOnly( );
                // The single toolbar entry calls CreateSoftdeskClicked, which forwards to the
                // manager.
                var res = new List<ActionItemMetadata> {
                    new ActionItemMetadata( "ActCreateSoftdesk", ID,
                        T._( "Create Softdesk" ),
                        KnownIcons.SOFTDESK + "_add_16",
                        EActionItemDisplayType.TOOL_STRIP, 0, "0_SoftdeskBranch", null,
                        CreateSoftdeskClicked, null, null )
                };

                return res.AsReadOnly( );
            }
        }
        private void CreateSoftdeskClicked( ) {
            SoftdeskManager.getInstance( ).CreateSoftdesk( );
        }

        private void OnSoftdeskAdded( object sender, SoftdeskEventArgs args ) {
            var objNode = new SoftdeskNode( args.Softdesk );
            AddSubNode( objNode );
        }

        private void OnSoftdeskRemoved( object sender, SoftdeskEventArgs args ) {
            // Lookup is by SoftdeskID, the same value SoftdeskNode returns as its ID, so the
            // matching node and anything under it are removed.
            RemoveRecursive( args.Softdesk.SoftdeskID );
        }

        public override bool CanDrop( params IProjectExplorerNode[] nodes ) {
            // Passes the check to the base generic overload with SoftdeskNode as the type
            // argument.
            return CanDrop<SoftdeskNode>( nodes );
        }
    }
}
