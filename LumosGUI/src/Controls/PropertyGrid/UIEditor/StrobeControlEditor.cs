/*
 * Edits strobe values in the property grid with a drop-down StrobeControl. EditValue reads the
 * device count, bounds and zero option from Target, configures and themes the control, seeds it
 * from an existing StrobeFannedValue and blocks in DropDownControl until the drop-down closes.
 * While it is open, StrobeControl_ValuesChanged writes each accepted change directly into the grid
 * property's value. On close, the control's operator and values are turned into a new
 * StrobeFannedValue, which replaces the incoming value.
 */
using Lumos.GUI.Facade.DeviceProperties;
using LumosLIB.GUI.Windows.PropertyGrid;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.PropertyType;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Lumos.GUI.Themes;
using LumosControls.FanningControls;
using LumosControls;
using LumosLIB.Kernel.Scene.Fanning;
using VisualHint.SmartPropertyGrid;
using LumosLIB.Tools;
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Windows.Various;
using Lumos.GUI.UICustomization;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    /// <summary>
    /// The UI Editor for in the <see cref="SmartPropertyGrid"/> Different
    /// as normal <see cref="UITypeEditor"/> this implementation returns the editInterface and value as one and
    /// the drop down is made with none Generic controls
    /// </summary>
    public class StrobeControlEditor : AbstractUIEditor<IPropertyGridElement>
    {
        public StrobeControlEditor() : base()
        {
        }

        #region EditorHandling

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Look for an editor service.
            IWindowsFormsEditorService service = null;

            Initialize(context);
            int deviceCount = 2;
            // The fallback range is 0 to 15 with two devices, used when Target is null or leaves a
            // setting unset. The as casts ignore bounds that are not Strobe objects.
            Strobe min = (Strobe)0;
            Strobe max = (Strobe)15;
            bool allowZero = false;

            if (Target != null)
            {
                int? deviceCountTarget = Target.DeviceCount;
                Strobe upperBound = Target.UpperBound as Strobe;
                Strobe lowerBound = Target.LowerBound as Strobe;
                if (deviceCountTarget.HasValue)
                    deviceCount = deviceCountTarget.Value;
                if (upperBound != null)
                    max = upperBound;
                if (lowerBound != null)
                    min = lowerBound;
                bool? allowZeroTarget = Target.AllowZero;
                // Zero is a separate option only when the lower bound has a positive Speed. With
                // AllowZero true and a min Speed of 4, zero is allowed; with a min Speed of 0 the
                // option stays off because zero is already reachable.
                if (allowZeroTarget == true && min.Speed > 0)
                    allowZero = true;
            }

            if (provider != null)
            {
                service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }

            if (service != null)
            {
                StrobeControl strobeControl = new StrobeControl(service);
                ThemeManager.SetThemeInAllControlsTools(strobeControl, Theme);
                // With zero allowed, the control's range starts at 0 so zero can be picked, and
                // RealMin carries the true lower bound that the change handler checks against. For
                // example, a min of 4 gives Min 0 and RealMin 4.
                strobeControl.Min = allowZero ? (Strobe)0 : min;
                strobeControl.Max = max;
                strobeControl.AllowZero = allowZero;
                if (allowZero) strobeControl.RealMin = min;
                // At least two devices are passed on, so a Target reporting 1 still gives 2.
                strobeControl.DeviceCount = Math.Max(2, deviceCount);
                strobeControl.Height = 30;
                // Only a StrobeFannedValue seeds the operator and values; any other input leaves
                // the control's defaults.
                if (value is StrobeFannedValue)
                {
                    strobeControl.Operator = ((StrobeFannedValue)value).Operator;
                    strobeControl.Values = ((StrobeFannedValue)value).FanningValues;
                }
                // Hooked after seeding, so the initial values cannot run the handler; it is
                // unhooked again before the control is disposed.
                strobeControl.ValuesChanged += StrobeControl_ValuesChanged;

                service.DropDownControl((Control)strobeControl);
                // Built from the control's final state and returned even when nothing was edited.
                StrobeFannedValue result = StrobeFannedValue.FromOperatorAndValues(strobeControl.Operator, strobeControl.Values);
                strobeControl.ValuesChanged -= StrobeControl_ValuesChanged;
                strobeControl.Dispose();
                DropEditor();
                value = result;
            }
            return value;
        }

        /// <summary>
        /// Writes each change into the grid property while the drop-down is open. With zero
        /// allowed, a result is skipped when either Speed is non-zero and one bound lies below
        /// RealMin. For example, RealMin 4 with LB 2 and HB 8 returns early, while both Speeds at 0
        /// are written.
        /// </summary>
        private void StrobeControl_ValuesChanged(object sender, EventArgs args)
        {
            StrobeControl numericControl = sender as StrobeControl;
            if (Editor != null && numericControl != null)
            {
                StrobeFannedValue result = StrobeFannedValue.FromOperatorAndValues(numericControl.Operator, numericControl.Values);
                if ((result.LB.Speed != 0 || result.HB.Speed != 0) && numericControl.AllowZero && (result.LB < numericControl.RealMin || result.HB < numericControl.RealMin))
                    return;
                Editor.OwnerPropertyEnumerator.Property.Value.SetValue(result);
            }
        }

        #endregion
    }
}
