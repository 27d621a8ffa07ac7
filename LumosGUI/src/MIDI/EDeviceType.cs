/*
 * Direction of a MIDI device: input or output.
 */
namespace Lumos.GUI.MIDI
{
    public enum EDeviceType
    {
       In,
       Out
    }
}
