/*
 * Base class for a DMX interface that keeps the shared state and routes public calls to protected
 * virtual hooks that subclasses override. Public send, receive and complete methods first check
 * the enabled flag, authentication and per-port state, then check their arguments, and only then
 * reach the *Internal hooks. The On* hooks run before the matching state field is updated. Port
 * state is held in two dictionaries built from the metadata and keyed by port number, and an
 * optional per-port copy of sent data can be kept for GetUniverse. Authentication needs
 * ExchangeChallenges before Authenticate.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

namespace DMXLIB
{
    public abstract partial class AbstractDMXInterface : IDMXInterface
    {
        private readonly DMXInterfaceMetadata _metadata;
        /// <summary>
        /// Keyed by port number and built only when the metadata lists ports. Null means the
        /// interface has no ports, and then the getters throw; a port missing from the dictionary
        /// is rejected by CheckPortDictionary.
        /// </summary>
        private readonly Dictionary<int, bool> _outputEnabled;
        private readonly Dictionary<int, bool> _inputEnabled;

        /// <summary>
        /// When true, _universesCopies holds one buffer per port, created on that port's first
        /// accepted send and read by GetUniverse. When false the dictionary stays null.
        /// </summary>
        private readonly bool _maintainDMXUniverseCopy = false;
        private readonly Dictionary<int, byte[]> _universesCopies;

        /// <summary>
        /// Gets or sets the client communication factory.
        /// </summary>
        /// <value>
        /// The client communication factory.
        /// </value>
        public IClientCommunicationFactory CommunicationFactory { get; set; }

        public event EventHandler<DMXInChangedEventArgs<byte[]>> DMXInChanged;
        public event EventHandler<DMXInChangedEventArgs<byte>> DMXInSingleChanged;
        public event EventHandler<InterfaceWorkingChangedEventArgs> InterfaceWorkingChanged;
        public event EventHandler<EventArgs> Heartbeat;
        public event EventHandler Disposing;
        /// <summary>
        /// Null until the setter first runs, so a first assignment of false still passes the
        /// equality check and runs the disable hooks.
        /// </summary>
        private bool? _enabled = null;
        /// <summary>
        /// Set only by a matching Authenticate. Enabled consults it only when Options contains
        /// NEEDS_AUTHENTICATION.
        /// </summary>
        private bool _authenticated = false;
        private byte[] _clientChallenge = null;
        private byte[] _interfaceChallenge = null;

        protected AbstractDMXInterface(DMXInterfaceMetadata metadata, bool maintainDMXUniverseCopy = false)
        {
            _metadata = metadata;
            _maintainDMXUniverseCopy = maintainDMXUniverseCopy;

            // If no port is listed, both dictionaries stay null. A port that is both input and
            // output gets an entry in both, and every port starts disabled.
            if (Metadata.PortMetadata.Any())
            {
                _outputEnabled = new Dictionary<int, bool>();
                _inputEnabled = new Dictionary<int, bool>();
                foreach (var portMeta in Metadata.PortMetadata)
                {
                    if (portMeta.IsOutput)
                        _outputEnabled[portMeta.Port] = false;
                    if (portMeta.IsInput)
                        _inputEnabled[portMeta.Port] = false;
                }
            }

            if (_maintainDMXUniverseCopy)
                _universesCopies = new Dictionary<int, byte[]>(Metadata.PortMetadata.Count);
        }

        /// <summary>
        /// Gets the disposed flag.
        /// </summary>
        /// <value>
        /// The disposed flag.
        /// </value>
        public bool IsDisposed { get; private set; }

        #region Logger
        private ILog _logger = null;

        public ILog Logger
        {
            // Falls back to Dev0Logger.Instance when no logger is set, so Dispose and other
            // callers can log without null checks.
            get { return _logger??Dev0Logger.Instance; }
            set
            {
                _logger = value;
                // The hook runs after the field is stored, so an override reading Logger sees the
                // new value. Setting null makes the getter fall back again.
                OnLoggerChanged();
            }
        }
        #endregion

        /// <summary>
        /// Returns null when copies are not kept or nothing has been sent to this port yet.
        /// Otherwise it returns the stored buffer itself, so a caller that changes it also changes
        /// the stored universe.
        /// </summary>
        protected byte[] GetUniverse(int port)
        {
            if (_universesCopies == null)
                return null;

            byte[] value;
            _universesCopies.TryGetValue(port, out value);
            return value;
        }

        #region Overall Control
        public bool Enabled
        {
            get
            {
                // True only when enabled and, for interfaces whose Options include
                // NEEDS_AUTHENTICATION, after a successful Authenticate. A null _enabled counts as
                // off.
                return (_enabled ?? false) && ((Options & EInterfaceOptions.NEEDS_AUTHENTICATION) == 0 || _authenticated);
            }
            set
            {
                if (IsDisposed)
                    return;

                // Assigning the current value returns early, so the hooks never run twice for the
                // same state.
                if (_enabled == value)
                    return;

                // The hooks run before _enabled is stored, so inside them Enabled still reports
                // the old state. If a hook throws, _enabled keeps its old value.
                OnEnabledChanged(value);
                if (value)
                    OnEnable();
                else OnDisable();
                _enabled = value;
            }
        }
        #endregion

        #region Output Ports
        /// <summary>
        /// Throws if the interface has no ports or the port has no output entry. Requesting the
        /// state the port already has does nothing.
        /// </summary>
        public virtual void SetOutputState(int port, bool state)
        {
            if (IsDisposed)
                return;

            CheckPortDictionary(_outputEnabled, port);

            if (GetOutputState(port) == state)
                return;

            // Single throws unless the metadata lists this port exactly once. Enabling output on a
            // non-duplex port whose input is on first turns the input off. For example, with port
            // 1's input on, SetOutputState(1, true) first runs SetInputState(1, false) with all
            // its input hooks, and only then the output hooks.
            var meta = Metadata.PortMetadata.Single((c) => c.Port == port);
            if (state && meta.IsInput)
                if (!meta.IsDuplex && GetInputState(port))
                    SetInputState(port, false);

            // These hooks run before the dictionary is updated, so GetOutputState inside them
            // still returns the old state; OnPortStateChanged follows the update.
            OnOutputStateChanged(port, state);

            if (state)
                OnOutputEnable(port);
            else OnOutputDisable(port);


            _outputEnabled[port] = state;
            OnPortStateChanged(port);
        }

        /// <summary>
        /// Returns false for a port with no output entry instead of throwing, unlike
        /// SetOutputState.
        /// </summary>
        public virtual bool GetOutputState(int port)
        {
            if (_outputEnabled == null)
                throw new InvalidOperationException("Can't access port on an interface that has no ports");
            return _outputEnabled.ContainsKey(port) && _outputEnabled[port];
        }
        #endregion

        #region Input Ports
        /// <summary>
        /// Mirror of SetOutputState for the input side. Enabling input on a non-duplex port with
        /// its output on turns the output off first.
        /// </summary>
        public virtual void SetInputState(int port, bool state)
        {
            if (IsDisposed)
                return;

            CheckPortDictionary(_inputEnabled, port);

            if (GetInputState(port) == state)
                return;

            var meta = Metadata.PortMetadata.Single((c) => c.Port == port);
            if (state && meta.IsOutput)
                if (!meta.IsDuplex && GetOutputState(port))
                    SetOutputState(port, false);

            OnInputStateChanged(port, state);

            if (state)
                OnInputEnable(port);
            else OnInputDisable(port);


            _inputEnabled[port] = state;
            OnPortStateChanged(port);
        }

        public virtual bool GetInputState(int port)
        {
            if (_inputEnabled == null)
                throw new InvalidOperationException("Can't access port on an interface that has no ports");
            return _inputEnabled.ContainsKey(port) && _inputEnabled[port];
        }
        #endregion

        /// <summary>
        /// Keeps two failures apart: no port dictionary at all gives InvalidOperationException, and
        /// an unknown port number gives ArgumentOutOfRangeException.
        /// </summary>
        protected void CheckPortDictionary(Dictionary<int, bool> dict, int port)
        {
            if (dict == null)
                throw new InvalidOperationException("Can't access port on an interface that has no ports");
            if (!dict.ContainsKey(port))
                throw new ArgumentOutOfRangeException("port");
        }

        #region Authentication
        /// <summary>
        /// First step of the handshake. It keeps the client's challenge and answers with a fresh
        /// random challenge, the 16 bytes of a new GUID; calling it again replaces both.
        /// </summary>
        public byte[] ExchangeChallenges(byte[] clientChallenge)
        {
            _clientChallenge = clientChallenge;
            _interfaceChallenge = Guid.NewGuid().ToByteArray();
            return _interfaceChallenge;
        }

        /// <summary>
        /// Second step. Both stored challenges are replaced by their processed forms, and a
        /// byte-for-byte match between the caller's value and the processed interface challenge
        /// marks the interface authenticated. The processed client challenge is returned whether or
        /// not the match succeeded. A second call without a new exchange processes the already
        /// processed values again.
        /// </summary>
        public byte[] Authenticate(byte[] processedInterfaceChallenge)
        {
            if (_clientChallenge == null)
                throw new InvalidOperationException("No Challenge available. Need to call ExchangeChallenges first.");

            if(processedInterfaceChallenge == null)
                throw new ArgumentNullException("No processed Challenge passed!");

            _clientChallenge = ProcessClientChallenge(_clientChallenge);
            _interfaceChallenge = ProcessInterfaceChallenge(_interfaceChallenge);

            if (processedInterfaceChallenge.SequenceEqual(_interfaceChallenge))
                _authenticated = true;

            return _clientChallenge;
        }
        #endregion

        #region Metadata
        /// <summary>
        /// Defaults that apply when a subclass does not override them: no options, so no
        /// authentication is required; whole-universe sends; delta receives; no working-changed
        /// event; and a heartbeat interval of 100.
        /// </summary>
        public virtual EInterfaceOptions Options
        {
            get { return EInterfaceOptions.NONE;  }
        }

        public virtual ESendMode SendMode
        {
            get { return ESendMode.FULL_UNIVERSE;  }
        }

        public virtual EReceiveMode ReceiveMode
        {
            get { return EReceiveMode.DELTA_UNIVERSE; }
        }

        public DMXInterfaceMetadata Metadata
        {
            get { return _metadata; }
        }

        public virtual bool SupportsWorkingChangedEvent
        {
            get { return false; }
        }

        public virtual int HeartbeatMsInterval
        {
            get { return 100; }
        }
        #endregion
        
        #region Send DMX
        /// <summary>
        /// Silently drops the value when the interface is off, the port's output is off or the
        /// instance is disposed, though GetOutputState still throws on an interface with no ports.
        /// In SINGLE_DMX mode the byte hook is used; otherwise the array hook gets a one-element
        /// array.
        /// </summary>
        public void SendDMX(int port, int address, byte value)
        {
            if (!Enabled || !GetOutputState(port) || IsDisposed)
                return;

            if (address < 0 || address >= LumosDMXConstants.UNIVERSE_SIZE)
                throw new ArgumentOutOfRangeException("address");

            if (SendMode == ESendMode.SINGLE_DMX)
                SendDMXInternal(port, address, value);
            else SendDMXInternal(port, address, new [] { value });

            // The copy is updated after the hook and only for sends that were not dropped. For
            // example, sending 255 to address 10 sets index 10 of this port's buffer, creating a
            // zeroed buffer first if needed.
            if (_maintainDMXUniverseCopy)
            {
                byte[] valueCopy;
                if (!_universesCopies.TryGetValue(port, out valueCopy))
                    _universesCopies[port] = valueCopy = new byte[LumosDMXConstants.UNIVERSE_SIZE];
                valueCopy[address] = value;
            }
        }

        /// <summary>
        /// The range check keeps every write inside one universe, because the last index written,
        /// address + values.Length - 1, must be below UNIVERSE_SIZE. In SINGLE_DMX mode each byte
        /// becomes its own hook call with an increasing address.
        /// </summary>
        public void SendDMX(int port, int address, byte[] values)
        {
            if (!Enabled || !GetOutputState(port) || IsDisposed)
                return;

            if (values == null)
                throw new ArgumentNullException("values");

            if (address < 0 || address >= LumosDMXConstants.UNIVERSE_SIZE)
                throw new ArgumentOutOfRangeException("address");
            if (address + values.Length > LumosDMXConstants.UNIVERSE_SIZE)
                throw new ArgumentOutOfRangeException("values", "The address + values.length > " + LumosDMXConstants.UNIVERSE_SIZE);

            if (SendMode == ESendMode.SINGLE_DMX)
                for (int i = 0; i < values.Length; i++)
                    SendDMXInternal(port, address + i, values[i]);
            else { SendDMXInternal(port, address, values); }

            if (_maintainDMXUniverseCopy)
            {
                // In FULL_UNIVERSE mode a whole-universe array sent from address 0 is itself stored as
                // the copy, so later changes to that array show in GetUniverse.
                if (SendMode == ESendMode.FULL_UNIVERSE && address == 0 && values.Length == LumosDMXConstants.UNIVERSE_SIZE)
                    _universesCopies[port] = values;
                else
                {
                    byte[] valueCopy;
                    if (!_universesCopies.TryGetValue(port, out valueCopy))
                        _universesCopies[port] = valueCopy = new byte[LumosDMXConstants.UNIVERSE_SIZE];
                    // Partial writes go into the per-port buffer; for example, address 10 with 3
                    // values fills indexes 10 to 12. If that buffer is a caller's array stored by
                    // an earlier whole-universe send, this writes into that array.
                    Array.Copy(values,0,valueCopy,address,values.Length);
                }
            }
        }
        #endregion

        /// <summary>
        /// Forwarded only when the interface is enabled and this port's output is on.
        /// </summary>
        public void PortComplete(int port)
        {
            if (!Enabled || !GetOutputState(port) || IsDisposed)
                return;
            PortCompleteInternal(port);
        }

        /// <summary>
        /// Forwarded whenever the interface is enabled, whatever the port states.
        /// </summary>
        public void InterfaceComplete()
        {
            if (!Enabled || IsDisposed)
                return;
            InterfaceCompleteInternal();
        }

        #region Internal Method Hooks
        /// <summary>
        /// The default hooks do nothing, so a subclass must override the overload that matches its
        /// SendMode for data to go anywhere.
        /// </summary>
        protected virtual void SendDMXInternal(int port, int address, byte value)
        {
        }

        protected virtual void SendDMXInternal(int port, int address, byte[] values)
        {
        }

        protected virtual void PortCompleteInternal(int port)
        {
        }

        protected virtual void InterfaceCompleteInternal()
        {
        }
        #endregion

        #region Get DMX
        /// <summary>
        /// Returns 0 when the interface is off, the port's input is off or the instance is
        /// disposed. In SINGLE_DMX mode it uses the byte hook; otherwise it reads one value through
        /// the array hook and takes its first element.
        /// </summary>
        public byte GetDMX(int port, int address)
        {
            if (!Enabled || !GetInputState(port) || IsDisposed)
                return 0;

            if (address < 0 || address >= LumosDMXConstants.UNIVERSE_SIZE)
                throw new ArgumentOutOfRangeException("address");

            return ReceiveMode == EReceiveMode.SINGLE_DMX ? GetDMXInternal(port, address) : GetDMXInternal(port, address, 1)[0];
        }

        /// <summary>
        /// When reading is not allowed, returns a zeroed array of the requested length. In
        /// SINGLE_DMX mode the result is built with one hook call per address, so address 5 with
        /// count 3 reads 5, 6 and 7.
        /// </summary>
        public byte[] GetDMX(int port, int address, int count)
        {
            if (!Enabled || !GetInputState(port) || IsDisposed)
                return new byte[count];

            if (address < 0 || address >= LumosDMXConstants.UNIVERSE_SIZE)
                throw new ArgumentOutOfRangeException("address");
            if (address + count > LumosDMXConstants.UNIVERSE_SIZE)
                throw new ArgumentOutOfRangeException("count","The address + count > " + LumosDMXConstants.UNIVERSE_SIZE);

            if (ReceiveMode == EReceiveMode.SINGLE_DMX)
            {
                var ret = new byte[count];
                for (int i = 0; i < count; i++)
                    ret[i] = GetDMXInternal(port, i + address);
                return ret;
            }

            return GetDMXInternal(port, address, count);
        }
        #endregion

        #region Internal Get DMX Methods
        /// <summary>
        /// The default hooks report zeros, one byte or count bytes.
        /// </summary>
        protected virtual byte GetDMXInternal(int port, int address)
        {
            return 0x00;
        }

        protected virtual byte[] GetDMXInternal(int port, int address, int count)
        {
            return new byte[count];
        }
        #endregion

        #region Parameters
        /// <summary>
        /// Each read rebuilds the list from ParametersInternal, with null treated as empty.
        /// Parameters without ObjectContainer enum values are passed through as they are.
        /// </summary>
        public IEnumerable<DMXInterfaceParameter> Parameters
        {
            get
            {
                var parameters = new List<DMXInterfaceParameter>();
                _objectProxy.Clear();
                // Enum values that are ObjectContainer are replaced by wrappers with new GUID
                // names on every call; the map keeps the wrappers of the latest read so
                // SetParameter can turn them back.
                foreach (DMXInterfaceParameter p in ParametersInternal ?? Enumerable.Empty<DMXInterfaceParameter>())
                {
                    if (p.EnumValues == null || !p.EnumValues.OfType<ObjectContainer>().Any())
                    {
                        parameters.Add(p);
                        continue;
                    }

                    // The new array is filled in the original order, so values that are not
                    // containers keep their positions next to the wrappers.
                    object[] enums = new object[p.EnumValues.Count()];
                    int i = 0;
                    foreach (var ev in p.EnumValues)
                    {
                        ObjectContainer oc;
                        if ((oc = ev as ObjectContainer) != null)
                        {
                            var replacement = new ObjectContainerWrapper(System.Guid.NewGuid().ToString(), oc);
                            // _objectProxy is cleared on each Parameters read, since every call makes
                            // new wrappers.
                            _objectProxy[replacement] = oc;
                            enums[i++] = replacement;
                        }
                        else enums[i++] = ev;
                    }

                    parameters.Add(new DMXInterfaceParameter(p.Name, p.ParameterType, p.Options, enums));
                }
                // Callers get a read-only view of a new list built for this call.
                return parameters.AsReadOnly();
            }
        }

        /// <summary>
        /// Holds only the wrappers from the latest Parameters read, so a wrapper from an older read
        /// is not found here.
        /// </summary>
        private readonly Dictionary<ObjectContainerWrapper, ObjectContainer>  _objectProxy = new Dictionary<ObjectContainerWrapper, ObjectContainer>();

        /// <summary>
        /// When the hook returns an ObjectContainer, this returns the wrapper from the latest
        /// Parameters read whose container has equal Text, so callers see the same objects as in
        /// the enum list. If there is no such wrapper, the raw value is returned.
        /// </summary>
        public object GetParameter(string parameter)
        {
            var ret = GetParameterInternal(parameter);

            var retC = ret as ObjectContainer;
            if (retC != null)
            {
                var pair = _objectProxy.FirstOrDefault(c => Object.Equals(c.Value.Text, retC.Text));
                if (pair.Key != null)
                    return pair.Key;
            }

            return ret;
        }

        /// <summary>
        /// Turns a wrapper back into its container, through _objectProxy for wrappers from the
        /// latest read and through the wrapper's Member otherwise. Other values pass through
        /// unchanged.
        /// </summary>
        public bool SetParameter(string parameter, object value)
        {
            var valueC = value as ObjectContainerWrapper;
            if (valueC != null)
            {
                if (_objectProxy.ContainsKey(valueC))
                    value = _objectProxy[valueC];
                else value = valueC.Member;
            }
            return SetParameterInternal(parameter, value);
        }

        /// <summary>
        /// Same unwrapping as SetParameter, then the hook decides whether the value would be
        /// accepted.
        /// </summary>
        public bool TestParameter(string parameter, object value)
        {
            var valueC = value as ObjectContainerWrapper;
            if (valueC != null)
            {
                if (_objectProxy.ContainsKey(valueC))
                    value = _objectProxy[valueC];
                else value = valueC.Member;
            }
            return TestParameterInternal(parameter, value);
        }
        #endregion

        #region Parameters Internal Method Hooks
        protected virtual IEnumerable<DMXInterfaceParameter> ParametersInternal
        {
            get { return Enumerable.Empty<DMXInterfaceParameter>(); }
        }

        protected virtual object GetParameterInternal(string parameter)
        {
            return null;
        }

        /// <summary>
        /// By default setting reports failure while testing reports success.
        /// </summary>
        protected virtual bool SetParameterInternal(string parameter, object value)
        {
            return false;
        }

        protected virtual bool TestParameterInternal(string parameter, object value)
        {
            return true;
        }
        #endregion

        public virtual bool GetInterfaceWorking()
        {
            return true;
        }

        public virtual void initialize()
        {
        }

        #region Dispose
        /// <summary>
        /// Later calls return at once. Each step has its own try, so one failing step does not stop
        /// the rest, and failures are only logged at debug level.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed)
                return;

            try
            {
                OnDisposing();
            }
            catch (Exception e)
            {
                Logger.Debug("Exception in OnDisposing Event: {0}", e, e.Message);
            }

            try
            {
                // Disabling runs on a separate task and is waited on for at most 1000 ms; on
                // timeout the exception is logged and disposal goes on while that task may still
                // be running. It has to come before IsDisposed is set, because the Enabled setter
                // ignores calls on a disposed instance.
                if (_enabled == true)
                {
                    var timeoutErrorTask = Task.Factory.StartNew(() => Enabled = false);
                    if (!timeoutErrorTask.Wait(1000))
                        throw new TimeoutException("Timeout");
                }
            }
            catch (Exception exc)
            {
                Logger.Debug("Exception setting Enabled = false: {0}", exc, exc.Message);
            }

            try
            {
                DisposeHook();
            }
            catch(Exception e)
            {
                Logger.Debug("Exception in DisposeHook: {0}", e, e.Message);
            }
          
            
            
            #region release event handlers so that they can be automatically GCed

            // Handlers are dropped only after DisposeHook, so the hook can still raise events.
            DMXInChanged = null;
            DMXInSingleChanged = null;
            InterfaceWorkingChanged = null;
            Heartbeat = null;
            Disposing = null;

            #endregion

            // Set last, so every step above still sees the instance as live.
            IsDisposed = true;
        }
        #endregion

        protected virtual void DisposeHook()
        {
        }

        #region Fireable Events
        /// <summary>
        /// These overloads wrap the data with this interface's ID. The array form raises
        /// DMXInChanged and the single-byte form raises DMXInSingleChanged.
        /// </summary>
        protected virtual void OnDMXInChanged(int port, int address, byte[] value)
        {
            OnDMXInChanged(new DMXInChangedEventArgs<byte[]>(Metadata.InterfaceID, port, address, value));
        }

        protected virtual void OnDMXInChanged(int port, int address, byte value)
        {
            OnDMXInChanged(new DMXInChangedEventArgs<byte>(Metadata.InterfaceID, port, address, value));
        }

        protected virtual void OnDMXInChanged(DMXInChangedEventArgs<byte[]> args)
        {
            if(DMXInChanged != null)
                DMXInChanged(this, args);
        }

        protected virtual void OnDMXInChanged(DMXInChangedEventArgs<byte> args)
        {
            if (DMXInSingleChanged != null)
                DMXInSingleChanged(this, args);
        }

        protected virtual void OnInterfaceWorkingChanged(bool newState, bool error = false)
        {
            if (InterfaceWorkingChanged != null)
                InterfaceWorkingChanged(this,new InterfaceWorkingChangedEventArgs(newState, error));
        }

        protected virtual void OnHeartbeat()
        {
            if(Heartbeat != null)
                Heartbeat(this, EventArgs.Empty);
        }

        protected void OnDisposing()
        {
            if (Disposing != null)
                Disposing(this, EventArgs.Empty);
        }
        #endregion

        #region Fireable Event Method Hooks
        /// <summary>
        /// On an Enabled change the hooks run as OnEnabledChanged, then OnEnable or OnDisable. On a
        /// port change they run as On*StateChanged, then On*Enable or On*Disable, and
        /// OnPortStateChanged after the new state is stored.
        /// </summary>
        protected virtual void OnEnabledChanged(bool enabled)
        {
        }

        protected virtual void OnEnable()
        {
        }

        protected virtual void OnDisable()
        {
        }

        protected virtual void OnOutputStateChanged(int port, bool newState)
        {
        }

        protected virtual void OnOutputEnable(int port)
        {
        }

        protected virtual void OnOutputDisable(int port)
        {
        }

        protected virtual void OnInputStateChanged(int port, bool newState)
        {
        }

        protected virtual void OnInputEnable(int port)
        {
        }

        protected virtual void OnInputDisable(int port)
        {
        }

        protected virtual void OnPortStateChanged(int port)
        {
        }

        protected virtual void OnLoggerChanged()
        {
        }
        #endregion
    }
}
