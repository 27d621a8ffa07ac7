/*
 * Drop-down editor for a ScaleFannedValue, using a ScaleControl sized and bounded from the target
 * element. Without target bounds, the range is 0.1 to 10 in both components, with at least two
 * devices. Every ValuesChanged event writes the value's text into the grid editor and commits it
 * while the drop-down is open. The control's final operator and values are returned when it
 * closes.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using LumosControls.FanningControls;
using log4net;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.Kernel.Log;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.PropertyType;
using Lumos.GUI.Themes;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    internal class ScaleControlEditor : AbstractUIEditor<IPropertyGridElement>
    {

        public override UITypeEditorEditStyle GetEditStyle (ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue (ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService edSvc = null;

            Initialize (context);

            int deviceCount = 2;
            Scale upperBound = new Scale (10d, 10d);
            Scale lowerBound = new Scale (.1d, .1d);
            if (Target != null) {
                if (Target.DeviceCount != null)
                    deviceCount = (int)Target.DeviceCount;
                if (Target.UpperBound is Scale)
                    upperBound = ((Scale)Target.UpperBound);
                if (Target.LowerBound is Scale)
                    lowerBound = ((Scale)Target.LowerBound);
            }

            if (provider != null) {
                edSvc = provider.GetService (typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }
            if (edSvc != null) {
                //draw control
                var scaleControl = new ScaleControl (edSvc);
                ThemeManager.SetThemeInAllControlsTools (scaleControl, this.Theme);
                scaleControl.Max = upperBound;
                scaleControl.Min = lowerBound;
                // At least two devices are shown, even if the target reports fewer.
                scaleControl.DeviceCount = Math.Max (2, deviceCount);
                scaleControl.Height = scaleControl.Width = 120;
                if (value is ScaleFannedValue) {

                    // Operator and Values are assigned between SuspendUpdate and ResumeUpdate. Any
                    // other value type leaves the control in its initial state.
                    scaleControl.SuspendUpdate ();

                    scaleControl.Operator = ((ScaleFannedValue)value).Operator;
                    scaleControl.Values = ((ScaleFannedValue)value).FanningValues;

                    scaleControl.ResumeUpdate ();
                }
                    

                scaleControl.ValuesChanged += SelectionControl_ValuesChanged;

                // DropDownControl blocks until the drop-down closes, so the rebuild below reads
                // the final state.
                edSvc.DropDownControl (scaleControl);
                
                ScaleFannedValue retValue = ScaleFannedValue.FromOperatorAndValues (scaleControl.Operator, scaleControl.Values);

                // The handler is detached before Dispose, so the control keeps no reference to
                // this editor.
                scaleControl.ValuesChanged -= SelectionControl_ValuesChanged;
                scaleControl.Dispose ();
                DropEditor ();
                // The control's state replaces value whatever its incoming type was.
                value = retValue;
            }

            return value;
        }

        void SelectionControl_ValuesChanged (object sender, EventArgs args)
        {
            var selectionControl = sender as ScaleControl;
            if (this.Editor != null && selectionControl != null) {
                var value = ScaleFannedValue.FromOperatorAndValues (selectionControl.Operator, selectionControl.Values);
                // Setting the text and calling CommitChanges(true) pushes each intermediate value
                // into the grid while the drop-down is still open.
                this.Editor.Text = value.ToString ();
                this.Editor.CommitChanges (true);
            }
        }
    }
}
