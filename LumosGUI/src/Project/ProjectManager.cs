/*
 * Keeps a GUI-side singleton that caches the current project facade fetched from the kernel. The
 * kernel project manager itself is looked up anew on each use, and the loaded-state properties
 * delegate to it, defaulting when it is unreachable. Between connectionEstablished and
 * connectionClosing the manager listens to messages from "/ProjectManager". A "Project" property
 * change clears the cache, so the next CurrentProject read fetches the project again.
 */
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Facade.Project;
using Lumos.GUI.Run;
using log4net;
using LumosLIB.Kernel.Project;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Project;
using org.symefen.lumos.Kernel.Run;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Lumos.GUI.Project
{
    /// <summary>
    /// The project manager is a synchCache for the KernelProjectManager. His purpose is to maintain a "local" cache to 
    /// reduce the count of remote calls to the kernel. Normaly it doesnt matter wether calles are local or remote but in the case 
    /// it matters we use this cache
    /// </summary>
    public sealed class ProjectManager : AbstractManagerAndService, IGuiProjectManager, IGUIProjectManager, IMessageListener
    {
        private static readonly ProjectManager instance = new ProjectManager();
        /// <summary>
        /// Cached facade. Null or disposed means CurrentProject fetches it again from the kernel on
        /// the next read.
        /// </summary>
        private IProjectFacade currentProject = null;

        #region Constructor

        private ProjectManager()
            : base()
        { }

        public static ProjectManager getInstance()
        {
            return instance;
        }

        #endregion
        #region Properties

        /// <summary>
        /// Fresh remote lookup on each access. It returns null when disconnected or when
        /// NotConnectedException is thrown.
        /// </summary>
        private IGUIProjectManager KernelProjectManager
        {
            get 
            {
                if (ConnectionManager.getInstance().Connected)
                {
                    try
                    {
                        ISessionFacade session = ConnectionManager.getInstance().GuiSession;

                        ICommand lookupCmd = session.getLookupCommand("/ProjectManager");
                        return (IGUIProjectManager)lookupCmd.execute();
                    }
                    catch (Exceptions.NotConnectedException)
                    {
                        // dont need to do anything here, there is no valid ConnectionManager.getInstance().Connection
                    }
                }
                return null; 
            }
        }

        /// <summary>
        /// Lazily refills the cache. When it is empty or disposed and the connection is up, the
        /// getter looks up "/Project", wraps the result in a ProjectFacade, stores it and returns
        /// it. When disconnected, or when the lookup yields null, it returns null and leaves the
        /// field unchanged.
        /// </summary>
        public IProjectFacade CurrentProject
        {
            get 
            {
                if (currentProject == null || currentProject.IsDisposed)
                {
                    if (ConnectionManager.getInstance().Connected)
                    {
                        ICommand c = ConnectionManager.getInstance().GuiSession.getLookupCommand("/Project");
                        IGUIProject result = (IGUIProject)c.execute();

                        if (result != null)
                        {
                            currentProject = new ProjectFacade( result);
                            return currentProject;
                        }
                    }
                    return null;
                }
                else
                {
                    return currentProject;
                }
            }
            // Used only by onMessage, which sets it to null to drop the cache.
            private set { currentProject = value; }
        }

        /// <summary>
        /// Each access goes through CurrentProject and may trigger a remote fetch. A write with no
        /// project only logs a warning.
        /// </summary>
        public ProjectMetadata ProjectData
        {
            get { return CurrentProject == null ? null : CurrentProject.ProjectData; }
            set 
            {
                if (CurrentProject != null)
                    CurrentProject.ProjectData = value;
                else
                    log.Warn("Couldn't write ProjectData, because CurrentProject is null");
            }
        }

        /// <summary>
        /// An unknown state (null from ProjectLoadedState) counts as not loaded.
        /// </summary>
        public bool IsProjectLoaded
        {
            get
            {
                return ProjectLoadedState ?? false;
            }
        }

        public bool IsProjectLoadedNonClosing
        {
            get 
            {
                IGUIProjectManager kernelMgr = KernelProjectManager;
                if (kernelMgr != null)
                    return kernelMgr.IsProjectLoadedNonClosing;
                else
                    return false;
            }
        }

        public bool IsProjectLoadedFinished
        {
            get 
            {
                IGUIProjectManager kernelMgr = KernelProjectManager;
                if (kernelMgr != null)
                    return kernelMgr.IsProjectLoadedFinished;
                else
                    return false;
            }
        }
        
        /// <summary>
        /// Three-valued: null when the kernel manager cannot be reached, otherwise the kernel's
        /// IsProjectLoaded.
        /// </summary>
        public bool? ProjectLoadedState
        {
            get
            {
                IGUIProjectManager kernelMgr = KernelProjectManager;
                if (kernelMgr != null)
                    return kernelMgr.IsProjectLoaded;
                else
                    return null;
            }
        }
        #endregion

        #region IManager Members

        void IManager.initialize()
        {
            this.initializeManager();
        }

        void IManager.shutdown()
        {
            this.shutdownManager();
        }

        /// <summary>
        /// ConnectionManager must come first because every property here goes through its session.
        /// </summary>
        ReadOnlyCollection<Type> IManager.ManagerDependencies
        {
            get 
            {
                List<Type> dependencies = new List<Type>();
                dependencies.Add(typeof(ConnectionManager));
                return dependencies.AsReadOnly();
            }
        }


        #endregion

        #region IGuiProjectManager Members

        /// <summary>
        /// Always false, so the GUI side never reports unsaved project changes.
        /// </summary>
        bool IGuiProjectManager.Dirty
        {
            get { return false; }
        }

        void IGuiProjectManager.connectionEstablished(LumosGUIIOContext context)
        {
            // Subscribes to messages from "/ProjectManager". connectionClosing deregisters with
            // the same arguments.
            ConnectionManager.getInstance().registerMessageListener(this,
                "CacheManager", "/ProjectManager");
        }

        void IGuiProjectManager.connectionClosing(LumosGUIIOContext context)
        {
            ConnectionManager.getInstance().deregisterMessageListener(this,
                "CacheManager", "/ProjectManager");
        }

        /// <summary>
        /// No local work on load, close or save; the cache is refreshed through onMessage and
        /// CurrentProject instead.
        /// </summary>
        void IGuiProjectManager.loadProject(LumosGUIIOContext context)
        {
        }

        void IGuiProjectManager.closeProject(LumosGUIIOContext context)
        {
        }

        void IGuiProjectManager.saveProject(LumosGUIIOContext context)
        {
        }

        /// <summary>
        /// Only a PropertyChangedMessage named "Project" has an effect: it clears the cached
        /// facade. All other messages are ignored.
        /// </summary>
        public void onMessage(IMessage message)
        {
            PropertyChangedMessage msg = message as PropertyChangedMessage;
            if (msg != null)
            {
                switch (msg.Name)
                {
                    case "Project":
                        CurrentProject = null;
                        break;
                }
            }
        }
        #endregion
    }
}
