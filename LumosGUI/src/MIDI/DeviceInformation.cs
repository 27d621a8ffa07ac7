using System;
using System.Collections.Generic;
using LumosLIB.Kernel.Log;
using NAudio.Midi;

namespace Lumos.GUI.MIDI
{
  /// <summary>
  /// The MIDI ports of this computer. Start lists them and opens the input ports; every message
  /// that arrives is passed on by MidiMessageReceived. Where the system offers no MIDI (no driver
  /// library), the lists stay empty.
  /// </summary>
  public class DeviceInformation : IDisposable
  {
    private static readonly ILumosLog log = LumosLogger.getInstance(typeof(DeviceInformation));

    private readonly List<MidiDev> inputs = new List<MidiDev>();
    private readonly List<MidiDev> outputs = new List<MidiDev>();
    private readonly List<MidiIn> openInputs = new List<MidiIn>();

    public event EventHandler<MidiEventArgs> MidiMessageReceived;

    public IReadOnlyList<MidiDev> Inputs => inputs;

    public IReadOnlyList<MidiDev> Outputs => outputs;

    public void Start()
    {
      try
      {
        for (int i = 0; i < MidiIn.NumberOfDevices; i++)
        {
          var id = new DeviceId { t = EDeviceType.In, id = i };
          inputs.Add(new MidiInDev(id, MidiIn.DeviceInfo(i).ProductName));
          var midiIn = new MidiIn(i);
          midiIn.MessageReceived += (s, e) => MidiMessageReceived?.Invoke(this, new MidiEventArgs(id, new MidiMessage(e.RawMessage)));
          midiIn.Start();
          openInputs.Add(midiIn);
        }
        for (int i = 0; i < MidiOut.NumberOfDevices; i++)
          outputs.Add(new MidiInDev(new DeviceId { t = EDeviceType.Out, id = i }, MidiOut.DeviceInfo(i).ProductName));
      }
      catch (Exception ex)
      {
        log.Info("No MIDI ports available: {0}", ex.Message);
      }
    }

    public void Dispose()
    {
      foreach (var midiIn in openInputs)
      {
        try
        {
          midiIn.Stop();
          midiIn.Dispose();
        }
        catch (Exception ex)
        {
          log.Warn("Unable to close a MIDI input: {0}", ex.Message);
        }
      }
      openInputs.Clear();
      inputs.Clear();
      outputs.Clear();
    }

    /// <summary>A port as listed (not opened for output).</summary>
    private class MidiInDev : MidiDev
    {
      public MidiInDev(DeviceId id, string name)
      {
        DeviceID = id;
        DeviceName = name;
      }
    }
  }
}
