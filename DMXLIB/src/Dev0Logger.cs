/*
 * Discards all logging: one shared instance reports every level as disabled, and every call
 * returns false without using its message, parameters or exception.
 */
using System;

namespace DMXLIB
{
    /// <summary>
    /// The constructor is private, so Instance is the only object of this type, and callers can
    /// hold it as a non-null logger that does nothing.
    /// </summary>
    internal class Dev0Logger : ILog
    {
        public static readonly Dev0Logger Instance = new Dev0Logger();

        private Dev0Logger()
        {
        }

        public bool IsDebugEnabled
        {
            get { return false; }
        }

        public bool IsErrorEnabled
        {
            get { return false; }
        }

        public bool IsFatalEnabled
        {
            get { return false; }
        }

        public bool IsInfoEnabled
        {
            get { return false; }
        }

        public bool IsWarnEnabled
        {
            get { return false; }
        }

        /// <summary>
        /// Each log method returns false, matching the Is...Enabled properties, so callers that
        /// check either one see logging as off.
        /// </summary>
        public bool Debug(string message, params object[] parameters)
        {
            return false;
        }

        public bool Debug(string message, Exception e, params object[] parameters)
        {
            return false;
        }
        public bool Error(string message, params object[] parameters)
        {
            return false;
        }

        public bool Error(string message, Exception e, params object[] parameters)
        {
            return false;
        }

        public bool Fatal(string message, params object[] parameters)
        {
            return false;
        }

        public bool Fatal(string message, Exception e, params object[] parameters)
        {
            return false;
        }

        public bool Info(string message, params object[] parameters)
        {
            return false;
        }

        public bool Info(string message, Exception e, params object[] parameters)
        {
            return false;
        }

        public bool Warn(string message, params object[] parameters)
        {
            return false;
        }

        public bool Warn(string message, Exception e, params object[] parameters)
        {
            return false;
        }
    }
}
