using System;
using System.Collections.Generic;
using System.Linq;

namespace LumosLIB.GUI.Windows.Programmer
{
    /// <summary>Which devices and properties the programmer takes over (sent to the kernel by value).</summary>
    [Serializable]
    public class ProgrammerFilterPredicate
    {
        public ProgrammerFilterPredicate(IEnumerable<string> deviceIDs, IEnumerable<string> propertyIDs)
        {
            DeviceIDs = deviceIDs == null ? null : deviceIDs.ToArray();
            PropertyIDs = propertyIDs == null ? null : propertyIDs.ToArray();
        }

        /// <summary>null: all devices.</summary>
        public string[] DeviceIDs { get; private set; }
        /// <summary>null: all properties.</summary>
        public string[] PropertyIDs { get; private set; }

        public bool Matches(string deviceID, string propertyID)
        {
            return (DeviceIDs == null || DeviceIDs.Contains(deviceID)) && (PropertyIDs == null || PropertyIDs.Contains(propertyID));
        }
    }
}
