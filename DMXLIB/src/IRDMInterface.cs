using System;
using System.Collections.Generic;

namespace DMXLIB
{
	/// <summary>
	/// Contract for hardware that adds remote device management on top of plain DMX output;
	/// implementations own native resources, so callers must dispose them.
	/// </summary>
	public interface IRDMInterface : IDMXInterface, IDisposable
	{
		/// <summary>
		/// Source identity placed in outgoing management messages.
		/// </summary>
		RDMUID ControllerUID { get; set; }

		// Interface HasRDM returns true if ANY port supports RDM
		bool HasRDM { get; }

		// Ask a specific port if RDM operations are supported
		bool HasPortRDM(int port);

		// Enable or disable RDM operations.  When this value is false,
		// operations which are meant to pass data from the internal rendering
		// system to devices over the network must stop.
		// Setting this to TRUE while RDM operations have been stopped should
		// only allow transmission of DMX Start Code 0 (Universe Information Packets).
		bool EnabledRDM { get; set; }

		// Used to set and retrieve the current RDM capability of each port on the interface
		bool GetPortRDMState(int port);
		/// <summary>
		/// Per-port switch, separate from EnabledRDM; ports where HasPortRDM is false cannot be
		/// expected to honour a true state.
		/// </summary>
		void SetPortRDMState(int port, bool state);

		// Send an RDM message and get its response.  Message may be modified by the hardware layer,
		// but is not added to history or modified before being sent.
		bool SendRDMMessage(int port, RDMMessage message, out RDMMessage response);

		// Perform a synchronous discovery operation on the port.  Returns the devices
		// the port says it finds on the current control network.
		ICollection<RDMUID> PerformDiscovery(int port, bool full);
	}
}
