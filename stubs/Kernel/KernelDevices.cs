// Stand-in for the kernel server (Lumos.exe): its device manager ("/DeviceManager") with the project's devices,
// sub-devices and device groups, the device definitions (DDF) it knows ("/DeviceManager/AvailableDevices",
// "/DeviceManager/ErrorDevices"), the power sources ("/Electricity/PowerSources"), the gobo affinity lists
// ("/Affinity/...") and each session's selected device group ("/Session/<name>/SelectedDeviceGroup"). A device
// definition is a plain XML file (DDF/*.xml beside Lumos.exe, and the DDFs the GUI uploads into the kernel's
// profile folder DDF/): <DeviceDefinition Vendor Model Mode Type Author Channels [SubDevice] [Watts]> with one
// <Property Name Type(EPropertyType) Channel [Layout]> per property (a GOBO property lists its <Gobo Name [Open]/>;
// Layout: a MATRIX's "rows,columns", a RADIX's segments per ring from the centre, e.g. "1,8"),
// and one <Procedure Name [SingleExecution]/> per procedure the device offers.
//
// Shape the other areas of the stand-in build on:
//   KernelDeviceState.Of(server)            the current project's devices and groups (null without a project)
//   state.Device(id) / state.Group(id)      a device or sub-device / a group (also a session's temporary selection) by ID
//   state.Devices / state.Groups            the top-level devices / the project's (non-temporary) groups, in order
//   state.SelectedGroup(sessionName)        the group the session selected last (null if none)
//   KernelDevice.Properties, KernelDeviceGroup.GUIProperties: KernelDeviceProperty (ID, PropertyType,
//   OutputValue: the value shown as CurrentOutputValue; INTENSITY double 0..100, COLOR LumosColor,
//   POSITION Position, GOBO LumosGobo, MATRIX Matrix, RADIX Radix, BLADES Blades, others double).
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Devices;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.DeviceProperties.SubProperties;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Electricity;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.HAL;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Project;
using org.symefen.lumos.Kernel.PropertyType;
using org.symefen.lumos.Kernel.PropertyValue;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using org.symefen.lumos.Kernel.Resource;

namespace Lumos.Kernel.StandIn
{
    public sealed partial class KernelCommands
    {
        partial void RegisterDevices()
        {
            KernelDeviceManager dm = server.DeviceManager;
            dm.Server = server;
            MessagesByProducer[KernelDeviceManager.PRODUCER] = new[] { "DeviceChanged", "SubDeviceChanged", "DeviceGroupChanged" };
            Func<KernelDeviceState> state = () =>
            {
                KernelDeviceState s = KernelDeviceState.Of(server);
                if (s == null)
                    throw new NotExistingException(null, "No project is loaded");
                return s;
            };

            AddLookup("/DeviceManager/AvailableDevices", (s, p) => dm.Definitions().Where(d => d.Metadata != null).Select(d => d.Metadata).ToList().AsReadOnly());
            AddLookup("/DeviceManager/ErrorDevices", (s, p) => dm.Definitions().Where(d => d.Metadata == null).Select(d => d.FileName).ToList().AsReadOnly());
            // Devices, sub-devices and groups by their FQN (the GUI looks sub-devices up with the path as parameter).
            AddLookupBelow("/DeviceManager/", (s, rest, p) => KernelDeviceState.Of(server)?.ByFQN("/DeviceManager/" + rest));
            AddLookup("", (s, p) => p.Length > 0 && p[0] is string ? state().ByFQN((string)p[0]) : null);

            AddCommand("createDevice", false, Params("metadata", typeof(DeviceMetadata)), (s, p) => state().CreateDevice(dm.Definition(Arg<DeviceMetadata>(p, 0)), null));
            AddCommand("createSubDevice", false, Params("metadata", typeof(DeviceMetadata), "parentID", typeof(string)),
                (s, p) => state().CreateDevice(dm.Definition(Arg<DeviceMetadata>(p, 0)), Arg<string>(p, 1)));
            AddCommand("deleteDevice", false, Params("deviceID", typeof(string)), (s, p) => state().DeleteDevice(Arg<string>(p, 0)));
            AddCommand("deleteSubDevice", false, Params("subDeviceID", typeof(string), "parentID", typeof(string)), (s, p) => state().DeleteDevice(Arg<string>(p, 0)));
            AddCommand("replaceDevice", false, Params("deviceID", typeof(string), "replacementID", typeof(string)), (s, p) => state().ReplaceDevice(Arg<string>(p, 0), Arg<string>(p, 1)));
            AddCommand("createDeviceGroup", false, new org.symefen.lumos.Kernel.Command.CommandParameterList(), (s, p) => state().CreateGroup(false).ID);
            AddCommand("copyDeviceGroup", false, Params("groupID", typeof(string)), (s, p) => state().CopyGroup(Arg<string>(p, 0)));
            AddCommand("deleteDeviceGroup", false, Params("groupID", typeof(string)), (s, p) => state().DeleteGroup(Arg<string>(p, 0)));
            AddCommand("addDeviceToDeviceGroup", false, Params("groupID", typeof(string), "ids", typeof(string[])), (s, p) => state().AddToGroup(Arg<string>(p, 0), Arg<string[]>(p, 1)));
            AddCommand("deleteDeviceFromDeviceGroup", false, Params("groupID", typeof(string), "ids", typeof(string[])), (s, p) => state().RemoveFromGroup(Arg<string>(p, 0), Arg<string[]>(p, 1)));
            AddCommand("moveDeviceInDeviceGroup", false, Params("groupID", typeof(string), "id", typeof(string), "position", typeof(int)),
                (s, p) => state().MoveInGroup(Arg<string>(p, 0), Arg<string>(p, 1), Arg<int>(p, 2)));
            AddCommand("moveDevicesInDeviceGroup", false, Params("groupID", typeof(string), "ids", typeof(string[])), (s, p) => state().OrderGroup(Arg<string>(p, 0), Arg<string[]>(p, 1)));
            AddCommand("createSelectedDeviceGroup", false, Params("sessionName", typeof(string), "ids", typeof(string[]), "unused", typeof(object)),
                (s, p) => state().Select(Arg<string>(p, 0), p.Length > 1 ? p[1] as string[] : null));
            AddSessionLookup("/SelectedDeviceGroup", (asking, owner, p) => KernelDeviceState.Of(server)?.SelectedGroup(owner.Name));

            AddLookup("/Electricity/PowerSources", (s, p) => state().PowerSources.ToArray());
            AddCommand("AddOrUpdatePowerSource", false, Params("powerSource", typeof(PowerSource)), (s, p) => state().AddOrUpdatePowerSource(Arg<PowerSource>(p, 0)));
            AddCommand("DeletePowerSource", false, Params("powerSourceID", typeof(string)), (s, p) => state().DeletePowerSource(Arg<string>(p, 0)));

            AddLookup("/Affinity/AffinityClass/Gobo/ReferenceList", (s, p) => dm.Gobos().AsReadOnly());
            AddLookupBelow("/Affinity/AffinityClass/Gobo/AffinityList/", (s, rest, p) => state().AffinityList(dm.Gobos(), rest));
            AddCommand("moveAffinityObject", true, Params("affinityClass", typeof(string), "reference", typeof(string), "item", typeof(string), "position", typeof(int)),
                (s, p) => { state().MoveAffinity(dm.Gobos(), Arg<string>(p, 1), Arg<string>(p, 2), Arg<int>(p, 3)); return null; });
            AddCommand("resetAffinityList", true, Params("affinityClass", typeof(string), "reference", typeof(string)),
                (s, p) => { state().ResetAffinity(dm.Gobos(), Arg<string>(p, 1)); return null; });

            ProjectFile.AddSection("Devices", project => project.Part(() => new KernelDeviceState(server, project)).Write(),
                (project, element) => project.Part(() => new KernelDeviceState(server, project)).Read(element, dm));
        }
    }

    /// <summary>The device manager: the current project's devices and groups; it keeps the blackout, freeze and fog control states the GUI sets.</summary>
    public sealed class KernelDeviceManager : MarshalByRefObject, IGUIDeviceManager
    {
        public const string PRODUCER = "DeviceManager";
        public const string DDF_FOLDER = "DDF";

        internal KernelServer Server { get; set; }

        public ReadOnlyCollection<IGUIDevice> GUIDevices
        {
            get
            {
                KernelDeviceState s = KernelDeviceState.Of(Server);
                return (s == null ? new List<IGUIDevice>() : s.Devices.Cast<IGUIDevice>().ToList()).AsReadOnly();
            }
        }

        public ReadOnlyCollection<IGUIDeviceGroup> GUIDeviceGroups
        {
            get
            {
                KernelDeviceState s = KernelDeviceState.Of(Server);
                return (s == null ? new List<IGUIDeviceGroup>() : s.Groups.Cast<IGUIDeviceGroup>().ToList()).AsReadOnly();
            }
        }

        public bool Blackout { get; set; }
        public bool Freeze { get; set; }

        /// <summary>The fog control state the GUI set last, null before.</summary>
        public EFogControlState? FogControlState { get; private set; }

        public void SetFogControlState(EFogControlState state)
        {
            FogControlState = state;
        }

        /// <summary>The definitions shipped beside Lumos.exe and those in the kernel's profile (uploaded by the GUI), read anew each time.</summary>
        internal List<DeviceDefinition> Definitions()
        {
            var files = new Dictionary<string, KeyValuePair<string, EDDFSource>>(StringComparer.OrdinalIgnoreCase);
            foreach (var folder in new[] { new KeyValuePair<string, EDDFSource>(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, DDF_FOLDER), EDDFSource.INSTALLED),
                new KeyValuePair<string, EDDFSource>(Path.Combine(FileDatasourceConstants.LUMOS_PROFILE_PATH_KERNEL, DDF_FOLDER), EDDFSource.USER) })
                if (Directory.Exists(folder.Key))
                    foreach (string f in Directory.GetFiles(folder.Key))
                        files[Path.GetFileName(f)] = new KeyValuePair<string, EDDFSource>(f, folder.Value);
            return files.OrderBy(f => f.Key).Select(f => DeviceDefinition.Read(f.Key, f.Value.Key, f.Value.Value)).ToList();
        }

        /// <summary>The definition of this metadata's DDF file.</summary>
        /// <exception cref="XmlParseException">if the file is no definition</exception>
        internal DeviceDefinition Definition(DeviceMetadata metadata)
        {
            DeviceDefinition d = Definitions().FirstOrDefault(c => string.Equals(c.FileName, metadata == null ? null : metadata.XmlFile, StringComparison.OrdinalIgnoreCase));
            if (d == null)
                throw new NotExistingException(metadata == null ? null : metadata.XmlFile, "There is no device definition " + (metadata == null ? null : metadata.XmlFile));
            if (d.Metadata == null)
                throw d.Error;
            return d;
        }

        /// <summary>The gobos of all definitions, each name once (the affinity reference list).</summary>
        internal List<Gobo> Gobos()
        {
            return Definitions().Where(d => d.Metadata != null).SelectMany(d => d.Properties).SelectMany(p => p.Gobos)
                .GroupBy(g => g.GoboName).Select(g => g.First()).ToList();
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>A device definition read from a DDF file; Metadata is null (and Error set) if the file is no definition.</summary>
    internal sealed class DeviceDefinition
    {
        public string FileName;
        /// <summary>The library file it was read from; null for a project's copy.</summary>
        public string FilePath;
        public DeviceMetadata Metadata;
        public XmlParseException Error;
        public string Type;
        public string Author;
        public double Watts;
        public List<PropertyDefinition> Properties = new List<PropertyDefinition>();
        public List<ProcedureMetadata> Procedures = new List<ProcedureMetadata>();

        internal sealed class PropertyDefinition
        {
            public string Name;
            public EPropertyType Type;
            public int Channel;
            public List<Gobo> Gobos = new List<Gobo>();
            public int[] Layout;
        }

        /// <param name="data">the file's content, if it is no library file (a project's copy)</param>
        public static DeviceDefinition Read(string fileName, string path, EDDFSource source, byte[] data = null)
        {
            var d = new DeviceDefinition { FileName = fileName, FilePath = path };
            try
            {
                XElement root = (data == null ? XDocument.Load(path, LoadOptions.SetLineInfo) : XDocument.Load(new MemoryStream(data), LoadOptions.SetLineInfo)).Root;
                if (root == null || root.Name != "DeviceDefinition")
                    throw new XmlParseException(fileName, "The root element is no DeviceDefinition", new[] { 1 });
                d.Type = (string)root.Attribute("Type");
                d.Author = (string)root.Attribute("Author");
                d.Watts = (double?)root.Attribute("Watts") ?? 0;
                foreach (XElement p in root.Elements("Property"))
                {
                    EPropertyType type;
                    if (!Enum.TryParse((string)p.Attribute("Type"), out type))
                        throw new XmlParseException(fileName, "Unknown property type " + (string)p.Attribute("Type"), new[] { ((IXmlLineInfo)p).LineNumber });
                    var pd = new PropertyDefinition { Name = (string)p.Attribute("Name") ?? type.ToString(), Type = type, Channel = (int?)p.Attribute("Channel") ?? 0,
                        Layout = ((string)p.Attribute("Layout") ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(int.Parse).ToArray() };
                    pd.Gobos.AddRange(p.Elements("Gobo").Select(g => new Gobo { ID = (string)g.Attribute("Name"), GoboName = (string)g.Attribute("Name"), Caption = (string)g.Attribute("Name"), IsOpen = (bool?)g.Attribute("Open") ?? false }));
                    d.Properties.Add(pd);
                }
                d.Procedures.AddRange(root.Elements("Procedure").Select(p => new ProcedureMetadata { Name = (string)p.Attribute("Name"), SingleExecution = (bool?)p.Attribute("SingleExecution") ?? false }));
                d.Metadata = new DeviceMetadata((string)root.Attribute("Vendor"), (string)root.Attribute("Model"), (string)root.Attribute("Mode"),
                    (int?)root.Attribute("Channels") ?? 0, fileName, source, (string)root.Attribute("Comment")) { SubDevice = (bool?)root.Attribute("SubDevice") ?? false };
            }
            catch (XmlParseException e)
            {
                d.Error = e;
            }
            catch (Exception e) when (e is XmlException || e is FormatException || e is IOException)
            {
                var x = e as XmlException;
                d.Error = new XmlParseException(fileName, e.Message, x != null ? new[] { x.LineNumber } : new int[0]);
            }
            return d;
        }
    }

    /// <summary>What the device manager keeps in a project: devices, groups, power sources, affinity lists, selections.</summary>
    public sealed class KernelDeviceState
    {
        private readonly KernelServer server;
        private readonly KernelProject project;
        private readonly List<KernelDevice> devices = new List<KernelDevice>();
        private readonly List<KernelDeviceGroup> groups = new List<KernelDeviceGroup>();
        private readonly Dictionary<string, KernelDeviceGroup> selections = new Dictionary<string, KernelDeviceGroup>();
        private readonly Dictionary<string, KernelDeviceGroup> retiredSelections = new Dictionary<string, KernelDeviceGroup>();
        // selections that programmer values (and so presets and cues) name: kept with the project
        private readonly List<KernelDeviceGroup> kept = new List<KernelDeviceGroup>();
        private readonly List<PowerSource> powerSources = new List<PowerSource>();
        // reference gobo name -> the other gobos' names in affinity order (only lists the user changed)
        private readonly Dictionary<string, List<string>> affinities = new Dictionary<string, List<string>>();

        internal KernelDeviceState(KernelServer server, KernelProject project)
        {
            this.server = server;
            this.project = project;
            ProjectDefinitions = new ProjectDefinitions(this);
        }

        /// <summary>The copies of the definitions the devices use, kept with the project.</summary>
        internal ProjectDefinitions ProjectDefinitions { get; private set; }

        /// <summary>The devices and groups of the current project, or null without a project.</summary>
        public static KernelDeviceState Of(KernelServer server)
        {
            KernelProject p = server == null ? null : server.ProjectManager.CurrentProject;
            return p == null ? null : p.Part(() => new KernelDeviceState(server, p));
        }

        internal KernelServer Server { get { return server; } }

        public IList<KernelDevice> Devices
        {
            get { lock (this) return devices.ToList(); }
        }

        public IList<KernelDeviceGroup> Groups
        {
            get { lock (this) return groups.ToList(); }
        }

        internal IEnumerable<PowerSource> PowerSources
        {
            get { lock (this) return powerSources.ToList(); }
        }

        /// <summary>A device or sub-device by ID, or null.</summary>
        public KernelDevice Device(string id)
        {
            lock (this)
                return devices.Concat(devices.SelectMany(d => d.SubDevices)).FirstOrDefault(d => d.ID == id);
        }

        /// <summary>A group (also a temporary selection) by ID, or null.</summary>
        public KernelDeviceGroup Group(string id)
        {
            lock (this)
                return groups.Concat(selections.Values).Concat(retiredSelections.Values).Concat(kept).FirstOrDefault(g => g.ID == id);
        }

        public KernelDeviceGroup SelectedGroup(string sessionName)
        {
            lock (this)
            {
                KernelDeviceGroup g;
                selections.TryGetValue(sessionName ?? string.Empty, out g);
                return g == null || (!g.Temporary && !groups.Contains(g)) ? null : g;
            }
        }

        internal object ByFQN(string fqn)
        {
            lock (this)
            {
                foreach (KernelDevice d in devices.Concat(devices.SelectMany(c => c.SubDevices)))
                {
                    if (d.FQN == fqn)
                        return d;
                    KernelDeviceProperty p = d.Properties.FirstOrDefault(c => c.FQN == fqn);
                    if (p != null)
                        return p;
                }
                return groups.Concat(selections.Values).Concat(retiredSelections.Values).Concat(kept).FirstOrDefault(g => g.FQN == fqn);
            }
        }

        private void Changed()
        {
            project.Dirty = true;
        }

        internal void Publish(IMessage m)
        {
            server.Publish(m);
        }

        private void DeviceMessage(string messageID, string id, string parentID, AbstractChangedMessage.EChangeType type)
        {
            Publish(new DeviceChangedMessage(KernelDeviceManager.PRODUCER, messageID) { ID = id, ParentID = parentID, Type = type });
        }

        private static void Collection(KernelObject owner, string name, EListChangeType type, IList<string> ids, IList<int> indexes, int?[] sources = null)
        {
            owner.Publish(new CollectionPropertyChangedMessage("CacheManager", owner.FQN)
            {
                FQN = owner.FQN, Name = name, Type = type, CollectionIDs = ids.ToArray(), CollectionIndexes = indexes.ToArray(),
                CollectionSourceIndexes = sources ?? new int?[ids.Count]
            });
        }

        #region Devices

        internal string CreateDevice(DeviceDefinition definition, string parentID)
        {
            definition = ProjectDefinitions.Definition(definition.FileName) ?? definition;
            ProjectDefinitions.Keep(definition);
            KernelDevice device;
            lock (this)
            {
                KernelDevice parent = null;
                if (parentID != null && (parent = Device(parentID)) == null)
                    throw new NotExistingException(parentID, "There is no device " + parentID);
                string id = Guid.NewGuid().ToString();
                uint number = parent != null ? (uint)parent.SubDevices.Count + 1 : devices.Select(d => d.Number).DefaultIfEmpty(0u).Max() + 1;
                device = new KernelDevice(this, id, definition, parent, number);
                if (parent != null)
                    parent.SubDevices.Add(device);
                else
                    devices.Add(device);
            }
            Changed();
            if (device.GUIParentDevice != null)
            {
                var parent = (KernelDevice)device.GUIParentDevice;
                Collection(parent, "SubDevices", EListChangeType.ADD, new[] { device.ID }, new[] { parent.SubDevices.IndexOf(device) });
                DeviceMessage("SubDeviceChanged", device.ID, parent.ID, AbstractChangedMessage.EChangeType.ADDED);
            }
            else
                DeviceMessage("DeviceChanged", device.ID, null, AbstractChangedMessage.EChangeType.ADDED);
            server.Log("Device {0} ({1}) created", device.ID, definition.FileName);
            return device.ID;
        }

        internal bool DeleteDevice(string id)
        {
            KernelDevice device = Device(id);
            if (device == null)
                return false;
            List<KernelDeviceGroup> holding;
            lock (this)
                holding = groups.Concat(selections.Values).Concat(kept).Where(g => g.Members.Contains(device)).ToList();
            foreach (KernelDeviceGroup g in holding)
                RemoveFromGroup(g.ID, new[] { id });
            lock (this)
                foreach (PowerSource ps in powerSources.SelectMany(Traverse))
                    ps.RemoveConsumer(id);
            var parent = (KernelDevice)device.GUIParentDevice;
            if (parent != null)
            {
                int index = parent.SubDevices.IndexOf(device);
                lock (this)
                    parent.SubDevices.Remove(device);
                Collection(parent, "SubDevices", EListChangeType.REMOVE, new[] { id }, new[] { index });
                DeviceMessage("SubDeviceChanged", id, parent.ID, AbstractChangedMessage.EChangeType.REMOVED);
            }
            else
            {
                foreach (KernelDevice sub in device.SubDevices.ToList())
                    DeleteDevice(sub.ID);
                lock (this)
                    devices.Remove(device);
                DeviceMessage("DeviceChanged", id, null, AbstractChangedMessage.EChangeType.REMOVED);
            }
            device.Dispose();
            Changed();
            return true;
        }

        /// <summary>The replacement takes the device's place in the groups and power sources; then the device is deleted.</summary>
        internal bool ReplaceDevice(string id, string replacementID)
        {
            KernelDevice device = Device(id), replacement = Device(replacementID);
            if (device == null || replacement == null || device == replacement)
                return false;
            List<KernelDeviceGroup> holding;
            lock (this)
                holding = groups.Where(g => g.Members.Contains(device)).ToList();
            foreach (KernelDeviceGroup g in holding)
            {
                int index;
                lock (this)
                {
                    index = g.Members.IndexOf(device);
                    if (!g.Members.Contains(replacement))
                        g.Members[index] = replacement;
                    else
                        g.Members.RemoveAt(index);
                }
                MembersChanged(g, EListChangeType.REMOVE, new[] { id }, new[] { index });
                if (g.Members.IndexOf(replacement) == index)
                    MembersChanged(g, EListChangeType.ADD, new[] { replacementID }, new[] { index });
            }
            lock (this)
                foreach (PowerSource ps in powerSources.SelectMany(Traverse).Where(c => c.Consumers.Contains(id)))
                {
                    ps.RemoveConsumer(id);
                    ps.AddConsumer(replacementID, 0);
                }
            server.Log("Device {0} replaced by {1}", id, replacementID);
            return DeleteDevice(id);
        }

        #endregion

        #region Groups

        internal KernelDeviceGroup CreateGroup(bool temporary, string id = null)
        {
            KernelDeviceGroup g;
            lock (this)
            {
                g = new KernelDeviceGroup(this, id ?? Guid.NewGuid().ToString(), temporary, groups.Select(c => c.Number).DefaultIfEmpty(0u).Max() + 1);
                if (!temporary)
                    groups.Add(g);
            }
            if (!temporary)
            {
                Changed();
                DeviceMessage("DeviceGroupChanged", g.ID, null, AbstractChangedMessage.EChangeType.ADDED);
            }
            return g;
        }

        private KernelDeviceGroup ExistingGroup(string id)
        {
            KernelDeviceGroup g = Group(id);
            if (g == null)
                throw new NotExistingException(id, "There is no device group " + id);
            return g;
        }

        internal string CopyGroup(string id)
        {
            KernelDeviceGroup source = ExistingGroup(id);
            KernelDeviceGroup copy = CreateGroup(false);
            copy.CopyFrom(source);
            AddToGroup(copy.ID, source.Members.Select(m => m.ID).ToArray());
            return copy.ID;
        }

        internal bool DeleteGroup(string id)
        {
            KernelDeviceGroup g = Group(id);
            if (g == null || g.Temporary)
                return false;
            List<KernelDeviceGroup> holding;
            lock (this)
                holding = groups.Concat(selections.Values).Concat(kept).Where(c => c.Members.Contains(g)).ToList();
            foreach (KernelDeviceGroup other in holding)
                RemoveFromGroup(other.ID, new[] { id });
            lock (this)
                groups.Remove(g);
            DeviceMessage("DeviceGroupChanged", id, null, AbstractChangedMessage.EChangeType.REMOVED);
            g.Dispose();
            Changed();
            return true;
        }

        /// <summary>Adds the devices and groups (by ID) that are not yet members; a group can't hold itself or a group that holds it.</summary>
        internal bool AddToGroup(string groupID, string[] ids)
        {
            KernelDeviceGroup g = ExistingGroup(groupID);
            var added = new List<string>();
            var indexes = new List<int>();
            lock (this)
                foreach (string id in ids ?? new string[0])
                {
                    KernelObject member = (KernelObject)Device(id) ?? Group(id);
                    var memberGroup = member as KernelDeviceGroup;
                    if (member == null || g.Members.Contains(member) || (memberGroup != null && (memberGroup == g || memberGroup.Contains(g))))
                        continue;
                    g.Members.Add(member);
                    added.Add(id);
                    indexes.Add(g.Members.Count - 1);
                }
            if (added.Count == 0)
                return false;
            MembersChanged(g, EListChangeType.ADD, added, indexes);
            return true;
        }

        internal bool RemoveFromGroup(string groupID, string[] ids)
        {
            KernelDeviceGroup g = ExistingGroup(groupID);
            var removed = new List<string>();
            var indexes = new List<int>();
            lock (this)
                foreach (string id in ids ?? new string[0])
                {
                    int index = g.Members.FindIndex(m => m.ID == id);
                    if (index < 0)
                        continue;
                    g.Members.RemoveAt(index);
                    removed.Add(id);
                    indexes.Add(index);
                }
            if (removed.Count == 0)
                return false;
            MembersChanged(g, EListChangeType.REMOVE, removed, indexes);
            return true;
        }

        internal bool MoveInGroup(string groupID, string id, int position)
        {
            KernelDeviceGroup g = ExistingGroup(groupID);
            int from;
            lock (this)
            {
                from = g.Members.FindIndex(m => m.ID == id);
                if (from < 0 || position < 0 || position >= g.Members.Count || position == from)
                    return false;
                KernelObject m = g.Members[from];
                g.Members.RemoveAt(from);
                g.Members.Insert(position, m);
            }
            MembersChanged(g, EListChangeType.MOVE, new[] { id }, new[] { position }, new int?[] { from });
            return true;
        }

        /// <summary>Puts the named members first, in the given order; the others follow in their order.</summary>
        internal bool OrderGroup(string groupID, string[] ids)
        {
            KernelDeviceGroup g = ExistingGroup(groupID);
            List<string> order;
            lock (this)
            {
                var first = (ids ?? new string[0]).Select(id => g.Members.FirstOrDefault(m => m.ID == id)).Where(m => m != null).Distinct().ToList();
                var rest = g.Members.Where(m => !first.Contains(m)).ToList();
                g.Members.Clear();
                g.Members.AddRange(first.Concat(rest));
                order = g.Members.Select(m => m.ID).ToList();
            }
            // An ADD of members that are there moves them to the given indexes.
            MembersChanged(g, EListChangeType.ADD, order, Enumerable.Range(0, order.Count).ToList());
            return true;
        }

        private void MembersChanged(KernelDeviceGroup g, EListChangeType type, IList<string> ids, IList<int> indexes, int?[] sources = null)
        {
            if (!g.Temporary)
                Changed();
            Collection(g, DeviceGroupConstants.PropertyName_DevicesAndGroups, type, ids, indexes, sources);
        }

        /// <summary>The session's selection: one group selects that group, other selections a temporary group of them.</summary>
        internal string Select(string sessionName, string[] ids)
        {
            ids = (ids ?? new string[0]).Where(id => Device(id) != null || Group(id) != null).ToArray();
            KernelDeviceGroup selected = null;
            if (ids.Length == 1 && Group(ids[0]) != null && !Group(ids[0]).Temporary)
                selected = Group(ids[0]);
            else if (ids.Length > 0)
            {
                selected = CreateGroup(true);
                selected.Name = "Selection";
                lock (this)
                    selected.Members.AddRange(ids.Select(id => (KernelObject)Device(id) ?? Group(id)));
            }
            KernelDeviceGroup old;
            lock (this)
            {
                selections.TryGetValue(sessionName, out old);
                if (selected == null)
                    selections.Remove(sessionName);
                else
                    selections[sessionName] = selected;
            }
            // A replaced selection stays connected until the next change: a GUI handler that looked it up just before
            // still reads it (a read of a disconnected group throws on a pool thread and ends the GUI).
            KernelDeviceGroup gone = null;
            if (old != null && old.Temporary && old != selected)
                lock (this)
                {
                    retiredSelections.TryGetValue(sessionName, out gone);
                    retiredSelections[sessionName] = old;
                    if (kept.Contains(gone))
                        gone = null;
                }
            if (gone != null)
                gone.Dispose();
            Publish(new GenericMessage("Session/" + sessionName, "SelectedDeviceGroupChanged", selected == null ? null : selected.ID));
            return selected == null ? null : selected.ID;
        }

        /// <summary>Keeps the selection (a temporary group) that a programmer value names: what is stored from the programmer still finds it, also in the project file.</summary>
        internal void Keep(string groupID)
        {
            lock (this)
            {
                KernelDeviceGroup g = Group(groupID);
                if (g != null && g.Temporary && !kept.Contains(g))
                    kept.Add(g);
            }
        }

        #endregion

        #region Power sources

        private static IEnumerable<PowerSource> Traverse(PowerSource ps)
        {
            return new[] { ps }.Concat(ps.SubSources.SelectMany(Traverse));
        }

        /// <summary>Stores the source (in place of the one with its ID, else as a new top-level source); its sub-sources leave the top level.</summary>
        internal bool AddOrUpdatePowerSource(PowerSource ps)
        {
            if (ps == null || ps.ID == null)
                return false;
            lock (this)
            {
                PowerSource old = powerSources.SelectMany(Traverse).FirstOrDefault(c => c.ID == ps.ID);
                if (old != null && old.Parent != null)
                {
                    PowerSource parent = old.Parent;
                    parent.RemoveSubSource(old);
                    parent.AddSubSource(ps);
                }
                else if (old != null)
                    powerSources[powerSources.IndexOf(old)] = ps;
                else
                    powerSources.Add(ps);
                foreach (PowerSource sub in ps.SubSources.SelectMany(Traverse).ToList())
                {
                    powerSources.RemoveAll(c => c.ID == sub.ID && c != sub);
                    foreach (PowerSource other in powerSources.SelectMany(Traverse).Where(c => c.ID == sub.ID && c != sub).ToList())
                        other.Parent.RemoveSubSource(other);
                }
            }
            Changed();
            return true;
        }

        internal bool DeletePowerSource(string id)
        {
            lock (this)
            {
                PowerSource ps = powerSources.SelectMany(Traverse).FirstOrDefault(c => c.ID == id);
                if (ps == null)
                    return false;
                if (ps.Parent != null)
                    ps.Parent.RemoveSubSource(ps);
                else
                    powerSources.Remove(ps);
            }
            Changed();
            return true;
        }

        #endregion

        #region Affinity

        /// <summary>The reference gobo (by ID or name), or null.</summary>
        private static Gobo Reference(List<Gobo> gobos, string reference)
        {
            return gobos.FirstOrDefault(g => g.ID == reference) ?? gobos.FirstOrDefault(g => g.GoboName == reference);
        }

        /// <summary>The other gobos in the order kept for the reference (the reference list's order until moved).</summary>
        private List<Gobo> Order(List<Gobo> gobos, Gobo reference)
        {
            List<string> kept;
            lock (this)
                affinities.TryGetValue(reference.GoboName, out kept);
            var others = gobos.Where(g => g != reference).ToList();
            if (kept != null)
                others = others.OrderBy(g => kept.IndexOf(g.GoboName) < 0 ? int.MaxValue : kept.IndexOf(g.GoboName)).ToList();
            return others;
        }

        /// <summary>The other gobos with their affinity in percent, falling with the position in the list.</summary>
        internal Dictionary<Gobo, double> AffinityList(List<Gobo> gobos, string reference)
        {
            Gobo r = Reference(gobos, reference);
            if (r == null)
                throw new NotExistingException(reference, "There is no gobo " + reference);
            List<Gobo> order = Order(gobos, r);
            var result = new Dictionary<Gobo, double>();
            for (int i = 0; i < order.Count; i++)
                result[order[i]] = Math.Round(100.0 * (order.Count - i) / (order.Count + 1), 1);
            return result;
        }

        internal void MoveAffinity(List<Gobo> gobos, string reference, string item, int position)
        {
            Gobo r = Reference(gobos, reference);
            if (r == null)
                throw new NotExistingException(reference, "There is no gobo " + reference);
            List<string> order = Order(gobos, r).Select(g => g.GoboName).ToList();
            Gobo moved = Reference(gobos, item);
            if (moved == null || !order.Remove(moved.GoboName))
                return;
            order.Insert(Math.Max(0, Math.Min(position, order.Count)), moved.GoboName);
            lock (this)
                affinities[r.GoboName] = order;
            Changed();
        }

        internal void ResetAffinity(List<Gobo> gobos, string reference)
        {
            Gobo r = Reference(gobos, reference);
            lock (this)
                if (r != null)
                    affinities.Remove(r.GoboName);
            Changed();
        }

        #endregion

        #region Project file

        internal XElement Write()
        {
            lock (this)
                return new XElement("Devices",
                    ProjectDefinitions.Write(),
                    devices.Select(d => d.Write()),
                    groups.Concat(kept).Select(g => g.Write()),
                    new XElement("PowerSources", powerSources.Select(WritePowerSource)),
                    new XElement("Affinity", affinities.Select(a => new XElement("Reference", new XAttribute("Name", a.Key), a.Value.Select(n => new XElement("Gobo", n))))));
        }

        private static XElement WritePowerSource(PowerSource ps)
        {
            return new XElement("PowerSource", new XAttribute("ID", ps.ID), new XAttribute("Name", ps.Name ?? string.Empty), new XAttribute("Number", ps.Number),
                new XAttribute("Amps", ps.PossibleAmps), new XAttribute("Voltage", ps.Voltage), new XAttribute("Displayed", ps.Displayed),
                ps.Consumers.Select(c => new XElement("Consumer", c)), ps.SubSources.Select(WritePowerSource));
        }

        private static PowerSource ReadPowerSource(XElement e)
        {
            var ps = new PowerSource((string)e.Attribute("ID"))
            {
                Name = (string)e.Attribute("Name"), Number = (uint)e.Attribute("Number"), PossibleAmps = (uint)e.Attribute("Amps"),
                Voltage = (uint)e.Attribute("Voltage"), Displayed = (bool)e.Attribute("Displayed")
            };
            foreach (XElement c in e.Elements("Consumer"))
                ps.AddConsumer(c.Value, 0);
            foreach (XElement s in e.Elements("PowerSource"))
                ps.AddSubSource(ReadPowerSource(s));
            return ps;
        }

        internal void Read(XElement element, KernelDeviceManager dm)
        {
            List<DeviceDefinition> definitions = dm.Definitions();
            ProjectDefinitions.Read(element);
            Func<string, DeviceDefinition> definition = file =>
            {
                DeviceDefinition d = ProjectDefinitions.Definition(file) ?? definitions.FirstOrDefault(c => c.FileName == file && c.Metadata != null);
                if (d == null)
                    throw new InvalidDataException("The project uses the device definition " + file + ", which the kernel doesn't know");
                ProjectDefinitions.Keep(d);
                return d;
            };
            lock (this)
            {
                foreach (XElement e in element.Elements("Device"))
                    devices.Add(KernelDevice.Read(this, e, null, definition));
                foreach (XElement e in element.Elements("Group"))
                {
                    KernelDeviceGroup g = KernelDeviceGroup.Read(this, e);
                    (g.Temporary ? kept : groups).Add(g);
                }
                // members after all groups exist
                foreach (XElement e in element.Elements("Group"))
                {
                    KernelDeviceGroup g = Group((string)e.Attribute("ID"));
                    g.Members.AddRange(e.Elements("Member").Select(m => (KernelObject)Device(m.Value) ?? Group(m.Value)).Where(m => m != null));
                }
                XElement ps = element.Element("PowerSources");
                if (ps != null)
                    powerSources.AddRange(ps.Elements("PowerSource").Select(ReadPowerSource));
                XElement af = element.Element("Affinity");
                if (af != null)
                    foreach (XElement r in af.Elements("Reference"))
                        affinities[(string)r.Attribute("Name")] = r.Elements("Gobo").Select(g => g.Value).ToList();
            }
        }

        #endregion
    }

    /// <summary>Base of the remote objects of the device manager: FQN, change messages and parameters.</summary>
    public abstract class KernelObject : MarshalByRefObject, ILookupable
    {
        protected readonly KernelDeviceState state;
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        protected KernelObject(KernelDeviceState state, string id)
        {
            this.state = state;
            ID = id;
        }

        public string ID { get; private set; }
        public abstract string FQN { get; }
        public event PropertyChangedEvent PropertyChanged;

        internal void Publish(IMessage m)
        {
            state.Publish(m);
        }

        protected void Changed(string property, object newValue)
        {
            Publish(new PropertyChangedMessage("CacheManager", FQN) { FQN = FQN, Name = property, NewValue = newValue });
            PropertyChangedEvent handler = PropertyChanged;
            if (handler != null)
                foreach (PropertyChangedEvent h in handler.GetInvocationList())
                    try
                    {
                        h(this, new PropertyChangedEventArgs(property, newValue));
                    }
                    catch (Exception e)
                    {
                        state.Server.Log("A PropertyChanged handler of {0} failed: {1}", FQN, e.Message);
                    }
        }

        /// <summary>The parameters with the value kept for each (by name).</summary>
        protected abstract IEnumerable<GenericParameter> AllParameters { get; }

        internal object Value(string name)
        {
            object v;
            lock (values)
                return values.TryGetValue(name, out v) ? v : null;
        }

        internal void SetValue(string name, object value)
        {
            lock (values)
                values[name] = value;
        }

        internal IEnumerable<KeyValuePair<string, object>> Values
        {
            get { lock (values) return values.ToList(); }
        }

        protected GenericParameter Named(string name)
        {
            return AllParameters.FirstOrDefault(p => p.Name == name);
        }

        /// <summary>The value set, else a value type's default (a bool parameter is false until set).</summary>
        public object getParameter(string name)
        {
            GenericParameter p = Named(name);
            return p == null ? null : Value(name) ?? (p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null);
        }

        public bool setParameter(string name, object value)
        {
            GenericParameter p = Named(name);
            if (p == null || testParameter(name, value) != true)
                return false;
            SetValue(name, value);
            ParameterSet(name, value);
            Publish(new ParameterChangedMessage("CacheManager", FQN) { FQN = FQN, Name = "Parameter#" + name, ParameterName = name, NewValue = value });
            state.Server.ProjectManager.CurrentProject.Dirty = true;
            return true;
        }

        /// <summary>Writeable parameters take values of their type (null where the type allows it).</summary>
        public bool? testParameter(string name, object value)
        {
            GenericParameter p = Named(name);
            if (p == null)
                return null;
            if (p.IsReadonly)
                return false;
            if (value == null)
                return !p.ParameterType.IsValueType;
            return p.ParameterType.IsInstanceOfType(value) && Valid(name, value);
        }

        protected virtual bool Valid(string name, object value)
        {
            return true;
        }

        protected virtual void ParameterSet(string name, object value)
        {
        }

        internal virtual void Dispose()
        {
            Publish(new PropertyObjectDisposedMessage("CacheManager", FQN) { FQN = FQN });
            System.Runtime.Remoting.RemotingServices.Disconnect(this);
        }

        protected XElement WriteValues()
        {
            return new XElement("Parameters", Values.Where(v => v.Value != null).Select(v => new XElement("Parameter", new XAttribute("Name", v.Key),
                new XAttribute("Type", v.Value.GetType().Name), ValueText(v.Value))));
        }

        private static string ValueText(object v)
        {
            if (v is DMXAddress)
                return ((DMXAddress)v).ToString("A");
            if (v is DeviceImage)
                return ((DeviceImage)v).ImageName;
            if (v is DeviceColor)
                return ((DeviceColor)v).Color.ToArgb().ToString(CultureInfo.InvariantCulture);
            return Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        protected void ReadValues(XElement e)
        {
            foreach (XElement p in e.Element("Parameters")?.Elements("Parameter") ?? Enumerable.Empty<XElement>())
            {
                GenericParameter para = Named((string)p.Attribute("Name"));
                if (para == null)
                    continue;
                Type t = para.ParameterType;
                object v;
                if (t == typeof(DMXAddress))
                    v = DMXAddress.FromStringSingle(p.Value);
                else if (t == typeof(DeviceImage))
                    v = new DeviceImage(p.Value);
                else if (t == typeof(DeviceColor))
                    v = new DeviceColor(System.Drawing.Color.FromArgb(int.Parse(p.Value, CultureInfo.InvariantCulture)));
                else
                    v = Convert.ChangeType(p.Value, Nullable.GetUnderlyingType(t) ?? t, CultureInfo.InvariantCulture);
                SetValue(para.Name, v);
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public sealed class KernelDevice : KernelObject, IGUIDevice
    {
        private static readonly string[] ELECTRICAL = { ElectricalParameter.PARA_STATIC_WATTAGE, ElectricalParameter.PARA_DIMMER_WATTAGE };
        private readonly KernelDevice parent;
        private List<DeviceParameter> parameters;
        private List<KernelDeviceProperty> properties;
        private KernelDeviceBeam beam;
        private string name;

        internal KernelDevice(KernelDeviceState state, string id, DeviceDefinition definition, KernelDevice parent, uint number) : base(state, id)
        {
            this.parent = parent;
            SubDevices = new List<KernelDevice>();
            SetValue(DeviceParameter.PARA_DEVICE_NUMBER, number);
            SetValue(DeviceParameter.PARA_DEVICE_ENABLED, true);
            SetValue(DeviceParameter.PARA_DEVICE_IMAGE, DeviceImage.DEFAULT);
            SetDefinition(definition);
            SetValue(ElectricalParameter.PARA_STATIC_WATTAGE, definition.Watts);
            SetValue(ElectricalParameter.PARA_DIMMER_WATTAGE, 0d);
            name = definition.Metadata.Model;
        }

        internal DeviceDefinition Definition { get; private set; }
        internal List<KernelDevice> SubDevices { get; private set; }

        /// <summary>Takes the type, parameters and properties of the definition.</summary>
        internal void SetDefinition(DeviceDefinition definition)
        {
            Definition = definition;
            var list = new List<DeviceParameter>
            {
                new DeviceParameter(DeviceParameter.PARA_DEVICE_NUMBER, typeof(uint)),
                new DeviceParameter(DeviceParameter.PARA_DEVICE_COLOR, typeof(DeviceColor)),
                new DeviceParameter(DeviceParameter.PARA_DEVICE_IMAGE, typeof(DeviceImage)),
                new DeviceParameter(DeviceParameter.PARA_DEVICE_ENABLED, typeof(bool)),
                new DeviceParameter(DeviceParameter.PARA_DDF_SOURCE_FILE, typeof(string), EGenericParameterOptions.Readable | EGenericParameterOptions.Browsable)
            };
            if (definition.Metadata.DMXAddressCount > 0)
            {
                list.Insert(0, new DeviceParameter(DeviceParameter.PARA_DMX_START_ADDRESSES, typeof(DMXAddress)));
                list.Insert(1, new DeviceParameter(DeviceParameter.PARA_DMX_ADDRESS_COUNT, typeof(int), EGenericParameterOptions.Readable | EGenericParameterOptions.Browsable));
            }
            list.AddRange(ELECTRICAL.Select(n => new DeviceParameter(n, typeof(double))));
            parameters = list;
            SetValue(DeviceParameter.PARA_DMX_ADDRESS_COUNT, definition.Metadata.DMXAddressCount);
            SetValue(DeviceParameter.PARA_DDF_SOURCE_FILE, definition.FileName);
            if (properties != null)
                properties.ForEach(p => p.Dispose());
            properties = definition.Properties.Select(p => new KernelDeviceProperty(state, this, p.Name, p.Type, p.Gobos, p.Layout)).ToList();
            beam = new KernelDeviceBeam(state, this, properties);
        }

        public override string FQN
        {
            get { return parent != null ? parent.FQN + "/SubDevices/" + ID : "/DeviceManager/Devices/" + ID; }
        }

        protected override IEnumerable<GenericParameter> AllParameters
        {
            get { return parameters; }
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                state.Server.ProjectManager.CurrentProject.Dirty = true;
                Changed("Name", value);
            }
        }

        public uint Number
        {
            get { return Value(DeviceParameter.PARA_DEVICE_NUMBER) as uint? ?? 0; }
        }

        public DeviceImage Image
        {
            get { return Value(DeviceParameter.PARA_DEVICE_IMAGE) as DeviceImage; }
        }

        protected override void ParameterSet(string name, object value)
        {
            if (name == DeviceParameter.PARA_DEVICE_NUMBER)
                Changed("Number", value);
            else if (name == DeviceParameter.PARA_DEVICE_IMAGE)
                Changed("Image", value);
        }

        /// <summary>An address must leave room for all channels of the device.</summary>
        protected override bool Valid(string name, object value)
        {
            if (name == DeviceParameter.PARA_DMX_START_ADDRESSES)
                return ((DMXAddress)value).Adresses.All(a => a >= 1 && a + Definition.Metadata.DMXAddressCount - 1 <= DMXAddress.MaxAddress);
            return true;
        }

        public ReadOnlyCollection<ProcedureMetadata> Procedures
        {
            get { return Definition.Procedures.AsReadOnly(); }
        }

        public ReadOnlyCollection<IGUIDeviceProperty> GUIProperties
        {
            get { return properties.Cast<IGUIDeviceProperty>().ToList().AsReadOnly(); }
        }

        public IList<KernelDeviceProperty> Properties
        {
            get { return properties.AsReadOnly(); }
        }

        public bool Initialized { get { return true; } }
        public bool IsSubDevice { get { return parent != null; } }
        public string Type { get { return Definition.Type; } }
        public string Model { get { return Definition.Metadata.Model; } }
        public string Mode { get { return Definition.Metadata.Mode; } }
        public string Vendor { get { return Definition.Metadata.Vendor; } }
        public string Author { get { return Definition.Author; } }
        public ReadOnlyCollection<DeviceConfig> DeviceConfigs { get { return new List<DeviceConfig>().AsReadOnly(); } }
        public bool Enabled { get { return Value(DeviceParameter.PARA_DEVICE_ENABLED) as bool? ?? true; } }
        public bool Parked { get { return false; } }
        public bool IsWrappingDevice { get { return false; } }

        public ReadOnlyCollection<IGUIDeviceBeam> GUIBeams
        {
            get { return new List<IGUIDeviceBeam> { beam }.AsReadOnly(); }
        }

        public ReadOnlyCollection<IGUIDevice> GUISubDevices
        {
            get { return SubDevices.Cast<IGUIDevice>().ToList().AsReadOnly(); }
        }

        public IGUIDevice GUIParentDevice
        {
            get { return parent; }
        }

        public List<DeviceParameter> Parameters
        {
            get { return parameters.ToList(); }
        }

        public object getParameter(DeviceParameter parameter)
        {
            return parameter == null ? null : getParameter(parameter.Name);
        }

        public bool setParameter(DeviceParameter parameter, object value)
        {
            return parameter != null && setParameter(parameter.Name, value);
        }

        public bool testParameter(DeviceParameter parameter, object value)
        {
            return parameter != null && testParameter(parameter.Name, value) == true;
        }

        internal override void Dispose()
        {
            properties.ForEach(p => p.Dispose());
            base.Dispose();
        }

        internal XElement Write()
        {
            return new XElement("Device", new XAttribute("ID", ID), new XAttribute("Name", name ?? string.Empty), new XAttribute("DDF", Definition.FileName),
                WriteValues(), properties.Select(p => p.Write()), SubDevices.Select(s => s.Write()));
        }

        internal static KernelDevice Read(KernelDeviceState state, XElement e, KernelDevice parent, Func<string, DeviceDefinition> definition)
        {
            var d = new KernelDevice(state, (string)e.Attribute("ID"), definition((string)e.Attribute("DDF")), parent, 0);
            d.name = (string)e.Attribute("Name");
            d.ReadValues(e);
            foreach (XElement p in e.Elements("Property"))
                d.properties.FirstOrDefault(c => c.Name == (string)p.Attribute("Name"))?.Read(p);
            d.SubDevices.AddRange(e.Elements("Device").Select(s => Read(state, s, d, definition)));
            return d;
        }
    }

    public sealed class KernelDeviceGroup : KernelObject, IGUIDeviceGroup
    {
        private static readonly List<GroupParameter> PARAMETERS = new List<GroupParameter>
        {
            new GroupParameter(GroupParameter.PARA_GROUP_NUMBER, typeof(uint)),
            new GroupParameter(GroupParameter.PARA_GROUP_MASTER, typeof(bool)),
            new GroupParameter(GroupParameter.PARA_GROUP_IMAGE, typeof(DeviceImage))
        };
        private readonly Dictionary<string, KernelDeviceProperty> properties = new Dictionary<string, KernelDeviceProperty>();
        private string name;

        internal KernelDeviceGroup(KernelDeviceState state, string id, bool temporary, uint number) : base(state, id)
        {
            Temporary = temporary;
            name = temporary ? null : "Device Group " + number;
            Members = new List<KernelObject>();
            SetValue(GroupParameter.PARA_GROUP_NUMBER, number);
            SetValue(GroupParameter.PARA_GROUP_MASTER, false);
            SetValue(GroupParameter.PARA_GROUP_IMAGE, DeviceImage.DEFAULT);
        }

        /// <summary>The devices and groups of the group, in order.</summary>
        internal List<KernelObject> Members { get; private set; }

        public override string FQN
        {
            get { return "/DeviceManager/DeviceGroups/" + ID; }
        }

        protected override IEnumerable<GenericParameter> AllParameters
        {
            get { return PARAMETERS; }
        }

        internal bool Contains(KernelDeviceGroup g)
        {
            return Members.OfType<KernelDeviceGroup>().Any(m => m == g || m.Contains(g));
        }

        internal void CopyFrom(KernelDeviceGroup source)
        {
            foreach (var v in source.Values.Where(v => v.Key != GroupParameter.PARA_GROUP_NUMBER))
                SetValue(v.Key, v.Value);
            name = source.Name;
        }

        public string Name
        {
            get { return name; }
            set
            {
                name = value;
                if (!Temporary)
                    state.Server.ProjectManager.CurrentProject.Dirty = true;
                Changed("Name", value);
            }
        }

        public uint Number { get { return Value(GroupParameter.PARA_GROUP_NUMBER) as uint? ?? 0; } }
        public DeviceImage Image { get { return Value(GroupParameter.PARA_GROUP_IMAGE) as DeviceImage; } }
        public bool GroupMaster { get { return Value(GroupParameter.PARA_GROUP_MASTER) as bool? ?? false; } }
        public bool Temporary { get; private set; }

        protected override void ParameterSet(string name, object value)
        {
            if (name == GroupParameter.PARA_GROUP_NUMBER)
                Changed("Number", value);
            else if (name == GroupParameter.PARA_GROUP_IMAGE)
                Changed("Image", value);
            else if (name == GroupParameter.PARA_GROUP_MASTER)
                Changed("GroupMaster", value);
        }

        public ReadOnlyCollection<ProcedureMetadata> Procedures
        {
            get { return new List<ProcedureMetadata>().AsReadOnly(); }
        }

        /// <summary>All devices of the group and its sub-groups, each once.</summary>
        public IList<KernelDevice> AllDevices
        {
            get { return Members.SelectMany(m => m is KernelDeviceGroup ? ((KernelDeviceGroup)m).AllDevices : new[] { (KernelDevice)m }).Distinct().ToList(); }
        }

        /// <summary>One property per property name of the group's devices (the group's property that sets them all).</summary>
        public ReadOnlyCollection<IGUIDeviceProperty> GUIProperties
        {
            get
            {
                var list = new List<IGUIDeviceProperty>();
                lock (properties)
                    foreach (KernelDeviceProperty p in AllDevices.SelectMany(d => d.Properties).GroupBy(p => p.Name).Select(g => g.First()))
                    {
                        KernelDeviceProperty gp;
                        if (!properties.TryGetValue(p.Name, out gp))
                            properties[p.Name] = gp = new KernelDeviceProperty(state, this, p.Name, p.PropertyType, p.Gobos, p.Layout);
                        gp.Representative = p;
                        list.Add(gp);
                    }
                return list.AsReadOnly();
            }
        }

        public ReadOnlyCollection<IGUIDevice> GUIDevices
        {
            get { return AllDevices.Cast<IGUIDevice>().ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<IGUIDevice> GUIDevicesWithoutSubgroups
        {
            get { return Members.OfType<IGUIDevice>().ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<IGUIDeviceGroup> GUIGroups
        {
            get { return Members.OfType<IGUIDeviceGroup>().ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<IGUIDeviceOrGroup> GUIDevicesAndGroups
        {
            get { return Members.Cast<IGUIDeviceOrGroup>().ToList().AsReadOnly(); }
        }

        public List<GroupParameter> Parameters
        {
            get { return PARAMETERS.ToList(); }
        }

        public object getParameter(GroupParameter parameter)
        {
            return parameter == null ? null : getParameter(parameter.Name);
        }

        public bool setParameter(GroupParameter parameter, object value)
        {
            return parameter != null && setParameter(parameter.Name, value);
        }

        public bool testParameter(GroupParameter parameter, object value)
        {
            return parameter != null && testParameter(parameter.Name, value) == true;
        }

        internal XElement Write()
        {
            return new XElement("Group", new XAttribute("ID", ID), new XAttribute("Name", name ?? string.Empty), Temporary ? new XAttribute("Temporary", true) : null, WriteValues(),
                Members.Select(m => new XElement("Member", m.ID)));
        }

        internal static KernelDeviceGroup Read(KernelDeviceState state, XElement e)
        {
            var g = new KernelDeviceGroup(state, (string)e.Attribute("ID"), (bool?)e.Attribute("Temporary") == true, 0);
            g.name = (string)e.Attribute("Name");
            g.ReadValues(e);
            return g;
        }
    }

    public sealed class KernelDeviceBeam : MarshalByRefObject, IGUIDeviceBeam
    {
        private readonly KernelDevice device;
        private readonly List<KernelDeviceProperty> properties;

        internal KernelDeviceBeam(KernelDeviceState state, KernelDevice device, List<KernelDeviceProperty> properties)
        {
            this.device = device;
            this.properties = properties;
            Name = "Beam 1";
        }

        public string ID { get { return device.ID + "/Beam1"; } }
        public string FQN { get { return device.FQN + "/Beams/1"; } }
        public string Name { get; set; }
        public uint BeamNumber { get { return 1; } }
        public event PropertyChangedEvent PropertyChanged;

        public ReadOnlyCollection<IGUIDeviceProperty> GUIProperties
        {
            get { return properties.Cast<IGUIDeviceProperty>().ToList().AsReadOnly(); }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>A property of a device (or of a group: it stands for the property of its devices).</summary>
    public sealed class KernelDeviceProperty : KernelObject, IGUIDeviceProperty
    {
        private readonly KernelObject owner;

        internal KernelDeviceProperty(KernelDeviceState state, KernelObject owner, string name, EPropertyType type, IList<Gobo> gobos, int[] layout)
            : base(state, owner.ID + "/" + name)
        {
            this.owner = owner;
            Name = name;
            PropertyType = type;
            Gobos = gobos;
            Layout = layout;
            MergedGUIPropertyType = new KernelPropertyType(type, gobos, layout);
            OutputValue = Default(type, gobos) ?? ((KernelPropertyType)MergedGUIPropertyType).Bound(0f);
        }

        internal IList<Gobo> Gobos { get; private set; }
        internal int[] Layout { get; private set; }

        /// <summary>The value the property shows as output (CurrentOutputValue and CurrentGUIValue).</summary>
        public object OutputValue { get; set; }

        private static object Default(EPropertyType type, IList<Gobo> gobos)
        {
            switch (type)
            {
                case EPropertyType.COLOR:
                    return new LumosColor { Red = 1, Green = 1, Blue = 1 };
                case EPropertyType.POSITION:
                    return new Position(0, 0);
                case EPropertyType.GOBO:
                    return new LumosGobo(gobos.Take(1).ToList());
                case EPropertyType.BLADES:
                    return new Blades();
                case EPropertyType.BOOLEAN:
                case EPropertyType.MATRIX:
                case EPropertyType.RADIX:
                    return null;
                default:
                    return 0d;
            }
        }

        public override string FQN { get { return owner.FQN + "/Properties/" + Name; } }
        public string Name { get; private set; }
        public string DisplayName { get { return Name; } }
        public EPropertyType PropertyType { get; private set; }
        /// <summary>Of a group's property: the property of the first device that has it (its device and beam stand for the group's).</summary>
        internal KernelDeviceProperty Representative { get; set; }

        public IGUIDevice ParentGUIDevice { get { return owner as IGUIDevice ?? Representative?.ParentGUIDevice; } }
        public IGUIDeviceBeam ParentGUIBeam { get { return owner is KernelDevice ? ((KernelDevice)owner).GUIBeams[0] : Representative?.ParentGUIBeam; } }
        public ReadOnlyCollection<IGUIDeviceSubProperty> GUISubProperties { get { return new List<IGUIDeviceSubProperty>().AsReadOnly(); } }
        public bool IsGlobal { get { return false; } }
        public HALDevicePropertyMetadata HALMetadata { get { return new HALDevicePropertyMetadata(); } }
        public IGUIPropertyType MergedGUIPropertyType { get; private set; }
        public IGUIPropertyValue CurrentGUIValue { get { return new KernelDevicePropertyValue(OutputValue, MergedGUIPropertyType); } }
        public object CurrentOutputValue { get { return OutputValue; } }

        protected override IEnumerable<GenericParameter> AllParameters
        {
            get { return Parameters; }
        }

        /// <summary>A fog machine can take part in the global fog (the main tool strip's Fog button).</summary>
        public List<DevicePropertyParameter> Parameters
        {
            get
            {
                var list = new List<DevicePropertyParameter>();
                if (PropertyType == EPropertyType.FOGMACHINE)
                    list.Add(new DevicePropertyParameter(DevicePropertyParameter.PARA_ENABLE_GLOBAL_FOG, typeof(bool)));
                return list;
            }
        }

        public object getParameter(DevicePropertyParameter parameter)
        {
            return parameter == null ? null : getParameter(parameter.Name);
        }

        public bool setParameter(DevicePropertyParameter parameter, object value)
        {
            return parameter != null && setParameter(parameter.Name, value);
        }

        public bool testParameter(DevicePropertyParameter parameter, object value)
        {
            return parameter != null && testParameter(parameter.Name, value) == true;
        }

        /// <summary>The parameters set on the property, for the device's element in the project file (null if none).</summary>
        internal XElement Write()
        {
            return Values.Any() ? new XElement("Property", new XAttribute("Name", Name), WriteValues()) : null;
        }

        internal void Read(XElement e)
        {
            ReadValues(e);
        }
    }

    /// <summary>The type of a property: its value type and bounds (percent for the plain values).</summary>
    public sealed class KernelPropertyType : MarshalByRefObject, IGUIPropertyType
    {
        private readonly EPropertyType type;
        private readonly List<Gobo> gobos;
        private readonly int[] layout;

        internal KernelPropertyType(EPropertyType type, IEnumerable<Gobo> gobos, int[] layout)
        {
            this.type = type;
            this.gobos = gobos.ToList();
            this.layout = layout;
        }

        /// <summary>A matrix, radix or blades value whose every level is <paramref name="level"/> (0: the lower bound and a matrix's or radix's output at start, 1: the upper bound).</summary>
        internal object Bound(float level)
        {
            switch (type)
            {
                case EPropertyType.MATRIX:
                    return Matrix.FromColor(layout[0], layout[1], level > 0 ? System.Drawing.Color.White : System.Drawing.Color.Black);
                case EPropertyType.RADIX:
                    Radix r = Radix.FromRings(0, 0).ToNewRingSegments(layout);
                    foreach (double[] ring in r.Values)
                        for (int i = 0; i < ring.Length; i++)
                            ring[i] = level;
                    return r;
                case EPropertyType.BLADES:
                    return Blades.CreateMinMaxValue(level, level > 0 ? 45f : -45f);
                default:
                    return null;
            }
        }

        public Type Value
        {
            get
            {
                switch (type)
                {
                    case EPropertyType.COLOR: return typeof(LumosColor);
                    case EPropertyType.POSITION: return typeof(Position);
                    case EPropertyType.GOBO: return typeof(LumosGobo);
                    case EPropertyType.BOOLEAN: return typeof(LumosBoolean);
                    case EPropertyType.MATRIX: return typeof(Matrix);
                    case EPropertyType.RADIX: return typeof(Radix);
                    case EPropertyType.BLADES: return typeof(Blades);
                    default: return typeof(double);
                }
            }
        }

        public PropertyTypeDescriptor getTypeDescriptor(bool forUI)
        {
            if (Value == typeof(double))
                return new PropertyTypeDescriptor { CheckBounds = true, IsBoundedType = true, LowerBound = 0d, UpperBound = 100d, AllowZero = true, RelativePossible = true };
            // a moving head's pan and tilt range around the middle (0, 0), in degrees
            if (type == EPropertyType.POSITION)
                return new PropertyTypeDescriptor { CheckBounds = true, IsBoundedType = true, LowerBound = new Position(-270, -135), UpperBound = new Position(270, 135) };
            if (type == EPropertyType.GOBO)
                return new PropertyTypeDescriptor { IsEnumType = true, FixedEnumValues = true, SupportsImageList = true, EnumValues = gobos.Select(g => (IEnumObject)new KernelEnumGobo(g)).ToArray() };
            return new PropertyTypeDescriptor { LowerBound = Bound(0f), UpperBound = Bound(1f) };
        }

        public PropertyTypeDescriptor getSubTypeDescriptor(bool forUI, string subPropertyName)
        {
            return null;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>A gobo of a wheel as an entry of the wheel's list (the Gobo panel's buttons).</summary>
    public sealed class KernelEnumGobo : MarshalByRefObject, IEnumObject
    {
        private readonly Gobo gobo;

        internal KernelEnumGobo(Gobo gobo)
        {
            this.gobo = gobo;
        }

        internal Gobo Gobo { get { return gobo; } }
        public string ID { get { return gobo.ID; } }
        public string ImageFile { get { return gobo.ImageFile; } }
        public System.Drawing.Color? ImageColor { get { return null; } }
        public override string ToString() { return gobo.ToString(); }
    }

    /// <summary>A property's value as read (a new object per read, left to the remoting lease).</summary>
    public sealed class KernelDevicePropertyValue : MarshalByRefObject, IGUIPropertyValue
    {
        internal KernelDevicePropertyValue(object value, IGUIPropertyType type)
        {
            GUIValue = value;
            GUIType = type;
        }

        public object GUIValue { get; private set; }
        public IGUIPropertyType GUIType { get; private set; }
        public ReadOnlyCollection<AttachedAttachable> GUIValueAttachables { get { return new List<AttachedAttachable>().AsReadOnly(); } }
        public bool IsReadOnly { get { return false; } }
        public EPropertyValueGroupHandling GUIGroupHandling { get { return default(EPropertyValueGroupHandling); } }
        public int GUIFanningGroupSize { get { return 1; } }
    }
}
