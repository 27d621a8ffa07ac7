/*
 * An immutable description of a sound offered for selection, with an ID, name, icon, details and a
 * waveform image. ToString returns the name, so a list that shows items as strings displays it.
 */
using System.Windows.Forms;

namespace Lumos.GUI.Windows.Various
{
    public class SoundSelectorSound
    {
        public readonly string ID;

        public readonly string Name;

        public readonly System.Drawing.Image Icon;

        public readonly string Details;
        /// <summary>
        /// Under the four-argument constructor Wave stays a 1×1 bitmap, so it is null only if null
        /// is passed explicitly.
        /// </summary>
        public readonly System.Drawing.Image Wave = new System.Drawing.Bitmap(1, 1);

        public SoundSelectorSound(string id, string name, System.Drawing.Image icon, string details)
        {
            ID = id;
            Name = name;
            Icon = icon;
            Details = details;
        }

        public SoundSelectorSound(string id, string name, System.Drawing.Image icon, string details, System.Drawing.Image wave) : this(id, name, icon, details)
        {
            Wave = wave;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
