using System;

namespace org.symefen.lumos.Kernel.Messaging.Message
{
    /// <summary>A message that carries any data.</summary>
    [Serializable]
    public class GenericMessage : AbstractMessage
    {
        public const string PARA_UNIQUE_ID = "UniqueID";

        public GenericMessage(string producerID, string messageID, object messageData, string uniqueID = null)
            : base(producerID, messageID)
        {
            MessageData = messageData;
            UniqueID = uniqueID;
        }

        public object MessageData { get; private set; }
    }

    /// <summary>A message that carries a text, marked by a string ID.</summary>
    [Serializable]
    public class GenericStringMessage : AbstractMessage
    {
        public const string PARA_STRING_ID = "StringID";

        public GenericStringMessage(string producerID, string messageID, string stringID, string message)
            : base(producerID, messageID)
        {
            StringID = stringID;
            Message = message;
        }

        public string StringID { get; private set; }
        public string Message { get; private set; }
    }

    /// <summary>Sent when the sessions of the kernel change (a session was added or removed).</summary>
    [Serializable]
    public class SessionMessage : AbstractMessage
    {
        public const string PARA_SESSION_ID = "SessionID";

        public SessionMessage(string producerID, string messageID, string sessionID)
            : base(producerID, messageID)
        {
            SessionID = sessionID;
        }

        public string SessionID { get; private set; }
    }
}
