/*
 * Shows a DeviceColor in the grid as a filled swatch and edits it in a modal colour-pick dialog.
 * PaintValue fills the whole value box with the colour. EditValue opens the ColorPickDialog2
 * instance through the grid's editor service, preset with the current colour when the value is a
 * DeviceColor.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using System.Drawing;
using Lumos.GUI.Controls.ColorPickDialog2;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{    
    /// <summary>
    /// Editor, for the DeviceColor
    /// </summary>
    public class DeviceColorEditor:UITypeEditor
    {
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override void PaintValue(PaintValueEventArgs e)
        {
            var deviceColor = e.Value as org.symefen.lumos.Kernel.Devices.DeviceColor;
            // Any other type, null included, leaves the box unpainted.
            if (deviceColor == null)
                return;

            using (System.Drawing.Brush brush = new SolidBrush(deviceColor.Color))
            {
                e.Graphics.FillRectangle(brush, e.Bounds);
            }
            
        }

        public override System.Drawing.Design.UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            IWindowsFormsEditorService edSvc = null;
            if (provider != null)
            {
                edSvc = provider.GetService(typeof(IWindowsFormsEditorService)) as IWindowsFormsEditorService;
            }

            if (edSvc != null)
            {
                ColorPickDialog2.ColorPickDialog2 colorPickDialog = ColorPickDialog2.ColorPickDialog2.Instance;
                // For a value that is not a DeviceColor, the dialog's selection is not set here.
                if (value is org.symefen.lumos.Kernel.Devices.DeviceColor)
                    colorPickDialog.SetSelectedDeviceColor(value as org.symefen.lumos.Kernel.Devices.DeviceColor);
                DialogResult retval = edSvc.ShowDialog(colorPickDialog);
                // Only OK replaces the value; cancelling, or having no editor service, returns the
                // value unchanged.
                if (retval == DialogResult.OK)
                {
                    value = colorPickDialog.DeviceColor;
                }
            }
            return value;
        }

    }
}
