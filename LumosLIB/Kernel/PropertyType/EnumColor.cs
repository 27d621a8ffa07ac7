using System;
using System.Drawing;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>A named colour of a colour wheel or list.</summary>
    [Serializable]
    public class EnumColor : IEnumObject
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string ImageFile { get; set; }
        public Color ColorColor { get; set; }
        public Color? ImageColor { get { return ColorColor; } }

        public static explicit operator Color(EnumColor c) { return c.ColorColor; }

        /// <summary>The colour alone, as a plain colour value that no longer names the wheel slot.</summary>
        public LumosColor ToWheellessValue() { return new LumosColor { ColorValue = ColorColor }; }

        public override string ToString() { return Name ?? ID; }
    }
}
