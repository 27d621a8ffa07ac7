// Stand-in for the kernel server (Lumos.exe): the banks and connection sets (graphs) of its input manager. A
// connection set holds input nodes (a source of a GUI session), output nodes (a sink) and the edges between their
// ports; a value of a source is passed along the edges of the active sets of active banks to the sinks, and the
// values on a set's ports are kept for its graph view (/Graph/PreviewValues/<set>, GraphProcessed). The one
// processor node type the stand-in offers passes what reaches its input on to its output. The banks are kept in the
// project file.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Linq;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Input.v2.Bank;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Messaging.Message.Input.v2;
using org.symefen.lumos.Kernel.Naming;

namespace Lumos.Kernel.StandIn
{
    public sealed partial class KernelCommands
    {
        partial void RegisterInput()
        {
            Func<InputBanks> banks = () => InputBanks.Of(server);
            AddCommand("CreateBank", false, Params(), (s, p) => banks()?.AddBank(null).ID);
            AddCommand("DeleteBank", false, Params("bank", typeof(string)), (s, p) => banks()?.DeleteBank(Arg<string>(p, 0)) ?? false);
            AddCommand("CloneBank", false, Params("bank", typeof(string)), (s, p) => banks()?.CloneBank(Arg<string>(p, 0)));
            AddCommand("CreateConnectionSet", false, Params("source", typeof(string), "sink", typeof(string), "bank", typeof(string), "active", typeof(bool)),
                (s, p) => banks()?.CreateConnectionSet(Arg<string>(p, 0), Arg<string>(p, 1), Arg<string>(p, 2), Arg<bool>(p, 3)) ?? false);
            AddCommand("CreateEmptyConnectionSet", false, Params("bank", typeof(string)), (s, p) => banks()?.CreateConnectionSet(null, null, Arg<string>(p, 0), true) ?? false);
            AddCommand("DeleteConnections", false, Params("graphs", typeof(string[]), "bank", typeof(string)), (s, p) => banks()?.DeleteConnections(Arg<string[]>(p, 0)) ?? false);
            AddCommand("MoveConnections", false, Params("graphs", typeof(string[]), "bank", typeof(string)), (s, p) => banks()?.MoveConnections(Arg<string[]>(p, 0), Arg<string>(p, 1)) ?? false);
            AddCommand("CloneConnection", false, Params("graph", typeof(string), "bank", typeof(string)), (s, p) => banks()?.CloneConnection(Arg<string>(p, 0), Arg<string>(p, 1)));
            AddCommand("CreateInput", false, Params("source", typeof(string), "graph", typeof(string)), (s, p) => banks()?.Graph(Arg<string>(p, 1))?.AddNode(ENodeType.INPUT, Arg<string>(p, 0)));
            AddCommand("CreateOutput", false, Params("sink", typeof(string), "graph", typeof(string)), (s, p) => banks()?.Graph(Arg<string>(p, 1))?.AddNode(ENodeType.OUTPUT, Arg<string>(p, 0)));
            AddCommand("ReplaceInput", false, Params("source", typeof(string), "node", typeof(GraphNodeID), "graph", typeof(string)), (s, p) => banks()?.Graph(Arg<string>(p, 2))?.Replace(Arg<GraphNodeID>(p, 1), Arg<string>(p, 0)));
            AddCommand("ReplaceOutput", false, Params("sink", typeof(string), "node", typeof(GraphNodeID), "graph", typeof(string)), (s, p) => banks()?.Graph(Arg<string>(p, 2))?.Replace(Arg<GraphNodeID>(p, 1), Arg<string>(p, 0)));
            AddCommand("AddEdge", false, Params("from", typeof(GraphNodePortID), "to", typeof(GraphNodePortID)), (s, p) => banks()?.GraphOf(Arg<GraphNodePortID>(p, 0).NodeID)?.Edge(Arg<GraphNodePortID>(p, 0), Arg<GraphNodePortID>(p, 1), true));
            AddCommand("DeleteEdge", false, Params("from", typeof(GraphNodePortID), "to", typeof(GraphNodePortID)), (s, p) => banks()?.GraphOf(Arg<GraphNodePortID>(p, 0).NodeID)?.Edge(Arg<GraphNodePortID>(p, 0), Arg<GraphNodePortID>(p, 1), false));
            AddCommand("DeleteNode", false, Params("node", typeof(GraphNodeID)), (s, p) => banks()?.GraphOf(Arg<GraphNodeID>(p, 0))?.DeleteNode(Arg<GraphNodeID>(p, 0)));
            AddCommand("AddNewNode", false, Params("graph", typeof(string), "type", typeof(string)), (s, p) => banks()?.Graph(Arg<string>(p, 0))?.AddProcessor(Arg<string>(p, 1)));
            AddLookupBelow("/Graph/PreviewValues/", (s, rest, p) => banks()?.Graph(rest)?.PreviewValues);
            server.InputManager.SourceValue = (id, value) => banks()?.Pass(id, value);
            ProjectFile.AddSection("InputBanks", project => project.Part(() => new InputBanks(server)).Save(), (project, element) => project.Part(() => new InputBanks(server)).Load(element));
        }
    }

    /// <summary>The input banks of a project.</summary>
    public sealed class InputBanks
    {
        internal readonly KernelServer Server;
        internal readonly List<KernelBank> Banks = new List<KernelBank>();

        internal InputBanks(KernelServer server)
        {
            Server = server;
        }

        /// <summary>The banks of the loaded project, or null.</summary>
        internal static InputBanks Of(KernelServer server)
        {
            KernelProject project = server.ProjectManager.CurrentProject;
            return project == null ? null : project.Part(() => new InputBanks(server));
        }

        internal KernelBank AddBank(string name)
        {
            lock (Banks)
            {
                uint number = Banks.Count == 0 ? 1 : Banks.Max(c => c.Number) + 1;
                var bank = new KernelBank(this, Guid.NewGuid().ToString(), name ?? "Bank " + number, number);
                Banks.Add(bank);
                return bank;
            }
        }

        internal KernelBank Bank(string id)
        {
            lock (Banks)
                return Banks.FirstOrDefault(c => c.ID == id);
        }

        internal KernelGraph Graph(string id)
        {
            lock (Banks)
                return Banks.SelectMany(c => c.GraphList).FirstOrDefault(c => c.ID == id);
        }

        internal KernelGraph GraphOf(GraphNodeID node)
        {
            lock (Banks)
                return Banks.SelectMany(c => c.GraphList).FirstOrDefault(c => c.NodeList.Any(n => n.ID.Equals(node)));
        }

        internal bool DeleteBank(string id)
        {
            KernelBank bank = Bank(id);
            if (bank == null)
                return false;
            lock (Banks)
                Banks.Remove(bank);
            Server.Publish(new PropertyObjectDisposedMessage("CacheManager", bank.FQN) { FQN = bank.FQN });
            return true;
        }

        internal string CloneBank(string id)
        {
            KernelBank bank = Bank(id);
            if (bank == null)
                return null;
            KernelBank clone = AddBank(bank.Name);
            clone.Active = bank.Active;
            foreach (KernelGraph g in bank.GraphList.ToList())
                clone.Add(g.Clone(clone));
            return clone.ID;
        }

        internal bool CreateConnectionSet(string source, string sink, string bankId, bool active)
        {
            KernelBank bank = Bank(bankId);
            if (bank == null)
                return false;
            var graph = new KernelGraph(bank, Guid.NewGuid().ToString()) { active = active };
            if (source != null && sink != null)
            {
                GraphNodePortID from = graph.AddNode(ENodeType.INPUT, source, false).Value;
                GraphNodePortID to = graph.AddNode(ENodeType.OUTPUT, sink, false).Value;
                graph.Edges.Add(Tuple.Create(from, to));
            }
            bank.Add(graph);
            return true;
        }

        internal bool DeleteConnections(string[] ids)
        {
            bool any = false;
            foreach (KernelGraph g in (ids ?? new string[0]).Select(Graph).Where(c => c != null).ToList())
            {
                g.Bank.Remove(g);
                any = true;
            }
            return any;
        }

        internal bool MoveConnections(string[] ids, string bankId)
        {
            KernelBank target = Bank(bankId);
            if (target == null)
                return false;
            foreach (KernelGraph g in (ids ?? new string[0]).Select(Graph).Where(c => c != null && c.Bank != target).ToList())
            {
                g.Bank.Remove(g);
                g.Bank = target;
                target.Add(g);
            }
            return true;
        }

        internal string CloneConnection(string id, string bankId)
        {
            KernelGraph g = Graph(id);
            if (g == null)
                return null;
            KernelBank target = Bank(bankId) ?? g.Bank;
            KernelGraph clone = g.Clone(target);
            target.Add(clone);
            return clone.ID;
        }

        /// <summary>Passes the value of a source along the edges of the active sets of the active banks to their sinks.</summary>
        internal void Pass(string sourceId, object value)
        {
            List<KernelGraph> graphs;
            lock (Banks)
                graphs = Banks.Where(b => b.Active).SelectMany(b => b.GraphList).Where(g => g.active).ToList();
            foreach (KernelGraph g in graphs)
                g.Pass(sourceId, value);
        }

        internal XElement Save()
        {
            lock (Banks)
                return new XElement("InputBanks", Banks.Select(b => new XElement("Bank",
                    new XAttribute("ID", b.ID), new XAttribute("Name", b.Name), new XAttribute("Number", b.Number), new XAttribute("Active", b.Active),
                    b.GraphList.Select(g => new XElement("Graph",
                        new XAttribute("ID", g.ID), new XAttribute("Name", g.name), new XAttribute("Active", g.active),
                        g.NodeList.Select(n => new XElement("Node", new XAttribute("ID", n.ID.NodeID), new XAttribute("Type", n.Type), new XAttribute("Element", n.ElementID),
                            n.Name == null ? null : new XAttribute("Name", n.Name))),
                        g.Edges.Select(e => new XElement("Edge", new XAttribute("From", e.Item1.NodeID.NodeID), new XAttribute("To", e.Item2.NodeID.NodeID))))))));
        }

        internal void Load(XElement element)
        {
            foreach (XElement b in element.Elements("Bank"))
            {
                var bank = new KernelBank(this, (string)b.Attribute("ID"), (string)b.Attribute("Name"), (uint)b.Attribute("Number")) { active = (bool)b.Attribute("Active") };
                foreach (XElement g in b.Elements("Graph"))
                {
                    var graph = new KernelGraph(bank, (string)g.Attribute("ID")) { name = (string)g.Attribute("Name"), active = (bool)g.Attribute("Active") };
                    foreach (XElement n in g.Elements("Node"))
                        graph.NodeList.Add(new KernelNode(new GraphNodeID((string)n.Attribute("ID")), (ENodeType)Enum.Parse(typeof(ENodeType), (string)n.Attribute("Type")), (string)n.Attribute("Element")) { Name = (string)n.Attribute("Name") });
                    foreach (XElement e in g.Elements("Edge"))
                        graph.Edges.Add(Tuple.Create(KernelNode.Port(new GraphNodeID((string)e.Attribute("From")), false), KernelNode.Port(new GraphNodeID((string)e.Attribute("To")), true)));
                    bank.GraphList.Add(graph);
                }
                Banks.Add(bank);
            }
        }
    }

    /// <summary>
    /// A node of a connection set: the input of a source or the output to a sink, with its one port, or a processor
    /// node (its element is its type) with an input and an output port.
    /// </summary>
    internal sealed class KernelNode
    {
        /// <summary>The node types the stand-in offers (the input manager's AvailableNodes).</summary>
        public static readonly NodeMetadata[] Types =
        {
            new NodeMetadata { TypeID = "PassThrough", Name = "Pass Through", Description = "Passes the value at its input on to its output.", Type = ENodeType.PROCESSOR, Ports = new PortMetadata[0] }
        };

        public readonly GraphNodeID ID;
        public readonly ENodeType Type;
        public string ElementID;
        /// <summary>The name given in the node's properties, or null.</summary>
        public string Name;

        public KernelNode(GraphNodeID id, ENodeType type, string elementID)
        {
            ID = id;
            Type = type;
            ElementID = elementID;
        }

        /// <summary>An input node has an output port, an output node an input port.</summary>
        public static GraphNodePortID Port(GraphNodeID node, bool isInput)
        {
            return new GraphNodePortID(node, isInput ? "In" : "Out");
        }

        public GraphNodePortID PortID
        {
            get { return Port(ID, Type == ENodeType.OUTPUT); }
        }

        public IEnumerable<GraphNodePortID> Ports
        {
            get { return Type == ENodeType.PROCESSOR ? new[] { Port(ID, true), Port(ID, false) } : new[] { PortID }; }
        }
    }

    public sealed class KernelBank : MarshalByRefObject, IGUIBank
    {
        private readonly InputBanks owner;
        internal readonly List<KernelGraph> GraphList = new List<KernelGraph>();
        private string name;
        private uint number;
        internal bool active = true;

        internal KernelBank(InputBanks owner, string id, string name, uint number)
        {
            this.owner = owner;
            ID = id;
            this.name = name;
            this.number = number;
        }

        internal KernelServer Server { get { return owner.Server; } }
        public string ID { get; private set; }
        public string FQN { get { return "/InputManager/Bank/" + ID; } }
        public event PropertyChangedEvent PropertyChanged;

        // A change is told only when the value differs: the GUI's rows write back what they are told.
        public string Name { get { return name; } set { if (name != value) { name = value; Changed("Name"); } } }
        public uint Number { get { return number; } set { if (number != value) { number = value; Changed("Number"); } } }
        public bool Active { get { return active; } set { if (active != value) { active = value; Changed("Active"); } } }

        public IEnumerable<IGUIGraph> Graphs
        {
            get { lock (GraphList) return GraphList.Cast<IGUIGraph>().ToList(); }
        }

        internal void Add(KernelGraph g)
        {
            lock (GraphList)
                GraphList.Add(g);
            Changed("Graphs");
        }

        internal void Remove(KernelGraph g)
        {
            lock (GraphList)
                GraphList.Remove(g);
            Changed("Graphs");
        }

        // A change carries no value: the GUI's facade then reads the current one. The input window writes a value it
        // is told of back to the kernel, so a message that came after a later change would set the older value again,
        // and two such messages would set each other's value back for ever.
        internal void Changed(string property)
        {
            Server.Publish(new PropertyChangedMessage("CacheManager", FQN) { FQN = FQN, Name = property });
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    public sealed class KernelGraph : MarshalByRefObject, IGUIGraph
    {
        internal KernelBank Bank;
        internal readonly List<KernelNode> NodeList = new List<KernelNode>();
        internal readonly List<Tuple<GraphNodePortID, GraphNodePortID>> Edges = new List<Tuple<GraphNodePortID, GraphNodePortID>>();
        private readonly Dictionary<GraphNodePortID, string> preview = new Dictionary<GraphNodePortID, string>();
        internal string name = string.Empty;
        internal bool active = true;

        internal KernelGraph(KernelBank bank, string id)
        {
            Bank = bank;
            ID = id;
        }

        public string ID { get; private set; }
        public string FQN { get { return "/InputManager/Graph/" + ID; } }
        public event PropertyChangedEvent PropertyChanged;

        public string Name { get { return name; } set { if (name != value) { name = value; Changed("Name"); } } }
        public bool Active { get { return active; } set { if (active != value) { active = value; Changed("Active"); } } }

        public EGraphState State
        {
            get { return active ? EGraphState.Running : EGraphState.Stopped; }
        }

        public ReadOnlyCollection<NodeMetadata> Nodes
        {
            get
            {
                lock (NodeList)
                    return NodeList.Select(n => new NodeMetadata
                    {
                        ID = n.ID,
                        Name = NodeName(n),
                        TypeID = n.Type == ENodeType.PROCESSOR ? n.ElementID : n.Type.ToString(),
                        Type = n.Type,
                        Description = n.Type == ENodeType.PROCESSOR ? KernelNode.Types.First(t => t.TypeID == n.ElementID).Description : null,
                        Ports = n.Ports.Select(p => new PortMetadata
                        {
                            ID = p,
                            IsInput = p.PortID == "In",
                            DisplayName = p.PortID,
                            ShortName = p.PortID,
                            ConnectedPorts = Edges.Where(e => e.Item1.Equals(p)).Select(e => e.Item2)
                                .Concat(Edges.Where(e => e.Item2.Equals(p)).Select(e => e.Item1)).ToList()
                        }).ToList()
                    }).ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// The name given in the node's properties, else: the display name of the node's source or sink as its session
        /// registered it, else its ID; the name of a processor node's type.
        /// </summary>
        private string NodeName(KernelNode n)
        {
            if (n.Name != null)
                return n.Name;
            if (n.Type == ENodeType.PROCESSOR)
                return KernelNode.Types.First(t => t.TypeID == n.ElementID).Name;
            IInputElement e = n.Type == ENodeType.INPUT ? (IInputElement)Bank.Server.InputManager.GetSource(n.ElementID) : Bank.Server.InputManager.GetSink(n.ElementID);
            return e != null ? e.DisplayName : n.ElementID;
        }

        private KernelNode Node(GraphNodeID id)
        {
            lock (NodeList)
                return NodeList.FirstOrDefault(n => n.ID.Equals(id));
        }

        /// <summary>A node has one parameter, its name (the GUI shows it as the node's title).</summary>
        public List<GenericParameter> GetNodeParameters(GraphNodeID node)
        {
            return new List<GenericParameter> { new GraphNodeParameter(ParameterBase.PARA_NAME, typeof(string), EGenericParameterOptions.UserEditable) };
        }

        public object getNodeParameter(GraphNodeID node, GenericParameter parameter)
        {
            KernelNode n = Node(node);
            return n != null && parameter != null && parameter.Name == ParameterBase.PARA_NAME ? NodeName(n) : null;
        }

        public bool? setNodeParameter(GraphNodeID node, GenericParameter parameter, object value)
        {
            KernelNode n = Node(node);
            if (n == null || testNodeParameter(node, parameter, value) != true)
                return false;
            n.Name = (string)value;
            // The GUI's graph facade clears its nodes on "Nodes" and tells its view the node's parameter changed.
            Bank.Server.Publish(new ItemParameterChangedMessage("CacheManager", FQN) { FQN = FQN, Name = "Nodes", ItemID = node.NodeID, ParameterName = parameter.Name, NewValue = null });
            return true;
        }

        public bool? testNodeParameter(GraphNodeID node, GenericParameter parameter, object value)
        {
            return parameter != null && parameter.Name == ParameterBase.PARA_NAME && !string.IsNullOrWhiteSpace(value as string);
        }

        internal Dictionary<GraphNodePortID, string> PreviewValues
        {
            get { lock (preview) return new Dictionary<GraphNodePortID, string>(preview); }
        }

        internal GraphNodePortID? AddNode(ENodeType type, string elementID, bool tell = true)
        {
            if (elementID == null)
                return null;
            var node = new KernelNode(new GraphNodeID(Guid.NewGuid().ToString()), type, elementID);
            lock (NodeList)
                NodeList.Add(node);
            if (tell)
                Changed("Nodes");
            return node.PortID;
        }

        /// <summary>Adds a node of one of the offered processor types.</summary>
        internal GraphNodeID? AddProcessor(string type)
        {
            if (!KernelNode.Types.Any(t => t.TypeID == type))
                return null;
            var node = new KernelNode(new GraphNodeID(Guid.NewGuid().ToString()), ENodeType.PROCESSOR, type);
            lock (NodeList)
                NodeList.Add(node);
            Changed("Nodes");
            return node.ID;
        }

        internal GraphNodeID? Replace(GraphNodeID id, string elementID)
        {
            KernelNode node;
            lock (NodeList)
                node = NodeList.FirstOrDefault(n => n.ID.Equals(id));
            if (node == null || elementID == null)
                return null;
            node.ElementID = elementID;
            Changed("Nodes");
            return node.ID;
        }

        internal bool? DeleteNode(GraphNodeID id)
        {
            lock (NodeList)
            {
                if (NodeList.RemoveAll(n => n.ID.Equals(id)) == 0)
                    return false;
                Edges.RemoveAll(e => e.Item1.NodeID.Equals(id) || e.Item2.NodeID.Equals(id));
            }
            Changed("Nodes");
            return true;
        }

        /// <summary>Adds or deletes the edge from an output port to an input port of another node of this set.</summary>
        internal bool? Edge(GraphNodePortID from, GraphNodePortID to, bool add)
        {
            lock (NodeList)
            {
                if (from.PortID != "Out" || to.PortID != "In" || from.NodeID.Equals(to.NodeID)
                    || !NodeList.Any(n => n.Ports.Contains(from)) || !NodeList.Any(n => n.Ports.Contains(to)))
                    return false;
                var edge = Tuple.Create(from, to);
                if (add == Edges.Contains(edge))
                    return false;
                if (add)
                    Edges.Add(edge);
                else
                    Edges.Remove(edge);
            }
            Changed("Edges");
            return true;
        }

        internal void Pass(string sourceId, object value)
        {
            var sinks = new List<KernelNode>();
            List<GraphNodePortID> ports;
            lock (NodeList)
            {
                ports = NodeList.Where(n => n.Type == ENodeType.INPUT && n.ElementID == sourceId).Select(n => n.PortID).ToList();
                // The value goes along the edges from each port reached; a processor node passes it on to its output.
                for (int i = 0; i < ports.Count; i++)
                    foreach (GraphNodePortID to in Edges.Where(e => e.Item1.Equals(ports[i])).Select(e => e.Item2).Where(p => !ports.Contains(p)).ToList())
                    {
                        ports.Add(to);
                        KernelNode n = Node(to.NodeID);
                        if (n.Type == ENodeType.OUTPUT)
                            sinks.Add(n);
                        else if (!ports.Contains(KernelNode.Port(n.ID, false)))
                            ports.Add(KernelNode.Port(n.ID, false));
                    }
                lock (preview)
                    foreach (GraphNodePortID p in ports)
                        preview[p] = Convert.ToString(value);
            }
            // The graph view shows the values on its ports.
            if (ports.Count > 0)
                Bank.Server.Publish(new GraphProcessedMessage(KernelInputManager.PRODUCER, "GraphProcessed") { GraphID = ID, Values = PreviewValues });
            foreach (KernelNode n in sinks)
            {
                IInputSink sink = Bank.Server.InputManager.GetSink(n.ElementID);
                if (sink != null)
                    sink.UpdateValue(value);
            }
        }

        internal KernelGraph Clone(KernelBank bank)
        {
            var clone = new KernelGraph(bank, Guid.NewGuid().ToString()) { name = name, active = active };
            var ids = new Dictionary<GraphNodeID, GraphNodeID>();
            lock (NodeList)
            {
                foreach (KernelNode n in NodeList)
                {
                    ids[n.ID] = new GraphNodeID(Guid.NewGuid().ToString());
                    clone.NodeList.Add(new KernelNode(ids[n.ID], n.Type, n.ElementID) { Name = n.Name });
                }
                clone.Edges.AddRange(Edges.Select(e => Tuple.Create(KernelNode.Port(ids[e.Item1.NodeID], false), KernelNode.Port(ids[e.Item2.NodeID], true))));
            }
            return clone;
        }

        // carries no value, as KernelBank.Changed
        private void Changed(string property)
        {
            Bank.Server.Publish(new PropertyChangedMessage("CacheManager", FQN) { FQN = FQN, Name = property });
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
