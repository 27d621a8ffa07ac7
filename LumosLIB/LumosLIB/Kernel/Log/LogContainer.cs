/*
 * A plain serializable record of one log entry: time, logger name, message text and its
 * parameters, the level as an event-log entry type, and a debug flag.
 */
using System;
using System.Diagnostics;

namespace LumosLIB.Kernel.Log
{
    /// <summary>One log entry as passed between kernel and GUI.</summary>
    [Serializable]
    public class LogContainer
    {
        public DateTime Timestamp { get; set; }
        public string Logger { get; set; }
        public string Message { get; set; }
        public string Category { get; set; }
        public object[] Parameters { get; set; }
        public EventLogEntryType Level { get; set; }
        public bool Debug { get; set; }
        public string System { get; set; }
    }
}
