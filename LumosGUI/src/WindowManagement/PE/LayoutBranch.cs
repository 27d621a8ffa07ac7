/*
 * Project-explorer branch that groups window-layout nodes, lists sub-branches before leaves and
 * refuses new directories. Its description text goes through the translation helper. It can
 * collect the WindowLayout of every LayoutNode at any depth below it, and clearing disposes each
 * of those layouts before removing all sub-nodes.
 */
using System.Collections.Generic;
using System.Linq;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using System.Collections;
using LumosLIB.Tools.I18n;

namespace Lumos.GUI.WindowManagement.PE {
    class LayoutBranch : AbstractExplorerBranch {

        public LayoutBranch()
            : base("Layouts", T._("Layouts")) {

            AllowedNodeSorting = ENodeSorting.BRANCHES_BEFORE_LEAFS;
        }

        public override string ImageKey {
            get {
                return "windows_16";
            }
        }

        public override IEnumerable<TextBlock> Description {
            get {
                yield return new TextBlock() {
                    Text = T._("The \"{0}\" branch contains all window layouts in your project. " +
                               "You can save new layouts in \"{1}\" --> \"{2}\" --> \"{3}\".",
                               DisplayName, T._("Settings"), T._("Layout"), T._("Save Current Layout"))
                };

            }
        }

        public override bool CanAddDir {
            get {
                return false;
            }
        }

        public override void loadProjectFromKernel() {

        }

        internal IEnumerable<WindowLayout> AllLayouts {
            get {
                // ToList takes a snapshot, so ClearLayouts disposes a fixed list rather than
                // walking the live tree while it changes.
                return SubNodes.Traverse(c => c.SubNodes).OfType<LayoutNode>().Select(c => c.Layout).ToList();
            }
        }

        internal void ClearLayouts() {
            foreach (WindowLayout wl in AllLayouts) {
                wl.Dispose();
            }

            // Sub-nodes are removed only after every collected layout has been disposed.
            ClearSubNodes();
        }
    }
}
