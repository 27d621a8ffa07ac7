// Stand-in for the kernel server (Lumos.exe): the in-memory project (lookup "/Project"), the project manager
// (lookup "/ProjectManager") and the commands newProject, loadProject, saveProject and closeProject. Project
// files are ZIP files with one Project.xml (see ProjectFile). The data that the GUIs of this machine keep with the
// project (EResourceType.ProjectData: files in their profile's Project/Data folder) is kept in the project file:
// read from that folder on save, written back into it (emptied first) when a project is opened.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using LumosLIB.Kernel.Project;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Project;
using org.symefen.lumos.Kernel.Resource;

namespace Lumos.Kernel.StandIn
{
    public sealed class KernelProject : MarshalByRefObject, IGUIProject
    {
        public const string PROJECT_FQN = "/Project";
        public const string NEW_PROJECT_NAME = "New Project";

        private readonly KernelServer server;
        private ProjectMetadata projectData;
        private ProjectToDo[] toDos;
        private readonly Dictionary<Type, object> parts = new Dictionary<Type, object>();

        internal KernelProject(KernelServer server, string id, ProjectMetadata data, ProjectToDo[] toDos, int fileVersion)
        {
            this.server = server;
            ID = id;
            projectData = data ?? new ProjectMetadata { ProjectName = NEW_PROJECT_NAME };
            this.toDos = toDos ?? new ProjectToDo[0];
            ProjectFileVersion = fileVersion;
            State = EProjectState.Opened;
        }

        /// <summary>What an area of the stand-in keeps in this project (its devices, scene lists...), made on first use.</summary>
        internal T Part<T>(Func<T> create) where T : class
        {
            lock (parts)
            {
                object part;
                if (!parts.TryGetValue(typeof(T), out part))
                    parts[typeof(T)] = part = create();
                return (T)part;
            }
        }

        public string ID { get; private set; }
        public string FQN { get { return PROJECT_FQN; } }
        public EProjectState State { get; internal set; }
        public bool Dirty { get; internal set; }
        public int ProjectFileVersion { get; private set; }
        /// <summary>The GUIs' project data read from the project file (File elements), or null.</summary>
        internal XElement GuiData { get; set; }

        public event PropertyChangedEvent PropertyChanged;

        public ProjectMetadata ProjectData
        {
            get { return projectData; }
            set
            {
                projectData = value ?? new ProjectMetadata();
                Dirty = true;
                Changed("ProjectData", projectData);
            }
        }

        public ProjectToDo[] ToDos
        {
            get { return toDos; }
            set
            {
                toDos = value ?? new ProjectToDo[0];
                Dirty = true;
                Changed("ToDos", toDos);
            }
        }

        private void Changed(string property, object newValue)
        {
            server.Publish(new PropertyChangedMessage("CacheManager", FQN) { FQN = FQN, Name = property, NewValue = newValue });
            PropertyChangedEvent handler = PropertyChanged;
            if (handler == null)
                return;
            foreach (PropertyChangedEvent h in handler.GetInvocationList())
            {
                try
                {
                    h(this, new PropertyChangedEventArgs(property, newValue));
                }
                catch (Exception e)
                {
                    server.Log("A PropertyChanged handler of the project failed: {0}", e.Message);
                }
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public sealed class KernelProjectManager : MarshalByRefObject, IGUIProjectManager
    {
        public const string FQN = "/ProjectManager";

        private readonly KernelServer server;
        /// <summary>One project job (new, load, save, close) at a time; lookups don't wait for it.</summary>
        private readonly SemaphoreSlim projectIO = new SemaphoreSlim(1, 1);
        private volatile KernelProject current;
        private volatile bool loading;
        private volatile bool closing;

        private static readonly string GuiDataDir = Path.Combine(FileDatasourceConstants.LUMOS_PROFILE_PATH_GUI, FileDatasourceConstants.getRelativePath(EResourceType.ProjectData, null));

        internal KernelProjectManager(KernelServer server)
        {
            this.server = server;
            ProjectFile.AddSection("GuiProjectData", project => new XElement("GuiProjectData", Directory.Exists(GuiDataDir)
                ? Directory.GetFiles(GuiDataDir).Select(f => new XElement("File", new XAttribute("Name", Path.GetFileName(f)), Convert.ToBase64String(File.ReadAllBytes(f)))) : null),
                (project, e) => project.GuiData = e);
        }

        /// <summary>The loaded project, or null.</summary>
        public KernelProject CurrentProject
        {
            get { return current; }
        }

        public bool IsProjectLoaded { get { return current != null; } }
        public bool IsProjectLoadedFinished { get { return current != null && !loading; } }
        public bool IsProjectLoadedNonClosing { get { return current != null && !closing; } }

        public ProjectMetadata ProjectData
        {
            get { return current == null ? null : current.ProjectData; }
            set
            {
                KernelProject p = current;
                if (p == null)
                    throw new NotExistingException(null, "No project is loaded");
                p.ProjectData = value;
            }
        }

        /// <summary>Closes the loaded project (without asking) and creates an empty one.</summary>
        public void NewProject(string sessionName)
        {
            RunProjectJob(() =>
            {
                CloseCurrent();
                Open(new KernelProject(server, Guid.NewGuid().ToString(), null, null, ProjectFile.FILE_VERSION));
                server.Log("Session {0} created a new project", sessionName);
                return true;
            });
        }

        /// <summary>Loads the project file uploaded as the resource <paramref name="resourceName"/>.</summary>
        /// <exception cref="ProjectLoadException">if it is no project file</exception>
        public bool LoadProject(string sessionName, string resourceName)
        {
            return RunProjectJob(() =>
            {
                string file = server.ResourceManager.FindUploadedFile(resourceName);
                if (file == null)
                {
                    server.Log("Session {0}: project resource {1} not found", sessionName, resourceName);
                    return false;
                }
                Status("ProjectLoadStatus", "Reading project file");
                KernelProject project;
                try
                {
                    project = ProjectFile.Read(server, File.ReadAllBytes(file));
                }
                catch (Exception e) when (!(e is OutOfMemoryException))
                {
                    server.Log("Session {0}: {1} is no project file: {2}", sessionName, resourceName, e.Message);
                    throw new ProjectLoadException("The file is no project file",
                        new[] { new IOError(EErrorType.FILE_CORRUPT, Translatable.CreateTranslated(e.Message), "ProjectManager") });
                }
                server.ResourceManager.DeleteOwnTempFile(file);
                CloseCurrent();
                project.State = EProjectState.Saved;
                Open(project);
                server.Log("Session {0} loaded the project {1}", sessionName, project.ProjectData.ProjectName);
                return true;
            });
        }

        /// <summary>Lets the GUIs store their part, writes the project file and gives its resource name, or null without a project.</summary>
        public string SaveProject(string sessionName)
        {
            return RunProjectJob(() =>
            {
                KernelProject project = current;
                if (project == null)
                    return null;
                Status("ProjectSaveStatus", "Saving project");
                foreach (KernelSession s in server.ConnectedSessions)
                    Call(s, "saveProject", cm => cm.saveProject());
                string name = server.ResourceManager.saveResource(EResourceType.PROJECT,
                    new LumosResource(project.ID + ".zip", ProjectFile.Write(project)));
                project.Dirty = false;
                project.State = EProjectState.Saved;
                server.Publish(new PropertyChangedMessage("CacheManager", KernelProject.PROJECT_FQN) { FQN = KernelProject.PROJECT_FQN, Name = "State", NewValue = project.State });
                server.Log("Session {0} saved the project {1} to {2}", sessionName, project.ProjectData.ProjectName, name);
                return name;
            });
        }

        /// <summary>Closes the project; other sessions are asked first. False if one of them says no.</summary>
        public bool CloseProject(string sessionName)
        {
            return RunProjectJob(() =>
            {
                if (current == null)
                    return true;
                if (server.GetSessionsCount(false) > 1)
                {
                    foreach (KernelSession s in server.ConnectedSessions)
                    {
                        bool ok = true;
                        Call(s, "askCloseProject", cm => ok = cm.askCloseProject(sessionName));
                        if (!ok)
                        {
                            server.Log("Session {0} refused to close the project", s.Name);
                            return false;
                        }
                    }
                }
                CloseCurrent();
                server.Log("Session {0} closed the project", sessionName);
                return true;
            });
        }

        private T RunProjectJob<T>(Func<T> job)
        {
            projectIO.Wait();
            try
            {
                return job();
            }
            finally
            {
                projectIO.Release();
            }
        }

        private void Open(KernelProject project)
        {
            loading = true;
            foreach (KernelSession s in server.ConnectedSessions)
                Call(s, "beforeLoadProject", cm => cm.beforeLoadProject());
            if (Directory.Exists(GuiDataDir))
                Directory.Delete(GuiDataDir, true);
            Directory.CreateDirectory(GuiDataDir);
            foreach (XElement f in project.GuiData?.Elements("File") ?? Enumerable.Empty<XElement>())
                File.WriteAllBytes(Path.Combine(GuiDataDir, Path.GetFileName((string)f.Attribute("Name"))), Convert.FromBase64String(f.Value));
            current = project;
            loading = false;
            ProjectChanged();
            foreach (KernelSession s in server.ConnectedSessions)
                Call(s, "loadProject", cm => cm.loadProject());
        }

        private void CloseCurrent()
        {
            KernelProject old = current;
            if (old == null)
                return;
            closing = true;
            try
            {
                // The GUIs clear what they show of the project when told, so it no longer counts as loaded.
                current = null;
                foreach (KernelSession s in server.ConnectedSessions)
                    Call(s, "closeProject", cm => cm.closeProject());
                server.Publish(new PropertyObjectDisposedMessage("CacheManager", KernelProject.PROJECT_FQN) { FQN = KernelProject.PROJECT_FQN });
                ProjectChanged();
                System.Runtime.Remoting.RemotingServices.Disconnect(old);
            }
            finally
            {
                closing = false;
            }
        }

        private void ProjectChanged()
        {
            server.Publish(new PropertyChangedMessage("CacheManager", FQN) { FQN = FQN, Name = "Project", NewValue = current == null ? null : current.ID });
            CurrentChanged?.Invoke();
        }

        /// <summary>A project was opened or closed (for the areas that tell the GUIs about their part of it).</summary>
        internal event Action CurrentChanged;

        private void Status(string messageID, string text)
        {
            server.Publish(new GenericStringMessage("ProjectManager", messageID, messageID, text));
        }

        /// <summary>Calls a GUI back; its failure is logged and doesn't stop the project job.</summary>
        private void Call(KernelSession session, string what, Action<IGUIConnectionManager> call)
        {
            IGUIConnectionManager cm = session.ConnectionManager;
            if (cm == null)
                return;
            try
            {
                call(cm);
            }
            catch (Exception e)
            {
                server.Log("{0} of session {1} failed: {2}", what, session.Name, e.Message);
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
