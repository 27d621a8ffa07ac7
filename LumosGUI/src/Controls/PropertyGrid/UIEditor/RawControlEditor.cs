/*
 * Edits raw device values in the property grid with a drop-down RawControl. EditValue reads the
 * device count, bounds and zero option from Target, configures and themes the control, seeds it
 * from an existing RawFannedValue and blocks in DropDownControl until the drop-down closes. While
 * it is open, RawControl_ValuesChanged writes each accepted change straight into the grid
 * property's value. On close, the control's operator and values become a new RawFannedValue, which
 * is returned to the grid.
 */
using Lumos.GUI.Facade.Devices;
using Lumos.GUI.Facade.DeviceProperties;
using Lumos.GUI.Themes;
using Lumos.GUI.UICustomization;
using LumosControls;
using LumosControls.FanningControls;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.Kernel.Scene.Fanning;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.PropertyType;
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using VisualHint.SmartPropertyGrid;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    /// <summary>
    /// The UI Editor for in the <see cref="SmartPropertyGrid"/> Different
    /// as normal <see cref="UITypeEditor"/> this implementation returns the editInterface and value as one and
    /// the drop down is made with none Generic controls
    /// </summary>
    public class RawControlEditor : AbstractUIEditor<IPropertyGridElement>
    {
        public RawControlEditor() : base()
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
            // setting unset. The as casts ignore bounds of any type other than Raw.
            Raw min = (Raw)0;
            Raw max = (Raw)15;
            bool allowZero = false;

            if (Target != null)
            {
                int? deviceCountTarget = Target.DeviceCount;
                Raw upperBound = Target.UpperBound as Raw;
                Raw lowerBound = Target.LowerBound as Raw;
                if (deviceCountTarget.HasValue)
                    deviceCount = deviceCountTarget.Value;
                if (upperBound != null)
                    max = upperBound;
                if (lowerBound != null)
                    min = lowerBound;
                bool? allowZeroTarget = Target.AllowZero;
                // Zero becomes a separate choice only above a positive lower bound. With AllowZero
                // true and min 5, zero is allowed; with min 0 it is already in range and nothing
                // changes.
                if (allowZeroTarget == true && min.Value > 0)
                    allowZero = true;
            }

            if (provider != null)
            {
                service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }

            if (service != null)
            {
                RawControl rawControl = new RawControl(service);
                ThemeManager.SetThemeInAllControlsTools(rawControl, Theme);
                // With zero allowed, the control's range starts at 0 so zero can be picked, while
                // RealMin keeps the true lower bound for the change handler. For example, min 5
                // gives Min 0 and RealMin 5.
                rawControl.Min = allowZero ? (Raw)0 : min;
                rawControl.Max = max;
                rawControl.AllowZero = allowZero;
                if (allowZero) rawControl.RealMin = min;
                // Never fewer than two devices, so a count of 1 is raised to 2.
                rawControl.DeviceCount = Math.Max(2, deviceCount);
                rawControl.Height = 30;
                // Only a RawFannedValue seeds the operator and values; other inputs leave the
                // control's defaults.
                if (value is RawFannedValue)
                {
                    rawControl.Operator = ((RawFannedValue)value).Operator;
                    rawControl.Values = ((RawFannedValue)value).FanningValues;
                }
                // Hooked after seeding, so loading the initial values cannot run the handler; it
                // is unhooked again before Dispose.
                rawControl.ValuesChanged += RawControl_ValuesChanged;

                service.DropDownControl((Control)rawControl);
                // Built from the control's final state and returned even if nothing changed.
                RawFannedValue result = RawFannedValue.FromOperatorAndValues(rawControl.Operator, rawControl.Values);
                rawControl.ValuesChanged -= RawControl_ValuesChanged;
                rawControl.Dispose();
                DropEditor();
                value = result;
            }
            return value;
        }

        /// <summary>
        /// Pushes each change into the grid property while the drop-down is open. With zero
        /// allowed, a result having a non-zero bound below RealMin is dropped. For example, RealMin
        /// 5 with LB 3 and HB 10 returns early, while LB 0 and HB 0 is written.
        /// </summary>
        private void RawControl_ValuesChanged(object sender, EventArgs args)
        {
            RawControl numericControl = sender as RawControl;
            if (Editor != null && numericControl != null)
            {
                RawFannedValue result = RawFannedValue.FromOperatorAndValues(numericControl.Operator, numericControl.Values);
                if ((result.LB.Value != 0 || result.HB.Value != 0) && numericControl.AllowZero && (result.LB < numericControl.RealMin || result.HB < numericControl.RealMin))
                    return;
                Editor.OwnerPropertyEnumerator.Property.Value.SetValue(result);
            }
        }

        #endregion
    }
}
