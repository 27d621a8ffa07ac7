using System.Drawing;
using System.Windows.Forms;
using LumosControls.Controls;
using Xunit;

namespace Lumos.Tests.LumosControls
{
	public class ValueControlTests
	{
		private class Picker : HSBColorPicker2
		{
			public void Drag(Point from, Point to)
			{
				OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, from.X, from.Y, 0));
				OnMouseMove(new MouseEventArgs(MouseButtons.Left, 0, to.X, to.Y, 0));
				OnMouseUp(new MouseEventArgs(MouseButtons.Left, 1, to.X, to.Y, 0));
			}
		}

		[Fact]
		public void ColorPickerReportsTheColourDraggedTo()
		{
			// ColorPanel writes CurrentColor to the programmer on SelectedColorChanged.
			using (var picker = new Picker { Size = new Size(150, 170) }) {
				picker.CurrentColor = Color.White;
				int changes = 0;
				picker.SelectedColorChanged += (s, e) => changes++;
				var wheel = picker.WheelBounds;
				var centre = new Point(wheel.Left + wheel.Width / 2, wheel.Top + wheel.Height / 2);
				// to the right rim: hue 0, full saturation, full brightness
				picker.Drag(centre, new Point(wheel.Right - 1, centre.Y));
				Assert.True(changes > 0);
				var c = picker.CurrentColor;
				Assert.Equal(255, c.R);
				Assert.True(c.G < 20 && c.B < 20, c.ToString());
				// the left end of the brightness bar makes it black
				var bar = picker.BarBounds;
				picker.Drag(new Point(bar.Left, bar.Top + 2), new Point(bar.Left, bar.Top + 2));
				Assert.Equal(Color.Black.ToArgb(), picker.CurrentColor.ToArgb());
			}
		}

		[Fact]
		public void ColorPreviewShowsTheColourSet()
		{
			// MonitoringForm shows each graph's colour in a ColorPreview and changes it from a colour dialog.
			using (var preview = new ColorPreview { Size = new Size(17, 17), PreviewColor = Color.White })
			using (var bitmap = new Bitmap(17, 17)) {
				preview.PreviewColor = Color.Lime;
				preview.DrawToBitmap(bitmap, new Rectangle(0, 0, 17, 17));
				Assert.Equal(Color.Lime.ToArgb(), bitmap.GetPixel(8, 8).ToArgb());
			}
		}
	}
}
