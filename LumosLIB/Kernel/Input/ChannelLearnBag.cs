using System;

namespace org.symefen.lumos.Kernel.Input
{
    /// <summary>A channel seen while learning, with how far its value moved and whether it can be linked.</summary>
    public class ChannelLearnBag
    {
        public ChannelLearnBag(InputChannelMetadata channel)
        {
            Channel = channel;
        }

        public InputChannelMetadata Channel { get; private set; }
        public object FirstValue { get; set; }
        public object LastValue { get; set; }
        public double Change { get; set; }
        public bool CanLink { get; set; }
    }
}
