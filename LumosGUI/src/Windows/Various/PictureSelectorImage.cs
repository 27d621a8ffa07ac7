/*
 * An immutable record of an image offered for selection, holding an ID, a display name, the image
 * and optional details text, all set once in the constructor.
 */
using System.Windows.Forms;

namespace Lumos.GUI.Windows.Various
{
    public class PictureSelectorImage
    {
        public readonly string ID;

        public readonly string Name;

        public readonly System.Drawing.Image Image;

        public readonly string Details;

        public PictureSelectorImage(string id, string name, System.Drawing.Image image, string details = null)
        {
            ID = id;
            Name = name;
            Image = image;
            Details = details;
        }
    }
}
