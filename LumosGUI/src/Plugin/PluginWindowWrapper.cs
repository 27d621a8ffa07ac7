using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using LumosLIB.GUI.Windows;
using LumosLIB.Kernel.Plugin;
using WeifenLuo.WinFormsUI.Docking;

namespace Lumos.GUI.Plugin
{
    /// <summary>
    /// The tool window in which the GUI shows a kernel plug-in's window: titled with the window's
    /// and the plug-in's name, the plug-in window (if it is a control) filling it. The
    /// PluginManager adds it to the WindowManager while the plug-in is enabled and keeps its dock
    /// state in WindowVisibleState while it is disabled.
    /// </summary>
    public class PluginWindowWrapper : ToolWindow
    {
        private readonly IPluginWindow wrappedWindow;
        private readonly string pluginName;

        public PluginWindowWrapper(IPluginWindow window, string pluginName)
        {
            wrappedWindow = window;
            this.pluginName = pluginName;
            MainFormMenu = MenuType.Windows;
            WindowVisibleState = DockState.Unknown;

            string name = string.IsNullOrEmpty(window.Name) ? pluginName : window.Name;
            Text = TabText = string.IsNullOrEmpty(pluginName) || name == pluginName ? name : name + " (" + pluginName + ")";

            Control control = window as Control;
            if (control != null)
            {
                if (control is Form)
                    ((Form)control).TopLevel = false;
                control.Dock = DockStyle.Fill;
                Controls.Add(control);
                control.Visible = true;
            }
        }

        /// <summary>The plug-in's window.</summary>
        public IPluginWindow WrappedWindow
        {
            get { return wrappedWindow; }
        }

        /// <summary>Name of the plug-in the window belongs to.</summary>
        public string PluginName
        {
            get { return pluginName; }
        }

        /// <summary>
        /// The dock state to show the window in again when its plug-in is enabled (Hidden or
        /// Unknown: it stays closed).
        /// </summary>
        public DockState WindowVisibleState { get; set; }

        /// <summary>Several plug-in windows exist side by side: each is told apart by its type.</summary>
        protected override string WindowContentID
        {
            get { return wrappedWindow.GetType().FullName; }
        }
    }
}
