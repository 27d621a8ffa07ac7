/*
 * Drives a MiniDMX device through the native wrapper, sending one channel value per call. Enabling
 * opens the serial device with the stored port name and channel mode, disabling closes it, and a
 * failed open is logged and switches the interface back off. The port name and channel count are
 * exposed as two persistent parameters, and changing either while enabled reopens the device.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO.Ports;
using DMXLIB;

namespace org.symefen.lumos.Kernel.DMX
{
    public class MiniDMXInterface : AbstractDMXInterface
    {
        private string _serialPort;
        private EMDMXSerialMode _serialMode = EMDMXSerialMode.MDMX_512CH;

        private const string P_SERIAL_PORT = "Serial Port";
        private const string P_SERIAL_MODE = "Send Channel";

        public MiniDMXInterface(DMXInterfaceMetadata meta)
            : base(meta, false)
        {
        }

        public override ESendMode SendMode
        {
            get { return ESendMode.SINGLE_DMX; }
        }

        protected override void SendDMXInternal(int port, int address, byte value)
        {
            // The port argument is unused; the address goes straight to the native call as the
            // channel number, and a non-OK result is only logged.
            var r = MiniDMXWrapper.MDMX_SetChannel(address, value);
            if (r != EMDMXReturn.OK)
                Logger.Error("Could not send channel {0}, value {1}: {2}", address, value, r);
        }

        protected override void OnEnable()
        {
            // Without a port name the device is not opened, and Enabled is reset so the interface
            // does not stay switched on.
            if (String.IsNullOrEmpty(_serialPort))
            {
                Logger.Error("Could not open MiniDMX: SerialPort null or empty");
                Enabled = false;
                return;
            }
            var r = MiniDMXWrapper.MDMX_OpenSerialDevice(_serialPort, _serialMode);
            if (r != EMDMXReturn.OK)
            {
                Logger.Error("Could not open MiniDMX: {0}", r);
                Enabled = false;
                return;
            }
        }

        protected override void OnDisable()
        {
            MiniDMXWrapper.MDMX_Close();
        }

        protected override IEnumerable<DMXInterfaceParameter> ParametersInternal
        {
            get
            {
                // The port names present now are offered as choices for the port parameter; the
                // channel parameter gets no list.
                var p = SerialPort.GetPortNames().Cast<Object>().ToArray();
                yield return new DMXInterfaceParameter(P_SERIAL_PORT, typeof(String), EDMXInterfaceParameterType.PERSISTENT, p);
                yield return new DMXInterfaceParameter(P_SERIAL_MODE, typeof(Int32), EDMXInterfaceParameterType.PERSISTENT);
            }
        }

        protected override object GetParameterInternal(string parameter)
        {
            if (P_SERIAL_PORT.Equals(parameter))
            {
                return _serialPort;
            }
            else if (P_SERIAL_MODE.Equals(parameter))
            {
                // Maps the mode back to 256 or 512; an unmapped mode falls through to the base
                // class.
                switch (_serialMode)
                {
                    case EMDMXSerialMode.MDMX_256CH:
                        return 256;
                    case EMDMXSerialMode.MDMX_512CH:
                        return 512;
                }
            }
            return base.GetParameterInternal(parameter);
        }

        protected override bool TestParameterInternal(string parameter, object value)
        {
            if (P_SERIAL_PORT.Equals(parameter))
            {
                // A listed name returns true and an unlisted one falls to the base check, while a
                // non-string value or a failing port query throws.
                try
                {
                    if (SerialPort.GetPortNames().Contains((String)value))
                        return true;
                }
                catch
                {
                    throw new Exception("Serial Port is not valid");
                }
            }
            else if (P_SERIAL_MODE.Equals(parameter))
            {
                try
                {
                    // Unboxing accepts only a boxed Int32, so a long throws the message below; 300
                    // falls through to the base check.
                    Int32 v = (Int32)value;
                    if (v == 256 || v == 512)
                        return true;
                }
                catch
                {
                    throw new Exception("Valid values for Send Channel: 256 or 512");
                }
            }
            return base.TestParameterInternal(parameter, value);
        }

        protected override bool SetParameterInternal(string parameter, object value)
        {
            if (P_SERIAL_PORT.Equals(parameter))
            {
                _serialPort = (String)value;
            }
            else if (P_SERIAL_MODE.Equals(parameter))
            {
                // Values other than 256 or 512 leave the mode unchanged, though an enabled device
                // is still reopened.
                Int32 v = (Int32)value;
                if (v == 256)
                    _serialMode = EMDMXSerialMode.MDMX_256CH;
                else if (v == 512)
                    _serialMode = EMDMXSerialMode.MDMX_512CH;
            }
            // An active interface is switched off and on again, so the changed port or mode is
            // applied at once.
            if (Enabled)
            {
                Enabled = false;
                Enabled = true;
            }
            // Returns true for any parameter name, including ones this class does not handle.
            return true;
        }
    }
}
