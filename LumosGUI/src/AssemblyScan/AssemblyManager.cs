/*
 * GUI-side singleton that plugs the shared assembly scanning of AbstractAssemblyManager into the
 * GUI run framework's manager and service lifecycles. Initialization hooks the AppDomain
 * assembly-resolve event before base initialization, and shutdown undoes these steps in reverse
 * order. Starting the service requires prior initialization and a non-empty startup path, and
 * scans that path plus its Plugins subfolder.
 */
using System;
using System.Collections.Generic;
using Lumos.GUI.Run;
using System.Collections.ObjectModel;
using org.symefen.lumos.Kernel.AssemblyScan;
using org.symefen.lumos.Kernel.Run;
using System.IO;
using org.symefen.lumos.Kernel.Exceptions;

namespace Lumos.GUI.AssemblyScan
{
    public class AssemblyManager : AbstractAssemblyManager, IGuiManager, IGuiService
    {
        private static readonly AssemblyManager instance = new AssemblyManager();
        private AssemblyManager()
        {
        }

        public static AssemblyManager getInstance()
        {
            return instance;
        }

        #region "Manager Interface Implementation"
        void IManager.initialize()
        {
            // Subscribing before initializeManager lets the base handler answer resolve requests
            // raised during initialization.
            AppDomain.CurrentDomain.AssemblyResolve += base.CurrentDomain_AssemblyResolve;
            initializeManager();
        }

        void IManager.shutdown()
        {
            shutdownManager();
            // Unhooked only after shutdownManager, mirroring initialize in reverse.
            AppDomain.CurrentDomain.AssemblyResolve -= base.CurrentDomain_AssemblyResolve;
        }

        ReadOnlyCollection<Type> IManager.ManagerDependencies
        {
            get
            {
                List<Type> types = new List<Type>();
                // Declares GuiRunManager as the one manager that must come before this one.
                types.Add(typeof(Lumos.GUI.Run.GuiRunManager));
                return types.AsReadOnly();
            }
        }

        bool IManager.IsInitialized
        {
            get { return IsInitialized; }
        }
        #endregion


        #region "Service Interface Implementation"
        void IService.startService()
        {
            if (!IsInitialized)
            {
                throw NotInitializedException.getManagerNotInitialized(ManagerName);
            }
            string startupPath = AbstractRunManager<IGuiManager, IGuiService>.StartupPath;
            // For a startup path such as "App", plugins are taken from "App/Plugins". An empty
            // path is only logged and not thrown.
            if (!string.IsNullOrEmpty(startupPath))
                startManager(startupPath, Path.Combine(startupPath, "Plugins"));
            else
                log.Error("Error Starting AssemblyManager because Startup Path is null or empty!");
        }

        void IService.stopService()
        {
            // Resolves to the inherited stopService, not this explicit interface member, so there
            // is no recursion.
            stopService();
        }

        string IService.ServiceName
        {
            get { return ServiceName; }
        }

        bool IService.IsStarted
        {
            get { return IsStarted; }
        }

        ReadOnlyCollection<Type> IService.ServiceDependencies
        {
            get
            {
                List<Type> types = new List<Type>();
                return types.AsReadOnly();
            }
        }
        #endregion
    }
}
