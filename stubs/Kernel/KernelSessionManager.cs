// Stand-in for the kernel server (Lumos.exe): its session manager, the object the GUI gets from
// ipc://LumosServer/SessionManager (GUI: Connection/ConnectionManager.cs getMainSession).
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Run;

namespace Lumos.Kernel.StandIn
{
    public sealed class KernelSessionManager : MarshalByRefObject, IGUISessionManager
    {
        private readonly KernelServer server;

        internal KernelSessionManager(KernelServer server)
        {
            this.server = server;
        }

        public IGUISession registerSession(string sessionName, string[] hostsAndIPs, EConnectionType connectionType)
        {
            return server.RegisterSession(sessionName, hostsAndIPs, connectionType);
        }

        /// <summary>True if the kernel has a session of this name.</summary>
        public bool IsSessionUsed(string sessionName)
        {
            return server.Sessions.Any(c => c.Name == sessionName);
        }

        public bool KernelStartupFinished
        {
            get { return server.StartupFinished; }
        }

        public string LastKernelLog
        {
            get { return server.LastLog; }
        }

        public void RemoteShutdown()
        {
            server.Log("Shutdown requested by a GUI");
            server.ShutdownRequested.Set();
        }

        /// <summary>The kernel stand-in has no window: the request is logged and counted.</summary>
        public void RemoteShow()
        {
            server.ShowRequests++;
            server.Log("Show requested by a GUI (the kernel stand-in has no window)");
        }

        /// <summary>Version of the shared library, the one the GUI compares with its own.</summary>
        public LumosSystemInfo SystemInfo
        {
            get
            {
                IPAddress[] addresses;
                try
                {
                    addresses = Dns.GetHostAddresses(Dns.GetHostName()).Where(c => c.AddressFamily == AddressFamily.InterNetwork).ToArray();
                }
                catch (SocketException)
                {
                    addresses = new[] { IPAddress.Loopback };
                }
                return new LumosSystemInfo(new LumosProgrammName("Lumos", "Kernel stand-in"), Dns.GetHostName(),
                    LumosConstants.SYMEFEN_VERSION, addresses, null, 0, ESystemType.KERNEL);
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
