using System;
using System.Windows.Forms.Design;
using org.symefen.lumos.Kernel.PropertyType;

namespace LumosControls.FanningControls
{
	/// <summary>
	/// A slider for fanned colour temperatures (values are <see cref="Kelvin"/>, the range is given
	/// in kelvin numbers).
	/// </summary>
	public class ColorTempNumericControl : AbstractFanningControl<double, string>
	{
		public ColorTempNumericControl() : base(1)
		{
			Min = (double)Kelvin.Min;
			Max = (double)Kelvin.Max;
		}

		public ColorTempNumericControl(IWindowsFormsEditorService service) : this()
		{
			EditorService = service;
		}

		public bool AllowZero { get { return RealMin != null; } }
		public bool CanBeEmpty { get; set; }
		public Kelvin RealMin { get; set; }

		protected override double[] ToAxes(double value) { return new[] { value }; }

		protected override double FromAxes(double[] axisValues) { return axisValues[0]; }

		protected override double[] AxesOf(object value)
		{
			if (value is Kelvin)
				return new[] { (double)(Kelvin)value };
			return value is IConvertible ? new[] { Convert.ToDouble(value) } : base.AxesOf(value);
		}

		/// <summary>Fanning values are handed out as <see cref="Kelvin"/>.</summary>
		protected override object ToValue(double value)
		{
			return (Kelvin)value;
		}
	}
}
