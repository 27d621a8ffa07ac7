/*
 * A one-axis fanning slider over Strobe speeds, from 0 to 20 by default; AllowZero and RealMin are
 * only stored here.
 */
using System;
using System.Windows.Forms.Design;
using org.symefen.lumos.Kernel.PropertyType;

namespace LumosControls.FanningControls
{
	/// <summary>A slider for fanned strobe speeds.</summary>
	public class StrobeControl : AbstractFanningControl<Strobe, string>
	{
		public StrobeControl() : base(1)
		{
			Min = (Strobe)0;
			Max = (Strobe)20;
		}

		public StrobeControl(IWindowsFormsEditorService service) : base(1, service)
		{
			Min = (Strobe)0;
			Max = (Strobe)20;
		}

		public bool AllowZero { get; set; }
		public Strobe RealMin { get; set; }

		/// <summary>
		/// A null Strobe counts as speed 0.
		/// </summary>
		protected override double[] ToAxes(Strobe value) { return new[] { value != null ? value.Speed : 0d }; }

		/// <summary>
		/// Speeds are not rounded, so any point between the limits is stored as it is.
		/// </summary>
		protected override Strobe FromAxes(double[] axisValues) { return new Strobe(axisValues[0]); }
	}
}
