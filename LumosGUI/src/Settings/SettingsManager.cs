/*
 * Keeps two sets of settings. GUI-only application settings are stored in a local managed-tree
 * resource through the base class, and all other settings are forwarded to the kernel's settings
 * manager over the current connection. Registrations made through the forwarding overrides are
 * cached so they can be replayed when a connection is established. Startup loads the local
 * resource, picks the UI culture from it, registers the built-in GUI settings, and later builds
 * the Project Explorer settings branch. Nodes added to or removed from that branch keep a pair of
 * application and project converters per node ID. Kernel setting-change messages come in through
 * the message listener and pass to the base class's change handling.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Forms;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using Lumos.GUI.Facade;
using Lumos.GUI.Resource;
using Lumos.GUI.Run;
using Lumos.GUI.Settings.PE;
using Lumos.GUI.Windows;
using log4net;
using LumosLIB.GUI.Facade;
using LumosLIB.GUI.Windows.ProjectExplorer;
using LumosLIB.Tools;
using LumosLIB.Tools.I18n;
using org.symefen.lumos;
using org.symefen.lumos.Kernel.Messaging.Listener;
using org.symefen.lumos.Kernel.Messaging.Message;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;
using org.symefen.lumos.Kernel.Settings;
using System;
using System.Linq;

namespace Lumos.GUI.Settings
{
    /// <summary>
    /// Manages the settings by sending them to the server.
    /// </summary>
    public sealed class SettingsManager : AbstractSettingsManager, IGuiProjectManager, IGuiService, IMessageListener
    {
        #region Member

        /// <summary>
        /// Paths of settings registered at startup; other classes can use them to read the stored
        /// values.
        /// </summary>
        public static readonly string COLORPICKER_COLORLIST_NAME_SETTING = "GUI.COLORPICKER_COLORLIST_NAME";
        public static readonly string UI_LOCALE_SETTING = "GUI.UI_LOCALE_SETTING";

        /// <summary>
        /// Created eagerly when the class is first used; the private constructor means this is the
        /// only instance.
        /// </summary>
        private static readonly SettingsManager instance = new SettingsManager();

        /// <summary>
        /// Project-level converters keyed by settings node ID. They are added and removed together
        /// with _convertersApp by the settings branch events.
        /// </summary>
        private readonly Dictionary<string, SettingsConverter> _convertersPro = new Dictionary<string, SettingsConverter>();
        private readonly Dictionary<string, SettingsConverter> _convertersApp = new Dictionary<string, SettingsConverter>();
        /// <summary>
        /// Every registration made through the forwarding registerSetting overloads, keyed by path.
        /// A later registration of the same path replaces the earlier one. connectionEstablished
        /// replays these to the kernel.
        /// </summary>
        private readonly Dictionary<string, SettingBag> _cachedRegistrations = new Dictionary<string, SettingBag>();
        /// <summary>
        /// Paths registered through the forwarding overloads; getEnumValues answers these from the
        /// local base class instead of asking the kernel.
        /// </summary>
        private readonly HashSet<string> _inGuiRegisteredSettings = new HashSet<string>();

        /// <summary>
        /// Set by BuildProjectExplorerSettingsBranch. The branch event handlers compare a parent's
        /// ID against it, so it is null until the service has started.
        /// </summary>
        private string _settingsBranchId;

        private static readonly LumosResourceMetadata guiSettingsFile = new LumosResourceMetadata("GuiConfig.xml",
                                                                                                  ELumosResourceType.MANAGED_TREE);

        /// <summary>
        /// Local GUI settings tree. initialize loads or creates it, getLumosResource hands it out
        /// for every settings type, and shutdown saves it.
        /// </summary>
        private LumosResource settingsGui;
        #endregion

        #region Singleton Implementation
        private SettingsManager()
        {
        }

        /// <summary>
        /// Returns the single eagerly created instance.
        /// </summary>
        public static SettingsManager getInstance()
        {
            return instance;
        }
        #endregion

        #region Events
        public event SettingEvent GUISettingChanged;
        #endregion

        #region IManager Implementation
        /// <summary>
        /// Order matters here: the local resource must exist before the stored locale can be read,
        /// and the catalog must be initialised before T._ translates the display names in the
        /// registrations that follow.
        /// </summary>
        void IManager.initialize()
        {
            // Loads the stored GUI settings if they exist, otherwise starts an empty tree named
            // GuiConfig that shutdown later saves.
            if (ResourceManager.getInstance().existsResource(EResourceType.SETTINGS, guiSettingsFile))
                settingsGui = ResourceManager.getInstance().loadResource(EResourceAccess.Read,
                                                                         EResourceType.SETTINGS, guiSettingsFile);
            else
                settingsGui = new LumosResource(guiSettingsFile.Name, new ManagedTreeItem("GuiConfig"));

            // Read with throwOnNotFound false because on first start the setting is not yet
            // registered or stored, which gives null and leads to the system default.
            string locale = getGuiSetting<string>(UI_LOCALE_SETTING, false);

            if (locale != null)
            {
                // The stored value has the readable form built by LocaleToReadableLocale, for
                // example "de - Deutsch", so the code before " - " is cut out, giving "de". idx >
                // 0 keeps the whole string when there is no separator or it sits at the very
                // start.
                int idx = locale.IndexOf(" - ");

                if (idx > 0)
                    locale = locale.Substring(0, idx).Trim();
            }
            else
                locale = T.DefaultLanguageOnSystem;

            System.Globalization.CultureInfo ci;
            try
            {
                // Unknown or malformed codes throw CultureNotFoundException, so the fallback below
                // is used and startup continues.
                ci = System.Globalization.CultureInfo.GetCultureInfo(locale);
            }
            catch (System.Globalization.CultureNotFoundException ex)
            {
                log.Warn("Unable to find Culture {0}, fallback to {1}.", ex, locale, T.DefaultLanguage);
                ci = System.Globalization.CultureInfo.GetCultureInfo(T.DefaultLanguage);
            }

            // Loads the translation catalog for the chosen culture from the application's startup
            // path; T.AvailableLanguages is used right after this.
            T.InitializeCatalog(ci, AbstractRunManager<IGuiManager, IGuiService>.StartupPath);

            // Decides the Language default: the system language if a catalog exists for it,
            // otherwise T.DefaultLanguage.
            bool defaultLocaleInList = T.AvailableLanguages.Contains(T.DefaultLanguageOnSystem);
            
            
            // These use registerGuiSetting, which accepts only APPLICATION-level metadata and
            // stores through the base class in the local resource.
            registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:General", T._("Load Last Layout"), WindowManager.LOAD_LAST_LAYOUT_SETTING,
                        "", SettingsConst.PYesNoAsk_E), SettingsConst.WINDOW_MANAGER_LOAD_LAST_LAYOUT);
            registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:General", T._("Session Handling on Disconnect"), ConnectionManager.SESSION_HANDLING_SETTING,
                        "", SettingsConst.PCloseSuspendAsk_E), SettingsConst.CONNECTION_MANAGER_SESSION_HANDLING);
            registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:General", T._("Save Project on Close"), WindowManager.SAVE_PROJECT_SETTING,
                        "", SettingsConst.PYesNoAsk_E), SettingsConst.WINDOW_MANAGER_SAVE_PROJECT);
            registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:General", T._("Shutdown Server on Close"), WindowManager.SHUTDOWN_SERVER_SETTING,
                        "", SettingsConst.PYesNoAsk_E), SettingsConst.WINDOW_MANAGER_SHUTDOWN_SERVER);
            registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:GUI", T._("Show Taskbar Icon for Floating Windows"), BaseWindow.BaseWindow.FLOTING_WINDOW_SHOW_TASKBAR_ICON), false);
            registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:GUI", T._("DeskLamp ID"), WindowManager.DESKLAMP_ID_SETTING), "");
            // Project-level, so it goes through the forwarding registerSetting; registerGuiSetting
            // would throw InvalidOperationException for it. If not connected, it is only cached
            // and replayed on connection.
            registerSetting(new SettingsMetadata(ESettingsRegisterType.PROJECT, "Settings:GUI", T._("Colorpicker Colorlist Name"), COLORPICKER_COLORLIST_NAME_SETTING), "");
            // Enum values and the default use the same "code - NativeName" form, so the value the
            // user picks can be split back into a culture code by the parsing above on the next
            // start.
            registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:GUI", T._("Language"), UI_LOCALE_SETTING,
                string.Empty, T.AvailableLanguages.Select(LocaleToReadableLocale).ToArray()),
                defaultLocaleInList ? LocaleToReadableLocale(T.DefaultLanguageOnSystem) : LocaleToReadableLocale(T.DefaultLanguage)
                );
            registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:GUI", T._("CSV Export Format"), DevicePatching.CSV_EXPORT_FORMAT_STRING_SETTING,
                DevicePatching.CSV_EXPORT_FORMAT_DESCRIPTION), "#{0};{1};{2};{3};'{4};{5}"
                );
            
            // Supplies enum values that are only known at runtime: the available desk lamp IDs and
            // the server's colour list names. It returns null for every other path.
            SettingEnumValuesResolve += c =>
                {
                    if (WindowManager.DESKLAMP_ID_SETTING.Equals(c))
                        return DeskLamp.DeskLampInstance.GetAvailableDeskLamps().ToArray();
                    if (COLORPICKER_COLORLIST_NAME_SETTING.Equals(c))
                        return FetchColorListNames();

                    return null;
                };
            
            registerGuiSetting(new SettingsMetadata(ESettingsRegisterType.APPLICATION, "Settings:CreateDevice", T._("Autogenerate Group"), "DEVICE_MANAGER.NEW_DEVICE.AUTOCREATE_GROUP",
                        "", SettingsConst.PAutoGenerateGroup_E), SettingsConst.DEVICE_MANAGER_AUTOGENERATE_GROUP);
            
            // Runs last, once all built-in GUI settings and the enum resolver are in place.
            initializeManager();
        }

        /// <summary>
        /// Turns a culture code into "code - NativeName", with the native name passed through
        /// ToCamelcase. A code the runtime does not know is returned unchanged rather than
        /// throwing.
        /// </summary>
        private static string LocaleToReadableLocale(string locale)
        {
            try
            {
                System.Globalization.CultureInfo ci = System.Globalization.CultureInfo.GetCultureInfo(locale);

                return String.Format("{0} - {1}", locale, ci.NativeName.ToCamelcase());
            }
            catch (System.Globalization.CultureNotFoundException)
            {
                return locale;
            }

        }

        /// <summary>
        /// Drops both converters of a ConfigurableSettingsNode removed directly under the settings
        /// branch; removing a missing key is a no-op.
        /// </summary>
        private void SettingsBranch_NodeRemoved(IProjectExplorerItem parent, IProjectExplorerNode node)
        {
            var visitor = node as ConfigurableSettingsNode;

            // Only direct children of the settings branch are tracked; nodes of other types or
            // nested deeper are ignored.
            if (parent.ID == GetSettignsBranchID() && visitor != null)
            {
                _convertersApp.Remove(visitor.ID);
                _convertersPro.Remove(visitor.ID);
            }
        }

        /// <summary>
        /// Creates the converter pair for a ConfigurableSettingsNode added directly under the
        /// settings branch.
        /// </summary>
        private void SettingsBranch_NodeAdded(IProjectExplorerItem parent, IProjectExplorerNode node)
        {
            var visitor = node as ConfigurableSettingsNode;

            if (parent.ID == GetSettignsBranchID() && visitor != null)
            {
                CreateSettingsConverter(visitor);
            }
        }

        /// <summary>
        /// Asks the server for its item lists and keeps the names of EnumColor lists, skipping
        /// blank names. It returns an empty array when disconnected or when the command result is
        /// not the expected collection.
        /// </summary>
        private string[] FetchColorListNames()
        {
            if (!ConnectionManager.getInstance().Connected) 
                return new string[0];

            var facade = ConnectionManager.getInstance().GuiSession;

            var itemListsCommand = facade.getLookupCommand("/ItemList");

            var l = itemListsCommand.execute() as ReadOnlyCollection<org.symefen.lumos.Kernel.HAL.Lists.IGUIItemList>;
            if (l == null) return new string[0];

            var list = l.Where(e => e.ItemType == typeof (org.symefen.lumos.Kernel.PropertyType.EnumColor))
                        .Select(e => e.Name)
                        .Where(e => !string.IsNullOrWhiteSpace(e))
                        .ToArray();

            return list;
        }

        /// <summary>
        /// Both checks run before either dictionary is touched, so a node with a missing ID or
        /// display name adds nothing. Dictionary.Add throws ArgumentException if the ID is already
        /// present.
        /// </summary>
        private void CreateSettingsConverter(ConfigurableSettingsNode node)
        {
            if (node == null) return;

            if (string.IsNullOrEmpty(node.ID)) throw new ArgumentException("node.ID is null or empty");
            if (string.IsNullOrEmpty(node.DisplayName)) throw new ArgumentException("node.DisplayName is null or empty");

            _convertersApp.Add(node.ID, new SettingsConverter(ESettingsType.APPLICATION, node.ID, node.DisplayName));
            _convertersPro.Add(node.ID, new SettingsConverter(ESettingsType.PROJECT, node.ID, node.DisplayName));
        }

        /// <summary>
        /// Base shutdown runs first, then the local GUI tree is written back through
        /// ResourceManager.
        /// </summary>
        void IManager.shutdown()
        {
            shutdownManager();

            ResourceManager.getInstance().saveResource(EResourceType.SETTINGS, settingsGui);
        }

        /// <summary>
        /// ResourceManager must be initialised first because initialize loads and checks the GUI
        /// settings resource through it.
        /// </summary>
        ReadOnlyCollection<Type> IManager.ManagerDependencies
        {
            get
            {
                var deps = new List<Type>
                {
                    typeof (ResourceManager)
                };

                return deps.AsReadOnly();
            }
        }

        #endregion

        #region IService Implementation
        /// <summary>
        /// Builds the settings branch and registers it with the Project Explorer. The ID is stored
        /// and the handlers are attached before any node is added, so nodes added below can reach
        /// SettingsBranch_NodeAdded and get their converters.
        /// </summary>
        private void BuildProjectExplorerSettingsBranch()
        {
            var settingsBranch = new SettingsBranch();
            _settingsBranchId = settingsBranch.ID;

            settingsBranch.NodeAdded += SettingsBranch_NodeAdded;
            settingsBranch.NodeRemoved += SettingsBranch_NodeRemoved;

            #region CREATE SETTINGS METAs

            // Form nodes open a dedicated window type; the ConfigurableSettingsNode entries
            // further down are what the converter dictionaries are built from.
            var pmAffinity = new FormSettingsNode("Settings:Affinity", T._("Affinity"), "objects_exchange")
                            {
                                PropertiesForm = typeof (Windows.Affinity.AffinityView),
                                DisplayWhere = EDisplayCategory.ProjectConfiguration
                            };
            settingsBranch.AddRecursive(settingsBranch.ID, pmAffinity);

            var pmInput = new FormSettingsNode("Settings:Input", T._("Input Assignment"), "arrow_right_blue")
            {
                PropertiesForm = typeof(Windows.InputLayer.v2.InputLayerForm),
                DisplayWhere = EDisplayCategory.Output
            };
            settingsBranch.AddRecursive(settingsBranch.ID, pmInput);

            var pmDmxIn2Out = new FormSettingsNode("Settings:DMXIn_2_Out", T._("DMX-In => DMX-Out Mapping"), "XLR_5_Flat")
            {
                PropertiesForm = typeof(Windows.dmxOutput.DMXIn_2_OutPatching),
                DisplayWhere = EDisplayCategory.Output
            };
            settingsBranch.AddRecursive(settingsBranch.ID, pmDmxIn2Out);

            var pmExecutor = new ConfigurableSettingsNode("Settings:Executor", T._("Executor"), KnownIcons.EXECUTOR)
                {
                    DisplayWhere = EDisplayCategory.ProjectConfiguration
                };

            settingsBranch.AddRecursive(settingsBranch.ID, pmExecutor);

            var pmExecutorPage = new ConfigurableSettingsNode("Settings:ExecutorPage", T._("Executor Page"), KnownIcons.EXECUTOR_PAGE)
                {
                    DisplayWhere = EDisplayCategory.ProjectConfiguration
                };
            settingsBranch.AddRecursive(settingsBranch.ID, pmExecutorPage);

            var pmCuelist = new ConfigurableSettingsNode("Settings:Cuelist", T._("Cuelist"), KnownIcons.SCENELIST)
                {
                    DisplayWhere = EDisplayCategory.ProjectConfiguration
                };
            settingsBranch.AddRecursive(settingsBranch.ID, pmCuelist);

            var pmCuelistGroup = new ConfigurableSettingsNode("Settings:CuelistGroup", T._("Cuelist Group"), KnownIcons.SCENELISTGROUP)
            {
                DisplayWhere = EDisplayCategory.ProjectConfiguration
            };
            settingsBranch.AddRecursive(settingsBranch.ID, pmCuelistGroup);

            var pmGeneral = new ConfigurableSettingsNode("Settings:General", T._("General"), KnownIcons.PROPERTIES)
            {
                DisplayWhere = EDisplayCategory.ApplicationConfiguration
            };
            settingsBranch.AddRecursive(settingsBranch.ID, pmGeneral);

            var pmGui = new ConfigurableSettingsNode("Settings:GUI", T._("GUI"), KnownIcons.GUI)
                {
                    DisplayWhere = EDisplayCategory.ApplicationConfiguration
                };

            settingsBranch.AddRecursive(settingsBranch.ID, pmGui);

            // No DisplayWhere is set here or for HAL, so these keep the node's default category.
            var pmCreateDevice = new ConfigurableSettingsNode("Settings:CreateDevice", T._("Create Device"), KnownIcons.DEVICE);
            settingsBranch.AddRecursive(settingsBranch.ID, pmCreateDevice);

            var pmStageview = new ConfigurableSettingsNode("Settings:Stageview", T._("Stage View"), KnownIcons.STAGE_VIEW)
            {
                DisplayWhere = EDisplayCategory.ProjectConfiguration
            };
            
            settingsBranch.AddRecursive(settingsBranch.ID, pmStageview);

            var pmHAL = new ConfigurableSettingsNode("Settings:HAL", T._("HAL"), KnownIcons.HAL);
            settingsBranch.AddRecursive(settingsBranch.ID, pmHAL);

            var pmModbus = new ConfigurableSettingsNode("Settings:Modbus", T._("Modbus"), KnownIcons.MODBUS)
                {
                    DisplayWhere = EDisplayCategory.ProjectConfiguration
                };

            settingsBranch.AddRecursive(settingsBranch.ID, pmModbus);

            #endregion

            PEManager.getInstance().registerProjectExplorerBranch(settingsBranch);
        }

        /// <summary>
        /// The base service starts before the branch is built.
        /// </summary>
        void IService.startService()
        {
            base.startService();

            BuildProjectExplorerSettingsBranch();
        }

        void IService.stopService()
        {
            base.stopService();
        }

        /// <summary>
        /// This service needs no other service started before it.
        /// </summary>
        ReadOnlyCollection<Type> IService.ServiceDependencies
        {
            get
            {
                var deps = new List<Type>();

                return deps.AsReadOnly();
            }
        }
        #endregion

        #region kernel forwarder
        /// <summary>
        /// Does a fresh lookup on every access and is not cached. It gives null when disconnected
        /// or when the lookup throws NotConnectedException, and every forwarder below checks for
        /// that null.
        /// </summary>
        private org.symefen.lumos.Kernel.Settings.ISettingsManager KernelSettingsManager
        {
            get
            {
                if (ConnectionManager.getInstance().Connected)
                {
                    try
                    {
                        var facade = ConnectionManager.getInstance().GuiSession;
                        var cmd = facade.getLookupCommand("/SettingsManager");

                        return (org.symefen.lumos.Kernel.Settings.ISettingsManager)cmd.execute();
                    }
                    catch (NotConnectedException)
                    {
                    }
                }

                return null;
            }
        }

        /// <summary>
        /// The unregistered getters fall back to the given default when there is no kernel; for
        /// example, asking for an int with default 5 while disconnected gives 5.
        /// </summary>
        public override string getUnregisteredSetting(ESettingsType type, string path, string defaultValue)
        {
            var ksm = KernelSettingsManager;

            return ksm != null ? ksm.getUnregisteredSetting(type, path, defaultValue) : defaultValue;
        }

        public override int getUnregisteredSetting(ESettingsType type, string path, int defaultValue)
        {
            var ksm = KernelSettingsManager;

            return ksm != null ? ksm.getUnregisteredSetting(type, path, defaultValue) : defaultValue;
        }

        public override double getUnregisteredSetting(ESettingsType type, string path, double defaultValue)
        {
            var ksm = KernelSettingsManager;

            return ksm != null ? ksm.getUnregisteredSetting(type, path, defaultValue) : defaultValue;
        }

        public override bool getUnregisteredSetting(ESettingsType type, string path, bool defaultValue)
        {
            var ksm = KernelSettingsManager;

            return ksm != null ? ksm.getUnregisteredSetting(type, path, defaultValue) : defaultValue;
        }

        /// <summary>
        /// The unregistered setters report false instead of throwing when there is no kernel.
        /// </summary>
        public override bool setUnregisteredSetting(ESettingsType type, string path, string value)
        {
            var ksm = KernelSettingsManager;

            return ksm != null && ksm.setUnregisteredSetting(type, path, value);
        }

        public override bool setUnregisteredSetting(ESettingsType type, string path, int value)
        {
            var ksm = KernelSettingsManager;

            return ksm != null && ksm.setUnregisteredSetting(type, path, value);
        }

        public override bool setUnregisteredSetting(ESettingsType type, string path, double value)
        {
            var ksm = KernelSettingsManager;

            return ksm != null && ksm.setUnregisteredSetting(type, path, value);
        }

        public override bool setUnregisteredSetting(ESettingsType type, string path, bool value)
        {
            var ksm = KernelSettingsManager;

            return ksm != null && ksm.setUnregisteredSetting(type, path, value);
        }

        /// <summary>
        /// Unlike the unregistered accessors, registered get and set need the kernel and throw
        /// NotConnectedException when it is missing.
        /// </summary>
        public override T getSetting<T>(ESettingsType type, string path, bool throwOnNotFound = true)
        {
            var ksm = KernelSettingsManager;

            if (ksm == null) throw new NotConnectedException();

            return ksm.getSetting<T>(type, path, throwOnNotFound);
        }

        public override bool setSetting(ESettingsType type, string path, string value)
        {
            var ksm = KernelSettingsManager;

            if (ksm == null) throw new NotConnectedException();

            return ksm.setSetting(type, path, value);
        }

        public override bool setSetting(ESettingsType type, string path, int value)
        {
            var ksm = KernelSettingsManager;

            if (ksm == null) throw new NotConnectedException();

            return ksm.setSetting(type, path, value);
        }

        public override bool setSetting(ESettingsType type, string path, double value)
        {
            var ksm = KernelSettingsManager;

            if (ksm == null) throw new NotConnectedException();

            return ksm.setSetting(type, path, value);
        }

        public override bool setSetting(ESettingsType type, string path, bool value)
        {
            var ksm = KernelSettingsManager;

            if (ksm == null) throw new NotConnectedException();

            return ksm.setSetting(type, path, value);
        }

        /// <summary>
        /// The path is recorded locally and the registration is always cached, and it is forwarded
        /// only when connected. So a registration made before connecting still reaches the kernel
        /// later in connectionEstablished.
        /// </summary>
        public override void registerSetting(SettingsMetadata meta, string defaultValue)
        {
            if (meta == null) throw new ArgumentNullException("meta");

            _inGuiRegisteredSettings.Add(meta.Path);

            var ksm = KernelSettingsManager;

            if (ksm != null)
                ksm.registerSetting(meta, defaultValue);

            addRegistrationToCache(new SettingBag(meta, typeof (string), defaultValue));
        }

        public override void registerSetting(SettingsMetadata meta, int defaultValue)
        {
            if (meta == null) throw new ArgumentNullException("meta");

            _inGuiRegisteredSettings.Add(meta.Path);

            var ksm = KernelSettingsManager;

            if (ksm != null)
                ksm.registerSetting(meta, defaultValue);

            addRegistrationToCache(new SettingBag(meta, typeof(int), defaultValue));
        }

        public override void registerSetting(SettingsMetadata meta, double defaultValue)
        {
            if (meta == null) throw new ArgumentNullException("meta");

            _inGuiRegisteredSettings.Add(meta.Path);

            var ksm = KernelSettingsManager;

            if (ksm != null)
                ksm.registerSetting(meta, defaultValue);

            addRegistrationToCache(new SettingBag(meta, typeof(double), defaultValue));
        }

        public override void registerSetting(SettingsMetadata meta, bool defaultValue)
        {
            if (meta == null) throw new ArgumentNullException("meta");

            _inGuiRegisteredSettings.Add(meta.Path);

            var ksm = KernelSettingsManager;

            if (ksm != null)
                ksm.registerSetting(meta, defaultValue);

            addRegistrationToCache(new SettingBag(meta, typeof(bool), defaultValue));
        }

        /// <summary>
        /// Locked because registrations and the replay in connectionEstablished both use this
        /// dictionary; indexer assignment overwrites any existing entry for the path.
        /// </summary>
        private void addRegistrationToCache(SettingBag bag)
        {
            lock (_cachedRegistrations)
            {
                _cachedRegistrations[bag.Metadata.Path] = bag;
            }
        }

        /// <summary>
        /// Asks the kernel only; false when disconnected, even for settings held in the local
        /// cache.
        /// </summary>
        public override bool isRegisteredSetting(string path)
        {
            var ksm = KernelSettingsManager;

            return ksm != null && ksm.isRegisteredSetting(path);
        }

        /// <summary>
        /// Checks the local base class store that holds the GUI settings, not the kernel.
        /// </summary>
        public bool isRegisteredGuiSetting(string path)
        {
            return base.isRegisteredSetting(path);
        }

        /// <summary>
        /// Lazy iterator: the kernel lookup happens when enumeration starts, not when the property
        /// is read. Names, descriptions and non-empty subcategories are translated, empty
        /// subcategories become null, and Min and Max are copied; disconnected gives an empty
        /// sequence.
        /// </summary>
        public override IEnumerable<SettingsMetadata> RegisteredSettings
        {
            get
            {
                var ksm = KernelSettingsManager;

                if (ksm != null)
                {
                    foreach (var s in ksm.RegisteredSettings)
                    {
                        yield return new SettingsMetadata(s.SettingsType, s.CategoryID, s.SubCategories.NotEmpty() ? s.SubCategories.Select(c => T._(c)) : null, T._(s.Name), s.Path, T._(s.Description), s.EnumValues)
                        {
                            Min = s.Min,
                            Max = s.Max
                        };
                    }
                }
            }
        }

        /// <summary>
        /// null when disconnected.
        /// </summary>
        public override Type getSettingType(string path)
        {
            var ksm = KernelSettingsManager;

            return ksm != null ? ksm.getSettingType(path) : null;
        }

        /// <summary>
        /// Paths registered through the forwarding overloads are answered by the local base class,
        /// which can also reach the SettingEnumValuesResolve handler set in initialize. Other paths
        /// go to the kernel, or give null when disconnected.
        /// </summary>
        public override object[] getEnumValues(string path)
        {
            if (_inGuiRegisteredSettings.Contains(path))
                return getGuiEnumValues(path);

            var ksm = KernelSettingsManager;

            return ksm != null ? ksm.getEnumValues(path) : null;
        }
        #endregion

        #region AbstractSettingsManager Implementation

        /// <summary>
        /// Both APPLICATION and PROJECT requests get the same local GUI tree.
        /// </summary>
        protected override LumosResource getLumosResource(ESettingsType type)
        {
            return settingsGui;
        }
        #endregion

        #region GUI

        /// <summary>
        /// These GUI accessors call the base implementation directly, skipping the
        /// kernel-forwarding overrides, and always use APPLICATION scope, so they work without a
        /// connection.
        /// </summary>
        public string getUnregisteredGuiSetting(string path, string defaultValue)
        {
            return base.getUnregisteredSetting(ESettingsType.APPLICATION, path, defaultValue);
        }

        public int getUnregisteredGuiSetting(string path, int defaultValue)
        {
            return base.getUnregisteredSetting(ESettingsType.APPLICATION, path, defaultValue);
        }

        public double getUnregisteredGuiSetting(string path, double defaultValue)
        {
            return base.getUnregisteredSetting(ESettingsType.APPLICATION, path, defaultValue);
        }

        public bool getUnregisteredGuiSetting(string path, bool defaultValue)
        {
            return base.getUnregisteredSetting(ESettingsType.APPLICATION, path, defaultValue);
        }

        public bool setUnregisteredGuiSetting(string path, string value)
        {
            return base.setUnregisteredSetting(ESettingsType.APPLICATION, path, value);
        }

        public bool setUnregisteredGuiSetting(string path, int value)
        {
            return base.setUnregisteredSetting(ESettingsType.APPLICATION, path, value);
        }

        public bool setUnregisteredGuiSetting(string path, double value)
        {
            return base.setUnregisteredSetting(ESettingsType.APPLICATION, path, value);
        }

        public bool setUnregisteredGuiSetting(string path, bool value)
        {
            return base.setUnregisteredSetting(ESettingsType.APPLICATION, path, value);
        }

        /// <summary>
        /// With throwOnNotFound false, a missing setting is not an error; initialize relies on this
        /// for the locale.
        /// </summary>
        public T getGuiSetting<T>(string path, bool throwOnNotFound = true)
        {
            return base.getSetting<T>(ESettingsType.APPLICATION, path, throwOnNotFound);
        }

        public bool setGuiSetting(string path, string value)
        {
            return base.setSetting(ESettingsType.APPLICATION, path, value);
        }

        public bool setGuiSetting(string path, int value)
        {
            return base.setSetting(ESettingsType.APPLICATION, path, value);
        }

        public bool setGuiSetting(string path, double value)
        {
            return base.setSetting(ESettingsType.APPLICATION, path, value);
        }

        public bool setGuiSetting(string path, bool value)
        {
            return base.setSetting(ESettingsType.APPLICATION, path, value);
        }

        /// <summary>
        /// Lists only the locally registered GUI settings, not the kernel's.
        /// </summary>
        public IEnumerable<SettingsMetadata> RegisteredGuiSettings
        {
            get
            {
                return base.RegisteredSettings;
            }
        }

        /// <summary>
        /// Registers in the local base class only: nothing is cached, recorded in
        /// _inGuiRegisteredSettings, or forwarded to the kernel. Non-APPLICATION metadata is
        /// rejected.
        /// </summary>
        public void registerGuiSetting(SettingsMetadata meta, string defaultValue)
        {
            if (meta == null) throw new ArgumentNullException("meta");
            if (meta.SettingsType != ESettingsRegisterType.APPLICATION)
                throw new InvalidOperationException("Only APPLICATION Level Settings can be GUI Settings.");

            base.registerSetting(meta, defaultValue);
        }

        public void registerGuiSetting(SettingsMetadata meta, int defaultValue)
        {
            if (meta == null) throw new ArgumentNullException("meta");
            if (meta.SettingsType != ESettingsRegisterType.APPLICATION)
                throw new InvalidOperationException("Only APPLICATION Level Settings can be GUI Settings.");

            base.registerSetting(meta, defaultValue);
        }

        public void registerGuiSetting(SettingsMetadata meta, double defaultValue)
        {
            if (meta == null) throw new ArgumentNullException("meta");
            if (meta.SettingsType != ESettingsRegisterType.APPLICATION)
                throw new InvalidOperationException("Only APPLICATION Level Settings can be GUI Settings.");

            base.registerSetting(meta, defaultValue);
        }

        public void registerGuiSetting(SettingsMetadata meta, bool defaultValue)
        {
            if (meta == null) throw new ArgumentNullException("meta");
            if (meta.SettingsType != ESettingsRegisterType.APPLICATION)
                throw new InvalidOperationException("Only APPLICATION Level Settings can be GUI Settings.");

            base.registerSetting(meta, defaultValue);
        }

        public Type getGuiSettingType(string path)
        {
            return base.getSettingType(path);
        }

        public object[] getGuiEnumValues(string path)
        {
            return base.getEnumValues(path);
        }

        /// <summary>
        /// Builds the configurable for a settings path from up to two sources: the branch converter
        /// for the path's type, kept only if it has parameters, and the server's default
        /// configuration for the last ID of the path. With only a default, that default is returned
        /// alone; otherwise both are merged.
        /// </summary>
        public IConfigurable GetConfigurableByPath(ESettingsType type, string path)
        {
            IConfigurable c = null;

            // Converters are keyed by node ID, so the path must equal a settings node ID to match;
            // any type other than APPLICATION uses the project converters.
            if (type == ESettingsType.APPLICATION)
            {
                if (_convertersApp.ContainsKey(path))
                    c = _convertersApp[path];
            }
            else
            {
                if (_convertersPro.ContainsKey(path))
                    c = _convertersPro[path];
            }

            var configurables = new HashSet<IConfigurable>();
            if (c != null && c.ConfigParameters.NotEmpty())
                configurables.Add(c);

            // Default configurations are looked up by the last ID of the path, not the whole path.
            var lastId = ConfigurableSettingsNode.GetLastID(path);

            if (!string.IsNullOrEmpty(lastId))
            {
                if (RegisteredDefaultConfigurations.Contains(lastId))
                {
                    IConfigurable def = null;
                    // A lost connection leaves def null and falls through to the converter-only
                    // result; a type that is neither APPLICATION nor PROJECT also gives no
                    // default.
                    try
                    {
                        var facade = ConnectionManager.getInstance().GuiSession;

                        if (facade != null)
                            if (type == ESettingsType.APPLICATION)
                            { def = facade.GetApplicationDefaultConfiguration(lastId); }
                            else if (type == ESettingsType.PROJECT)
                            { def = facade.GetProjectDefaultConfiguration(lastId); }
                    }
                    catch (NotConnectedException) { }

                    if (def != null)
                    {
                        // Example: a converter with parameters plus a default gives a merged set
                        // of two. No usable converter plus a default returns the default
                        // unwrapped.
                        if (configurables.NotEmpty())
                            configurables.Add(def);
                        else
                            return def;
                    }
                }
            }

            // The name comes from the converter even when the converter had no parameters and was
            // left out; otherwise the last ID is used, and "Unknown" is used if that is empty too.
            string name;

            if (c != null)
                name = c.ConfigName;
            else
                name = ConfigurableSettingsNode.GetLastID(path);

            if (string.IsNullOrEmpty(name))
                name = T._("Unknown");

            // With no converter parameters and no default this merges an empty set, so callers
            // always get a non-null result.
            return new MergedConfigurable(configurables, name);
        }

        public string GetSettignsBranchID()
        {
            return _settingsBranchId;
        }

        /// <summary>
        /// Empty when disconnected, so GetConfigurableByPath then finds no default configurations.
        /// </summary>
        public override IEnumerable<string> RegisteredDefaultConfigurations
        {
            get
            {
                var ksm = KernelSettingsManager;

                return ksm != null ? ksm.RegisteredDefaultConfigurations : Enumerable.Empty<string>();
            }
        }

        #endregion

        #region IGuiProjectManager Implementation
        /// <summary>
        /// Subscribes to kernel setting-change messages, then replays cached registrations the
        /// kernel does not already know.
        /// </summary>
        void IGuiProjectManager.connectionEstablished(LumosGUIIOContext context)
        {
            ConnectionManager.getInstance().registerMessageListener(this, "SettingsManager", "OnSettingChangedMsg");

            lock (_cachedRegistrations)
            {
                if (_cachedRegistrations.Count > 0)
                {
                    // Iterates over a copy because registerSetting writes back into
                    // _cachedRegistrations, which would break enumeration of the live collection;
                    // re-entering the lock on the same thread is allowed by Monitor.
                    foreach (var bag in _cachedRegistrations.Values.ToList())
                    {
                        if (isRegisteredSetting(bag.Metadata.Path)) continue;

                        // The stored Type picks the overload so the default value is unboxed to
                        // its original type.
                        if (bag.Type == typeof (string)) registerSetting(bag.Metadata, (string)bag.DefaultValue);
                        if (bag.Type == typeof (int)) registerSetting(bag.Metadata, (int)bag.DefaultValue);
                        if (bag.Type == typeof (double)) registerSetting(bag.Metadata, (double)bag.DefaultValue);
                        if (bag.Type == typeof (bool)) registerSetting(bag.Metadata, (bool)bag.DefaultValue);
                    }
                }
            }
        }

        /// <summary>
        /// Stops the kernel messages subscribed to in connectionEstablished.
        /// </summary>
        void IGuiProjectManager.connectionClosing(LumosGUIIOContext context)
        {
            ConnectionManager.getInstance().deregisterMessageListener(this, "SettingsManager", "OnSettingChangedMsg");
        }

        /// <summary>
        /// Settings are not part of the project save, so this manager never reports unsaved changes
        /// and the project hooks below do nothing.
        /// </summary>
        bool IGuiProjectManager.Dirty
        {
            get { return false; }
        }

        void IGuiProjectManager.loadProject(LumosGUIIOContext context)
        {
        }

        void IGuiProjectManager.closeProject(LumosGUIIOContext context)
        {
        }

        void IGuiProjectManager.saveProject(LumosGUIIOContext context)
        {
        }
        #endregion

        /// <summary>
        /// Change notifications from the base class are republished to GUISettingChanged
        /// subscribers.
        /// </summary>
        protected override void OnSettingChanged(SettingChangedEventArgs args)
        {
            OnGUISettingChanged(args);
        }

        private void OnGUISettingChanged(SettingChangedEventArgs args)
        {
            if (GUISettingChanged != null)
                GUISettingChanged.Invoke(this, args);
        }

        /// <summary>
        /// Calls the base implementation directly, not the override above, so kernel changes pass
        /// to the base class's handling rather than going straight to GUISettingChanged.
        /// </summary>
        private void OnKernelSettingChanged(SettingChangedEventArgs args)
        {
            base.OnSettingChanged(args);
        }

        #region MessageListener Interface
        /// <summary>
        /// Any other message type is ignored; a SettingChangedMessage is turned into event args
        /// with its type, name, new value and registration flag.
        /// </summary>
        void IMessageListener.onMessage(IMessage message)
        {
            var m = message as SettingChangedMessage;
            if (m == null) return;

            OnKernelSettingChanged(new SettingChangedEventArgs(m.Type, m.Name, m.NewValue, m.IsRegistered));
        }
        #endregion
    }
}
