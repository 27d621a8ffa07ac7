using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using LumosControls.Controls;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.PropertyType;

namespace LumosControls.FanningControls
{
	/// <summary>
	/// The colour drop-down of the property grid: a hue/saturation/brightness picker for the colour
	/// and, below it, one row of buttons per colour wheel of the devices. Picking a colour (or
	/// pressing a wheel colour) sets every fanning value to it and raises <see cref="ValuesChanged"/>.
	/// </summary>
	public class ColorControl : UserControl
	{
		/// <summary>The colours of one colour wheel and the one selected on it.</summary>
		public class WheelValues
		{
			public WheelValues(List<EnumColor> colors, EnumColor selected)
			{
				Colors = colors ?? new List<EnumColor>();
				Selected = selected;
			}

			public List<EnumColor> Colors { get; private set; }
			public EnumColor Selected { get; private set; }
		}

		private readonly HSBColorPicker2 picker = new HSBColorPicker2 { Dock = DockStyle.Fill };
		private object[] values;

		public ColorControl(ColorFannedValue value, EnumColor enumValue, IWindowsFormsEditorService service, List<WheelValues> wheels)
		{
			EditorService = service;
			Size = new Size(220, 220);
			Controls.Add(picker);
			foreach (var wheel in wheels ?? new List<WheelValues>()) {
				var row = new EnumColorControl { Dock = DockStyle.Bottom, Height = 40, WrapContents = false };
				row.ButtonSize = new Size(28, 28);
				row.LoadColors(wheel.Colors);
				// the wheel's current colour gets a thick frame
				foreach (var button in row.Controls.OfType<Button>())
					if (wheel.Selected != null && button.Tag is EnumColor && ((EnumColor)button.Tag).ID == wheel.Selected.ID)
						button.FlatAppearance.BorderSize = 3;
				row.ColorPressed += (s, e) => { picker.CurrentColor = e.Color.ColorColor; EditorService?.CloseDropDown(); };
				Controls.Add(row);
				Height += row.Height;
			}
			if (value != null) {
				Operator = value.Operator;
				values = (object[])value.FanningValues.Clone();
			} else
				values = new object[] { new LumosColor { ColorValue = enumValue != null ? enumValue.ColorColor : Color.White } };
			var first = values.OfType<LumosColor>().FirstOrDefault();
			if (first != null)
				picker.CurrentColor = first.ColorValue;
			picker.SelectedColorChanged += Picker_SelectedColorChanged;
			// a pick (a wheel colour, or the button let go on the picker) closes the drop-down
			picker.MouseUp += (s, e) => EditorService?.CloseDropDown();
		}

		public IWindowsFormsEditorService EditorService { get; private set; }

		public event EventHandler ValuesChanged;

		public HSBColorPicker2 Picker { get { return picker; } }

		public string Operator { get; set; }

		/// <summary>The fanning values (<see cref="LumosColor"/>).</summary>
		public object[] Values { get { return values; } }

		private void Picker_SelectedColorChanged(object sender, EventArgs e)
		{
			int count = Math.Max(1, values.Length);
			values = Enumerable.Range(0, count).Select(i => (object)new LumosColor { ColorValue = picker.CurrentColor }).ToArray();
			ValuesChanged?.Invoke(this, EventArgs.Empty);
		}
	}
}
