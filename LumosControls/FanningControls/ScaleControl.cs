using System.Windows.Forms.Design;
using org.symefen.lumos.Kernel.PropertyType;

namespace LumosControls.FanningControls
{
	/// <summary>An x (left to right) / y (bottom to top) area for a fanned scale.</summary>
	public class ScaleControl : AbstractFanningControl<Scale, string>
	{
		public ScaleControl() : base(2)
		{
			Min = new Scale(0.1d, 0.1d);
			Max = new Scale(10d, 10d);
		}

		public ScaleControl(IWindowsFormsEditorService service) : this()
		{
			EditorService = service;
		}

		protected override double[] ToAxes(Scale value)
		{
			return value != null ? new[] { value.X, value.Y } : new[] { 1d, 1d };
		}

		protected override Scale FromAxes(double[] axisValues)
		{
			return new Scale(axisValues[0], axisValues[1]);
		}
	}
}
