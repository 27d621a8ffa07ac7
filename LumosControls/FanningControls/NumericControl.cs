using System;
using System.Windows.Forms.Design;

namespace LumosControls.FanningControls
{
	/// <summary>
	/// A slider for a fanned number. With <see cref="AllowZero"/> the slider starts at 0 and
	/// <see cref="RealMin"/> holds the lowest value besides zero, which the editor checks.
	/// </summary>
	public class NumericControl : AbstractFanningControl<double, string>
	{
		public NumericControl() : base(1)
		{
			Max = 100d;
		}

		public NumericControl(IWindowsFormsEditorService service) : base(1, service)
		{
			Max = 100d;
		}

		public bool AllowZero { get; set; }
		public double RealMin { get; set; }

		protected override double[] ToAxes(double value) { return new[] { value }; }
		protected override double FromAxes(double[] axisValues) { return axisValues[0]; }

		protected override double[] AxesOf(object value)
		{
			return value is IConvertible ? new[] { Convert.ToDouble(value) } : base.AxesOf(value);
		}
	}
}
