/*
 * Declares an input layer. A layer exposes its metadata and raises events when one of its channels
 * yields a new value (the sender is that channel), when channels are added or removed, and when
 * its metadata changes.
 */
using System;

namespace org.symefen.lumos.Kernel.Input
{
    public delegate void InputChannelValueChanged(IInputChannel sender, object newValue);

    public delegate void InputLayerChannelEvent(IInputLayer sender, object value);

    public delegate void InputLayerEvent(IInputLayer sender, EventArgs args);

    public interface IInputLayer
    {
        InputLayerMetadata Metadata { get; }

        /// <summary>A channel of the layer produced a new value.</summary>
        event InputChannelValueChanged Changed;
        event InputLayerChannelEvent ChannelAdded;
        event InputLayerChannelEvent ChannelRemoved;
        event InputLayerEvent MetadataChanged;
    }
}
