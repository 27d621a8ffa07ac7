using System.Windows.Forms.Design;
using org.symefen.lumos.Kernel.PropertyType;

namespace LumosControls.FanningControls
{
	/// <summary>
	/// A pan (left to right) / tilt (bottom to top) area for a fanned position: drag a dot to move
	/// it, drag with the right button to move all.
	/// </summary>
	public class PositionControl : AbstractFanningControl<Position, string>
	{
		public PositionControl() : base(2)
		{
			Min = new Position(-50d, -50d);
			Max = new Position(50d, 50d);
		}

		public PositionControl(IWindowsFormsEditorService service) : this()
		{
			EditorService = service;
		}

		protected override double[] ToAxes(Position value)
		{
			return value != null ? new[] { value.Pan, value.Tilt } : new[] { 0d, 0d };
		}

		protected override Position FromAxes(double[] axisValues)
		{
			return new Position(axisValues[0], axisValues[1]);
		}
	}
}
