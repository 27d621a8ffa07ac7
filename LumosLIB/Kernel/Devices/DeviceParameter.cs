/*
 * Declares the names of device parameters and builds DeviceParameter instances through
 * GenericParameter, passing the name, value type, options and allowed values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Devices
{
    [Serializable]
    public class DeviceParameter : GenericParameter
    {
        /// <summary>
        /// These are static readonly rather than const, so assemblies that use them read the value
        /// at run time instead of copying it in at compile time.
        /// </summary>
        public static readonly string PARA_DMX_START_ADDRESSES = "DMX Start Addresses";
        public static readonly string PARA_DEVICE_NUMBER = "Device Number";
        public static readonly string PARA_DMX_ADDRESS_COUNT = "DMX Address Count";
        public static readonly string PARA_DEVICE_COLOR = "Device Color";
        public static readonly string PARA_DEVICE_IMAGE = "Device Image";
        public static readonly string PARA_DEVICE_ENABLED = "Device Enabled";
        public static readonly string PARA_DDF_SOURCE_FILE = "DDF Source File";

        /// <summary>
        /// Options default to EGenericParameterOptions.Default and values to null; every argument
        /// goes to the base unchanged.
        /// </summary>
        public DeviceParameter(string name, Type parameterType, EGenericParameterOptions options = EGenericParameterOptions.Default, object[] values = null)
            : base(name, parameterType, options, values) { }
    }
}
