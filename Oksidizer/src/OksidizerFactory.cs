/*
 * Advertises and creates a single USB2DMX interface, tracking availability with a counter that
 * starts at one, drops when an interface is created and rises again when one is disposed.
 */
using System.Collections.Generic;
using DMXLIB;

namespace org.symefen.lumos.Kernel.DMX
{
	public class OksidizerFactory : AbstractDMXInterfaceFactory
	{
		private int _instancesLeft = 1;

		public override string VendorID
		{
			get { return "Oksidizer"; }
		}

		public override IEnumerable<DMXInterfaceMetadata> Interfaces
		{
			get{
			   if( _instancesLeft > 0 )
			   {
				   yield return new DMXInterfaceMetadata(VendorID, "USB2DMX", "USB2DMX", VendorID, "USB2DMX",
														 string.Empty, new List<DMXPortMetadata> {DMXPortMetadata.GetOutputPort(0)}.AsReadOnly(),
														 false, true);
			   }
			}
		}

		protected override IDMXInterface CreateInterfaceInternal(DMXInterfaceMetadata meta)
		{
			if( _instancesLeft > 0 )
			{
				_instancesLeft--;
				return new USB2DMXInterface(meta);
			}
			// With no instances left, creation yields null instead of a second device.
			return null;
		}

		protected override void OnInterfaceDisposing(IDMXInterface sender)
		{
			_instancesLeft++;
		}
	}
}
