// Stand-in for the kernel server (Lumos.exe): its attachable manager (effects and filters). Two plain effects on
// numeric properties, "Sine" and "Rectangle", with the parameters Speed (periods per second) and Amplitude (0..1);
// their graph is computed from these parameters (one second, from the middle level). It keeps the saved effect
// presets of the project (group "Saved") and the effects the programmers of the sessions attached to the properties
// of device groups: lookups "/AttachableManager/SavedGroupType", "/AttachableManager/AvailableAttachables[/<group>]";
// commands canAttachToGroup, canAttachToProperty, setProgrammerAttachable, deleteProgrammerAttachable,
// saveAttachablePreset, setAttachablePresetName, deleteAttachablePreset, getAttachablePreset, replaceAttachablePreset,
// getAttachablePrototype, getEffectCardinality, getEffectGraph, getEffectGraphFromProgrammer,
// getEffectVectorsFromProgrammer. The programmer values list the effects
// attached to them; the sessions read and set their parameters. Nothing is output.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.PropertyValue.Attachable;
using org.symefen.lumos.Kernel.PropertyValue.EffectVisalizationData;

namespace Lumos.Kernel.StandIn
{
    public sealed partial class KernelCommands
    {
        partial void RegisterEffects()
        {
            MessagesByProducer[KernelEffects.PRODUCER] = new[] { KernelEffects.GROUP_CHANGED, KernelEffects.SAVED_PARAMETER_CHANGED };
            Func<KernelEffects> effects = () =>
            {
                KernelProject project = server.ProjectManager.CurrentProject;
                if (project == null)
                    throw new NotAllowedException("There is no project");
                return project.Part(() => new KernelEffects(server, project));
            };
            Func<object[], int, AttachableMetadata> meta = (p, i) => Arg<AttachableMetadata>(p, i);
            // Without a project there are the effects and no saved ones.
            Func<string, ReadOnlyCollection<AttachableMetadata>> available = group => server.ProjectManager.CurrentProject == null
                ? KernelEffects.Available(group, new KernelEffect[0]) : effects().Available(group);
            AddLookup("/AttachableManager/SavedGroupType", (s, p) => KernelEffects.SAVED);
            AddLookup("/AttachableManager/AvailableAttachables", (s, p) => available(null));
            AddLookupBelow("/AttachableManager/AvailableAttachables/", (s, group, p) => available(group));
            // The saved effects are those of the project now open.
            server.ProjectManager.CurrentChanged += () => server.Publish(new GenericStringMessage(KernelEffects.PRODUCER, KernelEffects.GROUP_CHANGED, null, KernelEffects.SAVED));
            AddCommand("canAttachToGroup", false, Params("attachable", typeof(AttachableMetadata), "groupID", typeof(string)),
                (s, p) => new HashSet<string>(NumericProperties(Arg<string>(p, 1)).Select(c => c.ID)));
            AddCommand("canAttachToProperty", false, Params("attachable", typeof(AttachableMetadata), "groupID", typeof(string), "propertyID", typeof(string)),
                (s, p) => NumericProperties(Arg<string>(p, 1)).Any(c => c.ID == Arg<string>(p, 2)));
            AddCommand("setProgrammerAttachable", false, Params("sessionName", typeof(string), "groupID", typeof(string), "propertyID", typeof(string), "attachable", typeof(AttachableMetadata)),
                (s, p) =>
                {
                    if (NumericProperties(Arg<string>(p, 1)).All(c => c.ID != Arg<string>(p, 2)))
                        throw new NotAllowedException("The effect can't be attached to the property " + Arg<string>(p, 2));
                    return effects().Attach(Arg<string>(p, 0), Arg<string>(p, 1), Arg<string>(p, 2), meta(p, 3));
                });
            AddCommand("deleteProgrammerAttachable", false, Params("sessionName", typeof(string), "attachableID", typeof(string)),
                (s, p) => effects().Detach(Arg<string>(p, 0), Arg<string>(p, 1)));
            AddCommand("saveAttachablePreset", false, Params("parameters", typeof(AttachableParameterBag)), (s, p) => effects().Save(Arg<AttachableParameterBag>(p, 0)));
            AddCommand("setAttachablePresetName", true, Params("savedID", typeof(string), "name", typeof(string)), (s, p) => { effects().Rename(Arg<string>(p, 0), Arg<string>(p, 1)); return null; });
            AddCommand("deleteAttachablePreset", true, Params("savedID", typeof(string)), (s, p) => { effects().Delete(Arg<string>(p, 0)); return null; });
            AddCommand("getAttachablePreset", false, Params("savedID", typeof(string)), (s, p) => effects().Preset(Arg<string>(p, 0)).Bag());
            AddCommand("replaceAttachablePreset", true, Params("savedID", typeof(string), "parameters", typeof(AttachableParameterBag)),
                (s, p) => { effects().Replace(Arg<string>(p, 0), Arg<AttachableParameterBag>(p, 1)); return null; });
            AddCommand("getAttachablePrototype", false, Params("savedID", typeof(string)), (s, p) => new KernelEffect(effects().Preset(Arg<string>(p, 0))));
            AddCommand("getEffectCardinality", false, Params("attachable", typeof(AttachableMetadata)), (s, p) => KernelEffects.Prototype(meta(p, 0)).Cardinality);
            AddCommand("getEffectGraph", false, Params("attachable", typeof(AttachableMetadata), "maxPoints", typeof(int), "parameters", typeof(AttachableParameterBag)),
                (s, p) =>
                {
                    AttachableMetadata m = meta(p, 0);
                    AttachableParameterBag bag = p.Length > 2 ? p[2] as AttachableParameterBag : null;
                    if (bag == null && m.SavedID != null)
                        bag = effects().Preset(m.SavedID).Bag();
                    return KernelEffects.Graph(m, bag, Arg<int>(p, 1));
                });
            AddCommand("getEffectGraphFromProgrammer", false, Params("maxPoints", typeof(int), "sessionName", typeof(string), "groupID", typeof(string), "propertyID", typeof(string), "effectID", typeof(string)),
                (s, p) =>
                {
                    KernelEffect e = effects().Attached(Arg<string>(p, 1), Arg<string>(p, 2), Arg<string>(p, 3), Arg<string>(p, 4));
                    return e == null ? null : KernelEffects.Graph(e.Metadata, e.Bag(), Arg<int>(p, 0));
                });
            AddCommand("getEffectVectorsFromProgrammer", false, Params("sessionName", typeof(string), "groupID", typeof(string), "propertyID", typeof(string), "effectID", typeof(string)),
                (s, p) =>
                {
                    KernelEffect e = effects().Attached(Arg<string>(p, 0), Arg<string>(p, 1), Arg<string>(p, 2), Arg<string>(p, 3));
                    return e == null ? null : KernelProgrammer.Group(server, Arg<string>(p, 1)).GUIDevices.Select(d => d.ID).ToArray();
                });
            ProjectFile.AddSection("Effects", project => project.Part(() => new KernelEffects(server, project)).ToXml(),
                (project, e) => project.Part(() => new KernelEffects(server, project)).Read(e));
        }

        /// <summary>The properties of the group that have a numeric value (those the effects move).</summary>
        private IEnumerable<IGUIDeviceProperty> NumericProperties(string groupID)
        {
            return KernelProgrammer.Group(server, groupID).GUIProperties.Where(c => c.CurrentOutputValue is double);
        }
    }

    /// <summary>The saved effect presets and the effects attached in the programmers, of one project.</summary>
    public sealed class KernelEffects
    {
        public const string PRODUCER = "AttachableManager";
        public const string GROUP_CHANGED = "OnAttachableGroupChanged";
        public const string SAVED_PARAMETER_CHANGED = "OnAttachableSavedParameterChanged";
        public const string SAVED = "Saved";
        public const string EFFECT = "Effect";
        public const string SPEED = "Speed";
        public const string AMPLITUDE = "Amplitude";
        private static readonly string[] EFFECTS = { "Sine", "Rectangle" };

        private readonly KernelServer server;
        private readonly KernelProject project;
        private readonly List<KernelEffect> presets = new List<KernelEffect>();
        // session, group and property of each attached effect
        private readonly List<KeyValuePair<string[], KernelEffect>> attached = new List<KeyValuePair<string[], KernelEffect>>();

        internal KernelEffects(KernelServer server, KernelProject project)
        {
            this.server = server;
            this.project = project;
        }

        /// <summary>The effect a metadata names (a preset names the effect it was saved from); the parameters the effects have.</summary>
        internal static AttachableMetadata Prototype(AttachableMetadata m)
        {
            string name = m == null ? null : m.Tag as string ?? m.DisplayName;
            if (!EFFECTS.Contains(name))
                throw new NotExistingException(name, "There is no effect " + name);
            return new AttachableMetadata { DisplayName = name, GroupName = EFFECT, Type = EFFECT, Cardinality = 1, Tag = name };
        }

        internal ReadOnlyCollection<AttachableMetadata> Available(string group)
        {
            lock (presets)
                return Available(group, presets.ToList());
        }

        /// <summary>The effects and the saved ones (of the group, or all).</summary>
        internal static ReadOnlyCollection<AttachableMetadata> Available(string group, IEnumerable<KernelEffect> saved)
        {
            return EFFECTS.Select(e => Prototype(new AttachableMetadata { DisplayName = e })).Concat(saved.Select(c => c.Metadata))
                .Where(c => group == null || c.GroupName == group).ToList().AsReadOnly();
        }

        internal KernelEffect Preset(string id)
        {
            lock (presets)
            {
                KernelEffect preset = presets.FirstOrDefault(c => c.Metadata.SavedID == id);
                if (preset == null)
                    throw new NotExistingException(id, "There is no saved effect " + id);
                return preset;
            }
        }

        /// <summary>A preset of the effect and the parameters of the bag; its ID.</summary>
        internal string Save(AttachableParameterBag bag)
        {
            AttachableMetadata prototype = Prototype(bag.Value);
            var preset = new KernelEffect(new AttachablePresetMetadata
            {
                DisplayName = NextName(prototype.DisplayName), GroupName = SAVED, Type = EFFECT, Cardinality = prototype.Cardinality,
                Tag = prototype.Tag, SavedID = Guid.NewGuid().ToString()
            }, bag);
            lock (presets)
                presets.Add(preset);
            Changed(GROUP_CHANGED, SAVED);
            return preset.Metadata.SavedID;
        }

        private string NextName(string name)
        {
            lock (presets)
            {
                string next = name;
                for (int i = 2; presets.Any(c => c.Metadata.DisplayName == next); i++)
                    next = name + " " + i;
                return next;
            }
        }

        internal void Rename(string id, string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                throw new ArgumentException("The name of a saved effect must not be empty");
            Preset(id).Metadata.DisplayName = name;
            Changed(GROUP_CHANGED, SAVED);
        }

        internal void Delete(string id)
        {
            KernelEffect preset = Preset(id);
            lock (presets)
                presets.Remove(preset);
            Changed(GROUP_CHANGED, SAVED);
        }

        internal void Replace(string id, AttachableParameterBag bag)
        {
            Preset(id).SetParameters(bag);
            Changed(SAVED_PARAMETER_CHANGED, "SavedParameter");
        }

        /// <summary>Attaches the effect (with the preset's or the default parameters) to the property in the session's programmer, in place of one attached before; the attached effect.</summary>
        internal KernelEffect Attach(string sessionName, string groupID, string propertyID, AttachableMetadata m)
        {
            AttachableMetadata prototype = Prototype(m);
            var effect = new KernelEffect(new AttachableMetadata { DisplayName = prototype.DisplayName, GroupName = prototype.GroupName, Type = EFFECT, Cardinality = prototype.Cardinality, Tag = prototype.Tag, SavedID = Guid.NewGuid().ToString() },
                m.SavedID != null ? Preset(m.SavedID).Bag() : null);
            var key = new[] { sessionName, groupID, propertyID };
            lock (attached)
            {
                attached.RemoveAll(c => c.Key.SequenceEqual(key));
                attached.Add(new KeyValuePair<string[], KernelEffect>(key, effect));
            }
            Changed(key);
            return effect;
        }

        /// <summary>Takes the effect out of the session's programmer; false if it holds no effect with this ID.</summary>
        internal bool Detach(string sessionName, string effectID)
        {
            KeyValuePair<string[], KernelEffect> entry;
            lock (attached)
            {
                entry = attached.FirstOrDefault(c => c.Key[0] == sessionName && c.Value.ID == effectID);
                if (entry.Key == null)
                    return false;
                attached.Remove(entry);
            }
            Changed(entry.Key);
            return true;
        }

        /// <summary>Tells the GUI that the effects of the property (session, group, property) changed; its property facade, which keeps the programmer value it read, reads it again.</summary>
        private void Changed(string[] key)
        {
            project.Dirty = true;
            string fqn = KernelProgrammer.Group(server, key[1]).GUIProperties.First(c => c.ID == key[2]).FQN;
            server.Publish(new PropertyChangedMessage("CacheManager", fqn) { FQN = fqn, Name = "ProgrammerPropValue" });
            server.Publish(new SceneEntryChangedMessage("Programmer/" + key[0], "SceneChanged") { Type = SceneEntryChangedMessage.EChangeType.DETAILS, PropertyID = key[2] });
        }

        /// <summary>The effect attached to the property in the session's programmer (with this ID, if given), or null.</summary>
        internal KernelEffect Attached(string sessionName, string groupID, string propertyID, string effectID)
        {
            var key = new[] { sessionName, groupID, propertyID };
            lock (attached)
                return attached.Where(c => c.Key.SequenceEqual(key) && (effectID == null || c.Value.ID == effectID)).Select(c => c.Value).FirstOrDefault();
        }

        /// <summary>The effects attached to the property in the session's programmer, as its programmer value lists them (none without a project).</summary>
        internal static ReadOnlyCollection<AttachedAttachable> AttachedTo(KernelServer server, string sessionName, string groupID, string propertyID)
        {
            KernelProject project = server.ProjectManager.CurrentProject;
            var key = new[] { sessionName, groupID, propertyID };
            var list = new List<AttachedAttachable>();
            if (project != null)
            {
                KernelEffects effects = project.Part(() => new KernelEffects(server, project));
                lock (effects.attached)
                    list.AddRange(effects.attached.Where(c => c.Key.SequenceEqual(key)).Select(c => new AttachedAttachable(c.Value, null)));
            }
            return list.AsReadOnly();
        }

        /// <summary>The effect attached in the session's programmer that the parameter belongs to (null if none and not <paramref name="required"/>).</summary>
        internal static KernelEffect OwnerOf(KernelServer server, string sessionName, AttachableParameter parameter, bool required = true)
        {
            KernelProject project = server.ProjectManager.CurrentProject;
            KernelEffects effects = project == null ? null : project.Part(() => new KernelEffects(server, project));
            KernelEffect effect = null;
            if (effects != null && parameter != null)
                lock (effects.attached)
                    effect = effects.attached.Where(c => c.Key[0] == sessionName && c.Value.ID == parameter.AttachableID).Select(c => c.Value).FirstOrDefault();
            if (effect == null && required)
                throw new NotExistingException(parameter == null ? null : parameter.AttachableID, "There is no effect " + (parameter == null ? null : parameter.AttachableID) + " in the programmer");
            return effect;
        }

        /// <summary>Sets the parameter of the effect attached in the session's programmer; whether the value was taken.</summary>
        internal static bool SetParameter(KernelServer server, string sessionName, AttachableParameter parameter, object value)
        {
            if (!OwnerOf(server, sessionName, parameter).setParameter(parameter, value))
                return false;
            server.ProjectManager.CurrentProject.Dirty = true;
            return true;
        }

        /// <summary>One period of the effect per second of Speed, sampled at maxPoints points over one second.</summary>
        internal static EffectGraphData Graph(AttachableMetadata m, AttachableParameterBag bag, int maxPoints)
        {
            AttachableMetadata prototype = Prototype(m);
            double speed = KernelEffect.Number(bag, SPEED), amplitude = KernelEffect.Number(bag, AMPLITUDE);
            int n = Math.Max(2, maxPoints);
            var values = new double[n];
            for (int i = 0; i < n; i++)
            {
                double wave = Math.Sin(2 * Math.PI * speed * i / (n - 1));
                if ((string)prototype.Tag == "Rectangle")
                    wave = wave >= 0 ? 1 : -1;
                values[i] = 0.5 + amplitude / 2 * wave;
            }
            return new EffectGraphData(prototype.Cardinality, new[] { values });
        }

        private void Changed(string messageID, string message)
        {
            project.Dirty = true;
            server.Publish(new GenericStringMessage(PRODUCER, messageID, null, message));
        }

        internal XElement ToXml()
        {
            lock (presets)
                lock (attached)
                    return new XElement("Effects",
                        presets.Select(c => c.ToXml("Preset")),
                        attached.Select(c => c.Value.ToXml("Attached", new XAttribute("Session", c.Key[0]), new XAttribute("Group", c.Key[1]), new XAttribute("Property", c.Key[2]))));
        }

        internal void Read(XElement element)
        {
            lock (presets)
                presets.AddRange(element.Elements("Preset").Select(e => KernelEffect.Read(e, new AttachablePresetMetadata { GroupName = SAVED })));
            lock (attached)
                attached.AddRange(element.Elements("Attached").Select(e => new KeyValuePair<string[], KernelEffect>(
                    new[] { (string)e.Attribute("Session"), (string)e.Attribute("Group"), (string)e.Attribute("Property") },
                    KernelEffect.Read(e, new AttachableMetadata { GroupName = EFFECT }))));
        }
    }

    /// <summary>An effect with its parameters: a saved preset, or one attached to a programmer value.</summary>
    public sealed class KernelEffect : MarshalByRefObject, IGUIPropertyAttachable
    {
        private readonly Dictionary<string, double> values = new Dictionary<string, double> { { KernelEffects.SPEED, 1d }, { KernelEffects.AMPLITUDE, 1d } };

        internal KernelEffect(AttachableMetadata metadata, AttachableParameterBag bag)
        {
            Metadata = metadata;
            if (bag != null)
                SetParameters(bag);
        }

        /// <summary>The prototype of a preset: its parameters, named like the preset.</summary>
        internal KernelEffect(KernelEffect preset) : this(preset.Metadata, preset.Bag())
        {
        }

        internal AttachableMetadata Metadata { get; private set; }

        public string ID { get { return Metadata.SavedID; } }
        public string FQN { get { return "/AttachableManager/Attachables/" + ID; } }
        public string ParentID { get { return null; } }
        public string Name { get { return Metadata.DisplayName; } }
        public string Type { get { return Metadata.Type; } }
        public string AttachableGroup { get { return Metadata.GroupName; } }
        public bool IsFannedClone { get { return false; } }
        public event PropertyChangedEvent PropertyChanged;

        /// <summary>A number of the bag (or 1, the default of both parameters).</summary>
        internal static double Number(AttachableParameterBag bag, string name)
        {
            object v = bag == null ? null : bag.GetParameter(name);
            return v is IConvertible ? Convert.ToDouble(v) : 1d;
        }

        internal void SetParameters(AttachableParameterBag bag)
        {
            lock (values)
                foreach (string name in values.Keys.ToList())
                    values[name] = Number(bag, name);
        }

        internal AttachableParameterBag Bag()
        {
            var bag = new AttachableParameterBag(Metadata);
            lock (values)
                foreach (var v in values)
                    bag.SetParameter(v.Key, v.Value);
            return bag;
        }

        public List<AttachableParameter> Parameters
        {
            get
            {
                return new List<AttachableParameter>
                {
                    new AttachableParameter(KernelEffects.SPEED, typeof(double)) { LowerBound = 0.01d, UpperBound = 100d, AttachableID = ID },
                    new AttachableParameter(KernelEffects.AMPLITUDE, typeof(double)) { LowerBound = 0d, UpperBound = 1d, AttachableID = ID }
                };
            }
        }

        public object getParameter(AttachableParameter parameter)
        {
            lock (values)
            {
                double v;
                if (parameter == null || !values.TryGetValue(parameter.Name, out v))
                    throw new NotExistingException(parameter == null ? null : parameter.Name, "The effect has no parameter " + (parameter == null ? null : parameter.Name));
                return v;
            }
        }

        public bool setParameter(AttachableParameter parameter, object value)
        {
            if (!testParameter(parameter, value))
                return false;
            lock (values)
                values[parameter.Name] = Convert.ToDouble(value);
            return true;
        }

        public bool testParameter(AttachableParameter parameter, object value)
        {
            AttachableParameter p = parameter == null ? null : Parameters.FirstOrDefault(c => c.Name == parameter.Name);
            if (p == null || !(value is IConvertible))
                return false;
            double d = Convert.ToDouble(value);
            return d >= (double)p.LowerBound && d <= (double)p.UpperBound;
        }

        internal XElement ToXml(string name, params object[] more)
        {
            lock (values)
                return new XElement(name, more, new XAttribute("ID", ID), new XAttribute("Name", Name), new XAttribute("Effect", (string)Metadata.Tag),
                    values.Select(v => new XAttribute(v.Key, v.Value)));
        }

        internal static KernelEffect Read(XElement e, AttachableMetadata metadata)
        {
            AttachableMetadata prototype = KernelEffects.Prototype(new AttachableMetadata { DisplayName = (string)e.Attribute("Effect") });
            metadata.SavedID = (string)e.Attribute("ID");
            metadata.DisplayName = (string)e.Attribute("Name");
            metadata.Type = KernelEffects.EFFECT;
            metadata.Cardinality = prototype.Cardinality;
            metadata.Tag = prototype.Tag;
            var effect = new KernelEffect(metadata, null);
            lock (effect.values)
                foreach (string name in effect.values.Keys.ToList())
                    effect.values[name] = (double?)e.Attribute(name) ?? 1d;
            return effect;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
