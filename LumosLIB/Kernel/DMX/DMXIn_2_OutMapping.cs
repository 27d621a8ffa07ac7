/*
 * Serializable pair of an input and an output DMX address; either side may be null.
 */
using org.symefen.lumos.Kernel.Devices;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.DMX
{
    [Serializable]
    public class DMXIn_2_OutMapping
    {
        public DMXAddress? In { get; set; }
        public DMXAddress? Out { get; set; }
    }
}
