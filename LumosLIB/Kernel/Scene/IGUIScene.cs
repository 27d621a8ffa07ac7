/*
 * GUI view of a scene in a cue list. It adds to the entry container the cue number, comment,
 * trigger, enable and autoprepare switches and TakeFades. It also gives read-only run-time
 * figures: time left, absolute start, fade and delay times, fade progress and the current wait.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Scene.Trigger;

namespace org.symefen.lumos.Kernel.Scene
{
    public interface IGUIScene : IGUIEntryContainer
    {
        SceneNumber GUINumber { get; set; }
        string GUIComment { get; set; }
        TriggerValue GUITriggerValue { get; set; }
        bool GUISceneEnabled { get; set; }
        bool GUIAutoprepareEnabled { get; set; }
        bool TakeFades { get; set; }
        int SceneIndex { get; }
        ESceneType Type { get; }
        long SceneDurationLeft { get; }
        long SceneFadeTimeLeft { get; }
        long SceneDelayTimeLeft { get; }
        long AbsoluteStartTime { get; }
        long AbsoluteFadeTime { get; }
        long AbsoluteDelayTime { get; }
        double FadePercent { get; }
        long MsToWait { get; }
        string WaitText { get; }
        ESceneWaitField LastWaitField { get; }
    }
}
