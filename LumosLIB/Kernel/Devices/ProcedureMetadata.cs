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
        /// <summary>The procedure may run on one device at a time only.</summary>
        public bool SingleExecution { get; set; }
    }
}
