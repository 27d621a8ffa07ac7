/*
 * A serializable parameter type for timecodes that adds nothing to GenericParameter. Its
 * constructor passes name, type, options and values unchanged to the base constructor.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Timecode
{
    [Serializable]
    public class TimecodeParameter : GenericParameter
    {
        public TimecodeParameter(string name, Type parameterType, EGenericParameterOptions options = EGenericParameterOptions.Default, object[] values = null)
            : base(name, parameterType, options, values) { }
    }
}
