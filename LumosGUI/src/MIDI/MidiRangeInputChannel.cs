/*
 * Concrete MIDI channel whose values range from 0.0 to 1.0, with no automatic graph input type and
 * the base class's default event subscriptions.
 */
using org.symefen.lumos.Kernel.Input.v2;

namespace Lumos.GUI.MIDI
{
  public class MidiRangeInputChannel : MidiInputChannel
  {
    public MidiRangeInputChannel(RuleSet parent, DeviceRule r) : base(parent, r)
    {
    }

    public override EWellKnownInputType AutoGraphIOType => EWellKnownInputType.NONE;

    public override object Min => 0.0;

    public override object Max => 1.0;
  }
}
