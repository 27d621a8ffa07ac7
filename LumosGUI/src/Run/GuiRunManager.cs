/*
 * Acts as the root manager of the GUI and drives startup, shutdown and the connection and project
 * lifecycle of every registered IGuiManager. startupGui logs version data, registers for assembly
 * scans and starts the manager tree. shutdownGui stops it, then shuts down or shows the kernel,
 * and stops logging last. Connection setup and project loading go top-down through the managers,
 * while connection closing, project close and save go bottom-up. A manager's exception becomes an
 * IOError on the context, so the other managers still run. It also detects and launches a local
 * kernel through named OS objects and reports exceptions to the user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;

namespace Lumos.GUI.Run
{

    /// <summary>
    /// This Class provides the main entry point for the GUI Part of Lumos.
    /// </summary>
    public sealed class GuiRunManager : AbstractRunManager<IGuiManager, IGuiService>, IGuiManager
    {
        /// <summary>
        /// NOT_RUNNING means the kernel mutex is free; STARTING means it is held but the ready
        /// event is missing or unset; RUNNING means the event is set.
        /// </summary>
        public enum ELocalServerState
        {
            NOT_RUNNING, RUNNING, STARTING
        }

        private static readonly GuiRunManager instance = new GuiRunManager();

        // Singleton
        private GuiRunManager()
        {
        }

        /// <returns>the global manager instance</returns>
        public static GuiRunManager getInstance()
        {
            return instance;
        }

        /// <returns>true if currently a project is loaded, else false</returns>
        public bool LoadingProject { get; private set; }

        /// <summary>
        /// if true on GUI shutdown the kernel will also terminate
        /// </summary>
        public bool ShutdownKernel { get; set; }

        /// <summary>
        /// if true on gui shutdown the remote gui session will also be closed
        /// </summary>
        public bool CloseSession { get; set; }

        /// <summary>
        /// Starts up the GUI
        /// </summary>
        /// <returns>true if all managers were started successfully</returns>
        public bool startupGui()
        {

            log.Info("{0} V{1} starting!", LumosKernelRuntimeInformation.ProductDescriptor, LumosKernelRuntimeInformation.ProductVersion);
            // BuildDate is nullable, so the build-time line is logged only when a value exists.
            if (BuildDate != null)
                log.Info("GUI Build Time: {0} {1} UTC", ((DateTime)BuildDate).ToShortDateString(), ((DateTime)BuildDate).ToLongTimeString());
            log.Debug("GIT Commit Hash: {0}", GIT_COMMIT);

            // Registered before any manager starts.
            AssemblyScan.AssemblyManager.getInstance().registerAssemblyListener(this);

            // On failure the method returns early, and LumosLogger.StartupFinished is not called.
            bool result = startManager();

            if (!result)
                return false;
            LumosLogger.StartupFinished();
            return true;
        }

        /// <summary>
        /// Shuts down the GUI and closes the kernel if set
        /// </summary>
        public void shutdownGui()
        {

            // During this stop, beforeServiceShutdownHook disconnects from the kernel.
            // ShutdownKernel wins over showing a local server, and a server in STARTING state gets
            // neither call.
            stopManager(false);
            if(ShutdownKernel)
                Connection.ConnectionManager.getInstance().RemoteShutdownServer();
            else if(IsLocalServerRunning == ELocalServerState.RUNNING)
                Connection.ConnectionManager.getInstance().RemoteShowServer();
            // Logging shuts down last, so messages raised while the managers stop are still
            // reported through it.
            LumosLogger.Shutdown();
        }

        protected override void beforeServiceShutdownHook()
        {
            base.beforeServiceShutdownHook();

            // Disconnects before the base services go down, and only when a connection exists.
            if(Connection.ConnectionManager.getInstance().Connected)
                Connection.ConnectionManager.getInstance().disconnect(true);
        }

        /// <summary>
        /// Determines if a local server is running using the LuMoS Mutex
        /// </summary>
        public ELocalServerState IsLocalServerRunning
        {
            get
            {
                bool createdNew;
                // A zero-timeout WaitOne succeeds only if no other process holds the named mutex;
                // the mutex is released at once, so this check never keeps it.
                using (var mut = new Mutex(false, LumosConstants.LUMOS_MUTEX))
                {
                    //needed because otherwise starting lumos again would cause it to not notice a stopped lumos and would never delete the mutex. after closing of this app this is stopped upon os default GC
                    if (mut.WaitOne(0, false))
                    {
                        mut.ReleaseMutex();
                        //until this value is declared dead by the CLR a new instance of this app won't start a new mutex
                        //(it can only try to get the existing mutex which would fail as the creator was destroyed)
                        return ELocalServerState.NOT_RUNNING;
                    }
                }

                // If this call created the event, the kernel has not made it yet, so the answer is
                // STARTING; an existing signalled event means RUNNING, and an unsignalled one
                // still means STARTING.
                using (var eventWait = new EventWaitHandle(false, EventResetMode.ManualReset, LumosConstants.LUMOS_EVENT_HANDLE, out createdNew))
                {
                    if(createdNew) // lumos is starting (tunnel is not open)
                        return ELocalServerState.STARTING;
                    else if (eventWait.WaitOne(0, false)) // tunnel is open
                        return ELocalServerState.RUNNING;
                    return ELocalServerState.STARTING;
                }
            }
        }

        /// <summary>
        /// Logs Fatal when the process is terminating and Error otherwise, with an "Unhandled"
        /// prefix when isUnhandled is set, and then may show a modal dialog that blocks the calling
        /// thread.
        /// </summary>
        public void HandleException(Exception e, bool isTerminating, bool isUnhandled)
        {
            if (isTerminating)
            {
                if (isUnhandled)
                    log.Fatal("Unhandled Exception: {0}", e, e.Message);
                else
                    log.Fatal("Exception: {0}", e, e.Message);
            }
            else
            {
                if (isUnhandled)
                    log.Error("Unhandled Exception: {0}", e, e.Message);
                else
                    log.Error("Exception: {0}", e, e.Message);
            }

            // Out-of-memory is checked first, so a terminating OOM shows only the memory dialog
            // and never the crash dialog.
            if (e is OutOfMemoryException)
            {
                System.Windows.Forms.MessageBox.Show(
                    T._("Unable to allocate memory! Computer seems to not have enough free memory to continue running DMXControl. Unexpected behaviour probable! Please free up memory."),
                    T._("Computer is out of memory"), System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Error);
            }
            else if (isTerminating && !getInstance().IsDebug)
            {
                // The splash screen is closed before the crash dialog is shown.
                Program.Splash(() => Windows.LumosSplashScreenWPF.CloseSplashScreen());

                System.Windows.Forms.MessageBox.Show(
                    T._("DMXControl (GUI) just crashed. This should not have happened. Please restart DMXControl, export the log files (Help->Export Logs) and create a bug at https://bugs.example explaining what you just did. Sorry for the inconvenience."),
                    T._("Unhandled Exception (LumosGUI)"), System.Windows.Forms.MessageBoxButtons.OK,
                    System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Starts a local kernel session in the tray
        /// </summary>
        /// <returns>true only the local kernel is running</returns>
        public ELocalServerState startLocalServer()
        {
            // A launch is tried only when the mutex is free; STARTING or RUNNING falls straight
            // through to a fresh state query.
            if (IsLocalServerRunning == ELocalServerState.NOT_RUNNING)
            {
                string localInstallPath = null;
                string localDevPath = null;
                string localRegPath = null;
                if (!string.IsNullOrEmpty(StartupPath))
                {
                    // Install layout first: the kernel is looked for at ../Kernel/Lumos.exe
                    // relative to StartupPath, with separators adjusted for the platform.
                    localInstallPath = Path.Combine(StartupPath, "../Kernel/Lumos.exe".Replace('/', Path.DirectorySeparatorChar));
                    if (!File.Exists(localInstallPath))
                    {
                        log.Debug("Installer Path doesn't exist: {0}", localInstallPath);
                        localInstallPath = null;
                        // Dev layout is tried only when the install path is missing; every
                        // "LumosGUI" in the path is replaced, e.g. C:\src\LumosGUI\bin becomes
                        // C:\src\Lumos\bin\Lumos.exe.
                        localDevPath = Path.Combine(StartupPath.Replace("LumosGUI", "Lumos"), "Lumos.exe");
                        if (!File.Exists(localDevPath))
                        {
                            log.Debug("Development Path doesn't exist: {0}", localDevPath);
                            localDevPath = null;
                        }
                    }
                }
                else
                    log.Debug("Unable to search for local paths, as StartupPath is null or empty");
                // The registry value is read even when an earlier path was found, but it has the
                // lowest priority; File.Exists returns false for null, so a missing value only
                // logs.
                localRegPath = Microsoft.Win32.Registry.GetValue(LumosConstants.INSTDIR_REGKEY, "Kernel", null) as string;
                if (!File.Exists(localRegPath))
                {
                    log.Debug("Path in Registry doesn't exist: {0}", localRegPath);
                    localRegPath = null;
                }

                // First non-null wins in the order install, dev, registry; the existence check
                // also covers the case where all three are null.
                string exeFile = localInstallPath ?? localDevPath ?? localRegPath;
                if (!File.Exists(exeFile))
                {
                    log.Debug("Unable to start local server, due to all paths don't exist.");
                    return ELocalServerState.NOT_RUNNING;
                }

                // With NoNetwork the kernel starts hidden and without networking; otherwise it
                // starts minimised.
                string parameters = NoNetwork ? (START_PARAM_HIDDEN + " " + START_PARAM_NONETWORK) : START_PARAM_MINIMIZED;
                log.Debug("Starting local server using path and parameters: {0} [{1}]", exeFile, parameters);

                // Only the Process handle is disposed here; the started kernel keeps running on
                // its own.
                using (System.Diagnostics.Process.Start(exeFile, parameters)) { }

                // Waits a fixed 5 seconds and then re-queries, so the result can still be STARTING
                // if the kernel is slow to open its event.
                Thread.Sleep(5000);
            }

            return IsLocalServerRunning;
        }


        void IManager.initialize()
        {
        }

        void IManager.shutdown()
        {
        }

        System.Collections.ObjectModel.ReadOnlyCollection<Type> IManager.ManagerDependencies
        {
            get
            {
                // return empty list because this is the root service
                List<Type> list = new List<Type>();
                return list.AsReadOnly();
            }
        }

        /// <summary>
        /// Action-container refreshes are suspended for the whole broadcast, and finally resumes
        /// them even if the traversal throws.
        /// </summary>
        public void connectionEstablished(LumosGUIIOContext context)
        {
            Actions.GuiActionManager.getInstance().SuspendRefreshActionContainer();

            try
            {
                // Top-down order; every manager returns true, including one whose
                // connectionEstablished threw, so one failure does not stop the rest.
                DoManagerTopDown((IGuiManager m) =>
                {
                    IGuiProjectManager gM = m as IGuiProjectManager;
                    if (gM != null)
                    {
                        try
                        {
                            gM.connectionEstablished(context);
                        }
                        catch (Exception e)
                        {
                            IOError error = new IOError(EErrorType.EXCEPTION,
                                Translatable.CreateTranslated(T._("Unable to establish connection")), m.ManagerName, e);
                            context.PushIOError(error);
                        }
                    }
                    return true;
                });
            }
            finally
            {
                Actions.GuiActionManager.getInstance().ResumeRefreshActionContainer();
            }
        }

        public void connectionClosing(LumosGUIIOContext context)
        {
            Actions.GuiActionManager.getInstance().SuspendRefreshActionContainer();

            try
            {
                // Bottom-up, the reverse of connectionEstablished, and errors are collected on the
                // context in the same way.
                DoManagerButtomUp((IGuiManager m) =>
                {
                    IGuiProjectManager gM = m as IGuiProjectManager;
                    if (gM != null)
                    {
                        try
                        {
                            gM.connectionClosing(context);
                        }
                        catch (Exception e)
                        {
                            IOError error = new IOError(EErrorType.EXCEPTION,
                                Translatable.CreateTranslated(T._("Unable to close connection")), m.ManagerName, e);
                            context.PushIOError(error);
                        }
                    }
                    return true;
                });
            }
            finally
            {
                Actions.GuiActionManager.getInstance().ResumeRefreshActionContainer();
            }
        }

        public bool Dirty
        {
            get
            {
                bool dirty = false;
                // The callback returns !dirty, so the traversal can stop at the first dirty
                // manager; the result is true if any visited manager was dirty.
                DoManagerTopDown((IGuiManager m) =>
                {
                    if (m is IGuiProjectManager)
                        dirty |= ((IGuiProjectManager)m).Dirty;
                    return !dirty;
                });
                return dirty;
            }
        }

        /// <summary>
        /// Project IO runs only at RUNNING level; in any other run level, load, close and save
        /// return without touching the managers.
        /// </summary>
        private bool DoProjectIO { get { return RunLevel == ERunLevel.RUNNING; } }

        public void loadProject(LumosGUIIOContext context)
        {
            if (DoProjectIO)
            {
                // Set for the duration of the top-down load traversal and cleared afterwards.
                LoadingProject = true;

                DoManagerTopDown((IGuiManager m) =>
                {
                    if (m is IGuiProjectManager)
                    {
                        try
                        {
                            ((IGuiProjectManager)m).loadProject(context);
                        }
                        catch(OutOfMemoryException e)
                        {
                            // do exception handling in another thread due to UI
                            ThreadPool.QueueUserWorkItem((o) => HandleException(e, false, false));
                            // Unlike other load failures, out-of-memory is recorded as FATAL and
                            // returns false from the callback, while other exceptions return true
                            // and loading continues.
                            IOError error = new IOError(EErrorType.FATAL,
                                Translatable.CreateTranslated(T._("Unable to load project due to OutOfMemory Problem")), m.ManagerName, e);
                            context.PushIOError(error);
                            return false;
                        }
                        catch (Exception e)
                        {
                            IOError error = new IOError(EErrorType.EXCEPTION,
                                Translatable.CreateTranslated(T._("Unable to load project")), m.ManagerName, e);
                            context.PushIOError(error);
                        }
                    }
                    return true;
                });

                LoadingProject = false;
            }
        }

        public void closeProject(LumosGUIIOContext context)
        {
            if (DoProjectIO)
            {
                // Close runs bottom-up, the reverse of load; a failing manager is recorded and the
                // rest still run.
                DoManagerButtomUp((IGuiManager m) =>
                {
                    if (m is IGuiProjectManager)
                    {
                        try
                        {
                            ((IGuiProjectManager)m).closeProject(context);
                        }
                        catch (Exception e)
                        {
                            IOError error = new IOError(EErrorType.EXCEPTION,
                                Translatable.CreateTranslated(T._("Unable to close project")), m.ManagerName, e);
                            context.PushIOError(error);
                        }
                    }
                    return true;
                });
            }
        }

        public void saveProject(LumosGUIIOContext context)
        {
            if (DoProjectIO)
            {
                // Save also runs bottom-up, with the same per-manager error collection as close.
                DoManagerButtomUp((IGuiManager m) =>
                {
                    if (m is IGuiProjectManager)
                    {
                        try
                        {
                            ((IGuiProjectManager)m).saveProject(context);
                        }
                        catch (Exception e)
                        {
                            IOError error = new IOError(EErrorType.EXCEPTION,
                                Translatable.CreateTranslated(T._("Unable to save project")), m.ManagerName, e);
                            context.PushIOError(error);
                        }
                    }
                    return true;
                });
            }
        }

        public override LumosSystemInfo SystemInfo
        {
            get
            {
                // A new object is built on each get; host name and addresses come from
                // GuiNetManager, and BuildDate is copied in.
                return new LumosSystemInfo(new LumosProgrammName("DMXControl", "Example Lighting Society"),
                    Lumos.GUI.Net.GuiNetManager.getInstance().HostName, LumosLIB.Kernel.LumosConstants.SYMEFEN_VERSION,
                    Lumos.GUI.Net.GuiNetManager.getInstance().IPAddresses.ToArray(), null, 0,
                    ESystemType.GUI) { BuildDate = BuildDate };
            }
        }

        private string[] PluginNames
        {
            get { return Plugin.PluginManager.getInstance().Plugins.Select(c => c.Name).ToArray(); }
        }

        public override void ParseRunParameters(params string[] parameters)
        {
            // After base parsing, each argument starting with "-xna:" (any case) sets the matching
            // public static writable bool of XNARuntimeParameters to true, e.g. "-XNA:Foo" sets a
            // property named Foo; names that match nothing are ignored.
            base.ParseRunParameters(parameters);

            // The candidate properties are collected once, before the argument loop.
            var properties = typeof(org.symefen.lumos.XNAViews.XNARuntimeParameters).GetProperties(BindingFlags.Static | BindingFlags.Public).Where(c => c.PropertyType == typeof(bool) && c.CanWrite).ToArray();
            foreach (string xnaPara in parameters.Where(c => c.StartsWith("-xna:", StringComparison.InvariantCultureIgnoreCase)).Select(c => c.Substring("-xna:".Length)))
            {
                PropertyInfo property = properties.FirstOrDefault(c => LumosTools.EqualsIgnoreCase(c.Name, xnaPara, true));
                if(property != null)
                {
                    try
                    {
                        // The target is null because the properties are static; a failure is
                        // logged as a warning and the other parameters are still applied.
                        property.SetValue(null, true);
                    }
                    catch(Exception e)
                    {
                        log.Warn("Unable to set XNA Runtime Parameter {0}: {1}", e, xnaPara, e.Message);
                    }
                }
            }
        }

    }

}
