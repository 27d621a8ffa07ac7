/*
 * Property-grid editors for image-like values that refer to stored resources by ID. IconEditor
 * paints a thumbnail by loading resource bytes for the value's string form and decoding them as an
 * image. Its modal editor opens a PictureSelector, and if the user confirms exactly one picture,
 * it turns that picture's ID into a property value through the abstract
 * CreateObjectFromPictureString. SerializableBitmapEditor supplies that conversion and also paints
 * values that are already bitmaps.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Linq;
using Lumos.GUI.Connection;
using Lumos.GUI.Resource;
using LumosLIB.Tools;
using LumosLIB.GUI.Windows.PropertyGrid;
using org.symefen.lumos.Kernel.Resource;
using Lumos.GUI.Windows.Various;
using System.Windows.Forms.Design;
using System.Windows.Forms;
using Lumos.GUI.Themes;

namespace Lumos.GUI.Controls.PropertyGrid.UIEditor
{
    public abstract class IconEditor : UITypeEditor
    {
        /// <summary>
        /// A null value means no fixed resource type, so painting searches several types and the
        /// selector is opened unrestricted.
        /// </summary>
        private readonly EResourceDataType? pictureType;

        public IconEditor()
            : base()
        {
        }
        protected IconEditor(EResourceDataType type)
            : base()
        {
            this.pictureType = type;
        }
        public override bool GetPaintValueSupported(ITypeDescriptorContext context)
        {
            return true;
        }
        public override void PaintValue(PaintValueEventArgs e)
        {
            if (e.Value == null) return;
            string val = e.Value.ToString();
            byte[] bmp = null;
            if (this.pictureType.HasValue)
                bmp = ResourceManager.getInstance().loadResource(this.pictureType.Value, val);
            else
            {
                // The checks run in sequence and each hit overwrites the previous one, so if an ID
                // exists under several types, the last match wins. For example, an ID present as
                // both IMAGE and ICON paints the ICON data.
                if (ResourceManager.getInstance().existsResource(EResourceDataType.IMAGE, val)) bmp = ResourceManager.getInstance().loadResource(EResourceDataType.IMAGE, val);
                if (ResourceManager.getInstance().existsResource(EResourceDataType.ICON, val)) bmp = ResourceManager.getInstance().loadResource(EResourceDataType.ICON, val);
                if (ResourceManager.getInstance().existsResource(EResourceDataType.CUSTOMICON, val)) bmp = ResourceManager.getInstance().loadResource(EResourceDataType.CUSTOMICON, val);
                if (ResourceManager.getInstance().existsResource(EResourceDataType.GUIIMAGEDEFINITION, val)) bmp = ResourceManager.getInstance().loadResource(EResourceDataType.GUIIMAGEDEFINITION, val);
            }
            if (bmp == null) return;
            // Bytes that fail to decode as an image are ignored, and the cell is left without a
            // thumbnail.
            try
            {
                using (var ms = LumosTools.ToMS(bmp))
                using (Image i = Image.FromStream(ms))
                    e.Graphics.DrawImage(i, e.Bounds);
            }
            catch
            {
            }
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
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
                var selector = new Windows.Various.PictureSelector(this.pictureType);
                ThemeManager.SetThemeInAllControlsTools(selector, ThemeManager.getInstance().SelectedTheme);
                if (value != null) selector.SetSelectedID(value.ToString());
                DialogResult result = edSvc.ShowDialog(selector);
                // The value changes only on OK with exactly one selected picture; cancelling or
                // selecting several keeps the old value.
                if (result == DialogResult.OK && selector.SelectedImages.Exactly(1))
                {
                    object obj = this.CreateObjectFromPictureString(selector.SelectedImages.First().ID);
                    // A null from the conversion also keeps the old value.
                    if (obj != null) value = obj;
                }
                selector.Dispose();
            }
            return value;
        }

        /// <summary>
        /// Turns a selected picture ID into the object stored in the property; a null return means
        /// no change.
        /// </summary>
        protected abstract object CreateObjectFromPictureString(string val);        
    }

    public class SerializableBitmapEditor : IconEditor
    {
        protected override object CreateObjectFromPictureString(string val)
        {
            // Relies on an implicit conversion from string to SerializableBitmap, and then loads
            // the image data from the resource manager.
            SerializableBitmap r = val;
            r.getFromResource(ResourceManager.getInstance());
            return r;
        }

        public override void PaintValue(PaintValueEventArgs e)
        {
            // A string value is painted through the resource lookup in the base class. Bitmap and
            // SerializableBitmap values are drawn directly, with a SerializableBitmap used as a
            // Bitmap.
            if (e.Value is string) base.PaintValue(e);
            Bitmap bmp = null;
            if (e.Value is Bitmap) bmp = e.Value as Bitmap;
            if (e.Value is SerializableBitmap) bmp = (e.Value as SerializableBitmap);
            if (bmp != null) e.Graphics.DrawImage(bmp, e.Bounds);
        }
    }
}
