/*
 * Runs named commands of one plugin on the server session and shields the caller from failures.
 * invoke first checks InvokeAvailable, then asks the GUI session for the command by plugin id and
 * name and executes it with the given arguments. All failure paths return null, and all except a
 * NotConnectedException also show a message box.
 */
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Plugin;
using LumosLIB.Kernel.Log;
using LumosLIB.Kernel.Plugin;
using System;
using System.Windows.Forms;
using org.symefen.lumos.Kernel.Command;

namespace Lumos.GUI.Facade.Plugin
{
    internal class PluginInvokerImpl : IPluginInvoker
    {
        #region Fields

        private static readonly ILumosLog log = LumosLogger.getInstance(typeof(PluginInvokerImpl));

        private readonly string pluginId;
        private readonly string pluginName;

        #endregion

        #region Constructor

        public PluginInvokerImpl(string pluginId, string pluginName)
        {
            this.pluginId = pluginId;
            this.pluginName = pluginName;
        }

        #endregion

        /// <summary>
        /// Checks whether we are connected to the server and the plugin is enabled
        /// If these conditions aren't met invokes like <see cref="invoke(string,object[])" /> can't be executed.
        /// </summary>
        public bool InvokeAvailable
        {
            get
            {
                // Both conditions are read fresh on every access, so the result can change between
                // the check in invoke and the command call.
                return ConnectionManager.getInstance().Connected
                    && PluginManager.getInstance().IsPluginEnabled(pluginId);
            }
        }

        public object invoke(string name, params object[] paras)
        {
            if (!InvokeAvailable)
            {
                MessageBox.Show("We are not connected or the plugin is not enabled, unable to execute Plugin Command: " + name);
                return null;
            }

            try
            {
                var programmerSession = ConnectionManager.getInstance().GuiSession;
                var command = programmerSession.getCommandInstance(pluginId, name);
                return command.execute(paras);
            }
            catch (NotConnectedException)
            {
                // A connection lost after the availability check returns null with no dialog and
                // no log entry.
                return null;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error while executing an invoke from Plugin \"" + pluginName + "\"\n\nInvoke: " + name + "\nError: " + ex.Message, "Invoke Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
                // The exception goes to the logger together with the plugin name and invoke name,
                // which fill the {0} and {1} placeholders.
                log.Error("Error while invoke from Plugin \"{0}\", Invoke: {1}", ex, pluginName, name);
                return null;
            }
        }
    }
}
