using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Scene
{
    [Flags]
    public enum ESceneState
    {
        UNKNOWN = 0,
        NONE = 1 << 0,
        PROSPECTIVE = 1 << 1,
        PREPARE = 1 << 2,
        ACTIVE = 1 << 3,
        PAST = 1 << 4,
        WAIT = 1 << 5,
        FADE = 1 << 6,
        loading = 1 << 7,
        loadFade = 1 << 8,
        loaded = 1 << 9,
        waitingToFade = 1 << 10,
        delayed = 1 << 11,
        fading = 1 << 12
    }
}
