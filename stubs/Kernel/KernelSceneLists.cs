// Stand-in for the kernel server (Lumos.exe): the scene list manager ("/SceneListManager") with the project's
// scene lists (cue lists, lookups "/SceneListManager/SceneLists" and "/SceneList/<id>[/Scene/<sceneId>]"), their
// scenes (cues) and the scene list groups ("/SceneListManager/SceneListGroups", "/SceneListGroup/<id>"); the
// commands that create, copy, delete, edit and run them; the (empty) scene trigger expressions. A cue takes the
// entries of the programmer it is stored from (or of a preset, or the sum of another list's cues; an audio cue is
// named by its file) and keeps them in the project file; Update (updateOriginOfSceneInProgrammer) writes the programmer's
// values into the current cue of each playing list that holds them. A running list steps through its cues by their delay and fade
// times on a timer and reports state, current cue and progress; it drives no output.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml.Linq;
using LumosLIB.GUI.Windows.Programmer;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.Scene.Entry;
using org.symefen.lumos.Kernel.Scene.Trigger;
using org.symefen.lumos.Kernel.SceneList;
using Intelligent = org.symefen.lumos.Kernel.SceneList.SceneListGroupParameter.ScenelistGroupIntelligentSettings;

namespace Lumos.Kernel.StandIn
{
    public sealed class KernelSceneListManager : MarshalByRefObject, IGUISceneListManager
    {
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public sealed partial class KernelCommands
    {
        partial void RegisterSceneLists()
        {
            MessagesByProducer[KernelCueLists.PRODUCER] = new[] { "ScenelistChanged", "ScenelistGroupChanged" };
            ProjectFile.AddSection("SceneLists", p => CueLists(p).Write(), (p, e) => CueLists(p).Read(e));
            AddLookup("/SceneListManager/SceneLists", (s, p) => server.ProjectManager.CurrentProject == null ? null : CueLists().Lists.Cast<IGUISceneList>().ToArray());
            AddLookup("/SceneListManager/SceneListGroups", (s, p) => server.ProjectManager.CurrentProject == null ? null : CueLists().Groups.Cast<IGUISceneListGroup>().ToArray());
            AddLookupBelow(KernelSceneList.FQN_PREFIX, (s, rest, p) => CueLists().FindByPath(rest));
            AddLookupBelow(KernelSceneListGroup.FQN_PREFIX, (s, rest, p) => CueLists().Group(rest));
            // The stand-in knows no trigger expressions.
            AddLookup("/SceneTriggerManager/Expressions", (s, p) => new ReadOnlyCollection<TriggerObject>(new TriggerObject[0]));

            AddCommand("createScenelist", false, Params(), (s, p) => CueLists().Create().ID);
            AddCommand("copyScenelist", false, Params("id", typeof(string)), (s, p) => CueLists().Copy(Arg<string>(p, 0)).ID);
            AddCommand("deleteScenelist", false, Params("id", typeof(string)), (s, p) => CueLists().Delete(Arg<string>(p, 0)));
            AddCommand("stopAllScenelists", true, Params(), (s, p) => { CueLists().StopAll(); return null; });
            AddRun("playScenelist", (l, p) => l.Play());
            AddRun("stopScenelist", (l, p) => l.Stop());
            AddRun("pauseScenelist", (l, p) => l.Pause());
            AddRun("goScenelist", (l, p) => l.Go());
            AddRun("goBackScenelist", (l, p) => l.GoBack());
            AddRun("goToScenelist", (l, p) => l.GoTo(Arg<int>(p, 1)), "index", typeof(int));
            AddRun("goNextScenelist", (l, p) => l.SetNext(Arg<int>(p, 1), false), "index", typeof(int));
            AddRun("loadScenelist", (l, p) => l.SetNext(Arg<int>(p, 1), true), "index", typeof(int));

            AddStore("insertProgrammerSceneAt", (l, i, e) => l.Insert(i, e, null));
            AddStore("replaceWithProgrammerSceneAt", (l, i, e) => l.Edit(i, c => e));
            AddStore("mergeProgrammerSceneAt", (l, i, e) => l.Edit(i, c => Merge(c, e, true)));
            AddStore("appendProgrammerSceneAt", (l, i, e) => l.Edit(i, c => Merge(c, e, false)));
            AddStore("subtractProgrammerSceneAt", (l, i, e) => l.Edit(i, c => c.Where(x => !e.Any(y => SameTarget(x, y))).ToList()));
            // a new cue named after what it comes from: a preset's values, the sum of another list's cues, an audio file;
            // an index below 0 (a drop below the rows) puts it at the end
            AddCommand("insertPresetSceneAt", true, Params("id", typeof(string), "index", typeof(int), "presetId", typeof(string)), (s, p) =>
            {
                KernelPreset preset = Presets().Get(Arg<string>(p, 2));
                CueLists().List(Arg<string>(p, 0)).Insert(AtEnd(Arg<int>(p, 1)), preset.GUISceneEntrys.ToList(), preset.Name);
                return null;
            });
            AddCommand("insertScenelistSceneAt", true, Params("id", typeof(string), "index", typeof(int), "scenelistId", typeof(string), "action", typeof(EScenelistAction)), (s, p) =>
            {
                KernelSceneList source = CueLists().List(Arg<string>(p, 2));
                CueLists().List(Arg<string>(p, 0)).Insert(AtEnd(Arg<int>(p, 1)), source.Sum(source.Scenes.Length - 1), source.Name);
                return null;
            });
            AddCommand("insertAudioSceneAt", true, Params("id", typeof(string), "index", typeof(int), "audioRescourceName", typeof(string), "action", typeof(org.symefen.lumos.Kernel.Audio.EAudioAction)),
                (s, p) => { CueLists().List(Arg<string>(p, 0)).Insert(AtEnd(Arg<int>(p, 1)), null, Arg<string>(p, 2)); return null; });
            // Update: the current cue of each playing list takes the programmer's values of what it holds itself
            AddCommand("updateOriginOfSceneInProgrammer", true, Params("sessionName", typeof(string), "merge", typeof(bool), "predicate", typeof(ProgrammerFilterPredicate)), (s, p) =>
            {
                List<IGUISceneEntry> programmer = ProgrammerEntries(Arg<string>(p, 0), p.Length > 2 ? p[2] as ProgrammerFilterPredicate : null);
                foreach (KernelSceneList l in ProgrammerOrigins(programmer))
                    l.Edit(l.Index, c => Merge(c, programmer.Where(y => c.Any(x => SameTarget(x, y))).ToList(), true));
                return null;
            });
            AddCommand("addSumScene", true, Params("sessionName", typeof(string), "id", typeof(string)),
                (s, p) => { CueLists().List(Arg<string>(p, 1)).AddSum(false); return null; });
            AddCommand("addPSumScene", true, Params("sessionName", typeof(string), "id", typeof(string)),
                (s, p) => { CueLists().List(Arg<string>(p, 1)).AddSum(true); return null; });
            AddCommand("deleteSceneFromScenelist", true, Params("id", typeof(string), "sceneId", typeof(string)),
                (s, p) => { CueLists().List(Arg<string>(p, 0)).DeleteScene(Arg<string>(p, 1)); return null; });
            AddCommand("moveSceneInScenelist", true, Params("id", typeof(string), "sceneId", typeof(string), "destIndex", typeof(int)),
                (s, p) => { CueLists().List(Arg<string>(p, 0)).MoveScene(Arg<string>(p, 1), Arg<int>(p, 2)); return null; });
            AddCommand("reassignSceneNumbersScenelist", true, Params("id", typeof(string)),
                (s, p) => { CueLists().List(Arg<string>(p, 0)).Renumber(); return null; });

            AddCommand("createScenelistGroup", false, Params(), (s, p) => CueLists().CreateGroup(null).ID);
            AddCommand("copyScenelistGroup", false, Params("id", typeof(string)), (s, p) => CueLists().CreateGroup(CueLists().Group(Arg<string>(p, 0))).ID);
            AddCommand("deleteScenelistGroup", false, Params("id", typeof(string)), (s, p) => CueLists().DeleteGroup(Arg<string>(p, 0)));
            AddCommand("addScenelistToScenelistGroup", false, Params("id", typeof(string), "sceneListIds", typeof(string[])),
                (s, p) => CueLists().Group(Arg<string>(p, 0)).Change(Arg<string[]>(p, 1), true));
            // no answer: the explorer's cue-list node takes any answer but true as removed
            AddCommand("deleteScenelistFromScenelistGroup", true, Params("id", typeof(string), "sceneListIds", typeof(string[])),
                (s, p) => { CueLists().Group(Arg<string>(p, 0)).Change(Arg<string[]>(p, 1), false); return null; });
        }

        private KernelCueLists CueLists(KernelProject project)
        {
            return project.Part(() => new KernelCueLists(server, project));
        }

        /// <summary>The scene lists of the loaded project.</summary>
        private KernelCueLists CueLists()
        {
            KernelProject project = server.ProjectManager.CurrentProject;
            if (project == null)
                throw new NotExistingException(null, "No project is loaded");
            return CueLists(project);
        }

        private static int AtEnd(int index)
        {
            return index < 0 ? int.MaxValue : index;
        }

        /// <summary>A void command on the scene list named by parameter 0.</summary>
        private void AddRun(string name, Action<KernelSceneList, object[]> run, params object[] more)
        {
            AddCommand(name, true, Params(new object[] { "id", typeof(string) }.Concat(more).ToArray()),
                (s, p) => { run(CueLists().List(Arg<string>(p, 0)), p); return null; });
        }

        /// <summary>A command that stores the programmer of the session named by parameter 0 into the list at an index.</summary>
        private void AddStore(string name, Action<KernelSceneList, int, List<IGUISceneEntry>> store)
        {
            AddCommand(name, true, Params("sessionName", typeof(string), "id", typeof(string), "index", typeof(int), "predicate", typeof(ProgrammerFilterPredicate)),
                (s, p) =>
                {
                    store(CueLists().List(Arg<string>(p, 1)), Arg<int>(p, 2), ProgrammerEntries(Arg<string>(p, 0), p.Length > 3 ? p[3] as ProgrammerFilterPredicate : null));
                    return null;
                });
        }

        /// <summary>The entries of a session's programmer that pass the filter (all without one).</summary>
        private List<IGUISceneEntry> ProgrammerEntries(string sessionName, ProgrammerFilterPredicate filter)
        {
            KernelSession owner = server.Sessions.FirstOrDefault(c => c.Name == sessionName);
            if (owner == null)
                throw new NotExistingException(sessionName, "There is no session " + sessionName);
            IGUIScene programmer = (object)owner.ProgrammerScene as IGUIScene;
            var entries = programmer == null ? new List<IGUISceneEntry>() : programmer.GUISceneEntrys.ToList();
            if (filter == null)
                return entries;
            return entries.Where(e =>
            {
                string property = e.GUIDeviceProperty == null ? null : e.GUIDeviceProperty.ID;
                var devices = e.GUIDeviceGroup == null ? new string[] { null } : e.GUIDeviceGroup.GUIDevices.Select(d => d.ID).ToArray();
                return devices.Any(d => filter.Matches(d, property));
            }).ToList();
        }

        /// <summary>The playing lists whose current cue holds a value of the programmer's (where those values come from).</summary>
        private List<KernelSceneList> ProgrammerOrigins(List<IGUISceneEntry> programmer)
        {
            if (server.ProjectManager.CurrentProject == null)
                return new List<KernelSceneList>();
            return CueLists().Lists.Where(l => l.State == ESceneListState.PLAYING && l.Index >= 0 && l.Index < l.Scenes.Length
                && l.Scenes[l.Index].Entries.Any(x => programmer.Any(y => SameTarget(x, y)))).ToList();
        }

        /// <summary>IGUISession.ProgrammerSourceUpdatePossible: a playing cue holds a value of the session's programmer.</summary>
        internal bool ProgrammerSourceUpdatePossible(string sessionName)
        {
            return ProgrammerOrigins(ProgrammerEntries(sessionName, null)).Count > 0;
        }

        internal static bool SameTarget(IGUISceneEntry a, IGUISceneEntry b)
        {
            return Equals(a.GUIDeviceGroup == null ? null : a.GUIDeviceGroup.ID, b.GUIDeviceGroup == null ? null : b.GUIDeviceGroup.ID)
                && Equals(a.GUIDeviceProperty == null ? null : a.GUIDeviceProperty.ID, b.GUIDeviceProperty == null ? null : b.GUIDeviceProperty.ID);
        }

        /// <summary>Merge: the programmer's entries replace those of the same target; append: only new targets are added.</summary>
        private static List<IGUISceneEntry> Merge(List<IGUISceneEntry> cue, List<IGUISceneEntry> programmer, bool replace)
        {
            var result = replace ? cue.Where(x => !programmer.Any(y => SameTarget(x, y))).ToList() : cue.ToList();
            result.AddRange(programmer.Where(y => !result.Any(x => SameTarget(x, y))));
            return result;
        }
    }

    /// <summary>What a project holds of scene lists and groups; it sends the change messages the GUI's facades listen for.</summary>
    internal sealed class KernelCueLists
    {
        public const string PRODUCER = "SceneListManager";
        private const string CACHE = "CacheManager";
        private const int TICK_MS = 100;

        internal readonly KernelServer Server;
        private readonly KernelProject project;
        internal readonly object Sync = new object();
        private readonly List<KernelSceneList> lists = new List<KernelSceneList>();
        private readonly List<KernelSceneListGroup> groups = new List<KernelSceneListGroup>();
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private Timer timer;

        internal KernelCueLists(KernelServer server, KernelProject project)
        {
            Server = server;
            this.project = project;
        }

        internal long Now { get { return clock.ElapsedMilliseconds; } }

        internal KernelSceneList[] Lists { get { lock (Sync) return lists.ToArray(); } }
        internal KernelSceneListGroup[] Groups { get { lock (Sync) return groups.ToArray(); } }

        internal KernelSceneList List(string id)
        {
            lock (Sync)
            {
                KernelSceneList l = lists.FirstOrDefault(c => c.ID == id);
                if (l == null)
                    throw new NotExistingException(id, "The cue list " + id + " does not exist");
                return l;
            }
        }

        internal KernelSceneListGroup Group(string id)
        {
            lock (Sync)
            {
                KernelSceneListGroup g = groups.FirstOrDefault(c => c.ID == id);
                if (g == null)
                    throw new NotExistingException(id, "The cue list group " + id + " does not exist");
                return g;
            }
        }

        /// <summary>"&lt;id&gt;" or "&lt;id&gt;/Scene/&lt;sceneId&gt;".</summary>
        internal object FindByPath(string path)
        {
            string[] parts = path.Split('/');
            KernelSceneList l = List(parts[0]);
            if (parts.Length == 1)
                return l;
            if (parts.Length == 3 && parts[1] == "Scene")
                return l.Scene(parts[2]);
            throw new NotExistingException(path, "There is nothing under " + KernelSceneList.FQN_PREFIX + path);
        }

        private uint NextNumber(IEnumerable<uint> numbers)
        {
            return numbers.DefaultIfEmpty(0u).Max() + 1;
        }

        internal KernelSceneList Create()
        {
            KernelSceneList l;
            lock (Sync)
            {
                uint number = NextNumber(lists.Select(c => c.Number));
                l = new KernelSceneList(this, NewID(), "Cuelist " + number, number);
                KernelDefaultConfigurations.Of(Server, project).Give("Cuelist", l, number);
                lists.Add(l);
            }
            Added(l.ID);
            return l;
        }

        internal KernelSceneList Copy(string id)
        {
            KernelSceneList source = List(id);
            KernelSceneList l = Create();
            l.CopyFrom(source);
            return l;
        }

        /// <summary>The list is stopped and taken out of the project and its groups.</summary>
        internal bool Delete(string id)
        {
            KernelSceneList l = List(id);
            l.Stop();
            foreach (KernelSceneListGroup g in Groups)
                g.Change(new[] { id }, false);
            lock (Sync)
                lists.Remove(l);
            Dirty();
            ListMessage(id, ScenelistChangedMessage.EChangeType.REMOVED);
            ListMessage(id, ScenelistChangedMessage.EChangeType.Delete);
            Publish(new PropertyObjectDisposedMessage(CACHE, l.FQN) { FQN = l.FQN });
            return true;
        }

        private void Added(string id)
        {
            Dirty();
            ListMessage(id, ScenelistChangedMessage.EChangeType.Create);
            ListMessage(id, ScenelistChangedMessage.EChangeType.ADDED);
        }

        private void ListMessage(string id, ScenelistChangedMessage.EChangeType type)
        {
            Publish(new ScenelistChangedMessage(PRODUCER, "ScenelistChanged") { ScenelistID = id, SceneIndex = -1, Type = type });
        }

        internal void StopAll()
        {
            foreach (KernelSceneList l in Lists)
                l.Stop();
        }

        internal KernelSceneListGroup CreateGroup(KernelSceneListGroup source)
        {
            KernelSceneListGroup g;
            lock (Sync)
            {
                uint number = NextNumber(groups.Select(c => c.Number));
                g = new KernelSceneListGroup(this, NewID(), source == null ? "Cuelist Group " + number : source.Name, number);
                if (source != null)
                    g.CopyFrom(source);
                else
                    KernelDefaultConfigurations.Of(Server, project).Give("CuelistGroup", g, number);
                groups.Add(g);
            }
            Dirty();
            GroupMessage(g.ID, ScenelistGroupChangedMessage.EChangeType.CREATED);
            return g;
        }

        internal bool DeleteGroup(string id)
        {
            KernelSceneListGroup g = Group(id);
            lock (Sync)
                groups.Remove(g);
            Dirty();
            GroupMessage(id, ScenelistGroupChangedMessage.EChangeType.DELETED);
            Publish(new PropertyObjectDisposedMessage(CACHE, g.FQN) { FQN = g.FQN });
            return true;
        }

        private void GroupMessage(string id, ScenelistGroupChangedMessage.EChangeType type)
        {
            Publish(new ScenelistGroupChangedMessage(PRODUCER, "ScenelistGroupChanged") { ScenelistGroupID = id, Type = type });
        }

        private static string NewID()
        {
            return Guid.NewGuid().ToString("N");
        }

        #region Messages

        internal void Dirty()
        {
            project.Dirty = true;
        }

        internal void Publish(IMessage message)
        {
            Server.Publish(message);
        }

        internal void Changed(string fqn, string name, object value)
        {
            Publish(new PropertyChangedMessage(CACHE, fqn) { FQN = fqn, Name = name, NewValue = value });
        }

        internal void CollectionChanged(string fqn, string name, EListChangeType type, string[] ids, int[] indexes, int?[] sourceIndexes = null)
        {
            Publish(new CollectionPropertyChangedMessage(CACHE, fqn)
            {
                FQN = fqn,
                Name = name,
                Type = type,
                CollectionIDs = ids,
                CollectionIndexes = indexes,
                CollectionSourceIndexes = sourceIndexes ?? indexes.Select(c => (int?)null).ToArray()
            });
        }

        #endregion

        #region Run

        /// <summary>Runs the timer while a list plays.</summary>
        internal void Running()
        {
            lock (Sync)
                if (timer == null)
                    timer = new Timer(Tick, null, TICK_MS, TICK_MS);
        }

        private void Tick(object state)
        {
            bool any = false;
            foreach (KernelSceneList l in Lists)
            {
                try
                {
                    any |= l.Tick();
                }
                catch (Exception e)
                {
                    Server.Log("Cue list {0} failed to run: {1}", l.Name, e.Message);
                }
            }
            lock (Sync)
            {
                if (!any && timer != null && !lists.Any(c => c.Runs))
                {
                    timer.Dispose();
                    timer = null;
                }
            }
        }

        #endregion

        #region File

        internal XElement Write()
        {
            return new XElement("SceneLists",
                Lists.Select(l => l.Write()),
                Groups.Select(g => g.Write()));
        }

        internal void Read(XElement element)
        {
            lock (Sync)
            {
                foreach (XElement e in element.Elements("SceneList"))
                    lists.Add(KernelSceneList.Read(this, e));
                foreach (XElement e in element.Elements("SceneListGroup"))
                    groups.Add(KernelSceneListGroup.Read(this, e));
            }
        }

        internal static XElement WriteTime(string name, NumericFannedValue value)
        {
            return value == null ? null : new XElement(name, new XAttribute("Operator", value.Operator),
                string.Join(" ", value.TypedValues.Select(c => c.ToString("R", CultureInfo.InvariantCulture))));
        }

        internal static NumericFannedValue ReadTime(XElement parent, string name)
        {
            XElement e = parent.Element(name);
            if (e == null)
                return null;
            return new NumericFannedValue((string)e.Attribute("Operator"),
                e.Value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(c => (object)double.Parse(c, CultureInfo.InvariantCulture)).ToArray());
        }

        #endregion
    }

    /// <summary>A scene list (cue list): its cues and how it runs.</summary>
    public sealed class KernelSceneList : MarshalByRefObject, IGUISceneList
    {
        public const string FQN_PREFIX = "/SceneList/";
        private const string SCENES = "Scenes";

        private static readonly SceneListParameter PRIORITY = new SceneListParameter("Priority", typeof(sbyte));
        private static readonly SceneListParameter INTENSITY = new SceneListParameter("Intensity", typeof(double));
        private static readonly SceneListParameter FADE_FACTOR = new SceneListParameter("FadeFactor", typeof(double));
        private static readonly SceneListParameter SPEED_FACTOR = new SceneListParameter("SpeedFactor", typeof(double));

        private readonly KernelCueLists owner;
        private readonly List<KernelScene> scenes = new List<KernelScene>();
        private string name;
        private double intensity = 1, fadeFactor = 1, speedFactor = 1;
        private sbyte priority;

        // run state: the cue that runs started at cueStart (clock ms, moved on by pauses); finished once its fade is over
        private long cueStart, pausedAt, delayMs, fadeMs;
        private bool paused, finished;

        internal KernelSceneList(KernelCueLists owner, string id, string name, uint number)
        {
            this.owner = owner;
            ID = id;
            this.name = name;
            Number = number;
            Index = -1;
            NextIndex = -1;
            GUIGoBackTime = KernelScene.Time(0);
            GUIGoToTime = KernelScene.Time(0);
            GUIReleaseTime = KernelScene.Time(0);
        }

        public string ID { get; private set; }
        public string FQN { get { return FQN_PREFIX + ID; } }
        public event PropertyChangedEvent PropertyChanged;
        private string Producer { get { return "SceneList/" + ID; } }

        public string Name
        {
            get { return name; }
            set
            {
                name = value ?? string.Empty;
                Set("Name", name);
            }
        }

        public ESceneListState State { get; private set; }

        public double Intensity
        {
            get { return intensity; }
            set { intensity = value; Set("Intensity", value); }
        }

        public double FadeFactor
        {
            get { return fadeFactor; }
            set { fadeFactor = value; Set("FadeFactor", value); }
        }

        public double SpeedFactor
        {
            get { return speedFactor; }
            set { speedFactor = value; Set("SpeedFactor", value); }
        }

        private void Set(string property, object value)
        {
            owner.Dirty();
            owner.Changed(FQN, property, value);
            PropertyChangedEvent h = PropertyChanged;
            if (h != null)
                h(this, new PropertyChangedEventArgs(property, value));
        }

        public ReadOnlyCollection<IGUIScene> GUIScenes
        {
            get { lock (owner.Sync) return scenes.Cast<IGUIScene>().ToList().AsReadOnly(); }
        }

        internal KernelScene[] Scenes { get { lock (owner.Sync) return scenes.ToArray(); } }

        internal int IndexOf(KernelScene scene)
        {
            lock (owner.Sync)
                return scenes.IndexOf(scene);
        }

        internal KernelScene Scene(string sceneId)
        {
            KernelScene s = Scenes.FirstOrDefault(c => c.ID == sceneId);
            if (s == null)
                throw new NotExistingException(sceneId, "The cue " + sceneId + " is not in the cue list " + Name);
            return s;
        }

        public ESceneListOptions Options { get { return ESceneListOptions.NONE; } }
        public uint Number { get; private set; }
        public int Index { get; private set; }
        public int NextIndex { get; private set; }
        public NumericFannedValue GUIGoBackTime { get; private set; }
        public NumericFannedValue GUIGoToTime { get; private set; }
        public NumericFannedValue GUIReleaseTime { get; private set; }
        public ESceneListReleaseMode ReleaseMode { get { return default(ESceneListReleaseMode); } }
        public ESceneListPlayMode PlayMode { get { return default(ESceneListPlayMode); } }
        public sbyte Priority { get { return priority; } }
        public EGoNextBehavior GoNextBehavior { get { return default(EGoNextBehavior); } }
        public ESceneListColumnsVisible ColumnsVisible { get { return ESceneListColumnsVisible.NONE; } }

        #region Parameters

        public List<SceneListParameter> Parameters
        {
            get { return new List<SceneListParameter> { PRIORITY, INTENSITY, FADE_FACTOR, SPEED_FACTOR }; }
        }

        public object getParameter(SceneListParameter parameter)
        {
            return getParameter(parameter == null ? null : parameter.Name);
        }

        public bool setParameter(SceneListParameter parameter, object value)
        {
            return setParameter(parameter == null ? null : parameter.Name, value);
        }

        public bool testParameter(SceneListParameter parameter, object value)
        {
            return testParameter(parameter == null ? null : parameter.Name, value) == true;
        }

        public object getParameter(string parameterName)
        {
            switch (parameterName)
            {
                case "Priority": return priority;
                case "Intensity": return intensity;
                case "FadeFactor": return fadeFactor;
                case "SpeedFactor": return speedFactor;
            }
            throw new NotExistingException(parameterName, "A cue list has no parameter " + parameterName);
        }

        public bool setParameter(string parameterName, object value)
        {
            if (testParameter(parameterName, value) != true)
                return false;
            switch (parameterName)
            {
                case "Priority":
                    priority = Convert.ToSByte(value, CultureInfo.InvariantCulture);
                    Set("Priority", null);
                    break;
                case "Intensity": Intensity = Convert.ToDouble(value, CultureInfo.InvariantCulture); break;
                case "FadeFactor": FadeFactor = Convert.ToDouble(value, CultureInfo.InvariantCulture); break;
                case "SpeedFactor": SpeedFactor = Convert.ToDouble(value, CultureInfo.InvariantCulture); break;
            }
            return true;
        }

        /// <summary>Priority is a signed byte, intensity 0..1, the factors above 0.</summary>
        public bool? testParameter(string parameterName, object value)
        {
            try
            {
                switch (parameterName)
                {
                    case "Priority":
                        Convert.ToSByte(value, CultureInfo.InvariantCulture);
                        return true;
                    case "Intensity":
                        double i = Convert.ToDouble(value, CultureInfo.InvariantCulture);
                        return i >= 0 && i <= 1;
                    case "FadeFactor":
                    case "SpeedFactor":
                        return Convert.ToDouble(value, CultureInfo.InvariantCulture) > 0;
                }
                return null;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException)
            {
                return false;
            }
        }

        #endregion

        #region Cues

        private KernelScene NewScene(List<IGUISceneEntry> entries)
        {
            uint number;
            lock (owner.Sync)
                number = scenes.Select(c => c.GUINumber.Number).DefaultIfEmpty(0u).Max() + 1;
            return new KernelScene(this, owner, Guid.NewGuid().ToString("N"), "Cue " + number, number, entries);
        }

        /// <summary>Puts the cue at the index (0..count; beyond it: at the end).</summary>
        internal KernelScene Insert(int index, List<IGUISceneEntry> entries, string cueName)
        {
            KernelScene scene = NewScene(entries);
            if (cueName != null)
                scene.Rename(cueName);
            lock (owner.Sync)
            {
                index = Math.Max(0, Math.Min(index, scenes.Count));
                scenes.Insert(index, scene);
                if (Index >= index)
                    Index++;
            }
            owner.Dirty();
            owner.CollectionChanged(FQN, SCENES, EListChangeType.ADD, new[] { scene.ID }, new[] { index });
            SceneMessage(ScenelistChangedMessage.EChangeType.ADDED, scene.ID, index, null);
            return scene;
        }

        /// <summary>Changes the entries of the cue at the index; without one the programmer goes into a new cue at the end.</summary>
        internal void Edit(int index, Func<List<IGUISceneEntry>, List<IGUISceneEntry>> change)
        {
            KernelScene[] all = Scenes;
            if (index < 0 || index >= all.Length)
            {
                Insert(all.Length, change(new List<IGUISceneEntry>()), null);
                return;
            }
            all[index].SetEntries(change(all[index].Entries));
        }

        /// <summary>A cue that holds the entries of all cues (psum: up to the current one), later cues winning.</summary>
        internal void AddSum(bool untilCurrent)
        {
            Insert(int.MaxValue, Sum(untilCurrent && Index >= 0 ? Index : Scenes.Length - 1), untilCurrent ? "PSum" : "Sum");
        }

        /// <summary>The entries of the cues up to the index, later cues winning.</summary>
        internal List<IGUISceneEntry> Sum(int last)
        {
            KernelScene[] all = Scenes;
            var sum = new List<IGUISceneEntry>();
            for (int i = 0; i <= last; i++)
            {
                List<IGUISceneEntry> entries = all[i].Entries;
                sum = sum.Where(x => !entries.Any(y => KernelCommands.SameTarget(x, y))).Concat(entries).ToList();
            }
            return sum;
        }

        internal void DeleteScene(string sceneId)
        {
            KernelScene scene = Scene(sceneId);
            int index;
            lock (owner.Sync)
            {
                index = scenes.IndexOf(scene);
                scenes.RemoveAt(index);
                if (Index == index)
                    Index = -1;
                else if (Index > index)
                    Index--;
            }
            owner.Dirty();
            owner.CollectionChanged(FQN, SCENES, EListChangeType.REMOVE, new[] { sceneId }, new[] { index });
            SceneMessage(ScenelistChangedMessage.EChangeType.REMOVED, sceneId, index, null);
            owner.Publish(new PropertyObjectDisposedMessage("CacheManager", scene.FQN) { FQN = scene.FQN });
        }

        internal void MoveScene(string sceneId, int destIndex)
        {
            KernelScene scene = Scene(sceneId);
            int source;
            lock (owner.Sync)
            {
                source = scenes.IndexOf(scene);
                destIndex = Math.Max(0, Math.Min(destIndex, scenes.Count - 1));
                if (source == destIndex)
                    return;
                scenes.RemoveAt(source);
                scenes.Insert(destIndex, scene);
            }
            owner.Dirty();
            // The GUI's facade list takes an ADD of an item it holds as a move to the new index.
            owner.CollectionChanged(FQN, SCENES, EListChangeType.ADD, new[] { sceneId }, new[] { destIndex }, new int?[] { source });
            SceneMessage(ScenelistChangedMessage.EChangeType.MOVE, sceneId, destIndex, source);
        }

        /// <summary>The cues are numbered 1, 2, 3... in their order.</summary>
        internal void Renumber()
        {
            KernelScene[] all = Scenes;
            for (int i = 0; i < all.Length; i++)
                all[i].GUINumber = new SceneNumber((uint)i + 1);
        }

        private void SceneMessage(ScenelistChangedMessage.EChangeType type, string sceneId, int index, int? source)
        {
            owner.Publish(new ScenelistChangedMessage(Producer, "ScenelistChanged") { ScenelistID = ID, SceneID = sceneId, SceneIndex = index, SourceSceneIndex = source, Type = type });
        }

        internal void CopyFrom(KernelSceneList source)
        {
            priority = source.priority;
            intensity = source.intensity;
            fadeFactor = source.fadeFactor;
            speedFactor = source.speedFactor;
            foreach (KernelScene s in source.Scenes)
                Insert(int.MaxValue, s.Entries, s.Name).CopyFrom(s);
        }

        #endregion

        #region Run

        internal void Play()
        {
            if (State == ESceneListState.PLAYING && paused)
                Pause();
            else if (State != ESceneListState.PLAYING)
                Go();
        }

        /// <summary>Runs the next cue (the first one when stopped); after the last cue the list starts again at the first.</summary>
        internal void Go()
        {
            int count = Scenes.Length;
            if (count == 0)
                return;
            int next = NextIndex >= 0 && NextIndex < count ? NextIndex : (Index + 1) % count;
            Start(next);
        }

        internal void GoBack()
        {
            if (Index > 0)
                Start(Index - 1);
        }

        internal void GoTo(int index)
        {
            if (index >= 0 && index < Scenes.Length)
                Start(index);
        }

        /// <summary>Makes the cue at the index the one the next go runs; load also shows it as loaded.</summary>
        internal void SetNext(int index, bool load)
        {
            if (index < 0 || index >= Scenes.Length)
                return;
            NextIndex = index;
            owner.Changed(FQN, "NextIndex", index);
            SceneChanged();
            if (load)
                Fade(index, EFadeChangeType.LOAD_FADE_100_END, null, null, string.Empty);
        }

        /// <summary>Holds the running cue's clock; a second pause (or play) lets it run on.</summary>
        internal void Pause()
        {
            if (State != ESceneListState.PLAYING)
                return;
            lock (owner.Sync)
            {
                if (paused)
                    cueStart += owner.Now - pausedAt;
                else
                    pausedAt = owner.Now;
                paused = !paused;
            }
        }

        internal void Stop()
        {
            if (State == ESceneListState.STOPPED)
                return;
            lock (owner.Sync)
            {
                State = ESceneListState.STOPPED;
                Index = -1;
                NextIndex = -1;
                paused = false;
            }
            owner.Changed(FQN, "State", State);
            owner.Changed(FQN, "Index", Index);
            owner.Changed(FQN, "NextIndex", NextIndex);
            owner.Publish(new SceneListStopMessage(Producer, "ScenelistStop") { SceneListID = ID, SceneIndex = -1, Reset = true });
        }

        private void Start(int index)
        {
            KernelScene scene = Scenes[index];
            bool started = State != ESceneListState.PLAYING;
            int count = Scenes.Length;
            lock (owner.Sync)
            {
                Index = index;
                NextIndex = (index + 1) % count;
                State = ESceneListState.PLAYING;
                paused = false;
                finished = false;
                cueStart = owner.Now;
                delayMs = (long)(KernelScene.Ms(scene.GUIDelay) / speedFactor);
                fadeMs = (long)(KernelScene.Ms(scene.GUIFade) * fadeFactor / speedFactor);
            }
            if (started)
            {
                owner.Changed(FQN, "State", State);
                owner.Publish(new GenericStringMessage(Producer, "ScenelistStart", "ScenelistStart", ID));
            }
            owner.Changed(FQN, "Index", Index);
            owner.Changed(FQN, "NextIndex", NextIndex);
            SceneChanged();
            owner.Running();
            Tick();
        }

        private void SceneChanged()
        {
            KernelScene scene = Index >= 0 && Index < Scenes.Length ? Scenes[Index] : null;
            owner.Publish(new SceneChangedMessage(Producer, "SceneChanged")
            {
                SceneListID = ID,
                SceneID = scene == null ? null : scene.ID,
                SceneIndex = Index,
                CurrentIndex = Index,
                NextIndex = NextIndex,
                FadeTime = fadeMs,
                DelayTime = delayMs,
                Duration = delayMs + fadeMs
            });
        }

        /// <summary>A cue runs (or is paused) and its fade is not over.</summary>
        internal bool Runs
        {
            get { lock (owner.Sync) return State == ESceneListState.PLAYING && Index >= 0 && !finished; }
        }

        /// <summary>How far the running cue is: waiting for its delay, fading, or done. True while it still runs.</summary>
        internal bool Tick()
        {
            long elapsed;
            int index;
            lock (owner.Sync)
            {
                if (State != ESceneListState.PLAYING || Index < 0 || finished)
                    return false;
                if (paused)
                    return true;
                elapsed = owner.Now - cueStart;
                index = Index;
                finished = elapsed >= delayMs + fadeMs;
            }
            if (elapsed < delayMs)
                Fade(index, EFadeChangeType.SCENE_DELAY, null, (double)elapsed / delayMs,
                    "Delay " + Seconds(delayMs - elapsed), delayLeft: delayMs - elapsed);
            else if (elapsed < delayMs + fadeMs)
            {
                double percent = 100.0 * (elapsed - delayMs) / fadeMs;
                Fade(index, EFadeChangeType.SCENE_FADE_065, percent, null, percent.ToString("0", CultureInfo.InvariantCulture) + "%", fadeLeft: delayMs + fadeMs - elapsed);
            }
            else
                Fade(index, EFadeChangeType.LOAD_FADE_100_END, 100, null, string.Empty);
            return true;
        }

        private static string Seconds(long ms)
        {
            return (ms / 1000.0).ToString("0.0", CultureInfo.InvariantCulture) + "s";
        }

        private void Fade(int index, EFadeChangeType type, double? percent, double? toWait, string text, long? delayLeft = null, long? fadeLeft = null)
        {
            KernelScene scene = index < Scenes.Length ? Scenes[index] : null;
            owner.Publish(new FadeChangedMessage(Producer, "FadeChanged")
            {
                SceneListID = ID,
                SceneID = scene == null ? null : scene.ID,
                SceneIndex = index,
                Type = type,
                FadePercent = percent,
                PercentToWait = toWait,
                FadeValueFormated = text,
                DelayTimeLeft = delayLeft,
                FadeTimeLeft = fadeLeft,
                SceneDurationLeft = (delayLeft ?? 0) + (fadeLeft ?? 0)
            });
        }

        /// <summary>Values of the running cue for its scene object.</summary>
        internal void Running(KernelScene scene, out long delayLeft, out long fadeLeft, out double fadePercent)
        {
            delayLeft = fadeLeft = 0;
            fadePercent = 0;
            lock (owner.Sync)
            {
                if (State != ESceneListState.PLAYING || Index < 0 || Index >= scenes.Count || scenes[Index] != scene)
                    return;
                long elapsed = (paused ? pausedAt : owner.Now) - cueStart;
                delayLeft = Math.Max(0, delayMs - elapsed);
                fadeLeft = Math.Max(0, Math.Min(fadeMs, delayMs + fadeMs - elapsed));
                fadePercent = fadeMs == 0 ? (elapsed >= delayMs ? 100 : 0) : 100.0 * (fadeMs - fadeLeft) / fadeMs;
            }
        }

        #endregion

        #region File

        internal XElement Write()
        {
            return new XElement("SceneList",
                new XAttribute("ID", ID),
                new XAttribute("Name", Name),
                new XAttribute("Number", Number),
                new XAttribute("Priority", priority),
                new XAttribute("Intensity", intensity),
                new XAttribute("FadeFactor", fadeFactor),
                new XAttribute("SpeedFactor", speedFactor),
                Scenes.Select(s => s.Write()));
        }

        internal static KernelSceneList Read(KernelCueLists owner, XElement e)
        {
            var l = new KernelSceneList(owner, (string)e.Attribute("ID"), (string)e.Attribute("Name"), (uint)e.Attribute("Number"))
            {
                priority = (sbyte)(int)e.Attribute("Priority"),
                intensity = (double)e.Attribute("Intensity"),
                fadeFactor = (double)e.Attribute("FadeFactor"),
                speedFactor = (double)e.Attribute("SpeedFactor")
            };
            foreach (XElement s in e.Elements("Scene"))
                l.scenes.Add(KernelScene.Read(l, owner, s));
            return l;
        }

        #endregion

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>A cue: the programmer entries it was stored with, its number, times and flags.</summary>
    public sealed class KernelScene : MarshalByRefObject, IGUIScene
    {
        private readonly KernelSceneList list;
        private readonly KernelCueLists owner;
        private List<IGUISceneEntry> entries;
        private string name, comment = string.Empty;
        private NumericFannedValue delay = Time(0), delayDown, fade = Time(0), fadeDown;
        private SceneNumber number;
        private TriggerValue triggerValue;
        private bool enabled = true, autoprepare, takeFades;

        internal KernelScene(KernelSceneList list, KernelCueLists owner, string id, string name, uint number, List<IGUISceneEntry> entries)
        {
            this.list = list;
            this.owner = owner;
            ID = id;
            this.name = name;
            this.number = new SceneNumber(number);
            this.entries = entries ?? new List<IGUISceneEntry>();
        }

        internal static NumericFannedValue Time(double ms)
        {
            return new NumericFannedValue(string.Empty, new object[] { ms });
        }

        /// <summary>The longest of a fanned time, in ms.</summary>
        internal static double Ms(NumericFannedValue value)
        {
            return value == null ? 0 : value.TypedValues.DefaultIfEmpty(0).Max();
        }

        public string ID { get; private set; }
        public string FQN { get { return list.FQN + "/Scene/" + ID; } }
        public event PropertyChangedEvent PropertyChanged;

        private void Set(string property, object value)
        {
            owner.Dirty();
            owner.Changed(FQN, property, value);
            PropertyChangedEvent h = PropertyChanged;
            if (h != null)
                h(this, new PropertyChangedEventArgs(property, value));
        }

        internal void Rename(string newName) { name = newName; }

        public string Name { get { return name; } set { name = value ?? string.Empty; Set("Name", name); } }
        public NumericFannedValue GUIDelay { get { return delay; } set { delay = value ?? Time(0); Set("GUIDelay", delay); } }
        public NumericFannedValue GUIDelayDown { get { return delayDown; } set { delayDown = value; Set("GUIDelayDown", value); } }
        public NumericFannedValue GUIFade { get { return fade; } set { fade = value ?? Time(0); Set("GUIFade", fade); } }
        public NumericFannedValue GUIFadeDown { get { return fadeDown; } set { fadeDown = value; Set("GUIFadeDown", value); } }
        public SceneNumber GUINumber { get { return number; } set { number = value ?? number; Set("GUINumber", number); } }
        public string GUIComment { get { return comment; } set { comment = value ?? string.Empty; Set("GUIComment", comment); } }
        public TriggerValue GUITriggerValue { get { return triggerValue; } set { triggerValue = value; Set("GUITriggerValue", value); } }
        public bool GUISceneEnabled { get { return enabled; } set { enabled = value; Set("GUISceneEnabled", value); } }
        public bool GUIAutoprepareEnabled { get { return autoprepare; } set { autoprepare = value; Set("GUIAutoprepareEnabled", value); } }
        public bool TakeFades { get { return takeFades; } set { takeFades = value; Set("TakeFades", value); } }

        public ReadOnlyCollection<IGUISceneEntry> GUISceneEntrys
        {
            get { lock (owner.Sync) return entries.ToList().AsReadOnly(); }
        }

        internal List<IGUISceneEntry> Entries { get { lock (owner.Sync) return entries.ToList(); } }

        internal void SetEntries(List<IGUISceneEntry> value)
        {
            lock (owner.Sync)
                entries = value;
            Set("GUISceneEntrys", null);
        }

        internal void CopyFrom(KernelScene s)
        {
            number = s.number;
            comment = s.comment;
            delay = s.delay;
            delayDown = s.delayDown;
            fade = s.fade;
            fadeDown = s.fadeDown;
            triggerValue = s.triggerValue;
            enabled = s.enabled;
            autoprepare = s.autoprepare;
            takeFades = s.takeFades;
        }

        public int SceneIndex { get { return list.IndexOf(this); } }
        public ESceneType Type { get { return default(ESceneType); } }

        private long Left(int which)
        {
            long delayLeft, fadeLeft;
            double percent;
            list.Running(this, out delayLeft, out fadeLeft, out percent);
            return which == 0 ? delayLeft : fadeLeft;
        }

        public long SceneDurationLeft { get { return Left(0) + Left(1); } }
        public long SceneFadeTimeLeft { get { return Left(1); } }
        public long SceneDelayTimeLeft { get { return Left(0); } }
        public long AbsoluteStartTime { get { return 0; } }
        public long AbsoluteFadeTime { get { return (long)Ms(fade); } }
        public long AbsoluteDelayTime { get { return (long)Ms(delay); } }

        public double FadePercent
        {
            get
            {
                long delayLeft, fadeLeft;
                double percent;
                list.Running(this, out delayLeft, out fadeLeft, out percent);
                return percent;
            }
        }

        public long MsToWait { get { return Left(0); } }
        public string WaitText { get { return null; } }
        public ESceneWaitField LastWaitField { get { return default(ESceneWaitField); } }

        internal XElement Write()
        {
            return new XElement("Scene",
                new XElement("Entries", StoredValue.Write(Entries.OfType<KernelSceneEntry>().Select(c => c.Entry).ToArray())),
                new XAttribute("ID", ID),
                new XAttribute("Name", name),
                new XAttribute("Number", number.Number),
                new XAttribute("Comment", comment),
                new XAttribute("Enabled", enabled),
                new XAttribute("Autoprepare", autoprepare),
                new XAttribute("TakeFades", takeFades),
                KernelCueLists.WriteTime("Delay", delay),
                KernelCueLists.WriteTime("DelayDown", delayDown),
                KernelCueLists.WriteTime("Fade", fade),
                KernelCueLists.WriteTime("FadeDown", fadeDown));
        }

        internal static KernelScene Read(KernelSceneList list, KernelCueLists owner, XElement e)
        {
            string id = (string)e.Attribute("ID");
            var entries = (ProgrammerEntry[])StoredValue.Read((string)e.Element("Entries")) ?? new ProgrammerEntry[0];
            return new KernelScene(list, owner, id, (string)e.Attribute("Name"), (uint)e.Attribute("Number"),
                entries.Select(c => (IGUISceneEntry)new KernelSceneEntry(owner.Server, list.FQN + "/Scene/" + id, c)).ToList())
            {
                comment = (string)e.Attribute("Comment"),
                enabled = (bool)e.Attribute("Enabled"),
                autoprepare = (bool)e.Attribute("Autoprepare"),
                takeFades = (bool)e.Attribute("TakeFades"),
                delay = KernelCueLists.ReadTime(e, "Delay") ?? Time(0),
                delayDown = KernelCueLists.ReadTime(e, "DelayDown"),
                fade = KernelCueLists.ReadTime(e, "Fade") ?? Time(0),
                fadeDown = KernelCueLists.ReadTime(e, "FadeDown")
            };
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>A scene list group: the lists put into it (by drag and drop) and its intelligent settings.</summary>
    public sealed class KernelSceneListGroup : MarshalByRefObject, IGUISceneListGroup
    {
        public const string FQN_PREFIX = "/SceneListGroup/";
        private static readonly SceneListGroupParameter INTELLIGENT = new SceneListGroupParameter("IntelligentSettings", typeof(Intelligent));

        private readonly KernelCueLists owner;
        private readonly List<string> members = new List<string>();
        private string name;
        private uint number;
        private Intelligent intelligent = new Intelligent();

        internal KernelSceneListGroup(KernelCueLists owner, string id, string name, uint number)
        {
            this.owner = owner;
            ID = id;
            this.name = name;
            this.number = number;
        }

        public string ID { get; private set; }
        public string FQN { get { return FQN_PREFIX + ID; } }
        public event PropertyChangedEvent PropertyChanged;

        private void Set(string property, object value)
        {
            owner.Dirty();
            owner.Changed(FQN, property, value);
            PropertyChangedEvent h = PropertyChanged;
            if (h != null)
                h(this, new PropertyChangedEventArgs(property, value));
        }

        public string Name { get { return name; } set { name = value ?? string.Empty; Set("Name", name); } }
        public uint Number { get { return number; } set { number = value; Set("Number", value); } }

        public ReadOnlyCollection<IGUISceneList> GUISceneLists
        {
            get
            {
                string[] ids;
                lock (owner.Sync)
                    ids = members.ToArray();
                return owner.Lists.Where(l => ids.Contains(l.ID)).OrderBy(l => Array.IndexOf(ids, l.ID)).Cast<IGUISceneList>().ToList().AsReadOnly();
            }
        }

        /// <summary>Adds or removes the lists; true if one of them changed the group.</summary>
        internal bool Change(string[] sceneListIds, bool add)
        {
            var changed = new List<string>();
            var indexes = new List<int>();
            lock (owner.Sync)
            {
                foreach (string id in (sceneListIds ?? new string[0]).Distinct())
                {
                    if (add && !members.Contains(id) && owner.Lists.Any(l => l.ID == id))
                    {
                        members.Add(id);
                        changed.Add(id);
                        indexes.Add(members.Count - 1);
                    }
                    else if (!add && members.Contains(id))
                    {
                        indexes.Add(members.IndexOf(id));
                        members.Remove(id);
                        changed.Add(id);
                    }
                }
            }
            if (changed.Count == 0)
                return false;
            owner.Dirty();
            owner.CollectionChanged(FQN, "SceneLists", add ? EListChangeType.ADD : EListChangeType.REMOVE, changed.ToArray(), indexes.ToArray());
            return true;
        }

        internal void CopyFrom(KernelSceneListGroup source)
        {
            lock (owner.Sync)
                members.AddRange(source.members);
            intelligent = source.intelligent;
        }

        public List<SceneListGroupParameter> Parameters
        {
            get { return new List<SceneListGroupParameter> { INTELLIGENT }; }
        }

        public object getParameter(SceneListGroupParameter parameter)
        {
            if (parameter == null || parameter.Name != INTELLIGENT.Name)
                throw new NotExistingException(parameter == null ? null : parameter.Name, "A cue list group has no such parameter");
            return intelligent;
        }

        public bool setParameter(SceneListGroupParameter parameter, object value)
        {
            if (!testParameter(parameter, value))
                return false;
            intelligent = (Intelligent)value ?? new Intelligent();
            Set(INTELLIGENT.Name, null);
            return true;
        }

        public bool testParameter(SceneListGroupParameter parameter, object value)
        {
            return parameter != null && parameter.Name == INTELLIGENT.Name && (value == null || value is Intelligent);
        }

        internal XElement Write()
        {
            string[] ids;
            lock (owner.Sync)
                ids = members.ToArray();
            return new XElement("SceneListGroup",
                new XAttribute("ID", ID),
                new XAttribute("Name", name),
                new XAttribute("Number", number),
                new XElement("Intelligent",
                    new XAttribute("Type", intelligent.Type),
                    new XAttribute("Text", intelligent.Text ?? string.Empty),
                    new XAttribute("Min", intelligent.Min),
                    new XAttribute("Max", intelligent.Max),
                    new XAttribute("Propertys", string.Join(",", intelligent.Propertys ?? new EPropertyType[0]))),
                ids.Select(id => new XElement("Member", new XAttribute("ID", id))));
        }

        internal static KernelSceneListGroup Read(KernelCueLists owner, XElement e)
        {
            var g = new KernelSceneListGroup(owner, (string)e.Attribute("ID"), (string)e.Attribute("Name"), (uint)e.Attribute("Number"));
            g.members.AddRange(e.Elements("Member").Select(m => (string)m.Attribute("ID")));
            XElement i = e.Element("Intelligent");
            if (i != null)
            {
                switch ((ESceneListIntelligent)Enum.Parse(typeof(ESceneListIntelligent), (string)i.Attribute("Type")))
                {
                    case ESceneListIntelligent.Text:
                        g.intelligent = new Intelligent((string)i.Attribute("Text"));
                        break;
                    case ESceneListIntelligent.NumMinMax:
                        g.intelligent = new Intelligent((uint)i.Attribute("Min"), (uint)i.Attribute("Max"));
                        break;
                    case ESceneListIntelligent.Propertys:
                        g.intelligent = new Intelligent(((string)i.Attribute("Propertys")).Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries)
                            .Select(c => (EPropertyType)Enum.Parse(typeof(EPropertyType), c)).ToArray());
                        break;
                }
            }
            return g;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
