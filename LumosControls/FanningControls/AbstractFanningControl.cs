using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Lumos.GUI.Themes;
using LumosControls.Theme;

namespace LumosControls.FanningControls
{
	/// <summary>
	/// Edits a fanned value: an operator (kept as given) and its fanning values, each a point on
	/// one axis (a slider) or two axes (an area). The devices are drawn spread evenly from the first
	/// to the last fanning value. Dragging with the left mouse button moves the fanning value
	/// nearest to the press (with several values; a single value follows the mouse), the right
	/// button moves all values together. Each change by the user or by <see cref="shift"/> raises
	/// <see cref="ValuesChanged"/>.
	/// </summary>
	public abstract class AbstractFanningControl<TValue, TOperator> : UserControl, IThemingControl
	{
		private const int Inset = 8;
		private readonly int axes;
		private object[] values = new object[0];
		private int suspendDepth;
		private IGUITheme theme;
		private int dragIndex = -1;
		private PointF dragStart;
		private double[][] dragOrigin;

		protected AbstractFanningControl(int axes)
		{
			this.axes = axes;
			SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer | ControlStyles.ResizeRedraw | ControlStyles.UserPaint | ControlStyles.Selectable, true);
			DeviceCount = 2;
			MainDotColor = Color.Red;
			NewForeColor = Color.Black;
			DisabledForeColor = Color.Gray;
			FaneColor = Color.SteelBlue;
			DisabledFaneColor = Color.LightGray;
		}

		protected AbstractFanningControl(int axes, IWindowsFormsEditorService service) : this(axes)
		{
			EditorService = service;
		}

		/// <summary>The drop-down service when the control is shown by a property grid editor.</summary>
		public IWindowsFormsEditorService EditorService { get; protected set; }

		public event EventHandler ValuesChanged;

		public TValue Min { get; set; }
		public TValue Max { get; set; }
		public int DeviceCount { get; set; }

		public Color MainDotColor { get; set; }
		public Color NewForeColor { get; set; }
		public Color DisabledForeColor { get; set; }
		public Color FaneColor { get; set; }
		public Color DisabledFaneColor { get; set; }

		public IGUITheme Theme
		{
			get { return theme; }
			set
			{
				theme = value;
				if (theme == null)
					return;
				BackColor = theme.BackColorTools;
				ForeColor = NewForeColor = theme.PositionControlForeColor;
				MainDotColor = theme.PositionControlMainDotColor;
				FaneColor = theme.PositionControlFaneColor;
				DisabledForeColor = theme.PositionControlDisabledForeColor;
				DisabledFaneColor = theme.PositionControlDisabledFaneColor;
				Invalidate();
			}
		}

		/// <summary>The fanning operator; the control keeps it and hands it back unchanged.</summary>
		public TOperator Operator { get; set; }

		/// <summary>The fanning values (elements of <typeparamref name="TValue"/>); a copy is handed out.</summary>
		public object[] Values
		{
			get { return (object[])values.Clone(); }
			set { SetValuesDirect(value); }
		}

		public void SetOperatorDirect(TOperator op)
		{
			Operator = op;
		}

		public void SetValuesDirect(object[] newValues)
		{
			values = newValues != null ? (object[])newValues.Clone() : new object[0];
			Redraw();
		}

		public void SuspendUpdate()
		{
			suspendDepth++;
		}

		public void ResumeUpdate()
		{
			if (suspendDepth > 0 && --suspendDepth == 0)
				Redraw();
		}

		/// <summary>Moves every fanning value by <paramref name="delta"/> on one axis (kept within Min..Max).</summary>
		public void shift(int axis, double delta)
		{
			if (axis < 0 || axis >= axes || values.Length == 0)
				return;
			var min = ToAxes(Min);
			var max = ToAxes(Max);
			for (int i = 0; i < values.Length; i++) {
				var a = AxesOf(values[i]);
				a[axis] = Clamp(a[axis] + delta, min[axis], max[axis]);
				values[i] = ToValue(FromAxes(a));
			}
			OnValuesChanged();
		}

		/// <summary>The axis values of one value, e.g. pan and tilt of a position.</summary>
		protected abstract double[] ToAxes(TValue value);

		protected abstract TValue FromAxes(double[] axisValues);

		/// <summary>The fanning value stored for a value the user set.</summary>
		protected virtual object ToValue(TValue value)
		{
			return value;
		}

		/// <summary>Reads one fanning value; values of another type than <typeparamref name="TValue"/> count as the minimum.</summary>
		protected virtual double[] AxesOf(object value)
		{
			return value is TValue ? ToAxes((TValue)value) : ToAxes(Min);
		}

		protected virtual void OnValuesChanged()
		{
			Redraw();
			ValuesChanged?.Invoke(this, EventArgs.Empty);
		}

		private void Redraw()
		{
			if (suspendDepth == 0)
				Invalidate();
		}

		private static double Clamp(double v, double min, double max)
		{
			if (min > max) {
				var t = min; min = max; max = t;
			}
			return Math.Max(min, Math.Min(max, v));
		}

		private RectangleF Area
		{
			get
			{
				if (axes == 1)
					return new RectangleF(Inset, Height / 2f, Math.Max(1, Width - 2 * Inset), 0f);
				return new RectangleF(Inset, Inset, Math.Max(1, Width - 2 * Inset), Math.Max(1, Height - 2 * Inset));
			}
		}

		/// <summary>Screen point of axis values: axis 0 left to right, axis 1 bottom to top.</summary>
		public PointF PointOf(double[] a)
		{
			var min = ToAxes(Min);
			var max = ToAxes(Max);
			var area = Area;
			float x = area.Left + (float)(Fraction(a[0], min[0], max[0]) * area.Width);
			float y = axes == 1 ? area.Top : area.Bottom - (float)(Fraction(a[1], min[1], max[1]) * area.Height);
			return new PointF(x, y);
		}

		private double[] AxesAt(PointF p)
		{
			var min = ToAxes(Min);
			var max = ToAxes(Max);
			var area = Area;
			var a = new double[axes];
			a[0] = min[0] + Clamp((p.X - area.Left) / area.Width, 0d, 1d) * (max[0] - min[0]);
			if (axes > 1)
				a[1] = min[1] + Clamp((area.Bottom - p.Y) / area.Height, 0d, 1d) * (max[1] - min[1]);
			return a;
		}

		private static double Fraction(double v, double min, double max)
		{
			return max == min ? 0d : Clamp((v - min) / (max - min), 0d, 1d);
		}

		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			if (!Enabled || values.Length == 0)
				return;
			Focus();
			dragStart = e.Location;
			dragOrigin = values.Select(AxesOf).ToArray();
			if (e.Button == MouseButtons.Right)
				dragIndex = int.MaxValue;
			else if (e.Button == MouseButtons.Left) {
				dragIndex = 0;
				float best = float.MaxValue;
				for (int i = 0; i < values.Length; i++) {
					var p = PointOf(dragOrigin[i]);
					float d = (p.X - e.X) * (p.X - e.X) + (p.Y - e.Y) * (p.Y - e.Y);
					if (d < best) {
						best = d;
						dragIndex = i;
					}
				}
				DragTo(e.Location);
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);
			if (dragIndex >= 0 && e.Button != MouseButtons.None)
				DragTo(e.Location);
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);
			dragIndex = -1;
		}

		private void DragTo(PointF p)
		{
			if (dragIndex == int.MaxValue) {
				var from = AxesAt(dragStart);
				var to = AxesAt(p);
				var min = ToAxes(Min);
				var max = ToAxes(Max);
				for (int i = 0; i < values.Length; i++) {
					var a = (double[])dragOrigin[i].Clone();
					for (int k = 0; k < axes; k++)
						a[k] = Clamp(a[k] + to[k] - from[k], min[k], max[k]);
					values[i] = ToValue(FromAxes(a));
				}
			} else if (dragIndex >= 0 && dragIndex < values.Length)
				values[dragIndex] = ToValue(FromAxes(AxesAt(p)));
			else
				return;
			OnValuesChanged();
		}

		/// <summary>Axis values of each device: spread evenly from the first to the last fanning value.</summary>
		public double[][] DeviceAxes()
		{
			if (values.Length == 0)
				return new double[0][];
			var first = AxesOf(values[0]);
			var last = AxesOf(values[values.Length - 1]);
			int n = Math.Max(1, DeviceCount);
			var result = new double[n][];
			for (int i = 0; i < n; i++) {
				double t = n == 1 ? 0d : i / (double)(n - 1);
				result[i] = new double[axes];
				for (int k = 0; k < axes; k++)
					result[i][k] = first[k] + (last[k] - first[k]) * t;
			}
			return result;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			var g = e.Graphics;
			g.SmoothingMode = SmoothingMode.AntiAlias;
			var area = Area;
			using (var fore = new Pen(Enabled ? NewForeColor : DisabledForeColor)) {
				if (axes == 1)
					g.DrawLine(fore, area.Left, area.Top, area.Right, area.Top);
				else {
					g.DrawRectangle(fore, area.X, area.Y, area.Width, area.Height);
					g.DrawLine(fore, area.Left + area.Width / 2f, area.Top, area.Left + area.Width / 2f, area.Bottom);
					g.DrawLine(fore, area.Left, area.Top + area.Height / 2f, area.Right, area.Top + area.Height / 2f);
				}
			}
			var devices = DeviceAxes();
			using (var fan = new SolidBrush(Enabled ? FaneColor : DisabledFaneColor))
				foreach (var d in devices) {
					var p = PointOf(d);
					g.FillEllipse(fan, p.X - 3, p.Y - 3, 6, 6);
				}
			using (var main = new SolidBrush(Enabled ? MainDotColor : DisabledFaneColor))
				foreach (var v in values) {
					var p = PointOf(AxesOf(v));
					g.FillEllipse(main, p.X - 5, p.Y - 5, 10, 10);
				}
		}
	}
}
