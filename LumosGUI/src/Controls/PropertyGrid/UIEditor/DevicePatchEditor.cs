/*
 * Opens a modal device-selection dialog to edit a DevicePatching, which holds patched device IDs.
 * The current patches are preselected, and the device owning the edited parameter is passed to the
 * form as the ID to ignore. On OK, the selection replaces the patching with a fresh object holding
 * the chosen IDs. Any other dialog result returns the incoming value.
 */
using System;
using System.Linq;
using org.symefen.lumos.Kernel.Devices;
using Lumos.GUI.Controls.PropertyGrid.Tools;
using LumosLIB.Tools;
using System.Windows.Forms.Design;
using System.Drawing.Design;
using System.ComponentModel;
using org.symefen.lumos.Kernel.DeviceProperties;
using System.Windows.Forms;
using Lumos.GUI.Windows.Various;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    class DevicePatchEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            // Look for an editor service.
            IWindowsFormsEditorService service = null;
            string deviceIdToIgnore = null;
            if (provider != null)
            {
                service = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
                // When the grid row wraps a DevicePropertyParameter, its DeviceID becomes the
                // device to ignore; otherwise it stays null.
                IPropertyToMethodWrapper wrapper = context.Instance as IPropertyToMethodWrapper;
                if (wrapper != null)
                {
                    DevicePropertyParameter parameterToIgnore = wrapper.WrappedObject as DevicePropertyParameter;
                    if (parameterToIgnore != null)
                        deviceIdToIgnore = parameterToIgnore.DeviceID;
                }
            }
            if (service != null)
            {
                // A null value, or a value of another type, starts from an empty patching, so the
                // form opens with nothing selected.
                DevicePatching result = value as DevicePatching ?? new DevicePatching(new string[0]);
                DeviceSelectForm form = new DeviceSelectForm(deviceIdToIgnore.ToEnumerable());
                // Filter types NONE and DEVICE are included and VIRTUAL is excluded, and the mode
                // selector is hidden.
                form.IncludeFilterTypes = new[] { EPropertyType.NONE, EPropertyType.DEVICE };
                form.ExcludeFilterTypes = new[] { EPropertyType.VIRTUAL };
                form.ModeVisible = false;
                form.SelectDevices(result.AllPatches);
                service.ShowDialog(form);
                if (form.DialogResult == DialogResult.OK)
                {
                    // A new patching is built instead of editing the old one, so devices
                    // deselected in the form are dropped.
                    result = new DevicePatching(new string[0]);
                    result.AddPatches(form.SelectedDevices.Select(x => x.ID));
                    value = result;
                }
                form.Dispose();
            }
            return value;
        }
    }
}
