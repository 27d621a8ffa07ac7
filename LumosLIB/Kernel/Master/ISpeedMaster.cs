/*
 * Declares a speed master with an ID, name and number, a settable fader value and a read-only
 * master speed.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Master
{
    public interface ISpeedMaster
    {
        string ID { get; }
        string Name { get; }
        double FaderValue { get; set; }
        uint Number { get; }
        double MasterSpeed { get; }
    }
}
