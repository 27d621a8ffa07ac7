/*
 * Base for audio managers: combines the manager-and-service base with IAudioManager and leaves
 * AudioMetadata to subclasses; WAVE and FFT are name constants.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Run;

namespace org.symefen.lumos.Kernel.Audio
{
    public abstract class AbstractAudioManager : AbstractManagerAndService, IAudioManager
    {
        public const string WAVE = "WAVE";
        public const string FFT = "FFT";

        public abstract ReadOnlyCollection<AudioMetadata> AudioMetadata { get; }
    }
}
