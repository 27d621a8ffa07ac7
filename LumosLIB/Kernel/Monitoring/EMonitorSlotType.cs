/*
 * Lists the kinds of process figure a MonitorSlot holds: CPU usage, RAM used and RAM available.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Monitoring
{
    public enum EMonitorSlotType
    {
        C080_IS_CPU_USAGE,
        C081_IS_RAM_USAGE,
        C082_IS_RAM_AVAILABLE
    }
}
