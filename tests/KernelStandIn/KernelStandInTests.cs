using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Project;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Plugin;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Project;
using org.symefen.lumos.Kernel.Resource;
using Xunit;

namespace Lumos.Tests.KernelStandIn
{
    /// <summary>
    /// The GUI's side of the connection as Connection/ConnectionManager.cs serves it: channel "LumosClient",
    /// well-known object "ConnectionManager", called back by the kernel.
    /// </summary>
    public sealed class GuiCallback : MarshalByRefObject, IGUIConnectionManager
    {
        private static readonly object registerLock = new object();
        private static GuiCallback instance;

        public readonly List<IMessage> Messages = new List<IMessage>();
        public readonly List<string> Calls = new List<string>();
        public bool AnswerCloseProject = true;

        /// <summary>Publishes the callback object once per process, the way the GUI does (its channel: see KernelProcess).</summary>
        public static GuiCallback Instance
        {
            get
            {
                lock (registerLock)
                {
                    if (instance == null)
                    {
                        instance = new GuiCallback();
                        RemotingServices.Marshal(instance, "ConnectionManager", typeof(IGUIConnectionManager));
                    }
                    instance.Reset();
                    return instance;
                }
            }
        }

        private void Reset()
        {
            lock (this)
            {
                Messages.Clear();
                Calls.Clear();
                AnswerCloseProject = true;
            }
        }

        public T WaitForMessage<T>(Func<T, bool> match) where T : class, IMessage
        {
            DateTime end = DateTime.UtcNow.AddSeconds(5);
            lock (this)
            {
                while (true)
                {
                    T found = Messages.OfType<T>().FirstOrDefault(match);
                    if (found != null || DateTime.UtcNow > end)
                        return found;
                    Monitor.Wait(this, 100);
                }
            }
        }

        private IEnumerable<IOError> Call(string name)
        {
            lock (this)
                Calls.Add(name);
            return new List<IOError>();
        }

        public bool Dirty { get { return false; } }
        public string sendPing(string s) { return s; }

        public void onMessage(IMessage[] messages)
        {
            lock (this)
            {
                Messages.AddRange(messages);
                Monitor.PulseAll(this);
            }
        }

        public void informSessionDisposed() { Call("informSessionDisposed"); }
        public bool askCloseProject(string sourceSession) { Call("askCloseProject"); return AnswerCloseProject; }
        public bool beforeLoadProject() { Call("beforeLoadProject"); return true; }
        public IEnumerable<IOError> loadProject() { return Call("loadProject"); }
        public IEnumerable<IOError> closeProject() { return Call("closeProject"); }
        public IEnumerable<IOError> saveProject() { return Call("saveProject"); }
        public void transportData(byte[] data, string sourceSession) { Call("transportData"); }

        public override object InitializeLifetimeService() { return null; }
    }

    /// <summary>The kernel stand-in Lumos.exe as a process of its own, where the GUI looks for it (../Kernel/ beside the GUI's folder).</summary>
    public sealed class KernelProcess : IDisposable
    {
        public readonly string ProfileDir = Path.Combine(Path.GetTempPath(), "lumos-kernel-test-" + Guid.NewGuid().ToString("N"));
        private readonly Process process;

        public static string ExePath
        {
            get
            {
                string testDir = Path.GetDirectoryName(typeof(KernelProcess).Assembly.Location);
                string guiOutput = Path.GetFullPath(Path.Combine(testDir, "..", "..", "..", "008_LumosGUI", "bin", "Debug"));
                return Path.GetFullPath(Path.Combine(guiOutput, "..", "Kernel", "Lumos.exe"));
            }
        }

        private readonly IpcChannel guiChannel;

        public KernelProcess()
        {
            // The GUI's channel, through which the kernel calls it back.
            guiChannel = new IpcChannel("LumosClient");
            ChannelServices.RegisterChannel(guiChannel, false);
            Directory.CreateDirectory(ProfileDir);
            var start = new ProcessStartInfo("mono", "\"" + ExePath + "\" -minimized")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            start.EnvironmentVariables[FileDatasourceConstants.PROFILE_DIR_VARIABLE] = ProfileDir;
            var served = new ManualResetEvent(false);
            process = Process.Start(start);
            // The kernel says so once it serves its session manager.
            process.OutputDataReceived += (s, e) => { if (e.Data != null && e.Data.Contains("serves")) served.Set(); };
            process.ErrorDataReceived += (s, e) => { };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (!served.WaitOne(10000))
            {
                Dispose();
                throw new InvalidOperationException("The kernel stand-in did not start");
            }
        }

        public IGUISessionManager Connect()
        {
            return (IGUISessionManager)Activator.GetObject(typeof(IGUISessionManager), "ipc://LumosServer/SessionManager");
        }

        public bool WaitForExit(int ms)
        {
            return process.WaitForExit(ms);
        }

        /// <summary>Where the GUI on this machine keeps an upload (its ResourceManager writes TEMP resources to its profile).</summary>
        public string GuiTempFile(string name)
        {
            string file = Path.Combine(ProfileDir, "GUI", FileDatasourceConstants.getRelativePath(EResourceType.TEMP, name));
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            return file;
        }

        /// <summary>Shuts the kernel down the way the GUI does (it then removes its IPC socket); kills it if it doesn't end.</summary>
        public void Dispose()
        {
            if (!process.HasExited)
            {
                try
                {
                    Connect().RemoteShutdown();
                }
                catch (Exception)
                {
                }
                if (!process.WaitForExit(5000))
                {
                    process.Kill();
                    process.WaitForExit(5000);
                    File.Delete(Path.Combine(Path.GetTempPath(), "LumosServer"));
                }
            }
            process.Dispose();
            ChannelServices.UnregisterChannel(guiChannel);
            Directory.Delete(ProfileDir, true);
        }
    }

    [CollectionDefinition("KernelStandIn", DisableParallelization = true)]
    public class KernelStandInCollection
    {
    }

    [Collection("KernelStandIn")]
    public class KernelStandInTests
    {
        private static object Lookup(IGUISession session, string path)
        {
            return session.getLookupCommand(path).execute();
        }

        private static object Run(IGUISession session, string command, params object[] parameters)
        {
            return session.getCommandInstance("Kernel", command).execute(parameters);
        }

        [Fact]
        public void GuiConnectsRegistersItsSessionAndHearsOfOtherSessions()
        {
            GuiCallback gui = GuiCallback.Instance;
            using (var kernel = new KernelProcess())
            {
                IGUISessionManager manager = kernel.Connect();
                Assert.True(manager.KernelStartupFinished);
                var version = manager.SystemInfo.Version;
                Assert.Equal(new[] { LumosConstants.SYMEFEN_VERSION.Major, LumosConstants.SYMEFEN_VERSION.Minor, LumosConstants.SYMEFEN_VERSION.Revision },
                    new[] { version.Major, version.Minor, version.Revision });

                IGUISession session = manager.registerSession("TestGUI", new[] { "localhost", "127.0.0.1" }, EConnectionType.IPC);
                string ping = Guid.NewGuid().ToString();
                Assert.Equal(ping, session.sendPing(ping));
                Assert.Equal("TestGUI", session.Name);
                Assert.True(manager.IsSessionUsed("TestGUI"));
                Assert.False(manager.IsSessionUsed("Nobody"));

                // The GUI registers for the session messages with listener null: the kernel calls its ConnectionManager back.
                session.registerMessageListener(null, "SessionManager", "OnSessionRegistered");
                session.setMessageFilter(new MessageFilter(SessionMessage.PARA_SESSION_ID, EFilterOption.NOT_IN_LIST, "Filtered"), null, "SessionManager", "OnSessionRegistered");
                manager.registerSession("Filtered", new[] { "localhost" }, EConnectionType.LOCAL);
                manager.registerSession("Second", new[] { "localhost" }, EConnectionType.LOCAL);
                Assert.NotNull(gui.WaitForMessage<SessionMessage>(m => m.SessionID == "Second"));
                Assert.DoesNotContain(gui.Messages.OfType<SessionMessage>(), m => m.SessionID == "Filtered");
                Assert.Equal(3, session.getLookupCommand("/SessionManager/SessionCount").execute(true));

                Assert.Equal(true, Run(session, "closeSession", "Second"));
                Assert.False(manager.IsSessionUsed("Second"));
                Assert.Equal(2, session.getLookupCommand("/SessionManager/SessionCount").execute(true));
            }
        }

        [Fact]
        public void NewProjectIsSavedClosedAndLoadedBackWithItsName()
        {
            GuiCallback gui = GuiCallback.Instance;
            using (var kernel = new KernelProcess())
            {
                IGUISessionManager manager = kernel.Connect();
                IGUISession session = manager.registerSession("TestGUI", new[] { "localhost" }, EConnectionType.IPC);
                var projects = (IGUIProjectManager)Lookup(session, "/ProjectManager");
                Assert.False(projects.IsProjectLoaded);
                Assert.Null(Lookup(session, "/Project"));

                Assert.Equal(true, Run(session, "newProject", "TestGUI"));
                Assert.True(projects.IsProjectLoaded);
                Assert.Equal(new[] { "beforeLoadProject", "loadProject" }, gui.Calls);
                var project = (IGUIProject)Lookup(session, "/Project");
                Assert.Equal(EProjectState.Opened, project.State);
                project.ProjectData = new ProjectMetadata { ProjectName = "Stage Show" };
                Assert.True(project.Dirty);
                string id = project.ID;

                var saved = (string)Run(session, "saveProject", "TestGUI");
                Assert.Contains("saveProject", gui.Calls);
                Assert.False(project.Dirty);
                // The GUI downloads the PROJECT resource (a file on this machine) to the user's file.
                string userFile = Path.Combine(kernel.ProfileDir, "show.zip");
                File.Copy(saved, userFile);

                Assert.Equal(true, Run(session, "closeProject", "TestGUI"));
                Assert.Contains("closeProject", gui.Calls);
                Assert.False(projects.IsProjectLoaded);
                Assert.Null(Lookup(session, "/Project"));

                // The GUI uploads the user's file as a TEMP resource and has it loaded under that name.
                string tmp = "tmp_" + Guid.NewGuid().ToString("N") + ".tmp";
                File.Copy(userFile, kernel.GuiTempFile(tmp));
                gui.Calls.Clear();
                Assert.Equal(true, Run(session, "loadProject", "TestGUI", tmp));
                Assert.Equal(new[] { "beforeLoadProject", "loadProject" }, gui.Calls);
                var loaded = (IGUIProject)Lookup(session, "/Project");
                Assert.Equal("Stage Show", loaded.ProjectData.ProjectName);
                Assert.Equal(id, loaded.ID);
                Assert.Equal(EProjectState.Saved, loaded.State);
                Assert.Equal("Stage Show", projects.ProjectData.ProjectName);
            }
        }

        [Fact]
        public void ProjectJobsFailTheWayTheGuiExpects()
        {
            GuiCallback gui = GuiCallback.Instance;
            using (var kernel = new KernelProcess())
            {
                IGUISession session = kernel.Connect().registerSession("TestGUI", new[] { "localhost" }, EConnectionType.IPC);
                var projects = (IGUIProjectManager)Lookup(session, "/ProjectManager");

                // Nothing to save without a project: no resource name.
                Assert.Null(Run(session, "saveProject", "TestGUI"));
                // A missing upload is no project.
                Assert.Equal(false, Run(session, "loadProject", "TestGUI", "tmp_missing.tmp"));
                // A file that is no project fails with the exception the GUI shows its error screen for.
                string tmp = "tmp_" + Guid.NewGuid().ToString("N") + ".tmp";
                File.WriteAllText(kernel.GuiTempFile(tmp), "no zip");
                var e = Assert.Throws<ProjectLoadException>(() => Run(session, "loadProject", "TestGUI", tmp));
                Assert.Equal(EErrorType.FILE_CORRUPT, e.Error);
                Assert.False(projects.IsProjectLoaded);

                // Another session refuses to close the project: it stays.
                Run(session, "newProject", "TestGUI");
                kernel.Connect().registerSession("Other", new[] { "localhost" }, EConnectionType.IPC);
                gui.AnswerCloseProject = false;
                Assert.Equal(false, Run(session, "closeProject", "TestGUI"));
                Assert.True(projects.IsProjectLoaded);

                // An unknown command or lookup fails on execute, with no result.
                ICommand unknown = session.getCommandInstance("Kernel", "noSuchCommand");
                Assert.Throws<NotRegisteredException>(() => unknown.execute());
                Assert.Throws<NotRegisteredException>(() => Lookup(session, "/NoSuchManager"));
            }
        }

        [Fact]
        public void KernelHostsTheDmxPluginsAndDrivesTheInterfacesTheGuiAdds()
        {
            GuiCallback.Instance.ToString();
            using (var kernel = new KernelProcess())
            {
                IGUISession session = kernel.Connect().registerSession("TestGUI", new[] { "localhost" }, EConnectionType.IPC);
                var plugins = (IPluginManager)Lookup(session, "/KernelPluginManager");
                const string monacor = "org.symefen.lumos.Kernel.DMX.Monacor";
                Assert.Contains(plugins.Plugins, p => p.ID == monacor);
                Assert.Contains(plugins.Plugins, p => p.ID == "org.symefen.lumos.Kernel.DMX.ArtNet");
                Assert.Null(plugins.EmitedKernelAssembly);

                // A generic interface gets an instance number when it is added.
                DMXInterfaceMetadataContainer offered = plugins.AvailableInterfaces.First(c => c.Metadata.VendorID == "Monacor" && c.Metadata.GenericInterface);
                string id = plugins.AddNewInterface(offered.Metadata).Metadata.InterfaceID;
                Assert.Equal(offered.Metadata.InterfaceID + "#1", id);
                Assert.Contains(plugins.UsedInterfaces, c => c.Metadata.InterfaceID == id);
                Assert.Equal(EEnableResult.SUCCESS, plugins.SetEnabled(id, true));
                Assert.True(plugins.GetEnabled(id));
                Assert.Equal(EEnableResult.SUCCESS, plugins.SetOutputState(id, 0, true));
                Assert.Equal(new[] { true }, plugins.GetOutputStates(id, 0));

                // Output ports are patched to DMX addresses; a port the interface doesn't have is refused.
                Assert.True(plugins.SetDMXOutAddress(id, 0, DMXAddress.FromInt(513)));
                Assert.Equal(513, plugins.GetDMXOutAddress(id, 0).Value.Value);
                Assert.False(plugins.SetDMXOutAddress(id, 7, DMXAddress.FromInt(1)));

                Assert.True(plugins.DeleteInterface(id));
                Assert.Empty(plugins.UsedInterfaces);
                Assert.Throws<NotExistingException>(() => plugins.GetEnabled(id));

                // A disabled plug-in offers no interfaces.
                plugins.DisablePlugin(monacor);
                Assert.False(plugins.IsPluginEnabled(monacor));
                Assert.DoesNotContain(plugins.AvailableInterfaces, c => c.Metadata.VendorID == "Monacor");
            }
        }

        [Fact]
        public void RemoteShutdownEndsTheKernel()
        {
            GuiCallback.Instance.ToString();
            using (var kernel = new KernelProcess())
            {
                kernel.Connect().RemoteShutdown();
                Assert.True(kernel.WaitForExit(5000));
            }
        }
    }
}
