/*
 * Drives two fanning controls with synthetic mouse events through small subclasses that press,
 * move and release. PointOf turns values into control coordinates, so drags can start on a handle
 * and end at a chosen value. The tests check the values and the change events the editors rely on.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LumosControls.Controls;
using LumosControls.FanningControls;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.PropertyType;
using Xunit;

namespace Lumos.Tests.LumosControls
{
	public class FanningControlTests
	{
		/// <summary>
		/// One click, with the point truncated to whole pixels.
		/// </summary>
		private static MouseEventArgs At(MouseButtons b, PointF p) { return new MouseEventArgs(b, 1, (int)p.X, (int)p.Y, 0); }

		private class Numeric : NumericControl
		{
			/// <summary>
			/// A drag is one press, one move to the target, then release at the target.
			/// </summary>
			public void Drag(MouseButtons b, PointF from, PointF to) { OnMouseDown(At(b, from)); OnMouseMove(At(b, to)); OnMouseUp(At(b, to)); }
		}

		private class Position2 : PositionControl2
		{
			public void Drag(MouseButtons b, PointF from, PointF to) { OnMouseDown(At(b, from)); OnMouseMove(At(b, to)); OnMouseUp(At(b, to)); }
		}

		[Fact]
		public void NumericControlDragsTheNearestFanningValue()
		{
			// NumericControlEditor builds the fanned value from Operator and Values on ValuesChanged.
			using (var control = new Numeric { Size = new Size(216, 30), Min = 0, Max = 100, DeviceCount = 4 }) {
				var op = "~";
				control.Operator = op;
				control.Values = new object[] { 10d, 90d };
				int changes = 0;
				control.ValuesChanged += (s, e) => changes++;
				// press on the right handle and drag it to the middle
				control.Drag(MouseButtons.Left, control.PointOf(new[] { 90d }), control.PointOf(new[] { 50d }));
				Assert.True(changes > 0);
				Assert.Equal(10d, (double)control.Values[0]);
				Assert.InRange((double)control.Values[1], 49d, 51d);
				// The fanning operator passes through the drag unchanged.
				Assert.Equal(op, control.Operator);
				// the four devices spread from 10 to 50
				Assert.InRange(control.DeviceAxes()[2][0], 36d, 38d);
			}
		}

		[Fact]
		public void PositionControlMovesAllPositionsTogether()
		{
			// PositionPanel writes Operator and Values on ValuesChanged; jog wheels call shift.
			using (var control = new Position2 { Size = new Size(116, 116), Min = new Position(-50, -50), Max = new Position(50, 50) }) {
				control.SetValuesDirect(new object[] { new Position(0, 0), new Position(10, 10) });
				int changes = 0;
				control.ValuesChanged += (s, e) => changes++;
				// A right-button drag moves every position by the same offset: (0,0) goes to
				// (20,-20) and (10,10) goes to (30,-10).
				control.Drag(MouseButtons.Right, control.PointOf(new[] { 0d, 0d }), control.PointOf(new[] { 20d, -20d }));
				var moved = control.Values.Cast<Position>().ToArray();
				Assert.InRange(moved[0].Pan, 19d, 21d);
				Assert.InRange(moved[0].Tilt, -21d, -19d);
				Assert.InRange(moved[1].Pan, 29d, 31d);
				// Shifting axis 1 by 100 takes the second tilt from about -10 to 90, which is held
				// at Max, 50.
				control.shift(1, 100d);
				Assert.Equal(50d, ((Position)control.Values[1]).Tilt);
				// One change event comes from the drag and one from shift.
				Assert.Equal(2, changes);
			}
		}
	}
}
