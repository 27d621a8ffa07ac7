/*
 * Keeps one Blades value and one index number and lets the mouse edit them. BeamBounds and
 * IndexBarBounds give one layout that the hit tests and OnPaint both use, so what is drawn and
 * what is hit always agree. A press picks the target and stores it in dragBlade or dragIndex,
 * moves continue that target, and a release clears both. Setting Value or IndexValue from code
 * raises no event and only repaints, and that repaint waits while SuspendUpdate calls outnumber
 * ResumeUpdate calls.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Lumos.GUI.Themes;
using LumosControls.Theme;
using org.symefen.lumos.Kernel.PropertyType;

namespace LumosControls.FanningControls
{
	/// <summary>
	/// Edits the four framing blades of a beam (0 top, 1 right, 2 bottom, 3 left), drawn into a
	/// square beam, plus the blade index on a bar below. Dragging with the left mouse button moves
	/// the blade of the nearest side in or out (its trust, 0 = out, 1 = to the centre), dragging with
	/// the right button turns it (its angle, by the sideways distance), within Min and Max. Changes
	/// by the user raise <see cref="ValuesChanged"/> or <see cref="IndexValueChanged"/>.
	/// </summary>
	public class BladesControl : UserControl, IThemingControl
	{
		/// <summary>
		/// Height of the index bar; BeamBounds leaves this plus Gap free below the beam.
		/// </summary>
		private const int BarHeight = 14;
		private const int Gap = 6;
		/// <summary>
		/// Angle limit used when Min or Max is null, and the angle a sideways offset of one full
		/// half-width turns a blade to: an offset of 0.5 gives 22.5 degrees.
		/// </summary>
		private const float MaxAngle = 45f;
		private Blades value = new Blades();
		private double indexValue;
		private int suspendDepth;
		/// <summary>
		/// Blade being dragged, or -1 when none; dragIndex marks a drag on the index bar instead,
		/// and OnMouseMove checks it first.
		/// </summary>
		private int dragBlade = -1;
		private bool dragIndex;
		private IGUITheme theme;

		public BladesControl()
		{
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.Selectable, true);
			Size = new Size(200, 200);
		}

		public BladesControl(IWindowsFormsEditorService service) : this()
		{
			EditorService = service;
		}

		public IWindowsFormsEditorService EditorService { get; private set; }

		public event EventHandler ValuesChanged;
		public event EventHandler IndexValueChanged;

		public Blades Min { get; set; }
		public Blades Max { get; set; }
		public double MinIndex { get; set; }
		public double MaxIndex { get; set; }

		public IGUITheme Theme
		{
			get { return theme; }
			set
			{
				theme = value;
				if (theme == null)
					return;
				BackColor = theme.BackColorTools;
				ForeColor = theme.ForeColor;
				Invalidate();
			}
		}

		/// <summary>The blades shown (a copy is kept and handed out).</summary>
		public Blades Value
		{
			get { return Copy(value); }
			set
			{
				this.value = value == null ? new Blades() : Copy(value);
				Redraw();
			}
		}

		public double IndexValue
		{
			get { return indexValue; }
			set
			{
				indexValue = value;
				Redraw();
			}
		}

		public void SuspendUpdate()
		{
			suspendDepth++;
		}

		public void ResumeUpdate()
		{
			// Only the call that brings the depth back to zero repaints; a call without a matching
			// SuspendUpdate is ignored.
			if (suspendDepth > 0 && --suspendDepth == 0)
				Invalidate();
		}

		private void Redraw()
		{
			if (suspendDepth == 0)
				Invalidate();
		}

		private static Blades Copy(Blades source)
		{
			var copy = new Blades();
			for (int i = 0; i < 4; i++)
				copy[i] = source[i];
			return copy;
		}

		public Rectangle BeamBounds
		{
			get
			{
				// Square side: the smaller of the width and the height left above the bar, minus
				// 2, at least 1. For a 200 by 200 client this is min(200, 180) - 2 = 178, giving
				// the square (11, 1, 178, 178) and the bar (11, 185, 178, 14).
				int size = Math.Max(1, Math.Min(ClientSize.Width, ClientSize.Height - BarHeight - Gap) - 2);
				return new Rectangle((ClientSize.Width - size) / 2, 1, size, size);
			}
		}

		public Rectangle IndexBarBounds
		{
			get
			{
				var beam = BeamBounds;
				return new Rectangle(beam.Left, beam.Bottom + Gap, beam.Width, BarHeight);
			}
		}

		/// <summary>
		/// Limits for blade i when Min or Max is unset: trust 0 to 1, angle -45 to 45.
		/// </summary>
		private float MinTrust(int i) { return Min != null ? Min[i].Trust : 0f; }
		private float MaxTrust(int i) { return Max != null ? Max[i].Trust : 1f; }
		private float MinAngle(int i) { return Min != null ? Min[i].Angle : -MaxAngle; }
		private float MaxAngleOf(int i) { return Max != null ? Max[i].Angle : MaxAngle; }

		private static float Clamp(float v, float a, float b)
		{
			return Math.Max(Math.Min(a, b), Math.Min(Math.Max(a, b), v));
		}

		/// <summary>Depth from the blade's side (0..1 of half the beam) and sideways offset (-1..1) of a point.</summary>
		private void Measure(int blade, Point p, out float depth, out float side)
		{
			// Both results are in half-widths of the square, and the side axis turns clockwise
			// with the blade index, matching the 90 degree steps in OnPaint. A point a quarter of
			// the square down from the top edge gives blade 0 a depth of 0.5.
			var b = BeamBounds;
			float half = b.Width / 2f;
			float cx = b.Left + half, cy = b.Top + half;
			switch (blade) {
				case 0: depth = (p.Y - b.Top) / half; side = (p.X - cx) / half; break;
				case 1: depth = (b.Right - p.X) / half; side = (p.Y - cy) / half; break;
				case 2: depth = (b.Bottom - p.Y) / half; side = (cx - p.X) / half; break;
				default: depth = (p.X - b.Left) / half; side = (cy - p.Y) / half; break;
			}
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (!Enabled)
				return;
			Focus();
			// The bar is tested first; a press outside both the bar and the square starts no drag.
			if (IndexBarBounds.Contains(e.Location)) {
				dragIndex = true;
				DragIndexTo(e.Location);
				return;
			}
			if (!BeamBounds.Contains(e.Location))
				return;
			// the blade whose side is nearest to the press
			float best = float.MaxValue;
			for (int i = 0; i < 4; i++) {
				float depth, side;
				Measure(i, e.Location, out depth, out side);
				// Strict less-than keeps the lower index on a tie, so the exact centre, where
				// every depth is 1, picks blade 0.
				if (depth < best) {
					best = depth;
					dragBlade = i;
				}
			}
			DragBladeTo(e);
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (e.Button == MouseButtons.None)
				return;
			if (dragIndex)
				DragIndexTo(e.Location);
			else if (dragBlade >= 0)
				DragBladeTo(e);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			dragBlade = -1;
			dragIndex = false;
		}

		private void DragBladeTo(MouseEventArgs e)
		{
			float depth, side;
			Measure(dragBlade, e.Location, out depth, out side);
			var blade = value[dragBlade];
			// Right button: angle from the sideways offset; left button: trust from the depth,
			// clamped to the blade's range, so with default limits a press past the centre gives
			// trust 1.
			if (e.Button == MouseButtons.Right)
				blade.Angle = Clamp(side * MaxAngle, MinAngle(dragBlade), MaxAngleOf(dragBlade));
			else if (e.Button == MouseButtons.Left)
				blade.Trust = Clamp(depth, MinTrust(dragBlade), MaxTrust(dragBlade));
			else
				return;
			// Nothing is stored or raised when neither trust nor angle differs from the stored
			// blade.
			if (blade.Trust == value[dragBlade].Trust && blade.Angle == value[dragBlade].Angle)
				return;
			value[dragBlade] = blade;
			Invalidate();
			ValuesChanged?.Invoke(this, EventArgs.Empty);
		}

		private void DragIndexTo(Point p)
		{
			var bar = IndexBarBounds;
			// Scales over Width - 1 pixels so the last pixel column reaches MaxIndex, and Max(1,
			// ...) keeps a bar one pixel wide from dividing by zero. With MinIndex 0, MaxIndex 10
			// and the bar above, x = 188 gives t = 177 / 177 = 1 and the value 10.
			double t = Math.Max(0d, Math.Min(1d, (p.X - bar.Left) / (double)Math.Max(1, bar.Width - 1)));
			double v = MinIndex + (MaxIndex - MinIndex) * t;
			if (v == indexValue)
				return;
			indexValue = v;
			Invalidate();
			IndexValueChanged?.Invoke(this, EventArgs.Empty);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			var b = BeamBounds;
			float half = b.Width / 2f;
			float cx = b.Left + half, cy = b.Top + half;
			using (var beam = new SolidBrush(Color.FromArgb(Enabled ? 255 : 120, Color.LightYellow)))
				g.FillEllipse(beam, b);
			using (var fore = new Pen(ForeColor))
				g.DrawRectangle(fore, b);
			// Clipping to the square hides the parts of the wide blade rectangles that reach past
			// the beam.
			g.SetClip(b);
			using (var bladeBrush = new SolidBrush(Color.FromArgb(200, Enabled ? ForeColor : SystemColors.GrayText))) {
				for (int i = 0; i < 4; i++) {
					var state = g.Save();
					g.TranslateTransform(cx, cy);
					g.RotateTransform(90f * i);
					// blade 0 in the top orientation, pushed down by its trust and turned by its angle
					float depth = value[i].Trust * half;
					// The rectangle's lower edge sits at local y 0, so it lies on the square's
					// side at trust 0 and at the centre at trust 1; its width of three half-widths
					// keeps the beam covered when the blade is turned.
					g.TranslateTransform(0f, -half + depth);
					g.RotateTransform(value[i].Angle);
					g.FillRectangle(bladeBrush, -half * 1.5f, -half * 1.5f, half * 3f, half * 1.5f);
					g.Restore(state);
				}
			}
			g.ResetClip();
			var bar = IndexBarBounds;
			using (var fore = new Pen(ForeColor)) {
				g.DrawRectangle(fore, bar);
				double range = MaxIndex - MinIndex;
				// An empty range puts the mark at the left end instead of dividing by zero; the
				// Width - 1 scale is the one DragIndexTo uses, so the mark lands where the bar was
				// pressed.
				double t = range == 0 ? 0d : Math.Max(0d, Math.Min(1d, (indexValue - MinIndex) / range));
				int x = bar.Left + (int)Math.Round(t * (bar.Width - 1));
				using (var mark = new SolidBrush(ForeColor))
					g.FillRectangle(mark, x - 2, bar.Top, 4, bar.Height);
			}
		}
	}
}
