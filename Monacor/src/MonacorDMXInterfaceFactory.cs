/*
 * Lists three DMX interface models and lets each be created once until its interface is disposed.
 * Each model has a counter starting at 1: creation decrements it, the disposal hook increments it,
 * and a model whose counter is zero is neither listed nor created. Models are told apart by an
 * exact, case-sensitive match on SerialNr.
 */
using System;
using System.Collections.Generic;
using DMXLIB;

namespace org.symefen.lumos.Kernel.DMX
{
	public class MonacorDMXInterfaceFactory : AbstractDMXInterfaceFactory
	{
		/// <summary>
		/// Free instances per model.
		/// </summary>
		private Byte _cnt510, _cnt120, _cnt60;

		public MonacorDMXInterfaceFactory()
		{
			_cnt510 = 1;
			_cnt120 = 1;
			_cnt60 = 1;
		}

		/// <summary>
		/// Retrieves the Name of the device vendor.
		/// This is used by some Devices, so you might need to return a special string.
		/// If your Hardware or Interface does not require any particular Vendor-Name, return the Name of your Company.
		/// </summary>
		public override String VendorID
		{
			get { return "Monacor"; }
		}

		public override IEnumerable<DMXInterfaceMetadata> Interfaces
		{
			get
			{
				// Enumeration is lazy, so each counter is read only when its entry is reached;
				// every entry describes a single output port, index 0.
				if (_cnt510 > 0)
					yield return new DMXInterfaceMetadata(VendorID, "DMX-510USB", "DMX-510USB", "IMG Stageline", "DMX-510USB", String.Empty, new List<DMXPortMetadata> { DMXPortMetadata.GetOutputPort(0) }.AsReadOnly(), false, true);
				if (_cnt120 > 0)
					yield return new DMXInterfaceMetadata(VendorID, "DMX-120", "DMX-120", "IMG Stageline", "DMX-120", String.Empty, new List<DMXPortMetadata> { DMXPortMetadata.GetOutputPort(0) }.AsReadOnly(), false, true);
				if (_cnt60 > 0)
					yield return new DMXInterfaceMetadata(VendorID, "DMX-60", "DMX-60", "IMG Stageline", "DMX-60", String.Empty, new List<DMXPortMetadata> { DMXPortMetadata.GetOutputPort(0) }.AsReadOnly(), false, true);

			}
		}

		protected override IDMXInterface CreateInterfaceInternal(DMXInterfaceMetadata meta)
		{
			// E.g. SerialNr "DMX-120" with _cnt120 at 1 yields an interface and sets the counter
			// to 0, so a second request returns null.
			if (String.Equals(meta.SerialNr, "DMX-510USB") && _cnt510 > 0)
			{
				_cnt510--;
				return new MonacorDMXUSBInterface(meta);
			}
			if (String.Equals(meta.SerialNr, "DMX-120") && _cnt120 > 0)
			{
				_cnt120--;
				return new MonacorDMXUSBInterface(meta);
			}
			if (String.Equals(meta.SerialNr, "DMX-60") && _cnt60 > 0)
			{
				_cnt60--;
				return new MonacorDMXUSBInterface(meta);
			}
			// Reached for an unknown serial or a model with no free instance.
			return null;
		}

		/// <summary>
		/// An unknown serial changes no counter.
		/// </summary>
		protected override void OnInterfaceDisposing(IDMXInterface sender)
		{
			if (String.Equals(sender.Metadata.SerialNr, "DMX-510USB"))
			{
				_cnt510++;
			}
			else if (String.Equals(sender.Metadata.SerialNr, "DMX-120"))
			{
				_cnt120++;
			}
			else if (String.Equals(sender.Metadata.SerialNr, "DMX-60"))
			{
				_cnt60++;
			}
		}

	}
}
