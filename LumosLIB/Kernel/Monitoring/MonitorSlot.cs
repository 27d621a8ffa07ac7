using System;

namespace org.symefen.lumos.Kernel.Monitoring
{
    /// <summary>One measured value of a process (e.g. the GUI's CPU usage).</summary>
    [Serializable]
    public class MonitorSlot
    {
        public MonitorSlot(string source, EMonitorSlotType type)
        {
            Source = source;
            Type = type;
        }

        /// <summary>Who measured it, e.g. "GUI" or "Kernel".</summary>
        public string Source { get; private set; }

        public EMonitorSlotType Type { get; private set; }

        /// <summary>CPU usage in percent; memory in bytes.</summary>
        public double Value { get; set; }

        /// <summary>The value in a unit that fits a small number: percent, or memory in megabytes.</summary>
        public double ValueBackup { get; set; }

        /// <summary>Names the slot (source and kind); stays the same while the value changes.</summary>
        public override string ToString()
        {
            switch (Type)
            {
                case EMonitorSlotType.C080_IS_CPU_USAGE: return Source + " CPU usage";
                case EMonitorSlotType.C081_IS_RAM_USAGE: return Source + " RAM usage";
                case EMonitorSlotType.C082_IS_RAM_AVAILABLE: return Source + " RAM available";
                default: return Source + " " + Type;
            }
        }
    }
}
