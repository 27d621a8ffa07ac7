using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LumosLIB.Kernel.Scene.Fanning;

namespace LumosControls.Controls
{
	/// <summary>
	/// One labelled slider for a numeric fanned value, as the lens and gobo controls show them.
	/// The slider shows the first fanning value; dragging it moves all fanning values by the same
	/// amount (keeping the fan) and raises <see cref="ValueChanged"/> with the new fanned value.
	/// </summary>
	public class NumericFannedSlider : Control
	{
		private const int LabelWidth = 70;
		private NumericFannedValue value;
		private double lower, upper = 100d;

		public NumericFannedSlider()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint, true);
			Height = 24;
		}

		public event EventHandler<NumericFannedEventArgs> ValueChanged;

		public NumericFannedValue Value { get { return value; } }

		/// <summary>The slider position: the first fanning value, or the lower bound without a value.</summary>
		public double Position
		{
			get
			{
				var first = value?.FanningValues?.FirstOrDefault();
				return first != null ? Convert.ToDouble(first) : lower;
			}
		}

		/// <summary>Sets value and range; missing bounds default to 0..100.</summary>
		public void Configure(NumericFannedValue value, double? lower, double? upper)
		{
			this.lower = lower ?? 0d;
			this.upper = upper ?? 100d;
			SetValue(value);
		}

		public void SetValue(NumericFannedValue value)
		{
			this.value = value;
			Invalidate();
		}

		private Rectangle Track
		{
			get { return new Rectangle(LabelWidth, Height / 2 - 3, Math.Max(1, Width - LabelWidth - 6), 6); }
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (e.Button == MouseButtons.Left)
				MoveTo(e.X);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button == MouseButtons.Left)
				MoveTo(e.X);
		}

		private void MoveTo(int x)
		{
			if (!Enabled)
				return;
			var track = Track;
			double t = Math.Max(0d, Math.Min(1d, (x - track.Left) / (double)track.Width));
			double target = lower + (upper - lower) * t;
			double delta = target - Position;
			if (delta == 0d && value != null)
				return;
			var old = value?.FanningValues;
			object[] values = old != null && old.Length > 0
				? old.Select(v => (object)Math.Max(Math.Min(lower, upper), Math.Min(Math.Max(lower, upper), Convert.ToDouble(v) + delta))).ToArray()
				: new object[] { target };
			value = NumericFannedValue.FromOperatorAndValues(value != null ? value.Operator : null, values);
			Invalidate();
			ValueChanged?.Invoke(this, new NumericFannedEventArgs(value));
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var g = e.Graphics;
			var fore = Enabled ? ForeColor : SystemColors.GrayText;
			TextRenderer.DrawText(g, Text, Font, new Rectangle(0, 0, LabelWidth - 4, Height), fore, TextFormatFlags.VerticalCenter | TextFormatFlags.Left | TextFormatFlags.EndEllipsis);
			var track = Track;
			using (var pen = new Pen(fore))
				g.DrawRectangle(pen, track);
			double range = upper - lower;
			double t = range == 0 ? 0d : Math.Max(0d, Math.Min(1d, (Position - lower) / range));
			int x = track.Left + (int)Math.Round(t * track.Width);
			using (var brush = new SolidBrush(fore))
				g.FillRectangle(brush, x - 3, 2, 6, Height - 4);
		}
	}
}
