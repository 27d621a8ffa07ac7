/*
 * Wraps another ILumosLog and thins out repeated messages. Each pair of level and format string is
 * counted, and a call is passed on only the first time and then every ReLogCount-th time. The
 * arguments are not part of the key, so the same format with different values counts as a repeat.
 * Counts are never reset and are kept under a lock, so several threads can share one decorator.
 */
using System;
using System.Collections.Generic;

namespace LumosLIB.Kernel.Log
{
    /// <summary>
    /// Wraps a log so that a message that comes again and again is written once and then only every
    /// <see cref="ReLogCount"/>th time (for messages from code that runs on every frame).
    /// </summary>
    public class SingleLogDecorator : ILumosLog
    {
        private readonly ILumosLog log;
        private readonly Dictionary<string, int> counts = new Dictionary<string, int>();

        public SingleLogDecorator(ILumosLog log)
        {
            this.log = log ?? throw new ArgumentNullException(nameof(log));
            ReLogCount = 1;
        }

        /// <summary>Every how many repeats a message is written again (1: every time).</summary>
        public int ReLogCount { get; set; }

        public bool IsDebugEnabled { get { return log.IsDebugEnabled; } }

        /// <summary>
        /// Example with ReLogCount 3: calls 1 to 7 see counts 0 to 6; those with count 0, 3 and 6
        /// pass, so calls 1, 4 and 7 are written. A ReLogCount of 0 or below is treated as 1.
        /// </summary>
        private bool Pass(string level, string format)
        {
            string key = level + ":" + format;
            lock (counts)
            {
                // A missing key leaves count at 0, so the first call for a key always passes.
                counts.TryGetValue(key, out int count);
                counts[key] = count + 1;
                return count % Math.Max(1, ReLogCount) == 0;
            }
        }

        public void Debug(string format, params object[] args) { if (Pass("D", format)) log.Debug(format, args); }
        public void Debug(string format, Exception e, params object[] args) { if (Pass("D", format)) log.Debug(format, e, args); }
        public void Info(string format, params object[] args) { if (Pass("I", format)) log.Info(format, args); }
        public void Info(string format, Exception e, params object[] args) { if (Pass("I", format)) log.Info(format, e, args); }
        public void Warn(string format, params object[] args) { if (Pass("W", format)) log.Warn(format, args); }
        public void Warn(string format, Exception e, params object[] args) { if (Pass("W", format)) log.Warn(format, e, args); }
        public void Error(string format, params object[] args) { if (Pass("E", format)) log.Error(format, args); }
        public void Error(string format, Exception e, params object[] args) { if (Pass("E", format)) log.Error(format, e, args); }
        public void Fatal(string format, params object[] args) { if (Pass("F", format)) log.Fatal(format, args); }
        public void Fatal(string format, Exception e, params object[] args) { if (Pass("F", format)) log.Fatal(format, e, args); }

        /// <summary>
        /// Routed through this class's own Debug or Error so the thinning still applies, counted
        /// under the D or E key.
        /// </summary>
        public void ErrorOrDebug(string format, Exception e, params object[] args)
        {
            if (IsDebugEnabled)
                Debug(format, e, args);
            else
                Error(format, e, args);
        }
    }
}
