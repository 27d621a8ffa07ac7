/*
 * Edits scene-list group intelligent settings in a drop-down control, for properties whose
 * instance is an IPropertyToMethodWrapper. While the drop-down is open, each change is written
 * straight to the grid property through the in-place editor. When it closes, the control's final
 * value is returned.
 */
using System;
using LumosControls.Controls;
using LumosLIB.Kernel;
using static org.symefen.lumos.Kernel.SceneList.SceneListGroupParameter;
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.Windows.Forms;
using LumosLIB.Kernel.Log;
using System.Windows.Forms.Design;
using Lumos.GUI.Themes;
using Lumos.GUI.Controls.PropertyGrid.Tools;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    public class ScenelistGroupIntelligentSettingsEditor : AbstractUIEditor<ParameterBase>
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.DropDown;
        }

        [SuppressMessage("Microsoft.Reliability", "CA2000:DisposeObjectsBeforeLosingScope")]
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService edSvc = null;
            Initialize(context);
            // Any other instance, or a missing editor service, returns the value unchanged.
            var wrapper = context.Instance as IPropertyToMethodWrapper;
            if (wrapper != null)
            {
                if (provider != null)
                {
                    edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
                }

                if (edSvc != null)
                {
                    // If anything throws before the result is read, the exception is swallowed and
                    // the incoming value is returned.
                    try
                    {
                        var selectionControl = new ScenelistGroupIntelligentSettingsEditorControl(edSvc, value as ScenelistGroupIntelligentSettings);
                        ThemeManager.SetThemeInAllControlsTools(selectionControl, Theme);
                        selectionControl.ValuesChanged += SelectionControl_ValuesChanged;
                        edSvc.DropDownControl(selectionControl);
                        // Unsubscribing before DropEditor means the change handler never runs with
                        // the editor already cleared.
                        selectionControl.ValuesChanged -= SelectionControl_ValuesChanged;
                        DropEditor();
                        value = selectionControl.Value;
                        selectionControl.Dispose();
                    }
                    catch (Exception) //cannot resolve, handle silently
                    {
                    }
                }
            }
            
            return value;
        }

        private void SelectionControl_ValuesChanged(object sender, EventArgs e)
        {      
            // Writes on every change with no throttling and no null check, so it depends on
            // Initialize having set Editor.
            Editor.OwnerPropertyEnumerator.Property.Value.SetValue(((ScenelistGroupIntelligentSettingsEditorControl)sender).Value);
        }
    }
}
