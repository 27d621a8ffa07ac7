/*
 * Provides the GUI process's monitoring singleton. Its own monitor slots are merged with those of
 * the kernel's monitoring manager, which it looks up remotely through the GUI session on every
 * request. initialize registers the GUI setting for the DMX status bar maximum before the base
 * manager is initialised. startService registers the instance as an action provider. Its single
 * action shows kernel DMX values per second as a progress bar, scaled against that setting.
 */
using Lumos.GUI.Actions;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.GuiActions;
using Lumos.GUI.Resource;
using Lumos.GUI.Run;
using Lumos.GUI.Settings;
using Lumos.GUI.Windows;
using LumosLIB.Tools.I18n;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Monitoring;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;
using org.symefen.lumos.Kernel.Settings;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;

namespace Lumos.GUI.Monitoring
{
    /// <summary>
    /// The GuiMonitoringManager monitors GUI threads. Therefore the GUI context MonitorSlots are registered in 
    /// the GuiMonitoringManager.
    /// </summary>
    public sealed class GuiMonitoringManager : AbstractMonitoringManager, IGuiManager, IGuiService, IActionProvider
    {
        /// <summary>
        /// Key of the GUI setting for the DMX rate that counts as a full status bar. It is
        /// registered in initialize and read in getDMXValuesPerSec.
        /// </summary>
        private static readonly string STATUS_BAR_MAX_SETTING = "GUI.STATUS_BAR_MAX_SETTING";
        /// <summary>
        /// Eagerly created singleton; the private constructor leaves getInstance as the only way to
        /// obtain it.
        /// </summary>
        private static readonly GuiMonitoringManager instance = new GuiMonitoringManager();

        #region Constructor

        private GuiMonitoringManager() { }

        public static GuiMonitoringManager getInstance()
        {
            return instance;
        }

        #endregion
        #region IActionProvider Members

        public event EventHandler<EventArgs> ActionsChanged;

        #endregion

        protected override string MonitoringManagerName
        {
            get { return "GUI"; }
        }

        protected override IResourceManager ResourceManager
        {
            get { return Resource.ResourceManager.getInstance(); }
        }

        /// <summary>
        /// Background threads do not keep the process alive, so monitor threads end when the
        /// application exits.
        /// </summary>
        protected override void registerProcessMonitorThreadRun(ThreadStart threadRun, string name)
        {
            Thread statusBarInfoThread = new Thread(threadRun);
            statusBarInfoThread.IsBackground = true;
            statusBarInfoThread.Name = name;
            statusBarInfoThread.Start();
        }

        /// <summary>
        /// Not cached: each access runs a fresh remote lookup. It yields null when disconnected or
        /// when the session throws NotConnectedException; any other exception propagates to the
        /// caller.
        /// </summary>
        private IMonitoringManager KernelMonitoringManager
        {
            get
            {
                if (ConnectionManager.getInstance().Connected)
                {
                    try
                    {
                        ISessionFacade session = ConnectionManager.getInstance().GuiSession;

                        ICommand lookupCmd = session.getLookupCommand("/KernelMonitoringManager");
                        return (IMonitoringManager)lookupCmd.execute();
                    }
                    catch (NotConnectedException)
                    {
                        // dont need to do anything here, there is no valid ConnectionManager.getInstance().Connection
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Local GUI slots come first, followed by the kernel's slots for the same user. If the
        /// kernel is unreachable, only the local slots are returned.
        /// </summary>
        public override IEnumerable<MonitorSlot> getMonitorSlots(string user)
        {
            var result = base.getMonitorSlots(user);
            var kernelMonitoring = KernelMonitoringManager;
            if (kernelMonitoring != null)
                return result.Concat(kernelMonitoring.getMonitorSlots(user));
            else
                return result;
        }

        public override IEnumerable<MonitorSlot> MonitorSlots
        {
            get
            {
                // Both sequences are copied with ToList at call time, so the kernel is queried now
                // rather than when the caller enumerates the result.
                var result = base.MonitorSlots.ToList();
                var kernelMonitoring = KernelMonitoringManager;
                if (kernelMonitoring != null)
                    return result.Concat(kernelMonitoring.MonitorSlots.ToList());
                else
                    return result;
            }
        }

        #region IGuiManager Members

        void IManager.initialize()
        {
            SettingsManager settingsManager = SettingsManager.getInstance();
            // Allowed range is 100 to 400000 (100.0 * 4000), and the setting is registered with
            // 10000. getDMXValuesPerSec divides by a hundredth of this value.
            SettingsMetadata setStatusBarMax = new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:GUI",
                T._("DMX Status Max"),
                STATUS_BAR_MAX_SETTING,
                string.Empty,
                null);
            setStatusBarMax.Max = 100.0 * 4000;
            setStatusBarMax.Min = 100;
            settingsManager.registerGuiSetting(setStatusBarMax, 10000);
            initializeManager();
        }

        void IManager.shutdown()
        {
            shutdownManager();
        }

        /// <summary>
        /// SettingsManager is required because initialize registers a setting with it.
        /// </summary>
        ReadOnlyCollection<Type> IManager.ManagerDependencies
        {
            get 
            {
                List<Type> dependencies = new List<Type>();
                dependencies.Add(typeof(SettingsManager));
                return dependencies.AsReadOnly();
            }
        }

        #endregion

        #region IGuiService Members

        void IService.startService()
        {
            // After the base service starts, the manager registers itself so that GuiActionManager
            // picks up the DMX progress action.
            base.startService();
            GuiActionManager.getInstance().registerActionProvider(this);
        }

        void IService.stopService()
        {
            base.stopService();
        }

        ReadOnlyCollection<Type> IService.ServiceDependencies
        {
            get { return new List<Type>().AsReadOnly(); }
        }

        #endregion

        #region IActionProvider Members

        string IActionProvider.ID
        {
            get { return "GuiMonitoringManager"; }
        }

        /// <summary>
        /// New metadata is built on every read. The group string evaluates to
        /// "2147483647_ProgressBar", and the action is shown both in the menu strip and as a
        /// progress bar.
        /// </summary>
        ReadOnlyCollection<ActionItemMetadata> IActionProvider.Actions
        {
            get
            {
                // AutoRefresh calls getDMXValuesPerSec, a remote lookup, on every tick of the
                // refresh timer.
                ActionItemMetadata dmxProgress = new ActionItemMetadata(
                    "ActDMXProgress",                                               // id
                    ((IActionProvider)this).ID,                                     // provider
                    "DMX Values per Second",                                        // displayName
                    null,                                                           // Icon smallIconID
                    EActionItemDisplayType.MENU_STRIP | EActionItemDisplayType.PROGRESS_BAR,                             // display type
                    0,                                                              // specialButtonType
                    int.MaxValue + "_ProgressBar")                                  // group
                { DisplayValueFunction = getDMXValuesPerSec, AutoRefresh=ERefreshFlags.UPDATE_VALUE };
                dmxProgress.AddDefaultContainers(MainForm.MAIN_MENU_CONTAINER_ID);

                return new List<ActionItemMetadata> { dmxProgress }.AsReadOnly();
            }
        }

        ReadOnlyCollection<CommandLineActionMetadata> IActionProvider.CommandLineActions
        {
            get { return null; }
        }

        /// <summary>
        /// Invocations are ignored; the action only displays a value.
        /// </summary>
        void IActionProvider.ActionInvoked(object sender, ActionItemMetadata meta, EMouseButtons buttons, bool down)
        {
        }
        #endregion

        /// <summary>
        /// Returns the kernel's DMX values per second, scaled to percent of the status bar setting.
        /// It returns 0 when disconnected, when the lookup command is missing, or on any exception.
        /// </summary>
        private int getDMXValuesPerSec()
        {
            if(ConnectionManager.getInstance().Connected)
            {
                try
                {
                    // The floor of 100 keeps maxValue / 100 at least 1, so the division below
                    // never divides by zero. Integer division truncates: with a setting of 10000
                    // the divisor is 100, so 5000 values/s gives 50. A setting of 250 gives
                    // divisor 2, and 199 gives divisor 1.
                    int maxValue = Math.Max(100, SettingsManager.getInstance().getGuiSetting<int>(STATUS_BAR_MAX_SETTING, true));
                    var session = ConnectionManager.getInstance().GuiSession;
                    var cmd = session.getLookupCommand("/KernelMonitoringManager/DMXValuesPerSecond");
                    if (cmd == null)
                        return 0;
                    var dmxPerSec = (int)cmd.execute();
                    return dmxPerSec / (maxValue / 100); //limit on 100%
                }
                catch (Exception ex)
                {
                    // NotConnectedException is swallowed silently, while any other exception is
                    // logged as a warning. Both paths fall through to return 0.
                    if (!(ex is NotConnectedException))
                        log.Warn("Exception while updating DMXValuesPerSec: {0}", ex, ex.Message);
                    // In case of a NotConnectedException, there is no valid
                    // ConnectionManager.getInstance().Connection anymore
                }
            }
            return 0;
        }
    }
}
