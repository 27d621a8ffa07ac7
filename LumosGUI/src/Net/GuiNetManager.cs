/*
 * Runs the GUI side of network discovery on top of AbstractNetManager, bound to the GUI UDP listen
 * port. initialize registers a settings entry that turns GUI broadcasting on or off. startService
 * always starts the UDP listener, starts the sender only when that setting allows it, and then
 * starts the base service; stopService stops them in reverse order. Listener registration is fixed
 * to the same GUI port, and the system info that is sent comes from GuiRunManager.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Net;
using org.symefen.lumos.Kernel.Run;
using org.symefen.lumos.Kernel.Settings;
using Lumos.GUI.Run;

namespace Lumos.GUI.Net
{

    /// <summary>
    /// Network Manager that sends an arbitrary ping with the information of the GUI.
    /// It also listens to ping responses of candidate hosts to load it up into the internal cache.
    /// </summary>
    public sealed class GuiNetManager : AbstractNetManager, Run.IGuiManager, Run.IGuiService
    {

        private static readonly GuiNetManager instance = new GuiNetManager();
        /// <summary>
        /// Settings key for the broadcast switch; it is registered in initialize and read in
        /// startService.
        /// </summary>
        static readonly string GUI_UDP_BROADCAST = "NET.GUI_UDP_BROADCAST";

        // Singleton
        private GuiNetManager()
        {
        }

        /// <returns>the global manager instance</returns>
        public static GuiNetManager getInstance()
        {
            return instance;
        }

        void IManager.initialize()
        {
            initializeManager();
            
            // Registered during initialize, so the entry exists before startService reads it; this
            // is why SettingsManager is a dependency.
            Settings.SettingsManager.getInstance().registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION,
                "Settings:General", new string[] { T._("Network") }, T._("GUI send Broadcast"),
                GUI_UDP_BROADCAST, string.Empty, null), true);
        }

        void IManager.shutdown()
        {
            shutdownManager();
        }

        ReadOnlyCollection<System.Type> IManager.ManagerDependencies
        {
            get { 
                List<Type> list = new List<Type>();
                list.Add(typeof(Settings.SettingsManager));
                return list.AsReadOnly();
            }
        }

        void IService.startService()
        {

            // The listener starts whatever the broadcast setting says, so pings from other hosts
            // are still received when sending is off.
            startUdpListenService(NetConstants.NETMANAGER_GUI_UDP_LISTEN_PORT, false);

            // Read once at service start and defaulting to true when nothing is stored; changing
            // it takes effect only on the next start.
            bool startsend = Settings.SettingsManager.getInstance().getGuiSetting<bool>(GUI_UDP_BROADCAST, true);
            if (startsend)
                startUdpSendService();

            startService();
        }

        void IService.stopService()
        {
            // Reverse of startService: base service, then sender, then listeners.
            stopService();
            stopUdpSendService();
            stopUdpListenServices();
        }

        ReadOnlyCollection<System.Type> IService.ServiceDependencies
        {
            get { 
                List<Type> list = new List<Type>();
                return list.AsReadOnly();
            }
        }

        /// <summary>
        /// registers net listener at default port
        /// </summary>
        /// <param name="listener"></param>
        /// <returns></returns>
        public bool registerNetListener(INetListener listener)
        {
            // Both overloads pin the listener to the same port that startService listens on.
            return base.registerNetListener(listener, NetConstants.NETMANAGER_GUI_UDP_LISTEN_PORT);
        }

        /// <param name="listener"></param>
        /// <returns></returns>
        public bool deregisterNetListener(INetListener listener)
        {
            return base.deregisterNetListener(listener, NetConstants.NETMANAGER_GUI_UDP_LISTEN_PORT);
        }

        protected override LumosSystemInfo SystemInfo
        {
            get
            {
                // Each get builds a new object in GuiRunManager, which reads HostName and
                // IPAddresses back from this manager.
                return GuiRunManager.getInstance().SystemInfo;
            }
        }

    }

}
