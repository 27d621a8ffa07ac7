using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using org.symefen.lumos.Kernel.PropertyValue.EffectVisalizationData;

namespace LumosControls.Controls
{
	/// <summary>
	/// Draws the curves of an effect (value over one effect period, left to right) over a background
	/// that shows what the value means for the property (<see cref="BackgroundStyle"/>). The *Start
	/// and Amplitude functions give, per fanned device index, the value the effect starts from and
	/// its amplitude; the colour backgrounds use HueStart, SaturationStart, ValueStart and
	/// Amplitude1 of device 0 (DefaultStart and Amplitude2 are kept, not drawn).
	/// </summary>
	public class EffectOszillograph : Control
	{
		public enum BackgroundStyle
		{
			/// <summary>Plain white.</summary>
			White,
			/// <summary>Hue, saturation and brightness of the start colour, scaled by the amplitude.</summary>
			Colour,
			/// <summary>Dark (0) at the bottom to <see cref="DimmerColorOn"/> (full) at the top.</summary>
			Levels,
			/// <summary>Upper half "in" (<see cref="DimmerColorOn"/>), lower half "out" (dark).</summary>
			MoveInOut,
			/// <summary>The hue circle from the start hue, spread by the amplitude.</summary>
			Rainbow
		}

		private const int Inset = 4;
		private BackgroundStyle background = BackgroundStyle.White;
		private List<double[]> curves = new List<double[]>();

		public EffectOszillograph()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			DimmerColorOn = Color.White;
		}

		public BackgroundStyle Background
		{
			get { return background; }
			set { background = value; Invalidate(); }
		}

		public Color DimmerColorOn { get; set; }

		public Func<uint, double> DefaultStart { get; set; }
		public Func<uint, double> HueStart { get; set; }
		public Func<uint, double> SaturationStart { get; set; }
		public Func<uint, double> ValueStart { get; set; }
		public Func<uint, double> Amplitude1 { get; set; }
		public Func<uint, double> Amplitude2 { get; set; }

		/// <summary>The curves drawn, one per device, each running from 0 to 1 (bottom to top).</summary>
		public IList<double[]> Curves { get { return curves.AsReadOnly(); } }

		/// <summary>The devices the effect is fanned over (the kernel's list of IDs), as last given; the graph itself comes from <see cref="DrawGraph"/>.</summary>
		public object FannedChildren { get; private set; }

		public void SetFannedChildren(object children)
		{
			FannedChildren = children;
		}

		public void ClearGraph()
		{
			curves = new List<double[]>();
			Invalidate();
		}

		/// <summary>
		/// Draws the rows of the effect graph (one per dimension), each reduced to at most
		/// <paramref name="maxPoints"/> points. Values outside 0..1 are scaled into the height.
		/// </summary>
		public void DrawGraph(EffectGraphData data, int maxPoints)
		{
			var list = new List<double[]>();
			if (data != null && data.Values != null) {
				foreach (var row in data.Values) {
					if (row == null)
						continue;
					var points = row;
					if (maxPoints > 0 && points.Length > maxPoints) {
						var reduced = new double[maxPoints];
						for (int i = 0; i < maxPoints; i++)
							reduced[i] = points[(int)((long)i * points.Length / maxPoints)];
						points = reduced;
					}
					list.Add(points);
				}
				var all = list.SelectMany(r => r).ToArray();
				if (all.Length > 0) {
					double min = all.Min(), max = all.Max();
					if (min < 0d || max > 1d) {
						double range = max > min ? max - min : 1d;
						list = list.Select(r => r.Select(v => (v - min) / range).ToArray()).ToList();
					}
				}
			}
			curves = list;
			Invalidate();
		}

		private double Start(Func<uint, double> f, double fallback)
		{
			return f != null ? f(0) : fallback;
		}

		private static Color FromHsb(double h, double s, double b)
		{
			return HSBColorPicker2.FromHsb(h, Math.Max(0d, Math.Min(1d, s)), Math.Max(0d, Math.Min(1d, b)));
		}

		/// <summary>Background colour at height t (0 bottom .. 1 top).</summary>
		public Color BackgroundAt(double t)
		{
			double amplitude = Start(Amplitude1, 1d);
			switch (background) {
				case BackgroundStyle.Levels:
					return Blend(Color.Black, DimmerColorOn, t);
				case BackgroundStyle.MoveInOut:
					return t >= 0.5d ? DimmerColorOn : Color.Black;
				case BackgroundStyle.Rainbow:
					return FromHsb(Start(HueStart, 0d) + (t - 0.5d) * 360d * (amplitude == 0d ? 1d : amplitude), 1d, 1d);
				case BackgroundStyle.Colour:
					return FromHsb(Start(HueStart, 0d), Start(SaturationStart, 1d), Start(ValueStart, 1d) * t);
				default:
					return Color.White;
			}
		}

		private static Color Blend(Color a, Color b, double t)
		{
			t = Math.Max(0d, Math.Min(1d, t));
			return Color.FromArgb((int)(a.R + (b.R - a.R) * t), (int)(a.G + (b.G - a.G) * t), (int)(a.B + (b.B - a.B) * t));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var g = e.Graphics;
			var area = new Rectangle(Inset, Inset, Math.Max(1, Width - 2 * Inset), Math.Max(1, Height - 2 * Inset));
			for (int y = 0; y < area.Height; y++)
				using (var pen = new Pen(BackgroundAt(1d - y / (double)Math.Max(1, area.Height - 1))))
					g.DrawLine(pen, area.Left, area.Top + y, area.Right, area.Top + y);
			g.SmoothingMode = SmoothingMode.AntiAlias;
			bool dark = background == BackgroundStyle.Levels || background == BackgroundStyle.MoveInOut;
			for (int c = 0; c < curves.Count; c++) {
				var points = curves[c];
				if (points.Length < 2)
					continue;
				var line = points.Select((v, i) => new PointF(
					area.Left + i * area.Width / (float)(points.Length - 1),
					area.Bottom - (float)(Math.Max(0d, Math.Min(1d, v)) * area.Height))).ToArray();
				using (var pen = new Pen(c == 0 ? (dark ? Color.Orange : Color.Black) : Color.Gray, c == 0 ? 2f : 1f))
					g.DrawLines(pen, line);
			}
			g.DrawRectangle(SystemPens.ControlDark, area);
		}
	}
}
