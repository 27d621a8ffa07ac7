/*
 * A MIDI output channel for buttons that reports the Push input type and a boolean value range.
 */
namespace Lumos.GUI.MIDI
{
    public class ButtonOutputChannel : MidiOutputChannel
    {
        public ButtonOutputChannel(RuleSet parent, DeviceRule d) : base(parent, d) { }
        public override org.symefen.lumos.Kernel.Input.v2.EWellKnownInputType AutoGraphIOType
        {
            get
            {
                return org.symefen.lumos.Kernel.Input.v2.EWellKnownInputType.Push;
            }
        }
        /// <summary>
        /// With Min false and Max true, the range holds only the two states off and on, with no
        /// values in between.
        /// </summary>
        public override object Min
        {
            get
            {
                return false;
            }
        }

        public override object Max
        {
            get
            {
                return true;
            }
        }
    }
}
