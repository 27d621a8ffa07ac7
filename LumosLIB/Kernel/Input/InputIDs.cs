/*
 * Defines three serializable identifiers with value equality, each set only in its constructor. A
 * layer ID is an ID plus a session name. A channel ID is a parent layer ID plus a channel name. A
 * listener-entry ID is a listener's InputID plus a metadata name. The composite IDs compare their
 * InputID part through InputID's own equality, so matching session and ID strings are what count.
 */
using System;

namespace org.symefen.lumos.Kernel.Input
{
    /// <summary>Identifies an input layer (or another input owner) within a session.</summary>
    [Serializable]
    public sealed class InputID : IEquatable<InputID>
    {
        public InputID(string id, string sessionName)
        {
            ID = id;
            SessionName = sessionName;
        }

        public string ID { get; private set; }
        public string SessionName { get; private set; }

        public bool Equals(InputID other)
        {
            // Both strings are compared with ==, so a null ID and an empty ID are different.
            return other != null && ID == other.ID && SessionName == other.SessionName;
        }

        public override bool Equals(object obj) { return Equals(obj as InputID); }

        /// <summary>
        /// A null part hashes like "", which keeps equal IDs equal in hash. With part hashes 2 and
        /// 5 the result is 2*397 ^ 5 = 794 ^ 5 = 799; the product wraps in the default unchecked
        /// context.
        /// </summary>
        public override int GetHashCode() { return (ID ?? "").GetHashCode() * 397 ^ (SessionName ?? "").GetHashCode(); }

        /// <summary>
        /// InputID("fader", "s1") prints "s1/fader", and a channel ID prints its layer first, as in
        /// "s1/fader/ch1".
        /// </summary>
        public override string ToString() { return SessionName + "/" + ID; }
    }

    /// <summary>Identifies a channel of an input layer.</summary>
    [Serializable]
    public sealed class InputChannelID : IEquatable<InputChannelID>
    {
        public InputChannelID(InputID parentLayer, string channelID)
        {
            ParentLayer = parentLayer;
            ChannelID = channelID;
        }

        public InputID ParentLayer { get; private set; }
        public string ChannelID { get; private set; }

        public bool Equals(InputChannelID other)
        {
            // object.Equals copes with null parents: two null ParentLayer values match, while one
            // null and one set do not.
            return other != null && Equals(ParentLayer, other.ParentLayer) && ChannelID == other.ChannelID;
        }

        public override bool Equals(object obj) { return Equals(obj as InputChannelID); }

        public override int GetHashCode() { return (ParentLayer == null ? 0 : ParentLayer.GetHashCode()) * 397 ^ (ChannelID ?? "").GetHashCode(); }

        public override string ToString() { return ParentLayer + "/" + ChannelID; }
    }

    /// <summary>Identifies one listener entry (<see cref="MetadataID"/>) of a listener (<see cref="ListenerID"/>, the object that reacts to channels).</summary>
    [Serializable]
    public sealed class InputListenerMetadataID : IEquatable<InputListenerMetadataID>
    {
        public InputListenerMetadataID(InputID listenerID, string metadataID)
        {
            ListenerID = listenerID;
            MetadataID = metadataID;
        }

        public InputID ListenerID { get; private set; }
        public string MetadataID { get; private set; }

        public bool Equals(InputListenerMetadataID other)
        {
            return other != null && Equals(ListenerID, other.ListenerID) && MetadataID == other.MetadataID;
        }

        public override bool Equals(object obj) { return Equals(obj as InputListenerMetadataID); }

        public override int GetHashCode() { return (ListenerID == null ? 0 : ListenerID.GetHashCode()) * 397 ^ (MetadataID ?? "").GetHashCode(); }

        public override string ToString() { return ListenerID + "/" + MetadataID; }
    }
}
