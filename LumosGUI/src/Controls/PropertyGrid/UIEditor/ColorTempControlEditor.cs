/*
 * Edits colour-temperature values in the property grid through a drop-down
 * ColorTempNumericControl, and draws fanned values in the grid cell with ColorTools. EditValue
 * gathers the device count, bounds, emptiness and zero option from Target, configures the control,
 * seeds it from an existing ColorTempNumericFannedValue and then waits in DropDownControl. Changes
 * made while the drop-down is open go through NumericControl_ValuesChanged, which updates the
 * editor text and commits it. When the drop-down closes, the final operator and values become a
 * new ColorTempNumericFannedValue that replaces the incoming value.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Lumos.GUI.Controls.PropertyGrid.Tools;
using Lumos.GUI.Themes;
using org.symefen.lumos.Kernel.DeviceProperties;
using org.symefen.lumos.Kernel.PropertyType;
using LumosControls.FanningControls;
using LumosControls;
using LumosLIB.Kernel.Scene.Fanning;
using VisualHint.SmartPropertyGrid;
using LumosLIB.Tools;
using Lumos.GUI.Facade.DeviceProperties;
using org.symefen.lumos.Kernel.Devices;
using Lumos.GUI.Windows.Various;
using Lumos.GUI.UICustomization;
using LumosLIB.GUI.Windows.PropertyGrid;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    /// <summary>
    /// The UI Editor for in the <see cref="SmartPropertyGrid"/> Different
    /// as normal <see cref="UITypeEditor"/> this implementation returns the editInterface and value as one and
    /// the drop down is made with none Generic controls
    /// </summary>
    public class ColorTempControlEditor : AbstractUIEditor<IPropertyGridElement>
    {
        public ColorTempControlEditor() : base()
        {
        }

        #region Painting

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override void PaintValue(PaintValueEventArgs e)
        {
            // The base painting runs first. Only ColorTempNumericFannedValue values get the extra
            // drawing into e.Bounds; other types are left as the base drew them.
            base.PaintValue(e);
            if (e.Value is ColorTempNumericFannedValue)
            {
                ColorTempNumericFannedValue tempValue = e.Value as ColorTempNumericFannedValue;
                LumosLIB.Tools.ColorTools.DrawColorTempFannedValue(tempValue, e.Graphics, e.Bounds);
            }
        }

        #endregion

        #region EditorHandling

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Look for an editor service.
            IWindowsFormsEditorService service = null;

            Initialize(context);
            // Defaults apply when Target is null or leaves a setting unset: two devices, no empty
            // value, the full Kelvin.Min to Kelvin.Max range and no zero option.
            int deviceCount = 2;
            bool canBeEmpty = false;
            Kelvin min = Kelvin.Min;
            Kelvin max = Kelvin.Max;
            bool allowZero = false;

            if (Target != null)
            {
                int? deviceCountTarget = Target.DeviceCount;
                object upperBound = Target.UpperBound;
                object lowerBound = Target.LowerBound;
                bool? canBeEmptyTarget = Target.CanBeEmpty;
                if (deviceCountTarget.HasValue)
                    deviceCount = deviceCountTarget.Value;
                if (canBeEmptyTarget.HasValue)
                    canBeEmpty = canBeEmptyTarget.Value;
                if (upperBound is Kelvin)
                    max = (Kelvin)upperBound;
                if (lowerBound is Kelvin)
                    min = (Kelvin)lowerBound;
                bool? allowZeroTarget = Target.AllowZero;
                // Zero is offered as a separate choice only below a positive lower bound. With
                // AllowZero true and min 2000 K, allowZero becomes true; with min 0 it stays false
                // because zero is already in range.
                if (allowZeroTarget == true && min > (Kelvin)0)
                    allowZero = true;
            }

            if (provider != null)
            {
                service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }

            if (service != null)
            {
                ColorTempNumericControl numericControl = new ColorTempNumericControl(service);
                ThemeManager.SetThemeInAllControlsTools(numericControl, Theme);
                numericControl.CanBeEmpty = canBeEmpty;
                // The control takes its bounds as doubles, so the Kelvin values are cast here.
                numericControl.Min = (double)min;
                numericControl.Max = (double)max;
                // RealMin is given the true lower bound only when zero is allowed; the change
                // handler compares results against it.
                if (allowZero)
                    numericControl.RealMin = min;
                // At least two devices are passed on, so a Target reporting 1 or 0 still gives a
                // count of 2.
                numericControl.DeviceCount = Math.Max(2, deviceCount);
                numericControl.Height = 36;
                // Operator and fanning values are copied only from an existing fanned value; any
                // other value type leaves the control at its own defaults.
                if (value is ColorTempNumericFannedValue)
                {
                    numericControl.Operator = ((ColorTempNumericFannedValue)value).Operator;
                    numericControl.Values = ((ColorTempNumericFannedValue)value).FanningValues;
                }
                numericControl.ValuesChanged += NumericControl_ValuesChanged;

                service.DropDownControl((Control)numericControl);

                // The result is built from the control's final state even if nothing was changed,
                // and it replaces the incoming value.
                ColorTempNumericFannedValue result = ColorTempNumericFannedValue.FromOperatorAndValues(numericControl.Operator, numericControl.Values);
                numericControl.ValuesChanged -= NumericControl_ValuesChanged;
                numericControl.Dispose();
                DropEditor();
                value = result;
            }
            return value;
        }

        /// <summary>
        /// Commits each change while the drop-down is open. It returns early when zero is allowed
        /// and either bound is non-zero but below RealMin: with RealMin 2000 K, a LB of 1500 K is
        /// ignored, while LB and HB both at 0 pass and are committed.
        /// </summary>
        private void NumericControl_ValuesChanged(object sender, EventArgs args)
        {
            ColorTempNumericControl numericControl = sender as ColorTempNumericControl;
            if (Editor != null && numericControl != null)
            {
                ColorTempNumericFannedValue result = ColorTempNumericFannedValue.FromOperatorAndValues(numericControl.Operator, numericControl.Values);
                if ((result.LB != (Kelvin)0 || result.HB != (Kelvin)0) && numericControl.AllowZero && (result.LB < numericControl.RealMin || result.HB < numericControl.RealMin))
                    return;
                Editor.Text = result.ToString();
                Editor.CommitChanges(true);
            }
        }

        #endregion
    }
}
