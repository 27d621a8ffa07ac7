/*
 * Drives the value-editing controls through their protected mouse handlers or their buttons, then
 * checks the values and events they report. Small nested subclasses expose OnMouseDown,
 * OnMouseMove and OnMouseUp, so a test can fake a press or drag at a computed point. Each test
 * subscribes a counter or capture to the change event before acting. The matrix and radix tests
 * also check that the object handed in is left unchanged, which means the control edits its own
 * copy.
 */
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using LumosControls.Controls;
using LumosControls.FanningControls;
using org.symefen.lumos.Kernel.PropertyType;
using Xunit;

namespace Lumos.Tests.LumosControls
{
	public class PropertyValueControlTests
	{
		private class TestMatrix : MatrixControl
		{
			/// <summary>
			/// Raises a single-click mouse-down at p, which is all the matrix needs to paint a
			/// cell.
			/// </summary>
			public void Press(MouseButtons button, Point p) { OnMouseDown(new MouseEventArgs(button, 1, p.X, p.Y, 0)); }
		}

		[Fact]
		public void MatrixControlPaintsTheClickedCellInACopy()
		{
			// MatrixPanel2 sends EditMatrix to the programmer on MatrixChanged.
			using (var control = new TestMatrix { Size = new Size(100, 100), Color1 = Color.Blue, Color2 = Color.Red }) {
				var given = Matrix.FromColor(2, 2, Color.Black);
				control.EditMatrix = given;
				int changes = 0;
				control.MatrixChanged += (s, e) => changes++;
				var cell = control.CellBounds(1, 0);
				// The left press inside cell (1,0) paints Color1. The right press 55 px further
				// along x lands in the neighbouring cell, which the asserts read as index [1,1],
				// and paints Color2.
				control.Press(MouseButtons.Left, new Point(cell.X + 5, cell.Y + 5));
				control.Press(MouseButtons.Right, new Point(cell.X + 55, cell.Y + 5));
				// One MatrixChanged per press, so two in all.
				Assert.Equal(2, changes);
				Assert.Equal(Color.Blue.ToArgb(), control.EditMatrix.ColorArray[1, 0].ToArgb());
				Assert.Equal(Color.Red.ToArgb(), control.EditMatrix.ColorArray[1, 1].ToArgb());
				Assert.Equal(Color.Black.ToArgb(), control.EditMatrix.ColorArray[0, 0].ToArgb());
				// The matrix passed in is still black, so EditMatrix now holds an edited copy
				// rather than the given object.
				Assert.Equal(Color.Black.ToArgb(), given.ColorArray[1, 0].ToArgb());
			}
		}

		private class TestBlades : BladesControl
		{
			public void Drag(MouseButtons button, Point from, Point to)
			{
				// Down, move and up in that order, so the control sees one complete drag that ends
				// at the target point.
				OnMouseDown(new MouseEventArgs(button, 1, from.X, from.Y, 0));
				OnMouseMove(new MouseEventArgs(button, 0, to.X, to.Y, 0));
				OnMouseUp(new MouseEventArgs(button, 1, to.X, to.Y, 0));
			}
		}

		[Fact]
		public void BladesControlMovesTheNearestBladeWithinItsBounds()
		{
			// BladesPanel turns Value into the programmer value on ValuesChanged, IndexValue on IndexValueChanged.
			using (var control = new TestBlades { Size = new Size(200, 220) }) {
				// Between Min and Max, trust can range from 0 to 0.5.
				control.Min = Blades.CreateMinMaxValue(0f, -45f);
				control.Max = Blades.CreateMinMaxValue(0.5f, 45f);
				control.MinIndex = 0;
				control.MaxIndex = 10;
				int changes = 0, indexChanges = 0;
				control.ValuesChanged += (s, e) => changes++;
				control.IndexValueChanged += (s, e) => indexChanges++;
				var beam = control.BeamBounds;
				int half = beam.Width / 2;
				// the top blade pushed a quarter of the way down, then past its maximum
				control.Drag(MouseButtons.Left, new Point(beam.Left + half, beam.Top + 2), new Point(beam.Left + half, beam.Top + half / 4));
				Assert.True(changes > 0);
				// The drag goes from the top edge down by an eighth of the beam width (half / 4).
				// The test only pins the resulting trust between 0.2 and 0.3 of the 0.5 maximum.
				Assert.InRange(control.Value[0].Trust, 0.2f, 0.3f);
				control.Drag(MouseButtons.Left, new Point(beam.Left + half, beam.Top + 2), new Point(beam.Left + half, beam.Bottom));
				// Dragged to the bottom of the beam, the trust stops at Max's 0.5. Blade 2 stays
				// at 0, so only the nearest blade moved.
				Assert.Equal(0.5f, control.Value[0].Trust);
				Assert.Equal(0f, control.Value[2].Trust);
				var bar = control.IndexBarBounds;
				// Press and release at the same point, in the middle of the index bar. With
				// MinIndex 0 and MaxIndex 10 this puts the value near 5 and raises exactly one
				// IndexValueChanged.
				control.Drag(MouseButtons.Left, new Point(bar.Left + bar.Width / 2, bar.Top + 2), new Point(bar.Left + bar.Width / 2, bar.Top + 2));
				Assert.Equal(1, indexChanges);
				Assert.InRange(control.IndexValue, 4.5, 5.5);
			}
		}

		[Fact]
		public void EnumColorControlReportsThePressedColour()
		{
			// ColorPanel sets the programmer to the EnumColor of ColorPressed.
			using (var control = new EnumColorControl()) {
				var red = new EnumColor { ID = "red", Name = "Red", ColorColor = Color.Red };
				var blue = new EnumColor { ID = "blue", Name = "Blue", ColorColor = Color.Blue };
				// One button per colour in list order, so buttons[1] below is blue.
				control.LoadColors(new[] { red, blue }.ToList());
				EnumColor pressed = null;
				control.ColorPressed += (s, e) => pressed = e.Color;
				var buttons = control.Controls.OfType<Button>().ToList();
				Assert.Equal(2, buttons.Count);
				buttons[1].PerformClick();
				// The event hands back the very instance that was loaded, not an equal copy.
				Assert.Same(blue, pressed);
			}
		}
	
		[Fact]
		public void OszillographDrawsEachDimensionScaledIntoTheGraph()
		{
			// EffectOszillographView hands the kernel's effect graph to DrawGraph.
			using (var graph = new EffectOszillograph()) {
				// 2000 pan samples: -1 for the first half and +1 for the second. Tilt is flat at
				// 0.
				var pan = Enumerable.Range(0, 2000).Select(i => i < 1000 ? -1d : 1d).ToArray();
				var tilt = Enumerable.Range(0, 2000).Select(i => 0d).ToArray();
				graph.DrawGraph(new org.symefen.lumos.Kernel.PropertyValue.EffectVisalizationData.EffectGraphData(2, new[] { pan, tilt }), 1000);
				Assert.Equal(2, graph.Curves.Count);
				// Each curve is resampled to the 1000 points passed to DrawGraph.
				Assert.Equal(1000, graph.Curves[0].Length);
				// Values are mapped from -1..1 into 0..1: -1 becomes 0, +1 becomes 1, and tilt's
				// flat 0 becomes 0.5.
				Assert.Equal(0d, graph.Curves[0].Min());
				Assert.Equal(1d, graph.Curves[0].Max());
				Assert.All(graph.Curves[1], v => Assert.Equal(0.5d, v));
				graph.ClearGraph();
				Assert.Empty(graph.Curves);
			}
		}
	
		private class TestRadix : RadixControl
		{
			public void Press(MouseButtons b, Point p) { OnMouseDown(new MouseEventArgs(b, 1, p.X, p.Y, 0)); }
		}

		[Fact]
		public void RadixControlSetsTheClickedSegment()
		{
			// RadixPanel sends EditRadix to the programmer on RadixChanged.
			using (var control = new TestRadix { Size = new Size(200, 200) }) {
				var given = Radix.FromRings(2, 4);
				control.EditRadix = given;
				int changes = 0;
				control.RadixChanged += (s, e) => changes++;
				// outer ring (radius 49..98), just right of the top: segment 0 clockwise
				control.Press(MouseButtons.Left, new Point(110, 100 - 75));
				// The press at (110, 25) sits 75 px above the centre (100, 100) and 10 px to its
				// right, and it raises one RadixChanged.
				Assert.Equal(1, changes);
				Assert.Equal(1d, control.EditRadix.Values[1][0]);
				// Segment 3, just left of the top, stays untouched.
				Assert.Equal(0d, control.EditRadix.Values[1][3]);
				// The radix passed in is unchanged, so the control edits a copy.
				Assert.Equal(0d, given.Values[1][0]);
			}
		}
	}
}
