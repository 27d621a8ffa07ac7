/*
 * Models a connection from an output port to an input port and keeps its drawn Bezier line
 * current. The constructor subscribes to both ports' change events, and any port change, selection
 * change or new parent rebuilds the curve through SetCurve. SetCurve also recomputes the bounds
 * and has the owning view invalidate the old and new areas. Nothing is built until both a parent
 * and a factory are set, and Draw expects Line to exist.
 */
using LumosLIB;
using LumosLIB.XNA;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using PrettyLinesLib;
using System;
using System.Linq;
using System.Windows.Forms;

namespace org.symefen.lumos.XNAViews.InputView
{
	public class Edge
	{
		public ConnectionSet Parent
		{
			get { return parent; }
			internal set
			{
				if (parent != value)
				{
					parent = value;
					SetCurve();
				}
			}
		}

		private ConnectionSet parent;

		public OutputPort A { get; private set; }
		public InputPort B { get; private set; }
		public bool Enabled { get; set; }

		public Color Color
		{
			get
			{
				return Parent?.Parent?.EdgeColor ?? Color.Gray;
			}
		}

		public Color Highlight
		{
			get
			{
				return Parent?.Parent?.EdgeSelectorColor ?? Color.Red;
			}
		}

		public Rectangle SelectionRectangle { get; private set; }

		private bool _selected;
		public bool Selected
		{
			get { return _selected; }
			set
			{
				_selected = value;
				SetCurve();
			}
		}

		public I2DLine Line { get; private set; }

		public Rectangle BoundingRectangle { get; private set; }

		public static Edge TryCreateEdge(Port a, Port b, LineFactory factory)
		{
			// Ports are accepted in either order, so (input, output) still makes the output port
			// A; two ports of the same kind give null.
			OutputPort op = a as OutputPort ?? b as OutputPort;
			InputPort ip = a as InputPort ?? b as InputPort;

			if (op != null && ip != null)
				return new Edge(op, ip, factory);
			return null;
		}

		private LineFactory factory;

		public Edge(OutputPort a, InputPort b, LineFactory factory)
		{
			this.A = a;
			this.B = b;

			if (A == null)
				throw new ArgumentNullException("a or b", "Outputport is null!");
			if (B == null)
				throw new ArgumentNullException("a or b", "Inputport is null!");

			this.factory = factory;

			this.Enabled = true;
			// Setting Selected runs SetCurve, but Parent is still null here, so no line is built
			// yet.
			this.Selected = false;

			A.PortChanged += PortChanged;
			B.PortChanged += PortChanged;
		}

		public void Draw(Matrix transformMatrix)
		{
			Line.Draw(transformMatrix);
		}

		private void PortChanged(object sender, EventArgs e)
		{
			SetCurve();
		}

		public void SetFactory(LineFactory factory)
		{
			this.factory = factory;
		}

		public void SetCurve()
		{
			if (Parent == null || factory == null) return;
			try
			{

				this.Line = factory.GetBezierCurve(A.Center, B.Center,
						Selected ? Highlight : Color, 6f);

				// The old bounds are kept so the area the previous curve covered is invalidated
				// too.
				var b = BoundingRectangle;
				var r = fromVectors(A.Center, B.Center).Grow(30);

				// SelectionRectangle still holds the previous call's value here; it is only
				// updated below.
				this.BoundingRectangle = Rectangle.Union(SelectionRectangle, r);

				Parent?.Parent?.InvalidateTransform(b.ToRectangle());
				Parent?.Parent?.InvalidateTransform(BoundingRectangle.ToRectangle());

				// A 9x9 square around the midpoint; centers (0,0) and (100,50) give x=46, y=21.
				this.SelectionRectangle = new Rectangle(
					(int)((A.Center.X + B.Center.X) * 0.5f - 4),
					(int)((A.Center.Y + B.Center.Y) * 0.5f - 4), 9, 9);

			}
			catch (Exception e)
			{
				GraphicsDeviceControl.LOGGING.Error("", e);
			}
		}

		private Rectangle fromVectors(Vector2 v1, Vector2 v2)
		{
			// Two 1x1 rectangles are joined so the result spans both points.
			Rectangle r1 = new Rectangle((int)v1.X, (int)v1.Y, 1, 1);
			Rectangle r2 = new Rectangle((int)v2.X, (int)v2.Y, 1, 1);

			return Rectangle.Union(r1, r2);

		}


	}
}
