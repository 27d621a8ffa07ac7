// Stand-in for the kernel server (Lumos.exe): the managers the GUI looks up when it connects: the monitoring manager
// ("/KernelMonitoringManager") and the default configurations ("/DefaultConfigurationManager/Application/<name>",
// ".../Project/<name>"): for executors, executor pages, cue lists, cue list groups and stage views the parameters a
// new item takes with its values. The application's are kept in memory and are what a new project starts with; the
// project's are kept in its file, and the kernel gives them to the items it makes.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Lumos.GUI.Windows.LiveView;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.DefaultConfiguration;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.GUISession;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Monitoring;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Project;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.Scene.Entry;
using org.symefen.lumos.Kernel.Scene.Trigger;
using org.symefen.lumos.Kernel.Settings;

namespace Lumos.Kernel.StandIn
{
    /// <summary>No monitor slots; the stand-in sends no DMX values.</summary>
    public sealed class KernelMonitoringManager : MarshalByRefObject, IMonitoringManager
    {
        public IEnumerable<MonitorSlot> getMonitorSlots(string user)
        {
            return new MonitorSlot[0];
        }

        public IEnumerable<MonitorSlot> MonitorSlots
        {
            get { return new MonitorSlot[0]; }
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public sealed partial class KernelCommands
    {
        /// <summary>The defaults a new project starts from ("/DefaultConfigurationManager/Application/&lt;name&gt;").</summary>
        internal KernelDefaultConfigurations ApplicationDefaults { get; private set; }

        partial void RegisterSettings()
        {
            ApplicationDefaults = new KernelDefaultConfigurations(server, null);
            // A new project takes the application's defaults when it is opened; a loaded one has them from its file.
            server.ProjectManager.CurrentChanged += () =>
            {
                KernelProject project = server.ProjectManager.CurrentProject;
                if (project != null)
                    KernelDefaultConfigurations.Of(server, project);
            };
            ProjectFile.AddSection("DefaultConfigurations", project => KernelDefaultConfigurations.Of(server, project).Write(),
                (project, e) => KernelDefaultConfigurations.Of(server, project).Read(e));
        }
    }

    /// <summary>
    /// The default configurations of the application or of a project: for each kind of item (executor, executor page,
    /// cue list, cue list group, stage view) the parameters its items take, with the values a new item of that kind
    /// gets (its name and number are the default name and the item's number). A project's start from the
    /// application's and are kept in its file.
    /// </summary>
    public sealed class KernelDefaultConfigurations
    {
        public static readonly string[] Names = { "Executor", "ExecutorPage", "Cuelist", "CuelistGroup", "Stageview" };
        private const string PREFIX = "/DefaultConfigurationManager/";

        /// <summary>What a new stage view takes (the GUI keeps the stage views).</summary>
        private static readonly Dictionary<GenericParameter, object> StageView = new Dictionary<GenericParameter, object>
        {
            { new GenericParameter("Name", typeof(string)), "Stage View" },
            { new GenericParameter("Background", typeof(string)), null },
            { new GenericParameter("BackgroundLayout", typeof(ImageLayout)), ImageLayout.None },
            { new GenericParameter("Options", typeof(ELiveViewOptions)), ELiveViewOptions.DEVICE_NUMBER | ELiveViewOptions.DEVICE_NAME | ELiveViewOptions.INTENSITY | ELiveViewOptions.SHOW_MENU_STRIP },
            { new GenericParameter("GridSpace", typeof(double)), 20d },
            { new GenericParameter("BeamDisplayType", typeof(string), EGenericParameterOptions.Default, new object[] { "DISABLED", "DROPDOWN", "ENABLED" }), "ENABLED" },
            { new GenericParameter("ForeColor", typeof(Color)), Color.White },
            { new GenericParameter("ForeColorSelected", typeof(Color)), Color.Black },
            { new GenericParameter("BackColor", typeof(Color)), Color.FromArgb(64, 64, 64) },
            { new GenericParameter("BackColorSelected", typeof(Color)), Color.Orange },
            { new GenericParameter("BackColorRelatedSelected", typeof(Color)), Color.FromArgb(255, 220, 160) },
        };

        private readonly Dictionary<string, KernelDefaultConfiguration> configurations = new Dictionary<string, KernelDefaultConfiguration>();
        private readonly KernelServer server;
        private readonly KernelProject project;

        /// <summary>The application's defaults (<paramref name="project"/> null) or the project's, a copy of the application's.</summary>
        internal KernelDefaultConfigurations(KernelServer server, KernelProject project)
        {
            this.server = server;
            this.project = project;
            Add("Executor", new KernelExecutor(null, null, 0, "Executor"));
            Add("ExecutorPage", new KernelExecutorPage(null, null, 0, "Executor Page"));
            Add("Cuelist", new KernelSceneList(null, null, "Cuelist", 0));
            Add("CuelistGroup", new KernelSceneListGroup(null, null, "Cuelist Group", 0));
            configurations["Stageview"] = new KernelDefaultConfiguration(this, "Stageview", typeof(GenericParameter), StageView);
            if (project != null)
                foreach (KernelDefaultConfiguration c in server.Commands.ApplicationDefaults.configurations.Values)
                    configurations[c.Name].CopyFrom(c);
        }

        /// <summary>The project's default configurations, made from the application's on first use.</summary>
        internal static KernelDefaultConfigurations Of(KernelServer server, KernelProject project)
        {
            return project.Part(() => new KernelDefaultConfigurations(server, project));
        }

        private void Add<T>(string name, IParameterable<T> newItem) where T : GenericParameter
        {
            configurations[name] = new KernelDefaultConfiguration(this, name, typeof(T), newItem.Parameters.ToDictionary(p => (GenericParameter)p, p => newItem.getParameter(p)));
        }

        internal ESettingsType Type { get { return project == null ? ESettingsType.APPLICATION : ESettingsType.PROJECT; } }

        /// <summary>The configuration of the kind; one with no parameters for a kind that has none.</summary>
        internal KernelDefaultConfiguration Get(string name)
        {
            KernelDefaultConfiguration c;
            return configurations.TryGetValue(name, out c) ? c : new KernelDefaultConfiguration(this, name, typeof(GenericParameter), new Dictionary<GenericParameter, object>());
        }

        /// <summary>Gives a new item numbered <paramref name="number"/> the values of its kind's configuration.</summary>
        internal void Give<T>(string name, IParameterable<T> item, uint number) where T : GenericParameter
        {
            KernelDefaultConfiguration c = configurations[name];
            foreach (T p in item.Parameters)
                item.setParameter(p, p.Name == ParameterBase.PARA_NAME ? c.Value(p.Name) + " " + number : c.Value(p.Name));
        }

        internal void Changed(KernelDefaultConfiguration c, string parameter, object value)
        {
            if (project != null)
                project.Dirty = true;
            server.Publish(new PropertyChangedMessage("CacheManager", c.FQN) { FQN = c.FQN, Name = parameter, NewValue = value });
        }

        internal string FQN(string name)
        {
            return PREFIX + (project == null ? "Application/" : "Project/") + name;
        }

        internal XElement Write()
        {
            return new XElement("DefaultConfigurations", configurations.Values.Select(c => new XElement("DefaultConfiguration", new XAttribute("Name", c.Name),
                c.Parameters.Select(p => new XElement("Parameter", new XAttribute("Name", p.Name), StoredValue.Write(c.Value(p.Name)) is string v ? new XAttribute("Value", v) : null)))));
        }

        internal void Read(XElement element)
        {
            foreach (XElement c in element.Elements("DefaultConfiguration"))
            {
                KernelDefaultConfiguration configuration;
                if (configurations.TryGetValue((string)c.Attribute("Name"), out configuration))
                    foreach (XElement p in c.Elements("Parameter"))
                        configuration.Store((string)p.Attribute("Name"), StoredValue.Read((string)p.Attribute("Value")));
            }
        }
    }

    /// <summary>The default configuration of one kind of item: its parameters and their values.</summary>
    public sealed class KernelDefaultConfiguration : MarshalByRefObject, IGUIDefaultConfiguration
    {
        private readonly KernelDefaultConfigurations owner;
        private readonly List<GenericParameter> parameters;
        private readonly Dictionary<string, object> values;

        internal KernelDefaultConfiguration(KernelDefaultConfigurations owner, string name, Type parameterType, Dictionary<GenericParameter, object> defaults)
        {
            this.owner = owner;
            ID = name;
            Name = name;
            ParameterType = parameterType;
            parameters = defaults.Keys.ToList();
            values = defaults.ToDictionary(c => c.Key.Name, c => c.Value);
        }

        public string ID { get; private set; }
        public string Name { get; private set; }
        public string FQN { get { return owner.FQN(Name); } }
        public ESettingsType ConfigurationType { get { return owner.Type; } }
        public Type ParameterType { get; private set; }
        public event PropertyChangedEvent PropertyChanged;

        public List<GenericParameter> Parameters
        {
            get { return parameters.ToList(); }
        }

        internal object Value(string parameter)
        {
            lock (values)
                return values[parameter];
        }

        /// <summary>Takes a value read back from the project file for a parameter it has.</summary>
        internal void Store(string parameter, object value)
        {
            lock (values)
                if (values.ContainsKey(parameter))
                    values[parameter] = value;
        }

        internal void CopyFrom(KernelDefaultConfiguration other)
        {
            foreach (GenericParameter p in parameters)
                Store(p.Name, other.Value(p.Name));
        }

        public object getParameter(GenericParameter parameter)
        {
            lock (values)
            {
                object value;
                if (parameter == null || !values.TryGetValue(parameter.Name, out value))
                    throw new KeyNotFoundException("The default configuration " + Name + " has no parameter " + (parameter == null ? null : parameter.Name));
                return value;
            }
        }

        public bool setParameter(GenericParameter parameter, object value)
        {
            if (!testParameter(parameter, value))
                return false;
            Store(parameter.Name, value);
            owner.Changed(this, parameter.Name, value);
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(parameter.Name, value));
            return true;
        }

        /// <summary>A value of the parameter's type (null where the type takes it).</summary>
        public bool testParameter(GenericParameter parameter, object value)
        {
            GenericParameter p = parameter == null ? null : parameters.FirstOrDefault(c => c.Name == parameter.Name);
            return p != null && (value == null ? !p.ParameterType.IsValueType : p.ParameterType.IsInstanceOfType(value));
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
