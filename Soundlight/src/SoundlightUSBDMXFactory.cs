/*
 * Exposes Soundlight DMX hardware to the DMXLIB factory by listing available interfaces, building
 * interface objects from their metadata and tracking how many USBDMX instances may still be
 * created. Interfaces combines two sources: one generic USBDMX entry, offered only while the
 * instance counter is above zero, and one USBDMX-ONE entry for each device found by
 * SoundlightUSBDMXONELib.getInterfaces. CreateInterfaceInternal takes a slot from the counter for
 * each USBDMX object and OnInterfaceDisposing gives it back, so those two calls keep the counter
 * balanced.
 */
using System.Collections.Generic;
using System.Linq;
using DMXLIB;

namespace org.symefen.lumos.Kernel.DMX
{
    public class SoundlightUSBDMXFactory : AbstractDMXInterfaceFactory
        {
            /// <summary>
            /// Remaining USBDMX instances. It starts at 10, is decremented on creation and
            /// incremented on disposal.
            /// </summary>
            private int _usbdmxInstancesLeft = 10;

            /// <summary>
            /// Builds USBDMX-ONE metadata with a single simplex port 0. The handle is the device
            /// index from getInterfaces, but OpenInterface finds the device again by serial, not by
            /// this handle.
            /// </summary>
            private DMXInterfaceMetadata GetMetadata(string serial, short handle)
            {
                return new DMXInterfaceMetadata(VendorID, "USBDMX-ONE", serial, VendorID, "USBDMX-ONE", string.Empty,
                                                new List<DMXPortMetadata> { DMXPortMetadata.GetSimplexPort(0) }.AsReadOnly(),
                                                false, false, handle);
            }

            public override string VendorID => "Soundlight";

            public override IEnumerable<DMXInterfaceMetadata> Interfaces
            {
                get
                {
                    if (_usbdmxInstancesLeft > 0)
                    {
                        //hardcoded
                        yield return new DMXInterfaceMetadata(VendorID, "USBDMX", "USBDMX", VendorID, "USBDMX",
                                                              string.Empty,
                                                              new List<DMXPortMetadata>
                                                                  {
                                                                      DMXPortMetadata.GetOutputPort(0)
                                                                  }.AsReadOnly(), false, true);
                    }
                    // Each enumerated (serial, index) pair becomes one entry, so the list shows
                    // the devices present when the property is enumerated. Enumerating opens and
                    // closes every device.
                    foreach (var device in SoundlightUSBDMXONELib.getInterfaces().Select(x => GetMetadata(x.Key, x.Value)))
                    {
                        yield return device;
                    }
                }
            }

            public override IEnumerable<DMXInterfaceMetadata> SupportedInterfaces
            {
                get { yield return GetMetadata("-1", -1); }
            }

            protected override IDMXInterface CreateInterfaceInternal(DMXInterfaceMetadata meta)
            {
                switch (meta.ModelID)
                {
                    case "USBDMX":
                        // When all 10 slots are in use, control falls through to return null.
                        if (_usbdmxInstancesLeft > 0)
                        {
                            _usbdmxInstancesLeft--;
                            return new SoundlightUSBDMXInterface(meta);
                        }
                        break;

                    case "USBDMX-ONE":
                        return new SoundlightUSBDMXONEInterface(meta);

                    default:
                        break;
                }
                // Unknown model IDs, and USBDMX with no slots left, give null.
                return null;
            }

            protected override void OnInterfaceDisposing(IDMXInterface sender)
            {
                switch (sender.Metadata.ModelID)
                {
                    case "USBDMX":
                        // Returns the slot taken in CreateInterfaceInternal.
                        _usbdmxInstancesLeft++;
                        break;
                    case "USBDMX-ONE":
                        break;
                    default:
                        break;
                }
            }
        }
}
