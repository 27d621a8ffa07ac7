// Stand-in for the kernel server (Lumos.exe): it commands DMX hardware and is not rebuilt. This class holds
// the stand-in's state (sessions, the in-memory project, the managers the GUI looks up) and serves the
// session manager at ipc://LumosServer/SessionManager over .NET Remoting.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Runtime.Serialization.Formatters;
using System.Threading;
using LumosLIB.Kernel.Log;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging.Message;

namespace Lumos.Kernel.StandIn
{
    public sealed class KernelServer : IDisposable
    {
        /// <summary>IPC port of the kernel; the GUI connects to ipc://LumosServer/SessionManager.</summary>
        public const string PORT_NAME = "LumosServer";
        public const string SESSION_MANAGER_URI = "SessionManager";
        /// <summary>IPC port and object of the GUI's callback service (its ConnectionManager).</summary>
        public const string GUI_CALLBACK_URL = "ipc://LumosClient/ConnectionManager";

        public static string SessionManagerUrl
        {
            get { return "ipc://" + PORT_NAME + "/" + SESSION_MANAGER_URI; }
        }

        private readonly List<KernelSession> sessions = new List<KernelSession>();
        private readonly List<LogContainer> log = new List<LogContainer>();
        private IpcChannel channel;

        public KernelServer()
        {
            ResourceManager = new KernelResourceManager(this);
            SettingsManager = new KernelSettingsManager(this);
            ProjectManager = new KernelProjectManager(this);
            PluginManager = new KernelPluginManager(this, System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, KernelPluginManager.PLUGIN_FOLDER));
            SessionManager = new KernelSessionManager(this);
            InputLayerManager = new KernelInputLayerManager(this);
            InputManager = new KernelInputManager(this);
            DeviceManager = new KernelDeviceManager();
            SceneListManager = new KernelSceneListManager();
            MonitoringManager = new KernelMonitoringManager();
            Commands = new KernelCommands(this);
        }

        public KernelSessionManager SessionManager { get; private set; }
        public KernelProjectManager ProjectManager { get; private set; }
        public KernelResourceManager ResourceManager { get; private set; }
        public KernelSettingsManager SettingsManager { get; private set; }
        public KernelPluginManager PluginManager { get; private set; }
        public KernelInputLayerManager InputLayerManager { get; private set; }
        public KernelInputManager InputManager { get; private set; }
        public KernelDeviceManager DeviceManager { get; private set; }
        public KernelSceneListManager SceneListManager { get; private set; }
        public KernelMonitoringManager MonitoringManager { get; private set; }
        public KernelCommands Commands { get; private set; }

        /// <summary>True once the server serves its session manager.</summary>
        public bool StartupFinished { get; private set; }

        /// <summary>Set when a GUI asked the kernel to shut down.</summary>
        public ManualResetEvent ShutdownRequested { get; } = new ManualResetEvent(false);

        /// <summary>Number of times a GUI asked the kernel to show its window (it has none).</summary>
        public int ShowRequests { get; internal set; }

        /// <summary>Registers the IPC channel and publishes the session manager.</summary>
        public void Start()
        {
            var properties = new Hashtable();
            properties["portName"] = PORT_NAME;
            properties["name"] = PORT_NAME;
            // The GUI passes remote objects (listeners) and delegates as arguments; they need the full filter level.
            var serverSinks = new BinaryServerFormatterSinkProvider { TypeFilterLevel = TypeFilterLevel.Full };
            var clientSinks = new BinaryClientFormatterSinkProvider();
            channel = new IpcChannel(properties, clientSinks, serverSinks);
            ChannelServices.RegisterChannel(channel, false);
            RemotingServices.Marshal(SessionManager, SESSION_MANAGER_URI, typeof(IGUISessionManager));
            StartupFinished = true;
            Log("Kernel stand-in serves {0}", SessionManagerUrl);
        }

        /// <summary>True if another kernel answers at <see cref="SessionManagerUrl"/>.</summary>
        public static bool IsOtherKernelRunning()
        {
            var probe = new IpcClientChannel("LumosKernelProbe", new BinaryClientFormatterSinkProvider());
            ChannelServices.RegisterChannel(probe, false);
            try
            {
                var manager = (IGUISessionManager)Activator.GetObject(typeof(IGUISessionManager), SessionManagerUrl);
                // Any answer, even "still starting", means the port is served.
                bool started = manager.KernelStartupFinished;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                ChannelServices.UnregisterChannel(probe);
            }
        }

        public void Dispose()
        {
            foreach (KernelSession s in Sessions)
                s.Dispose();
            PluginManager.Shutdown();
            if (StartupFinished)
            {
                RemotingServices.Disconnect(SessionManager);
                StartupFinished = false;
            }
            if (channel != null)
            {
                ChannelServices.UnregisterChannel(channel);
                channel = null;
            }
        }

        #region Sessions

        public KernelSession[] Sessions
        {
            get { lock (sessions) return sessions.ToArray(); }
        }

        internal KernelSession RegisterSession(string name, string[] hostsAndIPs, EConnectionType connectionType)
        {
            if (string.IsNullOrEmpty(name))
                throw new ArgumentException("A session needs a name", "name");
            IGUIConnectionManager callback;
            switch (connectionType)
            {
                case EConnectionType.IPC:
                    callback = (IGUIConnectionManager)Activator.GetObject(typeof(IGUIConnectionManager), GUI_CALLBACK_URL);
                    break;
                case EConnectionType.LOCAL:
                    // An embedded GUI hands its connection manager over through setEmbededConnectionManager.
                    callback = null;
                    break;
                default:
                    throw new org.symefen.lumos.Kernel.Exceptions.Connection.ConnectionException("The kernel stand-in serves IPC and embedded sessions only, not " + connectionType);
            }
            KernelSession session;
            lock (sessions)
            {
                // A session of the same name (left suspended, or still open) is taken over by the new connection.
                session = sessions.FirstOrDefault(c => c.Name == name);
                if (session == null)
                {
                    session = new KernelSession(this, name);
                    sessions.Add(session);
                }
                session.Connect(callback, hostsAndIPs, connectionType);
            }
            Log("Session {0} registered ({1}, {2})", name, connectionType, string.Join(", ", hostsAndIPs ?? new string[0]));
            Publish(new SessionMessage("SessionManager", "OnSessionRegistered", name));
            return session;
        }

        /// <summary>Closes the session of this name (command closeSession); false if there is none.</summary>
        internal bool CloseSession(string name)
        {
            KernelSession session;
            lock (sessions)
            {
                session = sessions.FirstOrDefault(c => c.Name == name);
                if (session == null)
                    return false;
                sessions.Remove(session);
            }
            session.Close();
            InputLayerManager.deregisterAllGuiLayers(name);
            InputManager.RemoveSession(name);
            Log("Session {0} closed", name);
            Publish(new SessionMessage("SessionManager", "OnSessionDeregistered", name));
            return true;
        }

        /// <summary>
        /// The number of sessions. A GUI that suspends its session leaves without telling the kernel, so the
        /// kernel counts every session it has not closed, suspended or not.
        /// </summary>
        public int GetSessionsCount(bool countSuspended)
        {
            lock (sessions)
                return sessions.Count;
        }

        /// <summary>The connected (not suspended) sessions that can be called back.</summary>
        internal IEnumerable<KernelSession> ConnectedSessions
        {
            get { return Sessions.Where(c => c.ConnectionManager != null); }
        }

        /// <summary>Sends the message to every session that registered for it.</summary>
        public void Publish(IMessage message)
        {
            foreach (KernelSession s in Sessions)
                s.Deliver(message);
        }

        #endregion

        #region Log

        private static readonly log4net.ILog fileLog = log4net.LogManager.GetLogger("Kernel");

        public void Log(string format, params object[] args)
        {
            var entry = new LogContainer
            {
                Timestamp = DateTime.Now,
                Logger = "Kernel",
                Message = args.Length == 0 ? format : string.Format(format, args),
                Level = EventLogEntryType.Information,
                System = "Kernel"
            };
            lock (log)
            {
                log.Add(entry);
                if (log.Count > 200)
                    log.RemoveAt(0);
            }
            Console.WriteLine(Line(entry));
            fileLog.Info(entry.Message);
        }

        private static string Line(LogContainer entry)
        {
            return string.Format("{0:HH:mm:ss.fff} {1}", entry.Timestamp, entry.Message);
        }

        /// <summary>The last lines the kernel logged.</summary>
        public string LastLog
        {
            get { lock (log) return string.Join(Environment.NewLine, log.Select(Line)); }
        }

        /// <summary>The last entries the kernel logged (lookup "/LogManager/Logs").</summary>
        public ReadOnlyCollection<LogContainer> LogEntries
        {
            get { lock (log) return log.ToList().AsReadOnly(); }
        }

        #endregion
    }
}
