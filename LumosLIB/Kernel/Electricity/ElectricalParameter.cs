/*
 * Declares the names of the parameters for a device's power use and builds ElectricalParameter
 * instances through GenericParameter, like the other parameter classes.
 */
using System;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Electricity
{
    /// <summary>Parameters of a device's power use.</summary>
    [Serializable]
    public class ElectricalParameter : GenericParameter
    {
        /// <summary>
        /// These names are static readonly fields, read at run time by the code that uses them.
        /// </summary>
        public static readonly string PARA_STATIC_WATTAGE = "Static Wattage";
        public static readonly string PARA_DIMMER_WATTAGE = "Dimmer Wattage";

        public ElectricalParameter(string name, Type parameterType, EGenericParameterOptions options = EGenericParameterOptions.Default, object[] values = null)
            : base(name, parameterType, options, values) { }
    }
}
