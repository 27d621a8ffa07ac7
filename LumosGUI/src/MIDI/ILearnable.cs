/*
 * Learning is started, fed MIDI messages through TryLearnMessage, or cancelled.
 */
using System;

namespace Lumos.GUI.MIDI
{
    public interface ILearnable
    {
        event EventHandler LearningFinished;

        string LearnStatus { get; }

        void BeginLearn();

        void CancelLearn();

        bool TryLearnMessage(MidiMessage m);
    }
}
