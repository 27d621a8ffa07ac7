/*
 * Drives an Art-Net network interface through a native library wrapper. It keeps one unmanaged
 * send buffer and one managed receive buffer per universe. When enabled, it creates up to four
 * library nodes bound to the chosen IP address and configures their net, subnet and port
 * addresses. It joins the extra nodes to the first (master) node, starts them all, and then runs a
 * read thread plus resend and poll timers. Outgoing DMX is copied into the send buffers and sent
 * when a port completes or its resend timer fires. Incoming DMX reaches handle_dmx, which stores
 * only changed bytes and reports each change. All access to the node list is serialized by locking
 * _nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Timers;
using DMXLIB;
using DMXLIB.I18N;

namespace org.symefen.lumos.Kernel.DMX
{
    public class ArtNetInterface : AbstractDMXInterface, IIPAddressUser
    {
        /// <summary>
        /// Selects the protocol version chosen by the user; only Version4 allows several nodes and
        /// bind indexes, see SupportsMultipleDevices.
        /// </summary>
        private enum ArtNetVersion
        {
            Version1,
            Version4
        }

        private static readonly IntPtr NULL = IntPtr.Zero;
        /// <summary>
        /// Parameter names pass through T._ for translation, and lookups compare against these same
        /// strings, so the per-device names are built from them at run time.
        /// </summary>
        public static readonly string PARA_IP = T._("Bind To");
        public static readonly string PARA_ARTNET = T._("Version");
        public static readonly string PARA_ARTNET_1 = "1, 2, 3";
        public static readonly string PARA_ARTNET_4 = "4";
        public static readonly string PARA_BCAST_LIMIT = T._("Broadcast limit");
        public static readonly string PARA_RECEIVE_LOCAL = T._("Receive local");
        public static readonly string PARA_NET = T._("Net");
        public static readonly string PARA_SUBNET = T._("Subnet");
        public static readonly string PARA_SEND = T._("Send Universe");
        public static readonly string PARA_RECEIVE = T._("Receive Universe");

        /// <summary>
        /// Choice lists built in the constructor: net values 0 to 127, subnet and port values 0 to
        /// 15, broadcast limit 0 to 30.
        /// </summary>
        public readonly string[] PARA_NET_ENUM;
        public readonly string[] PARA_SUB_ENUM;
        public readonly string[] PARA_BCAST_LIMIT_ENUM;

        /// <summary>
        /// Each node serves four universes, so universe index = node index * ARTNET_PORT_COUNT +
        /// local port.
        /// </summary>
        private const int ARTNET_PORT_COUNT = 4;
        private const int VIRTUAL_DEVICE_COUNT = 4;
        private readonly ArtNetWrapper _wrapper = new ArtNetWrapper();
        /// <summary>
        /// Kept in a field so the delegate handed to native code stays reachable as long as this
        /// object lives.
        /// </summary>
        private readonly artnet_dmx_handler _dmx_recv;
        /// <summary>
        /// First node created on enable; extra nodes are joined to it, and it is the node used for
        /// reading, polling, sync and raw sends.
        /// </summary>
        private IntPtr _master = NULL;
        private readonly List<IntPtr> _nodes = new List<IntPtr>();

        /// <summary>
        /// Unmanaged per-universe send buffers, zero-filled in the constructor and freed in
        /// DisposeHook; native send calls read directly from these pointers.
        /// </summary>
        private readonly IntPtr[] _bufferTx = new IntPtr[LumosDMXConstants.MAX_DMX_UNIVERSES];
        /// <summary>
        /// Managed per-universe copies of the last received values, compared by handle_dmx so that
        /// only changed channels are reported.
        /// </summary>
        private readonly byte[][] _mBufferRx = Enumerable.Range(0, LumosDMXConstants.MAX_DMX_UNIVERSES).Select(c => new byte[LumosDMXConstants.UNIVERSE_SIZE]).ToArray();

        /// <summary>
        /// Per-universe resend timers: each fires 800 ms after the last completed send of its port
        /// and repeats, so an idle universe is still sent regularly.
        /// </summary>
        private readonly System.Timers.Timer[] _timerTx = new System.Timers.Timer[LumosDMXConstants.MAX_DMX_UNIVERSES];
        /// <summary>
        /// Set by OnDisable and checked by the read loop each pass; marked volatile so the worker
        /// thread sees the change.
        /// </summary>
        private volatile bool _worker_Read_Stop_Requested;
        private Thread _worker_Read;
        private readonly System.Timers.Timer _timerPollTx;

        private ArtNetVersion _version = ArtNetVersion.Version4;
        /// <summary>
        /// Net and subnet per virtual device (index 0 to 3); net starts at 0 for all four, subnet
        /// starts as 0, 0, 1, 1.
        /// </summary>
        private byte[] _net = new byte[ARTNET_PORT_COUNT];
        private byte[] _subnet = {0, 0, 1, 1};
        private int _receiveLocal = 1;
        /// <summary>
        /// Port address per universe, indexed virtualDevice * 4 + port; for example, device 1 port
        /// 2 is index 6, which sends on 10 and, from the array below, receives on 14.
        /// </summary>
        private readonly byte[] _sendPortAddr = {
                                                    0, 1, 2, 3,
                                                    8, 9, 10, 11,
                                                    0, 1, 2, 3,
                                                    8, 9, 10, 11
                                                };

        private readonly byte[] _receivePortAddr = {
                                                       4, 5, 6, 7,
                                                       12, 13, 14, 15,
                                                       4, 5, 6, 7,
                                                       12, 13, 14, 15
                                                   };

        private int _bcastLimit;

        public ArtNetInterface(DMXInterfaceMetadata metadata)
            : base(metadata, false)
        {
            // Binds the receive callback once, before any node exists, so every node gets the same
            // delegate instance.
            _dmx_recv = handle_dmx;
            PARA_NET_ENUM = new string[128];
            for (byte n = 0; n < 128; n++)
            {
                PARA_NET_ENUM[n] = n.ToString();
            }

            PARA_SUB_ENUM = new string[16];
            for (byte sub = 0; sub < 16; sub++)
            {
                PARA_SUB_ENUM[sub] = sub.ToString();
            }

            PARA_BCAST_LIMIT_ENUM = new string[31];
            for (int bcast = 0; bcast <= 30; bcast++)
            {
                PARA_BCAST_LIMIT_ENUM[bcast] = bcast.ToString();
            }

            // Creates one resend timer per output universe; vd copies the loop variable so each
            // lambda gets its own port number.
            for (int virtualDevice = 0; virtualDevice < LumosDMXConstants.MAX_DMX_OUT_UNIVERSES; virtualDevice++)
            {
                int vd = virtualDevice;
                _timerTx[virtualDevice] = new System.Timers.Timer
                                              {
                                                  Interval = 800,
                                                  AutoReset = true
                                              };
                _timerTx[virtualDevice].Elapsed += (s, a) => _timerTx_Elapsed(vd);
            }

            // The poll timer fires every 2.5 s and, through the Timer default AutoReset, keeps
            // repeating while enabled.
            _timerPollTx = new System.Timers.Timer {Interval = 2500};
            _timerPollTx.Elapsed += _timerPollTx_Elapsed;

            // All-zero array used only to clear each new unmanaged buffer, so the first send of a
            // universe never carries random memory.
            var cdta = new byte[LumosDMXConstants.UNIVERSE_SIZE];
            for (int universe = 0; universe < LumosDMXConstants.MAX_DMX_UNIVERSES; universe++)
            {
                _bufferTx[universe] = System.Runtime.InteropServices.Marshal.AllocHGlobal(LumosDMXConstants.UNIVERSE_SIZE);
                System.Runtime.InteropServices.Marshal.Copy(cdta, 0, _bufferTx[universe], LumosDMXConstants.UNIVERSE_SIZE);
            }
        }

        ~ArtNetInterface()
        {
            Dispose();
        }

        /// <summary>
        /// True only with version 4 selected and a library that offers both join2 and
        /// set_bindindex; otherwise a single node handles every universe.
        /// </summary>
        private bool SupportsMultipleDevices()
        {
            return _version >= ArtNetVersion.Version4 && _wrapper.Supports_join2 && _wrapper.Supports_set_bindindex;
        }

        /// <summary>
        /// Requires a configured IP address that is still one of the provider's choices. It then
        /// builds and configures the nodes, joins the extra nodes to the master and starts them
        /// all. Only after the nodes start does it enable the timers and start the read thread.
        /// </summary>
        protected override void OnEnable()
        {
            List<string> ipaddress_possibilities = ((IIPAddressUser) this).AddressProvider.PossibleIPAddresses.Select(c => (string) c.Tag).ToList();
            // An empty or no-longer-present address stops enabling: the user is told through a
            // message box when a communication factory exists, and EnableException reports a
            // configuration error.
            if (string.IsNullOrWhiteSpace(IPAddress) || !ipaddress_possibilities.Contains(IPAddress))
            {
                Logger.Error("Unable to Enable ArtNet Interface due to non existent IP Address");
                if (CommunicationFactory != null)
                {
                    using (var comm = CommunicationFactory.CreateChannel())
                    {
                        comm.Topic = string.IsNullOrWhiteSpace(IPAddress) ? T._("\"{0}\" not set!") : T._("\"{0}\" invalid!");
                        comm.Urgency = EChannelUrgency.ERROR;
                        comm.Type = ECommunicationChannelType.MESSAGE_BOX;
                        if (string.IsNullOrWhiteSpace(IPAddress))
                            comm.SendMessage(T._("Please set \"{0}\" in advanced interface settings."), null, PARA_IP);
                        else
                            comm.SendMessage(T._("Please correct \"{0}\" value in advanced interface settings."), null, PARA_IP);
                    }
                }
                throw new EnableException(PARA_IP + " not configured.", EnableException.EReason.CONFIG_ERROR);
            }

            // Four nodes when several devices are supported, otherwise one; node 0 always becomes
            // _master.
            int node_count = SupportsMultipleDevices() ? VIRTUAL_DEVICE_COUNT : 1;
            lock (_nodes)
            {
                for (int node = 0; node < node_count; node++)
                {
                    IntPtr n = ArtNetWrapper.artnet_new(IPAddress, 0);
                    if (n == NULL)
                    {
                        logError(EArtNetError.ARTNET_EMEM, "Error initializing Art-Net node.");
                        // Returns without starting timers or the read thread; nodes already
                        // created stay in _nodes until OnDisable destroys them.
                        return;
                    }
                    _nodes.Add(n);
                    if (node == 0)
                        _master = n;
                    EArtNetError error;
                    if ((error = ArtNetWrapper.artnet_set_dmx_handler(n, _dmx_recv, IntPtr.Zero)) != EArtNetError.ARTNET_EOK)
                        logError(error, "Setting DMX Handler failed");
                    ArtNetWrapper.artnet_setesta(n, 0, 0); // no esta support
                    ArtNetWrapper.artnet_setoem(n, 0x08, 0xB0);
                    if (_wrapper.Supports_set_net_addr_support)
                        ArtNetWrapper.artnet_set_net_addr_support(n, 1);
                    // The host name is appended in parentheses and cut to fit; for host
                    // "studio-pc" the suffix " (studio-pc)" has 12 characters, so the short name
                    // gets " (studio" (8) and the long name gets all of it.
                    var computer_name = string.Empty;
                    try
                    {
                        computer_name = System.String.Format(" ({0})", System.Net.Dns.GetHostName());
                    }
                    catch
                    {
                        //don't care
                    }
                    ArtNetWrapper.artnet_set_short_name(n, System.String.Format("SYMEFEN 3{0}", computer_name.Length < 8 ? computer_name : computer_name.Substring(0, 8)));
                    ArtNetWrapper.artnet_set_long_name(n, System.String.Format("BrisaBex 3{0}", computer_name.Length < 48 ? computer_name : computer_name.Substring(0, 48)));
                    // With a single node, the type is SRV when raw_send_dmx2 exists and RAW
                    // otherwise, matching the raw send path LibSendDMX takes for ports beyond the
                    // first four.
                    if (!SupportsMultipleDevices())
                    {
                        if (_wrapper.Supports_raw_send_dmx2)
                        {
                            if ((error = ArtNetWrapper.artnet_set_node_type(n, EArtNetNodeType.SRV)) != EArtNetError.ARTNET_EOK)
                                logError(error, "Setting node type to SRV failed");
                        }
                        else
                        {
                            if ((error = ArtNetWrapper.artnet_set_node_type(n, EArtNetNodeType.RAW)) != EArtNetError.ARTNET_EOK) // use RAW as node type workaround
                                logError(error, "Setting node type to RAW failed");
                        }
                    }
                    else if ((error = ArtNetWrapper.artnet_set_node_type(n, EArtNetNodeType.SRV)) != EArtNetError.ARTNET_EOK)
                        logError(error, "Setting node type failed");
                    // Bind indexes start at 1, so node 0 gets 1 and node 3 gets 4.
                    if (_version >= ArtNetVersion.Version4 && _wrapper.Supports_set_bindindex)
                    {
                        if ((error = ArtNetWrapper.artnet_set_bindindex(n, node + 1)) != EArtNetError.ARTNET_EOK)
                        {
                            logError(error, String.Format("Setting bindindex to {0} failed.", node + 1));
                        }
                    }
                }

                // Addresses, subnets and port settings are applied to every created node before
                // joining and starting, so nodes start with the configured addresses.
                setArtNetConfiguration();

                // Joins every node but the master to the master; a failed join returns before any
                // node is started.
                foreach (var node in _nodes.Skip(1))
                {
                    EArtNetError merge_result;
                    if ((merge_result = ArtNetWrapper.artnet_join2(_master, node)) != EArtNetError.ARTNET_EOK)
                    {
                        logError(merge_result, "Could not join artnet_node");
                        return;
                    }
                }
                foreach (var node in _nodes)
                {
                    EArtNetError start_result;
                    if ((start_result = ArtNetWrapper.artnet_start(node)) != EArtNetError.ARTNET_EOK)
                    {
                        logError(start_result, "Could not start artnet_node");
                        return;
                    }
                }
            }

            // Timers and the reader start only after all nodes started; earlier returns leave them
            // off.
            _timerPollTx.Enabled = true;
            Array.ForEach(_timerTx, c => { c.Enabled = true; });

            _worker_Read_Stop_Requested = false;
            _worker_Read = new Thread(() => _worker_Read_DoWork());
            _worker_Read.Start();
        }

        /// <summary>
        /// Stops the timers first so no send runs during teardown. Then it ends the read thread,
        /// giving it two seconds to leave its loop before aborting it. The master is stopped and
        /// every node destroyed under the lock. Afterwards _nodes is empty and _master is NULL,
        /// ready for the next OnEnable.
        /// </summary>
        protected override void OnDisable()
        {
            Array.ForEach(_timerTx, c => { c.Enabled = false; });
            _timerPollTx.Enabled = false;

            if (_worker_Read != null && _worker_Read.IsAlive)
            {
                _worker_Read_Stop_Requested = true;
                if (!_worker_Read.Join(TimeSpan.FromSeconds(2)))
                    _worker_Read.Abort();
            }
            _worker_Read = null;

            if (_master != NULL)
            {
                ArtNetWrapper.artnet_stop(_master);
                _master = NULL;
            }
            lock (_nodes)
            {
                foreach (IntPtr node in _nodes)
                {
                    ArtNetWrapper.artnet_destroy(node);
                }
                _nodes.Clear();
            }
        }

        /// <summary>
        /// When no address is set, picks one automatically only if exactly one candidate remains
        /// after removing addresses used elsewhere and loopback entries; with zero or several
        /// candidates the address stays unset.
        /// </summary>
        public override void initialize()
        {
            base.initialize();
            var provider = ((IIPAddressUser) this).AddressProvider;
            if (provider != null && string.IsNullOrWhiteSpace(IPAddress))
            {
                var possibilities = provider.PossibleIPAddresses.ToList();
                var used = new HashSet<string>(provider.UsedIPAddresses);
                possibilities.RemoveAll(c => used.Contains((string) c.Tag));
                possibilities.RemoveAll(c => c.Text.Contains("127.0.0.1") || c.Text.Contains("Loopback"));
                if (possibilities.Count == 1)
                    IPAddress = (string) possibilities[0].Tag;
            }
        }

        /// <summary>
        /// Frees the unmanaged send buffers and disposes the resend timers; the buffers must not be
        /// used after this.
        /// </summary>
        protected override void DisposeHook()
        {
            Array.ForEach(_bufferTx, System.Runtime.InteropServices.Marshal.FreeHGlobal);
            Array.ForEach(_timerTx, c => { c.Dispose(); });
        }

        public string IPAddress { get; private set; }

        IIPAddressProvider IIPAddressUser.AddressProvider { get; set; }

        /// <summary>
        /// Lists the parameters: bind address, version, broadcast limit, optional receive-local
        /// flag, and then per virtual device an optional net, a subnet, and four send and four
        /// receive universes.
        /// </summary>
        protected override IEnumerable<DMXInterfaceParameter> ParametersInternal
        {
            get
            {
                var possibilities = ((IIPAddressUser) this).AddressProvider.PossibleIPAddresses.ToList();
                var used = new HashSet<string>(((IIPAddressUser) this).AddressProvider.UsedIPAddresses);
                // The own address is removed from the used set so it still shows as a choice; if
                // it is missing from that set, only an error is logged.
                if (!string.IsNullOrEmpty(IPAddress) && !used.Remove(IPAddress))
                    Logger.Error("The used IP Address {0} is not included in the List of used IPAddresses... WHY!", IPAddress);
                possibilities.RemoveAll(c => used.Contains((string) c.Tag));
                yield return
                    new DMXInterfaceParameter(PARA_IP, typeof (string), EDMXInterfaceParameterType.PERSISTENT,
                                              possibilities.ToArray());
                yield return
                    new DMXInterfaceParameter(PARA_ARTNET, typeof (string), EDMXInterfaceParameterType.PERSISTENT,
                                              new object[] {PARA_ARTNET_4, PARA_ARTNET_1});
                yield return
                    new DMXInterfaceParameter(PARA_BCAST_LIMIT, typeof (string), EDMXInterfaceParameterType.PERSISTENT,
                                              PARA_BCAST_LIMIT_ENUM);
                if (_wrapper.Supports_set_receive_local)
                    yield return new DMXInterfaceParameter(PARA_RECEIVE_LOCAL, typeof (bool), EDMXInterfaceParameterType.PERSISTENT);
                for (int vd = 1; vd <= VIRTUAL_DEVICE_COUNT; vd++)
                {
                    var config_root = new DMXInterfaceParameterCategory(String.Format("Virtual Device {0}", vd));
                    if (_wrapper.Supports_set_net_addr)
                    {
                        yield return new DMXInterfaceParameter(String.Format("{0} {1}", PARA_NET, vd), typeof (byte), EDMXInterfaceParameterType.PERSISTENT, PARA_NET_ENUM) {RootCategory = config_root};
                    }

                    yield return new DMXInterfaceParameter(String.Format("{0} {1}", PARA_SUBNET, vd), typeof (byte), EDMXInterfaceParameterType.PERSISTENT, PARA_SUB_ENUM) {RootCategory = config_root};
                    // Universe numbering continues across devices: device 2 yields "Send Universe
                    // 5" to "Send Universe 8", mapping to array indexes 4 to 7.
                    for (int p = (vd - 1) * ARTNET_PORT_COUNT + 1, i = 0; i < ARTNET_PORT_COUNT; i++)
                    {
                        yield return new DMXInterfaceParameter(String.Format("{0} {1}", PARA_SEND, p++), typeof (byte), EDMXInterfaceParameterType.PERSISTENT, PARA_SUB_ENUM) {RootCategory = config_root};
                    }
                    for (int p = (vd - 1) * ARTNET_PORT_COUNT + 1, i = 0; i < ARTNET_PORT_COUNT; i++)
                    {
                        yield return new DMXInterfaceParameter(String.Format("{0} {1}", PARA_RECEIVE, p++), typeof (byte), EDMXInterfaceParameterType.PERSISTENT, PARA_SUB_ENUM) {RootCategory = config_root};
                    }
                }
            }
        }

        /// <summary>
        /// Resolves a parameter name to its current value by comparing against the same formatted
        /// names that ParametersInternal produces; unknown names yield null.
        /// </summary>
        protected override object GetParameterInternal(string parameter)
        {
            if (Equals(parameter, PARA_IP))
            {
                if (string.IsNullOrEmpty(IPAddress))
                    return null;
                // Returns the provider entry whose Tag equals the stored address, or null if that
                // entry is no longer offered.
                return ((IIPAddressUser) this).AddressProvider.PossibleIPAddresses.ToList().FirstOrDefault(c => Equals((string) c.Tag, IPAddress));
            }
            if (String.Equals(parameter, PARA_ARTNET))
            {
                switch (_version)
                {
                    case ArtNetVersion.Version1:
                        return PARA_ARTNET_1;
                    case ArtNetVersion.Version4:
                        return PARA_ARTNET_4;
                }
            }
            if (String.Equals(parameter, PARA_BCAST_LIMIT))
            {
                return _bcastLimit;
            }
            if (String.Equals(parameter, PARA_RECEIVE_LOCAL))
            {
                return _receiveLocal == 1;
            }
            // Names such as "Net 3" map to _net[2]; the StartsWith test just skips the loop for
            // unrelated names.
            if (parameter.StartsWith(PARA_NET))
                for (int i = 0; i < ARTNET_PORT_COUNT; i++)
                    if (String.Equals(parameter, String.Format("{0} {1}", PARA_NET, i + 1)))
                        return _net[i];
            if (parameter.StartsWith(PARA_SUBNET))
                for (int i = 0; i < ARTNET_PORT_COUNT; i++)
                    if (String.Equals(parameter, String.Format("{0} {1}", PARA_SUBNET, i + 1)))
                        return _subnet[i];
            // Send and receive universe names are 1-based, so "Receive Universe 6" returns
            // _receivePortAddr[5].
            for (int port = 0; port < LumosDMXConstants.MAX_DMX_UNIVERSES; port++)
            {
                if (String.Equals(parameter, String.Format("{0} {1}", PARA_SEND, port + 1)))
                    return _sendPortAddr[port];
                if (String.Equals(parameter, String.Format("{0} {1}", PARA_RECEIVE, port + 1)))
                    return _receivePortAddr[port];
            }
            return null;
        }

        /// <summary>
        /// Stores a parameter and pushes it to the running nodes. Address and version changes
        /// restart the interface, because node count, binding and bind indexes are fixed in
        /// OnEnable. Other changes call setArtNetConfiguration, which does nothing while no nodes
        /// exist. Returns false for unknown names.
        /// </summary>
        protected override bool SetParameterInternal(string parameter, object value)
        {
            if (Equals(parameter, PARA_IP))
            {
                IPAddress = ObjectContainer.ToValue<string>(value);
                // Turning Enabled off and on again rebuilds the nodes on the new address.
                if (Enabled)
                {
                    Enabled = false;
                    Enabled = true;
                }
                return true;
            }
            if (String.Equals(parameter, PARA_ARTNET))
            {
                // The version is switched while disabled and the interface re-enabled only if it
                // was on before, so a disabled interface stays disabled.
                bool wasEnabled = Enabled;
                if (wasEnabled)
                    Enabled = false;
                if (Equals(value, PARA_ARTNET_1))
                    _version = ArtNetVersion.Version1;
                if (Equals(value, PARA_ARTNET_4))
                    _version = ArtNetVersion.Version4;
                if (wasEnabled)
                    Enabled = true;
                return true;
            }
            if (String.Equals(parameter, PARA_BCAST_LIMIT))
            {
                _bcastLimit = Convert.ToByte(value);
                setArtNetConfiguration();
                return true;
            }
            if (String.Equals(parameter, PARA_RECEIVE_LOCAL))
            {
                _receiveLocal = (bool)value ? 1 : 0;
                setArtNetConfiguration();
                return true;
            }
            if (parameter.StartsWith(PARA_NET))
                for (int i = 0; i < ARTNET_PORT_COUNT; i++)
                    if (String.Equals(parameter, String.Format("{0} {1}", PARA_NET, i + 1)))
                    {
                        _net[i] = Convert.ToByte(value);
                        setArtNetConfiguration();
                        return true;
                    }
            if (parameter.StartsWith(PARA_SUBNET))
                for (int i = 0; i < ARTNET_PORT_COUNT; i++)
                    if (String.Equals(parameter, String.Format("{0} {1}", PARA_SUBNET, i + 1)))
                    {
                        _subnet[i] = Convert.ToByte(value);
                        setArtNetConfiguration();
                        return true;
                    }
            for (int port = 0; port < LumosDMXConstants.MAX_DMX_UNIVERSES; port++)
            {
                if (String.Equals(parameter, String.Format("{0} {1}", PARA_SEND, port + 1)))
                {
                    _sendPortAddr[port] = Convert.ToByte(value);
                    setArtNetConfiguration();
                    return true;
                }
                if (String.Equals(parameter, String.Format("{0} {1}", PARA_RECEIVE, port + 1)))
                {
                    _receivePortAddr[port] = Convert.ToByte(value);
                    setArtNetConfiguration();
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Only the address and broadcast limit are checked; an address must come as an
        /// ObjectContainer with a non-empty string Tag, and the limit must lie between 0 and 30, or
        /// an ArgumentException is thrown.
        /// </summary>
        protected override bool TestParameterInternal(string parameter, object value)
        {
            if (String.Equals(parameter, PARA_IP))
            {
                var cont = value as ObjectContainer;
                if (!(value is ObjectContainer))
                    throw new ArgumentException("Value not valid");
                return !string.IsNullOrEmpty(cont.Tag as string);
            }
            if (String.Equals(parameter, PARA_BCAST_LIMIT))
            {
                var cast_value = Convert.ToInt32(value);
                if (cast_value < 0 || cast_value > 30)
                    throw new ArgumentException(PARA_BCAST_LIMIT + " out of range (0 - " + 30 + ")");
            }
            return true;
        }

        /// <summary>
        /// Only copies values into the unmanaged buffer of the port at the given channel offset;
        /// nothing goes on the wire until PortCompleteInternal or the resend timer calls
        /// LibSendDMX.
        /// </summary>
        protected override void SendDMXInternal(int port, int address, byte[] values)
        {
            System.Runtime.InteropServices.Marshal.Copy(values, 0, DMXTools.Offset(_bufferTx[port], address), values.Length);
        }

        /// <summary>
        /// Sends the finished universe right away and restarts its resend timer, so the next
        /// automatic resend comes 800 ms after this send.
        /// </summary>
        protected override void PortCompleteInternal(int port)
        {
            LibSendDMX(port);
            _timerTx[port].Enabled = false; //reset timer
            _timerTx[port].Enabled = true;
        }

        /// <summary>
        /// Picks the node path when several devices are supported or the port is one of the first
        /// four: port 6 goes to node 1, local port 2. Otherwise the master sends raw packets
        /// addressed from the stored net, subnet and port values.
        /// </summary>
        private void LibSendDMX(int port)
        {
            if (SupportsMultipleDevices() || port < ARTNET_PORT_COUNT)
            {
                int virtual_device = port / ARTNET_PORT_COUNT;
                lock (_nodes)
                {
                    // Node count can be lower than expected when enabling stopped early or the
                    // version changed; the send is then skipped with a warning.
                    if (virtual_device < _nodes.Count)
                        ArtNetWrapper.artnet_send_dmx(_nodes[virtual_device], port % ARTNET_PORT_COUNT, LumosDMXConstants.UNIVERSE_SIZE, _bufferTx[port]);
                    else
                        Logger.Warn("Unable to send DMX Values for Port {0} / Virtual Device {1}. Devices: {2}. Disable and Enable Interface.", port, virtual_device, _nodes.Count);
                }
            }
            else
            {
                //old artnet library code
                if (_wrapper.Supports_raw_send_dmx2)
                    ArtNetWrapper.artnet_raw_send_dmx2(_master, _net[port/ARTNET_PORT_COUNT], _subnet[port/ARTNET_PORT_COUNT], _sendPortAddr[port], (ushort) LumosDMXConstants.UNIVERSE_SIZE, _bufferTx[port]);
                else
                    ArtNetWrapper.artnet_raw_send_dmx(_master, unchecked((byte) ((_subnet[port / ARTNET_PORT_COUNT] << 4) | _sendPortAddr[port])), (ushort) LumosDMXConstants.UNIVERSE_SIZE, _bufferTx[port]);
            }
        }

        /// <summary>
        /// Sends one sync packet through the master after all ports are complete, only when the
        /// library offers it.
        /// </summary>
        protected override void InterfaceCompleteInternal()
        {
            if (_wrapper.Supports_send_sync)
                ArtNetWrapper.artnet_send_sync(_master);
        }

        /// <summary>
        /// Reads from the managed receive copy, so callers see the last values stored by handle_dmx
        /// without touching native memory.
        /// </summary>
        protected override byte[] GetDMXInternal(int port, int address, int count)
        {
            byte[] ret = new byte[count];
            Array.Copy(_mBufferRx[port], address, ret, 0, count);
            return ret;
        }

        protected override byte GetDMXInternal(int port, int address)
        {
            return _mBufferRx[port][address];
        }

        /// <summary>
        /// Calls artnet_read on the master in a loop until stop is requested; a
        /// ThreadAbortException from OnDisable simply ends the thread.
        /// </summary>
        private void _worker_Read_DoWork()
        {
            try
            {
                while (!_worker_Read_Stop_Requested)
                {
                    ArtNetWrapper.artnet_read(_master, 1);
                }
            }
            catch (ThreadAbortException)
            {
                //That is ok
            }
        }

        /// <summary>
        /// DMX callback registered on every node. It copies the node's data for the port, capped at
        /// one universe in size. The node index and local port give the universe: node 2, port 3
        /// becomes 11. Each byte that differs from the stored copy is updated and reported through
        /// OnDMXInChanged. Unknown nodes or missing data are ignored, and 0 is returned in every
        /// case.
        /// </summary>
        private int handle_dmx(IntPtr n, int port, IntPtr d)
        {
            int size = 0;
            IntPtr dmx_data = ArtNetWrapper.artnet_read_dmx(n, port, ref size);
            if (dmx_data.Equals(IntPtr.Zero))
                return 0;
            if (size > LumosDMXConstants.UNIVERSE_SIZE)
            {
                size = LumosDMXConstants.UNIVERSE_SIZE;
            }
            var cdata = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(dmx_data, cdata, 0, size);
            int node_index;
            // The lookup is locked because OnEnable and OnDisable change _nodes on other threads.
            lock (_nodes)
                node_index = _nodes.IndexOf(n);
            if (node_index < 0)
                return 0;
            int universe = node_index * ARTNET_PORT_COUNT + port;
            for (int i = 0; i < cdata.Length; i++)
            {
                if (_mBufferRx[universe][i] != cdata[i])
                {
                    _mBufferRx[universe][i] = cdata[i];
                    OnDMXInChanged(universe, i, cdata[i]);
                }
            }
            return 0;
        }

        /// <summary>
        /// Resends only while the interface is enabled and the port's output is on, so disabled
        /// outputs are not refreshed.
        /// </summary>
        private void _timerTx_Elapsed(int port)
        {
            if (Enabled && GetOutputState(port))
                LibSendDMX(port);
        }

        private void _timerPollTx_Elapsed(object sender, ElapsedEventArgs args)
        {
            // Polling is skipped while no master exists, such as after OnDisable.
            if (_master == NULL)
                return;
            ArtNetWrapper.artnet_send_poll(_master, null, 0xFD);
        }

        /// <summary>
        /// Applies the broadcast limit, the optional receive-local flag, net, subnet and all four
        /// port types and addresses to each existing node. With no nodes it does nothing, so
        /// setters can call it at any time.
        /// </summary>
        private void setArtNetConfiguration()
        {
            lock (_nodes)
            {
                for (int virtualDevice = 0; virtualDevice < _nodes.Count; virtualDevice++)
                {
                    var node = _nodes[virtualDevice];
                    var error = EArtNetError.ARTNET_EOK;
                    ArtNetWrapper.artnet_set_bcast_limit(node, _bcastLimit);
                    if (_wrapper.Supports_set_receive_local)
                        ArtNetWrapper.artnet_set_receive_local(node, _receiveLocal);
                    if (_wrapper.Supports_set_net_addr)
                    {
                        if ((error = ArtNetWrapper.artnet_set_net_addr(node, _net[virtualDevice])) != EArtNetError.ARTNET_EOK)
                            logError(error, String.Format("Setting net to {0} failed", _net[virtualDevice]));
                    }
                    if ((error = ArtNetWrapper.artnet_set_subnet_addr(node, _subnet[virtualDevice])) != EArtNetError.ARTNET_EOK)
                        logError(error, String.Format("Setting subnet to {0} failed.", _subnet[virtualDevice]));
                    for (int port = 0; port < ARTNET_PORT_COUNT; port++)
                    {
                        ArtNetWrapper.artnet_set_port_type(node, port, EArtNetPortSetting.ENABLE_INPUT | EArtNetPortSetting.ENABLE_OUTPUT, EArtNetPortDataCode.PORT_DMX);
                        // The port's OUTPUT direction gets the receive universe and INPUT gets the
                        // send universe; index virtualDevice * 4 + port selects the universe for
                        // this node.
                        ArtNetWrapper.artnet_set_port_addr(node, port, EArtNetPortDirection.OUTPUT, _receivePortAddr[virtualDevice*ARTNET_PORT_COUNT + port]);
                        ArtNetWrapper.artnet_set_port_addr(node, port, EArtNetPortDirection.INPUT, _sendPortAddr[virtualDevice*ARTNET_PORT_COUNT + port]);
                    }
                }
            }
        }

        /// <summary>
        /// Logs the interface ID, the error code, the message and the library's last error text in
        /// one line.
        /// </summary>
        private void logError(EArtNetError error, string message)
        {
            Logger.Error("ID: {0}, ErrorCode: {1}, Message: {2}, LibError: {3}", Metadata.InterfaceID, error.ToString(), message, ArtNetWrapper.artnet_strerror());
        }

        public override EInterfaceOptions Options
        {
            get { return EInterfaceOptions.NONE; }
        }

        public override ESendMode SendMode
        {
            get { return ESendMode.FULL_UNIVERSE; }
        }

        /// <summary>
        /// Delta receive mode matches handle_dmx, which reports single changed channels rather than
        /// whole universes.
        /// </summary>
        public override EReceiveMode ReceiveMode
        {
            get { return EReceiveMode.DELTA_UNIVERSE; }
        }
    }
}
