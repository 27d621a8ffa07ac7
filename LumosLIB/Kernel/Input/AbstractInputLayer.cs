/*
 * Implements the channel bookkeeping input layers share. Channels live in a locked list; Channels
 * hands out a copy, and Metadata is rebuilt from that copy on every read. Adding a channel
 * subscribes the layer to the channel's Changed event, so channel values come out of the layer's
 * Changed with the channel as sender. Subclasses call AddInputChannel and RemoveInputChannel,
 * which raise ChannelAdded or ChannelRemoved and then MetadataChanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace org.symefen.lumos.Kernel.Input
{
    /// <summary>
    /// An input layer: a named set of channels. Value changes of its channels are passed on through
    /// <see cref="Changed"/>; adding or removing channels changes <see cref="Metadata"/>.
    /// </summary>
    public abstract class AbstractInputLayer : IInputLayer
    {
        private readonly List<IInputChannel> _channels = new List<IInputChannel>();

        /// <summary>
        /// A null id gives a null name; otherwise the name is the id's ID string.
        /// </summary>
        protected AbstractInputLayer(InputID id) : this(id, id == null ? null : id.ID) { }

        protected AbstractInputLayer(InputID id, string name)
        {
            ID = id;
            Name = name;
        }

        public event InputChannelValueChanged Changed;
        public event InputLayerChannelEvent ChannelAdded;
        public event InputLayerChannelEvent ChannelRemoved;
        public event InputLayerEvent MetadataChanged;

        public InputID ID { get; private set; }

        public string Name { get; private set; }

        public IEnumerable<IInputChannel> Channels
        {
            get { lock (_channels) return _channels.ToList(); }
        }

        public InputLayerMetadata Metadata
        {
            // Rebuilt on each read, so two reads return different objects even when nothing
            // changed.
            get { return new InputLayerMetadata(ID, Name, Channels.Select(c => c.Metadata)); }
        }

        protected virtual void AddInputChannel(IInputChannel channel)
        {
            lock (_channels)
            {
                // Null or already present channels return quietly: no event fires and the channel
                // is not subscribed twice.
                if (channel == null || _channels.Contains(channel)) return;
                _channels.Add(channel);
            }
            // Subscribing and raising events happen after the lock is released, so handlers never
            // run while the list is held.
            channel.Changed += OnChannelChanged;
            // Copying the delegate first means a handler removed on another thread cannot leave a
            // null between the check and the call.
            var added = ChannelAdded;
            if (added != null) added(this, channel);
            OnMetadataChanged();
        }

        protected virtual void RemoveInputChannel(IInputChannel channel)
        {
            lock (_channels)
            {
                // A channel that was not in the list is not unsubscribed and raises no event.
                if (channel == null || !_channels.Remove(channel)) return;
            }
            channel.Changed -= OnChannelChanged;
            var removed = ChannelRemoved;
            if (removed != null) removed(this, channel);
            OnMetadataChanged();
        }

        private void OnChannelChanged(IInputChannel sender, object newValue)
        {
            var h = Changed;
            if (h != null) h(sender, newValue);
        }

        protected void OnMetadataChanged()
        {
            var h = MetadataChanged;
            if (h != null) h(this, EventArgs.Empty);
        }
    }
}
