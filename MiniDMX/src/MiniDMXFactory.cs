/*
 * Describes one MiniDMX interface with a single output port, port 0, and builds a MiniDMXInterface
 * from that description when the base factory asks for one.
 */
using System.Collections.Generic;
using DMXLIB;

namespace org.symefen.lumos.Kernel.DMX
{
    public class MiniDMXFactory : AbstractDMXInterfaceFactory
    {
        public MiniDMXFactory()
            : base()
        {
            // VendorID is read from the override here, so it is already "MiniDMX" inside the
            // constructor.
            Metadata.Add(new DMXInterfaceMetadata(VendorID
                , "MiniDMX", "MiniDMX", VendorID, "MiniDMX", string.Empty
                , new List<DMXPortMetadata>() { DMXPortMetadata.GetOutputPort(0) }.AsReadOnly()
                , true, true));
        }

        public override string VendorID
        {
            get { return "MiniDMX"; }
        }

        protected override IDMXInterface CreateInterfaceInternal(DMXInterfaceMetadata meta)
        {
            return new MiniDMXInterface(meta);
        }
    }
}
