using System;
using System.Collections.ObjectModel;
using org.symefen.lumos.Kernel.Messaging.Message;

namespace org.symefen.lumos.Kernel.Messaging.Message
{
    /// <summary>A message sent by a producer (e.g. a kernel manager); it crosses the connection by value.</summary>
    public interface IMessage
    {
        /// <summary>ID of the message kind, e.g. "PropertyValueChanged".</summary>
        string MessageID { get; }
        /// <summary>ID of the producer that sends it, e.g. "KernelLogManager".</summary>
        string ProducerID { get; }
        DateTime Timestamp { get; }
        /// <summary>The value of the message parameter <paramref name="name"/> (one of its PARA_ constants), or null.</summary>
        object getParameter(string name);
    }
}

namespace org.symefen.lumos.Kernel.Messaging.Listener
{
    public interface IMessageListener
    {
        void onMessage(IMessage message);
    }
}

namespace org.symefen.lumos.Kernel.Messaging
{
    using org.symefen.lumos.Kernel.Messaging.Listener;

    public delegate void LumosMessageEvent(IMessage message);

    /// <summary>Registration of listeners for the messages (producer ID, message ID) of a session.</summary>
    public interface IMessageManager
    {
        ReadOnlyCollection<string> MessageProducers { get; }
        ReadOnlyCollection<string> getProducersMessages(string producerID);
        void registerMessageListener(IMessageListener listener, string producerID, string messageID);
        void deregisterMessageListener(IMessageListener listener, string producerID, string messageID);
        void setMessageFilter(MessageFilter filter, IMessageListener listener, string producerID, string messageID);
        void removeMessageFilter(IMessageListener listener, string producerID, string messageID);
    }
}
