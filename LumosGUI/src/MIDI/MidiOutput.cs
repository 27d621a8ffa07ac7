/*
 * Wraps an NAudio output device by index, reading its product name and opening it immediately in
 * the constructor.
 */
using NAudio.Midi;

namespace Lumos.GUI.MIDI
{
  public class MidiOutput : MidiDev
  {
    public MidiOut OutputDevice { get; private set; }

    public MidiOutput(int devId)
    {
      DeviceID = new DeviceId();
      DeviceID.id = devId;
      DeviceID.t = EDeviceType.Out;
      DeviceName = MidiOut.DeviceInfo(devId).ProductName;
      OutputDevice = new MidiOut(DeviceID.id);
    }
  }
}
