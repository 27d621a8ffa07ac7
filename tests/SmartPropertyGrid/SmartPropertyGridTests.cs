using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using VisualHint.SmartPropertyGrid;
using Xunit;

namespace Lumos.Tests.SmartPropertyGrid
{
	public class SmartPropertyGridTests
	{
		public enum Mode { Off, Dim, Full }

		public class Lamp
		{
			[Category("Identity")] [Description("Name of the lamp")]
			public string Name { get; set; } = "Spot";
			[Category("Output")]
			public int Level { get; set; } = 10;
			[Category("Output")]
			public Mode Mode { get; set; } = Mode.Off;
			[Browsable(false)]
			public int Hidden { get; set; }
		}

		// Refuses values outside the bounds given to its attribute, as the GUI's range validator does.
		public class RangeValidator : PropertyValidatorBase
		{
			private readonly int min, max;
			public RangeValidator(int min, int max) { this.min = min; this.max = max; }
			public override bool Check(object value, bool modify) { return value is int && (int)value >= min && (int)value <= max; }
		}

		// Records what the grid raises through its overridable On* methods, like LumosPropertyGrid.
		private class Grid : VisualHint.SmartPropertyGrid.PropertyGrid
		{
			public readonly List<string> Log = new List<string>();
			protected override void OnPropertySelected(PropertySelectedEventArgs e) { base.OnPropertySelected(e); Log.Add("selected " + e.PropertyEnum.Property.DisplayName); }
			protected override void OnValueValidation(ValueValidationEventArgs e) { base.OnValueValidation(e); Log.Add("validation " + e.ValueValidationResult + (e.Exception != null ? " exception" : "")); }
			protected override void OnPropertyChanged(VisualHint.SmartPropertyGrid.PropertyChangedEventArgs e) { base.OnPropertyChanged(e); Log.Add("changed " + e.PropertyEnum.Property.DisplayName); }
			protected override void OnInPlaceCtrlVisible(InPlaceCtrlVisibleEventArgs e) { base.OnInPlaceCtrlVisible(e); Log.Add("editor " + e.InPlaceCtrl.GetType().Name); }
			public void Click(Point p) { OnMouseDown(new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0)); }
		}

		private static void PressEnter(Control c)
		{
			typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(c, new object[] { new KeyEventArgs(Keys.Enter) });
		}

		private static Point ValueCell(Grid grid, PropertyEnumerator pe)
		{
			Rectangle r = grid.GetItemRect(pe);
			return new Point(r.Right - 20, r.Y + r.Height / 2);
		}

		// SelectedObject lists the browsable properties of the object under their categories, with
		// their values, in the rows the grid shows.
		[Fact]
		public void SelectedObjectListsCategoriesAndPropertiesWithValues()
		{
			using (var form = new Form { Size = new Size(400, 500) })
			{
				var grid = new Grid { Dock = DockStyle.Fill };
				form.Controls.Add(grid);
				form.Show();
				grid.SelectedObject = new Lamp();
				Application.DoEvents();

				var rows = new List<string>();
				Rectangle r;
				for (int y = 1; ; y = r.Bottom + 1)
				{
					PropertyEnumerator pe = grid.PropertyItemFromPoint(new Point(5, y), out r);
					if (pe.Property == null) break;
					rows.Add(new string(' ', pe.Depth) + pe.Property.DisplayName + (pe.Property.Value != null ? "=" + pe.Property.Value.DisplayString : ""));
				}
				Assert.Equal(new[] { "Identity", " Name=Spot", "Output", " Level=10", " Mode=Off" }, rows);
			}
		}

		// A row built like the GUI builds its dialogs (category, sub-category, property with a
		// validator) is edited in place: a refused or unreadable value leaves the object as it is,
		// an accepted one is set on it; a drop-down list edits an enum value.
		[Fact]
		public void EditsValueInPlaceThroughValidatorAndEvents()
		{
			using (var form = new Form { Size = new Size(400, 500) })
			{
				var grid = new Grid { Dock = DockStyle.Fill };
				form.Controls.Add(grid);
				form.Show();
				var lamp = new Lamp();
				PropertyEnumerator root = grid.AppendRootCategory(1, "Lamp");
				PropertyEnumerator sub = grid.AppendSubCategory(root, 2, "Output");
				PropertyEnumerator level = grid.AppendProperty(sub, 3, "Level", lamp, "Level", "0..255", new PropertyValidatorAttribute(typeof(RangeValidator), 0, 255));
				PropertyEnumerator mode = grid.AppendProperty(sub, 4, "Mode", lamp, "Mode", "");
				Application.DoEvents();
				Assert.Equal(sub.Property, root.Children.Property);
				Assert.Equal(level, sub.Children);
				Assert.Equal(root, level.Parent.Parent);

				grid.Click(ValueCell(grid, level));
				var box = Assert.IsType<PropInPlaceTextbox>(grid.InPlaceControl);
				Assert.True(box.Visible);
				Assert.Equal("10", box.Text);

				box.Text = "300";
				PressEnter(box);
				box.Text = "abc";
				PressEnter(box);
				Assert.Equal(10, lamp.Level);
				box.Text = "42";
				PressEnter(box);
				Assert.Equal(42, lamp.Level);
				Assert.Equal("42", level.Property.Value.DisplayString);

				grid.InPlaceCtrlVisible += (s, e) => { if (e.InPlaceCtrl is PropInPlaceList) ((PropInPlaceList)e.InPlaceCtrl).RealtimeChange = true; };
				grid.Click(ValueCell(grid, mode));
				var list = Assert.IsType<PropInPlaceList>(grid.InPlaceControl);
				Assert.Equal(new object[] { "Off", "Dim", "Full" }, new List<object>(list.Items.Cast<object>()));
				list.SelectedIndex = 2;
				Assert.Equal(Mode.Full, lamp.Mode);

				Assert.Equal(new[] {
					"selected Level", "editor PropInPlaceTextbox",
					"validation ValidatorFailed",
					"validation ExceptionByTypeConverter exception",
					"validation ErrorRejectUserRetry", "changed Level",
					"selected Mode", "editor PropInPlaceList", "changed Mode" }, grid.Log);
			}
		}
	}
}
