/*
 * Exercises the lens, gobo, colour and scenelist-settings editor controls by raising their input
 * directly and capturing what their change events report. Each test wires its handler before
 * acting, then checks both that the event fired and what value it carried.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using LumosControls.Controls;
using LumosControls.FanningControls;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.PropertyType;
using Xunit;

namespace Lumos.Tests.LumosControls
{
	public class ValueEditorControlTests
	{
		[Fact]
		public void LensSliderReportsTheNewValueKeepingTheFan()
		{
			// LensPanel and GoboPanel write NumericFannedEventArgs.Value to the programmer.
			using (var lens = new LensControl { Size = new Size(300, 200) }) {
				// A fan of 10 and 20 under operator "~", which is a spread of 10.
				var start = NumericFannedValue.FromOperatorAndValues("~", new object[] { 10d, 20d });
				lens.ConfigureZoom(start, 0d, 100d);
				NumericFannedValue reported = null;
				lens.ZoomChanged += (s, e) => reported = e.Value;
				var zoom = lens.ZoomSlider;
				// OnMouseDown is protected on Control, so reflection raises it on the slider
				// without needing a subclass.
				var press = typeof(Control).GetMethod("OnMouseDown", BindingFlags.Instance | BindingFlags.NonPublic);
				// the middle of the track (starts at 70 px, ends 6 px before the right edge)
				int x = 70 + (zoom.Width - 76) / 2;
				press.Invoke(zoom, new object[] { new MouseEventArgs(MouseButtons.Left, 1, x, zoom.Height / 2, 0) });
				Assert.NotNull(reported);
				var values = reported.FanningValues.Select(Convert.ToDouble).ToArray();
				// The middle of the 0..100 range puts the first value near 50, and the spread of
				// 10 between the two values is kept.
				Assert.InRange(values[0], 49d, 51d);
				Assert.InRange(values[1] - values[0], 9.99d, 10.01d);
			}
		}

		[Fact]
		public void GoboControlReportsThePressedGobo()
		{
			// GoboPanel writes GoboEventArgs.Gobo to the programmer.
			using (var control = new GoboControl()) {
				var open = new Gobo { ID = "g0", Caption = "Open", IsOpen = true };
				var star = new Gobo { ID = "g1", Caption = "Star" };
				// The second argument is left null here.
				control.LoadGobos(new[] { open, star }, null);
				Gobo pressed = null;
				control.GoboPressed += (s, e) => pressed = e.Gobo;
				control.GoboButtons.Last().PerformClick();
				Assert.Same(star, pressed);
			}
		}

		[Fact]
		public void ColorControlSetsEveryFanningValueToThePickedColour()
		{
			// ColorControlEditor builds the ColorFannedValue from Operator and Values on ValuesChanged.
			using (var control = new ColorControl(null, new EnumColor { Name = "Red", ColorColor = Color.Red }, null, null)) {
				int changes = 0;
				control.ValuesChanged += (s, e) => changes++;
				// Setting the colour in code, not with the mouse, still raises ValuesChanged once.
				control.Picker.CurrentColor = Color.Blue;
				Assert.Equal(1, changes);
				Assert.All(control.Values, v => Assert.Equal(Color.Blue.ToArgb(), ((LumosColor)v).ColorValue.ToArgb()));
			}
		}

		[Fact]
		public void ScenelistGroupIntelligentSettingsEditorSelectsNone()
		{
			// ScenelistGroupIntelligentSettingsEditor writes Value to the property grid on ValuesChanged.
			var byName = new org.symefen.lumos.Kernel.SceneList.SceneListGroupParameter.ScenelistGroupIntelligentSettings("Intro");
			using (var control = new ScenelistGroupIntelligentSettingsEditorControl(null, byName)) {
				int changes = 0;
				control.ValuesChanged += (s, e) => changes++;
				((RadioButton)control.Controls.Find("lrbNone", true).Single()).Checked = true;
				// Checking lrbNone alone turned the by-name "Intro" setting into Off and raised
				// one ValuesChanged.
				Assert.Equal(1, changes);
				Assert.Equal(org.symefen.lumos.Kernel.SceneList.ESceneListIntelligent.Off, control.Value.Type);
			}
		}
	}
}
