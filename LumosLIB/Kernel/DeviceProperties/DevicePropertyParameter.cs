/*
 * Parameter of a device property: a GenericParameter built from the same constructor arguments,
 * plus a settable ID of the device it belongs to.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.DeviceProperties
{
    [Serializable]
    public class DevicePropertyParameter : GenericParameter
    {
        /// <summary>
        /// These names are static readonly rather than const, so assemblies that use them read the
        /// value at run time instead of compiling it in.
        /// </summary>
        public static readonly string PARA_WHEEL_INDEX = "Wheel Index";
        public static readonly string PARA_RADIX_MATRIX_PATTERN = "Radix Matrix Pattern";
        public static readonly string PARA_FLIP_PANTILT = "Flip Pan/Tilt";
        public static readonly string PARA_MATRIX_MIRROR_VERTICAL = "Matrix Mirror Vertical";
        public static readonly string PARA_MATRIX_MIRROR_HORIZONTAL = "Matrix Mirror Horizontal";
        public static readonly string PARA_MATRIX_ROTATE_CLOCKWISE = "Matrix Rotate Clockwise";
        public static readonly string PARA_ENABLE_GLOBAL_FOG = "Enable Global Fog";

        /// <summary>
        /// Options default to Default and values to null; the constructor passes all four arguments
        /// to the base unchanged.
        /// </summary>
        public DevicePropertyParameter(string name, Type parameterType, EGenericParameterOptions options = EGenericParameterOptions.Default, object[] values = null)
            : base(name, parameterType, options, values) { }

        public string DeviceID { get; set; }
    }
}
