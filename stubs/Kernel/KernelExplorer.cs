// Stand-in for the kernel server (Lumos.exe): its dependency lookup "/Dependency/<FQN>", which the project explorer
// asks before it deletes an item. The answer is worked out from what the stand-in stores, through the same lookups
// the GUI uses: the item's name, its sub-items (a device's sub-devices) and the items that refer to it (the groups
// holding a device or group; the executors playing a cue list and the cue list groups holding it). A project file
// ("<resource type>:<name>") is used by nothing the stand-in keeps; a power source's sub-items are its sub-sources.
using System;
using System.Collections.Generic;
using System.Linq;
using org.symefen.lumos.Kernel.Devices;
using org.symefen.lumos.Kernel.Electricity;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Executor;
using org.symefen.lumos.Kernel.Misc;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.SceneList;

namespace Lumos.Kernel.StandIn
{
    public sealed partial class KernelCommands
    {
        partial void RegisterExplorer()
        {
            AddLookupBelow("/Dependency/", (s, fqn, p) => Dependency(s, fqn.StartsWith("/") ? fqn : "/" + fqn));
        }

        private DependencyMetadata Dependency(KernelSession session, string fqn)
        {
            string[] resource = fqn.Substring(1).Split(new[] { ':' }, 2);
            ELumosResourceType resourceType;
            if (resource.Length == 2 && Enum.TryParse(resource[0], out resourceType))
                return new DependencyMetadata { Name = resource[1] };
            string powerSourceID;
            if (After(fqn, "/Electricity/PowerSource/", out powerSourceID))
            {
                PowerSource ps = All<PowerSource>(session, "/Electricity/PowerSources").SelectMany(Sources).FirstOrDefault(c => c.ID == powerSourceID);
                if (ps == null)
                    throw new NotExistingException(fqn, "There is no power source " + powerSourceID);
                var answer = new DependencyMetadata { Name = ps.Name };
                answer.Children.AddRange(ps.SubSources.Select(c => new DependencyMetadata { Name = c.Name }));
                return answer;
            }
            object item = Lookup(session, fqn, new object[0]);
            if (item == null)
                throw new NotExistingException(fqn, "There is nothing under " + fqn);
            var result = new DependencyMetadata { Name = NameOf(item) };

            IGUIDevice device = item as IGUIDevice;
            if (device != null)
                result.Children.AddRange(device.GUISubDevices.Select(d => new DependencyMetadata { Name = d.Name }));
            IGUIDeviceOrGroup deviceOrGroup = item as IGUIDeviceOrGroup;
            if (deviceOrGroup != null)
                result.Dependencys.AddRange(All<IGUIDeviceManager>(session, "/DeviceManager").SelectMany(m => m.GUIDeviceGroups)
                    .Where(g => g.GUIDevicesAndGroups.Any(c => c.ID == deviceOrGroup.ID))
                    .Select(g => new DependencyMetadata { Name = g.Name }));

            IGUISceneList sceneList = item as IGUISceneList;
            if (sceneList != null)
            {
                result.Dependencys.AddRange(All<IGUIExecutor>(session, "/ExecutorManager/Executors")
                    .Where(e => e.SceneListID == sceneList.ID).Select(e => new DependencyMetadata { Name = e.Name }));
                result.Dependencys.AddRange(All<IGUISceneListGroup>(session, "/SceneListManager/SceneListGroups")
                    .Where(g => g.GUISceneLists.Any(c => c.ID == sceneList.ID)).Select(g => new DependencyMetadata { Name = g.Name }));
            }
            return result;
        }

        /// <summary>What the lookup gives, as a list of T (none where the project has none).</summary>
        private IEnumerable<T> All<T>(KernelSession session, string path)
        {
            object found;
            try
            {
                found = Lookup(session, path, new object[0]);
            }
            catch (LumosException)
            {
                return new T[0];
            }
            if (found is T)
                return new[] { (T)found };
            return found is System.Collections.IEnumerable ? ((System.Collections.IEnumerable)found).OfType<T>().ToList() : new List<T>();
        }

        private static IEnumerable<PowerSource> Sources(PowerSource ps)
        {
            return new[] { ps }.Concat(ps.SubSources.SelectMany(Sources));
        }

        private static string NameOf(object item)
        {
            var property = item.GetType().GetProperty("Name", typeof(string));
            return property == null ? item.ToString() : (string)property.GetValue(item, null);
        }
    }
}
