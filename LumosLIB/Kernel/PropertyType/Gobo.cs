using System;

namespace org.symefen.lumos.Kernel.PropertyType
{
    [Serializable]
    public class Gobo
    {
        /// <summary>Image names "prefix.number.rotation" stand for a gobo known only by its number (drawn, not loaded).</summary>
        public const string NUMERIC_GOBO_ICON_PREFIX = "NumericGobo";

        public string ID { get; set; }
        public string GoboName { get; set; }
        public string Caption { get; set; }
        public string ImageFile { get; set; }
        public bool IsOpen { get; set; }

        public override string ToString() { return Caption ?? GoboName ?? ID; }
    }
}
