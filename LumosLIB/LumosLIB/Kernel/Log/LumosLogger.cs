/*
 * Creates ILumosLog wrappers around log4net loggers and holds two process-wide flags. Each
 * getInstance call returns a new wrapper. The wrapper checks IsShutdown and the log4net level
 * before it formats, so a disabled or post-shutdown message costs no formatting. Formatting uses
 * the invariant culture and falls back to the raw format plus the arguments when the format string
 * is malformed.
 */
using System;
using System.Globalization;
using log4net;

namespace LumosLIB.Kernel.Log
{
    /// <summary>
    /// Hands out <see cref="ILumosLog"/> instances that write through log4net.
    /// </summary>
    public static class LumosLogger
    {
        /// <summary>True once the program finished starting.</summary>
        public static bool IsStartupFinished { get; private set; }

        /// <summary>True after <see cref="Shutdown"/>; loggers then drop their messages.</summary>
        public static bool IsShutdown { get; private set; }

        /// <summary>
        /// Resolves the name in the log4net repository of the LumosLIB assembly, not of the
        /// caller's assembly.
        /// </summary>
        public static ILumosLog getInstance(string name)
        {
            return new Log4NetLog(LogManager.GetLogger(typeof(LumosLogger).Assembly, name));
        }

        public static ILumosLog getInstance(Type type)
        {
            return new Log4NetLog(LogManager.GetLogger(type));
        }

        public static ILumosLog getInstance<T>()
        {
            return getInstance(typeof(T));
        }

        public static void StartupFinished()
        {
            IsStartupFinished = true;
        }

        /// <summary>
        /// There is no way back: nothing clears IsShutdown, so every wrapper stays silent
        /// afterwards, and IsDebugEnabled returns false.
        /// </summary>
        public static void Shutdown()
        {
            IsShutdown = true;
        }

        private sealed class Log4NetLog : ILumosLog
        {
            private readonly ILog log;

            public Log4NetLog(ILog log)
            {
                this.log = log;
            }

            public bool IsDebugEnabled { get { return !IsShutdown && log.IsDebugEnabled; } }

            /// <summary>
            /// Example: ("{0} of {1}", [3, 5]) gives "3 of 5"; ("{2}", [1]) throws FormatException
            /// and yields "{2} [1]". With no arguments the format is returned as it is, so literal
            /// braces in a plain message never reach string.Format.
            /// </summary>
            private static string Format(string format, object[] args)
            {
                if (format == null || args == null || args.Length == 0)
                    return format;
                try
                {
                    return string.Format(CultureInfo.InvariantCulture, format, args);
                }
                catch (FormatException)
                {
                    return format + " [" + string.Join(", ", args) + "]";
                }
            }

            public void Debug(string format, params object[] args) { if (!IsShutdown && log.IsDebugEnabled) log.Debug(Format(format, args)); }
            public void Debug(string format, Exception e, params object[] args) { if (!IsShutdown && log.IsDebugEnabled) log.Debug(Format(format, args), e); }
            public void Info(string format, params object[] args) { if (!IsShutdown && log.IsInfoEnabled) log.Info(Format(format, args)); }
            public void Info(string format, Exception e, params object[] args) { if (!IsShutdown && log.IsInfoEnabled) log.Info(Format(format, args), e); }
            public void Warn(string format, params object[] args) { if (!IsShutdown && log.IsWarnEnabled) log.Warn(Format(format, args)); }
            public void Warn(string format, Exception e, params object[] args) { if (!IsShutdown && log.IsWarnEnabled) log.Warn(Format(format, args), e); }
            public void Error(string format, params object[] args) { if (!IsShutdown && log.IsErrorEnabled) log.Error(Format(format, args)); }
            public void Error(string format, Exception e, params object[] args) { if (!IsShutdown && log.IsErrorEnabled) log.Error(Format(format, args), e); }
            public void Fatal(string format, params object[] args) { if (!IsShutdown && log.IsFatalEnabled) log.Fatal(Format(format, args)); }
            public void Fatal(string format, Exception e, params object[] args) { if (!IsShutdown && log.IsFatalEnabled) log.Fatal(Format(format, args), e); }
            /// <summary>
            /// Goes through IsDebugEnabled, so after shutdown it falls through to Error, which then
            /// drops the message as well.
            /// </summary>
            public void ErrorOrDebug(string format, Exception e, params object[] args) { if (IsDebugEnabled) Debug(format, e, args); else Error(format, e, args); }
        }
    }
}
