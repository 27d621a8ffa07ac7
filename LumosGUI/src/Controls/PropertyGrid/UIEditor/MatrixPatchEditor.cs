/*
 * Opens a modal MatrixPatchForm for a device's MatrixPatching value and returns the form's
 * patching when the user confirms with OK. The device ID comes from the DevicePropertyParameter
 * wrapped by the grid's selected object. Exceptions while building or showing the form are logged
 * as warnings and swallowed.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using org.symefen.lumos.Kernel.Devices;
using Lumos.GUI.Windows.Various;
using LumosLIB.Kernel.Log;
using org.symefen.lumos.Kernel.DeviceProperties;
using Lumos.GUI.Controls.PropertyGrid.Tools;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    ///
    /// <summary>
    /// UIEditor to change the patch of a matrix.
    /// </summary>
    /// 
    internal class MatrixPatchEditor : UITypeEditor
    {
        private static readonly ILumosLog log = LumosLogger.getInstance (typeof(MatrixPatchEditor));

        public override UITypeEditorEditStyle GetEditStyle (ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue (ITypeDescriptorContext context, System.IServiceProvider provider, object value)
        {
            System.Windows.Forms.Design.IWindowsFormsEditorService edSvc = null;
            string devId = null;
            if (provider != null) {
                edSvc = provider.GetService (typeof(System.Windows.Forms.Design.IWindowsFormsEditorService)) as System.Windows.Forms.Design.IWindowsFormsEditorService;
                // devId stays null when the selected object is not a wrapper or does not wrap a
                // DevicePropertyParameter, and the form is then built with null.
                var parent = context.Instance as IPropertyToMethodWrapper;
                if (parent != null) {
                    var param = parent.WrappedObject as DevicePropertyParameter;
                    if (param != null) {
                        devId = param.DeviceID;
                    }
                }
            }
            if (edSvc != null) {
                try {
                    using (var dlg = new MatrixPatchForm (devId)) {

                        // The form receives the result of clone(), not the stored object. A value
                        // that is not a MatrixPatching leaves the form's Patching as the form
                        // itself sets it.
                        if (value is MatrixPatching)
                            dlg.Patching = ((MatrixPatching)value).clone ();
                        edSvc.ShowDialog (dlg);

                        if (dlg.DialogResult == System.Windows.Forms.DialogResult.OK) {
                            value = dlg.Patching;
                        }
                    }
                } catch (Exception e) {
                    // After logging, EditValue returns value as it stood when the exception was
                    // thrown.
                    log.Warn ("Exception when Patching: {0}", e, e.Message);
                }
            }
            return value;
        }
    }
}
