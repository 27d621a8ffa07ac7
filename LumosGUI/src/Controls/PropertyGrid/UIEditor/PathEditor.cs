/*
 * Lets the user choose a folder for a path property through the standard folder browser, opened
 * from the grid's drop-down button. The starting folder comes from the current string or
 * PathValue, or else from the first enum value of the target's parameter. On OK the chosen folder
 * is returned as a plain string; otherwise the incoming value is returned.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms.Design;
using DMXLIB.ValueTypes;
using LumosLIB.Kernel;
using LumosLIB.Tools;
using Lumos.GUI.Controls.PropertyGrid.Tools;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    public class PathEditor : AbstractUIEditor<PropertyToMethodWrapper<GenericParameter>>
    {

        public override UITypeEditorEditStyle GetEditStyle (ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        public override object EditValue (ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService edSvc = null;

            Initialize (context);

            if (provider != null) {
                edSvc = provider.GetService (typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }

            string initialValue = value as string;
            // A string value wins. A PathValue is used through its explicit string cast only when
            // the value is not already a non-empty string.
            if (String.IsNullOrEmpty (initialValue) && value is PathValue)
                initialValue = (string)(PathValue)value;
            // Example: with an empty value and EnumValues holding a path string, the dialog starts
            // at that path. A non-string first entry gives null and no start folder.
            if (Target != null && String.IsNullOrEmpty (initialValue)) {
                var param = Target.Property;
                if (param != null && param.EnumValues.NotEmpty ())
                    initialValue = param.EnumValues.FirstOrDefault () as string;
            }
            // The editor service acts only as a gate: without it no dialog is shown and value
            // comes back unchanged.
            if (edSvc != null) {
                    
                // Shown with its own ShowDialog rather than the editor service, and disposed
                // afterwards.
                using (System.Windows.Forms.FolderBrowserDialog folderDialog = new System.Windows.Forms.FolderBrowserDialog ()) {
                    folderDialog.Description = LumosLIB.Tools.I18n.T._ ("Select Path");
                    folderDialog.ShowNewFolderButton = true;
                    if (!String.IsNullOrEmpty (initialValue))
                        folderDialog.SelectedPath = initialValue;
                    if (folderDialog.ShowDialog () == System.Windows.Forms.DialogResult.OK) {
                        // The result is a string even when the incoming value was a PathValue.
                        value = folderDialog.SelectedPath;

                    }
                }
            }

            return value;
        }

    }
}
