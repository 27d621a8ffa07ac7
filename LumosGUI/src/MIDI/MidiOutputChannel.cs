using org.symefen.lumos.Kernel.Input.v2;
using org.symefen.lumos.Kernel.Naming;
using LumosLIB.Kernel;

namespace Lumos.GUI.MIDI
{
  /// <summary>
  /// Input sink over one DeviceRule: values the input graph hands to it go out to the controller
  /// through the rule. Display name and category follow renames of the rule and its rule set.
  /// </summary>
  public abstract class MidiOutputChannel : AbstractInputSink
  {
    public DeviceRule Rule;
    public RuleSet Parent;

    protected MidiOutputChannel(RuleSet parent, DeviceRule rule) : base(rule.GUID, rule.Name, new ParameterCategory("MIDI", "Midi"))
    {
      Parent = parent;
      Rule = rule;
      rule.NameChanged += HandleNameChanged;
      parent.NameChanged += HandleRSNameChanged;
    }

    public override bool UpdateValue(object newValue)
    {
      return Rule.SendValue(newValue);
    }

    protected override void DisposeHook(bool disposing)
    {
      Rule.NameChanged -= HandleNameChanged;
      Parent.NameChanged -= HandleRSNameChanged;
      base.DisposeHook(disposing);
    }

    protected override ParameterCategory CategoryHook()
    {
      return new ParameterCategory("MIDI", "Midi", new ParameterCategory(Parent.GUID, Parent.Name));
    }

    protected override string DisplayNameHook()
    {
      return Rule.Name;
    }

    private void HandleNameChanged(object sender, System.EventArgs ea)
    {
      OnPropertyChanged(new PropertyChangedEventArgs("DisplayName", null));
    }

    private void HandleRSNameChanged(object sender, System.EventArgs ea)
    {
      OnPropertyChanged(new PropertyChangedEventArgs("Category", null));
    }
  }
}
