/*
 * Input graph facade that builds display strings, stores node positions and edits nodes and edges.
 * It raises events when nodes, edges, names or activity change.
 */
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Naming;
using System;
using System.Drawing;

namespace Lumos.GUI.Facade.Input
{
    public interface IGraphFacade : IGUIGraph, ILookupable
    {
        event EventHandler NodesChanged;
        event FacadeParameterChangedEvent<object> NodeParameterChanged;
        event EventHandler EdgesChanged;
        event EventHandler ActiveChanged;
        event EventHandler NameChanged;

        string getInputDisplayString(string inputDelimiter);

        string getNodeDisplayString(string inputDelimiter);

        string getOutputDisplayString(string outputDelimiter);

        Point? getPositionForNode(GraphNodeID nodeId);

        bool setPositionForNode(GraphNodeID nodeId, Point pos);

        /// <summary>
        /// Edge and node edits return nullable results, so callers must handle null as well as true
        /// and false; AddNewNode likewise may return no ID.
        /// </summary>
        bool? DeleteEdge(GraphNodePortID from, GraphNodePortID to);

        bool? AddEdge(GraphNodePortID from, GraphNodePortID to);

        bool? DeleteNode(GraphNodeID nodeId);

        GraphNodeID? AddNewNode(string type);

        string getNodeTitleString(GraphNodeID nodeId);
    }
}
