// Stand-in for the kernel server (Lumos.exe): its DMX output universe and DMX input (lookups "/DMXOutputUniverse",
// "/DMXOutputUniverse/Source", "/KernelPluginManager/DMXInUniverse", "/KernelPluginManager/DMXIn2OutMapping";
// commands setDMXChannel, setDMXIn2OutMapping). The values are kept by the plug-in manager, which sends them
// to the DMX interfaces it hosts; the interfaces in use and the mapping are kept in the project file.
using System.Linq;
using org.symefen.lumos.Kernel.DMX;

namespace Lumos.Kernel.StandIn
{
    public sealed partial class KernelCommands
    {
        partial void RegisterDMX()
        {
            KernelPluginManager pm = server.PluginManager;
            MessagesByProducer[KernelPluginManager.OUT_PRODUCER] = new[] { KernelPluginManager.OUT_CHANGED };
            MessagesByProducer[KernelPluginManager.IN_PRODUCER] = new[] { KernelPluginManager.IN_CHANGED };
            AddLookup("/DMXOutputUniverse", (s, p) => pm.DMXOutUniverse);
            AddLookup("/DMXOutputUniverse/Source", (s, p) => pm.OutSources);
            AddLookup("/KernelPluginManager/DMXInUniverse", (s, p) => pm.DMXInUniverse);
            AddLookup("/KernelPluginManager/DMXIn2OutMapping", (s, p) => pm.In2OutMapping);
            // setDMXChannel(addresses, value, writer): the 1-based absolute addresses get the value (0-255).
            AddCommand("setDMXChannel", true, Params("addresses", typeof(int[]), "value", typeof(int), "writer", typeof(string)), (s, p) =>
            {
                int[] addresses = Arg<int[]>(p, 0) ?? new int[0];
                byte value = (byte)System.Math.Max(0, System.Math.Min(255, Arg<int>(p, 1)));
                pm.SetDMXChannels(addresses, addresses.Select(c => value).ToArray(), Arg<string>(p, 2) ?? s.Name);
                return null;
            });
            AddCommand("setDMXIn2OutMapping", true, Params("mappings", typeof(DMXIn_2_OutMapping[])), (s, p) =>
            {
                pm.In2OutMapping = Arg<DMXIn_2_OutMapping[]>(p, 0);
                return null;
            });
            ProjectFile.AddSection("DMXInterfaces", project => pm.Save(), (project, element) => pm.Restore(element));
        }
    }
}
