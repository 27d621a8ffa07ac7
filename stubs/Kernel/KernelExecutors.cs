// Stand-in for the kernel server (Lumos.exe): the executor manager and the master manager. The project keeps its
// executors, executor pages and masters ("/ExecutorManager/Executors", "/ExecutorManager/ExecutorPages",
// "/Session/<name>/SelectedExecutorPage") and the commands that create, change and delete them; an executor plays
// its cue list through the cue list commands (goScenelist, stopScenelist...). The manual beat provider sends
// OnBeat at the interval the GUI sets. It drives no hardware and computes no output.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using LumosLIB.Kernel;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Executor;
using org.symefen.lumos.Kernel.Master;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.SceneList;

namespace Lumos.Kernel.StandIn
{
    public sealed partial class KernelCommands
    {
        /// <summary>
        /// Registers the lookups, project file sections and commands for executors, executor pages
        /// and masters. Executor and page commands go to a KernelExecutors kept per open project
        /// through project.Part, and throw NotAllowedException while no project is open. Master
        /// commands share one KernelMasters, created on first use under executorsLock and kept
        /// across projects. Most changes mark the current project dirty and publish a message,
        /// mostly to CacheManager under the object's FQN. Play actions only forward to the cue list
        /// command of the same meaning, with the executor's cue list ID in front, and do nothing
        /// for an executor without one. KernelExecutors.Read adds to what is already held and drops
        /// page entries whose executor ID isn't found.
        /// </summary>
        private const string BEAT_PROVIDER = "ManualBeatProvider";
        private readonly object executorsLock = new object();
        private Timer beatTimer;
        private KernelMasters masters;

        private KernelMasters Masters
        {
            get
            {
                lock (executorsLock)
                    return masters ?? (masters = new KernelMasters(server));
            }
        }

        partial void RegisterExecutors()
        {
            MessagesByProducer[KernelExecutors.MANAGER] = new[] { KernelExecutors.EXECUTOR_CHANGED, KernelExecutors.PAGE_CHANGED };
            MessagesByProducer[KernelMasters.MASTER_MANAGER] = new[] { KernelMasters.MASTER_CHANGED };
            MessagesByProducer[BEAT_PROVIDER] = new[] { "OnBeat" };
            ProjectFile.AddSection("Executors", p => ExecutorsOf(p).Write(), (p, e) => ExecutorsOf(p).Read(e));
            ProjectFile.AddSection("Masters", p => Masters.Write(), (p, e) => Masters.Read(e));

            AddLookup("/ExecutorManager/Executors", (s, p) => server.ProjectManager.CurrentProject == null ? null : Executors.All.ToArray());
            AddLookup("/ExecutorManager/ExecutorPages", (s, p) => server.ProjectManager.CurrentProject == null ? null : Executors.Pages.ToArray());
            AddLookupBelow(KernelExecutor.FQN_PREFIX, (s, id, p) => Executors.Get(id));
            AddLookupBelow(KernelExecutorPage.FQN_PREFIX, (s, id, p) => Executors.GetPage(id));
            AddSessionLookup("/SelectedExecutorPage", (asking, owner, p) =>
                server.ProjectManager.CurrentProject == null ? null : Executors.SelectedPage(owner.Name));

            AddCommand("createExecutor", false, Params(), (s, p) => Executors.CreateExecutor().ID);
            AddCommand("deleteExecutor", false, Params("executorID", typeof(string)), (s, p) => Executors.DeleteExecutor(Arg<string>(p, 0)));
            AddCommand("createExecutorPage", false, Params(), (s, p) => Executors.CreatePage().ID);
            AddCommand("createExecutorPageSet", false, Params("executorPageID", typeof(string)), (s, p) => Executors.CreatePageSet(Arg<string>(p, 0)));
            AddCommand("copyExecutorPage", false, Params("executorPageID", typeof(string)), (s, p) => Executors.CopyPage(Arg<string>(p, 0)).ID);
            AddCommand("deleteExecutorPage", false, Params("executorPageID", typeof(string)), (s, p) => Executors.DeletePage(Arg<string>(p, 0)));
            AddCommand("addExecutorToExecutorPage", false, Params("executorPageID", typeof(string), "executorIDs", typeof(string[])),
                (s, p) => Executors.AddToPage(Arg<string>(p, 0), Arg<string[]>(p, 1)));
            AddCommand("deleteExecutorFromExecutorPage", false, Params("executorPageID", typeof(string), "executorIDs", typeof(string[])),
                (s, p) => Executors.RemoveFromPage(Arg<string>(p, 0), Arg<string[]>(p, 1)));
            AddCommand("moveExecutorInExecutorPage", false, Params("executorPageID", typeof(string), "executorID", typeof(string), "index", typeof(int)),
                (s, p) => Executors.MoveInPage(Arg<string>(p, 0), Arg<string>(p, 1), Arg<int>(p, 2)));
            AddCommand("addSceneListExecutor", false, Params("executorID", typeof(string), "sceneListID", typeof(string)),
                (s, p) => Executors.SetSceneList(Arg<string>(p, 0), Arg<string>(p, 1)));
            // no answer: the explorer's cue-list node takes any answer but true as removed
            AddCommand("removeSceneListExecutor", true, Params("executorID", typeof(string), "sceneListID", typeof(string)), (s, p) =>
            {
                if (Executors.Get(Arg<string>(p, 0)).SceneListID == Arg<string>(p, 1))
                    Executors.SetSceneList(Arg<string>(p, 0), null);
                return null;
            });
            AddCommand("setSelectedExecutorPage", true, Params("sessionName", typeof(string), "executorPageID", typeof(string)),
                (s, p) => { Executors.SelectPage(Arg<string>(p, 0), Arg<string>(p, 1)); return null; });

            // The executor plays its cue list: each action is the cue list command of the same meaning.
            PlayCommand("goExecutor", "goScenelist");
            PlayCommand("stopExecutor", "stopScenelist");
            PlayCommand("goBackExecutor", "goBackScenelist");
            PlayCommand("pauseExecutor", "pauseScenelist");
            PlayCommand("pauseBackExecutor", "goBackScenelist");
            PlayCommand("goToExecutor", "goToScenelist", "index", typeof(int));
            PlayCommand("loadExecutor", "loadScenelist", "index", typeof(int));
            foreach (string button in new[] { "flash", "swop", "stomp", "button1", "button2", "button3", "button4" })
            {
                string name = button;
                AddCommand(name + "Executor", true, Params("executorID", typeof(string), "active", typeof(bool)),
                    (s, p) => { Executors.Get(Arg<string>(p, 0)).SetButton(name, Arg<bool>(p, 1)); return null; });
            }
            AddCommand("storeProgrammerExecutor", true,
                Params("sessionName", typeof(string), "executorID", typeof(string), "index", typeof(int), "predicate", typeof(LumosLIB.GUI.Windows.Programmer.ProgrammerFilterPredicate)),
                (s, p) => { StoreProgrammer(s, Arg<string>(p, 0), Arg<string>(p, 1), Arg<int>(p, 2), p.Length > 3 ? p[3] : null); return null; });

            AddCommand("getGrandMaster", false, Params(), (s, p) => Masters.GrandMaster);
            AddCommand("setGrandMaster", true, Params("value", typeof(double)), (s, p) => { Masters.SetGrandMaster(Arg<double>(p, 0)); return null; });
            AddCommand("executeSpecialMasterAction", true, Params("masterID", typeof(string), "action", typeof(string), "active", typeof(bool)),
                (s, p) => { Masters.MasterAction("Special/" + Arg<string>(p, 0), Arg<string>(p, 1), Arg<bool>(p, 2)); return null; });
            AddCommand("getGroupMasterValue", false, Params("groupID", typeof(string)), (s, p) => Masters.GroupMaster(Arg<string>(p, 0)));
            AddCommand("setGroupMasterValue", true, Params("groupID", typeof(string), "value", typeof(double)),
                (s, p) => { Masters.SetGroupMaster(Arg<string>(p, 0), Arg<double>(p, 1)); return null; });
            AddCommand("executeGroupMasterAction", true, Params("groupID", typeof(string), "action", typeof(string), "active", typeof(bool)),
                (s, p) => { Masters.MasterAction("Group/" + Arg<string>(p, 0), Arg<string>(p, 1), Arg<bool>(p, 2)); return null; });
            AddCommand("getSpeedMasterIDCollection", false, Params(), (s, p) => Masters.SpeedMasters.Cast<ISpeedMaster>().ToArray());
            AddCommand("getSpeedMaster", false, Params("masterID", typeof(string)), (s, p) => Masters.SpeedMaster(Arg<string>(p, 0)));
            AddCommand("setSpeedMasterValue", true, Params("masterID", typeof(string), "value", typeof(double)),
                (s, p) => { Masters.SpeedMaster(Arg<string>(p, 0)).SetFader(Arg<double>(p, 1)); return null; });
            AddCommand("executeSpeedMasterAction", true, Params("masterID", typeof(string), "action", typeof(string), "active", typeof(bool)),
                (s, p) => { Masters.SpeedMaster(Arg<string>(p, 0)).Action(Arg<string>(p, 1), Arg<bool>(p, 2)); return null; });
            AddCommand("getParameterMasterIDCollection", false, Params(), (s, p) => Masters.ParameterMasters.Cast<IParameterMaster>().ToArray());
            AddCommand("getParameterMaster", false, Params("masterID", typeof(string)), (s, p) => Masters.ParameterMaster(Arg<string>(p, 0)));
            AddCommand("setParameterMasterValue", true, Params("masterID", typeof(string), "value", typeof(double)),
                (s, p) => { Masters.ParameterMaster(Arg<string>(p, 0)).SetFader(Arg<double>(p, 1)); return null; });
            AddCommand("executeParameterMasterAction", true, Params("masterID", typeof(string), "action", typeof(string), "active", typeof(bool)),
                (s, p) => { Masters.ParameterMaster(Arg<string>(p, 0)).Action(Arg<string>(p, 1), Arg<bool>(p, 2)); return null; });

            AddCommand("setBeatInterval", true, Params("interval", typeof(int)), (s, p) => { SetBeatInterval(Arg<int>(p, 0)); return null; });
        }

        private KernelExecutors ExecutorsOf(KernelProject project)
        {
            return project.Part(() => new KernelExecutors(server, SceneCountOf));
        }

        /// <summary>What the open project keeps of executors and masters.</summary>
        private KernelExecutors Executors
        {
            get
            {
                KernelProject project = server.ProjectManager.CurrentProject;
                if (project == null)
                    throw new NotAllowedException("No project is open");
                return ExecutorsOf(project);
            }
        }

        private void PlayCommand(string name, string sceneListCommand, params object[] moreParameters)
        {
            AddCommand(name, true, Params(new object[] { "executorID", typeof(string) }.Concat(moreParameters).ToArray()), (s, p) =>
            {
                string sceneListID = Executors.Get(Arg<string>(p, 0)).SceneListID;
                if (!string.IsNullOrEmpty(sceneListID))
                    GetCommand(s, KERNEL_PROVIDER, sceneListCommand).execute(new object[] { sceneListID }.Concat(p.Skip(1)).ToArray());
                return null;
            });
        }

        /// <summary>Stores the programmer into the executor's cue list at the index; an executor without one gets a new cue list.</summary>
        private void StoreProgrammer(KernelSession session, string programmerSession, string executorID, int index, object predicate)
        {
            KernelExecutor executor = Executors.Get(executorID);
            if (string.IsNullOrEmpty(executor.SceneListID))
                Executors.SetSceneList(executorID, GetCommand(session, KERNEL_PROVIDER, "createScenelist").execute() as string);
            GetCommand(session, KERNEL_PROVIDER, "insertProgrammerSceneAt").execute(programmerSession, executor.SceneListID, index, predicate);
            executor.Changed("SceneCount", executor.SceneCount);
        }

        /// <summary>The number of cues of the cue list with this ID, as the cue list manager answers; 0 if there is none.</summary>
        private int SceneCountOf(string sceneListID)
        {
            if (string.IsNullOrEmpty(sceneListID))
                return 0;
            try
            {
                var lists = Lookup(server.Sessions.FirstOrDefault(), "/SceneListManager/SceneLists", new object[0]) as IEnumerable;
                IGUISceneList list = lists == null ? null : lists.OfType<IGUISceneList>().FirstOrDefault(l => l.ID == sceneListID);
                return list == null || list.GUIScenes == null ? 0 : list.GUIScenes.Count;
            }
            catch (Exception e)
            {
                server.Log("The cue list {0} of an executor can't be read: {1}", sceneListID, e.Message);
                return 0;
            }
        }

        /// <summary>Sends OnBeat every <paramref name="interval"/> ms; -1 (or 0) stops it.</summary>
        private void SetBeatInterval(int interval)
        {
            lock (executorsLock)
            {
                if (beatTimer != null)
                    beatTimer.Dispose();
                beatTimer = interval <= 0 ? null : new Timer(_ => server.Publish(new GenericMessage(BEAT_PROVIDER, "OnBeat", interval)), null, interval, interval);
            }
        }
    }

    /// <summary>The executors, executor pages and masters of a project, and each session's selected page.</summary>
    internal sealed class KernelExecutors
    {
        internal const string MANAGER = "ExecutorManager";
        internal const string EXECUTOR_CHANGED = "ExecutorChanged";
        internal const string PAGE_CHANGED = "ExecutorPageChanged";

        internal readonly KernelServer Server;
        internal readonly Func<string, int> SceneCountOf;
        private readonly List<KernelExecutor> executors = new List<KernelExecutor>();
        private readonly List<KernelExecutorPage> pages = new List<KernelExecutorPage>();
        private readonly Dictionary<string, string> selectedPages = new Dictionary<string, string>();

        internal KernelExecutors(KernelServer server, Func<string, int> sceneCountOf)
        {
            Server = server;
            SceneCountOf = sceneCountOf;
        }

        internal IEnumerable<IGUIExecutor> All
        {
            get { lock (this) return executors.ToList(); }
        }

        internal IEnumerable<IGUIExecutorPage> Pages
        {
            get { lock (this) return pages.ToList(); }
        }

        internal KernelExecutor Get(string id)
        {
            lock (this)
            {
                KernelExecutor e = executors.FirstOrDefault(c => c.ID == id);
                if (e == null)
                    throw new NotExistingException(id, "There is no executor " + id);
                return e;
            }
        }

        internal KernelExecutorPage GetPage(string id)
        {
            lock (this)
            {
                KernelExecutorPage page = pages.FirstOrDefault(c => c.ID == id);
                if (page == null)
                    throw new NotExistingException(id, "There is no executor page " + id);
                return page;
            }
        }

        internal void Publish(IMessage message)
        {
            Server.Publish(message);
        }

        internal void Dirty()
        {
            KernelProject project = Server.ProjectManager.CurrentProject;
            if (project != null)
                project.Dirty = true;
        }

        private void Announce(string messageID, string id, AbstractChangedMessage.EChangeType type)
        {
            Dirty();
            Publish(new ExecutorChangedMessage(MANAGER, messageID) { ID = id, Type = type });
        }

        private static uint NextNumber(IEnumerable<uint> used)
        {
            var taken = new HashSet<uint>(used);
            uint n = 1;
            while (taken.Contains(n))
                n++;
            return n;
        }

        #region Executors

        internal KernelExecutor CreateExecutor()
        {
            KernelExecutor e;
            lock (this)
            {
                uint number = NextNumber(executors.Select(c => c.ExecutorNumber));
                e = new KernelExecutor(this, Guid.NewGuid().ToString(), number, null);
                KernelDefaultConfigurations.Of(Server, Server.ProjectManager.CurrentProject).Give("Executor", e, number);
                executors.Add(e);
            }
            Announce(EXECUTOR_CHANGED, e.ID, AbstractChangedMessage.EChangeType.CREATED);
            return e;
        }

        /// <summary>Deletes the executor and takes it off every page.</summary>
        internal bool DeleteExecutor(string id)
        {
            KernelExecutor e = Get(id);
            foreach (KernelExecutorPage page in Pages.Cast<KernelExecutorPage>().Where(p => p.Contains(id)))
                RemoveFromPage(page.ID, new[] { id });
            lock (this)
                executors.Remove(e);
            Announce(EXECUTOR_CHANGED, id, AbstractChangedMessage.EChangeType.DELETED);
            Publish(new PropertyObjectDisposedMessage("CacheManager", e.FQN) { FQN = e.FQN });
            return true;
        }

        /// <summary>Sets (or with null takes away) the cue list the executor plays.</summary>
        internal bool SetSceneList(string executorID, string sceneListID)
        {
            KernelExecutor e = Get(executorID);
            e.SceneListID = string.IsNullOrEmpty(sceneListID) ? null : sceneListID;
            Dirty();
            e.Changed("SceneListID", e.SceneListID);
            e.Changed("SceneCount", e.SceneCount);
            return true;
        }

        #endregion

        #region Pages

        internal KernelExecutorPage CreatePage()
        {
            KernelExecutorPage page;
            lock (this)
            {
                uint number = NextNumber(pages.Select(c => c.PageNumber));
                page = new KernelExecutorPage(this, Guid.NewGuid().ToString(), number, null);
                KernelDefaultConfigurations.Of(Server, Server.ProjectManager.CurrentProject).Give("ExecutorPage", page, number);
                pages.Add(page);
            }
            Announce(PAGE_CHANGED, page.ID, AbstractChangedMessage.EChangeType.ADDED);
            return page;
        }

        /// <summary>Fills the page with new executors, one per column; gives their IDs.</summary>
        internal string[] CreatePageSet(string pageID)
        {
            KernelExecutorPage page = GetPage(pageID);
            string[] ids = Enumerable.Range(0, page.ColumnCount).Select(i => CreateExecutor().ID).ToArray();
            AddToPage(pageID, ids);
            return ids;
        }

        /// <summary>A new page with the same executors and columns.</summary>
        internal KernelExecutorPage CopyPage(string pageID)
        {
            KernelExecutorPage source = GetPage(pageID);
            KernelExecutorPage copy;
            lock (this)
            {
                copy = new KernelExecutorPage(this, Guid.NewGuid().ToString(), NextNumber(pages.Select(c => c.PageNumber)), source.Name);
                copy.StoredColumnCount = source.ColumnCount;
                copy.ExecutorList.AddRange(source.ExecutorList);
                pages.Add(copy);
            }
            Announce(PAGE_CHANGED, copy.ID, AbstractChangedMessage.EChangeType.ADDED);
            return copy;
        }

        internal bool DeletePage(string pageID)
        {
            KernelExecutorPage page = GetPage(pageID);
            lock (this)
            {
                pages.Remove(page);
                foreach (string session in selectedPages.Where(c => c.Value == pageID).Select(c => c.Key).ToList())
                    selectedPages.Remove(session);
            }
            Announce(PAGE_CHANGED, pageID, AbstractChangedMessage.EChangeType.REMOVED);
            Publish(new PropertyObjectDisposedMessage("CacheManager", page.FQN) { FQN = page.FQN });
            return true;
        }

        /// <summary>Adds the executors that are not on the page yet at its end.</summary>
        internal bool AddToPage(string pageID, string[] executorIDs)
        {
            KernelExecutorPage page = GetPage(pageID);
            KernelExecutor[] added = (executorIDs ?? new string[0]).Distinct().Where(id => !page.Contains(id)).Select(Get).ToArray();
            if (added.Length == 0)
                return false;
            int[] indexes;
            lock (this)
            {
                int start = page.ExecutorList.Count;
                page.ExecutorList.AddRange(added);
                indexes = added.Select((e, i) => start + i).ToArray();
            }
            page.ListChanged(EListChangeType.ADD, added.Select(e => e.ID).ToArray(), indexes, null);
            return true;
        }

        internal bool RemoveFromPage(string pageID, string[] executorIDs)
        {
            KernelExecutorPage page = GetPage(pageID);
            string[] removed;
            int[] indexes;
            lock (this)
            {
                var found = page.ExecutorList.Select((e, i) => new { e.ID, i }).Where(c => executorIDs != null && executorIDs.Contains(c.ID)).ToList();
                removed = found.Select(c => c.ID).ToArray();
                indexes = found.Select(c => c.i).ToArray();
                page.ExecutorList.RemoveAll(e => removed.Contains(e.ID));
            }
            if (removed.Length == 0)
                return false;
            page.ListChanged(EListChangeType.REMOVE, removed, indexes, null);
            return true;
        }

        internal bool MoveInPage(string pageID, string executorID, int index)
        {
            KernelExecutorPage page = GetPage(pageID);
            int from;
            lock (this)
            {
                from = page.ExecutorList.FindIndex(e => e.ID == executorID);
                if (from < 0)
                    throw new NotExistingException(executorID, "The executor " + executorID + " is not on the page " + page.Name);
                index = Math.Max(0, Math.Min(page.ExecutorList.Count - 1, index));
                if (from == index)
                    return false;
                KernelExecutor e = page.ExecutorList[from];
                page.ExecutorList.RemoveAt(from);
                page.ExecutorList.Insert(index, e);
            }
            page.ListChanged(EListChangeType.MOVE, new[] { executorID }, new[] { index }, new int?[] { from });
            return true;
        }

        internal IGUIExecutorPage SelectedPage(string sessionName)
        {
            lock (this)
            {
                string id;
                return selectedPages.TryGetValue(sessionName, out id) ? pages.FirstOrDefault(p => p.ID == id) : null;
            }
        }

        internal void SelectPage(string sessionName, string pageID)
        {
            if (pageID != null)
                GetPage(pageID);
            lock (this)
            {
                string old;
                if (selectedPages.TryGetValue(sessionName, out old) && old == pageID)
                    return;
                if (pageID == null)
                    selectedPages.Remove(sessionName);
                else
                    selectedPages[sessionName] = pageID;
            }
            Publish(new GenericMessage("Session/" + sessionName, "SelectedExecutorPageChanged", pageID));
        }

        #endregion

        #region File

        internal static string Text(double d)
        {
            return d.ToString("R", CultureInfo.InvariantCulture);
        }

        internal XElement Write()
        {
            lock (this)
                return new XElement("Executors",
                    executors.Select(e => new XElement("Executor", new XAttribute("ID", e.ID), new XAttribute("Number", e.ExecutorNumber),
                        new XAttribute("Name", e.Name ?? string.Empty), new XAttribute("Fader", Text(e.FaderValue)),
                        e.SceneListID == null ? null : new XAttribute("SceneListID", e.SceneListID))),
                    pages.Select(p => new XElement("ExecutorPage", new XAttribute("ID", p.ID), new XAttribute("Number", p.PageNumber),
                        new XAttribute("Name", p.Name ?? string.Empty), new XAttribute("Columns", p.ColumnCount),
                        p.ExecutorList.Select(e => new XElement("Executor", new XAttribute("ID", e.ID))))));
        }

        internal void Read(XElement element)
        {
            lock (this)
            {
                foreach (XElement e in element.Elements("Executor"))
                    executors.Add(new KernelExecutor(this, (string)e.Attribute("ID"), (uint)e.Attribute("Number"), (string)e.Attribute("Name"))
                    {
                        StoredFaderValue = (double)e.Attribute("Fader"),
                        SceneListID = (string)e.Attribute("SceneListID")
                    });
                foreach (XElement p in element.Elements("ExecutorPage"))
                {
                    var page = new KernelExecutorPage(this, (string)p.Attribute("ID"), (uint)p.Attribute("Number"), (string)p.Attribute("Name"))
                    {
                        StoredColumnCount = (int)p.Attribute("Columns")
                    };
                    page.ExecutorList.AddRange(p.Elements("Executor").Select(e => executors.FirstOrDefault(c => c.ID == (string)e.Attribute("ID"))).Where(c => c != null));
                    pages.Add(page);
                }
            }
        }

        #endregion
    }

    /// <summary>
    /// The kernel's masters: the grand master, a group master per group, SPEED_MASTER_COUNT speed masters and
    /// PARAMETER_MASTER_COUNT parameter masters, and which of their buttons are held. They belong to the kernel, not
    /// to a project, so the Master window has them before a project is open; their values are saved in the project
    /// file and come back when it is loaded.
    /// </summary>
    internal sealed class KernelMasters
    {
        internal const string MASTER_MANAGER = "MasterManager";
        internal const string MASTER_CHANGED = "MasterChanged";
        internal const int SPEED_MASTER_COUNT = 4;
        internal const int PARAMETER_MASTER_COUNT = 4;

        private readonly KernelServer server;
        private readonly Dictionary<string, double> groupMasters = new Dictionary<string, double>();
        private readonly HashSet<string> activeMasterButtons = new HashSet<string>();
        private double grandMaster = 1;

        internal KernelMasters(KernelServer server)
        {
            this.server = server;
            SpeedMasters = Enumerable.Range(1, SPEED_MASTER_COUNT).Select(i => new KernelSpeedMaster(this, "SpeedMaster" + i, "Speed Master " + i, (uint)i)).ToList();
            ParameterMasters = Enumerable.Range(1, PARAMETER_MASTER_COUNT).Select(i => new KernelParameterMaster(this, "ParameterMaster" + i, "Parameter Master " + i, (uint)i)).ToList();
        }

        internal List<KernelSpeedMaster> SpeedMasters { get; private set; }
        internal List<KernelParameterMaster> ParameterMasters { get; private set; }

        internal double GrandMaster
        {
            get { lock (this) return grandMaster; }
        }

        internal void SetGrandMaster(double value)
        {
            lock (this)
                grandMaster = Clamp(value);
            MasterChanged(MasterChangedMessage.EMasterChangeType.GrandMaster, "GRANDMASTER");
        }

        internal double GroupMaster(string groupID)
        {
            lock (this)
            {
                double value;
                return groupMasters.TryGetValue(groupID ?? string.Empty, out value) ? value : 1;
            }
        }

        internal void SetGroupMaster(string groupID, double value)
        {
            lock (this)
                groupMasters[groupID ?? string.Empty] = Clamp(value);
            MasterChanged(MasterChangedMessage.EMasterChangeType.GroupMaster, groupID);
        }

        /// <summary>Keeps which buttons (Flash, Stomp, Full, Black) of the special and group masters are held.</summary>
        internal void MasterAction(string master, string action, bool active)
        {
            lock (this)
            {
                if (active)
                    activeMasterButtons.Add(master + "/" + action);
                else
                    activeMasterButtons.Remove(master + "/" + action);
            }
        }

        internal KernelSpeedMaster SpeedMaster(string id)
        {
            KernelSpeedMaster m = SpeedMasters.FirstOrDefault(c => c.ID == id);
            if (m == null)
                throw new NotExistingException(id, "There is no speed master " + id);
            return m;
        }

        internal KernelParameterMaster ParameterMaster(string id)
        {
            KernelParameterMaster m = ParameterMasters.FirstOrDefault(c => c.ID == id);
            if (m == null)
                throw new NotExistingException(id, "There is no parameter master " + id);
            return m;
        }

        internal void MasterChanged(MasterChangedMessage.EMasterChangeType type, string id)
        {
            KernelProject project = server.ProjectManager.CurrentProject;
            if (project != null)
                project.Dirty = true;
            server.Publish(new MasterChangedMessage(MASTER_MANAGER, MASTER_CHANGED) { Type = MasterChangedMessage.EChangeType.MODIFY, MasterType = type, MasterID = id });
        }

        internal static double Clamp(double value)
        {
            return double.IsNaN(value) ? 0 : Math.Max(0, Math.Min(1, value));
        }


        internal XElement Write()
        {
            lock (this)
                return new XElement("Masters",
                    new XElement("GrandMaster", new XAttribute("Value", KernelExecutors.Text(grandMaster))),
                    groupMasters.Select(g => new XElement("GroupMaster", new XAttribute("ID", g.Key), new XAttribute("Value", KernelExecutors.Text(g.Value)))),
                    SpeedMasters.Select(m => new XElement("SpeedMaster", new XAttribute("ID", m.ID), new XAttribute("BPM", KernelExecutors.Text(m.BPM)))),
                    ParameterMasters.Select(m => new XElement("ParameterMaster", new XAttribute("ID", m.ID), new XAttribute("Value", KernelExecutors.Text(m.Value)))));
        }

        internal void Read(XElement element)
        {
            lock (this)
            {
                XElement grand = element.Element("GrandMaster");
                if (grand != null)
                    grandMaster = (double)grand.Attribute("Value");
                foreach (XElement g in element.Elements("GroupMaster"))
                    groupMasters[(string)g.Attribute("ID")] = (double)g.Attribute("Value");
                foreach (XElement m in element.Elements("SpeedMaster"))
                {
                    KernelSpeedMaster speed = SpeedMasters.FirstOrDefault(c => c.ID == (string)m.Attribute("ID"));
                    if (speed != null)
                        speed.BPM = (double)m.Attribute("BPM");
                }
                foreach (XElement m in element.Elements("ParameterMaster"))
                {
                    KernelParameterMaster parameter = ParameterMasters.FirstOrDefault(c => c.ID == (string)m.Attribute("ID"));
                    if (parameter != null)
                        parameter.Value = (double)m.Attribute("Value");
                }
            }
            MasterChanged(MasterChangedMessage.EMasterChangeType.GrandMaster, "GRANDMASTER");
            foreach (KernelSpeedMaster m in SpeedMasters)
                MasterChanged(MasterChangedMessage.EMasterChangeType.SpeedMaster, m.ID);
            foreach (KernelParameterMaster m in ParameterMasters)
                MasterChanged(MasterChangedMessage.EMasterChangeType.ParameterMaster, m.ID);
        }
    }

    /// <summary>An executor: the cue list it plays, its fader and which of its buttons are held.</summary>
    public sealed class KernelExecutor : MarshalByRefObject, IGUIExecutor
    {
        internal const string FQN_PREFIX = "/ExecutorManager/Executor/";
        private static readonly ExecutorParameter NAME = new ExecutorParameter(ParameterBase.PARA_NAME, typeof(string));

        private readonly KernelExecutors owner;
        private readonly HashSet<string> activeButtons = new HashSet<string>();
        private string name;
        private double faderValue;

        internal KernelExecutor(KernelExecutors owner, string id, uint number, string name)
        {
            this.owner = owner;
            ID = id;
            ExecutorNumber = number;
            this.name = name;
        }

        public string ID { get; private set; }
        public string FQN { get { return FQN_PREFIX + ID; } }
        public event PropertyChangedEvent PropertyChanged;

        public string Name
        {
            get { return name; }
            set
            {
                if (string.IsNullOrEmpty(value) || value == name)
                    return;
                name = value;
                owner.Dirty();
                Changed("Name", value);
            }
        }

        public uint ExecutorNumber { get; private set; }
        public string SceneListID { get; internal set; }

        public int SceneCount
        {
            get { return owner.SceneCountOf(SceneListID); }
        }

        public double FaderValue
        {
            get { return faderValue; }
            set
            {
                faderValue = KernelMasters.Clamp(value);
                owner.Dirty();
                Changed("FaderValue", faderValue);
                Changed("ActualValue", ActualValue);
            }
        }

        internal double StoredFaderValue
        {
            set { faderValue = KernelMasters.Clamp(value); }
        }

        /// <summary>The fader value, or full while Flash is held.</summary>
        public double ActualValue
        {
            get { return FlashActive ? FlashUpperBound : faderValue; }
            set { FaderValue = value; }
        }

        internal void SetButton(string button, bool active)
        {
            lock (activeButtons)
            {
                if (active ? !activeButtons.Add(button) : !activeButtons.Remove(button))
                    return;
            }
            string property = char.ToUpperInvariant(button[0]) + button.Substring(1) + "Active";
            Changed(property, active);
            if (button == "flash")
                Changed("ActualValue", ActualValue);
        }

        private bool Held(string button)
        {
            lock (activeButtons)
                return activeButtons.Contains(button);
        }

        public bool FlashActive { get { return Held("flash"); } }
        public bool SwopActive { get { return Held("swop"); } }
        public bool StompActive { get { return Held("stomp"); } }
        public bool Button1Active { get { return Held("button1"); } }
        public bool Button2Active { get { return Held("button2"); } }
        public bool Button3Active { get { return Held("button3"); } }
        public bool Button4Active { get { return Held("button4"); } }
        // No keys are bound to the buttons, and they act while held.
        public string Button1Key { get { return string.Empty; } }
        public string Button2Key { get { return string.Empty; } }
        public string Button3Key { get { return string.Empty; } }
        public string Button4Key { get { return string.Empty; } }
        public bool Button1IsToggle { get { return false; } }
        public bool Button2IsToggle { get { return false; } }
        public bool Button3IsToggle { get { return false; } }
        public bool Button4IsToggle { get { return false; } }
        public EExecutorType ExecutorType { get { return default(EExecutorType); } }
        public EExecutorFaderMode FaderMode { get { return default(EExecutorFaderMode); } }
        public EExecutorFaderType FaderType { get { return default(EExecutorFaderType); } }
        public bool SwopProtect { get { return false; } }
        public double FaderUpperBound { get { return 1; } }
        public int FaderFadeUp { get { return 0; } }
        public int FaderFadeDown { get { return 0; } }
        public EExecutorFlashMode FlashMode { get { return default(EExecutorFlashMode); } }
        public double FlashUpperBound { get { return 1; } }
        public int FlashFadeUp { get { return 0; } }
        public int FlashFadeDown { get { return 0; } }
        public EExecutorIntensityPriority IntensityPriority { get { return default(EExecutorIntensityPriority); } }
        public EExecutorOptions Options { get { return EExecutorOptions.NONE; } }

        public List<ExecutorParameter> Parameters
        {
            get { return new List<ExecutorParameter> { NAME }; }
        }

        public object getParameter(ExecutorParameter parameter)
        {
            if (parameter != null && parameter.Name == NAME.Name)
                return Name;
            throw new NotExistingException(parameter == null ? null : parameter.Name, "An executor has no parameter " + (parameter == null ? null : parameter.Name));
        }

        public bool setParameter(ExecutorParameter parameter, object value)
        {
            if (!testParameter(parameter, value))
                return false;
            Name = (string)value;
            return true;
        }

        public bool testParameter(ExecutorParameter parameter, object value)
        {
            return parameter != null && parameter.Name == NAME.Name && !string.IsNullOrEmpty(value as string);
        }

        internal void Changed(string property, object value)
        {
            owner.Publish(new PropertyChangedMessage("CacheManager", FQN) { FQN = FQN, Name = property, NewValue = value });
            PropertyChangedEvent handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(property, value));
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>An executor page: a numbered, named set of executors shown in so many columns.</summary>
    public sealed class KernelExecutorPage : MarshalByRefObject, IGUIExecutorPage
    {
        internal const string FQN_PREFIX = "/ExecutorManager/ExecutorPage/";
        internal const int DEFAULT_COLUMN_COUNT = 10;
        private static readonly ExecutorPageParameter NAME = new ExecutorPageParameter(ParameterBase.PARA_NAME, typeof(string));
        private static readonly ExecutorPageParameter COLUMNS = new ExecutorPageParameter(ExecutorPageParameter.COL_COUNT, typeof(int));

        private readonly KernelExecutors owner;
        private string name;
        private int columnCount = DEFAULT_COLUMN_COUNT;

        internal KernelExecutorPage(KernelExecutors owner, string id, uint number, string name)
        {
            this.owner = owner;
            ID = id;
            PageNumber = number;
            this.name = name;
            ExecutorList = new List<KernelExecutor>();
        }

        public string ID { get; private set; }
        public string FQN { get { return FQN_PREFIX + ID; } }
        public event PropertyChangedEvent PropertyChanged;
        public uint PageNumber { get; private set; }
        internal List<KernelExecutor> ExecutorList { get; private set; }

        public string Name
        {
            get { return name; }
            set
            {
                if (string.IsNullOrEmpty(value) || value == name)
                    return;
                name = value;
                Changed(new PropertyChangedMessage("CacheManager", FQN) { Name = "Name", NewValue = value });
            }
        }

        /// <summary>At least one column.</summary>
        public int ColumnCount
        {
            get { return columnCount; }
            set
            {
                if (value < 1 || value == columnCount)
                    return;
                columnCount = value;
                Changed(new ParameterChangedMessage("CacheManager", FQN) { Name = "ColCount", ParameterName = "ColCount", NewValue = value });
            }
        }

        internal int StoredColumnCount
        {
            set { columnCount = Math.Max(1, value); }
        }

        public ReadOnlyCollection<IGUIExecutor> GUIExecutors
        {
            get
            {
                lock (owner)
                    return ExecutorList.Cast<IGUIExecutor>().ToList().AsReadOnly();
            }
        }

        internal bool Contains(string executorID)
        {
            lock (owner)
                return ExecutorList.Any(e => e.ID == executorID);
        }

        public List<ExecutorPageParameter> Parameters
        {
            get { return new List<ExecutorPageParameter> { NAME, COLUMNS }; }
        }

        public object getParameter(ExecutorPageParameter parameter)
        {
            if (parameter != null && parameter.Name == NAME.Name)
                return Name;
            if (parameter != null && parameter.Name == COLUMNS.Name)
                return ColumnCount;
            throw new NotExistingException(parameter == null ? null : parameter.Name, "An executor page has no parameter " + (parameter == null ? null : parameter.Name));
        }

        public bool setParameter(ExecutorPageParameter parameter, object value)
        {
            if (!testParameter(parameter, value))
                return false;
            if (parameter.Name == NAME.Name)
                Name = (string)value;
            else
                ColumnCount = Convert.ToInt32(value, CultureInfo.InvariantCulture);
            return true;
        }

        public bool testParameter(ExecutorPageParameter parameter, object value)
        {
            if (parameter != null && parameter.Name == NAME.Name)
                return !string.IsNullOrEmpty(value as string);
            int columns;
            return parameter != null && parameter.Name == COLUMNS.Name && value is IConvertible
                && int.TryParse(Convert.ToString(value, CultureInfo.InvariantCulture), NumberStyles.Integer, CultureInfo.InvariantCulture, out columns) && columns > 0;
        }

        internal void ListChanged(EListChangeType type, string[] ids, int[] indexes, int?[] sourceIndexes)
        {
            Changed(new CollectionPropertyChangedMessage("CacheManager", FQN)
            {
                Name = "Executors",
                Type = type,
                CollectionIDs = ids,
                CollectionIndexes = indexes,
                CollectionSourceIndexes = sourceIndexes ?? new int?[ids.Length]
            });
        }

        private void Changed(PropertyChangedMessage message)
        {
            message.FQN = FQN;
            KernelProject project = owner.Server.ProjectManager.CurrentProject;
            if (project != null)
                project.Dirty = true;
            owner.Publish(message);
            PropertyChangedEvent handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(message.Name, message.NewValue));
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>A speed master: its fader sets the speed between 0 and MAX_BPM; Double, Half and Learn (taps) set it too.</summary>
    public sealed class KernelSpeedMaster : MarshalByRefObject, ISpeedMaster
    {
        internal const double MAX_BPM = 600;
        internal const double DEFAULT_BPM = 120;
        /// <summary>Learn taps further apart than this start a new measurement.</summary>
        private const long LEARN_TIMEOUT_MS = 5000;

        private readonly KernelMasters owner;
        private readonly System.Diagnostics.Stopwatch learn = new System.Diagnostics.Stopwatch();

        internal KernelSpeedMaster(KernelMasters owner, string id, string name, uint number)
        {
            this.owner = owner;
            ID = id;
            Name = name;
            Number = number;
            BPM = DEFAULT_BPM;
        }

        public string ID { get; private set; }
        public string Name { get; private set; }
        public uint Number { get; private set; }
        internal double BPM { get; set; }

        public double FaderValue
        {
            get { return BPM / MAX_BPM; }
            set { SetFader(value); }
        }

        /// <summary>The speed in Hz.</summary>
        public double MasterSpeed
        {
            get { return TimeTools.HertzFromBPM(BPM); }
        }

        internal void SetFader(double value)
        {
            SetBPM(KernelMasters.Clamp(value) * MAX_BPM);
        }

        private void SetBPM(double bpm)
        {
            BPM = Math.Max(0, Math.Min(MAX_BPM, bpm));
            owner.MasterChanged(MasterChangedMessage.EMasterChangeType.SpeedMaster, ID);
        }

        /// <summary>Double, Half and Learn act when pressed; Sync only restarts the beat, which the GUI doesn't show.</summary>
        internal void Action(string action, bool active)
        {
            if (!active)
                return;
            switch (action)
            {
                case "Double":
                    SetBPM(BPM * 2);
                    break;
                case "Half":
                    SetBPM(BPM / 2);
                    break;
                case "Learn":
                    lock (learn)
                    {
                        long ms = learn.ElapsedMilliseconds;
                        bool measured = learn.IsRunning && ms > 0 && ms < LEARN_TIMEOUT_MS;
                        learn.Restart();
                        if (measured)
                            SetBPM(60000.0 / ms);
                    }
                    break;
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>A parameter master: a factor between 0 and 2 (the fader's middle is 1); Double and Half set it too.</summary>
    public sealed class KernelParameterMaster : MarshalByRefObject, IParameterMaster
    {
        internal const double MAX_VALUE = 2;

        private readonly KernelMasters owner;

        internal KernelParameterMaster(KernelMasters owner, string id, string name, uint number)
        {
            this.owner = owner;
            ID = id;
            Name = name;
            Number = number;
            Value = 1;
        }

        public string ID { get; private set; }
        public string Name { get; private set; }
        public uint Number { get; private set; }
        public double Value { get; internal set; }

        public double FaderValue
        {
            get { return Value / MAX_VALUE; }
            set { SetFader(value); }
        }

        internal void SetFader(double value)
        {
            SetValue(KernelMasters.Clamp(value) * MAX_VALUE);
        }

        private void SetValue(double value)
        {
            Value = Math.Max(0, Math.Min(MAX_VALUE, value));
            owner.MasterChanged(MasterChangedMessage.EMasterChangeType.ParameterMaster, ID);
        }

        internal void Action(string action, bool active)
        {
            if (active && action == "Double")
                SetValue(Value * 2);
            else if (active && action == "Half")
                SetValue(Value / 2);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
