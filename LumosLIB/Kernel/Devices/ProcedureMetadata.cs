using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Devices
{
    [Serializable]
    public class ProcedureMetadata
    {
        public string Name { get; set; }
        public bool IsKnownProcedure { get; set; }
        public string SmallIcon { get; set; }
    }
}
