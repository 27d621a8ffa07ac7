using System;
using org.symefen.lumos.Kernel.Resource;

namespace Lumos.GUI.MIDI
{
  /// <summary>
  /// One control of a MIDI controller (a key, fader, knob ...) as a rule of a rule set. Concrete
  /// rules are found by the assembly scan (MIDIManager.DeviceRuleTypes) and created by their empty
  /// constructor; they turn messages into values (ValueChanged) and may send values back.
  /// </summary>
  public abstract class DeviceRule : ISave
  {
    private string name;

    protected DeviceRule()
    {
      GUID = Guid.NewGuid().ToString();
      name = MidiTools.GetFriendlyName(GetType());
    }

    public string GUID { get; private set; }

    public string Name
    {
      get { return name; }
      set
      {
        if (name == value) return;
        name = value;
        NameChanged?.Invoke(this, EventArgs.Empty);
      }
    }

    public event EventHandler<ValueChangedEventArgs> ValueChanged;

    public event EventHandler NameChanged;

    protected void OnValueChanged(double value)
    {
      ValueChanged?.Invoke(this, new ValueChangedEventArgs { newValue = value });
    }

    /// <summary>Sends a value to the controller; false if this rule has no output.</summary>
    public virtual bool SendValue(object value)
    {
      return false;
    }

    public virtual void Init(ManagedTreeItem i)
    {
      GUID = i.getValueOrDefault("GUID", GUID);
      name = i.getValueOrDefault("Name", name);
    }

    public virtual void Save(ManagedTreeItem i)
    {
      i.setValue("GUID", GUID);
      i.setValue("Name", Name);
    }
  }
}
