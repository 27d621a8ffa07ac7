/*
 * GUI view of a scene list. It gives the list's ID, name and number, its run state and its
 * intensity, fade and speed factors. It holds the ordered scenes with the current and next index.
 * Fixed settings cover go-back, go-to and release times, release and play modes, priority, go-next
 * behavior and visible columns. Parameters are typed by SceneListParameter.
 */
using LumosLIB.Kernel.Scene.Fanning;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Scene;

namespace org.symefen.lumos.Kernel.SceneList
{
    public interface IGUISceneList : ILookupable, IParameterable<SceneListParameter>, IStringParameterable
    {
        string ID { get; }
        string Name { get; set; }
        ESceneListState State { get; }
        double Intensity { get; set; }
        double FadeFactor { get; set; }
        double SpeedFactor { get; set; }
        ReadOnlyCollection<IGUIScene> GUIScenes { get; }
        ESceneListOptions Options { get; }
        uint Number { get; }
        int Index { get; }
        int NextIndex { get; }
        NumericFannedValue GUIGoBackTime { get; }
        NumericFannedValue GUIGoToTime { get; }
        NumericFannedValue GUIReleaseTime { get; }
        ESceneListReleaseMode ReleaseMode { get; }
        ESceneListPlayMode PlayMode { get; }
        sbyte Priority { get; }
        EGoNextBehavior GoNextBehavior { get; }
        ESceneListColumnsVisible ColumnsVisible { get; }
    }
}
