using System;
using System.Linq;
using DMXLIB;

namespace LumosLIB.Kernel
{
    [Serializable]
    public class GenericParameter : ParameterBase
    {
        public GenericParameter(string name, Type parameterType,
            EGenericParameterOptions options = EGenericParameterOptions.Default, object[] values = null)
            : base(name, parameterType)
        {
            Options = options;
            EnumValues = values;
            IsNullable = true;
        }

        /// <summary>Takes over a parameter a DMX interface reports.</summary>
        public GenericParameter(string name, Type parameterType, EDMXInterfaceParameterType options, object[] enumValues)
            : this(name, parameterType, FromInterfaceOptions(options), enumValues) { }

        public EGenericParameterOptions Options { get; set; }

        /// <summary>Values are read anew from the owner each time instead of from a cache.</summary>
        public bool NoCache { get; set; }

        /// <summary>A new value is applied while it is edited, not only when the edit is confirmed.</summary>
        public bool IsInstant { get; set; }

        /// <summary>The value is left out when the owner is cloned.</summary>
        public bool NoClone { get; set; }

        public bool IsReadonly
        {
            get { return !Options.HasFlag(EGenericParameterOptions.Writeable); }
        }

        private static EGenericParameterOptions FromInterfaceOptions(EDMXInterfaceParameterType type)
        {
            var o = EGenericParameterOptions.Readable;
            if (!type.HasFlag(EDMXInterfaceParameterType.READONLY)) o |= EGenericParameterOptions.Writeable;
            if (!type.HasFlag(EDMXInterfaceParameterType.HIDDEN)) o |= EGenericParameterOptions.Browsable;
            return o;
        }
    }
}
