/*
 * Contracts for loadable DMX hardware plugins. An IDMXInterfaceFactory has a vendor ID, an
 * initialize step, a logger and a communication factory. It lists interface metadata and builds an
 * IDMXInterface from one metadata entry. Each interface switches ports on and off and sends or
 * reads DMX values by port and address. It raises events for incoming data, working-state changes
 * and heartbeats, and it exposes named parameters that can be read, tested and set.
 */
using System;
using System.Collections.Generic;

namespace DMXLIB
{
	public interface IDMXInterface : IDisposable
	{
		event EventHandler<DMXInChangedEventArgs<byte[]>> DMXInChanged;
		event EventHandler<DMXInChangedEventArgs<byte>> DMXInSingleChanged;
		event EventHandler<InterfaceWorkingChangedEventArgs> InterfaceWorkingChanged;
		event EventHandler<EventArgs> Heartbeat;
		event EventHandler Disposing;

		bool Enabled { get; set; }

		void SetOutputState(int port, bool state);
		bool GetOutputState(int port);
		void SetInputState(int port, bool state);
		bool GetInputState(int port);

		bool SupportsWorkingChangedEvent { get; }
		bool GetInterfaceWorking();

		int HeartbeatMsInterval { get; }

		byte[] ExchangeChallenges(byte[] clientChallenge);
		byte[] Authenticate(byte[] processedInterfaceChallenge);
		/// <summary>
		/// The flags combine, so NEEDS_AUTHENTICATION | SUPPORTS_HEARTBEAT gives 3.
		/// ExchangeChallenges and Authenticate pass raw challenge bytes in both directions.
		/// </summary>
		EInterfaceOptions Options { get; }

		ESendMode SendMode { get; }

		EReceiveMode ReceiveMode { get; }

		DMXInterfaceMetadata Metadata { get; }
		void SendDMX(int port, int address, byte value);
		void SendDMX(int port, int address, byte[] values);
		void PortComplete(int port);
		void InterfaceComplete();

		byte GetDMX(int port, int address);
		byte[] GetDMX(int port, int address, int count);

		IEnumerable<DMXInterfaceParameter> Parameters { get; }

		object GetParameter(string parameter);
		bool SetParameter(string parameter, object value);
		bool TestParameter(string parameter, object value);

		void initialize();

		ILog Logger { get; set; }
		IClientCommunicationFactory CommunicationFactory { get; set; }
	}

	public interface IClientCommunicationFactory
	{
		IClientCommunicationChannel CreateChannel();
		/// <summary>
		/// Returns another factory for a named interface, so channels can be scoped below the
		/// plugin-wide factory.
		/// </summary>
		IClientCommunicationFactory CreateInterfaceFactory(string interfaceName);
	}

	public interface IDMXInterfaceFactory : IDisposable
	{
		string VendorID { get; }

		void initialize();

		ILog Logger { get; set; }
		IClientCommunicationFactory CommunicationFactory { get; set; }
		IEnumerable<DMXInterfaceMetadata> Interfaces { get; }
		IEnumerable<DMXInterfaceMetadata> SupportedInterfaces { get; }
		IDMXInterface CreateInterface(DMXInterfaceMetadata meta);
	}
}
