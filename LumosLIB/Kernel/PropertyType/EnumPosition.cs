/*
 * A named pan/tilt position that can be an entry of an enum list; it never reports an image
 * colour.
 */
using System;
using System.Drawing;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>A named position of a position list.</summary>
    [Serializable]
    public class EnumPosition : IEnumObject
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string ImageFile { get; set; }
        public Position Position { get; set; }
        public Color? ImageColor { get { return null; } }

        /// <summary>
        /// Falls back to the ID when no name is set.
        /// </summary>
        public override string ToString() { return Name ?? ID; }
    }
}
