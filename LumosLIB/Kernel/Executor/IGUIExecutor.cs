/*
 * An executor as the GUI sees it: its number, scene list and scene count, fader and actual values,
 * flash, swop and stomp states, and four buttons, each with an active state, a key and a toggle
 * flag. It also exposes fader, flash, intensity priority and option settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;

namespace org.symefen.lumos.Kernel.Executor
{
    public interface IGUIExecutor : IExecutorDefaultableParameter, ILookupable, IParameterable<ExecutorParameter>
    {
        string ID { get; }
        /// <summary>
        /// The new keyword hides the inherited get-only Name with a get-and-set one; through
        /// IExecutorDefaultableParameter only the getter is visible.
        /// </summary>
        new string Name { get; set; }
        uint ExecutorNumber { get; }
        string SceneListID { get; }
        int SceneCount { get; }
        double FaderValue { get; set; }
        double ActualValue { get; set; }
        bool FlashActive { get; }
        bool SwopActive { get; }
        bool StompActive { get; }
        bool Button1Active { get; }
        bool Button2Active { get; }
        bool Button3Active { get; }
        bool Button4Active { get; }
        string Button1Key { get; }
        string Button2Key { get; }
        string Button3Key { get; }
        string Button4Key { get; }
        bool Button1IsToggle { get; }
        bool Button2IsToggle { get; }
        bool Button3IsToggle { get; }
        bool Button4IsToggle { get; }
        /// <summary>
        /// These enums declare no members, so a reader sees zero or cast values here.
        /// </summary>
        EExecutorType ExecutorType { get; }
        EExecutorFaderMode FaderMode { get; }
        EExecutorFaderType FaderType { get; }
        bool SwopProtect { get; }
        double FaderUpperBound { get; }
        int FaderFadeUp { get; }
        int FaderFadeDown { get; }
        EExecutorFlashMode FlashMode { get; }
        double FlashUpperBound { get; }
        int FlashFadeUp { get; }
        int FlashFadeDown { get; }
        EExecutorIntensityPriority IntensityPriority { get; }
        EExecutorOptions Options { get; }
    }
}
