/*
 * Draws a graph of nodes, ports and edges with XNA and turns mouse input into selection, node
 * dragging and edge rewiring. Mouse-down chooses a mode: moving already-selected nodes, selecting
 * an edge or node, starting a line from a port, or rubber-band selection. Mouse-move applies that
 * mode in camera-space coordinates and raises hover and leave events, and mouse-up finishes a
 * line. The three handlers share the pressed, move, draw_line, right_clicked, _startpos and
 * oldCursorPosition fields. Edges are not added or removed here; that is left to subscribers of
 * EdgeAdding and EdgeDeleting. Initialize must run before any input, because Camera and the
 * selection grid are created there.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using org.symefen.lumos.XNAViews.Modules;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Rectangle = Microsoft.Xna.Framework.Rectangle;
using RectangleF = System.Drawing.RectangleF;
using Point = System.Drawing.Point;
using Color = Microsoft.Xna.Framework.Color;
using LumosLIB.XNA;
using LumosLIB.Tools;
using LumosLIB.Kernel.Log;
using LumosControls.Theme;

namespace org.symefen.lumos.XNAViews.InputView
{
	public class InputViewControl : GraphicsDeviceControl, IVisualToolTipComponent
	{
		/// <summary>
		/// Cursor position in camera space where the current drag is anchored. When moving nodes it
		/// is reset on every move, so each move applies only the change since the last one. When
		/// drawing a line it holds the fixed end: a port center, or the opposite end of a grabbed
		/// edge.
		/// </summary>
		internal Vector2 _startpos;
		bool pressed;
		internal bool draw_line;
		bool move;
		/// <summary>
		/// Set by a right-button press. The next left press only clears it instead of acting, and
		/// while it is set the move and up handlers skip all left-button logic.
		/// </summary>
		bool right_clicked;
		/// <summary>
		/// Cleared on every press and set by any move while pressed, so OnDoubleClick can ignore a
		/// double-click that ended a drag.
		/// </summary>
		bool was_moved;
		/// <summary>
		/// While a line is being drawn, holds the center of the port under the cursor if there is
		/// one, otherwise the raw cursor position.
		/// </summary>
		internal Vector2 snapPos;
		private SelectionGrid selection;
		private List<Node> selectednodes;
		private Node hoveringNode = null;
		public delegate void NodeHandler(Node node);
		public delegate void PortHandler(Port port);
		private Port hoveringPort = null;

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		public ConnectionSet ConnectionSet { get; set; }

		[Browsable(false)]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[DefaultValue(null)]
		public Camera Camera { get; private set; }
		/// <summary>
		/// Identity until Initialize creates the Camera, so coordinate conversions before then
		/// treat client and camera space as equal.
		/// </summary>
		public override Matrix TransformMatrix
		{
			get { return Camera == null ? Matrix.Identity : Camera.TransformMatrix; }
		}

		public event EventHandler<EdgeEventArgs> EdgeAdding;
		public event EventHandler<EdgeEventArgs> EdgeDeleting;
		public event EventHandler ToolTipContentChanged;
		public event NodeHandler NodeHover;
		public event NodeHandler NodeLeave;
		public event PortHandler PortHover;
		public event PortHandler PortLeave;

		/// <summary>
		/// Cursor position at the previous move during line drawing, used to repaint the area of
		/// the previous line. It is null before the first move and is reset on every mouse-up.
		/// </summary>
		Vector2? oldCursorPosition = null;
		public bool IsDebug { get; private set; }

		public PrettyLinesLib.LineFactory LineFactory { get; private set; }

		#region Design
		/// <summary>
		/// Each color property below returns the Theme color converted to an XNA color, or a fixed
		/// fallback when no Theme is set.
		/// </summary>
		internal Color XnaBackColor
		{
			get
			{
				if (Theme != null) {
					return ColorTools.ToXnaColor(Theme.XNAInputViewBackColor);
				} else
					return Color.Black;
			}
		}
		internal Color NodeColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewNodeColor);
				}
				else
					return Color.Red;
			}
		}
		internal Color NodeHeaderColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewNodeHeaderColor);
				}
				else
					return Color.Red;
			}
		}
		internal Color NodeFooterColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewNodeFooterColor);
				}
				else
					return Color.Red;
			}
		}
		internal Color SelectedNodeColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewSelectedNodeColor);
				}
				else
					return Color.Orange;
			}
		}
		internal Color NodeForeColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewNodeForeColor);
				}
				else
					return Color.White;
			}
		}
		internal Color NodeBorderColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewNodeBorderColor);
				}
				else
					return Color.Gray;
			}
		}
		internal Color EdgeColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewEdgeColor);
				}
				else
					return Color.White;
			}
		}
		internal Color EdgeSelectorColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewEdgeSelectorColor);
				}
				else
					return Color.Gray;
			}
		}
		internal Color SelectedEdgeColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewSelectedEdgeColor);
				}
				else
					return Color.Orange;
			}
		}
		internal Color HiddenPortButtonColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewHiddenPortButtonColor);
				}
				else
					return Color.MediumVioletRed;
			}
		}
		internal Color DisabledPortColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewDisabledPortColor);
				}
				else
					return Color.MediumVioletRed;
			}
		}
		internal Color PortTextColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewPortTextColor);
				}
				else
					return Color.MediumVioletRed;
			}
		}
		internal Color PortPreviewValueColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewPortPreviewValueColor);
				}
				else
					return Color.MediumVioletRed;
			}
		}
		internal Color InputPortColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewInputPortColor);
				}
				else
					return Color.MediumVioletRed;
			}
		}
		internal Color SelectedInputPortColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewSelectedInputPortColor);
				}
				else
					return Color.Orange;
			}
		}
		internal Color OutputPortColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewOutputPortColor);
				}
				else
					return Color.MediumVioletRed;
			}
		}
		internal Color SelectedOutputPortColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewSelectedOutputPortColor);
				}
				else
					return Color.Orange;
			}
		}
		internal Color ParameterPortColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewParameterPortColor);
				}
				else
					return Color.MediumVioletRed;
			}
		}
		internal Color SelectedParameterPortColor
		{
			get
			{
				if (Theme != null)
				{
					return ColorTools.ToXnaColor(Theme.XNAInputViewSelectedParameterPortColor);
				}
				else
					return Color.Orange;
			}

		}

		#endregion


		public InputViewControl(bool isDebug = false)
		{
			this.IsDebug = isDebug;
		}

		/// <summary>
		/// Creates the Camera and selection grid; the mouse handlers and Draw dereference both
		/// without null checks.
		/// </summary>
		protected override void Initialize()
		{
			this.Camera = new Camera(this);
			this.selection = new SelectionGrid(this);
			this.right_clicked = false;
		}

		/// <summary>
		/// Rebuilds each edge's curve through SetCurve; does nothing until a ConnectionSet is
		/// assigned.
		/// </summary>
		protected override void OnThemeChanged()
		{
			if (this.ConnectionSet != null)
			{
				foreach (Edge c in this.ConnectionSet.Edges)
					c.SetCurve();
			}
		}

		protected override void GraphicsDeviceChanged(GraphicsDevice newGraphicsDevice)
		{
			// Edges hold a line factory tied to a graphics device, so each edge gets the new
			// factory before its curve is rebuilt.
			this.LineFactory = new PrettyLinesLib.LineFactory(newGraphicsDevice);
			if (this.ConnectionSet != null)
			{
				foreach (Edge c in this.ConnectionSet.Edges)
				{
					c.SetFactory(this.LineFactory);
					c.SetCurve();
				}
			}
		}

		/// <summary>
		/// Maps a client point into camera space through the inverse transform, then truncates
		/// toward zero. For example, with a pure 2x zoom, (10,7) becomes (5,3.5) and then (5,3).
		/// </summary>
		public Point ClientPointToTransformed(Point p)
		{
			var pos = getVector2FromPoint(p);
			return new Point((int)pos.X, (int)pos.Y);
		}

		public Node GetNodeAtPosition(Point p)
		{
			p = ClientPointToTransformed(p);
			return GetNodeAtPositionCoordsTransformed(p.X, p.Y);
		}

		private Vector2 getVector2FromPoint(Point point)
		{
			Vector2 pos = new Vector2(point.X, point.Y);
			var invertedTransform = Matrix.Invert(TransformMatrix);
			return Vector2.Transform(pos, invertedTransform);
		}

		/// <summary>
		/// Expects coordinates already in camera space and a non-null ConnectionSet. When nodes
		/// overlap, the one latest in ConnectionSet.Nodes wins.
		/// </summary>
		public Node GetNodeAtPositionCoordsTransformed(int X, int Y)
		{
			return ConnectionSet.Nodes.ToArray().LastOrDefault((p) => p.DrawRect.Contains(X, Y));
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			try {
				Focus();
				this.was_moved = false;
				switch (e.Button) {
				case MouseButtons.Left:
					// A left press directly after a right press is consumed only to clear
					// right_clicked.
					if (!this.right_clicked) {
						this.selection.StartPoint = this.Camera.Cursor;
						this.selection.EndPoint = this.Camera.Cursor;
						this.selectednodes = this.ConnectionSet.Nodes.Where(p => p.Selected).ToList();
						_startpos = this.Camera.Cursor;
						// Enters move mode only if the press lands on an already-selected node and
						// not on any edge's selection rectangle; edges take priority so they stay
						// clickable over selected nodes.
						if (this.selectednodes.Count() != 0 && this.selectednodes.Any(p => p.DrawRect.Contains((int)this.Camera.Cursor.X, (int)this.Camera.Cursor.Y)) && !this.ConnectionSet.Edges.Any(edge => edge.SelectionRectangle.Contains((int)Camera.Cursor.X, (int)Camera.Cursor.Y))) {
							this.move = true;
						} else {
							//alte selektion aufgeben
							this.ConnectionSet.Nodes.Where(p => p.Selected).ForEach(p => p.Selected = false);
							Port port = null;
							Node onode = null;
							// Hit-testing order is edge first, then node, then port; the port
							// search runs only when neither an edge nor a node was hit.
							Edge cur_edge = ConnectionSet.Edges.FirstOrDefault(p => p.SelectionRectangle.Contains((int)Camera.Cursor.X, (int)Camera.Cursor.Y));

							if (cur_edge != null)
								cur_edge.Selected = true;
							else {
								onode = GetNodeAtPositionCoordsTransformed((int)Camera.Cursor.X, (int)Camera.Cursor.Y);
								// Clicking a node toggles its selection rather than always
								// selecting it.
								if (onode != null)
									onode.Selected = !onode.Selected;
								else {
									//nach port schauen
									foreach (Node node in ConnectionSet.Nodes) {
										if (node.InputHub != null)
											port = node.InputHub.Ports.FirstOrDefault(p => p.DrawRectangle.Contains((int)Camera.Cursor.X, (int)Camera.Cursor.Y));
										if (node.OutputHub != null && port == null)
											port = node.OutputHub.Ports.FirstOrDefault(p => p.DrawRectangle.Contains((int)Camera.Cursor.X, (int)Camera.Cursor.Y));
										if (port != null)
											break;
									}
								}
							}

							if (port != null) {
								// Edge preference: first a selected edge touching the port, then
								// an edge whose A end is the port, then one whose B end is.
								var edge = ConnectionSet.Edges.Where(p => p.A.Equals(port) || p.B.Equals(port)).FirstOrDefault(p => p.Selected) ?? ConnectionSet.Edges.FirstOrDefault(p => p.A.Equals(port)) ?? ConnectionSet.Edges.FirstOrDefault(p => p.B.Equals(port));
								// Grabbing the end of a selected edge disables that edge and
								// anchors the new line at its other end, so the drag moves this
								// end. Otherwise a fresh line starts at the port.
								if (edge != null && edge.Selected) {
									edge.Enabled = false;
									this.draw_line = true;
									_startpos = edge.A.Equals(port) ? edge.B.Center : edge.B.Equals(port) ? edge.A.Center : port.Center;
								} else {
									this.draw_line = true;
									_startpos = port.Center;
								}
							}

							// Clicking empty space starts a rubber-band selection.
							if (port == null && onode == null) {
								this.selection.Selecting = true;
							}

							// Edge selection is kept only when the click hit an edge.
							if (cur_edge == null)
								//alte selektion aufgeben
								this.ConnectionSet.Edges.Where(p => p.Selected).ForEach(p => p.Selected = false);
						}

						this.pressed = true;
					} else {
						this.right_clicked = false;
					}
					break;
				case MouseButtons.None:
					break;
				case MouseButtons.Right:
					this.right_clicked = true;
					break;
				case MouseButtons.Middle:
					break;
				case MouseButtons.XButton1:
					break;
				case MouseButtons.XButton2:
					break;
				default:
					break;
				}
				base.OnMouseDown(e);
			} catch (Exception ex) {
				LOGGING.ErrorOrDebug("", ex);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			try {
				if (this.pressed)
					was_moved = true;
				if (!this.right_clicked) {
					if (this.pressed && !this.selection.Selecting && this.move) {
						// Adds only the change since the previous move to every selected node's
						// position, then re-anchors.
						this.selectednodes.ForEach(p => p.Position += (this.Camera.Cursor - _startpos));
						_startpos = this.Camera.Cursor;
					}
					if (this.pressed && this.selection.Selecting) {
						this.selection.EndPoint = this.Camera.Cursor;
						// The rubber-band result is recomputed from scratch on every move, so
						// nodes leave the selection again when the band shrinks away from them.
						this.ConnectionSet.Nodes.ForEach(p => p.Selected = p.DrawRect.Intersects(this.selection.Bounds.ToXnaRectangle()));
					}
					if (this.draw_line) {
						var port = this.GetPortFromPos(this.Camera.Cursor);
						var port2 = this.GetPortFromPos(_startpos);
						this.snapPos = port == null ? this.Camera.Cursor : port.Center;
						RectangleF line = RectangleF.FromLTRB(
						  Math.Min(_startpos.X, this.Camera.Cursor.X),
						  Math.Min(_startpos.Y, this.Camera.Cursor.Y),
						  Math.Max(_startpos.X, this.Camera.Cursor.X),
						  Math.Max(_startpos.Y, this.Camera.Cursor.Y)
						);
						// On the first move there is no previous line, so the start port's bounds
						// stand in for it. This relies on GetPortFromPos finding a port at
						// _startpos.
						RectangleF oldline = oldCursorPosition == null ? (RectangleF)port2.BoundingRectangle : RectangleF.FromLTRB(
						  Math.Min(_startpos.X, oldCursorPosition.Value.X),
						  Math.Min(_startpos.Y, oldCursorPosition.Value.Y),
						  Math.Max(_startpos.X, oldCursorPosition.Value.X),
						  Math.Max(_startpos.Y, oldCursorPosition.Value.Y)
						);
						// Repaints the union of the start port, the previous line box and the
						// current line box, mapped to client coordinates and grown by twice the
						// line thickness so the stroke width is covered.
						Invalidate(CalculateBoundingRectangle(RectangleF.Union(port2.BoundingRectangle, RectangleF.Union(oldline, line)), Camera.TransformMatrix).ToRectangle().Grow(ConnectionSet.LineThickness * 2));
						oldCursorPosition = Camera.Cursor;
					}
				}
				base.OnMouseMove(e);
				// A port counts as hovered only while the cursor is over a node and over some
				// port's ShortNameRectangle.
				var hn = this.GetNodeAtPositionCoordsTransformed((int)Camera.Cursor.X, (int)Camera.Cursor.Y);
				Port hp = null;
				if (hn != null) {
					hp = ConnectionSet.Ports.FirstOrDefault(p => p.ShortNameRectangle.Contains((int)Camera.Cursor.X, (int)Camera.Cursor.Y));
				}
				// When the hovered port changes, any hovered node gets NodeLeave and hoveringNode
				// is cleared. Example: moving from a node body onto one of its port labels raises
				// NodeLeave(node), then PortHover(port), and then NodeHover(node) again through
				// the check below.
				if (hoveringPort != hp) {
					if (hp != null && hoveringNode != null) {
						NodeLeave?.Invoke(hoveringNode);
						hoveringNode = null;
					}
					if (hp == null && hoveringNode != null) {
						NodeLeave?.Invoke(hoveringNode);
						hoveringNode = null;
					}
					if (hoveringPort != null) {
						PortLeave?.Invoke(hoveringPort);
					}
					if (hp != null) {
						PortHover?.Invoke(hp);
					}
					hoveringPort = hp;
				}
				if (hoveringNode != hn) {
					if (hoveringNode != null) {
						NodeLeave?.Invoke(hoveringNode);
					}
					if (hn != null) {
						NodeHover?.Invoke(hn);
					}
					hoveringNode = hn;
				}
			} catch (Exception ex) {
				LOGGING.ErrorOrDebug("", ex);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			try {
				if (!this.right_clicked) {
					this.pressed = false;
					this.move = false;
					if (this.draw_line) {
						var port1 = this.GetPortFromPos(this.Camera.Cursor);
						// The disabled edge, if any, is the one grabbed at mouse-down.
						var edge2 = ConnectionSet.Edges.FirstOrDefault(p => p.Enabled == false);
						// Released on a port: the grabbed edge is reported for deletion, then an
						// edge between the release port and the start port is proposed.
						// TryCreateEdge may return null, in which case nothing is added.
						if (port1 != null) {
							var port2 = this.GetPortFromPos(_startpos);
							if (edge2 != null)
								OnEdgeDeleting(new EdgeEventArgs(edge2));
							if (port2 != null) {
								var e2 = Edge.TryCreateEdge(port1, port2, this.LineFactory);
								if (e2 != null)
									OnEdgeAdding(new EdgeEventArgs(e2));
							}
						} else {
							// Released away from any port: the grabbed edge is re-enabled, which
							// restores the connection unchanged.
							if (edge2 != null) {
								edge2.Enabled = true;
							}
						}
						var port = this.GetPortFromPos(_startpos);
						RectangleF line = RectangleF.FromLTRB(
						  Math.Min(_startpos.X, this.Camera.Cursor.X),
						  Math.Min(_startpos.Y, this.Camera.Cursor.Y),
						  Math.Max(_startpos.X, this.Camera.Cursor.X),
						  Math.Max(_startpos.Y, this.Camera.Cursor.Y)
						);
						RectangleF oldline = oldCursorPosition == null ? (RectangleF)port.BoundingRectangle : RectangleF.FromLTRB(
						  Math.Min(_startpos.X, oldCursorPosition.Value.X),
						  Math.Min(_startpos.Y, oldCursorPosition.Value.Y),
						  Math.Max(_startpos.X, oldCursorPosition.Value.X),
						  Math.Max(_startpos.Y, oldCursorPosition.Value.Y)
						);
						// The repaint box also covers the grabbed edge's bounds, so its old curve
						// is redrawn whether it was removed or re-enabled.
						var box = RectangleF.Union(port.BoundingRectangle, RectangleF.Union(oldline, line)).Grow(ConnectionSet.LineThickness * 2);
						if (edge2 != null)
							box = RectangleF.Union(box, edge2.BoundingRectangle.ToRectangle());
						Invalidate(CalculateBoundingRectangle(box, Camera.TransformMatrix).ToRectangle().Grow(1));
						this.draw_line = false;
					}
				}
				base.OnMouseUp(e);
				oldCursorPosition = null;
			} catch (Exception ex) {
				LOGGING.ErrorOrDebug("", ex);
			}
		}

		/// <summary>
		/// Suppresses the double-click when the mouse moved while pressed since the last press.
		/// </summary>
		protected override void OnDoubleClick(EventArgs e)
		{
			if (!this.was_moved)
				base.OnDoubleClick(e);
		}

		/// <summary>
		/// Returns true on success, including when no ConnectionSet is assigned, and false after
		/// logging any exception.
		/// </summary>
		protected override bool Draw(Rectangle clipingRectangle)
		{
			try {
				GraphicsDevice.Clear(XnaBackColor);
				// Converts the dirty client rectangle into camera space so the background fill and
				// graph drawing are limited to the invalidated area.
				clipingRectangle = CalculateBoundingRectangle(clipingRectangle.ToRectangle(), Matrix.Invert(TransformMatrix)).ToXnaRectangle();
				SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, TransformMatrix);
				SpriteBatch.Draw(SimpleTexture, clipingRectangle, XnaBackColor);
				SpriteBatch.End();
				if (this.ConnectionSet == null)
					return true;
				this.ConnectionSet.DrawConnectionSet(this.SpriteBatch, this.StandartFont, this.Camera.TransformMatrix, clipingRectangle);
				selection?.DrawSelectionGrid();
				if (this.Camera.ShowCameraControlOverlay) {
					this.Camera.DrawControlOverlay(this.SpriteBatch);
				}

				// The debug overlay writes cursor coordinates untransformed at the top-left and
				// marks the cursor with a 5x5 blue square in camera space.
				if (IsDebug) {
					SpriteBatch.Begin();
					SpriteBatch.DrawString(StandartFont, string.Format("{0}:{1}", Camera.Cursor.X, Camera.Cursor.Y), Vector2.Zero, Color.White);
					SpriteBatch.End();
					SpriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.AlphaBlend, SamplerState.LinearClamp, null, null, null, Camera.TransformMatrix);
					SpriteBatch.Draw(SimpleTexture, new Rectangle((int)(Camera.Cursor.X - 2), (int)(Camera.Cursor.Y - 2), 5, 5), Color.Blue);
					SpriteBatch.End();
				}
			} catch (Exception ex) {
				LOGGING.Debug("Exception in Draw: {0}", ex, ex.Message);
				return false;
			}
			return true;
		}

		protected virtual void OnEdgeAdding(EdgeEventArgs e)
		{
			if (this.EdgeAdding != null)
				this.EdgeAdding(this, e);
		}

		protected virtual void OnEdgeDeleting(EdgeEventArgs e)
		{
			if (this.EdgeDeleting != null)
				this.EdgeDeleting(this, e);
		}

		/// <summary>
		/// Hit-tests by HitBoxRectangle in camera space, checking input ports before output ports
		/// for each node. Returns the first match in node order, or null.
		/// </summary>
		private Port GetPortFromPos(Vector2 pos)
		{
			Port port = null;

			foreach (Node node in ConnectionSet.Nodes) {
				if (node.InputHub != null)
					port = node.InputHub.Ports.FirstOrDefault(p => p.HitBoxRectangle.Contains((int)pos.X, (int)pos.Y));
				if (node.OutputHub != null && port == null)
					port = node.OutputHub.Ports.FirstOrDefault(p => p.HitBoxRectangle.Contains((int)pos.X, (int)pos.Y));
				if (port != null)
					break;
			}
			return port;
		}

		public void AutoPositionNodes()
		{
			ConnectionSet?.AutoPositionNodes();
		}

		/// <summary>
		/// Fits all nodes into view; does nothing without nodes. It takes the union of node bounds
		/// with a one-unit margin, resets the camera, scrolls so the box is centered, then zooms.
		/// </summary>
		public void ShowTheWholeGraph()
		{
			if (ConnectionSet == null || ConnectionSet.Nodes.Empty())
				return;
			var nodes = ConnectionSet.Nodes;
			float mx = nodes.Min(n => n.BoundingRectangle.Left);
			float my = nodes.Min(n => n.BoundingRectangle.Top);
			float Mx = nodes.Max(n => n.BoundingRectangle.Right);
			float My = nodes.Max(n => n.BoundingRectangle.Bottom);
			var box = RectangleF.FromLTRB(mx - 1, my - 1, Mx + 1, My + 1);
			Camera.ResetCameraView();
			// Example: for a 1600-wide box at X=0 in an 800-wide control, the horizontal scroll is
			// 0 + (1600 - 800) / 2 = 400.
			Camera.DoScroll(box.X + (box.Width - this.Width) / 2, box.Y + (box.Height - this.Height) / 2, false);
			// Example: for a 1600x600 box in an 800x600 control, the ratios are 0.5 and 1, so the
			// zoom argument is 1 - 0.5 = 0.5. A box smaller than the control gives a negative
			// value, which is clamped to 0.
			Camera.DoZoom(Math.Max(0, 1 - Math.Min(this.Width / (float)box.Width, this.Height / (float)box.Height)), false);
		}

		#region IVisualToolTipComponent Members

		private string toolTipText = null;
		private string toolTipTitle = null;
		private string toolTipHelpUrl = null;
		private Image toolTipImage = null;

		/// <summary>
		/// The tooltip setters raise ToolTipContentChanged only when the value actually changes;
		/// ToolTipHelpURL raises no event at all.
		/// </summary>
		public string ToolTipText
		{
			get
			{
				return this.toolTipText;
			}
			set
			{
				if (this.toolTipText == value)
					return;
				this.toolTipText = value;
				if (this.ToolTipContentChanged != null)
					this.ToolTipContentChanged(this, EventArgs.Empty);
			}
		}

		public string ToolTipTitle
		{
			get
			{
				return toolTipTitle;
			}
			set
			{
				if (toolTipTitle == value)
					return;
				toolTipTitle = value;
				if (ToolTipContentChanged != null)
					ToolTipContentChanged(this, EventArgs.Empty);
			}
		}

		public string ToolTipHelpURL
		{
			get
			{
				return toolTipHelpUrl;
			}
			set
			{
				toolTipHelpUrl = value;
			}
		}

		public Image ToolTipImage
		{
			get
			{
				return toolTipImage;
			}
			set
			{
				if (toolTipImage == value)
					return;
				toolTipImage = value;
				if (ToolTipContentChanged != null)
					ToolTipContentChanged(this, EventArgs.Empty);
			}
		}

		#endregion

	}
}
