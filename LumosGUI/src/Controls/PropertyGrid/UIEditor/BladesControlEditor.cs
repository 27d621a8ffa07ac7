/*
 * Shows a drop-down BladesControl in the property grid for editing a Blades value. EditValue calls
 * Initialize, then takes the device count and any Blades bounds from Target, builds and themes the
 * control, and blocks in DropDownControl until the drop-down closes. While the drop-down is open,
 * SelectionControl_ValuesChanged pushes each change straight into the grid row's text and property
 * value. After it closes, the control's Value is wrapped with BladesFannedValue.FromBlades and
 * returned to the grid.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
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
    public class BladesControlEditor : AbstractUIEditor<IPropertyGridElement>
    {
        #region EditorHandling

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Look for an editor service.
            IWindowsFormsEditorService service = null;

            // Runs before any use of Target here or of Editor in the change handler.
            Initialize(context);
            int deviceCount = 2;
            // Fallback bounds, kept when Target is null or its bounds are not Blades objects.
            Blades max = Blades.CreateMinMaxValue(1, 45);
            Blades min = Blades.CreateMinMaxValue(0, -45);

            if (Target != null)
            {
                int? deviceCountTarget = Target.DeviceCount;
                object upperBound = Target.UpperBound;
                object lowerBound = Target.LowerBound;
                if (deviceCountTarget.HasValue)
                    deviceCount = deviceCountTarget.Value;
                // The is checks ignore a bound of any other type, or a null bound, so the fallback
                // stays in place.
                if (upperBound is Blades)
                    max = (Blades)upperBound;
                if (lowerBound is Blades)
                    min = (Blades)lowerBound;
            }

            if (provider != null)
            {
                service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }

            if (service != null)
            {
                BladesControl control = new BladesControl(service);
                ThemeManager.SetThemeInAllControlsTools(control, Theme);
                control.Max = max;
                control.Min = min;
                control.MaxIndex = control.MinIndex = 0;
                // The control is sized as a 200 by 200 square.
                control.Height = control.Width = 200;

                Blades val = value as Blades;
                // A fanned value carries several Blades, and only the first entry seeds the
                // control: with values A and B the drop-down opens showing A.
                if (val == null && value is BladesFannedValue)
                {
                    val = ((BladesFannedValue)value).Values[0];
                }
                if (val != null)
                {
                    // The initial value is set between SuspendUpdate and ResumeUpdate.
                    // ValuesChanged is hooked only afterwards, so loading this value cannot run
                    // the handler and write back to the grid.
                    control.SuspendUpdate();
                    control.Value = val;
                    control.ResumeUpdate();
                }

                control.ValuesChanged += SelectionControl_ValuesChanged;

                // Blocks until the drop-down closes; each edit made meanwhile runs
                // SelectionControl_ValuesChanged.
                service.DropDownControl((Control)control);
                // A control left without a value makes the editor return null instead of a fanned
                // value.
                if (control.Value == null)
                {
                    return null;
                }
                else
                {
                    // The result is read from the control before Dispose. The handler is detached
                    // so the disposed control no longer reaches this editor.
                    BladesFannedValue result = BladesFannedValue.FromBlades(control.Value);

                    control.ValuesChanged -= SelectionControl_ValuesChanged;
                    control.Dispose();
                    DropEditor();
                    value = result;
                }
            }
            return value;
        }

        /// <summary>
        /// Live update while the drop-down is open. It converts the control's current Blades to a
        /// BladesFannedValue, shows its string in the editor text box and sets it on the owning
        /// property. The null-conditional chain skips the set when any link is missing.
        /// </summary>
        private void SelectionControl_ValuesChanged(object sender, EventArgs args)
        {
            BladesControl numericControl = sender as BladesControl;
            if (Editor != null && numericControl != null)
            {
                BladesFannedValue result = BladesFannedValue.FromBlades(numericControl.Value);
                Editor.Text = result.ToString();
                Editor.OwnerPropertyEnumerator?.Property?.Value?.SetValue(result);
            }
        }

        #endregion
    }
}
