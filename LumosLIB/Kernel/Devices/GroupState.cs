/*
 * The property state of a group, which also carries the states of its member devices and a flag
 * saying whether the group is temporary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Kernel;

namespace org.symefen.lumos.Kernel.Devices
{
    [Serializable]
    public class GroupState : DeviceOrGroupState
    {
        public bool Temporary { get; set; }
        public IEnumerable<DeviceState> DeviceStates { get; set; }

        /// <summary>The state of the device with the given ID, or null.</summary>
        public DeviceState this[string deviceID]
        {
            // Searches linearly by ID and returns the first match; it returns null when
            // DeviceStates is null or holds no match.
            get { return DeviceStates == null ? null : System.Linq.Enumerable.FirstOrDefault(DeviceStates, d => d.ID == deviceID); }
        }
    }
}
