/*
 * Executor facade for the GUI that raises events for its number, scene list ID, scene count, fader
 * value, name and each of four buttons. It forwards playback commands such as go, stop, flash and
 * pause. It also stores the programmer at an index, filtered by a predicate.
 */
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Executor;

using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.Programmer;
using LumosLIB.Kernel;
using Lumos.GUI.Facade.SceneList;

namespace Lumos.GUI.Facade.Executor
{
    /// <summary>
    /// facade interface for the IGUIExecutor
    /// </summary>
    public interface IExecutorFacade: IGUIExecutor, IExecutorDefaultableParameter, ILookupable, IGUIFacade, IConfigurable, IParametersReloadable
    {
        event FacadeChangedEvent<uint> ExecutorNumberChanged;
        event FacadeChangedEvent<string> SceneListIDChanged;
        event FacadeChangedEvent<int> SceneCountChanged;
        event FacadeChangedEvent<double> FaderValueChanged;
        /// <summary>
        /// the current activity state of a button
        /// </summary>
        event FacadeChangedEvent<bool> Button1ActiveChanged;
        event FacadeChangedEvent<bool> Button2ActiveChanged;
        event FacadeChangedEvent<bool> Button3ActiveChanged;
        event FacadeChangedEvent<bool> Button4ActiveChanged;
        event FacadeChangedEvent<string> NameChanged;

        void go();
        void stop();
        void goBack();
        /// <summary>
        /// Flash, swop, stomp and the four button methods take an active flag instead of acting
        /// once, so the same method is called for both states.
        /// </summary>
        void flash(bool active);
        void swop(bool active);
        void stomp(bool active);
        void pause();
        void pauseBack();
        void button1(bool active);
        void button2(bool active);
        void button3(bool active);
        void button4(bool active);

        void storeProgrammerAtExecutor(int index, ProgrammerFilterPredicate predicate);
        ISceneListFacade SceneList { get; }
    }
}
