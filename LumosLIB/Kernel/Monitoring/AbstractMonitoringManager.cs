/*
 * Samples CPU and memory figures of the current process on a thread started from startService,
 * once a second while IsStarted stays true, and keeps the latest figures in one MonitorSlot per
 * slot type. The sampling thread writes through setSlot and readers copy the slot list, both under
 * _lock. The subclass supplies the name and runs the thread through
 * registerProcessMonitorThreadRun.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;

namespace org.symefen.lumos.Kernel.Monitoring
{
    /// <summary>
    /// Measures the own process while the service runs: CPU usage, memory used and memory available,
    /// once a second, on a thread the subclass starts.
    /// </summary>
    public abstract class AbstractMonitoringManager : AbstractManagerAndService, IMonitoringManager
    {
        private const int SAMPLE_INTERVAL_MS = 1000;
        private const double MEGABYTE = 1024 * 1024;

        private readonly object _lock = new object();
        private readonly Dictionary<EMonitorSlotType, MonitorSlot> _slots = new Dictionary<EMonitorSlotType, MonitorSlot>();

        /// <summary>Names the measured process in the slots, e.g. "GUI".</summary>
        protected abstract string MonitoringManagerName { get; }

        protected abstract IResourceManager ResourceManager { get; }

        /// <summary>Runs <paramref name="threadRun"/> on a thread of its own.</summary>
        protected abstract void registerProcessMonitorThreadRun(ThreadStart threadRun, string name);

        public virtual IEnumerable<MonitorSlot> MonitorSlots
        {
            // The list is a copy, but the MonitorSlot objects in it are the ones setSlot keeps
            // updating, so their values can change after the list is returned.
            get { lock (_lock) return _slots.Values.ToList(); }
        }

        public virtual IEnumerable<MonitorSlot> getMonitorSlots(string user)
        {
            // The user argument is not used; every caller gets all slots.
            return MonitorSlots;
        }

        public override void startService()
        {
            base.startService();
            registerProcessMonitorThreadRun(monitorProcess, MonitoringManagerName + " process monitor");
        }

        private void monitorProcess()
        {
            var process = Process.GetCurrentProcess();
            var lastCpu = process.TotalProcessorTime;
            var lastTime = DateTime.UtcNow;
            while (IsStarted)
            {
                // Because the loop sleeps first, no slot exists until about a second after start.
                // The loop ends about a second at most after IsStarted turns false.
                Thread.Sleep(SAMPLE_INTERVAL_MS);
                try
                {
                    process.Refresh();
                    var cpu = process.TotalProcessorTime;
                    var now = DateTime.UtcNow;
                    var wall = (now - lastTime).TotalMilliseconds * Environment.ProcessorCount;
                    // CPU time over the wall time of all cores. For example, 1000 ms of CPU in
                    // 1000 ms on 4 cores gives 1000·100/4000 = 25. The result is capped at 100,
                    // and it is 0 if no time passed.
                    var percent = wall > 0 ? Math.Min(100, (cpu - lastCpu).TotalMilliseconds * 100 / wall) : 0;
                    lastCpu = cpu;
                    lastTime = now;

                    setSlot(EMonitorSlotType.C080_IS_CPU_USAGE, percent, percent);
                    // Bytes go in Value and megabytes in ValueBackup; 52,428,800 bytes gives 50.
                    setSlot(EMonitorSlotType.C081_IS_RAM_USAGE, process.WorkingSet64, process.WorkingSet64 / MEGABYTE);
                    var available = availableMemory();
                    if (available.HasValue)
                        setSlot(EMonitorSlotType.C082_IS_RAM_AVAILABLE, available.Value, available.Value / MEGABYTE);
                }
                catch (Exception e)
                {
                    log.Debug("Process monitoring failed: {0}", e, e.Message);
                }
            }
        }

        private void setSlot(EMonitorSlotType type, double value, double valueBackup)
        {
            lock (_lock)
            {
                MonitorSlot slot;
                // A slot is created on first use and then updated in place.
                if (!_slots.TryGetValue(type, out slot)) _slots[type] = slot = new MonitorSlot(MonitoringManagerName, type);
                slot.Value = value;
                slot.ValueBackup = valueBackup;
            }
        }

        /// <summary>Free memory of the machine in bytes, where the system tells it (/proc/meminfo).</summary>
        private static double? availableMemory()
        {
            const string MEMINFO = "/proc/meminfo";
            if (!File.Exists(MEMINFO)) return null;
            foreach (var line in File.ReadLines(MEMINFO))
            {
                if (!line.StartsWith("MemAvailable:")) continue;
                var parts = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                double kb;
                // A line like "MemAvailable: 8000000 kB" gives parts[1] = "8000000", and times
                // 1024 this is bytes. Where the file is missing, the C082 slot is never created.
                if (parts.Length >= 2 && double.TryParse(parts[1], out kb)) return kb * 1024;
            }
            return null;
        }
    }
}
