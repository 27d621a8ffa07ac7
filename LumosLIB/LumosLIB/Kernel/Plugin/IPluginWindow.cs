namespace LumosLIB.Kernel.Plugin
{
    /// <summary>
    /// A window that a kernel plug-in brings along for the GUI (created there by its empty
    /// constructor). The GUI shows it in a tool window while the plug-in is enabled; a window that
    /// is a Windows Forms control is shown as the tool window's content.
    /// </summary>
    public interface IPluginWindow
    {
        /// <summary>ID of the plug-in the window belongs to.</summary>
        string PluginID { get; }

        /// <summary>Title of the window.</summary>
        string Name { get; }

        void pluginEnabled();

        void pluginDisabled();
    }
}
