using System;

namespace Lumos.GUI.MIDI
{
    /// <summary>
    /// Turns incoming MIDI into a value and can send MIDI back out.
    /// </summary>
    public interface IProcessable
    {
        event EventHandler<MidiEventArgs> MidiMessageSend;

        /// <summary>
        /// transforms received midi messages into their final value.
        /// the value can always be obtained using the value property
        /// </summary>
        /// <param name="m"></param>
        void Process(MidiMessage m);

        /// <summary>
        /// Holds the value from the most recent Process call.
        /// </summary>
        double Value { get; }
    }
}
