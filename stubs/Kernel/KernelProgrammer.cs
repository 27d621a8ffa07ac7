// Stand-in for the kernel server (Lumos.exe): the programmer of each session: its values per device group and
// property with their fades, delays and group handling (IGUISession get/setProgrammer*), the lookups
// "/Session/<name>/Programmer/Scene|State|Snapshots", the commands clearProgrammer, clearProgrammerSelective,
// undoClearProgrammer, deleteProgrammerValue, setProgrammerOutputMode, setProgrammerFilterPredicate,
// writeProgrammerSnapshot, loadProgrammerSnapshot, clearProgrammerSnapshots and the messages
// Programmer/<session>/SceneChanged and SnapshotsChanged. It keeps what the GUI sets and shows it back (a single colour,
// position, blades or number as the fanned value of its type, as the GUI reads them), one value per device and property
// (a new one replaces the device's older one, and a group reads the value that holds its devices); a property without a
// value answers its current value; it computes no output. The snapshots are kept in the project file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using LumosLIB.GUI.Windows.Programmer;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.PropertyType;
using org.symefen.lumos.Kernel.PropertyValue;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.Scene.Entry;
using org.symefen.lumos.Kernel.Scene.Preset;
using org.symefen.lumos.Kernel.Scene.Trigger;

namespace Lumos.Kernel.StandIn
{
    public sealed partial class KernelCommands
    {
        partial void RegisterProgrammer()
        {
            // the fanned values the GUI can type (programmer fade and delay, values): single values of each container, no fanning operators
            AddLookup("/FannedValueManager/Containers", (s, p) => new ReadOnlyCollection<Type>(new[] { typeof(NumericFannedValue), typeof(LumosDoubleFannedValue),
                typeof(ColorTempNumericFannedValue), typeof(ColorFannedValue), typeof(PositionFannedValue), typeof(StrobeFannedValue), typeof(BladesFannedValue),
                typeof(RawFannedValue), typeof(ScaleFannedValue) }));
            AddLookup("/FannedValueManager/Operators", (s, p) => new ReadOnlyCollection<string>(new[] { string.Empty }));
            AddSessionLookup("/Programmer/Scene", (asking, owner, p) => owner.ProgrammerScene);
            AddSessionLookup("/Programmer/State", (asking, owner, p) =>
            {
                KernelProgrammer programmer = KernelProgrammer.Find(server, owner.Name);
                return programmer == null ? new GroupState[0] : programmer.State(p.Length > 0 && p[0] is EViewMode ? (EViewMode)p[0] : EViewMode.VALUE);
            });
            AddSessionLookup("/Programmer/Snapshots", (asking, owner, p) =>
            {
                KernelProgrammer programmer = KernelProgrammer.Find(server, owner.Name);
                return new ReadOnlyCollection<string>(programmer == null ? new List<string>() : programmer.SnapshotNames);
            });
            AddCommand("clearProgrammer", true, Params("sessionName", typeof(string)), (s, p) => { Programmer(p).Clear(null, null); return null; });
            AddCommand("clearProgrammerSelective", true, Params("sessionName", typeof(string), "propertyID", typeof(string)), (s, p) =>
            {
                KernelProgrammer programmer = Programmer(p);
                IGUIDeviceGroup group = SelectedDeviceGroup(s, programmer.SessionName);
                if (group != null)
                    programmer.Clear(group.GUIDevices.Select(d => d.ID).ToList(), Arg<string>(p, 1));
                return null;
            });
            AddCommand("undoClearProgrammer", true, Params("sessionName", typeof(string)), (s, p) => { Programmer(p).UndoClear(); return null; });
            AddCommand("deleteProgrammerValue", false, Params("sessionName", typeof(string), "groupID", typeof(string), "deviceID", typeof(string), "entryID", typeof(string)),
                (s, p) => Programmer(p).Delete(Arg<string>(p, 1), Arg<string>(p, 2), Arg<string>(p, 3)));
            AddCommand("setProgrammerOutputMode", true, Params("sessionName", typeof(string), "mode", typeof(EOutputMode)), (s, p) => { Programmer(p).OutputMode = Arg<EOutputMode>(p, 1); return null; });
            AddCommand("setProgrammerFilterPredicate", true, Params("sessionName", typeof(string), "predicate", typeof(ProgrammerFilterPredicate)),
                (s, p) => { Programmer(p).FilterPredicate = Arg<ProgrammerFilterPredicate>(p, 1); return null; });
            AddCommand("writeProgrammerSnapshot", true, Params("sessionName", typeof(string), "name", typeof(string)), (s, p) => { Programmer(p).WriteSnapshot(Arg<string>(p, 1)); return null; });
            AddCommand("loadProgrammerSnapshot", true, Params("sessionName", typeof(string), "name", typeof(string)), (s, p) => { Programmer(p).LoadSnapshot(Arg<string>(p, 1)); return null; });
            AddCommand("clearProgrammerSnapshots", true, Params("sessionName", typeof(string)), (s, p) => { Programmer(p).ClearSnapshots(); return null; });
            // what Device control shows of a group: its devices and properties with their programmer (else output) values
            AddCommand("getGroupDescriptor", false, Params("groupID", typeof(string), "relative", typeof(bool)), (s, p) =>
            {
                IGUIDeviceGroup group = KernelProgrammer.Group(server, Arg<string>(p, 0));
                KernelProgrammer programmer = KernelProgrammer.Get(server, s.Name);
                return new DeviceGroupDescriptor
                {
                    ID = group.ID, Name = group.Name, DeviceIDs = group.GUIDevices.Select(d => d.ID).ToList(),
                    Properties = group.GUIProperties.Select(c =>
                    {
                        IGUIPropertyValue value = programmer.Value(group.ID, c.ID, Arg<bool>(p, 1));
                        return new DevicePropertyDescriptor
                        {
                            ID = c.ID, Name = c.Name, DisplayName = c.DisplayName, PropertyType = c.PropertyType, Type = c.MergedGUIPropertyType.getTypeDescriptor(true),
                            ParentBeam = group.GUIDevices.SelectMany(d => d.GUIProperties).Where(d => d.Name == c.Name).Select(d => d.ParentGUIBeam).FirstOrDefault(),
                            CurrentUIValue = value != null && value.GUIValue != null ? value.GUIValue : KernelProgrammer.Fanned(c, c.CurrentOutputValue),
                            SubProperties = new List<DeviceSubPropertyDescriptor>().AsReadOnly()
                        };
                    }).ToList()
                };
            });
            // the properties of the groups (with these devices) that have an effect attached in the session's programmer
            AddCommand("getAttachableState", false, Params("sessionName", typeof(string), "deviceIDs", typeof(string[])), (s, p) =>
            {
                KernelProject project = server.ProjectManager.CurrentProject;
                KernelDeviceState devices = KernelDeviceState.Of(server);
                var states = new List<AttachableState>();
                if (project == null || devices == null)
                    return states;
                KernelEffects effects = project.Part(() => new KernelEffects(server, project));
                string[] deviceIDs = p.Length > 1 ? p[1] as string[] : null;
                foreach (IGUIDeviceGroup g in devices.Groups.Concat(new[] { devices.SelectedGroup(Arg<string>(p, 0)) }).Where(g => g != null).Distinct())
                    if (deviceIDs == null || g.GUIDevices.Any(d => deviceIDs.Contains(d.ID)))
                        foreach (IGUIDeviceProperty c in g.GUIProperties.Where(c => effects.Attached(Arg<string>(p, 0), g.ID, c.ID, null) != null))
                            states.Add(new AttachableState { DeviceGroup = g.ID, RootDeviceProperty = c.ID, DeviceProperties = new List<string> { c.ID } });
                return states;
            });
            ProjectFile.AddSection("Programmers", project => project.Part(() => new KernelProgrammers(server)).ToXml(), (project, e) => project.Part(() => new KernelProgrammers(server)).Read(e));
        }

        /// <summary>The programmer of the session named by the first parameter.</summary>
        private KernelProgrammer Programmer(object[] p)
        {
            return KernelProgrammer.Get(server, Arg<string>(p, 0));
        }

        /// <summary>The group the session has selected, or null.</summary>
        internal IGUIDeviceGroup SelectedDeviceGroup(KernelSession asking, string sessionName)
        {
            KernelDeviceState devices = KernelDeviceState.Of(server);
            return devices == null ? null : devices.SelectedGroup(sessionName);
        }
    }

    /// <summary>The programmers of the sessions in one project (by session name) with their snapshots.</summary>
    internal sealed class KernelProgrammers
    {
        private readonly KernelServer server;
        private readonly Dictionary<string, KernelProgrammer> bySession = new Dictionary<string, KernelProgrammer>();

        public KernelProgrammers(KernelServer server)
        {
            this.server = server;
        }

        public KernelProgrammer Get(string sessionName)
        {
            lock (bySession)
            {
                KernelProgrammer programmer;
                if (!bySession.TryGetValue(sessionName, out programmer))
                {
                    bySession[sessionName] = programmer = new KernelProgrammer(server, sessionName);
                    KernelCommands.MessagesByProducer[programmer.Producer] = new[] { "SceneChanged", "SnapshotsChanged" };
                }
                return programmer;
            }
        }

        public XElement ToXml()
        {
            lock (bySession)
                return new XElement("Programmers", bySession.Values.Select(c => new XElement("Programmer", new XAttribute("Session", c.SessionName),
                    c.Snapshots.Select(s => new XElement("Snapshot", new XAttribute("Name", s.Key), StoredValue.Write(s.Value.ToArray()))))));
        }

        public void Read(XElement element)
        {
            foreach (XElement p in element.Elements("Programmer"))
            {
                KernelProgrammer programmer = Get((string)p.Attribute("Session"));
                foreach (XElement s in p.Elements("Snapshot"))
                    programmer.Snapshots[(string)s.Attribute("Name")] = ((ProgrammerEntry[])StoredValue.Read(s.Value)).ToList();
            }
        }
    }

    /// <summary>One programmer value: a property of a device group (less the devices whose value was deleted).</summary>
    [Serializable]
    internal sealed class ProgrammerEntry
    {
        public string ID;
        public string GroupID;
        public string PropertyID;
        /// <summary>The name of the property: a preset's value goes to the property of the same name of another group.</summary>
        public string PropertyName;
        public object Value;
        public object RelativeValue;
        public NumericFannedValue Fade;
        public NumericFannedValue Delay;
        public EPropertyValueGroupHandling GroupHandling;
        public int GroupSize = 1;
        /// <summary>The name of the preset the value comes from, or null.</summary>
        public string FromPreset;
        public List<string> RemovedDevices = new List<string>();

        public ProgrammerEntry Copy()
        {
            ProgrammerEntry copy = (ProgrammerEntry)MemberwiseClone();
            copy.RemovedDevices = new List<string>(RemovedDevices);
            return copy;
        }
    }

    /// <summary>The programmer of one session.</summary>
    internal sealed class KernelProgrammer
    {
        private readonly KernelServer server;
        private readonly List<ProgrammerEntry> entries = new List<ProgrammerEntry>();
        private List<ProgrammerEntry> cleared = new List<ProgrammerEntry>();
        private int nextID = 1;
        // The values handed to the GUI per property: a property facade keeps the value it read until it is told to read it again,
        // so what was handed before that stays connected until the next time (a read of a disconnected value fails in the GUI).
        private readonly Dictionary<string, List<KernelPropertyValue>> handed = new Dictionary<string, List<KernelPropertyValue>>();
        private readonly Dictionary<string, List<KernelPropertyValue>> retired = new Dictionary<string, List<KernelPropertyValue>>();

        public KernelProgrammer(KernelServer server, string sessionName)
        {
            this.server = server;
            SessionName = sessionName;
        }

        public string SessionName { get; private set; }
        public string Producer { get { return "Programmer/" + SessionName; } }
        public EOutputMode OutputMode { get; set; }
        public ProgrammerFilterPredicate FilterPredicate { get; set; }
        public readonly Dictionary<string, List<ProgrammerEntry>> Snapshots = new Dictionary<string, List<ProgrammerEntry>>();

        /// <summary>The programmer of the session in the open project, or null without a project.</summary>
        public static KernelProgrammer Find(KernelServer server, string sessionName)
        {
            KernelProject project = server.ProjectManager.CurrentProject;
            return project == null ? null : project.Part(() => new KernelProgrammers(server)).Get(sessionName);
        }

        public static KernelProgrammer Get(KernelServer server, string sessionName)
        {
            KernelProgrammer programmer = Find(server, sessionName);
            if (programmer == null)
                throw new NotExistingException(null, "No project is open");
            return programmer;
        }

        #region Values

        public static IGUIDeviceGroup Group(KernelServer server, string groupID)
        {
            KernelDeviceState devices = KernelDeviceState.Of(server);
            IGUIDeviceGroup group = devices == null ? null : devices.Group(groupID);
            if (group == null)
                throw new NotExistingException(groupID, "The device group " + groupID + " does not exist");
            return group;
        }

        /// <summary>The group (or a session's selection), or null.</summary>
        public static IGUIDeviceGroup FindGroup(KernelServer server, string groupID)
        {
            KernelDeviceState devices = KernelDeviceState.Of(server);
            return devices == null ? null : devices.Group(groupID);
        }

        public static IGUIDeviceProperty Property(IGUIDeviceGroup group, string propertyID)
        {
            IGUIDeviceProperty property = group.GUIProperties.FirstOrDefault(c => c.ID == propertyID);
            if (property == null)
                throw new NotExistingException(propertyID, "The device group " + group.Name + " has no property " + propertyID);
            return property;
        }

        private ProgrammerEntry Find(string groupID, string propertyID)
        {
            lock (entries)
                return entries.FirstOrDefault(c => c.GroupID == groupID && c.PropertyID == propertyID);
        }

        /// <summary>The entry of the group's property (made if it isn't there yet), changed by <paramref name="change"/>.</summary>
        public void Set(string groupID, string propertyID, SceneEntryChangedMessage.EChangeType type, Action<ProgrammerEntry> change)
        {
            IGUIDeviceProperty property = Property(Group(server, groupID), propertyID);
            KernelDeviceState.Of(server).Keep(groupID);
            lock (entries)
            {
                ProgrammerEntry entry = Find(groupID, propertyID);
                if (entry == null)
                    entries.Add(entry = new ProgrammerEntry { ID = "E" + nextID++, GroupID = groupID, PropertyID = propertyID, PropertyName = property.Name });
                change(entry);
                // a value is set for all the group's devices: it replaces their older ones
                if (type == SceneEntryChangedMessage.EChangeType.VALUE)
                {
                    entry.RemovedDevices.Clear();
                    TakeOver(entry);
                }
            }
            Changed(type, propertyID);
        }

        public T Get<T>(string groupID, string propertyID, Func<ProgrammerEntry, T> read) where T : class
        {
            Property(Group(server, groupID), propertyID);
            ProgrammerEntry entry = Find(groupID, propertyID);
            return entry == null ? null : read(entry);
        }

        public IGUIPropertyValue Value(string groupID, string propertyID, bool relative)
        {
            // a group that a new or loaded project removed has no programmer value (a window may still read it)
            IGUIDeviceGroup group = FindGroup(server, groupID);
            if (group == null)
                return null;
            IGUIDeviceProperty property = Property(group, propertyID);
            // a group without a value of its own has the value of the entry that holds all its devices (a device has one value)
            ProgrammerEntry entry = Find(groupID, propertyID);
            lock (entries)
                entry = entry ?? entries.LastOrDefault(c => c.PropertyName == property.Name
                    && group.GUIDevices.Where(d => d.GUIProperties.Any(p => p.Name == property.Name)).All(d => Devices(c).Any(x => x.ID == d.ID)));
            // a property with an effect attached has a programmer value that lists it (without a relative value of its own if none was set)
            ReadOnlyCollection<AttachedAttachable> attached = KernelEffects.AttachedTo(server, SessionName, groupID, propertyID);
            if (entry == null && relative && attached.Count == 0)
                return null;
            // without a value set, the property's current value
            if (entry == null)
                return Hand(propertyID, new KernelPropertyValue(relative ? null : Fanned(property, property.CurrentOutputValue), property.MergedGUIPropertyType,
                    default(EPropertyValueGroupHandling), 1) { GUIValueAttachables = attached });
            return Hand(propertyID, new KernelPropertyValue(relative ? entry.RelativeValue : entry.Value, property.MergedGUIPropertyType, entry.GroupHandling, entry.GroupSize)
                { GUIValueAttachables = attached });
        }

        private KernelPropertyValue Hand(string propertyID, KernelPropertyValue value)
        {
            lock (handed)
            {
                List<KernelPropertyValue> values;
                if (!handed.TryGetValue(propertyID, out values))
                    handed[propertyID] = values = new List<KernelPropertyValue>();
                values.Add(value);
            }
            return value;
        }

        /// <summary>The GUI is told to read the property's value again: what it read before the last time is let go.</summary>
        private void Retire(string propertyID)
        {
            List<KernelPropertyValue> gone, values;
            lock (handed)
            {
                retired.TryGetValue(propertyID, out gone);
                retired.Remove(propertyID);
                if (handed.TryGetValue(propertyID, out values))
                    retired[propertyID] = values;
                handed.Remove(propertyID);
            }
            if (gone != null)
                gone.ForEach(v => System.Runtime.Remoting.RemotingServices.Disconnect(v));
        }

        /// <summary>A value as the GUI reads values of the property: a single colour, position, blades or number (of a property of
        /// plain values) as a fanned value of its type; an entry of a gobo property's list as its gobo; other values as they are.</summary>
        public static object Fanned(IGUIDeviceProperty property, object value)
        {
            if (value is KernelEnumGobo)
                return (LumosGobo)((KernelEnumGobo)value).Gobo;
            if (value is LumosColor)
                return ColorFannedValue.FromLumosColor((LumosColor)value);
            if (value is Position)
                return new PositionFannedValue(string.Empty, new[] { value });
            if (value is Blades)
                return BladesFannedValue.FromBlades((Blades)value);
            if (value is IConvertible && !(value is string) && property.MergedGUIPropertyType.Value == typeof(double))
                return new NumericFannedValue(string.Empty, new[] { value });
            return value;
        }

        public object Fanned(string groupID, string propertyID, object value)
        {
            return Fanned(Property(Group(server, groupID), propertyID), value);
        }

        /// <summary>Puts the entries into the programmer, in place of the values their devices had.</summary>
        public void Put(IEnumerable<ProgrammerEntry> put)
        {
            lock (entries)
                foreach (ProgrammerEntry e in put)
                {
                    ProgrammerEntry copy = e.Copy();
                    KernelDeviceState.Of(server).Keep(e.GroupID);
                    copy.ID = "E" + nextID++;
                    entries.Add(copy);
                    TakeOver(copy);
                }
            Changed(SceneEntryChangedMessage.EChangeType.DETAILS, null);
        }

        /// <summary>Copies of the entries that the filter lets pass (all without a filter).</summary>
        public List<ProgrammerEntry> Entries(ProgrammerFilterPredicate filter)
        {
            lock (entries)
                return entries.Where(e => filter == null || Devices(e).Any(d => filter.Matches(d.ID, e.PropertyID))).Select(e => e.Copy()).ToList();
        }

        /// <summary>The devices the entry holds a value for: those of its group that have its property, less those whose value was deleted.</summary>
        private IEnumerable<IGUIDevice> Devices(ProgrammerEntry e)
        {
            return Devices(server, e);
        }

        internal static IEnumerable<IGUIDevice> Devices(KernelServer server, ProgrammerEntry e)
        {
            IGUIDeviceGroup group = FindGroup(server, e.GroupID);
            return group == null ? new IGUIDevice[0] : group.GUIDevices.Where(d => !e.RemovedDevices.Contains(d.ID) && d.GUIProperties.Any(c => c.Name == e.PropertyName));
        }

        /// <summary>Each device keeps its newest value: the entry's devices leave the other entries of its property (one left without devices goes).</summary>
        private void TakeOver(ProgrammerEntry entry)
        {
            List<string> devices = Devices(entry).Select(d => d.ID).ToList();
            foreach (ProgrammerEntry e in entries.Where(c => c != entry && c.PropertyName == entry.PropertyName).ToList())
            {
                List<string> lost = Devices(e).Select(d => d.ID).Where(devices.Contains).ToList();
                e.RemovedDevices.AddRange(lost);
                if (lost.Count > 0 && !Devices(e).Any())
                    entries.Remove(e);
            }
        }

        #endregion

        #region Clear, delete, snapshots

        /// <summary>Clears the values (of these devices and this property only, if given); undoClearProgrammer brings them back.</summary>
        public void Clear(ICollection<string> deviceIDs, string propertyID)
        {
            lock (entries)
            {
                List<ProgrammerEntry> removed = entries.Where(e => (propertyID == null || e.PropertyID == propertyID)
                    && (deviceIDs == null || Devices(e).Any(d => deviceIDs.Contains(d.ID)))).ToList();
                entries.RemoveAll(removed.Contains);
                cleared = removed;
            }
            Changed(SceneEntryChangedMessage.EChangeType.DETAILS, null);
        }

        public void UndoClear()
        {
            List<ProgrammerEntry> restore;
            lock (entries)
            {
                restore = cleared.Where(e => !entries.Any(c => c.GroupID == e.GroupID && c.PropertyID == e.PropertyID)).ToList();
                entries.AddRange(restore);
                cleared = new List<ProgrammerEntry>();
            }
            Changed(SceneEntryChangedMessage.EChangeType.DETAILS, null);
        }

        /// <summary>Deletes the entry, or only the value of one of its devices; true if something was deleted.</summary>
        public bool Delete(string groupID, string deviceID, string entryID)
        {
            lock (entries)
            {
                ProgrammerEntry entry = entries.FirstOrDefault(c => c.ID == entryID && c.GroupID == groupID);
                if (entry == null)
                    return false;
                if (deviceID != null)
                {
                    if (entry.RemovedDevices.Contains(deviceID))
                        return false;
                    entry.RemovedDevices.Add(deviceID);
                }
                if (deviceID == null || !Devices(entry).Any())
                    entries.Remove(entry);
            }
            Changed(SceneEntryChangedMessage.EChangeType.DETAILS, null);
            return true;
        }

        public List<string> SnapshotNames
        {
            get
            {
                lock (Snapshots)
                    return Snapshots.Keys.ToList();
            }
        }

        public void WriteSnapshot(string name)
        {
            lock (Snapshots)
                Snapshots[name] = Entries(null);
            SnapshotsChanged();
        }

        public void LoadSnapshot(string name)
        {
            List<ProgrammerEntry> snapshot;
            lock (Snapshots)
                if (!Snapshots.TryGetValue(name, out snapshot))
                    throw new NotExistingException(name, "There is no programmer snapshot " + name);
            lock (entries)
            {
                entries.Clear();
                entries.AddRange(snapshot.Select(e => e.Copy()));
            }
            Changed(SceneEntryChangedMessage.EChangeType.DETAILS, null);
        }

        public void ClearSnapshots()
        {
            lock (Snapshots)
                Snapshots.Clear();
            SnapshotsChanged();
        }

        private void SnapshotsChanged()
        {
            KernelProject project = server.ProjectManager.CurrentProject;
            if (project != null)
                project.Dirty = true;
            server.Publish(new GenericMessage(Producer, "SnapshotsChanged", null, "Snapshots"));
        }

        /// <summary>A change of one property's value (or fade, delay, group handling) is told as such; any other as a change of the whole programmer.</summary>
        private void Changed(SceneEntryChangedMessage.EChangeType type, string propertyID)
        {
            // after a change of the whole programmer, the GUI's property facades (which keep the programmer value they read) read it again
            KernelDeviceState devices = KernelDeviceState.Of(server);
            if (devices != null && propertyID == null)
                foreach (IGUIDeviceProperty p in devices.Groups.Concat(new[] { devices.SelectedGroup(SessionName) }).Where(g => g != null).Distinct()
                    .SelectMany(g => g.GUIProperties))
                {
                    Retire(p.ID);
                    foreach (string cached in new[] { "ProgrammerPropValue", "ProgrammerValue", "ProgrammerFade", "ProgrammerDelay" })
                        server.Publish(new PropertyChangedMessage("CacheManager", p.FQN) { FQN = p.FQN, Name = cached });
                }
            if (propertyID == null)
                server.Publish(new GenericMessage(Producer, "SceneChanged", null, "SceneChanged"));
            else
                server.Publish(new SceneEntryChangedMessage(Producer, "SceneChanged") { Type = type, PropertyID = propertyID });
        }

        #endregion

        /// <summary>The values (or fades or delays) of the programmer per group and property, with the devices of each group.</summary>
        public GroupState[] State(EViewMode viewMode)
        {
            var states = new List<GroupState>();
            foreach (ProgrammerEntry e in Entries(null))
            {
                IGUIDeviceGroup group = FindGroup(server, e.GroupID);
                IGUIDeviceProperty property = group == null ? null : group.GUIProperties.FirstOrDefault(c => c.ID == e.PropertyID);
                if (property == null)
                    continue;
                object value = viewMode == EViewMode.FADE ? e.Fade : viewMode == EViewMode.DELAY ? (object)e.Delay : e.Value;
                string propertyName = property.DisplayName ?? property.Name;
                states.Add(new GroupState
                {
                    ID = group.ID, Name = group.Name, GroupID = group.ID, GroupName = group.Name, PropertyName = propertyName, EntryID = e.ID,
                    Value = value, FromPreset = e.FromPreset, PropertyType = property.PropertyType, Temporary = group.Temporary,
                    DeviceStates = Devices(e).Select(d => new DeviceState
                    {
                        ID = d.ID, Name = d.Name, GroupID = group.ID, GroupName = group.Name, PropertyName = propertyName, EntryID = e.ID,
                        Value = value, FromPreset = e.FromPreset, PropertyType = property.PropertyType
                    }).ToArray()
                });
            }
            return states.ToArray();
        }
    }

    /// <summary>A programmer value as the GUI reads it (a copy of the entry when it was read; the GUI holds a reference, as it can't load this assembly;
    /// the programmer lets it go, see KernelProgrammer.Retire).</summary>
    public sealed class KernelPropertyValue : MarshalByRefObject, IGUIPropertyValue
    {
        public KernelPropertyValue(object value, IGUIPropertyType type, EPropertyValueGroupHandling groupHandling, int groupSize)
        {
            GUIValue = value;
            GUIType = type;
            GUIGroupHandling = groupHandling;
            GUIFanningGroupSize = groupSize;
        }

        public object GUIValue { get; private set; }
        public IGUIPropertyType GUIType { get; private set; }
        public ReadOnlyCollection<AttachedAttachable> GUIValueAttachables { get; internal set; } = new List<AttachedAttachable>().AsReadOnly();
        public bool IsReadOnly { get { return false; } }
        public EPropertyValueGroupHandling GUIGroupHandling { get; private set; }
        public int GUIFanningGroupSize { get; private set; }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>A value of the programmer or of a preset (a copy of it when the GUI read the entries).</summary>
    public sealed class KernelSceneEntry : MarshalByRefObject, IGUISceneEntry
    {
        private readonly KernelServer server;
        private readonly ProgrammerEntry entry;

        internal KernelSceneEntry(KernelServer server, string containerFQN, ProgrammerEntry entry)
        {
            this.server = server;
            this.entry = entry;
            ID = entry.ID;
            FQN = containerFQN + "/" + entry.ID;
        }

        public string ID { get; private set; }
        public string FQN { get; private set; }
        internal ProgrammerEntry Entry { get { return entry; } }
        public event PropertyChangedEvent PropertyChanged;
        public ESceneEntryType Type { get { return ESceneEntryType.Device; } }
        public EPresetType? GUIPresetType { get { return null; } }
        public NumericFannedValue GUIDelay { get { return entry.Delay; } set { entry.Delay = value; } }
        public NumericFannedValue GUIFade { get { return entry.Fade; } set { entry.Fade = value; } }
        public IReadOnlyDictionary<string, long> GUIDeviceDelay { get { return new Dictionary<string, long>(); } }
        public IReadOnlyDictionary<string, long> GUIDeviceFade { get { return new Dictionary<string, long>(); } }
        public bool SetDeviceDelay(string deviceID, long? delay) { return false; }
        public bool SetDeviceFade(string deviceID, long? fade) { return false; }

        public IGUIDeviceGroup GUIDeviceGroup
        {
            get { return KernelProgrammer.FindGroup(server, entry.GroupID); }
        }

        public IGUIDeviceProperty GUIDeviceProperty
        {
            get { IGUIDeviceGroup g = GUIDeviceGroup; return g == null ? null : g.GUIProperties.FirstOrDefault(c => c.ID == entry.PropertyID); }
        }

        public IGUIPropertyValue GUIPropertyValue
        {
            get { IGUIDeviceProperty p = GUIDeviceProperty; return new KernelPropertyValue(entry.Value, p == null ? null : p.MergedGUIPropertyType, entry.GroupHandling, entry.GroupSize); }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>The programmer of a session as a scene: it keeps the fades and delays the GUI sets (its values are in KernelProgrammer).</summary>
    public sealed class KernelProgrammerScene : MarshalByRefObject, IGUIScene
    {
        private readonly KernelServer server;
        private readonly string sessionName;
        private NumericFannedValue delay = Zero(), delayDown = Zero(), fade = Zero(), fadeDown = Zero();

        internal KernelProgrammerScene(KernelServer server, string sessionName)
        {
            this.server = server;
            this.sessionName = sessionName;
            ID = "Programmer/" + sessionName;
            FQN = "/Session/" + sessionName + "/Programmer/Scene";
            Name = "Programmer";
        }

        public string ID { get; private set; }
        public string FQN { get; private set; }
        public event PropertyChangedEvent PropertyChanged;

        public string Name { get; set; }
        public NumericFannedValue GUIDelay { get { return delay; } set { delay = Changed("GUIDelay", value); } }
        public NumericFannedValue GUIDelayDown { get { return delayDown; } set { delayDown = Changed("GUIDelayDown", value); } }
        public NumericFannedValue GUIFade { get { return fade; } set { fade = Changed("GUIFade", value); } }
        public NumericFannedValue GUIFadeDown { get { return fadeDown; } set { fadeDown = Changed("GUIFadeDown", value); } }

        private static NumericFannedValue Zero()
        {
            return new NumericFannedValue(string.Empty, new object[] { 0.0 });
        }

        /// <summary>Tells the GUI's scene facade (which keeps what it read) the new value.</summary>
        private NumericFannedValue Changed(string property, NumericFannedValue value)
        {
            value = value ?? Zero();
            server.Publish(new PropertyChangedMessage("CacheManager", FQN) { FQN = FQN, Name = property, NewValue = value });
            server.Publish(new SceneEntryChangedMessage("Programmer/" + sessionName, "SceneChanged")
            {
                Type = property.StartsWith("GUIFade") ? SceneEntryChangedMessage.EChangeType.FADE : SceneEntryChangedMessage.EChangeType.DELAY
            });
            return value;
        }

        /// <summary>The values of the programmer (as the programmer filter lists them).</summary>
        public ReadOnlyCollection<IGUISceneEntry> GUISceneEntrys
        {
            get
            {
                KernelProgrammer programmer = KernelProgrammer.Find(server, sessionName);
                return (programmer == null ? new List<IGUISceneEntry>() : programmer.Entries(null).Select(e => (IGUISceneEntry)new KernelSceneEntry(server, FQN, e)).ToList()).AsReadOnly();
            }
        }

        public SceneNumber GUINumber { get; set; }
        public string GUIComment { get; set; }
        public TriggerValue GUITriggerValue { get; set; }
        public bool GUISceneEnabled { get; set; }
        public bool GUIAutoprepareEnabled { get; set; }
        public bool TakeFades { get; set; }

        // The programmer is not played, so it has no index, type or timing.
        public int SceneIndex { get { return -1; } }
        public ESceneType Type { get { return default(ESceneType); } }
        public long SceneDurationLeft { get { return 0; } }
        public long SceneFadeTimeLeft { get { return 0; } }
        public long SceneDelayTimeLeft { get { return 0; } }
        public long AbsoluteStartTime { get { return 0; } }
        public long AbsoluteFadeTime { get { return 0; } }
        public long AbsoluteDelayTime { get { return 0; } }
        public double FadePercent { get { return 0; } }
        public long MsToWait { get { return 0; } }
        public string WaitText { get { return null; } }
        public ESceneWaitField LastWaitField { get { return default(ESceneWaitField); } }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

}
