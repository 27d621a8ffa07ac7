/*
 * Adapts a GUI track facade into an executor track for the XNA timecode view, bound to the
 * executor found by the first child ID. The track copies renames of its own facade into Name and
 * renames of the bound executor into ChildName. Rebinding detaches the rename listener from the
 * previous executor before attaching it to the new one.
 */
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks;
using tFacadeChangedEvent = Lumos.GUI.Facade.FacadeChangedEvent<System.Collections.Generic.List<string>>;
using Lumos.GUI.Facade;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.Executor;
using Lumos.GUI.Facade.Timecode.Tracks;
using org.symefen.lumos.Kernel.Executor;

namespace Lumos.GUI.Windows.TimecodePlayer
{
    public class ExecutorTrackFacadeForXNA : ExecutorTrack
    {
        /// <summary>
        /// Listener for Executor.NameChanged
        /// </summary>
        private readonly FacadeChangedEvent<string> _Executor_NameChanged;

        /// <summary>
        /// The executor
        /// </summary>
        public IExecutorFacade Executor { get; private set; } 

        /// <summary>
        /// Inits a new instance of ExecutorTrackFacadeForXNA.
        /// </summary>
        public ExecutorTrackFacadeForXNA(string id, string name, ITrackFacade trackFacade) : base(id, name)
        {
            // Stored once so that the identical delegate can later be removed from a previous
            // executor.
            _Executor_NameChanged = Executor_NameChanged;
            trackFacade.NameChanged += ExecutorTrackFacadeForXNA_NameChanged;
            trackFacade.ChildsChanged += ExecutorTrackFacadeForXNA_ChildsChanged;
            // the executor the track has already
            if (trackFacade.Childs.Length > 0)
                ExecutorTrackFacadeForXNA_ChildsChanged(trackFacade, trackFacade.Childs);
        }

       #region private
       /// <summary>
       /// newValue must hold at least one ID, and only the first is used; the label is read from
       /// the executor at bind time, and later changes arrive through Executor_NameChanged.
       /// </summary>
       private void ExecutorTrackFacadeForXNA_ChildsChanged(object sender, string[] newValue)
        {
            if (Executor != null)
            {
                Executor.NameChanged -= _Executor_NameChanged;
                ChildName = string.Empty; 
            }
            Executor = ConnectionManager.getInstance().GuiSession.GetExecutorByID(newValue[0]);
            Executor.NameChanged += _Executor_NameChanged;
            ChildName = ((IExecutorDefaultableParameter)Executor).Name;
        }

        private void Executor_NameChanged(object sender, string newValue)
        {
            ChildName = newValue;
        }

        private void ExecutorTrackFacadeForXNA_NameChanged(object sender, string newValue)
        {
            Name = newValue;
        }
        #endregion
    }
}
