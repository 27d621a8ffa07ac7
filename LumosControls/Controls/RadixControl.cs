using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.PropertyType;

namespace LumosControls.Controls
{
	/// <summary>
	/// Shows a radix (rings of segments around a centre, innermost ring first) with each segment
	/// coloured from <see cref="Color1"/> (value 0) to <see cref="Color2"/> (value 1). Segments are
	/// counted from the top in <see cref="Direction"/>. The left mouse button sets the segments
	/// under the mouse to 1, the right one to 0, the wheel steps a segment by 0.1. The control
	/// edits its own copy of <see cref="EditRadix"/> and raises <see cref="RadixChanged"/> on each change.
	/// </summary>
	public class RadixControl : UserControl
	{
		private const double WheelStep = 0.1d;
		private Radix editRadix;

		public RadixControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.Selectable, true);
			Color1 = Color.Blue;
			Color2 = Color.Red;
			Direction = ERadixScrollDirection.Clockwise;
		}

		public event EventHandler RadixChanged;

		public Color Color1 { get; set; }
		public Color Color2 { get; set; }
		public ERadixScrollDirection Direction { get; set; }

		public Radix EditRadix
		{
			get { return editRadix; }
			set
			{
				editRadix = value == null ? null : value.ToNewRingSegments(value.RingSegments);
				Invalidate();
			}
		}

		private PointF Centre { get { return new PointF(ClientSize.Width / 2f, ClientSize.Height / 2f); } }

		private float RingWidth
		{
			get
			{
				int rings = editRadix == null ? 0 : editRadix.RingSegments.Length;
				return rings == 0 ? 0f : (Math.Min(ClientSize.Width, ClientSize.Height) / 2f - 2f) / rings;
			}
		}

		/// <summary>Start angle (degrees, GDI+ orientation) and sweep of one segment.</summary>
		private void SegmentAngles(int ring, int segment, out float start, out float sweep)
		{
			float step = 360f / editRadix.RingSegments[ring];
			bool clockwise = Direction == ERadixScrollDirection.Clockwise;
			sweep = clockwise ? step : -step;
			start = -90f + segment * sweep;
		}

		/// <summary>The ring and segment under a point, or false.</summary>
		public bool HitTest(Point p, out int ring, out int segment)
		{
			ring = segment = -1;
			if (editRadix == null || RingWidth <= 0f)
				return false;
			var c = Centre;
			double dx = p.X - c.X, dy = p.Y - c.Y;
			ring = (int)(Math.Sqrt(dx * dx + dy * dy) / RingWidth);
			if (ring >= editRadix.RingSegments.Length || editRadix.RingSegments[ring] <= 0)
				return false;
			// angle from the top, clockwise on screen
			double angle = (Math.Atan2(dy, dx) * 180d / Math.PI + 90d + 360d) % 360d;
			if (Direction != ERadixScrollDirection.Clockwise)
				angle = (360d - angle) % 360d;
			segment = Math.Min(editRadix.RingSegments[ring] - 1, (int)(angle / (360d / editRadix.RingSegments[ring])));
			return true;
		}

		private void SetAt(Point p, Func<double, double> change)
		{
			int ring, segment;
			if (!Enabled || !HitTest(p, out ring, out segment))
				return;
			double old = editRadix.Values[ring][segment];
			double value = Math.Max(0d, Math.Min(1d, change(old)));
			if (value == old)
				return;
			editRadix.Values[ring][segment] = value;
			Invalidate();
			RadixChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			Focus();
			OnMouseMove(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button == MouseButtons.Left)
				SetAt(e.Location, v => 1d);
			else if (e.Button == MouseButtons.Right)
				SetAt(e.Location, v => 0d);
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);
			SetAt(e.Location, v => v + Math.Sign(e.Delta) * WheelStep);
		}

		private Color Blend(double t)
		{
			t = Math.Max(0d, Math.Min(1d, t));
			return Color.FromArgb(
				(int)Math.Round(Color1.R + (Color2.R - Color1.R) * t),
				(int)Math.Round(Color1.G + (Color2.G - Color1.G) * t),
				(int)Math.Round(Color1.B + (Color2.B - Color1.B) * t));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			if (editRadix == null || RingWidth <= 0f)
				return;
			var g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			var c = Centre;
			float w = RingWidth;
			using (var border = new Pen(ForeColor))
				// outer rings first, so every inner ring is painted over the centre of the one around it
				for (int ring = editRadix.RingSegments.Length - 1; ring >= 0; ring--) {
					float r = (ring + 1) * w;
					var bounds = new RectangleF(c.X - r, c.Y - r, 2 * r, 2 * r);
					for (int s = 0; s < editRadix.RingSegments[ring]; s++) {
						float start, sweep;
						SegmentAngles(ring, s, out start, out sweep);
						using (var brush = new SolidBrush(Blend(editRadix.Values[ring][s])))
							g.FillPie(brush, bounds.X, bounds.Y, bounds.Width, bounds.Height, start, sweep);
						g.DrawPie(border, bounds.X, bounds.Y, bounds.Width, bounds.Height, start, sweep);
					}
				}
		}
	}
}
