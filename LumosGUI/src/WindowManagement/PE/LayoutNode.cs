/*
 * Explorer leaf wrapping one WindowLayout. Its ID and display name both read the layout's Name,
 * and a rename through the tree writes straight into the layout. While the node is in the tree it
 * listens to the layout's NameChanged event and reports a DisplayName change, so renames made on
 * the layout side also reach the explorer. Deleting disposes the layout and reports success.
 */
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools.I18n;
using System;

namespace Lumos.GUI.WindowManagement.PE
{
    class LayoutNode : AbstractExplorerNode {

        private readonly WindowLayout _layout;

        public LayoutNode(WindowLayout layout) : base("window_new")
        {
            _layout = layout;
        }

        public WindowLayout Layout {
            get {
                return _layout;
            }
        }

        public override string ContentFQN
        {
            get { return null; }
        }

        public override string ID {
            get {
                return _layout.Name;
            }
        }

        public override bool SetNameAllowed
        {
            get { return true;  }
        }

        public override string DisplayName {
            get {
                 return _layout.Name;
            }
            set {
                _layout.Name = value;
            }
        }

        public override ENodeOptions NodeOptions {
            get {
                return ENodeOptions.None;
            }
        }

        protected override void OnInTreeChanged() {
            base.OnInTreeChanged();

            // Subscribing on entering the tree and unsubscribing on leaving it stops the layout's
            // event from keeping a removed node alive or updating it.
            if (InTree)
                _layout.NameChanged += OnLayoutNameChanged;
            else
                _layout.NameChanged -= OnLayoutNameChanged;
        }

        private void OnLayoutNameChanged(object sender, EventArgs e) {
            OnNodePropertyChanged(this, ENodeChangedProperty.DisplayName, _layout.Name);
        }

        public override bool deleteItem()
        {
            // The layout is disposed but not removed from any list here; true tells the caller the
            // delete succeeded.
            Layout.Dispose();
            return true;
        }
    }
}
