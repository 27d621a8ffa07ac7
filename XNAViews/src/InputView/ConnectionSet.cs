/*
 * Holds the nodes and edges of one node graph in an input view, keeps the links between edges and
 * their ports in step, and draws and lays out the graph. Edges reach their nodes through port →
 * hub → node, because a port's Parent is its hub and the hub's Parent is the node. Changes call
 * back into the owning InputViewControl to invalidate the screen, either the whole control or just
 * the bounding rectangle that changed. DrawConnectionSet runs several passes in a fixed order so
 * later layers paint over earlier ones. AutoPositionNodes rewrites every node's Position in three
 * phases: unconnected input and output nodes, a depth-first walk along the edges, then anything
 * left over.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LumosLIB.Tools;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using LumosLIB.XNA;

namespace org.symefen.lumos.XNAViews.InputView
{
    public class ConnectionSet
    {
        /// <summary>
        /// A read-only wrapper over the live list, so it reflects later adds and removes but cannot
        /// be used to change them.
        /// </summary>
        public IReadOnlyCollection<Node> Nodes { get { return nodes.AsReadOnly(); } }
        public IReadOnlyCollection<Edge> Edges { get { return edges.AsReadOnly(); } }
        /// <summary>
        /// Built fresh on each read: for each node, its input ports and then its output ports, in
        /// node order. Nodes with no hub add nothing.
        /// </summary>
        public IReadOnlyCollection<Port> Ports
        {
            get
            {
                List<Port> ports = new List<Port>();
                nodes.ForEach(n =>
                {
                    if (n.InputHub != null)
                        ports.AddRange(n.InputHub.Ports);
                    if (n.OutputHub != null)
                        ports.AddRange(n.OutputHub.Ports);
                    });
                return ports.AsReadOnly();
            }
        }
        /// <summary>
        /// Filtered into a new list, so the result does not change when selection changes later.
        /// </summary>
        public IReadOnlyCollection<Node> SelectedNodes { get { return Nodes.Where(p => p.Selected).ToList().AsReadOnly(); } }
        public IReadOnlyCollection<Edge> SelectedEdges { get { return Edges.Where(p => p.Selected).ToList().AsReadOnly(); } }

        internal InputViewControl Parent { get; }

        private List<Node> nodes = new List<Node>();
        private List<Edge> edges = new List<Edge>();

        private int lineThickness = 5;
        /// <summary>
        /// Setting the same value again returns early and skips the repaint.
        /// </summary>
        public int LineThickness
        {
            get { return lineThickness; }
            set
            {
                if (lineThickness == value)
                    return;
                lineThickness = value;
                Parent.Invalidate();
            }
        }
        public object Tag { get; set; }

        /// <summary>
        /// The nodes and edges lists here are the parameters, not the fields. Their items are added
        /// without invalidating, since nothing has been drawn yet.
        /// </summary>
        public ConnectionSet(InputViewControl parent, List<Node> nodes = null, List<Edge> edges = null)
        {
            if (parent == null)
                throw new ArgumentNullException(nameof(parent));

            nodes.NullToEmpty().ForEach(c => { AddNode(c, false); }, false);
            edges.NullToEmpty().ForEach(e => { AddEdge(e, false); }, false);

            this.Parent = parent;
        }

        /// <summary>
        /// Register Node to this ConnectionSet
        /// </summary>
        /// <param name="node"></param>
        /// <param name="invalidate"></param>
        public void AddNode(Node node, bool invalidate = true)
        {
            // Setting node.Parent is what lets a port reach this set by walking port → hub → node
            // → set.
            nodes.Add(node);
            node.Parent = this;

            if (invalidate)
                Parent?.InvalidateTransform(node.BoundingRectangle.ToRectangle());
        }
        /// <summary>
        /// Removes node and connected Edges
        /// </summary>
        /// <param name="node"></param>
        /// <param name="invalidate"></param>
        public void RemoveNode(Node node, bool invalidate = true)
        {
            nodes.Remove(node);
            node.Parent = null;

            if (edges.Count > 0)
            {
                // Edges are matched by the node that owns either end port. The list is copied
                // first because RemoveEdge changes the edges list while it is being walked.
                var edgesRem = edges.Where(c => c.A.Parent.Parent == node || c.B.Parent.Parent == node).ToList();
                edgesRem.ForEach(e => RemoveEdge(e, invalidate));
            }

            // Clears the preview text on every remaining port, not just the ports of the removed
            // node.
            if (Ports.NotEmpty())
                Ports.ForEach(p => p.PreviewValue = string.Empty);

            if (invalidate)
                Parent?.Invalidate();
        }
        public void RemoveNodes()
        {
            // Works on a copy because RemoveNode removes items from the list being walked. No
            // invalidation is done for each node.
            var allNodes = nodes.ToList();
            allNodes.ForEach(n => RemoveNode(n, false));
        }

        /// <summary>
        /// Register Edge to ConnectionSet and Ports. Updates Subscriptions
        /// </summary>
        /// <param name="edge"></param>
        /// <param name="invalidate"></param>
        public void AddEdge(Edge edge, bool invalidate = true)
        {
            // An edge is stored in three places: this set and both end ports. RemoveEdge has to
            // undo all three to keep them in step.
            edges.Add(edge);
            edge.Parent = this;
            edge.A.edges.Add(edge);
            edge.B.edges.Add(edge);

            if (invalidate)
                Parent?.InvalidateTransform(edge.BoundingRectangle.ToRectangle());
        }
        /// <summary>
        /// Removes Edge and unsubscribes
        /// </summary>
        /// <param name="edge"></param>
        /// <param name="invalidate"></param>
        public void RemoveEdge(Edge edge, bool invalidate = true)
        {
            edges.Remove(edge);
            edge.A.edges.Remove(edge);
            edge.B.edges.Remove(edge);
            edge.Parent = null;

            if (invalidate)
                Parent?.InvalidateTransform(edge.BoundingRectangle.ToRectangle());
        }
        public void RemoveEdges()
        {
            var allEdges = edges.ToList();
            allEdges.ForEach(e => RemoveEdge(e, false));
        }
        public void CleanupOrphanedEdges(bool invalidate = false)
        {
            // An edge counts as orphaned when either end port no longer has a hub as its Parent.
            var allEdges = edges.ToList().Where(c => c.A.Parent == null || c.B.Parent == null).ToList();
            allEdges.ForEach(e => RemoveEdge(e, invalidate));
        }


        /// <summary>
        /// Draws in layers: nodes that touch the clip rectangle (or whose preview rectangles do),
        /// then enabled visible edges through their own Draw, then edge selection markers, then the
        /// curve being dragged, then red port highlights for selected edges. Each sprite pass uses
        /// the same transform so all layers line up.
        /// </summary>
        public void DrawConnectionSet(SpriteBatch batch, SpriteFont font, Matrix transformMatrix, Rectangle clipingRectangle)
        {
            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, transformMatrix);
            var selectedNodes = Nodes.Where(n => n.BoundingRectangle.Intersects(clipingRectangle) || n.PreviewRectangles.Any(r => r.Intersects(clipingRectangle))).ToList();
            selectedNodes.ForEach(e => e.Draw(batch, font, Parent.SimpleTexture));
            batch.End();

            // Only enabled edges whose bounds touch the clip area are kept. The query is run again
            // by each loop that reads it.
            var edgebuffer = Edges.Where(p => p.Enabled).Where(p => p.BoundingRectangle.Intersects(clipingRectangle));

            foreach (Edge edge in edgebuffer)
            {
                edge.Draw(transformMatrix);
            }

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, transformMatrix);
            foreach (Edge edge in edgebuffer)
            {
                batch.Draw(Parent.SimpleTexture, edge.SelectionRectangle, Parent.EdgeSelectorColor);
            }
            batch.End();


            // While a connection is being dragged, the port under the drag start decides the
            // curve's direction. From an input port the curve runs mouse → port, otherwise port →
            // mouse, so it always runs from the output side to the input side.
            if (Parent.draw_line)
            {
                Vector2 start = Parent._startpos;
                Vector2 mouse = Parent.snapPos;

                var port = Ports.FirstOrDefault(p => p.DrawRectangle.Contains(new Point((int)start.X, (int)start.Y)));
                var curve = port is InputPort ? Parent.LineFactory.GetBezierCurve(mouse, port.Center, Parent.EdgeColor, (float)LineThickness) : Parent.LineFactory.GetBezierCurve(port.Center, mouse, Parent.EdgeColor, (float)LineThickness);
                curve.Draw(transformMatrix);
            }

            batch.Begin(SpriteSortMode.Deferred, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, transformMatrix);

            // Highlights both end ports of every selected edge, whether or not it was culled
            // above.
            foreach (Edge sel in SelectedEdges)
            {
                batch.Draw(Parent.SimpleTexture, sel.A.DrawRectangle, Microsoft.Xna.Framework.Color.Red);
                batch.Draw(Parent.SimpleTexture, sel.B.DrawRectangle, Microsoft.Xna.Framework.Color.Red);
            }

            batch.End();

        }

        /// <summary>
        /// ny and nx are a shared cursor that the phases below move and that the recursive search
        /// saves and restores.
        /// </summary>
        public void AutoPositionNodes()
        {
            int ny = 50;
            int nx = 200;

            // Nodes with fewer ports come first. This order feeds the leftover pass at the end.
            List<Node> allNodes = Nodes.OrderBy(n => (n.InputHub?.Ports.Length ?? 0) + (n.OutputHub?.Ports.Length ?? 0)).ToList();

            // Each edge is ranked by the largest port count of the source node owning A or the
            // target node owning B. If neither is found the rank is 0.
            List<Edge> orderedEdges = Edges.OrderBy(e => allNodes.Where(n => n.OutputHub?.Ports.Contains(e.A) == true)
                                                                 .Select(n => n.OutputHub?.Ports.Length ?? 0)
                                                                 .Concat(allNodes.Where(n => n.InputHub?.Ports.Contains(e.B) == true)
                                                                 .Select(n => n.InputHub?.Ports.Length ?? 0)).DefaultIfEmpty(0).Max()).ToList();


            List<Node> processedNodes = new List<Node>();
            List<Edge> processedEdges = new List<Edge>();

            try
            {
                bool isOutput = true;
                int storedny = ny;

                // Ordering by type name puts InputNode before OutputNode. Inputs stack down at nx;
                // the first output resets ny to the start and begins a second column one node
                // width plus 128 to the right.
                foreach (Node node in allNodes.Where(n => n is InputNode || n is OutputNode).OrderBy(n => n.GetType().Name))
                {
                    // Input or output nodes that have any edge are skipped here and placed by the
                    // search below.
                    if (orderedEdges.Any(e => e.A.Parent.Parent == node || e.B.Parent.Parent == node))
                        continue;

                    if (node is OutputNode && isOutput)
                    {
                        isOutput = false;
                        ny = storedny;
                    }

                    node.Position = new Vector2(isOutput ? nx : nx + node.BorderRect.Width + 128, ny);
                    processedNodes.Add(node);
                    ny += node.BorderRect.Height + 2;
                }


                while (orderedEdges.Except(processedEdges).Count() != 0)
                {
                    // Each round starts from an unprocessed edge whose source node has no input
                    // edges, or has no input hub. If none is left, the loop ends even if edges
                    // remain.
                    Edge start = orderedEdges.Except(processedEdges).FirstOrDefault(e => e.A.Parent.Parent.InputHub?.Parent.HasInputEdges != true);

                    if (start == null)
                        break;

                    List<Node> currentNodes = new List<Node>();

                    // Leaves a 300-pixel gap between the groups placed in each round.
                    ny += 300;

                    // Depth Search
                    Action<Node, object> search = null;
                    // Depth-first placement. The lambda receives itself as del so it can call
                    // itself. Nodes that are already placed are left alone, which stops cycles.
                    search = (Node node, object del) =>
                    {
                        Action<Node, object> method = del as Action<Node, object>;

                        if (!processedNodes.Contains(node))
                        {
                            while (true)
                            {
                                // Pushes ny down until the candidate box at (nx, ny) no longer
                                // overlaps any placed node. Each hit moves it to that node's
                                // bottom plus 2.
                                Node intersecting = processedNodes.FirstOrDefault(n => n.BorderRect.Intersects(new Rectangle(nx, ny, node.BorderRect.Width, node.BorderRect.Height)));
                                if (intersecting == null)
                                    break;
                                else
                                    ny = intersecting.BorderRect.Bottom + 2;
                            }
                            
                            node.Position = new Vector2(nx, ny);

                            processedNodes.Add(node);
                            currentNodes.Add(node);

                            int save_nx = nx;
                            int save_ny = ny;

                            if (node?.OutputHub != null)
                            {
                                foreach (Edge e in node.OutputHub.Ports.NullToEmpty().SelectMany(p => p.Edges))
                                {
                                    // Downstream nodes go one source width plus 128 to the right.
                                    // For example, at nx 200 with a source 100 wide, the target
                                    // goes at 428.
                                    nx = save_nx + e.A.Parent.Parent.BorderRect.Width + 128;
                                    // Lines the target port up with the source port. If A is at Y
                                    // 120 and B sits 10 below its node's top, the target node's
                                    // top becomes 110.
                                    ny = (int)(e.A.Position.Y - (e.B.Position.Y - e.B.Parent.Parent.Position.Y));

                                    method(e.B.Parent.Parent, method);
                                    processedEdges.Add(e);
                                }
                                // Restores ny so the input side starts from this node's row again.
                                ny = save_ny;
                            }
                            if (node?.InputHub != null)
                            {
                                foreach (Edge e in node.InputHub.Ports.NullToEmpty().SelectMany(p => p.Edges))
                                {
                                    // Upstream nodes are mirrored to the left by the same width
                                    // plus 128.
                                    nx = save_nx - e.A.Parent.Parent.BorderRect.Width - 128;
                                    ny = (int)(e.B.Position.Y - (e.A.Position.Y - e.A.Parent.Parent.Position.Y));

                                    method(e.A.Parent.Parent, method);
                                    processedEdges.Add(e);
                                }
                                ny = save_ny;
                            }
                        }
                    };

                    search(start.A.Parent.Parent, search);

                    currentNodes.Clear();
                }

                // Nodes that neither phase reached are stacked in one column, starting at y 50, to
                // the right of the rightmost placed node. If nothing was placed they start from x
                // 50.
                List<Node> unprocessed = allNodes.Except(processedNodes).ToList();

                ny = 50;
                nx = processedNodes.Empty() ? 50 : processedNodes.Max(n => n.BorderRect.Right);

                foreach (Node node in unprocessed)
                {
                    node.Position = new Vector2(nx + node.BorderRect.Width / 2 + 128, ny);
                    ny += node.BorderRect.Height + 2;
                }
            } catch (Exception e)
            {
                // Any exception stops the layout part way and is only logged, so nodes placed
                // before the error keep their new positions.
                GraphicsDeviceControl.LOGGING.Error(string.Empty, e);
            }
        }
    }

    /// <summary>
    /// Carries the edge that an edge-related event is about.
    /// </summary>
    public class EdgeEventArgs : EventArgs
    {
        public Edge Edge { get; set; }

        public EdgeEventArgs(Edge edge)
        {
            this.Edge = edge;
        }
    }
}
