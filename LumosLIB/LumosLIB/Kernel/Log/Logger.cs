/*
 * Static shortcuts that pass each call unchanged to one shared log named "Lumos", so code can
 * write to the general log without creating a logger of its own.
 */
using System;

namespace LumosLIB.Kernel.Log
{
    /// <summary>The program's general log, for code without a logger of its own.</summary>
    public static class Logger
    {
        /// <summary>
        /// Created once, when the class is first used, through LumosLogger; that wrapper checks
        /// LumosLogger.IsShutdown on every call, so messages sent here after shutdown are dropped
        /// too.
        /// </summary>
        private static readonly ILumosLog log = LumosLogger.getInstance("Lumos");

        /// <summary>
        /// The format is applied only if the level is enabled, because the wrapper checks the level
        /// before it formats.
        /// </summary>
        public static void Debug(string format, params object[] args) { log.Debug(format, args); }
        public static void Debug(string format, Exception e, params object[] args) { log.Debug(format, e, args); }
        public static void Info(string format, params object[] args) { log.Info(format, args); }
        public static void Info(string format, Exception e, params object[] args) { log.Info(format, e, args); }
        public static void Warn(string format, params object[] args) { log.Warn(format, args); }
        public static void Warn(string format, Exception e, params object[] args) { log.Warn(format, e, args); }
        public static void Error(string format, params object[] args) { log.Error(format, args); }
        public static void Error(string format, Exception e, params object[] args) { log.Error(format, e, args); }
        public static void Fatal(string format, params object[] args) { log.Fatal(format, args); }
        public static void Fatal(string format, Exception e, params object[] args) { log.Fatal(format, e, args); }
    }
}
