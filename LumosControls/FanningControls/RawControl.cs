/*
 * A one-axis fanning slider over Raw values, from 0 to 255 by default.
 */
using System;
using System.Windows.Forms.Design;
using org.symefen.lumos.Kernel.PropertyType;

namespace LumosControls.FanningControls
{
	/// <summary>A slider for fanned raw DMX values (whole numbers).</summary>
	public class RawControl : AbstractFanningControl<Raw, string>
	{
		public RawControl() : base(1)
		{
			Min = (Raw)0;
			Max = (Raw)255;
		}

		public RawControl(IWindowsFormsEditorService service) : base(1, service)
		{
			Min = (Raw)0;
			Max = (Raw)255;
		}

		public bool AllowZero { get; set; }
		public Raw RealMin { get; set; }

		/// <summary>
		/// A null Raw counts as 0.
		/// </summary>
		protected override double[] ToAxes(Raw value) { return new double[] { value != null ? value.Value : 0 }; }
		/// <summary>
		/// Rounds to the nearest whole number, so a drag to 127.6 stores 128.
		/// </summary>
		protected override Raw FromAxes(double[] axisValues) { return (Raw)(int)Math.Round(axisValues[0]); }
	}
}
