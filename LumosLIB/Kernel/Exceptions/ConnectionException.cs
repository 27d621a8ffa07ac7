/*
 * An exception for connection failures, with message, message-and-cause and serialization
 * constructors, so it can be rebuilt after crossing a serialization boundary.
 */
using System;
using System.Runtime.Serialization;

namespace org.symefen.lumos.Kernel.Exceptions.Connection
{
    [Serializable]
    public class ConnectionException : LumosException
    {
        public ConnectionException(string message) : base(message) { }
        public ConnectionException(string message, Exception innerException) : base(message, innerException) { }
        protected ConnectionException(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
