/*
 * Models a tree of power sources, each with connected devices keyed by ID together with the phase
 * each one is on. AddSubSource and RemoveSubSource keep every child's Parent in step with its
 * parent's list, so a source has at most one parent, and moving a source detaches it from its old
 * parent first. EqualsDeep compares two trees by value, matching children by ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace org.symefen.lumos.Kernel.Electricity
{
    /// <summary>
    /// A power source (e.g. a distribution or a circuit) with its sub-sources and the devices
    /// (consumers) connected to it.
    /// </summary>
    [Serializable]
    public class PowerSource
    {
        private readonly List<PowerSource> _subSources = new List<PowerSource>();
        private readonly Dictionary<string, int> _consumers = new Dictionary<string, int>();

        public PowerSource(string id)
        {
            ID = id;
        }

        public string ID { get; private set; }
        public string Name { get; set; }
        public uint Number { get; set; }
        public uint PossibleAmps { get; set; }
        public uint Voltage { get; set; } = 230;
        /// <summary>
        /// Multiplies amps by voltage as doubles; for example, 16 A at 230 V gives 3680 W, and the
        /// uint product cannot overflow.
        /// </summary>
        public double PossibleWatts { get { return (double)PossibleAmps * Voltage; } }
        public bool Displayed { get; set; }
        public PowerSource Parent { get; private set; }

        public IEnumerable<PowerSource> SubSources { get { return _subSources.AsReadOnly(); } }

        /// <summary>IDs of the connected devices.</summary>
        public IEnumerable<string> Consumers { get { return _consumers.Keys.ToList(); } }

        public bool AddSubSource(PowerSource source)
        {
            // Refuses null, the source itself, and a source that is already a child here,
            // returning false without changing anything.
            if (source == null || source == this || _subSources.Contains(source)) return false;
            // Detaching from the old parent first means the source is never listed under two
            // parents at the same time.
            if (source.Parent != null) source.Parent.RemoveSubSource(source);
            _subSources.Add(source);
            source.Parent = this;
            return true;
        }

        public bool RemoveSubSource(PowerSource source)
        {
            if (source == null || !_subSources.Remove(source)) return false;
            source.Parent = null;
            return true;
        }

        /// <summary>Connects a device; <paramref name="phase"/> is the phase it is on.</summary>
        public bool AddConsumer(string deviceID, int phase)
        {
            // A device connects only once; a second add with the same ID returns false and keeps
            // the first phase.
            if (deviceID == null || _consumers.ContainsKey(deviceID)) return false;
            _consumers[deviceID] = phase;
            return true;
        }

        public bool RemoveConsumer(string deviceID)
        {
            return deviceID != null && _consumers.Remove(deviceID);
        }

        /// <summary>Compares this source and all below it by value.</summary>
        public bool EqualsDeep(PowerSource other)
        {
            if (other == null) return false;
            if (ID != other.ID || Name != other.Name || Number != other.Number || PossibleAmps != other.PossibleAmps
                || Displayed != other.Displayed) return false;
            // Consumers are compared as sets of IDs, so their order does not matter.
            if (!new HashSet<string>(Consumers).SetEquals(other.Consumers)) return false;
            if (_subSources.Count != other._subSources.Count) return false;
            // Once the counts are equal, each child here must have a child there with the same ID
            // that is deep-equal in turn, checked recursively down the tree.
            return _subSources.All(s => other._subSources.Any(o => o.ID == s.ID && s.EqualsDeep(o)));
        }

        /// <summary>
        /// Shows the Name, or the ID when no name is set.
        /// </summary>
        public override string ToString() { return Name ?? ID; }
    }
}
