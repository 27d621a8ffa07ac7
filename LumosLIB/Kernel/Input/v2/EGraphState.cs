/*
 * Declares graph states as flags; Running is zero, so it means that no other flag is set.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Input.v2
{
    [Flags]
    public enum EGraphState
    {
        Running = 0,
        Stopped = 1,
        Blocked = 2,
        Broken = 4
    }
}
