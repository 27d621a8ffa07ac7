/*
 * A tree node for a DMX interface that can be added, holding its metadata container. The first
 * constructor shows the serial number, or a notice when the container is marked unusable; the
 * second takes the text from the caller.
 */
using org.symefen.lumos.Kernel.Plugin;
using System.Windows.Forms;

namespace Lumos.GUI.Windows.DMXInterface
{
    internal sealed class NewDMXInterfaceNode : TreeNode
    {
        public readonly DMXInterfaceMetadataContainer MetaData;
        public NewDMXInterfaceNode(DMXInterfaceMetadataContainer data)
            : base(data.UnusableInterface ? "No (more) compatible interfaces found!" : data.Metadata.SerialNr)
        {
            this.MetaData = data;
        }

        public NewDMXInterfaceNode(DMXInterfaceMetadataContainer data, string text)
            : base(text)
        {
            this.MetaData = data;
        }
    }
}
