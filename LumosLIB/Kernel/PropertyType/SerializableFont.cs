using System;

namespace org.symefen.lumos.Kernel.PropertyType
{
    /// <summary>A font carried as its invariant string form (FontConverter).</summary>
    [Serializable]
    public class SerializableFont
    {
        public SerializableFont() { }

        public SerializableFont(string fontString) { FontString = fontString; }

        public string FontString { get; set; }

        public override string ToString() { return FontString; }
    }
}
