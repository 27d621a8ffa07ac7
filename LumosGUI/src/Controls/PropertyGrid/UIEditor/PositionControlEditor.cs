/*
 * Lets a property grid draw and edit a PositionFannedValue, a position fanned across several
 * devices, using a PositionControl in a drop-down. PaintValue and EditValue both read device count
 * and bounds from the target element, defaulting to two devices and -50 to 50 in both components.
 * While the drop-down is open, every ValuesChanged event writes the value's text into the grid
 * editor and commits it. After it closes, the final operator and values are rebuilt and returned.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms.Design;
using LumosControls.FanningControls;
using LumosLIB.GUI.Windows.PropertyGrid;
using LumosLIB.Kernel.Scene.Fanning;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.PropertyType;
using Lumos.GUI.Themes;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    public class PositionControlEditor : AbstractUIEditor<IPropertyGridElement>
    {

        public override UITypeEditorEditStyle GetEditStyle (ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        /// <summary>
        /// Returning true makes the grid call PaintValue to draw a small preview of the value in
        /// the property cell.
        /// </summary>
        public override bool GetPaintValueSupported (ITypeDescriptorContext context)
        {
            return true;
        }

        public override void PaintValue (PaintValueEventArgs e)
        {
            Initialize (e.Context);
            // Values of any other type draw nothing in the cell.
            if (e.Value is PositionFannedValue) {
                var posFannedValue = e.Value as PositionFannedValue;
                // These defaults match those in EditValue; changing only one set would make the
                // cell preview and the drop-down use different ranges.
                int deviceCount = 2;
                Position upperBound = new Position (50d, 50d);
                Position lowerBound = new Position (-50d, -50d);
                if (Target != null) {
                    if (Target.DeviceCount != null)
                        deviceCount = (int)Target.DeviceCount;
                    if (Target.UpperBound is Position)
                        upperBound = ((Position)Target.UpperBound);
                    if (Target.LowerBound is Position)
                        lowerBound = ((Position)Target.LowerBound);
                }
                // Draws the fanned positions into the cell bounds, using the bounds, device count
                // and theme colors gathered above.
                PositionTools.DrawPositionFannedValue (posFannedValue, e.Graphics, e.Bounds, upperBound, lowerBound, deviceCount, Theme.PositionControlForeColor, Theme.PositionControlMainDotColor, Theme.PositionControlFaneColor, 1f, 3f);

            }
        }

        public override object EditValue (ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService edSvc = null;

            Initialize (context);

            int deviceCount = 2;
            Position upperBound = new Position (50d, 50d);
            Position lowerBound = new Position (-50d, -50d);
            if (Target != null) {
                if (Target.DeviceCount != null)
                    deviceCount = (int)Target.DeviceCount;
                if (Target.UpperBound is Position)
                    upperBound = ((Position)Target.UpperBound);
                if (Target.LowerBound is Position)
                    lowerBound = ((Position)Target.LowerBound);
            }

            if (provider != null) {
                edSvc = provider.GetService (typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }
            if (edSvc != null) {
                //draw control
                var posControl = new PositionControl (edSvc);
                posControl.MainDotColor = Theme.PositionControlMainDotColor;
                posControl.NewForeColor = Theme.PositionControlForeColor;
                posControl.DisabledForeColor = Theme.PositionControlDisabledFaneColor;
                posControl.FaneColor = Theme.PositionControlFaneColor;
                posControl.DisabledFaneColor = Theme.PositionControlDisabledFaneColor;
                posControl.Max = upperBound;
                posControl.Min = lowerBound;
                // At least two devices are shown, even if the target reports fewer.
                posControl.DeviceCount = Math.Max (2, deviceCount);
                posControl.Height = posControl.Width = 120;
                if (value is PositionFannedValue) {

                    // Operator and Values are assigned between SuspendUpdate and ResumeUpdate. A
                    // value of any other type leaves the control in its initial state.
                    posControl.SuspendUpdate ();

                    posControl.Operator = ((PositionFannedValue)value).Operator;
                    posControl.Values = ((PositionFannedValue)value).FanningValues;

                    posControl.ResumeUpdate ();
                }
                    

                posControl.ValuesChanged += SelectionControl_ValuesChanged;

                // DropDownControl blocks until the drop-down closes, so the lines after it read
                // the control's final state.
                edSvc.DropDownControl (posControl);
                
                PositionFannedValue retValue = PositionFannedValue.FromOperatorAndValues (posControl.Operator, posControl.Values);

                // The handler is detached before Dispose, so the control keeps no reference to
                // this editor.
                posControl.ValuesChanged -= SelectionControl_ValuesChanged;
                posControl.Dispose ();
                DropEditor ();
                // The control's state is always returned, even if nothing was changed or the
                // incoming value was not a PositionFannedValue.
                value = retValue;
            }

            return value;
        }

        void SelectionControl_ValuesChanged (object sender, EventArgs args)
        {
            var selectionControl = sender as PositionControl;
            if (this.Editor != null && selectionControl != null) {
                var value = PositionFannedValue.FromOperatorAndValues (selectionControl.Operator, selectionControl.Values);
                // Each intermediate value reaches the property through the editor's text and
                // CommitChanges(true), not through a direct property write.
                this.Editor.Text = value.ToString ();
                this.Editor.CommitChanges (true);
            }
        }
    }
}
