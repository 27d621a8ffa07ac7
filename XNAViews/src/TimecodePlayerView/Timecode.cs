/*
 * Holds a timecode's tracks and markers, which get graphics resources from a parent
 * TimecodePlayerView. Children added before a parent is assigned stay uninitialized until
 * Inittilaize sets the parent and initializes each child whose Initialized is false; children
 * added afterwards are initialized as they are added. Play and Stop switch between play and edit
 * mode, and selection reads as None while playing. Dispose disposes tracks, then markers, then
 * calls the OnDispose hook.
 */
using System;
using LumosLIB.Kernel.Log;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework.Content;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tools;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Tracks;
using org.symefen.lumos.XNAViews.TimecodePlayerView.Marker;

namespace org.symefen.lumos.XNAViews.TimecodePlayerView
{
    public class Timecode : IDisposable
    {
        // ReSharper disable once InconsistentNaming
        public readonly string ID;

        #region init

        private static readonly ILumosLog log = LumosLogger.getInstance<Timecode>();
        protected bool _initialized = false;
        private EMode mode = EMode.Edit;
        private ESelectionMode selectionMode = ESelectionMode.None;

        public Timecode(string id, string name = "")
        {
            ID = id;
            Name = name;
        }

        public TimecodePlayerView Parent { get; private set; }
        /// <summary>
        /// These accessors dereference Parent without a null check, so they throw until Inittilaize
        /// has set a parent.
        /// </summary>
        public GraphicsDevice GraphicsDevice => Parent.GraphicsDevice;
        public BasicEffect BasicEffect => Parent.BasicEffect;
        internal ContentManager ContentManager => Parent.ContentManager;
        internal Texture2D SimpleTexture => Parent.SimpleTexture;
        public bool Initialized => Parent != null && _initialized;

        public string Name { get; private set; }

        public TimeSpan TimeDuration
        {
            // The duration is the longest TotalLength among the tracks; tracks of 30 s and 45 s
            // give 45 s, and no tracks give zero.
            get
            {
                if (tracks.Count != 0)
                    return tracks.Max(t => t.TotalLength);
                return TimeSpan.Zero;
            }
        }

        public EMode Mode
        {
            get { return mode; }
            private set
            {
                mode = value;
                // Runs after every assignment, even when the same mode is set again.
                OnModeChanged();
            }
        }

        public ESelectionMode SelectionMode
        {
            // In Play mode the stored selection is hidden and writes are dropped, so a selection
            // made in Edit mode shows again after Stop.
            get { return Mode == EMode.Play ? ESelectionMode.None : selectionMode; }
            set { if (Mode != EMode.Play) selectionMode = value; }
        }

        public void Inittilaize(TimecodePlayerView parent)
        {
            Parent = parent;
            // A child whose Init threw keeps Initialized false and is retried on a later call,
            // while already initialized children are skipped.
            Tracks.Where(t => !t.Initialized)
                .ToList()
                .ForEach(t => t.Initialize(this));

            Markers.Where(t => !t.Initialized)
                .ToList()
                .ForEach(t => t.Initialize(this));

            _initialized = true;
        }

        #endregion

        #region Sequences

        public abstract class ITimecodeChild : IDisposable
        {
            protected ITimecodeChild()
            {
            }

            protected abstract void Init();

            #region base

            public TimecodePlayerView ParentView => Parent?.Parent;

            public Timecode Parent { get; private set; }
            public GraphicsDevice GraphicsDevice => Parent?.GraphicsDevice;
            public BasicEffect BasicEffect => Parent?.BasicEffect;
            internal Texture2D SimpleTexture => Parent?.SimpleTexture;
            internal ContentManager ContentManager => Parent?.ContentManager;
            protected bool _initialized = false;
            public bool Initialized => Parent != null && _initialized;

            /// <summary>
            /// Init exceptions are logged at debug level and swallowed; Parent stays set but
            /// _initialized stays false, so Initialized reports false.
            /// </summary>
            public void Initialize(Timecode parent)
            {
                try
                {
                    Parent = parent;
                    Init();
                    _initialized = true;
                }
                catch (Exception e)
                {
                    log.Debug("Exception in Initialize: {0}", e, e.Message);
                }
            }

            public void Dispose()
            {
                OnDispose();
            }

            #endregion
            protected virtual void OnDispose()
            {
            }
        }

        // ReSharper disable once MemberCanBePrivate.Local
        private readonly IList<AbstracktTrackBase> tracks = new List<AbstracktTrackBase>();

        /// <summary>
        /// Each read wraps the live list in a new read-only view rather than a copy, so it reflects
        /// later additions.
        /// </summary>
        public ICollection<AbstracktTrackBase> Tracks => new System.Collections.ObjectModel.ReadOnlyCollection<AbstracktTrackBase>(tracks);

        public void AddTrackToTimecode(AbstracktTrackBase track)
        {
            // The Contains check makes adding the same track twice a no-op; a track is initialized
            // here only if this timecode is already initialized, otherwise Inittilaize handles it
            // later.
            lock (tracks)
            {
                if (!tracks.Contains(track))
                {
                    if (Initialized && !track.Initialized)
                        track.Initialize(this);
                    tracks.Add(track);
                }
            }
        }

        // ReSharper disable once MemberCanBePrivate.Local
        private readonly IList<Marker.Marker> markers = new List<Marker.Marker>();

        public ICollection<Marker.Marker> Markers => new System.Collections.ObjectModel.ReadOnlyCollection<Marker.Marker>(markers);

        public void AddMarkerToTimecode(Marker.Marker marker)
        {
            lock (markers)
            {
                // Same rule as for tracks: duplicates are ignored and initialization waits until
                // this timecode is initialized.
                if (!markers.Contains(marker))
                {
                    if (Initialized && !marker.Initialized)
                        marker.Initialize(this);
                    markers.Add(marker);
                }
            }
        }

        #endregion

        public void Play()
        {
            Mode = EMode.Play;
        }

        public void Stop()
        {
            Mode = EMode.Edit;
        }

        /// <summary>
        /// Called by the Mode setter after the new value is stored.
        /// </summary>
        protected virtual void OnModeChanged()
        {
        }

        #region destroy

        public void Dispose()
        {
            // Tracks are disposed before markers and the subclass hook runs last; the lists are
            // not cleared.
            Tracks.ToList().ForEach(t => t.Dispose());
            Markers.ToList().ForEach(t => t.Dispose());
            OnDispose();
        }

        protected virtual void OnDispose()
        {
        }

        #endregion
    }
}
