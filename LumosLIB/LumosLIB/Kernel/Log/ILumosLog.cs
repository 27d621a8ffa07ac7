using System;

namespace LumosLIB.Kernel.Log
{
    /// <summary>
    /// Logger with format arguments. An overload with an exception logs the exception with the message.
    /// </summary>
    public interface ILumosLog
    {
        bool IsDebugEnabled { get; }

        void Debug(string format, params object[] args);
        void Debug(string format, Exception e, params object[] args);
        void Info(string format, params object[] args);
        void Info(string format, Exception e, params object[] args);
        void Warn(string format, params object[] args);
        void Warn(string format, Exception e, params object[] args);
        void Error(string format, params object[] args);
        void Error(string format, Exception e, params object[] args);
        void Fatal(string format, params object[] args);
        void Fatal(string format, Exception e, params object[] args);
        /// <summary>Logs as debug message (with the exception) when debug logging is on, else as error.</summary>
        void ErrorOrDebug(string format, Exception e, params object[] args);
    }
}
