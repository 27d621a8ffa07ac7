/*
 * Option flags of a scene list, combinable bitwise; NONE sets no option.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.SceneList
{
    [Flags]
    public enum ESceneListOptions
    {
        NONE = 0,
        UPDATE_WITH_FIXTURE_ACTION = 1
    }
}
