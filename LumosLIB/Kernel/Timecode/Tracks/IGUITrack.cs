/*
 * Describes a timecode track for the GUI, with a read-only ID, name, track type and the string
 * array Childs, plus its TrackParameter values.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.Timecode.Tracks
{
    public interface IGUITrack : ILookupable, IParameterable<TrackParameter>
    {
        string ID { get; }
        string Name { get; }
        ETrackType TrackType { get; }
        string[] Childs { get; }
    }
}
