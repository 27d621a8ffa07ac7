/*
 * Describes a timecode as the GUI sees it. It has a read-only ID and number, and a name and timer
 * that can be set. It also gives its duration, elapsed time, playback state and tracks, and
 * exposes TimecodeParameter values through IParameterable.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.Timecode
{
    public interface IGUITimecode : ILookupable, IParameterable<TimecodeParameter>
    {
        string ID { get; }
        string Name { get; set; }
        ETimecodeTimer Timer { get; set; }
        uint Number { get; }
        long Duration { get; }
        long TimeElapsed { get; }
        ETimecodeState State { get; }
        ReadOnlyCollection<Tracks.IGUITrack> GUITracks { get; }
    }
}
