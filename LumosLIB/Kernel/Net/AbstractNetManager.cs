/*
 * Lets programs find each other on the network. SystemInfo is serialized with BinaryFormatter and
 * sent by UDP to the send ports on a timer. Each port started for listening gets a background
 * thread that deserializes packets and hands each LumosSystemInfo to the INetListener objects
 * registered for that port. One lock guards the socket and registration tables and the timer, and
 * listeners are called outside it. Registering a listener alone receives nothing until a subclass
 * calls startUdpListenService for its port.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using org.symefen.lumos.Kernel.Run;

namespace org.symefen.lumos.Kernel.Net
{
    public static class NetConstants
    {
        public const int CONNECTIONMANAGER_LISTEN_PORT = 17475;
        public const int SESSIONMANAGER_LISTEN_PORT = 17474;
        public const int NETMANAGER_GUI_UDP_LISTEN_PORT = 17476;
        public const int NETMANAGER_KERNEL_UDP_LISTEN_PORT = 17477;

        /// <summary>
        /// Address the system info is announced to. Read from the environment variable LUMOS_NET_ANNOUNCE_ADDRESS;
        /// by default this machine.
        /// </summary>
        public static IPAddress ANNOUNCE_ADDRESS
        {
            get
            {
                IPAddress a;
                string s = Environment.GetEnvironmentVariable("LUMOS_NET_ANNOUNCE_ADDRESS");
                // Read anew on each get, so each announcement sees the current variable; an empty
                // or unparsable value gives the loopback address.
                return !string.IsNullOrEmpty(s) && IPAddress.TryParse(s, out a) ? a : IPAddress.Loopback;
            }
        }
    }

    /// <summary>Told about each system info received on a port it is registered for.</summary>
    public interface INetListener
    {
        void onSystemInfoReceived(LumosSystemInfo info, IPEndPoint sender);
    }

    /// <summary>
    /// Announces this program's <see cref="SystemInfo"/> by UDP every few seconds and listens for the announcements
    /// of others, passing them to the registered listeners of the port.
    /// </summary>
    public abstract class AbstractNetManager : AbstractManagerAndService
    {
        public const int SEND_INTERVAL_MS = 5000;

        private readonly object sync = new object();
        private readonly Dictionary<int, UdpClient> listeners = new Dictionary<int, UdpClient>();
        private readonly Dictionary<int, List<INetListener>> netListeners = new Dictionary<int, List<INetListener>>();
        private Timer sendTimer;

        protected abstract LumosSystemInfo SystemInfo { get; }

        /// <summary>Ports the announcements are sent to.</summary>
        protected virtual IEnumerable<int> SendPorts
        {
            // By default, every announcement goes to both the GUI and the kernel UDP ports.
            get { return new[] { NetConstants.NETMANAGER_GUI_UDP_LISTEN_PORT, NetConstants.NETMANAGER_KERNEL_UDP_LISTEN_PORT }; }
        }

        public string HostName
        {
            get { return Dns.GetHostName(); }
        }

        /// <summary>The IPv4 addresses of this machine's interfaces that are up.</summary>
        public List<IPAddress> IPAddresses
        {
            get
            {
                try
                {
                    // Only interfaces that are up, and only IPv4 addresses, each listed once; if
                    // the interface list cannot be read, the result is just loopback.
                    return NetworkInterface.GetAllNetworkInterfaces().Where(c => c.OperationalStatus == OperationalStatus.Up)
                        .SelectMany(c => c.GetIPProperties().UnicastAddresses).Select(c => c.Address)
                        .Where(c => c.AddressFamily == AddressFamily.InterNetwork).Distinct().ToList();
                }
                catch (NetworkInformationException)
                {
                    return new List<IPAddress> { IPAddress.Loopback };
                }
            }
        }

        /// <summary>Host name and addresses of this machine as texts.</summary>
        public IEnumerable<string> HostNamesAndIPs
        {
            get { return new[] { HostName, "localhost" }.Concat(IPAddresses.Select(c => c.ToString())).Distinct(); }
        }

        public bool IsPortAvailable(int port)
        {
            var props = IPGlobalProperties.GetIPGlobalProperties();
            // Looks only at listening TCP and UDP endpoints on this machine, so a port used only
            // by an outgoing connection counts as available.
            return !props.GetActiveTcpListeners().Any(c => c.Port == port) && !props.GetActiveUdpListeners().Any(c => c.Port == port);
        }

        public bool registerNetListener(INetListener listener, int port)
        {
            lock (sync)
            {
                List<INetListener> list;
                if (!netListeners.TryGetValue(port, out list))
                    netListeners[port] = list = new List<INetListener>();
                // A listener is kept at most once per port; a second registration returns false
                // and changes nothing.
                if (list.Contains(listener))
                    return false;
                list.Add(listener);
                return true;
            }
        }

        public bool deregisterNetListener(INetListener listener, int port)
        {
            lock (sync)
            {
                List<INetListener> list;
                // False if the port has no list or the listener was not in it.
                return netListeners.TryGetValue(port, out list) && list.Remove(listener);
            }
        }

        /// <summary>Listens for announcements on <paramref name="port"/>.</summary>
        /// <param name="exclusive">false to share the port with other programs on this machine</param>
        protected bool startUdpListenService(int port, bool exclusive)
        {
            lock (sync)
            {
                // One socket per port: a second start for the same port returns false without
                // binding again.
                if (listeners.ContainsKey(port))
                    return false;
                UdpClient client;
                try
                {
                    client = new UdpClient();
                    // ReuseAddress has to be set before Bind to take effect; with it set, other
                    // sockets on the machine can bind the same port too.
                    if (!exclusive)
                        client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                    client.Client.Bind(new IPEndPoint(IPAddress.Any, port));
                }
                catch (SocketException e)
                {
                    log.Warn("Unable to listen on UDP port {0}: {1}", port, e.Message);
                    return false;
                }
                listeners[port] = client;
                // A background thread, so it does not keep the process alive.
                var thread = new Thread(() => Receive(client, port)) { IsBackground = true, Name = "UDP listen " + port };
                thread.Start();
                return true;
            }
        }

        private void Receive(UdpClient client, int port)
        {
            while (true)
            {
                IPEndPoint sender = null;
                byte[] data;
                try
                {
                    data = client.Receive(ref sender);
                }
                catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
                {
                    // Any SocketException or ObjectDisposedException ends the thread; closing the
                    // client in stopUdpListenServices causes one.
                    return;
                }
                LumosSystemInfo info;
                try
                {
                    using (var ms = new MemoryStream(data))
                        info = (LumosSystemInfo)new BinaryFormatter().Deserialize(ms);
                }
                catch (Exception e)
                {
                    log.Debug("Ignoring UDP packet from {0}: {1}", sender, e.Message);
                    // A packet that does not deserialize to LumosSystemInfo is logged and skipped,
                    // and the loop keeps listening.
                    continue;
                }
                INetListener[] current;
                lock (sync)
                {
                    List<INetListener> list;
                    // Copies the listeners under the lock and calls them outside it, so a listener
                    // may register or deregister during the call, and a slow listener does not
                    // block registration.
                    current = netListeners.TryGetValue(port, out list) ? list.ToArray() : new INetListener[0];
                }
                foreach (INetListener l in current)
                {
                    try
                    {
                        l.onSystemInfoReceived(info, sender);
                    }
                    catch (Exception e)
                    {
                        // A failing listener is logged, and the others still get the info.
                        log.Error("Net listener failed: {0}", e, e.Message);
                    }
                }
            }
        }

        protected void stopUdpListenServices()
        {
            lock (sync)
            {
                foreach (UdpClient c in listeners.Values)
                    c.Close();
                // Registrations in netListeners stay, so starting the port again delivers to them
                // as before.
                listeners.Clear();
            }
        }

        /// <summary>Announces <see cref="SystemInfo"/> now and then every <see cref="SEND_INTERVAL_MS"/>.</summary>
        protected void startUdpSendService()
        {
            // Due time 0 sends the first announcement at once, then one every 5000 ms on a
            // thread-pool thread; a second start while the timer runs does nothing.
            lock (sync)
                if (sendTimer == null)
                    sendTimer = new Timer(_ => Announce(), null, 0, SEND_INTERVAL_MS);
        }

        protected void stopUdpSendService()
        {
            lock (sync)
            {
                // Dispose stops further ticks, but an announcement already running may still
                // finish.
                if (sendTimer != null)
                    sendTimer.Dispose();
                sendTimer = null;
            }
        }

        private void Announce()
        {
            try
            {
                byte[] data;
                using (var ms = new MemoryStream())
                {
                    // SystemInfo is serialized on each tick, so changes to it show in the next
                    // announcement within 5 s.
                    new BinaryFormatter().Serialize(ms, SystemInfo);
                    data = ms.ToArray();
                }
                using (var client = new UdpClient())
                {
                    // Allows ANNOUNCE_ADDRESS to be a broadcast address; the same bytes go to each
                    // send port.
                    client.EnableBroadcast = true;
                    foreach (int port in SendPorts)
                        client.Send(data, data.Length, new IPEndPoint(NetConstants.ANNOUNCE_ADDRESS, port));
                }
            }
            catch (Exception e)
            {
                // A failed announcement is only logged, and the timer tries again on the next
                // tick.
                log.Debug("Unable to announce the system info: {0}", e.Message);
            }
        }
    }
}
