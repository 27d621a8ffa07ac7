using System;

namespace org.symefen.lumos.Kernel.PropertyType
{
    [Serializable]
    public class Gobo
    {
        public string ID { get; set; }
        public string GoboName { get; set; }
        public string Caption { get; set; }
        public string ImageFile { get; set; }
        public bool IsOpen { get; set; }

        public override string ToString() { return Caption ?? GoboName ?? ID; }
    }
}
