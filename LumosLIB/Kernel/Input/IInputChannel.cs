/*
 * Declares an input channel: its ID, name, metadata and an event for value changes.
 */
namespace org.symefen.lumos.Kernel.Input
{
    public interface IInputChannel
    {
        InputChannelID ID { get; }

        string Name { get; }

        InputChannelMetadata Metadata { get; }

        event InputChannelValueChanged Changed;
    }
}
