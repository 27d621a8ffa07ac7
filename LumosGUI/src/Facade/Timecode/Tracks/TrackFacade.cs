/*
 * Wraps a timecode track for the GUI, caching its ID, number, child IDs, name, type and options,
 * and exposes it as a configurable object whose parameters split into track-specific and
 * facade-level ones. Getters use the shared pattern: a typed cache hit is returned, otherwise the
 * wrapped track is asked through the interface that declares the member and the result stored.
 * Failures pass to reload, which rethrows or retries. Property-changed messages for the name,
 * track number and children become the matching events, and disposal drops every handler of those
 * events.
 */
using System;
using System.Collections.Generic;
using LumosLIB.GUI.Facade;
using LumosLIB.Kernel;
using LumosLIB.Kernel.Log;
using LumosLIB.Tools;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Timecode;
using org.symefen.lumos.Kernel.Timecode.Tracks;

namespace Lumos.GUI.Facade.Timecode.Tracks
{
    public class TrackFacade : AbstractParameterableFacade<IGUITrack, TrackParameter>, ITrackFacade
    {
        private static readonly ILumosLog log = LumosLogger.getInstance(typeof (TrackFacade));

        public event FacadeChangedEvent<uint> TrackNumberChanged;
        public event FacadeChangedEvent<string[]> ChildsChanged;
        public event FacadeChangedEvent<string> NameChanged;

        public TrackFacade(IGUITrack track)
            : base(track)
        {
        }

        /// <summary>
        /// Uses the cached track ID as the identifier required by the base facade.
        /// </summary>
        protected override string GUIFacadeID
        {
            get { return ID; }
        }

        /// <summary>
        /// Base cleanup runs first; nulling the three events afterwards releases all subscribers so
        /// none is called after disposal.
        /// </summary>
        protected override void DisposeHook()
        {
            base.DisposeHook();
            // Clear my handlers
            TrackNumberChanged = null;
            NameChanged = null;
            ChildsChanged = null;
        }

        public string ID
        {
            get
            {
                string id = this["ID"] as string;
                if (id != null)
                    return id;
                try
                {
                    // ID and Number come from the IGUITimecodeChild view of the track. If Value
                    // does not implement it, the as-cast gives null and the access throws, which
                    // reload then handles like any other failure.
                    this["ID"] = id = (Value as IGUITimecodeChild).ID;
                    return id;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return ID;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public uint Number
        {
            get
            {
                // Cached under the key "TrackNumber", the same name the property-changed message
                // uses for this value.
                object number = this["TrackNumber"];
                if (number is uint)
                    return (uint) number;
                try
                {
                    this["TrackNumber"] = number = (Value as IGUITimecodeChild).Number;
                    return (uint) number;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return Number;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public string[] Childs
        {
            get
            {
                object childs = this["Childs"];
                // A cache hit returns the stored array itself, so every caller shares one instance
                // until the entry changes.
                if (childs is string[])
                    return (string[]) childs;
                try
                {
                    this["Childs"] = childs = Value.Childs;
                    return (string[]) childs;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return Childs;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public string Name
        {
            get
            {
                string s = this["Name"] as string;
                if (s != null)
                    return s;
                try
                {
                    // Name, TrackType and Options are read through the ITrackDefaultableParameter
                    // view of the track.
                    this["Name"] = s = (Value as ITrackDefaultableParameter).Name;
                    return s;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return Name;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public ETrackType TrackType
        {
            get
            {
                // The cache key here is TrackParameter.TRACK_TYPE rather than a string literal
                // like the other properties.
                object t = this[TrackParameter.TRACK_TYPE];
                if (t is ETrackType)
                    return (ETrackType) t;
                try
                {
                    this[TrackParameter.TRACK_TYPE] = t = (Value as ITrackDefaultableParameter).TrackType;
                    return (ETrackType) t;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return TrackType;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public ETrackOptions Options
        {
            get
            {
                object o = this["Options"];
                if (o is ETrackOptions)
                    return (ETrackOptions) o;
                try
                {
                    this["Options"] = o = (Value as ITrackDefaultableParameter).Options;
                    return (ETrackOptions) o;
                }
                catch (Exception e)
                {
                    if (!reload(e))
                        throw;
                    return Options;
                }
                finally
                {
                    reloadSuccess();
                }
            }
        }

        public bool HasOption(ETrackOptions o)
        {
            // True only when every bit of o is set in Options. With Options 0b0101, o 0b0100 gives
            // true, while o 0b0110 masks to 0b0100 and gives false; an o of zero always gives
            // true.
            return (Options & o) == o;
        }


        string IConfigurable.ConfigName
        {
            // The configuration name is the track name, read through the cached Name getter.
            get { return Name; }
        }

        IEnumerable<GenericParameter> IConfigurable.ConfigParameters
        {
            get { return ConfigParameters; }
        }

        object IConfigurable.getConfigParameter(GenericParameter para)
        {
            // Track-specific parameters go to the parameterable base, and any other
            // GenericParameter is treated as a facade parameter; the set and test methods below
            // split the same way.
            if (para is TrackParameter)
                return getParameter((TrackParameter) para);

            return getFacadeParameter(para);
        }

        void IConfigurable.setConfigParameter(GenericParameter para, object value)
        {
            if (para is TrackParameter)
                setParameter((TrackParameter) para, value);
            else
                setFacadeParameter(para, value);
        }

        bool IConfigurable.testConfigParameter(GenericParameter para, object value)
        {
            if (para is TrackParameter)
                return testParameter((TrackParameter) para, value);

            return
                testFacadeParameter(para, value);
        }

        protected override void OnPropertyChangedMessage(PropertyChangedMessage m)
        {
            base.OnPropertyChangedMessage(m);
            // Base handling runs first. Each recognised name raises its event with the value read
            // back through the matching getter, and any other name is ignored.
            switch (m.Name)
            {
                case "Name":
                    OnNameChanged(Name);
                    break;
                case "TrackNumber":
                    OnTrackNumberChanged(Number);
                    break;
                case "Childs":
                    OnChildsChanged(Childs);
                    break;
            }
        }

        protected virtual void OnTrackNumberChanged(uint trackNumber)
        {
            // The null check lets the event be raised safely when nobody has subscribed or after
            // disposal has cleared it.
            if (TrackNumberChanged != null)
                TrackNumberChanged(this, trackNumber);
        }

        protected virtual void OnChildsChanged(string[] trackChildIDs)
        {
            if (ChildsChanged != null)
                ChildsChanged(this, trackChildIDs);
        }

        protected virtual void OnNameChanged(string trackName)
        {
            if (NameChanged != null)
                NameChanged(this, trackName);
        }
    }

    /// <summary>
    /// Used by GUI to fire an event for the TrackManagerFacade when a Track was changed
    /// </summary>
    public class TrackChangedEventArgs : EventArgs
    {
        /// <summary>
        /// The track ID
        /// </summary>
        public readonly string ID;

        /// <summary>
        /// Changed Type, i.e. added or removed
        /// </summary>
        public readonly AbstractChangedMessage.EChangeType Type;

        public TrackChangedEventArgs(string id, AbstractChangedMessage.EChangeType type)
        {
            ID = id;
            Type = type;
        }
    }
}
