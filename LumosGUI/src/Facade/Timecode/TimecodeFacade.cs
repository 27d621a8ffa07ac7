/*
 * Presents one IGUITimecode to the GUI, caching its properties through the base indexer. Each
 * getter returns the cached entry when it holds the expected type; otherwise it reads the wrapped
 * Value, stores the result and returns it. On an exception, reload(e) decides whether the getter
 * retries by calling itself again, and reloadSuccess runs on every exit. Incoming property-changed
 * messages become typed events, and IConfigurable calls are split between timecode parameters and
 * facade parameters.
 */
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.GUISession;
using LumosLIB.Kernel.Log;
using org.symefen.lumos.Kernel.Messaging;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Timecode;
using org.symefen.lumos.Kernel.Timecode.Markers;
using org.symefen.lumos.Kernel.Timecode.Tracks;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;
using LumosLIB.GUI.Facade;

namespace Lumos.GUI.Facade.Timecode
{
    /// <summary>
    /// The generic arguments bind the base class to the wrapped IGUITimecode and to
    /// TimecodeParameter as its own parameter type, which is the type the IConfigurable members
    /// below dispatch on.
    /// </summary>
    public class TimecodeFacade
        : AbstractParameterableFacade<IGUITimecode, TimecodeParameter>, ITimecodeFacade, IConfigurable
    {
        public event FacadeChangedEvent<ETimecodeTimer> TimerChanged;
        public event FacadeChangedEvent<uint> NumberChanged;
        public event FacadeChangedEvent<ReadOnlyCollection<IGUITrack>> TrackListChanged;
        public event FacadeChangedEvent<string> NameChanged;
        public event FacadeParameterChangedEvent<object> ParameterChanged;
        private static readonly ILumosLog log = LumosLogger.getInstance(typeof(TimecodeFacade));

        public TimecodeFacade(IGUITimecode timecode)
            :base(timecode)
        {
        }

        /// <summary>
        /// The facade ID is the timecode ID, so its first use can reach Value through the ID
        /// getter.
        /// </summary>
        protected override String GUIFacadeID
        {
            get
            {
                return ID;
            }
        }

        /// <summary>
        /// Event handlers are dropped on dispose so that subscribers are not kept alive.
        /// TimerChanged is cleared as well.
        /// </summary>
        protected override void DisposeHook()
        {
            base.DisposeHook();
            TimerChanged = null;
            NumberChanged = null;
            TrackListChanged = null;
            NameChanged = null;
            ParameterChanged = null;
        }

        /// <summary>
        /// Cached under the key ID, and a null or non-string entry counts as missing. Each retry
        /// after a successful reload is a fresh call to this getter, which runs the cache check
        /// again.
        /// </summary>
        public String ID
        {
            get
            {
                string value = this["ID"] as string;
                if (value != null) return value;
                try
                {
                    this["ID"] = value = Value.ID;
                    return value;
                }
                catch (Exception e)
                {
                    if (reload(e)) return ID;
                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Only a boxed uint counts as cached. For example, a stored uint 3 returns 3 at once,
        /// while any other type causes a fresh read from Value that overwrites the entry.
        /// </summary>
        public uint Number
        {
            get
            {
                object value = this["TimecodeNumber"];
                if (value is uint) return (uint)value;
                try
                {
                    this["TimecodeNumber"] = value = Value.Number;
                    return (uint)value;
                }
                catch (Exception e)
                {
                    if (reload(e)) return Number;
                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Cached under TimecodeDuration. A stored long such as 5000 is returned without touching
        /// Value.
        /// </summary>
        public long Duration
        {
            get
            {
                object value = this["TimecodeDuration"];
                if (value is long) return (long)value;
                try
                {
                    this["TimecodeDuration"] = value = Value.Duration;
                    return (long) value;
                }
                catch (Exception e)
                {
                    if (reload(e)) return Duration;
                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Once cached, the elapsed time is served from the TimecodeTimeElapsed entry until that
        /// entry is replaced.
        /// </summary>
        public long TimeElapsed
        {
            get
            {
                object value = this["TimecodeTimeElapsed"];
                if (value is long) return (long)value;
                try
                {
                    this["TimecodeTimeElapsed"] = value = Value.TimeElapsed;
                    return (long) value;
                }
                catch (Exception e)
                {
                    if (reload(e)) return TimeElapsed;
                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public ETimecodeState State
        {
            get
            {
                object value = this["TimecodeState"];
                if (value is uint) return (ETimecodeState)value;
                try
                {
                    this["TimecodeState"] = value = Value.State;
                    return (ETimecodeState) value;
                }
                catch (Exception e)
                {
                    if (reload(e)) return State;
                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// The cache holds a copy of Value's track list, and callers receive a read-only wrapper
        /// around it, so they cannot change the cached list.
        /// </summary>
        public ReadOnlyCollection<IGUITrack> GUITracks
        {
            get
            {
                List<IGUITrack> tracks = this["Track"] as List<IGUITrack>;
                if (tracks != null) return tracks.AsReadOnly();
                try
                {
                    // The session is read only so that a connection failure reaches reload.
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    tracks = new List<IGUITrack>(Value.GUITracks);
                    this["Track"] = tracks;
                    return tracks.AsReadOnly();
                }
                catch (Exception e)
                {
                    if (reload(e)) return GUITracks;
                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// Unlike GUITracks, this getter reads nothing from Value: on a cache miss it stores and
        /// returns a new empty list.
        /// </summary>
        public ReadOnlyCollection<IGUIMarker> GUIMarkers
        {
            get
            {
                List<IGUIMarker> markers = this["Marker"] as List<IGUIMarker>;
                if (markers != null) return markers.AsReadOnly();
                try
                {
                    ISessionFacade session = ConnectionManager.getInstance().GuiSession;
                    markers = new List<IGUIMarker>();
                    this["Marker"] = markers;
                    return markers.AsReadOnly();
                }
                catch (Exception e)
                {
                    if (reload(e)) return GUIMarkers;
                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// The setter updates the cache together with the remote write, so a later get returns the
        /// new name without reading Value.
        /// </summary>
        public String Name
        {
            get
            {
                string value = this["TimecodeName"] as string;
                if (value != null) return value;
                try
                {
                    this["TimecodeName"] = value = Value.Name;
                    return value;
                }
                catch (Exception e)
                {
                    if (reload(e)) return Name;
                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }

            set
            {
                try
                {
                    // The cache is updated only after the remote write succeeds. If that write
                    // fails and reload returns false, the exception is thrown.
                    Value.Name = value;
                    this["TimecodeName"] = value;
                }
                catch (Exception e)
                {
                    // The retry assigns the whole value again, which writes to Value and then
                    // updates the cache.
                    if (reload(e)) Name = value;
                    else throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        /// <summary>
        /// The getter accepts only a boxed ETimecodeTimer from the cache. The setter writes Value
        /// before the cache and retries the whole assignment when reload returns true.
        /// </summary>
        public ETimecodeTimer Timer
        {
            get
            {
                object value = this["TimecodeTimer"];
                if (value is ETimecodeTimer) return (ETimecodeTimer)value;
                try
                {
                    this["TimecodeTimer"] = value = Value.Timer;
                    return (ETimecodeTimer) value;
                }
                catch (Exception e)
                {
                    if (reload(e)) return Timer;
                    throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
            set
            {
                try
                {
                    Value.Timer = value;
                    this["TimecodeTimer"] = value;
                }
                catch (Exception e)
                {
                    if (reload(e)) Timer = value; else throw;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        #region IConfigurable

        /// <summary>
        /// The configuration name is the timecode Name, so reading it can trigger a read from
        /// Value.
        /// </summary>
        string IConfigurable.ConfigName
        {
            get { return Name; }
        }

        IEnumerable<GenericParameter> IConfigurable.ConfigParameters
        {
            get { return ConfigParameters; }
        }

        /// <summary>
        /// TimecodeParameter instances go to the base class's own parameter store; any other
        /// GenericParameter is treated as a facade parameter. The set and test members below split
        /// the same way.
        /// </summary>
        object IConfigurable.getConfigParameter(GenericParameter para)
        {
            if (para is TimecodeParameter)
                return getParameter((TimecodeParameter)para);
            else
                return getFacadeParameter(para);
        }

        void IConfigurable.setConfigParameter(GenericParameter para, object value)
        {
            if (para is TimecodeParameter)
                setParameter((TimecodeParameter)para, value);
            else
                setFacadeParameter(para, value);
        }

        bool IConfigurable.testConfigParameter(GenericParameter para, object value)
        {
            if (para is TimecodeParameter)
                return testParameter((TimecodeParameter)para, value);
            else
                return testFacadeParameter(para, value);
        }
        #endregion

        #region Notification

        /// <summary>
        /// The base handler runs first. Then a ParameterChangedMessage raises ParameterChanged with
        /// m.NewValue. For the three named properties, the typed event carries the value read
        /// through the getter after the base handler ran, not m.NewValue; other names raise no
        /// typed event here.
        /// </summary>
        protected override void OnPropertyChangedMessage(PropertyChangedMessage m)
        {
            base.OnPropertyChangedMessage(m);

            if (m is ParameterChangedMessage)
                OnParameterChanged(m.Name, m.NewValue);
 
            switch (m.Name)
            {
                case "TimecodeTimer":
                    OnTimerChanged(Timer);
                    break;
                case "TimecodeNumber":
                    OnNumberChanged(Number);
                    break;
                case "TimecodeName":
                    OnNameChanged(Name);
                    break;
            }
        }

        /// <summary>
        /// Each On method raises its event only when a handler is attached. Because these methods
        /// are virtual, subclasses can override them to change or suppress the raise.
        /// </summary>
        protected virtual void OnTimerChanged(ETimecodeTimer timer)
        {
            if (TimerChanged != null) TimerChanged(this, timer);
        }

        protected virtual void OnNumberChanged(uint timecodeNumber)
        {
            if (NumberChanged != null) NumberChanged(this, timecodeNumber);
        }

        protected virtual void OnTrackListChanged(ReadOnlyCollection<IGUITrack> list)
        {
            if (TrackListChanged != null) TrackListChanged(this, list);
        }

        protected virtual void OnNameChanged(string name)
        {
            if (NameChanged != null) NameChanged(this, name);
        }

        protected virtual void OnParameterChanged(string parameterName, object newValue)
        {
            if (ParameterChanged != null) ParameterChanged(this, parameterName, newValue);
        }
        #endregion
    }

    /// <summary>
    /// Immutable pair of a timecode ID and a change type; both fields are set once in the
    /// constructor.
    /// </summary>
    public class TimecodeChangedEventArgs : EventArgs
    {
        public readonly String ID;
        public readonly AbstractChangedMessage.EChangeType Type;

        public TimecodeChangedEventArgs(String id, AbstractChangedMessage.EChangeType type)
            : base()
        {
            this.ID = id;
            this.Type = type;
        }
    }
}
