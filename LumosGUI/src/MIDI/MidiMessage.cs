using System;

namespace Lumos.GUI.MIDI
{
  /// <summary>
  /// One short MIDI message as it comes from a port: status byte (command and channel) and two
  /// data bytes, packed like the driver delivers them (status in the low byte).
  /// </summary>
  public class MidiMessage
  {
    public MidiMessage(int rawMessage)
    {
      RawMessage = rawMessage;
    }

    public MidiMessage(int command, int channel, int data1, int data2)
      : this((command & 0xF0) | ((channel - 1) & 0x0F) | ((data1 & 0x7F) << 8) | ((data2 & 0x7F) << 16))
    {
    }

    public int RawMessage { get; private set; }

    public int Status => RawMessage & 0xFF;

    /// <summary>The command nibble (0x80 note off, 0x90 note on, 0xB0 control change, ...).</summary>
    public int Command => Status & 0xF0;

    /// <summary>The channel, 1 to 16.</summary>
    public int Channel => (Status & 0x0F) + 1;

    public int Data1 => (RawMessage >> 8) & 0x7F;

    public int Data2 => (RawMessage >> 16) & 0x7F;

    public override string ToString()
    {
      return string.Format("{0:X2} ch{1} {2} {3}", Command, Channel, Data1, Data2);
    }
  }

  /// <summary>A MIDI message and the port it came from or goes to.</summary>
  public class MidiEventArgs : EventArgs
  {
    public MidiEventArgs(DeviceId device, MidiMessage message)
    {
      Device = device;
      Message = message;
    }

    public DeviceId Device { get; private set; }

    public MidiMessage Message { get; private set; }
  }
}
