namespace DMXLIB
{
    using System;

    public class EnableException : Exception
    {
        /// <summary>Indicates the reason why the exception was raised.</summary>
        public enum EReason
        {
            UNKNOWN,
            CONFIG_ERROR,
        };


        /// <summary>Initializes a new instance of the EnableException class with a specified error message.</summary>
        /// <param name="message">The message that describes the error.</param>
        public EnableException(string message) : this(message, EReason.UNKNOWN)
        {
        } //EnableException


        /// <summary>Initializes a new instance of the EnableException class with a specified error message.</summary>
        /// <param name="message">The message that describes the error.</param>
        public EnableException(string message, EReason reason) : base(message)
        {
            this.Reason = reason;
        } //EnableException


        /// <summary>Initializes a new instance of the EnableException class with a specified error message and a reference to the inner exception that is the cause of this exception.</summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public EnableException(string message, Exception innerException) : this(message, innerException, EReason.UNKNOWN)
        {
        } //EnableException


        /// <summary>Initializes a new instance of the EnableException class with a specified error message and a reference to the inner exception that is the cause of this exception.</summary>
        /// <param name="message">The message that describes the error.</param>
        /// <param name="innerException">The exception that is the cause of the current exception.</param>
        public EnableException(string message, Exception innerException, EReason reason) : base(message, innerException)
        {
            this.Reason = reason;
        } //EnableException


        /// <summary>Initializes a new instance of the EnableException class with serialized data.</summary>
        /// <param name="info">The object that holds the serialized object data.</param>
        /// <param name="context">The contextual information about the source or destination.</param>
        public EnableException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : base(info, context)
        {
        } // EnableException


        /// <summary>Indicates the cause of the exception.</summary>
        public EReason Reason { get; private set; }
    } // class EnableException
}
