/*
 * Draws an analogue meter: a 120-degree arc spanning the lowest to highest of all labels, with
 * ticks, labels, red zones for critical labels and a needle for Value. Setters that change labels
 * or Value call Redraw, which marshals the repaint to the UI thread; OnPaint rebuilds the layout
 * from the current size and labels on each paint.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>
	/// An analogue VU meter: a needle on an arc scale. The scale runs from the lowest to the highest
	/// of all labels; the critical labels mark red zones below/above the normal axis.
	/// </summary>
	public class VUMeter : Control
	{
		private double value;
		private double[] axisLabel = { 0d, 0.5d, 1d };
		private double[] criticalAxisLowerLabel = new double[0];
		private double[] criticalAxisUpperLabel = new double[0];

		public VUMeter()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
		}

		/// <summary>
		/// Null becomes an empty array so AllLabels can always concatenate; edits to a set array's
		/// elements show only at the next repaint.
		/// </summary>
		public double[] AxisLabel { get { return axisLabel; } set { axisLabel = value ?? new double[0]; Redraw(); } }
		public double[] CriticalAxisLowerLabel { get { return criticalAxisLowerLabel; } set { criticalAxisLowerLabel = value ?? new double[0]; Redraw(); } }
		public double[] CriticalAxisUpperLabel { get { return criticalAxisUpperLabel; } set { criticalAxisUpperLabel = value ?? new double[0]; Redraw(); } }
		/// <summary>Distance between the small ticks in scale units (0: none).</summary>
		public double SmallTickSpace { get; set; }
		public string Title { get; set; }
		public string VendorText { get; set; }

		/// <summary>The needle position; it may be set from any thread.</summary>
		public double Value
		{
			get { return value; }
			// Not clamped; AngleOf clamps it, so a value past the scale pins the needle at an end.
			set { this.value = value; Redraw(); }
		}

		private double ScaleMin { get { return AllLabels().DefaultIfEmpty(0d).Min(); } }
		/// <summary>
		/// With only the label 5, max equals min, so the scale becomes 5..6 and AngleOf never
		/// divides by zero.
		/// </summary>
		private double ScaleMax { get { var max = AllLabels().DefaultIfEmpty(1d).Max(); return max > ScaleMin ? max : ScaleMin + 1d; } }

		private double[] AllLabels()
		{
			return axisLabel.Concat(criticalAxisLowerLabel).Concat(criticalAxisUpperLabel).ToArray();
		}

		private void Redraw()
		{
			if (IsDisposed)
				return;
			if (InvokeRequired) {
				// BeginInvoke needs a window handle; before one exists the repaint is skipped and
				// the first paint shows the stored value.
				if (IsHandleCreated)
					BeginInvoke(new Action(Invalidate));
			} else
				Invalidate();
		}

		/// <summary>Needle angle in degrees (180 = left end, 0 = right end) for a scale value, clamped to the scale.</summary>
		private double AngleOf(double v)
		{
			double min = ScaleMin, max = ScaleMax;
			double t = Math.Max(0d, Math.Min(1d, (v - min) / (max - min)));
			// Maps the scale onto 150 degrees (left end) down to 30 (right end): with labels 0..1,
			// 0.5 gives 90, straight up.
			return 150d - t * 120d;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			var g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			g.Clear(BackColor);
			var center = new PointF(Width / 2f, Height * 0.9f);
			float radius = Math.Min(Width / 2f, Height * 0.8f) - 4f;
			if (radius <= 4f)
				return;
			Func<double, float, PointF> at = (v, r) => {
				double a = AngleOf(v) * Math.PI / 180d;
				return new PointF(center.X + (float)(Math.Cos(a) * r), center.Y - (float)(Math.Sin(a) * r));
			};
			double normalMin = axisLabel.DefaultIfEmpty(ScaleMin).Min(), normalMax = axisLabel.DefaultIfEmpty(ScaleMax).Max();
			using (var fore = new Pen(ForeColor))
			using (var critical = new Pen(Color.Red, 3f))
			using (var brush = new SolidBrush(ForeColor)) {
				var arc = new RectangleF(center.X - radius, center.Y - radius, 2 * radius, 2 * radius);
				// GDI+ angles run clockwise, so start -150 with sweep 120 covers the same 150..30
				// span as AngleOf.
				g.DrawArc(fore, arc, -150f, 120f);
				// Lower red zone, e.g. labels 0..1 plus critical -1: it starts at -150 with sweep
				// 150 - 90 = 60, reaching the top.
				if (ScaleMin < normalMin)
					g.DrawArc(critical, arc, (float)-AngleOf(ScaleMin), (float)(AngleOf(ScaleMin) - AngleOf(normalMin)));
				if (ScaleMax > normalMax)
					g.DrawArc(critical, arc, (float)-AngleOf(normalMax), (float)(AngleOf(normalMax) - AngleOf(ScaleMax)));
				// Ticks are skipped when more than 500 would be drawn.
				if (SmallTickSpace > 0 && (ScaleMax - ScaleMin) / SmallTickSpace <= 500)
					for (double v = ScaleMin; v <= ScaleMax; v += SmallTickSpace)
						g.DrawLine(fore, at(v, radius), at(v, radius - 4f));
				foreach (var label in AllLabels().Distinct()) {
					g.DrawLine(fore, at(label, radius), at(label, radius - 8f));
					var text = label.ToString("0.##");
					var size = g.MeasureString(text, Font);
					var p = at(label, radius - 10f - size.Height / 2f);
					g.DrawString(text, Font, brush, p.X - size.Width / 2f, p.Y - size.Height / 2f);
				}
				if (!string.IsNullOrEmpty(Title))
					g.DrawString(Title, Font, brush, center.X - g.MeasureString(Title, Font).Width / 2f, center.Y - radius / 2f);
				if (!string.IsNullOrEmpty(VendorText))
					g.DrawString(VendorText, Font, brush, 2f, Height - Font.Height - 2f);
				// Drawn last so the needle lies over the labels and title.
				using (var needle = new Pen(Color.DarkRed, 2f))
					g.DrawLine(needle, center, at(value, radius - 2f));
			}
		}
	}
}
