using System.Collections.Generic;
using DMXLIB;
using System;

namespace org.symefen.lumos.Kernel.DMX {
    /// <summary>
    /// Interface for Enttec Pro compliant devices
    /// </summary>
    public class EnttecProInterface : AbstractDMXInterface {
        private const string PBreaktime = "Breaktime";
        private const string PMarktime = "Mark after Break";
        private const string PFPS = "Framerate";

        private readonly Enttec_Pro_Lib.EnttecProLib enttec;

        /// <summary>
        /// Creates Instance of Enttec Pro compliant interface
        /// </summary>
        /// <param name="metadata">Metadata for Device</param>
        public EnttecProInterface(DMXInterfaceMetadata metadata)
            : base(metadata) {
                // UpdateDMXInOnChange makes the library raise DMXInChanged, which is forwarded
                // unchanged to the base class.
                enttec = new Enttec_Pro_Lib.EnttecProLib(metadata) {UpdateDMXInOnChange = true};
                enttec.DMXInChanged += enttec_DMXInChanged;
        }

        private void enttec_DMXInChanged(object sender, DMXInChangedEventArgs<byte> e) {
            OnDMXInChanged(e);
        }

        #region Implementation of abstract DMX Interface
        /// <summary>
        /// Disposes the device and the class
        /// </summary>
        protected override void DisposeHook() {
            // The interface is closed before the library object is disposed.
            enttec.CloseInterface();
            enttec.Dispose();
        }

        /// <summary>
        /// Gets the DMX Values.
        /// </summary>
        /// <param name="port">UNUSED</param>
        /// <param name="address">Startaddress.</param>
        /// <param name="count">Length.</param>
        /// <returns>Array of received Bytes</returns>
        protected override byte[] GetDMXInternal(int port, int address, int count) {
            // The address and count are cast to ushort without a range check, so negative or
            // oversized values wrap instead of throwing.
            return enttec.GetDMXIn((ushort)address, (ushort)count);
        }

        /// <summary>
        /// Sets the DMX Values.
        /// </summary>
        /// <param name="port">UNUSISED</param>
        /// <param name="address">Startaddress</param>
        /// <param name="values">Array of Values to send</param>
        protected override void SendDMXInternal(int port, int address,
                byte[] values) {
            enttec.SendDMX((ushort)address, values);
        }

        /// <summary>
        /// Opens the Enttec Device and starts the receiving and sending thread
        /// </summary>
        protected override void OnEnable() {
            // The input state is set before opening, so the library opens in the correct
            // direction.
            enttec.Input = GetInputState(0);
            enttec.OpenInterface();
        }

        /// <summary>
        /// Closes the Enttec device
        /// </summary>
        protected override void OnDisable() {
            enttec.CloseInterface();
        }

        /// <summary>
        /// Called when the input of the interface changed
        /// </summary>
        /// <param name="port">Port</param>
        /// <param name="newState">New State if Port</param>
        protected override void OnInputStateChanged(int port, bool newState) {
            enttec.Input = newState;
        }

        /// <summary>
        /// Provides a list of editable parameters for the interface
        /// </summary>
        protected override IEnumerable<DMXInterfaceParameter>
                ParametersInternal {
            get {
                yield return new DMXInterfaceParameter(PBreaktime,
                    typeof(int),
                    EDMXInterfaceParameterType.PERSISTENT);
                yield return new DMXInterfaceParameter(PMarktime,
                    typeof(int),
                    EDMXInterfaceParameterType.PERSISTENT);
                yield return new DMXInterfaceParameter(PFPS, typeof(int),
                    EDMXInterfaceParameterType.PERSISTENT);
            }
        }

        /// <summary>
        /// Query parameter of the Interface. Called from GetParameter.
        /// </summary>
        /// <param name="parameter">Name of the Parameter</param>
        /// <returns>If the parameter exists its value; otherwise <tt>null</tt></returns>
        protected override object GetParameterInternal(string parameter) {
            if (Equals(parameter, PBreaktime))
                return enttec.BreakTime;
            else if (Equals(parameter, PMarktime))
                return enttec.MAB;
            else if (Equals(parameter, PFPS))
                return enttec.FPS;
            else if (Equals(parameter, "Input"))
                return enttec.Input;
            else
                return base.GetParameterInternal(parameter);
        }

        /// <summary>
        /// Sets a parameter of the Interface. Called from SetParameter.
        /// </summary>
        /// <param name="parameter">Name of the Parameter</param>
        /// <param name="value">Value to set</param>
        /// <returns>Result of the base implementation</returns>
        protected override bool SetParameterInternal(string parameter, object value) {
            // The values are unboxed with a direct (int) or (bool) cast. A boxed value of any
            // other type, such as a long or a string, throws InvalidCastException.
            if (Equals(parameter, PBreaktime))
                enttec.BreakTime = (int)value;
            else if (Equals(parameter, PMarktime))
                enttec.MAB = (int)value;
            else if (Equals(parameter, PFPS))
                enttec.FPS = (int)value;
            else if (Equals(parameter, "Input"))
                enttec.Input = (bool)value;
            // The return value comes from the base class even when one of these parameters was
            // handled here, so true is not guaranteed after a successful set.
            return base.SetParameterInternal(parameter, value);
        }

        /// <summary>
        /// Validates the value for a given parameter.
        /// </summary>
        /// <param name="parameter">Name of the Parameter</param>
        /// <param name="value">Value</param>
        /// <returns>Result of the base implementation if the value is in range</returns>
        protected override bool TestParameterInternal(string parameter, object value) {
            if (Equals(parameter, PBreaktime)) {
                // Break time is limited to 196–1455 µs, mark after break to 10–1355 µs, and FPS to
                // 0–40. Values outside these ranges throw a plain Exception instead of returning
                // false.
                if (((int)value < 196) || ((int)value > 1455))
                    throw new Exception(
                        "Valid range for BreakTime: 196µs - 1455µs");
            } else if (Equals(parameter, PMarktime)) {
                if (((int)value < 10) || ((int)value > 1355))
                    throw new Exception(
                        "Valid range for Mark after Break: 10µs - 1355µs");
            } else if (Equals(parameter, PFPS)) {
                if (((int)value < 0) || ((int)value > 40))
                    throw new Exception("Valid range for FPS: 0 - 40");
            }
            return base.TestParameterInternal(parameter, value);
        }
        #endregion
    }
}
