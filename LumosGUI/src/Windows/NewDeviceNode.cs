/*
 * Holds a device description inside a WinForms tree: the label is the description's mode, or its
 * model when the mode is blank. The icon depends on where the description comes from. It can only
 * be set once the node belongs to a TreeView, because the icon index is looked up in that view's
 * image list.
 */
using LumosLIB.Kernel.Devices;

namespace Lumos.GUI.Windows
{
    using System;
    using System.Windows.Forms;

    [Serializable]
    internal sealed class NewDeviceNode : TreeNode
    {
        private DeviceMetadata _meta;

        public NewDeviceNode()
        {
        }

        public NewDeviceNode(DeviceMetadata data)
            : base(string.IsNullOrWhiteSpace(data.Mode) ? data.Model : data.Mode)
        {
            MetaData = data;
        }

        public DeviceMetadata MetaData
        {
            get { return _meta; }
            private set
            {
                _meta = value;
                // Nodes not yet in a tree skip the icon lookup; the caller must call
                // SetImageIndexFromMetadata after adding them.
                if (value != null && TreeView != null)
                {
                    SetImageIndexFromMetadata();
                }
            }
        }

        /// <summary>
        /// Throws InvalidOperationException when the node is detached. Project-installed sources
        /// get the project icon and user sources the user icon; every other source gets the library
        /// icon.
        /// </summary>
        public void SetImageIndexFromMetadata()
        {
            if (TreeView == null) throw new InvalidOperationException();
            var ilist = TreeView.ImageList;

            int imi;

            switch (MetaData.DDFSource)
            {
                case EDDFSource.PROJECTINSTALLED:
                    {
                        SelectedImageIndex = ImageIndex = imi = ilist.Images.IndexOfKey(KnownIcons.PROJECT_DDF);
                        break;
                    }
                case EDDFSource.USER:
                    {
                        SelectedImageIndex = ImageIndex = imi = ilist.Images.IndexOfKey(KnownIcons.USER_DDF);
                        break;
                    }
                default:
                    {
                        SelectedImageIndex = ImageIndex = imi = ilist.Images.IndexOfKey(KnownIcons.LIB_DDF);
                        break;
                    }
            }
        }

        /// <summary>
        /// The clone gets the same metadata reference; being outside any tree, it skips the icon
        /// lookup in the setter.
        /// </summary>
        public override object Clone()
        {
            var ret = (NewDeviceNode)base.Clone();
            ret.MetaData = MetaData;
            return ret;
        }
    }
}
