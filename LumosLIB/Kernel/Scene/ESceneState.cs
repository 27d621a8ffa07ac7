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
        // The cue grid's spellings of the same states (SceneListEditor2 sets them, the progress cell paints the ones above):
        // a cue being loaded or loaded is prepared, a cue that runs is active, waiting for its delay or fading.
        loading = ACTIVE,
        loadFade = PREPARE,
        loaded = PREPARE,
        waitingToFade = WAIT,
        delayed = WAIT,
        fading = FADE
    }
}
