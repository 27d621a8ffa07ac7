/*
 * Adapts a GUI track facade into a cue-list track for the XNA timecode view, bound to one scene
 * list looked up by the first child ID. On each rebind, the previous list's listeners and cues are
 * dropped before the new list is fetched, subscribed to and loaded. Cues are CueFacadeForXNA
 * wrappers that mirror a scene's name and its delay, fade and start times. loadCues adds only
 * scenes whose ID no cue holds yet, so it can run again whenever the list's cue collection
 * changes.
 */
using Lumos.GUI.Connection;
using Lumos.GUI.Facade;
using Lumos.GUI.Facade.Scene;
using Lumos.GUI.Facade.SceneList;
using Lumos.GUI.Facade.Timecode.Tracks;
using org.symefen.lumos.Kernel.Executor;
using org.symefen.lumos.Kernel.Scene;
using org.symefen.lumos.Kernel.SceneList;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks.Cuelist;
using System;
using System.Collections.Generic;
using System.Linq;
using tFacadeChangedEvent = Lumos.GUI.Facade.FacadeChangedEvent<System.Collections.Generic.List<string>>;

namespace Lumos.GUI.Windows.TimecodePlayer
{
    public class CuelistTrackFacadeForXNA : CuelistTrack
    {
        /// <summary>
        /// Listener for _Scenelist.NameChanged
        /// </summary>
        private readonly FacadeChangedEvent<string> _Scenelist_NameChanged;

        private ITrackFacade trackFacade;

        /// <summary>
        /// The scenelist
        /// </summary>
        public ISceneListFacade Scenelist { get; private set; } 

        /// <summary>
        /// Inits a new instance of CuelistTrackFacadeForXNA.
        /// </summary>
        public CuelistTrackFacadeForXNA(string id, string name, ITrackFacade trackFacade) : base(id, name)
        {
            this.trackFacade = trackFacade;
            trackFacade.NameChanged += CuelistTrackFacadeForXNA_NameChanged;
            trackFacade.ChildsChanged += CuelistTrackFacadeForXNA_ChildsChanged;
            // The listener is kept in a field so that the same delegate instance is passed to both
            // += and -= on the scene list.
            _Scenelist_NameChanged = Scenelist_NameChanged;
            // the scene list the track has already
            if (trackFacade.Childs.Length > 0)
                CuelistTrackFacadeForXNA_ChildsChanged(trackFacade, trackFacade.Childs);
        }

       #region private
       /// <summary>
       /// Only newValue[0] is used, so the array must hold at least one ID; the constructor checks
       /// this before making its own call.
       /// </summary>
       private void CuelistTrackFacadeForXNA_ChildsChanged(object sender, string[] newValue)
        {
            if (Scenelist != null)
            {
                Scenelist.NameChanged -= _Scenelist_NameChanged;
                Scenelist.CueCollectionChanged -= Scenelist_CueCollectionChanged;
                // Clearing the label and all cues first keeps cues of the old list from mixing
                // with those of the new one.
                ChildName = string.Empty;
                RemoveAllCues();
            }
            Scenelist = ConnectionManager.getInstance().GuiSession.GetSceneListByID(newValue[0]);
            Scenelist.NameChanged += _Scenelist_NameChanged;
            // This subscription is undone when the track rebinds, so an earlier list does not
            // stay attached.
            Scenelist.CueCollectionChanged += Scenelist_CueCollectionChanged;
            ChildName = Scenelist.Name;
            loadCues();
        }

        private void loadCues()
        {
            // Scenes are matched by ID against the existing wrappers: with cues A and B present
            // and scenes A, B and C in the list, only C is added, so repeated calls never
            // duplicate a cue.
            var missing = Scenelist.GUIScenes.Where(s => !Cues.OfType<CueFacadeForXNA>().Any(c => string.Equals(c.ID, s.ID)));
            foreach (SceneFacade cue in missing)
            {
                AddNewCue(new CueFacadeForXNA(cue));
            }
        }

        private void Scenelist_CueCollectionChanged(object sender, string newValue)
        {
            loadCues();
        }

        private void Scenelist_NameChanged(object sender, string newValue)
        {
            ChildName = newValue;
        }

        private void CuelistTrackFacadeForXNA_NameChanged(object sender, string newValue)
        {
            Name = newValue;
        }
        #endregion

        /// <summary>
        /// Enabled maps onto Off inverted: setting Enabled to true sets Off to
        /// false.
        /// </summary>
        public bool Enabled
        {
            get { return !Off; }
            set
            {
                Off = !value;
            }
        }


        private class CueFacadeForXNA : Cue
        {
            private ISceneFacade _facade;
            public readonly string ID;
            /// <summary>
            /// The name and scene index are copied into the base cue, and the facade is kept so
            /// that later property changes can be reread.
            /// </summary>
            public CueFacadeForXNA(ISceneFacade facade) : base(facade.Name, facade.SceneIndex)
            {
                ID = facade.ID;
                _facade = facade;
                // Absolute times are taken as whole milliseconds and stored as ticks: 1500 becomes
                // 1.5 s, which is 15,000,000 ticks; any fraction is cut off by the int cast.
                Delay = new TimeSpan(0, 0, 0, 0, (int)_facade.AbsoluteDelayTime).Ticks;
                Fade = new TimeSpan(0, 0, 0, 0, (int)_facade.AbsoluteFadeTime).Ticks;
                Start = new TimeSpan(0, 0, 0, 0, (int)_facade.AbsoluteStartTime).Ticks;
                facade.NameChanged += facade_NameChanged;
                _facade.PropertyChanged += facade_PropertyChanged;
            }

         

            private void facade_NameChanged(object sender, string newValue)
            {
                Name = newValue;
            }

            private void facade_PropertyChanged(object sender, org.symefen.lumos.Kernel.Naming.PropertyChangedEventArgs args)
            {
                // Any property change recomputes all three times, whichever property the event
                // names.
                Delay = new TimeSpan(0, 0, 0, 0, (int)_facade.AbsoluteDelayTime).Ticks;
                Fade = new TimeSpan(0, 0, 0, 0, (int)_facade.AbsoluteFadeTime).Ticks;
                Start = new TimeSpan(0, 0, 0, 0, (int)_facade.AbsoluteStartTime).Ticks;
            }

            
        }
    }
}
