/*
 * GUI-side view of a default configuration: lookupable, with GenericParameter parameters, plus an
 * ID, a name, a parameter type and a settings type.
 */
using org.symefen.lumos.Kernel.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.DefaultConfiguration
{
    public interface IGUIDefaultConfiguration : ILookupable, IParameterable<GenericParameter>
    {
        string ID { get; }
        string Name { get; }
        Type ParameterType { get; }
        ESettingsType ConfigurationType { get; }
    }
}
