using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using DMXLIB;
using FTD2XX_NET;

namespace org.symefen.lumos.Kernel.DMX {
    /// <summary>
    /// DMX Interface for the Enttec Open DMX Interface
    /// </summary>
    public class EnttecOpenDmxInterface : AbstractDMXInterface {

        /// <summary>
        /// Each parameter has a spaced and an unspaced id. Only PDevice, PUniverseSize_ and
        /// PRefreshRate_ are matched below, so a caller using "Refresh Rate" or "Universe Size"
        /// gets null from Get and false from Set.
        /// </summary>
        private const string PDevice_ = "Device";
        private const string PDevice = "Device";
        private const string PRefreshRate_ = "RefreshRate";
        private const string PRefreshRate = "Refresh Rate";
        private const string PUniverseSize_ = "UniverseSize";
        private const string PUniversesize = "Universe Size";

        #region Fields
        private FTDI _ftdi;
        private FTDIDeviceMetadata _devMeta;
        private int _handle = -1;

        private int _universeSize = 512;
        private int _refreshRate = 22;

        private IntPtr _dmxOutUniverse;
        /// <summary>
        /// Held in a readonly field so the delegate passed to ODMX_StartReceiving stays reachable
        /// for as long as this object lives, and the native callback keeps pointing at a live
        /// delegate.
        /// </summary>
        private readonly EnttecOpenDmxWrapper.ChangedChannel _changedChannel;
        private IntPtr _dmxInUniverse;
        private byte[] _dmxInUniverseM;
        #endregion

        /// <summary>
        /// Instantiates an Enttec Open DMX Interface
        /// </summary>
        /// <param name="metadata">Interface Metadata</param>
        public EnttecOpenDmxInterface(DMXInterfaceMetadata metadata)
            : base(metadata) {
            _ftdi = new FTDI();
            _changedChannel = OnChangedChannel;
        }

        #region Properties
        /// <summary>
        /// Values are written at their address into the device's universe
        /// </summary>
        public override ESendMode SendMode {
            get { return ESendMode.DELTA_UNIVERSE; }
        }

        /// <summary>
        /// Values are read from the received universe as a block
        /// </summary>
        public override EReceiveMode ReceiveMode {
            get { return EReceiveMode.DELTA_UNIVERSE; }
        }
        #endregion

        #region Methods
        #region Abstract AbstactInterface Methods
        /// <summary>
        /// Send implementation
        /// </summary>
        /// <param name="port">Port to send data to</param>
        /// <param name="address">Startaddress</param>
        /// <param name="values">Data</param>
        protected override void SendDMXInternal(int port, int address, byte[] values) {
            // Before OpenDevice succeeds the output pointer is IntPtr.Zero, and values sent in
            // that state are dropped without error.
            if (_dmxOutUniverse == IntPtr.Zero) return;
            // The native out-universe has 513 bytes, and byte 0 is not transmitted, so channel
            // address 0 is byte 1.
            Marshal.Copy(values, 0, DMXTools.Offset(_dmxOutUniverse, address + 1), values.Length);
        }

        /// <summary>
        /// Receive implementation
        /// </summary>
        /// <param name="port">Port to receive data from</param>
        /// <param name="address">Port Adress</param>
        /// <param name="count">Count of receiving values</param>
        /// <returns>Received Data</returns>
        protected override byte[] GetDMXInternal(int port, int address, int count) {
            // A full 512-byte request returns the live receive buffer itself, not a copy, so later
            // callbacks change what the caller holds. The buffer is null until EnableReceive runs.
            if (count == 512) return _dmxInUniverseM;
            var result = new byte[count];
            Array.Copy(_dmxInUniverseM, address, result, 0, count);
            return result;
        }
        #endregion

        #region Overrided From AbstractDMXInterface
        /// <summary>
        /// Called when the interface shuts down
        /// </summary>
        protected override void DisposeHook() {
            CloseDevice();
        }

        /// <summary>
        /// Enable Input
        /// </summary>
        /// <param name="port">Port to enable</param>
        protected override void OnInputEnable(int port) {
            EnableReceive();
        }

        /// <summary>
        /// Enable Output
        /// </summary>
        /// <param name="port">Port to enable</param>
        protected override void OnOutputEnable(int port) {
            EnableSend();
        }

        /// <summary>
        /// Enables the device
        /// </summary>
        protected override void OnEnable() {
            // Only one direction runs at a time. Output takes precedence when both are enabled,
            // because EnableSend and EnableReceive each stop the other.
            OpenDevice();
            if (GetOutputState(0)) EnableSend();
            else if (GetInputState(0)) EnableReceive();
        }

        /// <summary>
        /// Disables the device
        /// </summary>
        protected override void OnDisable() {
            DisableSend();
            DisableReceive();
            CloseDevice();
        }
        /// <summary>
        /// Parameters
        /// </summary>
        protected override IEnumerable<DMXInterfaceParameter> ParametersInternal {
            get {
                // Connected devices are listed, and the selected one is added as well, so the
                // current choice stays an option even when it is unplugged or already open.
                var ftdiDevices = _ftdi.GetConntectedDevices(false).ToList();
                if (_devMeta != null)  ftdiDevices.Add(_devMeta);
                var devices = ftdiDevices.Cast<object>().ToObjectContainer().Cast<object>().ToArray();
                yield return new DMXInterfaceParameter(PDevice, typeof (string),
                    EDMXInterfaceParameterType.PERSISTENT, devices);
                yield return new DMXInterfaceParameter(PUniverseSize_, typeof(ushort), EDMXInterfaceParameterType.PERSISTENT);
                yield return new DMXInterfaceParameter(PRefreshRate_, typeof(byte), EDMXInterfaceParameterType.PERSISTENT);
            }
        }

        /// <summary>
        /// Returns the Parameter
        /// </summary>
        /// <param name="parameter">Parameter Id</param>
        /// <returns>Parameter</returns>
        protected override object GetParameterInternal(string parameter) {
            if (Equals(parameter, PDevice))
                return _devMeta == null ? null : new ObjectContainer(_devMeta.ToString(), _devMeta);
            if (Equals(parameter, PUniverseSize_))
                return _universeSize;
            if (Equals(parameter, PRefreshRate_))
                return _refreshRate;
            return null;
        }

        /// <summary>
        /// Changes the Parameter
        /// </summary>
        /// <param name="parameter">Parameter Id</param>
        /// <param name="value">Value</param>
        /// <returns><c>true</c> if the parameter exists and was changed</returns>
        protected override bool SetParameterInternal(string parameter, object value) {
            if (Equals(parameter, PDevice)) {
                bool isFirst = _devMeta == null;
                // The value must be an ObjectContainer whose Tag is FTDIDeviceMetadata, otherwise
                // the casts throw. Only the first selection is resolved through FindDevice.
                _devMeta = (FTDIDeviceMetadata)((ObjectContainer)value).Tag;
                if(isFirst)_devMeta = _ftdi.FindDevice(_devMeta);

                // The device is reopened so the new selection takes effect, and it is reopened
                // only if the interface is currently enabled.
                OnDisable();
                if (Enabled) OnEnable();
                return true;
            } else if (Equals(parameter, PUniverseSize_)) {
                _universeSize = Convert.ToInt32(value);
                // With no open handle the value is only stored, and EnableSend applies it later.
                if (_handle >= 0) EnttecOpenDmxWrapper.ODMX_SetMaxTransmitChannel(_handle,_universeSize);
                return true;
            } else if (Equals(parameter, PRefreshRate_)) {
                _refreshRate = Convert.ToInt32(value);
                if (_handle >= 0) EnttecOpenDmxWrapper.ODMX_SetRefreshRate(_handle, _refreshRate);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Validates a value for a parameter
        /// </summary>
        /// <param name="parameter">Parameter Id</param>
        /// <param name="value">Value</param>
        /// <returns><c>true</c> if the value is valid</returns>
        protected override bool TestParameterInternal(string parameter, object value) {
            if (Equals(parameter, PDevice)) {
                if (!(value is ObjectContainer))
                    throw new ArgumentException("DevString is not a valid string");
                return true;
            } else if (Equals(parameter, PUniverseSize_)) {
                var count = Convert.ToInt32(value);
                // 1..512 matches the range that ODMX_SetMaxTransmitChannel accepts.
                if ((count < 1) || (count > 512))
                    throw new ArgumentException("Universe Size must be between 1 and 512");
                return true;
            } else if (Equals(parameter, PRefreshRate_)) {
                var rate = Convert.ToInt32(value);
                // 1..44 matches the range that ODMX_SetRefreshRate accepts.
                if ((rate < 1) || (rate > 44))
                    throw new ArgumentException("Refresh Rate must be between 1 and 44");
                return true;
            }
            return false;
        }
        #endregion

        #region Interface
        private bool OpenDevice() {
            // The previous handle is always released before a new open, so a handle is never
            // leaked.
            CloseDevice();

            // ODMX_Open does not use the selected metadata. The check only prevents opening before
            // a device is chosen.
            if (_devMeta == null) return false;

            _handle = EnttecOpenDmxWrapper.ODMX_Open();
            if (_handle >= 0) _dmxOutUniverse = EnttecOpenDmxWrapper.ODMX_GetDmxOutUniverse(_handle);
            return _handle >= 0;
        }

        private void CloseDevice() {
            if (_handle == -1) return;
            EnttecOpenDmxWrapper.ODMX_Close(_handle);
            _handle = -1;
        }

        private void EnableSend() {
            if (_handle < 0) return;
            // Receiving is stopped first because the device runs in one direction at a time. The
            // transmit size and rate are pushed only after StartSending.
            EnttecOpenDmxWrapper.ODMX_StopReceiving(_handle);
            EnttecOpenDmxWrapper.ODMX_StartSending(_handle);
            EnttecOpenDmxWrapper.ODMX_SetMaxTransmitChannel(_handle, _universeSize);
            EnttecOpenDmxWrapper.ODMX_SetRefreshRate(_handle, _refreshRate);
        }

        private void DisableSend() {
            if (_handle >= 0)
                EnttecOpenDmxWrapper.ODMX_StopSending(_handle);
        }

        private void EnableReceive() {
            if (_handle < 0) return;
            // The native side expects 513 bytes, with index 0 unused; channels start at byte 1.
            _dmxInUniverseM = new byte[512];
            _dmxInUniverse = Marshal.AllocHGlobal(513);
            Marshal.Copy(new byte[513], 0, _dmxInUniverse, 513);
            EnttecOpenDmxWrapper.ODMX_StopSending(_handle);
            EnttecOpenDmxWrapper.ODMX_StartReceiving(_handle, _dmxInUniverse,_changedChannel);
        }

        private void DisableReceive() {
            if (_handle >= 0) EnttecOpenDmxWrapper.ODMX_StopReceiving(_handle);
            // The managed mirror is cleared before the unmanaged block is freed, and the pointer
            // is reset so a second call does not free it twice.
            _dmxInUniverseM = null;
            if (_dmxInUniverse != IntPtr.Zero) {
                Marshal.FreeHGlobal(_dmxInUniverse);
                _dmxInUniverse = IntPtr.Zero;
            }
        }
        #endregion

        #region Events
        private void OnChangedChannel(int channel, byte value) {
            // On any changed channel the whole 512-byte block is copied back, and the full
            // universe from address 0 is reported instead of only the one channel.
            Marshal.Copy(DMXTools.Offset(_dmxInUniverse, 1), _dmxInUniverseM, 0, 512);
            OnDMXInChanged(0, 0, _dmxInUniverseM);
        }
        #endregion
        #endregion
    }
}
