using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace LumosLIB.Tools
{
    public static class ImageTools
    {
        /// <summary>A picture of the size filled with the colour.</summary>
        public static Image Color2Image(this Color color, int width, int height)
        {
            var bmp = new Bitmap(Math.Max(1, width), Math.Max(1, height));
            using (Graphics g = Graphics.FromImage(bmp))
                g.Clear(color);
            return bmp;
        }

        /// <summary>The icon as a picture.</summary>
        public static Image IconToImage(this Icon icon)
        {
            return icon == null ? null : icon.ToBitmap();
        }

        /// <summary>The picture itself if it is a bitmap, else a bitmap copy of it.</summary>
        public static Bitmap ToBitmapIfRequired(this Image image)
        {
            return image == null ? null : image as Bitmap ?? new Bitmap(image);
        }

        /// <summary>
        /// A copy of the picture in the size <paramref name="width"/> x <paramref name="height"/>; with
        /// <paramref name="keepAspectRatio"/> it is scaled to fit and centred on a transparent ground.
        /// </summary>
        public static Image Resize(this Image image, int width, int height, InterpolationMode mode, bool keepAspectRatio)
        {
            if (image == null)
                return null;
            var bmp = new Bitmap(Math.Max(1, width), Math.Max(1, height));
            var target = new RectangleF(0, 0, bmp.Width, bmp.Height);
            if (keepAspectRatio && image.Width > 0 && image.Height > 0)
            {
                float scale = Math.Min(bmp.Width / (float)image.Width, bmp.Height / (float)image.Height);
                float w = image.Width * scale, h = image.Height * scale;
                target = new RectangleF((bmp.Width - w) / 2f, (bmp.Height - h) / 2f, w, h);
            }
            using (Graphics g = Graphics.FromImage(bmp))
            {
                g.Clear(Color.Transparent);
                g.InterpolationMode = mode;
                g.DrawImage(image, target);
            }
            return bmp;
        }
    }
}
