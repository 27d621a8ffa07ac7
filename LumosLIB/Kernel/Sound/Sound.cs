using System;

namespace org.symefen.lumos.Kernel.Sound
{
    /// <summary>A sound (audio resource) referred to by its ID.</summary>
    [Serializable]
    public class Sound
    {
        public Sound(string id) { ID = id; }

        public string ID { get; private set; }

        public override string ToString() { return ID; }
    }
}
