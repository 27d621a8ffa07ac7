using System;
using System.Reflection;

namespace org.symefen.lumos.Kernel.Messaging.Message
{
    /// <summary>
    /// Base of the messages. The key of a message (<see cref="CreateMessageKey(string, string)"/>) joins producer ID and
    /// message ID; listeners are kept per key. A message parameter is the public property (or field) named like the
    /// value of the message's PARA_ constant.
    /// </summary>
    [Serializable]
    public abstract class AbstractMessage : IMessage
    {
        /// <summary>Separates producer ID and message ID in a message key.</summary>
        public const string KEY_SEPARATOR = "::";

        protected AbstractMessage(string producerID, string messageID)
        {
            ProducerID = producerID;
            MessageID = messageID;
            Timestamp = DateTime.UtcNow;
        }

        public string MessageID { get; private set; }
        public string ProducerID { get; private set; }
        public DateTime Timestamp { get; private set; }

        /// <summary>Tells what the message is about in more detail (e.g. "Snapshots").</summary>
        public string UniqueID { get; set; }

        public virtual object getParameter(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            PropertyInfo p = GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance);
            if (p != null && p.GetIndexParameters().Length == 0)
                return p.GetValue(this, null);
            FieldInfo f = GetType().GetField(name, BindingFlags.Public | BindingFlags.Instance);
            return f == null ? null : f.GetValue(this);
        }

        public static string CreateMessageKey(string messageID, string producerID)
        {
            if (messageID == null) throw new ArgumentNullException("messageID");
            if (producerID == null) throw new ArgumentNullException("producerID");
            return producerID + KEY_SEPARATOR + messageID;
        }

        public static string CreateMessageKey(IMessage message)
        {
            return CreateMessageKey(message.MessageID, message.ProducerID);
        }

        /// <summary>Splits a message key into { producerID, messageID }; null if it is no message key.</summary>
        public static string[] GetPartsFromKey(string key)
        {
            if (key == null)
                return null;
            int i = key.IndexOf(KEY_SEPARATOR, StringComparison.Ordinal);
            if (i < 0)
                return null;
            return new[] { key.Substring(0, i), key.Substring(i + KEY_SEPARATOR.Length) };
        }

        public override string ToString()
        {
            return GetType().Name + "[" + CreateMessageKey(this) + "]";
        }
    }
}
