/*
 * Wraps one SoftdeskModel as a project-explorer node that can be renamed. Its ID and display name
 * are read from the model each time, and a rename writes the new name back into the model.
 * Deleting the node, double-clicking it and its context-menu entries all forward to the
 * SoftdeskManager singleton with this node's model or ID.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;

using Lumos.GUI.GuiActions;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.Windows.Softdesk.PE {
    internal class SoftdeskNode: AbstractGuiExplorerNode {
        /// <summary>
        /// Set once in the constructor; ID and DisplayName always read its current values.
        /// </summary>
        private readonly SoftdeskModel _model;

        public SoftdeskNode( SoftdeskModel model ) :
            base( KnownIcons.SOFTDESK ) {
            _model = model;
        }

        public SoftdeskModel AttachedSoftdesk {
            get {
                return _model;
            }
        }

        public override string ContentFQN {
            get {
                return null;
            }
        }

        public override string ID {
            get {
                return _model.SoftdeskID;
            }
        }

        public override bool SetNameAllowed {
            get {
                return true;
            }
        }

        public override string DisplayName {
            get {
                return _model.SoftdeskName;
            }
            set {
                // A rename in the explorer changes the shared model directly, with no copy in
                // between.
                _model.SoftdeskName = value;
            }
        }

        public override bool deleteItem( ) {
            // Returns true as soon as the manager has been called, whatever the deletion outcome.
            SoftdeskManager.getInstance( ).DeleteSoftdesk( ID );

            return true;
        }

        public override void nodeDoubleClick( ) {
            // A new softdesk, or either Shift key held, opens the designer. For example, an
            // existing softdesk double-clicked without Shift goes to Open_Click.
            if( AttachedSoftdesk.IsNew || Keyboard.IsKeyDown( Key.LeftShift ) || Keyboard.IsKeyDown( Key.RightShift ) ) {
                OpenInDesigner_Click( );
            } else {
                Open_Click( );
            }
        }

        public override ReadOnlyCollection<ActionItemMetadata> MenuItems {
            get {
                // Both entries share the "1_Softdesk" group and are ordered 0 and 1. Only the open
                // entry has an icon.
                var res = new List<ActionItemMetadata> {
                    new ActionItemMetadata( "ActOpenSoftdesk", ID, T._( "Open Softdesk" ), ImageKey, EActionItemDisplayType.CONTEXT_MENU, 0,
                        "1_Softdesk",
                        null, Open_Click, null, null ),
                    new ActionItemMetadata( "ActOpenInDesigner", ID, T._( "Open in Designer" ), null,
                        EActionItemDisplayType.CONTEXT_MENU, 1,
                        "1_Softdesk", null, OpenInDesigner_Click, null, null )
                };

                return res.AsReadOnly( );
            }
        }
        
        private void OpenInDesigner_Click( ) {
            SoftdeskManager.getInstance( ).DesignSoftdesk( AttachedSoftdesk );
        }

        private void Open_Click( ) {
            SoftdeskManager.getInstance( ).OpenSoftdesk( AttachedSoftdesk, false );
        }
    }
}
