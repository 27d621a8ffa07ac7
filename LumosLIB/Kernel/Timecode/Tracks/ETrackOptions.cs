/*
 * A flag set of track options whose only value is NONE (zero).
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Timecode.Tracks
{
    [Flags]
    public enum ETrackOptions
    {
        NONE = 0
    }
}
