/*
 * Exposes, read-only, the name, track type and options a track is described by.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Timecode.Tracks
{
    public interface ITrackDefaultableParameter
    {
        string Name { get; }
        ETrackType TrackType { get; }
        ETrackOptions Options { get; }
    }
}
