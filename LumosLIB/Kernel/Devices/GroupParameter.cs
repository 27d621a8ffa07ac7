/*
 * Declares the names of group parameters and builds GroupParameter instances through
 * GenericParameter, the same way DeviceParameter does for devices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Devices
{
    [Serializable]
    public class GroupParameter : GenericParameter
    {
        /// <summary>
        /// These are static readonly, so other assemblies read the names at run time.
        /// </summary>
        public static readonly string PARA_GROUP_NUMBER = "Group Number";
        public static readonly string PARA_GROUP_MASTER = "Group Master";
        public static readonly string PARA_GROUP_IMAGE = "Group Image";

        public GroupParameter(string name, Type parameterType, EGenericParameterOptions options = EGenericParameterOptions.Default, object[] values = null)
            : base(name, parameterType, options, values) { }
    }
}
