// Stand-in for the kernel server (Lumos.exe): the commands (getCommandInstance("Kernel", name)) and lookups
// (getLookupCommand("/path")) it answers. Any other name gives a command whose execute fails with
// NotRegisteredException, which the GUI's CommandWrapper turns into a NotConnectedException.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Remoting;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Exceptions;

namespace Lumos.Kernel.StandIn
{
    public sealed class KernelCommands
    {
        public const string KERNEL_PROVIDER = "Kernel";
        private const int DEFAULT_TIMEOUT_MS = 10000;
        private const int PROJECT_IO_TIMEOUT_MS = 300000;

        /// <summary>The messages the stand-in sends, by producer.</summary>
        public static readonly Dictionary<string, string[]> MessagesByProducer = new Dictionary<string, string[]>
        {
            { "SessionManager", new[] { "OnSessionRegistered", "OnSessionDeregistered" } },
            { "CacheManager", new[] { KernelProjectManager.FQN, KernelProject.PROJECT_FQN } },
            { "ProjectManager", new[] { "ProjectLoadStatus", "ProjectSaveStatus" } },
            { "SettingsManager", new[] { "OnSettingChangedMsg" } }
        };

        private readonly KernelServer server;

        internal KernelCommands(KernelServer server)
        {
            this.server = server;
        }

        public ICommand GetCommand(KernelSession session, string providerID, string commandName)
        {
            string name = commandName ?? string.Empty;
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
                }
            }
            server.Log("Session {0} asked for the unknown command {1}/{2}", session.Name, providerID, name);
            return new KernelCommand(name, DEFAULT_TIMEOUT_MS, false, new CommandParameterList(), p =>
            {
                throw new NotRegisteredException("The kernel stand-in has no command " + providerID + "/" + name);
            });
        }

        public ICommand GetLookup(KernelSession session, string path)
        {
            Func<object> lookup = FindLookup(path ?? string.Empty);
            if (lookup == null)
            {
                server.Log("Session {0} looked up the unknown path {1}", session.Name, path);
                lookup = () => { throw new NotRegisteredException("The kernel stand-in has nothing under " + path); };
            }
            return new KernelCommand(path, DEFAULT_TIMEOUT_MS, false, new CommandParameterList(), p => lookup());
        }

        private Func<object> FindLookup(string path)
        {
            switch (path)
            {
                case "/ProjectManager":
                    return () => server.ProjectManager;
                case "/Project":
                    return () => server.ProjectManager.CurrentProject;
                case "/SettingsManager":
                    return () => server.SettingsManager;
                case "/ResourceManager":
                    return () => server.ResourceManager;
                case "/KernelPluginManager":
                    return () => server.PluginManager;
                // The stand-in has no fanned values: no containers and no operators.
                case "/FannedValueManager/Containers":
                case "/FannedValueManager/ContainerTypes":
                    return () => new ReadOnlyCollection<Type>(new Type[0]);
                case "/FannedValueManager/Operators":
                    return () => new ReadOnlyCollection<string>(new string[0]);
            }
            return null;
        }

        private static CommandParameterList Params(params object[] namesAndTypes)
        {
            var list = new CommandParameterList();
            for (int i = 0; i + 1 < namesAndTypes.Length; i += 2)
                list.Add((string)namesAndTypes[i], (Type)namesAndTypes[i + 1]);
            return list;
        }

        private static T Arg<T>(object[] parameters, int index)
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
