/*
 * Holds a plugin's ID and name, set once in the constructor and exposed read-only for both the GUI
 * and the kernel plugin context interfaces.
 */
using LumosLIB.Kernel.Plugin;

namespace Lumos.GUI.Plugin
{
    public class PluginContext : IGuiPluginContext, IPluginContext
    {
        private readonly string pluginId;
        private readonly string pluginName;

        public PluginContext(string pluginId, string pluginName)
        {
            this.pluginName = pluginName;
            this.pluginId = pluginId;
        }

        public string PluginID => pluginId;

        public string PluginName => pluginName;
    }
}
