using System;
using System.Drawing;
using System.IO;
using org.symefen.lumos.Kernel.Resource;

namespace LumosLIB.GUI.Windows.PropertyGrid
{
    /// <summary>A picture named by a resource ID; the image is kept with it so it can be sent by value.</summary>
    [Serializable]
    public class SerializableBitmap
    {
        private byte[] data;

        public SerializableBitmap(string resourceID)
        {
            ResourceID = resourceID;
        }

        public string ResourceID { get; private set; }

        /// <summary>The image, or null if it was not loaded.</summary>
        public Bitmap Bitmap
        {
            get
            {
                if (data == null || data.Length == 0)
                    return null;
                using (var ms = new MemoryStream(data))
                    return new Bitmap(Image.FromStream(ms));
            }
        }

        /// <summary>Loads the image of <see cref="ResourceID"/> from the resource manager.</summary>
        public void getFromResource(IResourceManager manager)
        {
            data = manager.loadResource(EResourceDataType.IMAGE, ResourceID);
        }

        public static implicit operator SerializableBitmap(string resourceID)
        {
            return resourceID == null ? null : new SerializableBitmap(resourceID);
        }

        public static implicit operator Bitmap(SerializableBitmap b)
        {
            return b == null ? null : b.Bitmap;
        }

        public override string ToString()
        {
            return ResourceID;
        }
    }

    /// <summary>A background image, named by its image resource.</summary>
    [Serializable]
    public class BackgroundImage
    {
        public BackgroundImage(string resourceID)
        {
            ResourceID = resourceID;
        }

        public string ResourceID { get; private set; }

        public static explicit operator BackgroundImage(string resourceID)
        {
            return resourceID == null ? null : new BackgroundImage(resourceID);
        }

        public override string ToString()
        {
            return ResourceID;
        }
    }

    /// <summary>The layout settings of a <see cref="System.Drawing.StringFormat"/>, kept so they can be sent by value.</summary>
    [Serializable]
    public class SerializableStringFormat
    {
        public SerializableStringFormat()
            : this(StringAlignment.Near, StringAlignment.Near)
        {
        }

        public SerializableStringFormat(StringAlignment alignment, StringAlignment lineAlignment, StringFormatFlags flags = 0, StringTrimming trimming = StringTrimming.None)
        {
            Alignment = alignment;
            LineAlignment = lineAlignment;
            FormatFlags = flags;
            Trimming = trimming;
        }

        public StringAlignment Alignment { get; set; }
        public StringAlignment LineAlignment { get; set; }
        public StringFormatFlags FormatFlags { get; set; }
        public StringTrimming Trimming { get; set; }

        public StringFormat StringFormat
        {
            get { return new StringFormat(FormatFlags) { Alignment = Alignment, LineAlignment = LineAlignment, Trimming = Trimming }; }
        }
    }
}
