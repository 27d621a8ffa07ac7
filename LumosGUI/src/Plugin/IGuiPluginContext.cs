using LumosLIB.Kernel.Plugin;

namespace Lumos.GUI.Plugin
{
    /// <summary>
    /// What a GUI plug-in is told about itself when it is initialized (its ID and name).
    /// </summary>
    public interface IGuiPluginContext : IPluginContext
    {
    }
}
