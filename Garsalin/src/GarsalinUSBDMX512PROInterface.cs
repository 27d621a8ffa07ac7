/*
 * Adapts the serial-port driver in GarsalinUSBDMX512PROLib to the DMX interface framework. It
 * exposes the port, start byte and universe size as persistent parameters and forwards them to the
 * driver, and it turns framework enable changes into opening or closing the port. DMX values sent
 * through the framework are only copied into the driver's frame buffer, and the driver's own timer
 * pushes out the whole frame.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

using DMXLIB;
using DMXLIB.I18N;

namespace org.symefen.lumos.Kernel.DMX
{
	public class GarsalinUSBDMX512PROInterface : AbstractDMXInterface
	{
		private readonly GarsalinUSBDMX512PROLib garsalin;

		public GarsalinUSBDMX512PROInterface (DMXInterfaceMetadata meta, bool isMk2) : base (meta, false)
		{
			garsalin = new GarsalinUSBDMX512PROLib (isMk2);
		}

		#region Implementation of AbstractDMXInterface

		public override EInterfaceOptions Options
		{
			get { return EInterfaceOptions.NONE; }
		}

		public override ESendMode SendMode
		{
			get { return ESendMode.FULL_UNIVERSE; }
		}

		private static readonly string PComPort = T._("Serial Port");
		private static readonly string PStartbyte = T._("Startbyte");
		private static readonly string PUniverseSize = T._("Universe Size");

		protected override IEnumerable<DMXInterfaceParameter> ParametersInternal
		{
			get
			{
				// The port choices are the names the system lists at the moment the parameter list
				// is enumerated.
				yield return new DMXInterfaceParameter(PComPort, typeof(string), EDMXInterfaceParameterType.PERSISTENT, SerialPort.GetPortNames());
				yield return new DMXInterfaceParameter(PStartbyte, typeof(byte), EDMXInterfaceParameterType.PERSISTENT);
				yield return new DMXInterfaceParameter(PUniverseSize, typeof(UInt16), EDMXInterfaceParameterType.PERSISTENT);
			}
		}

		protected override object GetParameterInternal(string parameter)
		{
			if (Equals(parameter, PComPort))
			{
				return garsalin.PortName;
			}
			if (Equals(parameter, PStartbyte))
			{
				return garsalin.Startbyte;
			}
			if (Equals(parameter, PUniverseSize))
			{
				return garsalin.UniverseSize;
			}
			return base.GetParameterInternal(parameter);
		}

		protected override bool SetParameterInternal(string parameter, object value)
		{
			if (Equals(parameter, PComPort))
			{
				var port = value as string;
				// A port is accepted only while the system currently lists it; a null or unknown
				// name returns false and leaves the driver unchanged.
				if (port != null && SerialPort.GetPortNames().Contains(port))
				{
					garsalin.PortName = port;
					// PortName's setter reopens only a port that was already open, so this opens
					// the driver's port when the interface is enabled but the driver is closed.
					if(Enabled)
						garsalin.Enabled = true;
				}
				else
				{
					return false;
				}
			}
			else if (Equals(parameter, PStartbyte))
			{
				garsalin.Startbyte = Convert.ToByte(value);
			}
			else if (Equals(parameter, PUniverseSize))
			{
				garsalin.UniverseSize = Convert.ToUInt16(value);
			}
			else
			{
				return false;
			}
			return true;
		}

		protected override bool TestParameterInternal(string parameter, object value)
		{
			if (Equals(parameter, PComPort))
			{
				var port = value as string;
				// Unlike SetParameterInternal, an unknown port name throws here instead of
				// returning false, while a null value returns false.
				if (port != null)
				{
					if(!SerialPort.GetPortNames().Contains(port))
						throw new ArgumentException(string.Format("{0} is not a valid PortName", port));
				}
				else
				{
					return false;
				}
			}
			else if (Equals(parameter, PUniverseSize))
			{
				try
				{
					// Only the upper bound is checked here; the driver's UniverseSize setter also
					// rejects values above 512.
					if ((Convert.ToUInt16(value)) > 512)
						throw new ArgumentException("Valid range for Universe Size: 0 - 512");
				}
				catch (InvalidCastException)
				{
					throw new ArgumentException(string.Format("{0}: {1} is not a valid number", parameter, value));
				}
			}
			else if (Equals(parameter, PStartbyte))
			{
				try
				{
					Convert.ToByte(value);
				}
				catch (InvalidCastException)
				{
					throw new ArgumentException(string.Format("{0}: {1} is not a valid number", parameter, value));
				}
			}
			else
			{
				return false;
			}
			return true;
		}

		protected override void OnEnabledChanged(bool enabled)
		{
			try
			{
				garsalin.Enabled = enabled;
			}
			catch (Exception e)
			{
				Logger.Error("Unable to Enable Interface: {0}", e, e.Message);
				// True only when a non-empty port name is set and that port is still listed by the
				// system.
				bool portNameSet = !(string.IsNullOrEmpty(garsalin.PortName) || !SerialPort.GetPortNames().Contains(garsalin.PortName));
				// A missing or vanished port during enabling is shown as a message box, if a
				// communication factory exists, and raised as CONFIG_ERROR. Other enable failures
				// become a generic EnableException, and failures while disabling are only logged.
				if (enabled && !portNameSet)
				{
					if (CommunicationFactory != null)
					{
						using (var channel = CommunicationFactory.CreateChannel())
						{
							channel.Topic = T._("\"{0}\" not set!");
							channel.Urgency = EChannelUrgency.ERROR;
							channel.Type = ECommunicationChannelType.MESSAGE_BOX;
							channel.SendMessage(
								T._("Please set \"{0}\" in advanced interface settings."), null, PComPort);
						}
					}
					throw new EnableException(PComPort + " not set in Properties.", EnableException.EReason.CONFIG_ERROR);
				}
				if (enabled)
					throw new EnableException("Unable to enable Interface", e);
			}
		}
		#endregion

		protected override void SendDMXInternal(int port, int address, byte[] values)
		{
			// The port argument is ignored because only port 0 exists. Address is the 0-based
			// channel offset into the frame, and nothing is written to the serial port here.
			garsalin.SendDMX((UInt16)address, values);
		}

		protected override void SendDMXInternal(int port, int address, byte value)
		{
			garsalin.SendDMX((UInt16)address, new[] { value });
		}


		protected override void DisposeHook()
		{
			if (garsalin != null)
			{
				garsalin.Dispose();
			}
		}
	}
}
