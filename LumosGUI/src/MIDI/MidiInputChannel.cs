/*
 * Abstract input source that mirrors one DeviceRule inside a RuleSet, taking the rule's GUID and
 * name as identity and copying each rule value change into CurrentValue. Renaming the rule or its
 * rule set raises DisplayName or Category property changes, and DisposeHook detaches all three
 * handlers.
 */
using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Naming;
using LumosLIB.Kernel;

namespace Lumos.GUI.MIDI
{
  public abstract class MidiInputChannel : AbstractInputSource
  {
    public DeviceRule Rule;
    public RuleSet Parent;

    public MidiInputChannel(RuleSet parent, DeviceRule rule, bool registerValueChange = true, bool registerFB = true) : base(rule.GUID, rule.Name, new ParameterCategory("MIDI", "Midi"))
    {
      base.AutofireChangedEvent = true;
      if (registerValueChange)
      {
        // Passing false lets a subclass feed CurrentValue by other means.
        rule.ValueChanged += HandleValueChanged;
      }
      rule.NameChanged += HandleNameChanged;
      parent.NameChanged += HandleRSNameChanged;

      Parent = parent;
      Rule = rule;
    }

    protected override void DisposeHook(bool disposing)
    {
      // Removing a handler that was never added does nothing, so this also holds when
      // registerValueChange was false.
      Rule.ValueChanged -= HandleValueChanged;
      Rule.NameChanged -= HandleNameChanged;
      Parent.NameChanged -= HandleRSNameChanged;
      base.DisposeHook(disposing);
    }

    protected override ParameterCategory CategoryHook()
    {
      // Built on each call, so the nested rule-set category always reflects the rule set's current
      // name.
      return new ParameterCategory("MIDI", "Midi", new ParameterCategory(Parent.GUID, Parent.Name));
    }

    protected override string DisplayNameHook()
    {
      return Rule.Name;
    }

    protected virtual void HandleValueChanged(object sender, ValueChangedEventArgs e)
    {
      CurrentValue = e.newValue;
    }

    protected virtual void HandleNameChanged(object sender, System.EventArgs ea)
    {
      OnPropertyChanged(new PropertyChangedEventArgs("DisplayName", null));
    }

    protected virtual void HandleRSNameChanged(object sender, System.EventArgs ea)
    {
      OnPropertyChanged(new PropertyChangedEventArgs("Category", null));
    }
  }

  public class ValueChangedEventArgs : System.EventArgs
  {
    public double newValue { get; set; }
  }
}
