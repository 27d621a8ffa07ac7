using System.Collections.Generic;

namespace DMXLIB
{
	/// <summary>
	/// Handed to network interfaces by their host: the IP addresses of this machine an interface
	/// may bind to (Text = label, Tag = address string) and those other interfaces already use.
	/// </summary>
	public interface IIPAddressProvider
	{
		IEnumerable<ObjectContainer> PossibleIPAddresses { get; }
		IEnumerable<string> UsedIPAddresses { get; }
	}

	/// <summary>
	/// An interface that binds to an IP address; the host sets the provider before initialize().
	/// </summary>
	public interface IIPAddressUser
	{
		IIPAddressProvider AddressProvider { get; set; }
	}
}
