/*
 * Lists the three playback states a timecode reports: stopped, playing or paused.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Timecode
{
    public enum ETimecodeState : uint { STOPPED, PLAYING, PAUSED }
}
