using System.Collections.Generic;
using System.Linq;
using DMXLIB;

namespace org.symefen.lumos.Kernel.DMX
{
    /// <summary>
    /// Offers one generic Art-Net interface; the host makes an instance per IP address it binds,
    /// and hands each its IIPAddressProvider before initialize().
    /// </summary>
    public class ArtNetFactory : AbstractDMXInterfaceFactory
    {
        public ArtNetFactory()
        {
            // Four virtual devices with four ports each, every port sending and receiving.
            Metadata.Add(new DMXInterfaceMetadata(VendorID, "ArtNet", "ArtNet", "Art-Net", "Art-Net Node", "Art-Net over UDP",
                                                  Enumerable.Range(0, LumosDMXConstants.MAX_DMX_UNIVERSES).Select(DMXPortMetadata.GetDuplexPort).ToList().AsReadOnly(), true, true));
        }

        public override string VendorID
        {
            get { return "ArtNet"; }
        }

        protected override IDMXInterface CreateInterfaceInternal(DMXInterfaceMetadata meta)
        {
            return new ArtNetInterface(meta);
        }
    }
}
