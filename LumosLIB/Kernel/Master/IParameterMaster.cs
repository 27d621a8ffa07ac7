/*
 * Declares a parameter master with an ID, name and number, a settable fader value and a read-only
 * resulting value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Master
{
    public interface IParameterMaster
    {
        string ID { get; }
        string Name { get; }
        double FaderValue { get; set; }
        uint Number { get; }
        double Value { get; }
    }
}
