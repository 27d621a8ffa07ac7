/*
 * Describes one error met while loading, saving or connecting: its kind, a translatable message,
 * the source it came from and an optional exception, with a one-line text form for display.
 */
using System;
using LumosLIB.Tools.I18n;

namespace org.symefen.lumos.Kernel.Resource
{
    public enum EErrorType
    {
        WARNING,
        EXCEPTION,
        FATAL,
        FILE_CORRUPT,
        InternalError
    }

    /// <summary>An error met while loading, saving or connecting, collected and shown to the user later.</summary>
    [Serializable]
    public class IOError
    {
        public IOError(EErrorType error, Translatable message, string source, Exception exception = null)
        {
            Error = error;
            Message = message;
            Source = source;
            Exception = exception;
        }

        public EErrorType Error { get; private set; }
        public Translatable Message { get; private set; }
        public string Source { get; private set; }
        public Exception Exception { get; private set; }

        public override string ToString()
        {
            // For example, a WARNING from source "a.xml" with exception message "x" gives "WARNING
            // in a.xml: <message text> (x)"; without an exception the bracketed part is left out.
            return string.Format("{0} in {1}: {2}{3}", Error, Source, Message, Exception == null ? string.Empty : " (" + Exception.Message + ")");
        }
    }
}
