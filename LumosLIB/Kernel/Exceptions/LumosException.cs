/*
 * Declares the program's exception family; every exception class here derives from LumosException
 * and is serializable, and there is also an enum of converter failure reasons. Each class has a
 * protected constructor taking SerializationInfo so a formatter can rebuild it. The classes that
 * carry extra data write it in GetObjectData and read it back in that constructor under the same
 * key names, so the two must stay in step. NotInitializedException supplies ready-made messages
 * through a factory method and two properties.
 */
using System;
using System.Runtime.Serialization;
using LumosLIB.Tools.I18n;

namespace org.symefen.lumos.Kernel.Exceptions
{
    /// <summary>Base of the program's own exceptions; they cross the connection.</summary>
    [Serializable]
    public class LumosException : Exception
    {
        public LumosException() { }
        public LumosException(string message) : base(message) { }
        public LumosException(string message, Exception innerException) : base(message, innerException) { }
        protected LumosException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class KernelPanicException : LumosException
    {
        public KernelPanicException(string message) : base(message) { }
        public KernelPanicException(string message, Exception innerException) : base(message, innerException) { }
        protected KernelPanicException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>A manager or the program was used before it was initialized.</summary>
    [Serializable]
    public class NotInitializedException : LumosException
    {
        public NotInitializedException(string message) : base(message) { }
        protected NotInitializedException(SerializationInfo info, StreamingContext context) : base(info, context) { }

        /// <summary>
        /// Builds the message around the given name; for example, "DeviceManager" gives "The
        /// manager DeviceManager is not initialized".
        /// </summary>
        public static NotInitializedException getManagerNotInitialized(string managerName)
        {
            return new NotInitializedException("The manager " + managerName + " is not initialized");
        }

        /// <summary>
        /// Each read creates a new exception, so every thrown instance carries its own stack trace
        /// and no instance is shared.
        /// </summary>
        public static NotInitializedException GUINotStarted
        {
            get { return new NotInitializedException("The GUI is not started completely"); }
        }

        public static NotInitializedException KernelNotStarted
        {
            get { return new NotInitializedException("The kernel is not started completely"); }
        }
    }

    [Serializable]
    public class AlreadyRegisteredException : LumosException
    {
        public AlreadyRegisteredException(string message) : base(message) { }
        protected AlreadyRegisteredException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class NotRegisteredException : LumosException
    {
        public NotRegisteredException(string message) : base(message) { }
        protected NotRegisteredException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    [Serializable]
    public class NotAllowedException : LumosException
    {
        /// <summary>
        /// The parameterless form uses a generic message.
        /// </summary>
        public NotAllowedException() : base("This action is not allowed") { }
        public NotAllowedException(string message) : base(message) { }
        protected NotAllowedException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>An item with the given ID does not exist.</summary>
    [Serializable]
    public class NotExistingException : LumosException
    {
        /// <summary>
        /// The ID is kept apart from the message so that handlers can read which item was missing
        /// without parsing the text.
        /// </summary>
        public NotExistingException(string id, string message) : base(message)
        {
            ID = id;
        }

        protected NotExistingException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Reads the value under the key "ID" that GetObjectData writes; if that key is
            // missing, GetString throws and deserialization fails.
            ID = info.GetString("ID");
        }

        public string ID { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The base data is written first, so the message and inner exception are kept along
            // with the ID.
            base.GetObjectData(info, context);
            info.AddValue("ID", ID);
        }
    }

    /// <summary>An item could not be loaded.</summary>
    [Serializable]
    public class ItemLoadException : LumosException
    {
        public ItemLoadException(string message) : base(message) { }
        /// <summary>
        /// Uses the translated text; a null Translatable gives a null message, and the base
        /// Exception then reports its default message.
        /// </summary>
        public ItemLoadException(Translatable message) : base(message == null ? null : message.Translated) { }
        public ItemLoadException(string message, Exception innerException) : base(message, innerException) { }
        protected ItemLoadException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }

    /// <summary>
    /// UNKNOWN comes first, so an unset value of this enum means unknown.
    /// </summary>
    public enum EConverterExceptionReason
    {
        UNKNOWN,
        NOT_CONVERTIBLE,
        INVALID_FORMAT,
        OUT_OF_RANGE
    }
}

namespace org.symefen.lumos.Kernel.Exceptions
{
    using System.Collections.Generic;
    using System.Linq;
    using org.symefen.lumos.Kernel.Resource;

    /// <summary>Loading a project met errors; <see cref="Error"/> is the worst of them.</summary>
    [Serializable]
    [org.symefen.lumos.Kernel.Command.ValidCommandException]
    public class ProjectLoadException : LumosException
    {
        public ProjectLoadException(string message, IEnumerable<IOError> errors)
            : base(message)
        {
            // Null errors become an empty array, so Errors is never null after this constructor
            // runs.
            Errors = (errors ?? Enumerable.Empty<IOError>()).ToArray();
            // Max uses the enum's underlying values, so the worst error is the member with the
            // greatest value; DefaultIfEmpty makes an empty list give WARNING instead of throwing
            // from Max.
            Error = Errors.Select(c => c.Error).DefaultIfEmpty(EErrorType.WARNING).Max();
        }

        protected ProjectLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // Error is read back as stored, not recomputed, using the same keys that GetObjectData
            // writes.
            Errors = (IOError[])info.GetValue("Errors", typeof(IOError[]));
            Error = (EErrorType)info.GetValue("Error", typeof(EErrorType));
        }

        public IOError[] Errors { get; private set; }
        public EErrorType Error { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Errors", Errors);
            info.AddValue("Error", Error);
        }
    }

    /// <summary>A file (e.g. a device definition) could not be parsed.</summary>
    [Serializable]
    public class XmlParseException : LumosException
    {
        /// <summary>
        /// The message is "filename: errorMessage", e.g. "fixture.xml: bad tag", and both parts are
        /// also kept separately.
        /// </summary>
        public XmlParseException(string filename, string errorMessage, Exception inner = null)
            : base(filename + ": " + errorMessage, inner)
        {
            Filename = filename;
            ErrorMessage = errorMessage;
            // The line numbers start as an empty array rather than null, so callers can loop over
            // Linenumbers without a check.
            Linenumbers = new int[0];
        }

        /// <param name="linenumbers">The lines of the file that the error is in.</param>
        public XmlParseException(string filename, string errorMessage, int[] linenumbers, Exception inner = null)
            : this(filename, errorMessage, inner)
        {
            // Runs after the first constructor and replaces its empty array; passing null still
            // leaves an empty array.
            Linenumbers = linenumbers ?? new int[0];
        }

        protected XmlParseException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            Filename = info.GetString("Filename");
            ErrorMessage = info.GetString("ErrorMessage");
            // A null stored array becomes an empty one, so Linenumbers stays non-null after
            // deserialization too.
            Linenumbers = (int[])info.GetValue("Linenumbers", typeof(int[])) ?? new int[0];
        }

        public string Filename { get; private set; }
        public string ErrorMessage { get; private set; }
        public int[] Linenumbers { get; private set; }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("Filename", Filename);
            info.AddValue("ErrorMessage", ErrorMessage);
            // Stored with its declared type int[] so that it reads back as int[].
            info.AddValue("Linenumbers", Linenumbers, typeof(int[]));
        }
    }
}
