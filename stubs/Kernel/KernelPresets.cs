// Stand-in for the kernel server (Lumos.exe): the item lists of the project (lookups "/ItemList", "/ItemList/<id>",
// "/ItemList/Name/<name>", "/ItemListManager/AvailableItemLists"; commands createItemList, copyItemList,
// deleteItemList; message ItemListManager/ItemListChanged) and the presets (lookup "/PresetManager/Presets"; the
// preset commands of the Presets window; message PresetManager/OnPresetChanged), kept in the project file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;
using LumosLIB.GUI.Windows.Programmer;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Misc;
using org.symefen.lumos.Kernel.PropertyValue;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.Scene.Entry;
using org.symefen.lumos.Kernel.Scene.Preset;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.HAL.Lists;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.PropertyType;

namespace Lumos.Kernel.StandIn
{
    public sealed partial class KernelCommands
    {
        /// <summary>The list the colour panel shows as its default colours (ColorPanel's fallback name).</summary>
        internal const string DEFAULT_COLOR_LIST = "ColorpickerDefault";

        private static readonly ItemListMetadata[] ItemListTypes =
        {
            new ItemListMetadata { ListType = "ColorList", ItemType = typeof(EnumColor) },
            new ItemListMetadata { ListType = "GoboList", ItemType = typeof(Gobo) },
            new ItemListMetadata { ListType = "PositionList", ItemType = typeof(EnumPosition) }
        };

        private ItemLists CurrentItemLists
        {
            get
            {
                KernelProject project = server.ProjectManager.CurrentProject;
                return project == null ? null : project.Part(() => new ItemLists(server));
            }
        }

        partial void RegisterPresets()
        {
            MessagesByProducer["ItemListManager"] = new[] { "ItemListChanged" };
            AddLookup("/ItemList", (s, p) => CurrentItemLists == null ? null : new ReadOnlyCollection<IGUIItemList>(CurrentItemLists.All.Cast<IGUIItemList>().ToList()));
            AddLookup("/ItemListManager/AvailableItemLists", (s, p) => new ReadOnlyCollection<ItemListMetadata>(ItemListTypes));
            AddLookupBelow("/ItemList/", (s, rest, p) =>
            {
                ItemLists lists = CurrentItemLists;
                if (lists == null)
                    return null;
                return rest.StartsWith("Name/", StringComparison.Ordinal)
                    ? lists.All.FirstOrDefault(l => l.Name == rest.Substring(5))
                    : lists.All.FirstOrDefault(l => l.ID == rest);
            });
            AddCommand("createItemList", false, Params("metadata", typeof(ItemListMetadata)), (s, p) =>
            {
                ItemListMetadata type = Arg<ItemListMetadata>(p, 0);
                return ProjectItemLists().Add(type.ListType, type.ItemType, null, new object[0]).ID;
            });
            AddCommand("copyItemList", false, Params("itemListID", typeof(string)), (s, p) =>
            {
                KernelItemList list = ProjectItemLists().Get(Arg<string>(p, 0));
                return ProjectItemLists().Add(list.ListType, list.ItemType, "Copy of " + list.Name, list.Items.ToArray()).ID;
            });
            // true: the list was not deleted (a default list stays)
            AddCommand("deleteItemList", false, Params("itemListID", typeof(string)), (s, p) => !ProjectItemLists().Remove(Arg<string>(p, 0)));
            RegisterPresetCommands();
            ProjectFile.AddSection("ItemLists", project => project.Part(() => new ItemLists(server)).ToXml(), (project, e) => project.Part(() => new ItemLists(server, e)));
        }

        private ItemLists ProjectItemLists()
        {
            ItemLists lists = CurrentItemLists;
            if (lists == null)
                throw new org.symefen.lumos.Kernel.Exceptions.NotExistingException(null, "No project is open");
            return lists;
        }
    }

    /// <summary>Writes a value the GUI sent (it is serializable, as it crossed the remoting channel) into the project file and back.</summary>
    internal static class StoredValue
    {
        public static string Write(object value)
        {
            if (value == null)
                return null;
            using (var ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, value);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        public static object Read(string text)
        {
            if (string.IsNullOrEmpty(text))
                return null;
            using (var ms = new MemoryStream(Convert.FromBase64String(text)))
                return new BinaryFormatter().Deserialize(ms);
        }
    }

    /// <summary>The item lists of one project; a new project holds the default colour list of the colour panel.</summary>
    internal sealed class ItemLists
    {
        private readonly KernelServer server;
        private readonly List<KernelItemList> lists = new List<KernelItemList>();
        private int nextID = 1;

        public ItemLists(KernelServer server)
        {
            this.server = server;
            var colors = new[] { Color.White, Color.Red, Color.Orange, Color.Yellow, Color.Green, Color.Cyan, Color.Blue, Color.Magenta };
            lists.Add(new KernelItemList(this, "ItemList" + nextID++, KernelCommands.DEFAULT_COLOR_LIST, true, "ColorList", typeof(EnumColor),
                colors.Select(c => (object)new EnumColor { ID = c.Name, Name = c.Name, ColorColor = c })));
        }

        public ItemLists(KernelServer server, XElement element)
        {
            this.server = server;
            foreach (XElement l in element.Elements("ItemList"))
            {
                var list = new KernelItemList(this, (string)l.Attribute("ID"), (string)l.Attribute("Name"), (bool)l.Attribute("Default"),
                    (string)l.Attribute("ListType"), Type.GetType((string)l.Attribute("ItemType")), l.Elements("Item").Select(i => StoredValue.Read(i.Value)));
                lists.Add(list);
            }
            nextID = (int?)element.Attribute("NextID") ?? lists.Count + 1;
        }

        public XElement ToXml()
        {
            lock (lists)
                return new XElement("ItemLists", new XAttribute("NextID", nextID), lists.Select(l => new XElement("ItemList",
                    new XAttribute("ID", l.ID), new XAttribute("Name", l.Name ?? string.Empty), new XAttribute("Default", l.IsDefault),
                    new XAttribute("ListType", l.ListType), new XAttribute("ItemType", l.ItemType.AssemblyQualifiedName),
                    l.Items.Select(i => new XElement("Item", StoredValue.Write(i))))));
        }

        public KernelItemList[] All
        {
            get
            {
                lock (lists)
                    return lists.ToArray();
            }
        }

        public KernelItemList Get(string id)
        {
            KernelItemList list = All.FirstOrDefault(l => l.ID == id);
            if (list == null)
                throw new org.symefen.lumos.Kernel.Exceptions.NotExistingException(id, "There is no item list " + id);
            return list;
        }

        public KernelItemList Add(string listType, Type itemType, string name, IEnumerable<object> items)
        {
            KernelItemList list;
            lock (lists)
            {
                string id = "ItemList" + nextID++;
                list = new KernelItemList(this, id, name ?? listType + " " + (lists.Count(l => l.ListType == listType) + 1), false, listType, itemType, items);
                lists.Add(list);
            }
            Changed(list, ItemListChangedMessage.EChangeType.LIST_CHANGED);
            return list;
        }

        /// <summary>Removes the list; a default list stays (false).</summary>
        public bool Remove(string id)
        {
            KernelItemList list = Get(id);
            if (list.IsDefault)
                return false;
            lock (lists)
                lists.Remove(list);
            Changed(list, ItemListChangedMessage.EChangeType.LIST_DESTROYED);
            server.Publish(new PropertyObjectDisposedMessage("CacheManager", list.FQN) { FQN = list.FQN });
            return true;
        }

        internal void Changed(KernelItemList list, ItemListChangedMessage.EChangeType type)
        {
            KernelProject project = server.ProjectManager.CurrentProject;
            if (project != null)
                project.Dirty = true;
            server.Publish(new ItemListChangedMessage("ItemListManager", "ItemListChanged") { Type = type, ItemListID = list.ID });
        }

        internal void Renamed(KernelItemList list)
        {
            KernelProject project = server.ProjectManager.CurrentProject;
            if (project != null)
                project.Dirty = true;
            server.Publish(new PropertyChangedMessage("CacheManager", list.FQN) { FQN = list.FQN, Name = "Name", NewValue = list.Name });
        }
    }

    public sealed class KernelItemList : MarshalByRefObject, IGUIItemList
    {
        private readonly ItemLists owner;
        private readonly List<object> items;
        private string name;

        internal KernelItemList(ItemLists owner, string id, string name, bool isDefault, string listType, Type itemType, IEnumerable<object> items)
        {
            this.owner = owner;
            ID = id;
            this.name = name;
            IsDefault = isDefault;
            ListType = listType;
            ItemType = itemType;
            this.items = items.ToList();
        }

        public string ID { get; private set; }
        public string FQN { get { return "/ItemList/" + ID; } }
        public event PropertyChangedEvent PropertyChanged;
        public bool IsDefault { get; private set; }
        public Type ItemType { get; private set; }
        public string ListType { get; private set; }
        public int ItemsCount { get { return items.Count; } }

        public IEnumerable<object> Items
        {
            get { return items.ToArray(); }
        }

        public string Name
        {
            get { return name; }
            set
            {
                if (IsDefault || string.IsNullOrEmpty(value) || value == name)
                    return;
                name = value;
                owner.Renamed(this);
            }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public sealed partial class KernelCommands
    {
        private const string DEPENDENCY = "/Dependency";

        private KernelPresets Presets()
        {
            KernelProject project = server.ProjectManager.CurrentProject;
            if (project == null)
                throw new NotExistingException(null, "No project is open");
            return project.Part(() => new KernelPresets(server));
        }

        private void RegisterPresetCommands()
        {
            MessagesByProducer["PresetManager"] = new[] { "OnPresetChanged" };
            AddLookup("/PresetManager/Presets", (s, p) => server.ProjectManager.CurrentProject == null ? null : Presets().All);
            AddLookupBelow(DEPENDENCY + KernelPreset.FQN_PREFIX, (s, rest, p) => new DependencyMetadata { Name = Presets().Get(rest).Name });
            AddCommand("addProgrammerPreset", false, Params("sessionName", typeof(string), "filter", typeof(ProgrammerFilterPredicate)),
                (s, p) => Presets().Add(null, KernelProgrammer.Get(server, Arg<string>(p, 0)).Entries(p.Length > 1 ? p[1] as ProgrammerFilterPredicate : null)).ID);
            // the programmer values change a preset: replace all, merge (same group and property replaced), append (only new ones), subtract
            Func<object[], List<ProgrammerEntry>> programmerEntries = p => KernelProgrammer.Get(server, Arg<string>(p, 0)).Entries(p.Length > 2 ? p[2] as ProgrammerFilterPredicate : null);
            CommandParameterList changeParams = Params("sessionName", typeof(string), "presetID", typeof(string), "filter", typeof(ProgrammerFilterPredicate));
            Func<object[], object> preview = p => new DependencyMetadata { Name = Presets().Get(Arg<string>(p, 1)).Name };
            AddCommand("previewReplacePresetWithProgrammer", false, changeParams, (s, p) => preview(p));
            AddCommand("previewSubtractPresetWithProgrammer", false, changeParams, (s, p) => preview(p));
            AddCommand("replacePresetWithProgrammer", true, changeParams, (s, p) => Presets().Change(Arg<string>(p, 1), (old, prog) => prog, programmerEntries(p)));
            AddCommand("mergePresetWithProgrammer", true, changeParams, (s, p) => Presets().Change(Arg<string>(p, 1), (old, prog) => old.Where(e => !prog.Any(c => c.GroupID == e.GroupID && c.PropertyID == e.PropertyID)).Concat(prog), programmerEntries(p)));
            AddCommand("appendPresetWithProgrammer", true, changeParams, (s, p) => Presets().Change(Arg<string>(p, 1), (old, prog) => old.Concat(prog.Where(e => !old.Any(c => c.GroupID == e.GroupID && c.PropertyID == e.PropertyID))), programmerEntries(p)));
            AddCommand("subtractPresetWithProgrammer", true, changeParams, (s, p) => Presets().Change(Arg<string>(p, 1), (old, prog) => old.Where(e => !prog.Any(c => c.GroupID == e.GroupID && c.PropertyID == e.PropertyID)), programmerEntries(p)));
            AddCommand("canAttachPresetToGroup", false, Params("presetID", typeof(string), "groupID", typeof(string), "type", typeof(EPresetType)),
                (s, p) => PresetProperties(Arg<string>(p, 0), Arg<string>(p, 1), Arg<EPresetType>(p, 2)));
            AddCommand("canAttachPresetToProperty", false, Params("presetID", typeof(string), "groupID", typeof(string), "propertyID", typeof(string), "type", typeof(EPresetType)),
                (s, p) => PresetProperties(Arg<string>(p, 0), Arg<string>(p, 1), Arg<EPresetType>(p, 3)).Contains(Arg<string>(p, 2)));
            AddCommand("invokePreset", true, Params("sessionName", typeof(string), "presetID", typeof(string), "groupID", typeof(string), "type", typeof(EPresetType)), (s, p) =>
            {
                string groupID = Arg<string>(p, 2);
                KernelProgrammer.Get(server, Arg<string>(p, 0)).Put(Presets().Applied(Arg<string>(p, 1), groupID == null ? null : KernelProgrammer.Group(server, groupID), Arg<EPresetType>(p, 3)));
                return null;
            });
            AddCommand("invokePresetEntry", true, Params("sessionName", typeof(string), "presetID", typeof(string), "groupID", typeof(string), "propertyID", typeof(string), "type", typeof(EPresetType)), (s, p) =>
            {
                IGUIDeviceGroup group = KernelProgrammer.Group(server, Arg<string>(p, 2));
                string name = group.GUIProperties.Where(c => c.ID == Arg<string>(p, 3)).Select(c => c.Name).FirstOrDefault();
                KernelProgrammer.Get(server, Arg<string>(p, 0)).Put(Presets().Applied(Arg<string>(p, 1), group, Arg<EPresetType>(p, 4)).Where(e => e.PropertyName == name));
                return null;
            });
            // the programmer holds the preset's values alone (blind: they are not output)
            AddCommand("editPresetInProgrammer", true, Params("sessionName", typeof(string), "presetID", typeof(string), "blind", typeof(bool)), (s, p) =>
            {
                KernelProgrammer programmer = KernelProgrammer.Get(server, Arg<string>(p, 0));
                List<ProgrammerEntry> entries = Presets().Applied(Arg<string>(p, 1), null, EPresetType.Global);
                programmer.Clear(null, null);
                programmer.Put(entries);
                if (Arg<bool>(p, 2))
                    programmer.OutputMode = EOutputMode.Blind;
                return null;
            });
            AddCommand("copyPreset", false, Params("presetID", typeof(string)), (s, p) =>
            {
                KernelPreset preset = Presets().Get(Arg<string>(p, 0));
                return Presets().Add("Copy of " + preset.Name, preset.Entries).ID;
            });
            AddCommand("deletePreset", true, Params("presetID", typeof(string)), (s, p) => { Presets().Remove(Arg<string>(p, 0)); return null; });
            ProjectFile.AddSection("Presets", project => project.Part(() => new KernelPresets(server)).ToXml(), (project, e) => project.Part(() => new KernelPresets(server)).Read(e));
        }

        /// <summary>The IDs of the group's properties that the preset's values applied to it are for (by name: a value on its own group has that group's property).</summary>
        private HashSet<string> PresetProperties(string presetID, string groupID, EPresetType type)
        {
            IGUIDeviceGroup group = KernelProgrammer.Group(server, groupID);
            List<string> names = Presets().Applied(presetID, group, type).Select(e => e.PropertyName).ToList();
            return new HashSet<string>(group.GUIProperties.Where(c => names.Contains(c.Name)).Select(c => c.ID));
        }
    }

    /// <summary>The presets of one project.</summary>
    internal sealed class KernelPresets
    {
        private readonly KernelServer server;
        private readonly List<KernelPreset> presets = new List<KernelPreset>();
        private int nextID = 1;

        public KernelPresets(KernelServer server)
        {
            this.server = server;
        }

        /// <summary>The presets (in an array of the interface type, which the GUI can read).</summary>
        public IGUIPreset[] All
        {
            get
            {
                lock (presets)
                    return presets.Cast<IGUIPreset>().ToArray();
            }
        }

        public KernelPreset Get(string id)
        {
            KernelPreset preset;
            lock (presets)
                preset = presets.FirstOrDefault(c => c.ID == id);
            if (preset == null)
                throw new NotExistingException(id, "There is no preset " + id);
            return preset;
        }

        public KernelPreset Add(string name, IEnumerable<ProgrammerEntry> entries)
        {
            KernelPreset preset;
            lock (presets)
            {
                int n = nextID++;
                preset = new KernelPreset(this, "Preset" + n, name ?? "Preset " + n, entries);
                presets.Add(preset);
            }
            Changed(preset, PresetChangedMessage.EChangeType.Add);
            return preset;
        }

        public object Change(string id, Func<List<ProgrammerEntry>, List<ProgrammerEntry>, IEnumerable<ProgrammerEntry>> change, List<ProgrammerEntry> programmer)
        {
            KernelPreset preset = Get(id);
            preset.Entries = change(preset.Entries, programmer).ToList();
            preset.Changed("GUISceneEntrys", null);
            return null;
        }

        public void Remove(string id)
        {
            KernelPreset preset = Get(id);
            lock (presets)
                presets.Remove(preset);
            Changed(preset, PresetChangedMessage.EChangeType.Remove);
            server.Publish(new PropertyObjectDisposedMessage("CacheManager", preset.FQN) { FQN = preset.FQN });
        }

        /// <summary>
        /// The preset's values as they go into the programmer: Global (or no group) for their own groups; Device for the
        /// devices of the given group, each the values stored for it; Property (and the others) for the
        /// given group, from all values of properties the group has.
        /// </summary>
        public List<ProgrammerEntry> Applied(string presetID, IGUIDeviceGroup group, EPresetType type)
        {
            KernelPreset preset = Get(presetID);
            IEnumerable<ProgrammerEntry> entries = preset.Entries;
            if (group != null && type != EPresetType.Global)
            {
                var devices = new HashSet<string>(group.GUIDevices.Select(d => d.ID));
                Dictionary<string, string> properties = group.GUIProperties.ToDictionary(c => c.Name, c => c.ID);
                Func<ProgrammerEntry, IEnumerable<string>> stored = e => KernelProgrammer.Devices(server, e).Select(d => d.ID);
                // Device: each device of the group takes the value stored for it (in the value's own group, less the devices not in the group)
                if (type == EPresetType.Device)
                    entries = entries.Where(e => stored(e).Any(devices.Contains))
                        .Select(e => { ProgrammerEntry c = e.Copy(); c.RemovedDevices.AddRange(stored(e).Where(d => !devices.Contains(d))); return c; });
                else
                    entries = entries.Where(e => properties.ContainsKey(e.PropertyName))
                        .Select(e => { ProgrammerEntry c = e.Copy(); c.GroupID = group.ID; c.PropertyID = properties[e.PropertyName]; c.RemovedDevices.Clear(); return c; })
                        .GroupBy(e => e.PropertyID).Select(g => g.First());
            }
            return entries.Select(e => { ProgrammerEntry c = e.Copy(); c.FromPreset = preset.Name; return c; }).ToList();
        }

        internal void Changed(KernelPreset preset, PresetChangedMessage.EChangeType type)
        {
            KernelProject project = server.ProjectManager.CurrentProject;
            if (project != null)
                project.Dirty = true;
            server.Publish(new PresetChangedMessage("PresetManager", "OnPresetChanged") { Type = type, PresetID = preset.ID });
        }

        internal void Publish(IMessage message)
        {
            server.Publish(message);
        }

        internal KernelServer Server
        {
            get { return server; }
        }

        public XElement ToXml()
        {
            lock (presets)
                return new XElement("Presets", new XAttribute("NextID", nextID), presets.Select(c => new XElement("Preset",
                    new XAttribute("ID", c.ID), new XAttribute("Name", c.Name ?? string.Empty), StoredValue.Write(c.Entries.ToArray()))));
        }

        public void Read(XElement element)
        {
            lock (presets)
            {
                foreach (XElement p in element.Elements("Preset"))
                    presets.Add(new KernelPreset(this, (string)p.Attribute("ID"), (string)p.Attribute("Name"), (ProgrammerEntry[])StoredValue.Read(p.Value)));
                nextID = (int?)element.Attribute("NextID") ?? presets.Count + 1;
            }
        }
    }

    public sealed class KernelPreset : MarshalByRefObject, IGUIPreset
    {
        internal const string FQN_PREFIX = "/PresetManager/Presets/";

        private readonly KernelPresets owner;
        private string name;
        private List<ProgrammerEntry> entries;

        internal KernelPreset(KernelPresets owner, string id, string name, IEnumerable<ProgrammerEntry> entries)
        {
            this.owner = owner;
            ID = id;
            this.name = name;
            this.entries = entries.Select(e => e.Copy()).ToList();
        }

        public string ID { get; private set; }
        public string FQN { get { return FQN_PREFIX + ID; } }
        public event PropertyChangedEvent PropertyChanged;
        public NumericFannedValue GUIDelay { get; set; }
        public NumericFannedValue GUIDelayDown { get; set; }
        public NumericFannedValue GUIFade { get; set; }
        public NumericFannedValue GUIFadeDown { get; set; }

        public string Name
        {
            get { return name; }
            set
            {
                if (string.IsNullOrEmpty(value) || value == name)
                    return;
                name = value;
                Changed("Name", value);
            }
        }

        internal List<ProgrammerEntry> Entries
        {
            get
            {
                lock (this)
                    return entries.Select(e => e.Copy()).ToList();
            }
            set
            {
                lock (this)
                    entries = value.Select(e => e.Copy()).ToList();
            }
        }

        public ReadOnlyCollection<IGUISceneEntry> GUISceneEntrys
        {
            get { return Entries.Select(e => (IGUISceneEntry)new KernelSceneEntry(owner.Server, FQN, e)).ToList().AsReadOnly(); }
        }

        internal void Changed(string property, object newValue)
        {
            owner.Publish(new PropertyChangedMessage("CacheManager", FQN) { FQN = FQN, Name = property, NewValue = newValue });
            owner.Changed(this, PresetChangedMessage.EChangeType.Update);
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
