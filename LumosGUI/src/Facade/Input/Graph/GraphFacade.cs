/*
 * Wraps a kernel graph (IGUIGraph) for the GUI. Simple values are cached in the facade's keyed
 * store. Failed kernel calls are retried when reload(ex) allows it. GUI-only node parameters such
 * as position are merged into the kernel's parameter lists and kept in the FacadeManager store.
 * Reads follow one pattern: return the cached entry, otherwise fetch from Value, store it and
 * return it; on an exception, call itself again if reload(ex) returns true, otherwise rethrow,
 * with reloadSuccess() in finally. Edge and node edits run named "Kernel" commands on the
 * connection's GUI session, and each success clears the node cache so the next Nodes read
 * refetches.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Lumos.GUI.Exceptions;
using LumosLIB.Kernel;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Naming;
using Lumos.GUI.Connection;


namespace Lumos.GUI.Facade.Input.Graph
{
    public class GraphFacade : AbstractFacade<IGUIGraph>, IGraphFacade, IGUIGraph, ILookupable
    {
        /// <summary>
        /// Cache key for the node list. It is also matched as a property name in OnPropertyChanged,
        /// so the cache key and the notification name must stay equal.
        /// </summary>
        private const string NODES_CACHE = "Nodes";

        public event EventHandler NodesChanged;

        public event FacadeParameterChangedEvent<object> NodeParameterChanged;

        public event EventHandler EdgesChanged;

        public event EventHandler ActiveChanged;

        public event EventHandler NameChanged;

        public GraphFacade(IGUIGraph graph)
            : base(graph)
        {
        }

        protected override string GUIFacadeID
        {
            get { return ID; }
        }

        public string ID
        {
            get
            {
                // A missing or non-string entry falls through to the kernel fetch. A cached ID is
                // returned without touching Value.
                if (this["ID"] is string value) return value;

                try
                {
                    this["ID"] = value = Value.ID;
                    return value;
                }
                catch (Exception ex)
                {
                    // A retry reruns the whole getter. Because nothing was cached on the failed
                    // attempt, it fetches from Value again.
                    if (reload(ex)) return ID;

                    throw;
                }
                finally
                {
                    // Runs after a successful fetch, after a retried call has returned, and before
                    // a rethrow propagates.
                    reloadSuccess();
                }
            }
        }

        public string Name
        {
            get
            {
                if (this["Name"] is string value) return value;

                try
                {
                    this["Name"] = value = Value.Name;
                    return value;
                }
                catch (Exception ex)
                {
                    if (reload(ex)) return Name;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
            set
            {
                try
                {
                    // The cache is cleared before the kernel write. If the write throws, the next
                    // read fetches from the kernel instead of returning the old cached name.
                    clearCache("Name");
                    Value.Name = value;
                }
                catch (Exception ex)
                {
                    // The retry goes through the setter again, so the cache is cleared a second
                    // time before the write.
                    if (reload(ex)) Name = value;

                    else throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public bool Active
        {
            get
            {
                // The type pattern separates "not cached" from a cached false, so a false value is
                // served from the cache too.
                if (this["Active"] is bool b) return b;

                try
                {
                    // Boxes the kernel value into the cache and unboxes the assignment's result to
                    // return it.
                    return (bool)(this["Active"] = (object)Value.Active);
                }
                catch (Exception ex)
                {
                    if (reload(ex)) return Active;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
            set
            {
                try
                {
                    clearCache("Active");
                    Value.Active = value;
                }
                catch (Exception ex)
                {
                    if (reload(ex)) Active = value;

                    else throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public EGraphState State
        {
            get
            {
                // State is never cached, so every read calls the kernel.
                try
                {
                    return Value.State;
                }
                catch (Exception ex)
                {
                    if (reload(ex)) return State;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public System.Collections.ObjectModel.ReadOnlyCollection<NodeMetadata> Nodes
        {
            get
            {
                // The cached collection is reused until clearCache(NODES_CACHE) runs after an edge
                // or node command succeeds, or after an "Edges" notification.
                if (this[NODES_CACHE] is System.Collections.ObjectModel.ReadOnlyCollection<NodeMetadata> c) return c;

                try
                {
                    this[NODES_CACHE] = c = Value.Nodes;
                    return c;
                }
                catch (Exception ex)
                {
                    if (reload(ex)) return Nodes;

                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public string getInputDisplayString(string inputDelimiter)
        {
            // Takes INPUT nodes, each with the first non-null category among its ports, and orders
            // them by name. A node "Mic" whose category renders as "Audio -> Live" becomes "Audio
            // -> Live -> Mic". A node with no category shows its bare name. The entries are joined
            // with inputDelimiter.
            return Nodes
                .Where(c => c.Type == ENodeType.INPUT)
                .Select(c => new { c.Name, Category = c.Ports.Select(p=>p.Category).NotNull().FirstOrDefault() })
                .OrderBy(c => c.Name)
                .Select(c => (c.Category == null) ? c.Name : $"{c.Category.ToHierarchicalString(" -> ")}{" -> "}{c.Name}")
                .Implode(inputDelimiter, false);
        }

        public string getNodeDisplayString(string inputDelimiter)
        {
            // Ordering by (MemberInputValue == null) puts false before true, so processors with a
            // member input value come first, each group sorted by name. Nodes "B"(value 2),
            // "A"(none) and "C"(value 1) give "B(2)", "C(1)", "A".
            return Nodes.Where(c => c.Type == ENodeType.PROCESSOR)
                .Select(c => new { c.Name, c.MemberInputValue })
                .OrderBy(c => c.MemberInputValue == null).ThenBy(c=>c.Name)
                .Select(c => (c.MemberInputValue == null) ? c.Name : $"{c.Name}({c.MemberInputValue})")
                .Implode(inputDelimiter, false);
        }

        public string getOutputDisplayString(string outputDelimiter)
        {
            // Same formatting as the input string, applied to OUTPUT nodes and joined with
            // outputDelimiter.
            return Nodes.Where(c => c.Type == ENodeType.OUTPUT)
                .Select(c => new { c.Name, Category = c.Ports.Select(p => p.Category).NotNull().FirstOrDefault() })
                .OrderBy(c => c.Name)
                .Select(c => (c.Category == null) ? c.Name : $"{c.Category.ToHierarchicalString(" -> ")}{" -> "}{c.Name}")
                .Implode(outputDelimiter, false);
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs args)
        {
            base.OnPropertyChanged(args);
            // Item parameter changes are handled here and return early, so they never reach the
            // property-name switch.
            if (args is ItemParameterChangedEventArgs)
            {
                var pcea = (ItemParameterChangedEventArgs)args;
                // Searches the cached node list. If no node has that ID, null is passed as the
                // event's sender.
                var node = Nodes.FirstOrDefault(c => c.ID.NodeID == pcea.ItemID);
                NodeParameterChanged?.Invoke(node, pcea.ParameterName, pcea.NewValue);
                return;
            }

            switch (args.PropertyName)
            {
                case NODES_CACHE: 
                    NodesChanged?.Invoke(this, EventArgs.Empty); 
                    break;

                case "Edges":
                    // Edge changes can alter port data in the node metadata, so the cached list is
                    // dropped. Only EdgesChanged is raised here, not NodesChanged.
                    clearCache(NODES_CACHE);
                    EdgesChanged?.Invoke(this, EventArgs.Empty); 
                    break;

                case "Active": 
                    ActiveChanged?.Invoke(this, EventArgs.Empty); 
                    break;

                case "Name": 
                    NameChanged?.Invoke(this, EventArgs.Empty); 
                    break;
            }
        }

        public List<GenericParameter> GetNodeParameters(GraphNodeID nodeId)
        {
            try
            {
                var paras = Value.GetNodeParameters(nodeId);
                if (paras != null)
                {
                    foreach (var p in paras)
                    {
                        // Every kernel parameter is put under a translated "Kernel Properties"
                        // root category, replacing any category set earlier.
                        p.RootCategory = new ParameterCategory(T._("Kernel Properties"));

                        // The IsTranslated flag stops the text from being translated twice when
                        // the same parameter objects come back on a later call.
                        if (!p.IsTranslated)
                        {
                            p.DisplayName = T._(p.DisplayName);
                            p.Description = T._(p.Description);
                            p.IsTranslated = true;
                        }
                    }

                    // The GUI-only position parameter is appended after the kernel parameters.
                    // This happens only when the kernel returned a list; a null result is passed
                    // through as null.
                    var guiParas = new List<FacadeParameter>()
                    {
                        new FacadeParameter(FacadeParameter.PARA_POSITION, T._("GUI Properties"), "GUI Properties", typeof(Point))
                    };
                    paras.AddRange(guiParas);
                }

                return paras;
            }
            catch (Exception ex)
            {
                if (reload(ex)) return GetNodeParameters(nodeId);

                throw;
            }
            finally
            {
                reloadSuccess();
            }
        }

        public object getNodeParameter(GraphNodeID nodeId, GenericParameter parameter)
        {
            try
            {
                if (parameter is FacadeParameter)
                {
                    // Position parameters are matched by name suffix and read from the per-node
                    // store. Other facade parameters are read from the FacadeManager under the key
                    // "<NodeID>-<name>".
                    if (parameter.Name.EndsWith(FacadeParameter.PARA_POSITION)) return getPositionForNode(nodeId);

                    return FacadeManager.getInstance().getFacadeParameter(this, nodeId.NodeID + "-" + parameter.Name);
                }

                return Value.getNodeParameter(nodeId, parameter);
            }
            catch (Exception ex)
            {
                if (reload(ex)) return getNodeParameter(nodeId, parameter);

                throw;
            }
            finally
            {
                reloadSuccess();
            }
        }

        public bool? setNodeParameter(GraphNodeID nodeId, GenericParameter parameter, object value)
        {
            try
            {
                if (parameter is FacadeParameter)
                {
                    if (parameter.Name.EndsWith(FacadeParameter.PARA_POSITION))
                    {
                        // A non-Point value is rejected with false and nothing is stored.
                        if (!(value is Point)) return false;

                        return setPositionForNode(nodeId, (Point)value);
                    }

                    // Any other facade parameter is stored as given, under the same
                    // "<NodeID>-<name>" key used for reading.
                    FacadeManager.getInstance().setFacadeParameter(this, nodeId.NodeID + "-" + parameter.Name, value);
                    return true;
                }

                return Value.setNodeParameter(nodeId, parameter, value);
            }
            catch (Exception ex)
            {
                if (reload(ex)) return setNodeParameter(nodeId, parameter, value);

                throw;
            }
            finally
            {
                reloadSuccess();
            }
        }

        public bool? testNodeParameter(GraphNodeID nodeId, GenericParameter parameter, object value)
        {
            try
            {
                if (parameter is FacadeParameter)
                {
                    // Matches setNodeParameter: position accepts only a Point, and every other
                    // facade parameter accepts any value.
                    if (parameter.Name.EndsWith(FacadeParameter.PARA_POSITION)) return (value is Point);

                    return true;
                }

                return Value.testNodeParameter(nodeId, parameter, value);
            }
            catch (Exception ex)
            {
                if (reload(ex)) return testNodeParameter(nodeId, parameter, value);

                throw;
            }
            finally
            {
                reloadSuccess();
            }
        }

        public Point? getPositionForNode(GraphNodeID nodeId)
        {
            // The key is "<NodeID>-" followed by the position parameter name, the same key that
            // setPositionForNode writes.
            object o = FacadeManager.getInstance().getFacadeParameter(this, nodeId.NodeID + "-" + FacadeParameter.PARA_POSITION);

            // The as-cast yields null both when nothing is stored and when the stored object is
            // not a Point.
            return o as Point?;
        }

        public bool setPositionForNode(GraphNodeID nodeId, Point pos)
        {
            // Stores the point without validation and always reports success.
            FacadeManager.getInstance().setFacadeParameter(this, nodeId.NodeID + "-" + FacadeParameter.PARA_POSITION, pos);

            return true;
        }

        public bool? DeleteEdge(GraphNodePortID from, GraphNodePortID to)
        {
            // When disconnected, returns false without building a command. Unlike the property
            // accessors, these command methods have no reload retry: any exception other than
            // NotConnectedException propagates.
            if (!ConnectionManager.getInstance().Connected) return false;

            try
            {
                var command = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "DeleteEdge");

                var result = (bool?)command.execute(from, to);
                // Only a true result clears the node cache. A false or null result leaves the
                // cached list in place.
                if (result == true) clearCache(NODES_CACHE);
                return result;
            }
            catch (NotConnectedException)
            {
                return false;
            }
        }

        public bool? AddEdge(GraphNodePortID from, GraphNodePortID to)
        {
            if (!ConnectionManager.getInstance().Connected) return false;

            try
            {
                var command = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "AddEdge");

                var result = (bool?)command.execute(from, to);
                if (result == true) clearCache(NODES_CACHE);
                return result;
            }
            catch (NotConnectedException)
            {
                return false;
            }
        }

        public bool? DeleteNode(GraphNodeID nodeId)
        {
            if (!ConnectionManager.getInstance().Connected) return false;

            try
            {
                var command = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "DeleteNode");

                var result = (bool?)command.execute(nodeId);
                if (result == true) clearCache(NODES_CACHE);
                return result;
            }
            catch (NotConnectedException)
            {
                return false;
            }
        }

        public GraphNodeID? AddNewNode(string type)
        {
            // Returns null here, not false, because the result type is a node ID.
            if (!ConnectionManager.getInstance().Connected) return null;

            try
            {
                var command = ConnectionManager.getInstance().GuiSession.getCommandInstance("Kernel", "AddNewNode");

                // Sends the graph's ID, which may come from the cache, with the node type. A
                // non-null result is the new node's ID.
                var result = (GraphNodeID?)command.execute(ID, type);
                if (result != null) clearCache(NODES_CACHE);
                return result;
            }
            catch (NotConnectedException)
            {
                return null;
            }
        }

        public string getNodeTitleString(GraphNodeID nodeId)
        {
            var parameters = GetNodeParameters(nodeId);
            // When the kernel gives no parameter list, the title falls back to the cached metadata
            // name of the node with the same NodeID, or null if no such node exists.
            if (parameters == null) return Nodes.FirstOrDefault(c => c.ID.NodeID.Equals(nodeId.NodeID))?.Name;
            var nameParam = parameters.WithName(ParameterBase.PARA_NAME);

            // The name is read through getNodeParameter, so it takes the kernel path. The cast
            // assumes the value is a string.
            string nodeName = (string) getNodeParameter(nodeId, nameParam);

            // Only kernel node parameters flagged ShowInTitle are added to the title; the GUI
            // position parameter is excluded by the OfType filter.
            var showInNameParams = parameters.OfType<GraphNodeParameter>()
                .Where(c => c.ShowInTitle)
                .ToList();

            if (showInNameParams.Count == 0) return nodeName;

            // With the name "Dimmer" and title parameters whose values are 50 and "on", the result
            // is "Dimmer 50 on".
            return nodeName + " " + showInNameParams.Select(c => getNodeParameter(nodeId, c)).Implode(" ");
        }

        public override string ToString()
        {
            // Reading Name here can call the kernel when the name is not cached.
            return "GF: " + Name;
        }

    }
}
