/*
 * Scene list facade that drives playback, edits scenes from the programmer and inserts preset,
 * scene list and audio scenes. Kernel events are exposed as settable EventWrapper properties.
 * Name, intensity, fade factor, speed factor and cue collection changes use plain events. Scenes
 * are listed through GUIScenes and looked up by ID.
 */
using System;
using LumosLIB.Kernel;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.SceneList;
using System.Collections.ObjectModel;

using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.Programmer;
using org.symefen.lumos.Kernel.Audio;
using Lumos.GUI.Facade.Scene;

namespace Lumos.GUI.Facade.SceneList
{
    public interface ISceneListFacade : IGUISceneList, IGUISceneListDefaultableParameter, IGUIFacade, IConfigurable, IParametersReloadable, IComparable<ISceneListFacade>
    {
        /// <summary>
        /// These wrappers have setters, unlike the plain events below, so the wrapper instance
        /// itself can be replaced.
        /// </summary>
        EventWrapper<SceneListStoppedEventArgs> SceneListStopped { get; set; }
        EventWrapper<EventArgs> SceneListStarted { get; set; }
        EventWrapper<ScenelistChangedEventArgs> SceneListChanged { get; set; }
        EventWrapper<SceneChangedEventArgs> SceneChanged { get; set; }
        EventWrapper<SceneBypassedEventArgs> SceneBypassed { get; set; }
        EventWrapper<SceneFadeEventArgs> FadeChanged { get; set; }

        ReadOnlyCollection<ISceneFacade> GUIScenes { get; }

        event FacadeChangedEvent<string> NameChanged;
        event FacadeChangedEvent<double> IntensityChanged;
        event FacadeChangedEvent<double> FadeFactorChanged;
        event FacadeChangedEvent<double> SpeedFactorChanged;
        event FacadeChangedEvent<string> CueCollectionChanged;

        void play();
        void stop();
        void pause();
        void goBack();
        void goTo(int index);
        void goNext(int index);
        void go();
        void load(int index);

        /// <summary>
        /// Each programmer operation filters the programmer with the predicate; all but
        /// addProgrammerScene also take the target index.
        /// </summary>
        void insertProgrammerSceneAt(int index, ProgrammerFilterPredicate predicate);
        void mergeProgrammerSceneAt(int index, ProgrammerFilterPredicate predicate);
        void appendProgrammerSceneAt(int index, ProgrammerFilterPredicate predicate);
        void subtractProgrammerSceneAt(int index, ProgrammerFilterPredicate predicate);
        void addProgrammerScene(ProgrammerFilterPredicate predicate);
        void replaceWithProgrammerSceneAt(int index, ProgrammerFilterPredicate predicate);

        /// <summary>
        /// Adds sum scenes without an index or a predicate.
        /// </summary>
        void addSumScene();
        void addPSumScene();

        /// <summary>
        /// Scenes are deleted and moved by ID, while the insertion methods take an index.
        /// </summary>
        void deleteScene(string sceneId);
        void moveScene(string sceneId, int destIndex);

        /// <summary>
        /// inserts a preset into this scenelist
        /// </summary>
        /// <param name="presetId"></param>
        /// <param name="index"></param>
        void insertPresetSceneAt(string presetId, int index);

        /// <summary>
        /// Scene list and audio insertions also take an action value that selects what the inserted
        /// scene does.
        /// </summary>
        void insertScenelistSceneAt(string scenelistId, EScenelistAction action, int index);

        void insertAudioSceneAt(string audioRescourceName, EAudioAction action, int index);

        /// <summary>
        /// reassigns the scene numbers
        /// </summary>
        void reassignSceneNumbers();

        /// <summary>
        /// returns the matching (and hence created) scene facade when managed by this facade
        /// if it isnt managed yet it will return null
        /// 
        /// DUE TO THREADING PROBLEMS THIS METHOD MUST BE RUN IN UI THREAD!
        /// </summary>
        /// <param name="sceneId"></param>
        /// <returns></returns>
        ISceneFacade GetSceneByID(string sceneId);
    }
}
