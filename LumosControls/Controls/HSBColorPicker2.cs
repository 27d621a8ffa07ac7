/*
 * A hand-painted colour picker with a disc, where the angle gives the hue and the distance from
 * the centre gives the saturation, and a brightness bar under it. A mouse press sets dragWheel or
 * dragBar by where it landed. PickAt then changes only the hue and saturation or only the
 * brightness, and rebuilds the colour with FromHsb. Every change passes through SetColor, which
 * stores the colour, repaints, and raises the event only when the ARGB value differs.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace LumosControls.Controls
{
	/// <summary>
	/// A hue/saturation/brightness picker: a colour disc (angle = hue, distance from the centre =
	/// saturation) and a brightness bar below it. Clicking or dragging in either changes
	/// <see cref="CurrentColor"/>; every change, also one made in code, raises <see cref="SelectedColorChanged"/>.
	/// </summary>
	public class HSBColorPicker2 : UserControl
	{
		private const int BarHeight = 14;
		private const int Gap = 4;
		private double hue, saturation, brightness = 1d;
		private Color currentColor = Color.White;
		private bool dragWheel, dragBar;

		public HSBColorPicker2()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			Size = new Size(150, 150);
		}

		public event EventHandler SelectedColorChanged;

		public Color CurrentColor
		{
			get { return currentColor; }
			set
			{
				hue = value.GetHue();
				saturation = value.GetSaturation();
				// Brightness is the largest channel over 255, so (128, 64, 0) gives about 0.502.
				brightness = Math.Max(value.R, Math.Max(value.G, value.B)) / 255d;
				// the exact colour given is kept, the HSB fields only place the markers
				SetColor(value);
			}
		}

		/// <summary>The disc: a square centred in the area above the brightness bar.</summary>
		public Rectangle WheelBounds
		{
			get
			{
				// For a 150x150 client area the size is min(150, 150 - 14 - 4) - 2 = 130, so the
				// disc is 130 square at x = 10, y = 1, and the bar starts at y = 135.
				int size = Math.Max(1, Math.Min(ClientSize.Width, ClientSize.Height - BarHeight - Gap) - 2);
				return new Rectangle((ClientSize.Width - size) / 2, 1, size, size);
			}
		}

		public Rectangle BarBounds
		{
			get
			{
				var wheel = WheelBounds;
				return new Rectangle(wheel.Left, wheel.Bottom + Gap, wheel.Width, BarHeight);
			}
		}

		/// <summary>Colour of hue (0..360 degrees), saturation and brightness (0..1).</summary>
		public static Color FromHsb(double h, double s, double b)
		{
			// Wraps any angle into 0..360, negatives included, and then into sixths. For example,
			// -30 becomes 330, so h = 5.5, sector 5 and f = 0.5.
			h = ((h % 360d) + 360d) % 360d / 60d;
			int sector = (int)Math.Floor(h) % 6;
			double f = h - Math.Floor(h);
			// With s = 1, b = 1 and h = 5.5 this gives p = 0 and q = 0.5, so sector 5 yields (255,
			// 0, 128).
			double p = b * (1 - s), q = b * (1 - s * f), t = b * (1 - s * (1 - f));
			double r, g, bl;
			switch (sector) {
				case 0: r = b; g = t; bl = p; break;
				case 1: r = q; g = b; bl = p; break;
				case 2: r = p; g = b; bl = t; break;
				case 3: r = p; g = q; bl = b; break;
				case 4: r = t; g = p; bl = b; break;
				default: r = b; g = p; bl = q; break;
			}
			return Color.FromArgb((int)Math.Round(r * 255), (int)Math.Round(g * 255), (int)Math.Round(bl * 255));
		}

		private void SetColor(Color c)
		{
			// Colours are compared by ARGB value, so setting an equal colour repaints but raises
			// no event.
			bool changed = c.ToArgb() != currentColor.ToArgb();
			currentColor = c;
			Invalidate();
			if (changed)
				SelectedColorChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button != MouseButtons.Left || !Enabled)
				return;
			dragWheel = WheelBounds.Contains(e.Location);
			// The disc wins where both could match. A press outside both makes PickAt do nothing
			// until the button is released.
			dragBar = !dragWheel && BarBounds.Contains(e.Location);
			PickAt(e.Location);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button == MouseButtons.Left)
				PickAt(e.Location);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			dragWheel = dragBar = false;
		}

		private void PickAt(Point p)
		{
			if (dragWheel) {
				var wheel = WheelBounds;
				double radius = wheel.Width / 2d;
				// dy is flipped because screen y grows downwards, so hue runs counter-clockwise
				// from the right. A point straight below the centre gives Atan2 = -90, mapped to
				// 270. Points outside the disc clamp saturation to 1.
				double dx = p.X - (wheel.Left + radius), dy = (wheel.Top + radius) - p.Y;
				hue = (Math.Atan2(dy, dx) * 180d / Math.PI + 360d) % 360d;
				saturation = Math.Min(1d, Math.Sqrt(dx * dx + dy * dy) / radius);
			} else if (dragBar) {
				var bar = BarBounds;
				// bar.Left gives 0 and the bar's last pixel gives 1; the marker drawn below
				// inverts this mapping.
				brightness = Math.Max(0d, Math.Min(1d, (p.X - bar.Left) / (double)Math.Max(1, bar.Width - 1)));
			} else
				return;
			SetColor(FromHsb(hue, saturation, brightness));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			var wheel = WheelBounds;
			if (wheel.Width > 4) {
				// hue around the rim (one pie slice per step), whitened towards the centre, darkened by the brightness
				const int steps = 72;
				float r = wheel.Width / 2f, cx = wheel.Left + r, cy = wheel.Top + r;
				// Draws 72 slices of 5 degrees, each centred on its hue. FillPie angles run
				// clockwise, hence the negation, and the 0.5 degrees of overlap closes the seams.
				for (int i = 0; i < steps; i++) {
					double a = i * 360d / steps;
					using (var slice = new SolidBrush(FromHsb(a, 1d, 1d)))
						g.FillPie(slice, wheel.X, wheel.Y, wheel.Width, wheel.Height, (float)(-a - 180d / steps), (float)(360d / steps) + 0.5f);
				}
				using (var disc = new GraphicsPath()) {
					disc.AddEllipse(wheel);
					using (var white = new PathGradientBrush(disc) { CenterColor = Color.White, SurroundColors = new[] { Color.FromArgb(0, Color.White) }, CenterPoint = new PointF(cx, cy) })
						g.FillEllipse(white, wheel);
				}
				// Brightness 0.5 lays black with alpha 128 over the disc.
				if (brightness < 1d)
					using (var dark = new SolidBrush(Color.FromArgb((int)Math.Round((1d - brightness) * 255d), Color.Black)))
						g.FillEllipse(dark, wheel);
				float mr = (float)(saturation * wheel.Width / 2d);
				float mx = wheel.Left + wheel.Width / 2f + (float)(Math.Cos(hue * Math.PI / 180d) * mr);
				float my = wheel.Top + wheel.Height / 2f - (float)(Math.Sin(hue * Math.PI / 180d) * mr);
				g.DrawEllipse(Pens.Black, mx - 4, my - 4, 8, 8);
				g.DrawEllipse(Pens.White, mx - 3, my - 3, 6, 6);
			}
			var bar = BarBounds;
			if (bar.Width > 2) {
				using (var lb = new LinearGradientBrush(bar, Color.Black, FromHsb(hue, saturation, 1d), LinearGradientMode.Horizontal))
					g.FillRectangle(lb, bar);
				g.DrawRectangle(Pens.Gray, bar);
				int x = bar.Left + (int)Math.Round(brightness * (bar.Width - 1));
				g.DrawRectangle(Pens.White, x - 2, bar.Top - 1, 4, bar.Height + 1);
			}
		}
	}
}
