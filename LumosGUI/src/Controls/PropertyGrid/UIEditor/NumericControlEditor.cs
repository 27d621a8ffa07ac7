/*
 * Shows a drop-down NumericControl to edit a fanned numeric level across several devices, taking
 * range, zero handling and device count from the target grid element. While the drop-down is open,
 * each ValuesChanged event writes the current value straight into the owning property. When it
 * closes, the final operator and values are rebuilt and returned. A LumosDoubleFannedValue is
 * converted to NumericFannedValue for editing and back again on both paths, tracked by a flag
 * shared between EditValue and the event handler.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using LumosControls.FanningControls;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools;
using Lumos.GUI.Themes;
using Lumos.GUI.UICustomization;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    public class NumericControlEditor : AbstractUIEditor<IPropertyGridElement>
    {
        #region Constructor

        public NumericControlEditor ()
        {
        }

        #endregion

        #region Fields

        /// <summary>
        /// Set on each edit when the edited value is a LumosDoubleFannedValue, so the result
        /// is returned as that type.
        /// </summary>
        bool _isLumosDoubleFannedValue = false;

        #endregion

        #region Methods

        public override UITypeEditorEditStyle GetEditStyle (ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue (ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService edSvc = null;

            Initialize (context);

            // These defaults apply when there is no target or a bound is not numeric: two devices
            // and a 0 to 100 range.
            int deviceCount = 2;
            double lowerBound = 0;
            double upperBound = 100;
            bool allowZero = false;

            if (Target != null) {
                if (Target.DeviceCount != null)
                    deviceCount = (int)Target.DeviceCount;
                // A numeric bound that fails to convert is reset to its default, because the
                // failed TryConvertToDouble has already overwritten the out variable.
                if (Target.UpperBound.IsNumeric ())
                    if (!LumosTools.TryConvertToDouble (Target.UpperBound, out upperBound))
                        upperBound = 100;
                if (Target.LowerBound.IsNumeric ())
                    if (!LumosTools.TryConvertToDouble (Target.LowerBound, out lowerBound))
                        lowerBound = 0;
                // Zero gets special handling only when the range excludes it. With AllowZero and a
                // lower bound of 10, the control spans 0 to 100 with RealMin 10; a lower bound of
                // 0 needs no special case.
                if ((Target.AllowZero ?? false) && lowerBound > 0)
                    allowZero = true;
            }

            if (provider != null) {
                edSvc = provider.GetService (typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }
            if (edSvc != null) {
                //draw control
                var lsc = new NumericControl (edSvc);
                ThemeManager.SetThemeInAllControlsTools (lsc, Theme);
                lsc.Min = allowZero ? 0 : lowerBound;
                lsc.Max = upperBound;
                lsc.AllowZero = allowZero;
                if (allowZero)
                    lsc.RealMin = lowerBound;
                // At least two devices are shown, even if the target reports fewer.
                lsc.DeviceCount = Math.Max (2, deviceCount);
                lsc.Height = 30;
                var doubleValue = value as NumericFannedValue;
                // The flag is reset on every call so the type seen by a previous edit does not
                // carry over.
                _isLumosDoubleFannedValue = false;
                if (doubleValue == null && value is LumosDoubleFannedValue) {
                    doubleValue = NumericFannedValue.FromLumosDoubleFannedValue (value as LumosDoubleFannedValue);
                    _isLumosDoubleFannedValue = true;
                }
                if (doubleValue != null) {
                    lsc.Operator = doubleValue.Operator;
                    lsc.Values = doubleValue.FanningValues;
                }

                lsc.ValuesChanged += NumericControl_ValuesChanged;

                edSvc.DropDownControl (lsc);

                NumericFannedValue retValue = NumericFannedValue.FromOperatorAndValues (lsc.Operator, lsc.Values, EUiValueType.Levels);

                // The handler is detached before disposing, so the control keeps no reference to
                // this editor.
                lsc.ValuesChanged -= NumericControl_ValuesChanged;
                lsc.Dispose ();

                DropEditor ();

                if (_isLumosDoubleFannedValue)
                    value = LumosDoubleFannedValue.FromNumericFannedValue (retValue);
                else
                    value = retValue;
            }

            return value;
        }

        void NumericControl_ValuesChanged (object sender, EventArgs args)
        {
            var selectionControl = sender as NumericControl;
            if (Editor == null || selectionControl == null) {
                return;
            }
            var value = NumericFannedValue.FromOperatorAndValues (selectionControl.Operator, selectionControl.Values, EUiValueType.Levels);
            // Live writes are skipped for values in the gap below RealMin. With RealMin 10, the
            // pairs 0 to 5 and 0 to 20 are not written, since either end below RealMin blocks
            // them. Only the pair 0 to 0 passes this check.
            if (value.LB != 0 || value.HB != 0)
                if (selectionControl.AllowZero && (value.LB < selectionControl.RealMin || value.HB < selectionControl.RealMin))
                    return;
            object newValue;
            if (_isLumosDoubleFannedValue)
                newValue = LumosDoubleFannedValue.FromNumericFannedValue (value);
            else
                newValue = value;
            Editor.OwnerPropertyEnumerator.Property.Value.SetValue (newValue);
        }

        #endregion
    }
}
