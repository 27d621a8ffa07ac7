/*
 * Keeps a single, shared list of XNA-view timecode objects that mirrors the timecodes of the GUI
 * session. While a connection is open, the manager listens to the session's TimecodeChanged event.
 * An added timecode gets a local entry and a subscription to its track-list changes, and a removed
 * one is taken out of the list. Loading a project replays an ADDED event for each session timecode
 * that is not yet mirrored. A track-list change creates XNA track representations only for tracks
 * whose ID the matching timecode does not already hold.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Lumos.GUI.Connection;
using log4net;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Run;
using Lumos.GUI.Run;
using org.symefen.lumos.Kernel.Timecode.Tracks;
using org.symefen.lumos.Kernel.Timecode;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks;
using org.symefen.lumos.XNAViews.TimecodePlayerView;
using System.Xml.Linq;
using org.symefen.lumos.Kernel.Exceptions;
using Lumos.GUI.Facade.Timecode;
using Lumos.GUI.Facade.Timecode.Tracks;

namespace Lumos.GUI.Windows.TimecodePlayer
{
    public sealed class TimecodePlayerManager : AbstractManagerAndService, IGuiProjectManager, IGuiManager, IManager
    {
        /// <summary>
        /// Created eagerly, and the constructor is private, so getInstance is the only way to reach
        /// it.
        /// </summary>
        private static readonly TimecodePlayerManager instance = new TimecodePlayerManager();
        private bool initialized = false;

        public static TimecodePlayerManager getInstance()
        {
            return TimecodePlayerManager.instance;
        }

        public ReadOnlyCollection<org.symefen.lumos.XNAViews.TimecodePlayerView.Timecode> Timecodes
        {
            get
            {
                // Each call wraps the internal list in a new read-only view; the view shows later
                // changes to the list, but callers cannot add or remove through it.
                return new ReadOnlyCollection<org.symefen.lumos.XNAViews.TimecodePlayerView.Timecode>(this.timecodes);
            }
        }

        /// <summary>
        /// Internal, so code elsewhere in the assembly can change the list without going through
        /// the events.
        /// </summary>
        internal readonly IList<org.symefen.lumos.XNAViews.TimecodePlayerView.Timecode> timecodes = new List<org.symefen.lumos.XNAViews.TimecodePlayerView.Timecode>();

        /// <summary>
        /// Privater Kontruktor um direkte Instanzerzeugung durch andere Klassen zu verhindern
        /// </summary>
        private TimecodePlayerManager() {}

        void IManager.initialize()
        {
            // Only sets the flag that IsInitialized reports.
            initialized = true;
        }

        void IManager.shutdown()
        {
            this.initialized = false;
        }

        /// <summary>
        /// This subscription pairs with the unsubscription in connectionClosing; a second
        /// subscription without one in between would make each change run twice.
        /// </summary>
        void IGuiProjectManager.connectionEstablished(LumosGUIIOContext context)
        {
            var session = Lumos.GUI.Connection.ConnectionManager.getInstance().GuiSession;
            if (session != null)
            {
                session.TimecodeChanged += onTimecodeChanged;
            }
        }

        void IGuiProjectManager.connectionClosing(LumosGUIIOContext context)
        {
            var session = Lumos.GUI.Connection.ConnectionManager.getInstance().GuiSession;
            if (session != null)
            {
                session.TimecodeChanged -= onTimecodeChanged;
            }
        }

        /// <summary>
        /// Skipping IDs that are already mirrored keeps the ADDED branch's duplicate check from
        /// throwing on a reload.
        /// </summary>
        void IGuiProjectManager.loadProject(LumosGUIIOContext context)
        {
            // The timecodes the project brings along are mirrored like added ones.
            foreach (var t in ConnectionManager.getInstance().GuiSession.Timecodes)
                if (timecodes.All(c => !string.Equals(c.ID, t.ID)))
                    onTimecodeChanged(this, new TimecodeChangedEventArgs(t.ID, AbstractChangedMessage.EChangeType.ADDED));
        }

        void IGuiProjectManager.closeProject(LumosGUIIOContext context)
        {
            // Nichts zu tun...           
        }

        void IGuiProjectManager.saveProject(LumosGUIIOContext context)
        {
            // Nichts zu tun...            
        }

        ReadOnlyCollection<Type> IManager.ManagerDependencies
        {
            get
            {
                // ConnectionManager is the only dependency, and a new list is built on each read.
                List<Type> result = new List<Type>();
                result.Add(typeof(Lumos.GUI.Connection.ConnectionManager));
                return result.AsReadOnly();
            }
        }

        bool IGuiProjectManager.Dirty
        {
            // Always false, so this manager never asks for the project to be saved.
            get { return false; }
        }

        string IManager.ManagerName
        {
            get { return "TimecodePlayerManager"; }
        }

        bool IManager.IsInitialized
        {
            get { return this.initialized; }
        }

        void onTimecodeChanged(object sender, Lumos.GUI.Facade.Timecode.TimecodeChangedEventArgs e)
        {
            org.symefen.lumos.XNAViews.TimecodePlayerView.Timecode tc = null;
            switch (e.Type)
            {
                case AbstractChangedMessage.EChangeType.ADDED:
                    var newtimecode = ConnectionManager.getInstance().GuiSession.GetTimecodeByID(e.ID);
                    // The facade lookup runs before this duplicate check, and an ID that is
                    // already mirrored throws NotAllowedException.
                    if (timecodes.FirstOrDefault(t => string.Equals(t.ID, e.ID)) != null) throw new NotAllowedException("There is already one Timecode registerd with this ID.");

                    // The local entry gets the facade's ID and name.
                    tc = new org.symefen.lumos.XNAViews.TimecodePlayerView.Timecode(newtimecode.ID, newtimecode.Name);

                    newtimecode.TrackListChanged += onTrackListChanged;

                    // Timecode tatsächlich hinzufügen
                    timecodes.Add(tc);
                    // onTrackListChanged finds the local timecode through Timecodes.First, so the
                    // entry must already be in the list; if this call came before the Add, First
                    // would throw InvalidOperationException.
                    onTrackListChanged(newtimecode, newtimecode.GUITracks);
                    break;
                case AbstractChangedMessage.EChangeType.REMOVED:
                    // Timecode finden und entfernen
                    tc = timecodes.FirstOrDefault(t => string.Equals(t.ID, e.ID));
                    // Removing an ID that is not in the list throws instead of passing silently.
                    if (tc == null) throw new NotAllowedException("There is no Timecode registerd with this ID.");
                    timecodes.Remove(tc);
                    break;
                // Modifications are ignored, so a mirrored timecode keeps the name it was created
                // with.
                case AbstractChangedMessage.EChangeType.MODIFIED:
                    break;
            }
        }

        /// <summary>
        /// The sender has to be a TimecodeFacade for the cast to work. Tracks are only added: if
        /// the local timecode holds A and B and the list brings A, B and C, only C is created, and
        /// tracks absent from the list stay.
        /// </summary>
        void onTrackListChanged(object sender, ReadOnlyCollection<IGUITrack> list)
        {
            var timecodeFacade = (TimecodeFacade)sender;
            var timecode = TimecodePlayerManager.getInstance().Timecodes.First(t => string.Equals(t.ID, timecodeFacade.ID));
            
            foreach (var track in list)
            {
                // Wenn der Track noch nicht bekannt ist
                if (timecode.Tracks.FirstOrDefault(t => string.Equals(t.ID, track.ID)) == null)
                {
                    //und zu Timecode hinzufügen
                    timecode.AddTrackToTimecode(createTrack(track));
                }
            }
        }

        /// <summary>
        /// Each known type wraps the GUI track in a new TrackFacade; for any other track type the
        /// method returns null.
        /// </summary>
        AbstracktTrackBase createTrack(IGUITrack track)
        {
            AbstracktTrackBase trackFacade = null;
            // Trackrepresentation für den XNA View wird Erstellt
            switch (track.TrackType)
            {
                case ETrackType.AUDIOTRACK:
                    trackFacade = new AudioTrackFacadeForXNA(track.ID, track.Name, new TrackFacade(track));
                    break;
                case ETrackType.EXECUTORTRACK:
                    trackFacade = new ExecutorTrackFacadeForXNA(track.ID, track.Name, new TrackFacade(track));
                    break;
                case ETrackType.CUELISTTRACK:
                    trackFacade = new CuelistTrackFacadeForXNA(track.ID, track.Name, new TrackFacade(track));
                    break;
            }

            return trackFacade;
        }

        void removeTrack(string TrackID)
        {
            lock (this)
            {
                AbstracktTrackBase trackFacade = null;
            }
        }
    }
}
