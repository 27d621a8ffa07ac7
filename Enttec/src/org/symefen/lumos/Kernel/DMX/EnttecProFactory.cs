/*
 * Offers Enttec interfaces to the DMX kernel and caps how many exist at once: 4 Open DMX USB and
 * 10 DMX USB Pro. Interfaces lists one Open DMX entry plus one entry per connected Pro found by
 * EnttecProLib.getInterfaces, each only while its model has slots left. CreateInterfaceInternal
 * takes a slot and OnInterfaceDisposing returns it.
 */
using System.Collections.Generic;
using DMXLIB;
using Enttec_Pro_Lib;

namespace org.symefen.lumos.Kernel.DMX
{
    public class EnttecProFactory : AbstractDMXInterfaceFactory
    {
        private int _proInstancesLeft = 10;
        private int _openInstancesLeft = 4;

        /// <summary>
        /// The serial is the one the device reports, and the FTDI serial is passed along as the
        /// handle.
        /// </summary>
        private DMXInterfaceMetadata GetProMetadata(string serial, string handle)
        {
            return new DMXLIB.DMXInterfaceMetadata(VendorID, "DMXUSBPRO", serial, VendorID,
                                                    "DMX USB Pro",
                                                    string.Empty, new List<DMXPortMetadata> { DMXPortMetadata.GetSimplexPort(0) }.AsReadOnly(), false, false, handle);
        }

        public override string VendorID
        {
            get { return "Enttec"; }
        }

        public override IEnumerable<DMXInterfaceMetadata> Interfaces
        {
            get
            {
                if (_openInstancesLeft > 0)
                    yield return new DMXInterfaceMetadata(VendorID, "OPENDMXUSB", "OPENDMXUSB", VendorID,
                                                          "Open DMX USB",
                                                          string.Empty, new List<DMXPortMetadata> { DMXPortMetadata.GetSimplexPort(0) }.AsReadOnly(), true, true);

                if (_proInstancesLeft > 0)
                    foreach (var kvp in EnttecProLib.getInterfaces())
                        yield return GetProMetadata(kvp.Key, kvp.Value);
            }
        }

        public override IEnumerable<DMXLIB.DMXInterfaceMetadata> SupportedInterfaces
        {
            get
            {
                // A template entry with serial "-1" rather than a connected device.
                yield return GetProMetadata("-1", string.Empty);
            }
        }

        protected override IDMXInterface CreateInterfaceInternal(DMXInterfaceMetadata meta)
        {
            switch (meta.ModelID)
            {
                case "OPENDMXUSB":
                    // The counter is decremented only when a slot is free, since dispose only
                    // increments for created interfaces.
                    if (_openInstancesLeft <= 0)
                        return null;
                    _openInstancesLeft--;
                    return new EnttecOpenDmxInterface(meta);
                case "DMXUSBPRO":
                    if (_proInstancesLeft <= 0)
                        return null;
                    _proInstancesLeft--;
                    return new EnttecProInterface(meta);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Returns the slot taken in CreateInterfaceInternal, matching on the same model IDs; other
        /// models change nothing.
        /// </summary>
        protected override void OnInterfaceDisposing(IDMXInterface sender)
        {
            switch (sender.Metadata.ModelID)
            {
                case "OPENDMXUSB":
                    _openInstancesLeft++;
                    break;
                case "DMXUSBPRO":
                    _proInstancesLeft++;
                    break;
                default:
                    break;
            }
        }
    }
}
