// Stand-in for the kernel server (Lumos.exe): the commands (getCommandInstance("Kernel", name)) and lookups
// (getLookupCommand("/path")) it answers. Any other name gives a command whose execute fails with
// NotRegisteredException, which the GUI's CommandWrapper turns into a NotConnectedException.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Remoting;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Electricity;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.HAL.Lists;
using org.symefen.lumos.Kernel.Settings;

namespace Lumos.Kernel.StandIn
{
    public sealed partial class KernelCommands
    {
        /// <summary>
        /// Resolves command names and lookup paths to KernelCommand objects whose execute runs a
        /// delegate in the kernel. The constructor calls each area's Register method, which fills
        /// the area tables through AddCommand, AddLookup, AddLookupBelow and AddSessionLookup.
        /// Adding the same name, path or subpath again replaces the earlier entry, while prefixes
        /// are tried in the order they were added. A command name is tried in the area table first,
        /// then against the built-in project, session and transport commands. A lookup path is
        /// tried against exact area paths, then area prefixes, then the fixed paths, then the
        /// source, sink, default-configuration and "/Session/&lt;name&gt;" paths. An unmatched name
        /// or path is logged when the command is created. That command throws
        /// NotRegisteredException only when executed, and a session name that does not exist throws
        /// NotExistingException at that point.
        /// </summary>
        public const string KERNEL_PROVIDER = "Kernel";
        private const int DEFAULT_TIMEOUT_MS = 10000;
        private const int PROJECT_IO_TIMEOUT_MS = 300000;
        // lookup paths that end in a name (the GUI's SessionFacade, InputManager)
        private const string APPLICATION_DEFAULT_CONFIGURATION = "/DefaultConfigurationManager/Application/";
        private const string PROJECT_DEFAULT_CONFIGURATION = "/DefaultConfigurationManager/Project/";
        private const string SESSION = "/Session/";

        /// <summary>The messages the stand-in sends, by producer.</summary>
        public static readonly Dictionary<string, string[]> MessagesByProducer = new Dictionary<string, string[]>
        {
            { "SessionManager", new[] { "OnSessionRegistered", "OnSessionDeregistered" } },
            { "CacheManager", new[] { KernelProjectManager.FQN, KernelProject.PROJECT_FQN } },
            { "ProjectManager", new[] { "ProjectLoadStatus", "ProjectSaveStatus" } },
            { "SettingsManager", new[] { "OnSettingChangedMsg" } },
            { KernelInputLayerManager.PRODUCER, new[] { KernelInputLayerManager.CHANNEL_CHANGED, KernelInputLayerManager.INFORM_REQUIRED } },
            { KernelInputManager.PRODUCER, new[] { KernelInputManager.SINK_CHANGED } }
        };

        private readonly KernelServer server;

        // What each area of the stand-in adds (the Kernel<Area>.cs files, through their Register<Area> method):
        // commands by name, lookups by path, and lookups of "/Session/<name><subpath>" by subpath. They come before
        // the answers above.
        private readonly Dictionary<string, Func<KernelSession, ICommand>> areaCommands = new Dictionary<string, Func<KernelSession, ICommand>>();
        private readonly Dictionary<string, Func<KernelSession, object[], object>> areaLookups = new Dictionary<string, Func<KernelSession, object[], object>>();
        private readonly List<KeyValuePair<string, Func<KernelSession, string, object[], object>>> areaLookupsBelow = new List<KeyValuePair<string, Func<KernelSession, string, object[], object>>>();
        private readonly Dictionary<string, Func<KernelSession, KernelSession, object[], object>> areaSessionLookups = new Dictionary<string, Func<KernelSession, KernelSession, object[], object>>();

        internal KernelCommands(KernelServer server)
        {
            this.server = server;
            RegisterDevices();
            RegisterSceneLists();
            RegisterExecutors();
            RegisterPresets();
            RegisterProgrammer();
            RegisterLiveViews();
            RegisterTimecodes();
            RegisterInput();
            RegisterDMX();
            RegisterEffects();
            RegisterSettings();
            RegisterExplorer();
        }

        partial void RegisterDevices();
        partial void RegisterSceneLists();
        partial void RegisterExecutors();
        partial void RegisterPresets();
        partial void RegisterProgrammer();
        partial void RegisterLiveViews();
        partial void RegisterTimecodes();
        partial void RegisterInput();
        partial void RegisterDMX();
        partial void RegisterEffects();
        partial void RegisterSettings();
        partial void RegisterExplorer();

        /// <summary>Adds the kernel command <paramref name="name"/>; run gets the calling session and the parameters.</summary>
        internal void AddCommand(string name, bool isVoid, CommandParameterList parameters, Func<KernelSession, object[], object> run, int timeoutInMs = DEFAULT_TIMEOUT_MS)
        {
            areaCommands[name] = s => new KernelCommand(name, timeoutInMs, isVoid, parameters, p => run(s, p));
        }

        /// <summary>Adds the lookup of <paramref name="path"/>.</summary>
        internal void AddLookup(string path, Func<KernelSession, object[], object> run)
        {
            areaLookups[path] = run;
        }

        /// <summary>Adds the lookups of the paths below <paramref name="prefix"/>; run gets what follows the prefix.</summary>
        internal void AddLookupBelow(string prefix, Func<KernelSession, string, object[], object> run)
        {
            areaLookupsBelow.Add(new KeyValuePair<string, Func<KernelSession, string, object[], object>>(prefix, run));
        }

        /// <summary>Adds the lookup of "/Session/&lt;name&gt;<paramref name="subPath"/>"; run gets the asking session and the named one.</summary>
        internal void AddSessionLookup(string subPath, Func<KernelSession, KernelSession, object[], object> run)
        {
            areaSessionLookups[subPath] = run;
        }

        public ICommand GetCommand(KernelSession session, string providerID, string commandName)
        {
            string name = commandName ?? string.Empty;
            Func<KernelSession, ICommand> areaCommand;
            if (providerID == KERNEL_PROVIDER && areaCommands.TryGetValue(name, out areaCommand))
                return areaCommand(session);
            if (providerID == KERNEL_PROVIDER)
            {
                KernelProjectManager pm = server.ProjectManager;
                switch (name)
                {
                    case "newProject":
                        return new KernelCommand(name, PROJECT_IO_TIMEOUT_MS, false, Params("sessionName", typeof(string)),
                            p => { pm.NewProject(Arg<string>(p, 0)); return true; });
                    case "loadProject":
                        return new KernelCommand(name, PROJECT_IO_TIMEOUT_MS, false, Params("sessionName", typeof(string), "resourceName", typeof(string)),
                            p => pm.LoadProject(Arg<string>(p, 0), Arg<string>(p, 1)));
                    case "saveProject":
                        return new KernelCommand(name, PROJECT_IO_TIMEOUT_MS, false, Params("sessionName", typeof(string)),
                            p => pm.SaveProject(Arg<string>(p, 0)));
                    case "closeProject":
                        return new KernelCommand(name, PROJECT_IO_TIMEOUT_MS, false, Params("sessionName", typeof(string)),
                            p => pm.CloseProject(Arg<string>(p, 0)));
                    case "closeSession":
                        return new KernelCommand(name, DEFAULT_TIMEOUT_MS, false, Params("sessionName", typeof(string)),
                            p => server.CloseSession(Arg<string>(p, 0)));
                    case "transportData":
                        return new KernelCommand(name, DEFAULT_TIMEOUT_MS, true,
                            Params("data", typeof(byte[]), "transportType", typeof(ESessionDataTransportType), "sourceSession", typeof(string), "destSessions", typeof(string[])),
                            p => { TransportData(Arg<byte[]>(p, 0), Arg<string>(p, 2), p.Length > 3 ? p[3] as string[] : null); return null; });
                }
            }
            server.Log("Session {0} asked for the unknown command {1}/{2}", session.Name, providerID, name);
            return new KernelCommand(name, DEFAULT_TIMEOUT_MS, false, new CommandParameterList(), p =>
            {
                throw new NotRegisteredException("The kernel stand-in has no command " + providerID + "/" + name);
            });
        }

        /// <summary>A lookup of <paramref name="path"/>; with a null or empty path the path is the first parameter of execute.</summary>
        public ICommand GetLookup(KernelSession session, string path)
        {
            if (string.IsNullOrEmpty(path))
                return new KernelCommand("lookup", DEFAULT_TIMEOUT_MS, false, Params("path", typeof(string)),
                    p => Lookup(session, Arg<string>(p, 0), p.Skip(1).ToArray()));
            return new KernelCommand(path, DEFAULT_TIMEOUT_MS, false, new CommandParameterList(), p => Lookup(session, path, p));
        }

        private object Lookup(KernelSession session, string path, object[] parameters)
        {
            Func<KernelSession, object[], object> areaLookup;
            if (path != null && areaLookups.TryGetValue(path, out areaLookup))
                return areaLookup(session, parameters);
            string below;
            foreach (var l in areaLookupsBelow)
                if (After(path ?? string.Empty, l.Key, out below))
                    return l.Value(session, below, parameters);
            switch (path ?? string.Empty)
            {
                case "/ProjectManager":
                    return server.ProjectManager;
                case "/Project":
                    return server.ProjectManager.CurrentProject;
                case "/SettingsManager":
                    return server.SettingsManager;
                case "/ResourceManager":
                    return server.ResourceManager;
                case "/KernelPluginManager":
                    return server.PluginManager;
                case "/SessionManager/SessionCount":
                    return server.GetSessionsCount(parameters.Length > 0 && parameters[0] is bool && (bool)parameters[0]);
                case "/SessionManager/Sessions":
                    return server.Sessions.Cast<IGUISession>().ToArray();
                // The stand-in has no fanned values: no containers and no operators.
                case "/FannedValueManager/Containers":
                case "/FannedValueManager/ContainerTypes":
                    return new ReadOnlyCollection<Type>(new Type[0]);
                case "/FannedValueManager/Operators":
                    return new ReadOnlyCollection<string>(new string[0]);
                // The in-memory project holds no scene lists, presets, executors or timecodes.
                case "/SceneListManager/SceneLists":
                case "/SceneListManager/SceneListGroups":
                case "/PresetManager/Presets":
                case "/ExecutorManager/Executors":
                case "/ExecutorManager/ExecutorPages":
                case "/TimecodeManager/Timecodes":
                    if (server.ProjectManager.CurrentProject == null)
                        return null;
                    return new object[0];
                case "/InputLayerManager":
                    return server.InputLayerManager;
                case "/InputManager":
                    return server.InputManager;
                case "/DeviceManager":
                    return server.DeviceManager;
                case "/SceneListManager":
                    return server.SceneListManager;
                case "/KernelMonitoringManager":
                    return server.MonitoringManager;
                case "/KernelMonitoringManager/DMXValuesPerSecond":
                    return server.PluginManager.ValuesPerSecond;
                case "/LogManager/Logs":
                    return server.LogEntries;
                // No item lists and no power sources.
                case "/ItemList":
                    return new ReadOnlyCollection<IGUIItemList>(new IGUIItemList[0]);
                case "/Electricity/PowerSources":
                    return new PowerSource[0];
            }
            object found;
            if (TryLookupBelow(session, path, parameters, out found))
                return found;
            server.Log("Session {0} looked up the unknown path {1}", session.Name, path);
            throw new NotRegisteredException("The kernel stand-in has nothing under " + path);
        }

        /// <summary>The paths that end in a name: input sources and sinks, a session's state, default configurations.</summary>
        private bool TryLookupBelow(KernelSession session, string path, object[] parameters, out object found)
        {
            found = null;
            string rest;
            if (After(path, "/Source/", out rest))
                found = server.InputManager.GetSource(rest);
            else if (After(path, "/Sink/", out rest))
                found = server.InputManager.GetSink(rest);
            else if (After(path, APPLICATION_DEFAULT_CONFIGURATION, out rest))
                found = ApplicationDefaults.Get(rest);
            else if (After(path, PROJECT_DEFAULT_CONFIGURATION, out rest))
                found = server.ProjectManager.CurrentProject == null ? null : KernelDefaultConfigurations.Of(server, server.ProjectManager.CurrentProject).Get(rest);
            else if (After(path, SESSION, out rest))
            {
                int slash = rest.IndexOf('/');
                string name = slash < 0 ? rest : rest.Substring(0, slash);
                KernelSession owner = server.Sessions.FirstOrDefault(c => c.Name == name);
                if (owner == null)
                    throw new NotExistingException(name, "There is no session " + name);
                Func<KernelSession, KernelSession, object[], object> sessionLookup;
                if (areaSessionLookups.TryGetValue(slash < 0 ? string.Empty : rest.Substring(slash), out sessionLookup))
                {
                    found = sessionLookup(session, owner, parameters);
                    return true;
                }
                switch (slash < 0 ? string.Empty : rest.Substring(slash))
                {
                    // The stand-in has no device groups and no executor pages, so nothing is selected.
                    case "/SelectedDeviceGroup":
                    case "/SelectedExecutorPage":
                        return true;
                    case "/Programmer/Scene":
                        found = owner.ProgrammerScene;
                        return true;
                    // The programmer holds no values (whatever the view mode, parameter 0) and no snapshots.
                    case "/Programmer/State":
                        found = new GroupState[0];
                        return true;
                    case "/Programmer/Snapshots":
                        found = new ReadOnlyCollection<string>(new string[0]);
                        return true;
                }
                return false;
            }
            else
                return false;
            return true;
        }

        private static bool After(string path, string prefix, out string rest)
        {
            rest = path.StartsWith(prefix, StringComparison.Ordinal) && path.Length > prefix.Length ? path.Substring(prefix.Length) : null;
            return rest != null;
        }

        /// <summary>Passes data of one session to the others (or to the named ones).</summary>
        private void TransportData(byte[] data, string sourceSession, string[] destSessions)
        {
            foreach (KernelSession s in server.ConnectedSessions.Where(c => c.Name != sourceSession))
            {
                if (destSessions != null && destSessions.Length > 0 && !destSessions.Contains(s.Name))
                    continue;
                try
                {
                    s.ConnectionManager.transportData(data, sourceSession);
                }
                catch (Exception e)
                {
                    server.Log("transportData to session {0} failed: {1}", s.Name, e.Message);
                }
            }
        }

        internal static CommandParameterList Params(params object[] namesAndTypes)
        {
            var list = new CommandParameterList();
            for (int i = 0; i + 1 < namesAndTypes.Length; i += 2)
                list.Add((string)namesAndTypes[i], (Type)namesAndTypes[i + 1]);
            return list;
        }

        internal static T Arg<T>(object[] parameters, int index)
        {
            if (parameters == null || parameters.Length <= index)
                throw new ArgumentException("Parameter " + index + " is missing");
            return (T)parameters[index];
        }
    }

    /// <summary>A command object handed to the GUI; it runs in the kernel.</summary>
    public sealed class KernelCommand : MarshalByRefObject, ICommand, IDisposable
    {
        private readonly Func<object[], object> run;

        public KernelCommand(string name, int timeoutInMs, bool isVoid, CommandParameterList parameters, Func<object[], object> run)
        {
            Name = name;
            TimeoutInMs = timeoutInMs;
            IsVoid = isVoid;
            Parameters = parameters;
            this.run = run;
        }

        public string Name { get; private set; }
        public CommandParameterList Parameters { get; private set; }
        public int SecurityLevel { get { return 0; } }
        public int TimeoutInMs { get; private set; }
        public bool CanUndo { get { return false; } }
        public bool IsVoid { get; private set; }
        public bool Executed { get; private set; }

        public object execute(params object[] parameters)
        {
            Executed = true;
            return run(parameters ?? new object[0]);
        }

        public object undo()
        {
            throw new NotAllowedException("The command " + Name + " cannot be undone");
        }

        public void Dispose()
        {
            try
            {
                RemotingServices.Disconnect(this);
            }
            catch (Exception)
            {
            }
        }
    }
}
