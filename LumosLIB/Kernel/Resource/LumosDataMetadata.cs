using System;

namespace org.symefen.lumos.Kernel.Resource
{
    /// <summary>Name (path) of a data resource such as a log file or an image.</summary>
    [Serializable]
    public class LumosDataMetadata
    {
        public LumosDataMetadata(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        /// <summary>True if it is kept by the kernel, not by this program.</summary>
        public bool IsKernelFile { get; set; }

        public DateTime ChangeDate { get; set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
