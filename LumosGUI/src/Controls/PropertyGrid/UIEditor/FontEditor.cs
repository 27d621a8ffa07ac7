/*
 * Edits a font property through the standard FontDialog and paints a letter sample in the grid
 * cell. The value can be a Font or a SerializableFont, whose FontString holds the font as
 * invariant FontConverter text. The dialog is given a font measured in points. The chosen font is
 * stored in pixels, with its size rounded to a whole number.
 */
using System;
using System.ComponentModel;
using System.Drawing;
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
    public class FontEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            var fd = new FontDialog();
            // The dialog offers no size under 8.
            fd.MinSize = 8;

            FontConverter font_converter = new FontConverter();

            Font f = (value as Font) ?? font_converter.ConvertFromInvariantString((value as SerializableFont).FontString) as Font;

            if (f != null)
            {
                // The font is rebuilt in points with the same numeric size, so size 12 stays 12
                // whatever unit it had before.
                f = new Font(f.FontFamily, f.Size, f.Style, GraphicsUnit.Point);
                fd.Font = f;
            }

            if (fd.ShowDialog() == DialogResult.OK)
            {
                f = fd.Font;
                // The chosen size is rounded and the unit is switched to pixels, so an 11.4 point
                // choice becomes 11 pixels.
                f = new Font(f.FontFamily, (float)Math.Round(f.Size), f.Style, GraphicsUnit.Pixel);
                // Only a SerializableFont takes the new font, written into its FontString in
                // place; value itself is returned either way.
                if (value is SerializableFont)
                    (value as SerializableFont).FontString = font_converter.ConvertToInvariantString(f);
            }

            fd.Dispose();
            return value;
        }


        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }


        public override void PaintValue(PaintValueEventArgs e)
        {
            // Null values leave the cell without a sample.
            if (e.Value == null)
                return;

            Font value = (e.Value as Font) ?? new FontConverter().ConvertFromInvariantString((e.Value as SerializableFont).FontString) as Font;

            if (value != null)
            {
                StringFormat format = StringFormat.GenericDefault;
                format.Alignment = StringAlignment.Center;
                format.LineAlignment = StringAlignment.Center;

                // The sample is scaled to the cell with the value's family and style kept: a bound
                // 16 pixels high gives a 14-pixel font.
                value = new Font(value.FontFamily, (float)(e.Bounds.Height - 2), value.Style, GraphicsUnit.Pixel);

                // Falls back to black when there is no theme manager or selected theme.
                Color color = ThemeManager.getInstance()?.SelectedTheme?.ForeColor ?? Color.Black;

                using (var brush = new SolidBrush(color))
                    e.Graphics.DrawString("A", value, brush, e.Bounds, format);
                // The resized font is created in this method, so it is disposed after drawing.
                value.Dispose();
            }
        }
    }
}
