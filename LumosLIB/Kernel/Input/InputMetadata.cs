/*
 * Describes input channels, layers and listeners as serializable metadata. Channels and listeners
 * hold child lists and compare by ID alone. Layers hold a flat channel list and keep reference
 * equality, since they override no Equals.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace org.symefen.lumos.Kernel.Input
{
    [Serializable]
    public class InputChannelMetadata
    {
        public InputChannelMetadata(InputChannelID id, string name, bool isInputChannel, IEnumerable<InputChannelMetadata> childs)
        {
            ID = id;
            Name = name;
            IsInputChannel = isInputChannel;
            // ToList copies the given children, so later changes to the caller's sequence are not
            // seen; null becomes an empty list.
            Childs = (childs ?? Enumerable.Empty<InputChannelMetadata>()).ToList();
        }

        public InputChannelID ID { get; private set; }
        public string Name { get; private set; }
        public bool IsInputChannel { get; private set; }
        public IEnumerable<InputChannelMetadata> Childs { get; private set; }

        /// <summary>
        /// Name, IsInputChannel and Childs are ignored here, so two entries with the same ID but
        /// different names are equal and hash alike.
        /// </summary>
        public override bool Equals(object obj) { var o = obj as InputChannelMetadata; return o != null && Equals(ID, o.ID); }
        public override int GetHashCode() { return ID == null ? 0 : ID.GetHashCode(); }
        public override string ToString() { return Name; }
    }

    [Serializable]
    public class InputLayerMetadata
    {
        public InputLayerMetadata(InputID id, string name, IEnumerable<InputChannelMetadata> channels)
        {
            ID = id;
            Name = name;
            Channels = (channels ?? Enumerable.Empty<InputChannelMetadata>()).ToList();
        }

        public InputID ID { get; private set; }
        public string Name { get; private set; }
        public IEnumerable<InputChannelMetadata> Channels { get; private set; }

        public override string ToString() { return Name; }
    }

    [Serializable]
    public class InputListenerMetadata
    {
        public InputListenerMetadata(InputListenerMetadataID id, string name, IEnumerable<InputListenerMetadata> children)
        {
            ID = id;
            Name = name;
            Children = (children ?? Enumerable.Empty<InputListenerMetadata>()).ToList();
            // At first only a leaf can listen: no children gives true, two children give false.
            // The public setter can change it later.
            CanListen = Children.Count() == 0;
        }

        public InputListenerMetadataID ID { get; private set; }
        public string Name { get; private set; }
        public bool CanListen { get; set; }
        public IEnumerable<InputListenerMetadata> Children { get; private set; }

        public override bool Equals(object obj) { var o = obj as InputListenerMetadata; return o != null && Equals(ID, o.ID); }
        public override int GetHashCode() { return ID == null ? 0 : ID.GetHashCode(); }
        public override string ToString() { return Name; }
    }
}
