// Stand-in for the kernel server (Lumos.exe): its timecode manager. The project's timecodes with their tracks
// ("/TimecodeManager/Timecodes", "/TimecodeManager/Timecode/<id>[/Track/<id>]"), the commands createTimecode,
// copyTimecode, deleteTimecode, playTimecode, pauseTimecode and stopTimecode, the TimecodeChanged messages of the
// producer TimecodeManager, and the audio data the GUI's audio tracks read (AUDIO resources "WAVE<file>" and
// "FFT<file>": the data of the AUDIO resource <file>). Playing only runs the timecode's clock; nothing is output.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Xml.Linq;
using LumosLIB.Tools.AudioTools;
using org.symefen.lumos.Kernel.Audio;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Naming;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Timecode;
using org.symefen.lumos.Kernel.Timecode.Tracks;

namespace Lumos.Kernel.StandIn
{
    public sealed partial class KernelCommands
    {
        partial void RegisterTimecodes()
        {
            MessagesByProducer[KernelTimecodes.PRODUCER] = new[] { KernelTimecodes.TIMECODE_CHANGED };
            Func<KernelTimecodes> timecodes = () =>
            {
                KernelProject project = server.ProjectManager.CurrentProject;
                if (project == null)
                    throw new NotAllowedException("There is no project");
                return project.Part(() => new KernelTimecodes(server, project));
            };
            AddLookup("/TimecodeManager/Timecodes", (s, p) => server.ProjectManager.CurrentProject == null ? null : timecodes().All.Cast<IGUITimecode>().ToArray());
            AddLookupBelow(KernelTimecode.FQN_PREFIX, (s, rest, p) => timecodes().Find(KernelTimecode.FQN_PREFIX + rest));
            AddCommand("createTimecode", false, Params(), (s, p) => timecodes().Create(null).ID);
            AddCommand("copyTimecode", false, Params("timecodeID", typeof(string)), (s, p) => timecodes().Copy(Arg<string>(p, 0)).ID);
            AddCommand("deleteTimecode", true, Params("timecodeID", typeof(string)), (s, p) => { timecodes().Delete(Arg<string>(p, 0)); return null; });
            AddCommand("playTimecode", true, Params("timecodeID", typeof(string)), (s, p) => { timecodes().Get(Arg<string>(p, 0)).SetState(ETimecodeState.PLAYING); return null; });
            AddCommand("pauseTimecode", true, Params("timecodeID", typeof(string)), (s, p) => { timecodes().Get(Arg<string>(p, 0)).SetState(ETimecodeState.PAUSED); return null; });
            AddCommand("stopTimecode", true, Params("timecodeID", typeof(string)), (s, p) => { timecodes().Get(Arg<string>(p, 0)).SetState(ETimecodeState.STOPPED); return null; });
            server.ResourceManager.registerResourceProvider(new KernelAudioDataProvider(server.ResourceManager));
            ProjectFile.AddSection("Timecodes",
                project => new XElement("Timecodes", project.Part(() => new KernelTimecodes(server, project)).All.Select(t => t.ToXml())),
                (project, element) => project.Part(() => new KernelTimecodes(server, project)).Read(element));
        }
    }

    /// <summary>The timecodes of one project.</summary>
    public sealed class KernelTimecodes
    {
        public const string PRODUCER = "TimecodeManager";
        public const string TIMECODE_CHANGED = "TimecodeChanged";

        private readonly KernelServer server;
        private readonly KernelProject project;
        private readonly List<KernelTimecode> timecodes = new List<KernelTimecode>();

        internal KernelTimecodes(KernelServer server, KernelProject project)
        {
            this.server = server;
            this.project = project;
        }

        internal KernelTimecode[] All
        {
            get { lock (timecodes) return timecodes.ToArray(); }
        }

        internal KernelTimecode Get(string id)
        {
            KernelTimecode tc = All.FirstOrDefault(t => t.ID == id);
            if (tc == null)
                throw new NotExistingException(id, "There is no timecode " + id);
            return tc;
        }

        /// <summary>A timecode or track by its FQN.</summary>
        internal object Find(string fqn)
        {
            foreach (KernelTimecode tc in All)
            {
                if (tc.FQN == fqn)
                    return tc;
                KernelTrack track = tc.Tracks.FirstOrDefault(t => t.FQN == fqn);
                if (track != null)
                    return track;
            }
            throw new NotExistingException(fqn, "There is nothing under " + fqn);
        }

        /// <summary>A new timecode "Timecode N" with the next free number (with the tracks given).</summary>
        internal KernelTimecode Create(IEnumerable<KernelTrack> tracks)
        {
            KernelTimecode tc;
            lock (timecodes)
            {
                uint number = timecodes.Select(t => t.Number).DefaultIfEmpty(0u).Max() + 1;
                tc = new KernelTimecode(this, Guid.NewGuid().ToString(), "Timecode " + number, number);
                foreach (KernelTrack track in tracks ?? Enumerable.Empty<KernelTrack>())
                    tc.AddTrack(track.TrackType, track.Name, track.Childs);
                timecodes.Add(tc);
            }
            Changed(tc.ID, AbstractChangedMessage.EChangeType.ADDED);
            return tc;
        }

        /// <summary>A copy with the same name and tracks (the GUI names it).</summary>
        internal KernelTimecode Copy(string id)
        {
            KernelTimecode source = Get(id);
            KernelTimecode copy = Create(source.Tracks);
            copy.Name = source.Name;
            return copy;
        }

        internal void Delete(string id)
        {
            KernelTimecode tc = Get(id);
            lock (timecodes)
                timecodes.Remove(tc);
            foreach (string fqn in tc.Tracks.Select(t => t.FQN).Concat(new[] { tc.FQN }))
                server.Publish(new PropertyObjectDisposedMessage("CacheManager", fqn) { FQN = fqn });
            Changed(tc.ID, AbstractChangedMessage.EChangeType.REMOVED);
        }

        internal void Read(XElement element)
        {
            lock (timecodes)
                foreach (XElement e in element.Elements("Timecode"))
                {
                    var tc = new KernelTimecode(this, (string)e.Attribute("ID"), (string)e.Attribute("Name"), (uint)e.Attribute("Number"));
                    foreach (XElement t in e.Elements("Track"))
                        tc.AddTrack((ETrackType)Enum.Parse(typeof(ETrackType), (string)t.Attribute("Type")), (string)t.Attribute("Name"),
                            t.Elements("Child").Select(c => c.Value).ToArray());
                    timecodes.Add(tc);
                }
        }

        internal void Changed(string id, AbstractChangedMessage.EChangeType type)
        {
            project.Dirty = true;
            server.Publish(new TimecodeChangedMessage(PRODUCER, TIMECODE_CHANGED) { ID = id, Type = type });
        }

        internal void PropertyChanged(string fqn, string name, object newValue)
        {
            project.Dirty = true;
            server.Publish(new PropertyChangedMessage("CacheManager", fqn) { FQN = fqn, Name = name, NewValue = newValue });
        }

        internal KernelResourceManager Resources
        {
            get { return server.ResourceManager; }
        }
    }

    public sealed class KernelTimecode : MarshalByRefObject, IGUITimecode
    {
        public const string FQN_PREFIX = "/TimecodeManager/Timecode/";

        private readonly KernelTimecodes owner;
        private readonly List<KernelTrack> tracks = new List<KernelTrack>();
        private readonly Stopwatch clock = new Stopwatch();
        private string name;
        private ETimecodeTimer timer;

        internal KernelTimecode(KernelTimecodes owner, string id, string name, uint number)
        {
            this.owner = owner;
            ID = id;
            this.name = name;
            Number = number;
        }

        public string ID { get; private set; }
        public string FQN { get { return FQN_PREFIX + ID; } }
        public uint Number { get; private set; }
        public ETimecodeState State { get; private set; }
        public event PropertyChangedEvent PropertyChanged;

        /// <exception cref="ArgumentException">for an empty name</exception>
        public string Name
        {
            get { return name; }
            set
            {
                if (string.IsNullOrWhiteSpace(value))
                    throw new ArgumentException("The name of a timecode must not be empty");
                name = value;
                owner.PropertyChanged(FQN, "TimecodeName", value);
            }
        }

        public ETimecodeTimer Timer
        {
            get { return timer; }
            set
            {
                timer = value;
                owner.PropertyChanged(FQN, "TimecodeTimer", value);
            }
        }

        /// <summary>The length of the longest audio track (its files one after the other), in ticks.</summary>
        public long Duration
        {
            get
            {
                return Tracks.Where(t => t.TrackType == ETrackType.AUDIOTRACK)
                    .Select(t => t.Childs.Sum(c => AudioLength(c)))
                    .DefaultIfEmpty(0).Max();
            }
        }

        private long AudioLength(string file)
        {
            byte[] data = owner.Resources.loadResource(EResourceDataType.AUDIO, file);
            if (data == null)
                return 0;
            using (var reader = new WAVEReader(data))
                return reader.Informations.Duration.Ticks;
        }

        /// <summary>The time the timecode ran since it was last stopped, in ticks.</summary>
        public long TimeElapsed
        {
            get { return clock.Elapsed.Ticks; }
        }

        public ReadOnlyCollection<IGUITrack> GUITracks
        {
            get { return Tracks.Cast<IGUITrack>().ToList().AsReadOnly(); }
        }

        internal KernelTrack[] Tracks
        {
            get { lock (tracks) return tracks.ToArray(); }
        }

        internal void AddTrack(ETrackType type, string trackName, string[] childs)
        {
            lock (tracks)
                tracks.Add(new KernelTrack(this, Guid.NewGuid().ToString(), trackName, type, childs, (uint)tracks.Count + 1));
        }

        /// <summary>Play runs the clock on, pause holds it, stop sets it back to 0.</summary>
        internal void SetState(ETimecodeState state)
        {
            if (state == ETimecodeState.PLAYING)
                clock.Start();
            else if (state == ETimecodeState.PAUSED)
                clock.Stop();
            else
                clock.Reset();
            State = state;
            owner.PropertyChanged(FQN, "TimecodeState", state);
        }

        public List<TimecodeParameter> Parameters
        {
            get { return new List<TimecodeParameter>(); }
        }

        public object getParameter(TimecodeParameter parameter)
        {
            throw new NotExistingException(parameter == null ? null : parameter.Name, "A timecode has no parameter " + (parameter == null ? null : parameter.Name));
        }

        public bool setParameter(TimecodeParameter parameter, object value)
        {
            return false;
        }

        public bool testParameter(TimecodeParameter parameter, object value)
        {
            return false;
        }

        internal XElement ToXml()
        {
            return new XElement("Timecode", new XAttribute("ID", ID), new XAttribute("Name", Name), new XAttribute("Number", Number),
                Tracks.Select(t => new XElement("Track", new XAttribute("Type", t.TrackType), new XAttribute("Name", t.Name ?? string.Empty),
                    t.Childs.Select(c => new XElement("Child", c)))));
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>A track of a timecode; its children are audio files (AUDIOTRACK), an executor ID or a scene list ID.</summary>
    public sealed class KernelTrack : MarshalByRefObject, IGUITrack, ITrackDefaultableParameter, IGUITimecodeChild
    {
        private readonly string[] childs;

        internal KernelTrack(KernelTimecode timecode, string id, string name, ETrackType type, string[] childs, uint number)
        {
            ID = id;
            FQN = timecode.FQN + "/Track/" + id;
            Name = name;
            TrackType = type;
            this.childs = childs ?? new string[0];
            Number = number;
        }

        public string ID { get; private set; }
        public string FQN { get; private set; }
        public string Name { get; private set; }
        public ETrackType TrackType { get; private set; }
        public uint Number { get; private set; }
        public ETrackOptions Options { get { return ETrackOptions.NONE; } }
        public event PropertyChangedEvent PropertyChanged;

        public string[] Childs
        {
            get { return (string[])childs.Clone(); }
        }

        public List<TrackParameter> Parameters
        {
            get { return new List<TrackParameter>(); }
        }

        public object getParameter(TrackParameter parameter)
        {
            throw new NotExistingException(parameter == null ? null : parameter.Name, "A track has no parameter " + (parameter == null ? null : parameter.Name));
        }

        public bool setParameter(TrackParameter parameter, object value)
        {
            return false;
        }

        public bool testParameter(TrackParameter parameter, object value)
        {
            return false;
        }

        public override object InitializeLifetimeService()
        {
            return null;
        }
    }

    /// <summary>The audio data an audio track draws: "WAVE&lt;file&gt;" and "FFT&lt;file&gt;" are the data of the AUDIO resource &lt;file&gt;.</summary>
    internal sealed class KernelAudioDataProvider : IResourceProvider
    {
        private readonly KernelResourceManager resources;

        internal KernelAudioDataProvider(KernelResourceManager resources)
        {
            this.resources = resources;
        }

        public string Name
        {
            get { return "Timecode audio data"; }
        }

        private static string File(EResourceDataType type, string name)
        {
            if (type != EResourceDataType.AUDIO || name == null)
                return null;
            foreach (string prefix in new[] { AbstractAudioManager.WAVE, AbstractAudioManager.FFT })
                if (name.StartsWith(prefix, StringComparison.Ordinal) && name.Length > prefix.Length)
                    return name.Substring(prefix.Length);
            return null;
        }

        public bool existsResource(EResourceDataType type, string name)
        {
            string file = File(type, name);
            return file != null && resources.existsResource(EResourceDataType.AUDIO, file);
        }

        public ReadOnlyCollection<LumosDataMetadata> allResources(EResourceDataType type)
        {
            return new List<LumosDataMetadata>().AsReadOnly();
        }

        public byte[] loadResource(EResourceDataType type, string name)
        {
            string file = File(type, name);
            return file == null ? null : resources.loadResource(EResourceDataType.AUDIO, file);
        }
    }
}
