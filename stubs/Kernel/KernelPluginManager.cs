// Stand-in for the kernel server (Lumos.exe): its plug-in manager (lookup "/KernelPluginManager"). The kernel
// is the host of the DMX plug-ins: it loads the plug-in assemblies of its Plugins folder (the build copies the
// repository's DMX plug-ins there), asks their factories for interfaces and drives the interfaces the GUI adds.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.Serialization.Formatters.Binary;
using System.Xml.Linq;
using DMXLIB;
using org.symefen.lumos.Kernel.DMX;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Plugin;

namespace Lumos.Kernel.StandIn
{
    public sealed class KernelPluginManager : MarshalByRefObject, IPluginManager
    {
        public const string PLUGIN_FOLDER = "Plugins";

        private sealed class Plugin
        {
            public PluginMetadata Metadata;
            public bool Enabled = true;
            public readonly List<IDMXInterfaceFactory> Factories = new List<IDMXInterfaceFactory>();
        }

        private sealed class UsedInterface
        {
            public IDMXInterface Interface;
            public readonly Dictionary<int, DMXAddress?> OutAddresses = new Dictionary<int, DMXAddress?>();
            public readonly Dictionary<int, DMXAddress?> InAddresses = new Dictionary<int, DMXAddress?>();
            public readonly Dictionary<int, string> Comments = new Dictionary<int, string>();
        }

        private readonly KernelServer server;
        private readonly string pluginFolder;
        private readonly KernelLog logger;
        private readonly MachineAddresses addresses = new MachineAddresses();
        private List<Plugin> plugins;
        private readonly Dictionary<string, UsedInterface> used = new Dictionary<string, UsedInterface>();

        internal KernelPluginManager(KernelServer server, string pluginFolder)
        {
            this.server = server;
            this.pluginFolder = pluginFolder;
            logger = new KernelLog(server);
        }

        /// <summary>The plug-ins, loaded on first use.</summary>
        private List<Plugin> LoadedPlugins
        {
            get
            {
                lock (this)
                {
                    if (plugins == null)
                        plugins = LoadPlugins();
                    return plugins;
                }
            }
        }

        /// <summary>Every assembly of the plug-in folder with public, concrete factories that have a parameterless constructor.</summary>
        private List<Plugin> LoadPlugins()
        {
            var result = new List<Plugin>();
            if (!Directory.Exists(pluginFolder))
                return result;
            foreach (string file in Directory.GetFiles(pluginFolder, "*.dll").OrderBy(c => c, StringComparer.Ordinal))
            {
                Type[] types;
                Assembly assembly;
                try
                {
                    assembly = Assembly.LoadFrom(file);
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    assembly = null;
                    types = e.Types.Where(c => c != null).ToArray();
                }
                catch (Exception e) when (e is BadImageFormatException || e is FileLoadException)
                {
                    continue;
                }
                var factoryTypes = types.Where(t => typeof(IDMXInterfaceFactory).IsAssignableFrom(t) && !t.IsAbstract && t.IsPublic
                                                    && t.GetConstructor(Type.EmptyTypes) != null && t != typeof(FactoryTimeoutDecorator)).ToList();
                if (factoryTypes.Count == 0)
                    continue;
                string name = Path.GetFileNameWithoutExtension(file);
                var plugin = new Plugin { Metadata = new PluginMetadata(name, assembly == null ? name : assembly.GetName().Name, EPluginType.Kernel) };
                foreach (Type t in factoryTypes)
                {
                    try
                    {
                        var decorator = new FactoryTimeoutDecorator((IDMXInterfaceFactory)Activator.CreateInstance(t));
                        var timeout = t.GetCustomAttribute<FactoryTimeoutAttribute>();
                        if (timeout != null)
                            decorator.Timeout = timeout.TimeoutInMs;
                        decorator.Logger = logger;
                        decorator.initialize();
                        plugin.Factories.Add(decorator);
                    }
                    catch (Exception e)
                    {
                        server.Log("The DMX plug-in factory {0} failed to start: {1}", t.FullName, (e.InnerException ?? e).Message);
                    }
                }
                server.Log("DMX plug-in {0}: {1} factory(ies)", name, plugin.Factories.Count);
                result.Add(plugin);
            }
            return result;
        }

        private IEnumerable<IDMXInterfaceFactory> EnabledFactories
        {
            get { return LoadedPlugins.Where(p => p.Enabled).SelectMany(p => p.Factories); }
        }

        private static IEnumerable<DMXInterfaceMetadata> Safe(Func<IEnumerable<DMXInterfaceMetadata>> list)
        {
            try
            {
                return (list() ?? Enumerable.Empty<DMXInterfaceMetadata>()).ToList();
            }
            catch (Exception)
            {
                return Enumerable.Empty<DMXInterfaceMetadata>();
            }
        }

        private UsedInterface Used(string interfaceId)
        {
            lock (used)
            {
                UsedInterface u;
                if (interfaceId == null || !used.TryGetValue(interfaceId, out u))
                    throw new NotExistingException(interfaceId, "No interface " + interfaceId + " is in use");
                return u;
            }
        }

        #region Plug-ins

        public ReadOnlyCollection<PluginMetadata> Plugins
        {
            get { return LoadedPlugins.Select(p => p.Metadata).ToList().AsReadOnly(); }
        }

        public PluginMetadata GetPluginMetadata(string pluginId)
        {
            return LoadedPlugins.Where(p => p.Metadata.ID == pluginId).Select(p => p.Metadata).FirstOrDefault();
        }

        public bool IsPluginEnabled(string pluginId)
        {
            return LoadedPlugins.Any(p => p.Metadata.ID == pluginId && p.Enabled);
        }

        public void EnablePlugin(string pluginId)
        {
            foreach (Plugin p in LoadedPlugins.Where(p => p.Metadata.ID == pluginId))
                p.Enabled = true;
        }

        public void DisablePlugin(string pluginId)
        {
            foreach (Plugin p in LoadedPlugins.Where(p => p.Metadata.ID == pluginId))
                p.Enabled = false;
        }

        /// <summary>The DMX plug-ins bring no GUI parts.</summary>
        public byte[] EmitedKernelAssembly
        {
            get { return null; }
        }

        /// <summary>The DMX plug-ins bring no windows.</summary>
        public Dictionary<byte[], List<string>> KernelPluginWindows
        {
            get { return new Dictionary<byte[], List<string>>(); }
        }

        #endregion

        #region Interfaces

        /// <summary>What the enabled factories offer: the interfaces they found (available) and the ones they support.</summary>
        public ReadOnlyCollection<DMXInterfaceMetadataContainer> AvailableInterfaces
        {
            get
            {
                var result = new List<DMXInterfaceMetadataContainer>();
                foreach (IDMXInterfaceFactory f in EnabledFactories)
                {
                    var found = Safe(() => f.Interfaces).ToList();
                    result.AddRange(found.Select(m => new DMXInterfaceMetadataContainer { Metadata = m, Available = true }));
                    result.AddRange(Safe(() => f.SupportedInterfaces).Where(m => !found.Contains(m))
                        .Select(m => new DMXInterfaceMetadataContainer { Metadata = m, Available = m.GenericInterface }));
                }
                return result.AsReadOnly();
            }
        }

        public ReadOnlyCollection<DMXInterfaceMetadataContainer> UsedInterfaces
        {
            get
            {
                lock (used)
                    return used.Values.Select(u => new DMXInterfaceMetadataContainer { Metadata = u.Interface.Metadata, Available = Working(u.Interface) ?? true }).ToList().AsReadOnly();
            }
        }

        private static bool? Working(IDMXInterface itf)
        {
            try
            {
                return itf.SupportsWorkingChangedEvent ? itf.GetInterfaceWorking() : (bool?)null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public bool? IsInterfaceAvailable(string interfaceId)
        {
            lock (used)
            {
                UsedInterface u;
                if (interfaceId != null && used.TryGetValue(interfaceId, out u))
                    return Working(u.Interface) ?? true;
            }
            if (EnabledFactories.Any(f => Safe(() => f.Interfaces).Any(m => m.InterfaceID == interfaceId)))
                return true;
            return null;
        }

        /// <summary>Creates the interface by the factory that offers it and starts it (a generic interface gets the next instance number).</summary>
        public DMXInterfaceMetadataContainer AddNewInterface(DMXInterfaceMetadata meta)
        {
            if (meta == null)
                throw new ArgumentNullException("meta");
            // A factory lists the interfaces it can still create; one that is in use already is found by its vendor.
            IDMXInterfaceFactory factory = EnabledFactories.FirstOrDefault(f => Safe(() => f.Interfaces).Concat(Safe(() => f.SupportedInterfaces)).Any(m => m.VendorID == meta.VendorID && m.ModelID == meta.ModelID))
                                           ?? EnabledFactories.FirstOrDefault(f => f.VendorID == meta.VendorID);
            if (factory == null)
                throw new NotExistingException(meta.InterfaceID, "No enabled plug-in offers the interface " + meta.InterfaceID);
            lock (used)
            {
                if (meta.GenericInterface && meta.GenericInstanceNumber == null)
                {
                    meta = meta.Clone(false);
                    int n = 1;
                    while (used.ContainsKey(InstanceID(meta, n)))
                        n++;
                    meta.GenericInstanceNumber = n;
                }
                if (used.ContainsKey(meta.InterfaceID))
                    throw new AlreadyRegisteredException("The interface " + meta.InterfaceID + " is in use already");
                IDMXInterface itf = factory.CreateInterface(meta);
                if (itf == null)
                    throw new NotExistingException(meta.InterfaceID, "The plug-in created no interface " + meta.InterfaceID);
                itf.Logger = logger;
                var ipUser = itf as IIPAddressUser;
                if (ipUser != null)
                    ipUser.AddressProvider = addresses;
                itf.initialize();
                itf.DMXInChanged += (s, e) => Received(itf, e.Port, e.Address, e.Value);
                itf.DMXInSingleChanged += (s, e) => Received(itf, e.Port, e.Address, new[] { e.Value });
                used[itf.Metadata.InterfaceID] = new UsedInterface { Interface = itf };
                server.Log("DMX interface {0} added", itf.Metadata.InterfaceID);
                return new DMXInterfaceMetadataContainer { Metadata = itf.Metadata, Available = Working(itf) ?? true };
            }
        }

        private static string InstanceID(DMXInterfaceMetadata meta, int n)
        {
            DMXInterfaceMetadata c = meta.Clone(false);
            c.GenericInstanceNumber = n;
            return c.InterfaceID;
        }

        public bool DeleteInterface(string interfaceId)
        {
            UsedInterface u;
            lock (used)
            {
                if (interfaceId == null || !used.TryGetValue(interfaceId, out u))
                    return false;
                used.Remove(interfaceId);
            }
            try
            {
                u.Interface.Enabled = false;
            }
            finally
            {
                u.Interface.Dispose();
            }
            server.Log("DMX interface {0} deleted", interfaceId);
            return true;
        }

        public ReadOnlyCollection<DMXInterfaceParameter> GetInterfaceParameters(string interfaceId)
        {
            return (Used(interfaceId).Interface.Parameters ?? Enumerable.Empty<DMXInterfaceParameter>()).ToList().AsReadOnly();
        }

        public object GetInterfaceParameter(string interfaceId, string parameter)
        {
            return Used(interfaceId).Interface.GetParameter(parameter);
        }

        public bool SetInterfaceParameter(string interfaceId, string parameter, object value)
        {
            return Used(interfaceId).Interface.SetParameter(parameter, value);
        }

        public bool TestInterfaceParameter(string interfaceId, string parameter, object value)
        {
            return Used(interfaceId).Interface.TestParameter(parameter, value);
        }

        public DMXAddress? GetDMXOutAddress(string interfaceId, int port)
        {
            DMXAddress? a;
            UsedInterface u = Used(interfaceId);
            lock (u)
                return u.OutAddresses.TryGetValue(port, out a) ? a : null;
        }

        public DMXAddress? GetDMXInAddress(string interfaceId, int port)
        {
            DMXAddress? a;
            UsedInterface u = Used(interfaceId);
            lock (u)
                return u.InAddresses.TryGetValue(port, out a) ? a : null;
        }

        /// <summary>Patches an output port to a DMX address (null unpatches it); false if the interface has no such port.</summary>
        public bool SetDMXOutAddress(string interfaceId, int port, DMXAddress? address)
        {
            UsedInterface u = Used(interfaceId);
            if (!u.Interface.Metadata.OutputPorts.Contains(port))
                return false;
            lock (u)
                u.OutAddresses[port] = address;
            SendFrames(u);
            return true;
        }

        public bool SetDMXInAddress(string interfaceId, int port, DMXAddress? address)
        {
            UsedInterface u = Used(interfaceId);
            if (!u.Interface.Metadata.InputPorts.Contains(port))
                return false;
            lock (u)
                u.InAddresses[port] = address;
            return true;
        }

        public EEnableResult SetEnabled(string interfaceId, bool state)
        {
            UsedInterface u = Used(interfaceId);
            try
            {
                u.Interface.Enabled = state;
                SendFrames(u);
                return u.Interface.Enabled == state ? EEnableResult.SUCCESS : EEnableResult.FAILED;
            }
            catch (EnableException e)
            {
                server.Log("DMX interface {0} could not be {1}: {2}", interfaceId, state ? "enabled" : "disabled", e.Message);
                return e.Reason == EnableException.EReason.CONFIG_ERROR ? EEnableResult.OPEN_SETTINGS : EEnableResult.FAILED;
            }
            catch (Exception e)
            {
                server.Log("DMX interface {0} failed: {1}", interfaceId, e.Message);
                return EEnableResult.ERROR;
            }
        }

        public bool GetEnabled(string interfaceId)
        {
            return Used(interfaceId).Interface.Enabled;
        }

        public EEnableResult SetOutputState(string interfaceId, int port, bool state)
        {
            EEnableResult result = SetPortState(interfaceId, itf => itf.SetOutputState(port, state));
            SendFrames(Used(interfaceId));
            return result;
        }

        public EEnableResult SetInputState(string interfaceId, int port, bool state)
        {
            return SetPortState(interfaceId, itf => itf.SetInputState(port, state));
        }

        private EEnableResult SetPortState(string interfaceId, Action<IDMXInterface> set)
        {
            UsedInterface u = Used(interfaceId);
            try
            {
                set(u.Interface);
                return EEnableResult.SUCCESS;
            }
            catch (Exception e)
            {
                server.Log("DMX interface {0}: port state not set: {1}", interfaceId, e.Message);
                return EEnableResult.ERROR;
            }
        }

        public bool[] GetOutputStates(string interfaceId, params int[] ports)
        {
            IDMXInterface itf = Used(interfaceId).Interface;
            return (ports ?? new int[0]).Select(itf.GetOutputState).ToArray();
        }

        public bool[] GetInputStates(string interfaceId, params int[] ports)
        {
            IDMXInterface itf = Used(interfaceId).Interface;
            return (ports ?? new int[0]).Select(itf.GetInputState).ToArray();
        }

        /// <summary>The kernel keeps no data of its own for an interface, so nothing is changed (not dirty).</summary>
        public DMXInterfaceSpecialData GetSpecialData(DMXInterfaceMetadata meta)
        {
            return new DMXInterfaceSpecialData { Dirty = false };
        }

        public string GetComment(string interfaceId, int port)
        {
            string c;
            UsedInterface u = Used(interfaceId);
            lock (u)
                return u.Comments.TryGetValue(port, out c) ? c : null;
        }

        public bool SetComment(string interfaceId, int port, string comment)
        {
            UsedInterface u = Used(interfaceId);
            lock (u)
                u.Comments[port] = comment;
            return true;
        }

        #endregion

        #region DMX values

        public const string OUT_PRODUCER = "DMXOutputUniverse";
        public const string OUT_CHANGED = "DMXValuesChanged";
        public const string IN_PRODUCER = "KernelPluginManager";
        public const string IN_CHANGED = "DMXInValuesChanged";
        /// <summary>The writer of the values the DMX-in => DMX-out mapping passes on.</summary>
        private const string MAPPING_WRITER = "DMX-In";

        private static readonly int UNIVERSE_SIZE = LumosDMXConstants.UNIVERSE_SIZE;
        // Indexed by the 1-based absolute address (index 0 is unused), as the GUI's channel overview reads them.
        private readonly byte[] outUniverse = new byte[LumosDMXConstants.MAX_DMX_UNIVERSES * LumosDMXConstants.UNIVERSE_SIZE + 1];
        private readonly byte[] inUniverse = new byte[LumosDMXConstants.MAX_DMX_UNIVERSES * LumosDMXConstants.UNIVERSE_SIZE + 1];
        /// <summary>The last writer of each output channel.</summary>
        private readonly Dictionary<int, string> writers = new Dictionary<int, string>();
        private DMXIn_2_OutMapping[] mappings = new DMXIn_2_OutMapping[0];

        /// <summary>The output values (lookup "/DMXOutputUniverse").</summary>
        public byte[] DMXOutUniverse
        {
            get { lock (outUniverse) return (byte[])outUniverse.Clone(); }
        }

        /// <summary>The values the interfaces received on their patched input ports (lookup "/KernelPluginManager/DMXInUniverse").</summary>
        public byte[] DMXInUniverse
        {
            get { lock (inUniverse) return (byte[])inUniverse.Clone(); }
        }

        /// <summary>Who wrote which output channels (lookup "/DMXOutputUniverse/Source").</summary>
        public DMXSourceMetadata[] OutSources
        {
            get
            {
                lock (outUniverse)
                    return writers.GroupBy(c => c.Value).Select(g => new DMXSourceMetadata { SourceID = g.Key, SourceName = g.Key, DMXChannels = g.Select(c => c.Key).OrderBy(c => c).ToArray() }).ToArray();
            }
        }

        public DMXIn_2_OutMapping[] In2OutMapping
        {
            get { lock (inUniverse) return mappings; }
            set { lock (inUniverse) mappings = (value ?? new DMXIn_2_OutMapping[0]).Where(c => c != null && c.In != null && c.Out != null).ToArray(); }
        }

        /// <summary>Sets output channels (1-based absolute addresses; others are skipped), sends them to the interfaces and tells the sessions.</summary>
        public void SetDMXChannels(int[] addresses, byte[] values, string writer)
        {
            var changed = new Dictionary<int, byte>();
            lock (outUniverse)
            {
                for (int i = 0; i < addresses.Length; i++)
                {
                    if (addresses[i] <= 0 || addresses[i] >= outUniverse.Length)
                        continue;
                    outUniverse[addresses[i]] = values[i];
                    writers[addresses[i]] = writer;
                    changed[addresses[i]] = values[i];
                }
            }
            if (changed.Count == 0)
                return;
            SendFrames(null, changed.Keys.ToArray());
            server.Publish(new DMXValuesChangeMessage(OUT_PRODUCER, OUT_CHANGED)
            {
                DMXAddresses = changed.Keys.ToArray(),
                DMXValues = changed.Values.ToArray(),
                Sources = new[] { new DMXSourceMetadata { SourceID = writer, SourceName = writer, DMXChannels = changed.Keys.ToArray() } }
            });
        }

        /// <summary>When values were sent, and how many (the last second's: lookup "/KernelMonitoringManager/DMXValuesPerSecond").</summary>
        private readonly Queue<KeyValuePair<DateTime, int>> sentValues = new Queue<KeyValuePair<DateTime, int>>();

        /// <summary>The number of DMX values sent to the interfaces in the last second.</summary>
        public int ValuesPerSecond
        {
            get
            {
                lock (sentValues)
                {
                    while (sentValues.Count > 0 && sentValues.Peek().Key < DateTime.UtcNow.AddSeconds(-1))
                        sentValues.Dequeue();
                    return sentValues.Sum(c => c.Value);
                }
            }
        }

        /// <summary>Sends the universes patched to the enabled output ports (of one interface, or of every one that outputs a changed address).</summary>
        private void SendFrames(UsedInterface only, int[] changed = null)
        {
            List<UsedInterface> targets;
            lock (used)
                targets = only != null ? new List<UsedInterface> { only } : used.Values.ToList();
            foreach (UsedInterface u in targets)
            {
                IDMXInterface itf = u.Interface;
                try
                {
                    if (!itf.Enabled)
                        continue;
                    KeyValuePair<int, DMXAddress?>[] ports;
                    lock (u)
                        ports = u.OutAddresses.Where(c => c.Value != null).ToArray();
                    bool sent = false;
                    foreach (var port in ports)
                    {
                        int start = port.Value.Value.Value;
                        if (!itf.GetOutputState(port.Key) || (changed != null && !changed.Any(a => a >= start && a < start + UNIVERSE_SIZE)))
                            continue;
                        var frame = new byte[UNIVERSE_SIZE];
                        lock (outUniverse)
                            Array.Copy(outUniverse, start, frame, 0, Math.Max(0, Math.Min(UNIVERSE_SIZE, outUniverse.Length - start)));
                        itf.SendDMX(port.Key, 0, frame);
                        itf.PortComplete(port.Key);
                        lock (sentValues)
                            sentValues.Enqueue(new KeyValuePair<DateTime, int>(DateTime.UtcNow, frame.Length));
                        sent = true;
                    }
                    if (sent)
                        itf.InterfaceComplete();
                }
                catch (Exception e)
                {
                    server.Log("DMX interface {0}: values not sent: {1}", itf.Metadata.InterfaceID, e.Message);
                }
            }
        }

        /// <summary>Values an interface received on a port: kept at the port's DMX-in address, told to the sessions and passed on by the mapping.</summary>
        private void Received(IDMXInterface itf, int port, int address, byte[] values)
        {
            UsedInterface u;
            DMXAddress? inAddress;
            lock (used)
                if (!used.TryGetValue(itf.Metadata.InterfaceID, out u))
                    return;
            lock (u)
                if (!u.InAddresses.TryGetValue(port, out inAddress) || inAddress == null)
                    return;
            int start = inAddress.Value.Value + address;
            var changed = new Dictionary<int, byte>();
            DMXIn_2_OutMapping[] passOn;
            lock (inUniverse)
            {
                for (int i = 0; i < values.Length && start + i < inUniverse.Length; i++)
                {
                    if (start + i > 0 && inUniverse[start + i] != values[i])
                        changed[start + i] = inUniverse[start + i] = values[i];
                }
                passOn = mappings.Where(m => changed.ContainsKey(m.In.Value.Value)).ToArray();
            }
            if (changed.Count == 0)
                return;
            server.Publish(new DMXValuesChangeMessage(IN_PRODUCER, IN_CHANGED) { DMXAddresses = changed.Keys.ToArray(), DMXValues = changed.Values.ToArray(), Sources = new DMXSourceMetadata[0] });
            if (passOn.Length > 0)
                SetDMXChannels(passOn.Select(m => m.Out.Value.Value).ToArray(), passOn.Select(m => changed[m.In.Value.Value]).ToArray(), MAPPING_WRITER);
        }

        #endregion

        #region Project file

        /// <summary>The interfaces in use, their settings, ports and the DMX-in => DMX-out mapping, as kept in the project file.</summary>
        internal XElement Save()
        {
            List<UsedInterface> list;
            lock (used)
                list = used.Values.ToList();
            return new XElement("DMXInterfaces",
                list.Select(u =>
                {
                    IDMXInterface itf = u.Interface;
                    lock (u)
                        return new XElement("Interface",
                            new XAttribute("ID", itf.Metadata.InterfaceID),
                            new XAttribute("Enabled", itf.Enabled),
                            new XElement("Metadata", Blob(itf.Metadata)),
                            (itf.Parameters ?? Enumerable.Empty<DMXInterfaceParameter>()).Where(c => !c.IsReadonly)
                                .Select(c => new XElement("Parameter", new XAttribute("Name", c.Name), Blob(itf.GetParameter(c.Name)))),
                            itf.Metadata.PortMetadata.Select(c => new XElement("Port",
                                new XAttribute("Port", c.Port),
                                new XAttribute("Output", c.IsOutput && itf.GetOutputState(c.Port)),
                                new XAttribute("Input", c.IsInput && itf.GetInputState(c.Port)),
                                Attribute("Out", u.OutAddresses, c.Port),
                                Attribute("In", u.InAddresses, c.Port),
                                u.Comments.ContainsKey(c.Port) && u.Comments[c.Port] != null ? new XAttribute("Comment", u.Comments[c.Port]) : null)));
                }),
                In2OutMapping.Select(m => new XElement("Mapping", new XAttribute("In", m.In.Value.ToString("A")), new XAttribute("Out", m.Out.Value.ToString("A")))));
        }

        private static XAttribute Attribute(string name, Dictionary<int, DMXAddress?> addresses, int port)
        {
            DMXAddress? a;
            return addresses.TryGetValue(port, out a) && a != null ? new XAttribute(name, a.Value.ToString("A")) : null;
        }

        private static string Blob(object value)
        {
            using (var ms = new MemoryStream())
            {
                new BinaryFormatter().Serialize(ms, value);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        private static object Unblob(string text)
        {
            using (var ms = new MemoryStream(Convert.FromBase64String(text)))
                return new BinaryFormatter().Deserialize(ms);
        }

        /// <summary>Replaces the interfaces in use and the mapping by those of a loaded project file.</summary>
        internal void Restore(XElement element)
        {
            foreach (string id in used.Keys.ToList())
                DeleteInterface(id);
            foreach (XElement e in element.Elements("Interface"))
            {
                try
                {
                    var meta = (DMXInterfaceMetadata)Unblob(e.Element("Metadata").Value);
                    string id = AddNewInterface(meta).Metadata.InterfaceID;
                    foreach (XElement p in e.Elements("Parameter"))
                    {
                        try
                        {
                            SetInterfaceParameter(id, (string)p.Attribute("Name"), Unblob(p.Value));
                        }
                        catch (Exception ex)
                        {
                            server.Log("DMX interface {0}: parameter {1} not restored: {2}", id, (string)p.Attribute("Name"), ex.Message);
                        }
                    }
                    foreach (XElement p in e.Elements("Port"))
                    {
                        int port = (int)p.Attribute("Port");
                        if (p.Attribute("Out") != null)
                            SetDMXOutAddress(id, port, DMXAddress.FromStringSingle((string)p.Attribute("Out")));
                        if (p.Attribute("In") != null)
                            SetDMXInAddress(id, port, DMXAddress.FromStringSingle((string)p.Attribute("In")));
                        if (p.Attribute("Comment") != null)
                            SetComment(id, port, (string)p.Attribute("Comment"));
                        if ((bool)p.Attribute("Output"))
                            SetOutputState(id, port, true);
                        if ((bool)p.Attribute("Input"))
                            SetInputState(id, port, true);
                    }
                    if ((bool)e.Attribute("Enabled"))
                        SetEnabled(id, true);
                }
                catch (Exception ex)
                {
                    server.Log("DMX interface {0} not restored: {1}", (string)e.Attribute("ID"), ex.Message);
                }
            }
            In2OutMapping = element.Elements("Mapping").Select(m => new DMXIn_2_OutMapping { In = DMXAddress.FromStringSingle((string)m.Attribute("In")), Out = DMXAddress.FromStringSingle((string)m.Attribute("Out")) }).ToArray();
        }

        #endregion

        /// <summary>Disables and disposes the interfaces and the factories.</summary>
        internal void Shutdown()
        {
            foreach (string id in used.Keys.ToList())
            {
                try
                {
                    DeleteInterface(id);
                }
                catch (Exception e)
                {
                    server.Log("DMX interface {0} did not stop: {1}", id, e.Message);
                }
            }
            lock (this)
            {
                foreach (IDMXInterfaceFactory f in (plugins ?? new List<Plugin>()).SelectMany(p => p.Factories))
                {
                    try
                    {
                        f.Dispose();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Returning null from this MarshalByRefObject override gives the remoted manager no lease,
        /// so .NET Remoting never disconnects it, however long the GUI leaves it idle. The base
        /// implementation instead returns a lease that expires after an idle time, and later calls
        /// through the GUI's proxy would then fail.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        /// <summary>This machine's IPv4 addresses (loopback included) for the plug-ins that send over IP.</summary>
        private sealed class MachineAddresses : IIPAddressProvider
        {
            public IEnumerable<ObjectContainer> PossibleIPAddresses
            {
                get
                {
                    return NetworkInterface.GetAllNetworkInterfaces().SelectMany(n => n.GetIPProperties().UnicastAddresses
                        .Where(a => a.Address.AddressFamily == AddressFamily.InterNetwork)
                        .Select(a => new ObjectContainer(a.Address + " (" + n.Name + ")", a.Address.ToString()))).ToList();
                }
            }

            public IEnumerable<string> UsedIPAddresses
            {
                get { return Enumerable.Empty<string>(); }
            }
        }

        /// <summary>The plug-ins' log lines go to the kernel's log.</summary>
        private sealed class KernelLog : ILog
        {
            private readonly KernelServer server;

            public KernelLog(KernelServer server)
            {
                this.server = server;
            }

            private bool Write(string level, string message, Exception e, object[] args)
            {
                server.Log("[{0}] {1}{2}", level, args == null || args.Length == 0 ? message : string.Format(message, args), e == null ? string.Empty : ": " + e.Message);
                return true;
            }

            public bool IsDebugEnabled { get { return false; } }
            public bool IsInfoEnabled { get { return true; } }
            public bool IsWarnEnabled { get { return true; } }
            public bool IsErrorEnabled { get { return true; } }
            public bool IsFatalEnabled { get { return true; } }
            public bool Debug(string message, params object[] args) { return false; }
            public bool Debug(string message, Exception e, params object[] args) { return false; }
            public bool Info(string message, params object[] args) { return Write("info", message, null, args); }
            public bool Info(string message, Exception e, params object[] args) { return Write("info", message, e, args); }
            public bool Warn(string message, params object[] args) { return Write("warn", message, null, args); }
            public bool Warn(string message, Exception e, params object[] args) { return Write("warn", message, e, args); }
            public bool Error(string message, params object[] args) { return Write("error", message, null, args); }
            public bool Error(string message, Exception e, params object[] args) { return Write("error", message, e, args); }
            public bool Fatal(string message, params object[] args) { return Write("fatal", message, null, args); }
            public bool Fatal(string message, Exception e, params object[] args) { return Write("fatal", message, e, args); }
        }
    }
}
