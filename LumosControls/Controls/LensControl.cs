/*
 * Stacks four fanned sliders for zoom, focus, iris and frost, and gives each the same set of
 * members. Configure passes a value and optional bounds, Set passes a new value, and the Changed
 * event re-raises the slider's change with this control as sender. Configuring does not enable a
 * slider; SetEnableStates switches each one on or off.
 */
using System;
using System.Windows.Forms;
using LumosLIB.Kernel.Scene.Fanning;

namespace LumosControls.Controls
{
	/// <summary>
	/// The lens of the selected devices: one slider each for zoom, focus, iris and frost. Moving a
	/// slider raises its *Changed event with the new value.
	/// </summary>
	public class LensControl : UserControl
	{
		private readonly NumericFannedSlider zoom = new NumericFannedSlider { Text = "Zoom", Dock = DockStyle.Top };
		private readonly NumericFannedSlider focus = new NumericFannedSlider { Text = "Focus", Dock = DockStyle.Top };
		private readonly NumericFannedSlider iris = new NumericFannedSlider { Text = "Iris", Dock = DockStyle.Top };
		private readonly NumericFannedSlider frost = new NumericFannedSlider { Text = "Frost", Dock = DockStyle.Top };

		public LensControl()
		{
			// docked to the top in reverse order, so zoom comes first
			Controls.AddRange(new Control[] { frost, iris, focus, zoom });
			// The slider's event args are passed on unchanged.
			zoom.ValueChanged += (s, e) => ZoomChanged?.Invoke(this, e);
			focus.ValueChanged += (s, e) => FocusChanged?.Invoke(this, e);
			iris.ValueChanged += (s, e) => IrisChanged?.Invoke(this, e);
			frost.ValueChanged += (s, e) => FrostChanged?.Invoke(this, e);
		}

		public event EventHandler<NumericFannedEventArgs> ZoomChanged;
		public event EventHandler<NumericFannedEventArgs> FocusChanged;
		public event EventHandler<NumericFannedEventArgs> IrisChanged;
		public event EventHandler<NumericFannedEventArgs> FrostChanged;

		/// <summary>
		/// The sliders themselves, for callers that need more than these wrappers.
		/// </summary>
		public NumericFannedSlider ZoomSlider { get { return zoom; } }
		public NumericFannedSlider FocusSlider { get { return focus; } }
		public NumericFannedSlider IrisSlider { get { return iris; } }
		public NumericFannedSlider FrostSlider { get { return frost; } }

		/// <summary>
		/// Unlike GoboControl, configuring leaves the slider's Enabled state as it is.
		/// </summary>
		public void ConfigureZoom(NumericFannedValue value, double? lower, double? upper) { zoom.Configure(value, lower, upper); }
		public void ConfigureFocus(NumericFannedValue value, double? lower, double? upper) { focus.Configure(value, lower, upper); }
		public void ConfigureIris(NumericFannedValue value, double? lower, double? upper) { iris.Configure(value, lower, upper); }
		public void ConfigureFrost(NumericFannedValue value, double? lower, double? upper) { frost.Configure(value, lower, upper); }

		public void SetZoom(NumericFannedValue value) { zoom.SetValue(value); }
		public void SetFocus(NumericFannedValue value) { focus.SetValue(value); }
		public void SetIris(NumericFannedValue value) { iris.SetValue(value); }
		public void SetFrost(NumericFannedValue value) { frost.SetValue(value); }

		/// <summary>Enables the sliders of the lens functions the selection has.</summary>
		public void SetEnableStates(bool zoomEnabled, bool focusEnabled, bool irisEnabled, bool frostEnabled)
		{
			// Each flag acts on its own slider, and all four are set on every call.
			zoom.Enabled = zoomEnabled;
			focus.Enabled = focusEnabled;
			iris.Enabled = irisEnabled;
			frost.Enabled = frostEnabled;
		}
	}
}
