/*
 * Shows a preview swatch for a SerializableStringFormat in the property grid. Its edit style is
 * modal, but EditValue hands the value back unchanged. Painting copies the format's flags,
 * alignments, trimming and hotkey prefix into a fresh StringFormat, then draws a fixed sample
 * string with it in the cell.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using Lumos.GUI.Controls.PropertyGrid.Tools;
using LumosLIB.GUI.Windows.PropertyGrid;
using Lumos.GUI.Themes;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    public class StringFormatEditor : UITypeEditor
    {
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            return value;
        }

        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override void PaintValue(PaintValueEventArgs e)
        {
            if (e.Value == null) return;

            // If the value is not a SerializableStringFormat, the exception is swallowed. Target
            // is then null, and the sample is drawn with default formatting.
            StringFormat source = null, target = null;
            try
            {
                source = ((SerializableStringFormat)e.Value).StringFormat;
                target = new StringFormat(source.FormatFlags);
                target.Alignment = source.Alignment;
                target.LineAlignment = source.LineAlignment;
                target.Trimming = source.Trimming;
                target.HotkeyPrefix = source.HotkeyPrefix;
            }
            catch (Exception ex)
            {
            }
            // A 4-pixel monospace font lets the whole sample fit in the small value swatch.
            var font = new Font(FontFamily.GenericMonospace, 4, GraphicsUnit.Pixel);
            if (font != null)
            {
                // Uses the selected theme's foreground colour, falling back to black when there is
                // no manager or theme.
                Color color = ThemeManager.getInstance()?.SelectedTheme?.ForeColor ?? Color.Black;
                // The previous clip is saved and restored so the sample is cut to the swatch
                // without clipping later grid painting.
                var clip = e.Graphics.ClipBounds;
                e.Graphics.SetClip(e.Bounds);
                using (var brush = new SolidBrush(color))
                    e.Graphics.DrawString("█▄▄▄▄▄ ▄▄▄ ▐█▄▄▄▄▌ ▄▄▄▄█▄▄▄▄ ▄▌▄ █▄▄▄", font, brush, e.Bounds, target);
                e.Graphics.SetClip(clip);
            }
            font.Dispose();
            // Target may be null when the copy failed, hence the null-conditional dispose.
            target?.Dispose();
        }
    }
}
