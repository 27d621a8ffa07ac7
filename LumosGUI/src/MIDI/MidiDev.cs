namespace Lumos.GUI.MIDI
{
  /// <summary>A MIDI port of this computer: its ID (direction and number) and product name.</summary>
  public class MidiDev
  {
    public DeviceId DeviceID { get; protected set; }

    public string DeviceName { get; protected set; }

    public override string ToString()
    {
      return DeviceName;
    }
  }
}
