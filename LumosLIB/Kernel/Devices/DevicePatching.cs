/*
 * Keeps an ordered list of device IDs with no nulls and no duplicates. The constructor and
 * AddPatches share one filter, and callers only ever see a read-only view of the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace org.symefen.lumos.Kernel.Devices
{
    /// <summary>The devices a device parameter is patched to (by device ID, each once, in the order added).</summary>
    [Serializable]
    public class DevicePatching
    {
        private readonly List<string> patches = new List<string>();

        public DevicePatching(IEnumerable<string> deviceIds)
        {
            AddPatches(deviceIds);
        }

        public IEnumerable<string> AllPatches
        {
            get { return patches.AsReadOnly(); }
        }

        public void AddPatches(IEnumerable<string> deviceIds)
        {
            // Null input adds nothing, and null or already-present IDs are skipped, so first-seen
            // order is kept; for example, adding a, b, a gives a, b.
            foreach (string id in deviceIds ?? Enumerable.Empty<string>())
                if (id != null && !patches.Contains(id))
                    patches.Add(id);
        }

        /// <summary>
        /// Joins the IDs with a comma and a space, e.g. "a, b"; the result is an empty string when
        /// there are no patches.
        /// </summary>
        public override string ToString()
        {
            return string.Join(", ", patches);
        }
    }
}
