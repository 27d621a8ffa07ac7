/*
 * Gives access to the measured process figures, either all of them or those for a named user.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Monitoring
{
    public interface IMonitoringManager
    {
        IEnumerable<MonitorSlot> getMonitorSlots(string user);
        IEnumerable<MonitorSlot> MonitorSlots { get; }
    }
}
