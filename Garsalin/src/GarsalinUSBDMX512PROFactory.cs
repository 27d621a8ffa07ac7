/*
 * Advertises three Garsalin USB-DMX-512-PRO models, each with one output port numbered 0, and
 * builds a GarsalinUSBDMX512PROInterface from whichever model's metadata is passed in.
 */
using System.Collections.Generic;

using DMXLIB;

namespace org.symefen.lumos.Kernel.DMX
{
	public class GarsalinUSBDMX512ProFactory : AbstractDMXInterfaceFactory
	{
		#region Implementation of AbstractDMXInterfaceFactory

		public override string VendorID
		{
			get { return "Garsalin"; }
		}

		public override IEnumerable<DMXInterfaceMetadata> Interfaces
		{
			get
			{
				// Interfaces is an iterator, so these metadata objects are rebuilt on every
				// enumeration.
				yield return new DMXInterfaceMetadata(
					VendorID,
					"USBDMX512PRO",
					"USBDMX512PRO",
					VendorID,
					"USB-DMX-512-PRO",
					string.Empty,
					new List<DMXPortMetadata> { DMXPortMetadata.GetOutputPort(0) }.AsReadOnly(),
					true, true);
				yield return new DMXInterfaceMetadata(
					VendorID,
					"USBDMX512PROMK2",
					"USBDMX512PROMK2",
					VendorID,
					"USB-DMX-512-PRO MK2",
					string.Empty,
					new List<DMXPortMetadata> { DMXPortMetadata.GetOutputPort(0) }.AsReadOnly(),
					true, true);
				yield return new DMXInterfaceMetadata(
					VendorID,
					"USBDMX512PROCABLE",
					"USBDMX512PROCABLE",
					VendorID,
					"USB-DMX-512-PRO Cable",
					string.Empty,
					new List<DMXPortMetadata> { DMXPortMetadata.GetOutputPort(0) }.AsReadOnly(),
					true, true);
			}
		}

		protected override IDMXInterface CreateInterfaceInternal(DMXInterfaceMetadata meta)
		{
			// The MK2 and Cable models are matched by SerialNr and get isMk2 true, which makes the
			// serial link run at 250000 baud; any other metadata, including the plain PRO, falls
			// back to 115200.
			return new GarsalinUSBDMX512PROInterface(meta, meta.SerialNr == "USBDMX512PROMK2" || meta.SerialNr == "USBDMX512PROCABLE");
		}

		#endregion
	}
}
