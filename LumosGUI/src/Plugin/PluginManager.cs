/*
 * Discovers GUI plugins through the assembly scanner, creates and initializes them, and passes
 * service, connection and project events on to them. Each GUI plugin's enabled flag is kept in a
 * settings tree. While a kernel connection is open, it loads assemblies sent by the kernel, builds
 * plugin windows for kernel plugins, and groups them by plugin ID so they are shown or hidden as
 * that kernel plugin is enabled or disabled. Interface and DMX calls try the local base
 * implementation first and then fall back to the kernel's plugin manager. Connection and project
 * handlers first move onto the main form's UI thread.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using LumosLIB.GUI.Windows;
using LumosLIB.Kernel.Plugin;
using LumosLIB.Tools;

using log4net;

using Lumos.GUI.AssemblyScan;
using Lumos.GUI.BaseWindow;
using Lumos.GUI.Connection;
using Lumos.GUI.Facade.GUISession;
using Lumos.GUI.Input.v2;
using Lumos.GUI.Net;
using Lumos.GUI.Resource;
using Lumos.GUI.Run;
using Lumos.GUI.Settings;

using org.symefen.lumos.Kernel.AssemblyScan;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Exceptions;
using org.symefen.lumos.Kernel.Plugin;
using org.symefen.lumos.Kernel.Resource;
using org.symefen.lumos.Kernel.Run;
using org.symefen.lumos.Kernel.Devices;

using DMXLIB;
using LumosLIB.Tools.I18n;

using WeifenLuo.WinFormsUI.Docking;

namespace Lumos.GUI.Plugin {

	/// <summary>
	/// Verwaltet alle installierten Plugins und deren Einstellungen.
	/// Verwendet den AssemblyManager zum Suchen und Laden der Plugins.
	/// Verwendet den WindowManager zum Anzeigen der Plugins.
	/// Ruft beim Wechsel der Projekte die entsprechenden Methoden der vorhandenen Plugins auf.
	/// </summary>
	public sealed class PluginManager : AbstractPluginManager, IGuiProjectManager, IGuiManager, IManager, IGUIPluginManager, IGuiService, IService, IAssemblyListener {
		#region Instance, Konstruktor

		/// <summary>
		/// Created once during type initialization; getInstance returns this same object to every
		/// caller, and the private constructor prevents any other instance.
		/// </summary>
		private static readonly PluginManager instance = new PluginManager();
		/// <summary>
		/// Tree holding the enabled flags of GUI plugins under the child "PluginEnabled". It stays
		/// null until IManager.initialize runs, so the enabled-flag helpers and everything that
		/// calls them depend on initialize having run first.
		/// </summary>
		private LumosResource pluginSettings;
		/// <summary>
		/// Name and location of the settings file that initialize loads and shutdown saves.
		/// </summary>
		private static readonly LumosResourceMetadata pluginSettingsFile = new LumosResourceMetadata("GUIPluginConfig.xml", ELumosResourceType.APPDATA);
		/// <summary>
		/// Maps a kernel plugin ID to the windows built for it. It is filled in
		/// connectionEstablished and emptied in connectionClosing. Dictionary.Add throws on a
		/// duplicate key, so each ID can be added only once between those two calls.
		/// </summary>
		readonly Dictionary<string, KernelPluginBag> _kernelPlugins = new Dictionary<string, KernelPluginBag>();
		/// <summary>
		/// GUI plugins keyed by their ID. TryAdd in initializePlugin rejects a second plugin with
		/// the same ID.
		/// </summary>
		readonly ConcurrentDictionary<string, IGuiPlugin> _guiPlugins = new ConcurrentDictionary<string, IGuiPlugin>();

		/// <summary >
		/// Gibt die einzige Instanz des PluginManagers zurück, auf die von allen Sessions zugegriffen wird.
		/// </summary>
		public static IGUIPluginManager getInstance() {
			return instance;
		}

		private PluginManager() { }

		#endregion

		#region AbstractPluginManager

		protected override IResourceManager ResourceManager => Lumos.GUI.Resource.ResourceManager.getInstance();

		protected override org.symefen.lumos.Kernel.Input.v2.IGUIInputManager InputManager => Lumos.GUI.Input.v2.InputManager.getInstance();

		protected override org.symefen.lumos.Kernel.Settings.ISettingsManager SettingsManager => Lumos.GUI.Settings.SettingsManager.getInstance();

		/// <summary>
		/// The base class gets a new empty array on every read.
		/// </summary>
		protected override byte[] FullOutUniverse => new byte[0];

		#endregion

		#region Kernel PluginManager

		/// <summary>
		/// This is not cached: on every read, while connected, it runs the session's
		/// "/KernelPluginManager" lookup command and casts the result. It returns null when no
		/// connection exists or the session throws NotConnectedException. The delegating members
		/// below check for null before they forward a call.
		/// </summary>
		private IPluginManager KernelPluginManager {
			get {
				if (ConnectionManager.getInstance().Connected) {
					try {
						ISessionFacade facade = ConnectionManager.getInstance().GuiSession;
						ICommand cmd = ((ILookupProvider) facade).getLookupCommand("/KernelPluginManager");
						return (IPluginManager) cmd.execute();
					} catch (Lumos.GUI.Exceptions.NotConnectedException) { }
				}
				return null;
			}
		}

		#endregion

		#region IManager

		/// <summary>
		/// If the config resource exists, it is loaded at machine scope. Otherwise an empty tree
		/// with root "GUIPlugins" is created, which makes every getGuiPluginEnabled call answer
		/// false. The base manager is initialized only after that.
		/// </summary>
		void IManager.initialize() {
			//load the standard plugin configuration file
			if (this.ResourceManager.existsResource(EResourceType.CONFIG, pluginSettingsFile))
				this.pluginSettings = this.ResourceManager.loadResource(EResourceAccess.MACHINE, EResourceType.CONFIG, pluginSettingsFile);
			else
				this.pluginSettings = new LumosResource(pluginSettingsFile.Name, new ManagedTreeItem("GUIPlugins"));

			initializeManager();
		}

		/// <summary>
		/// The base manager shuts down first, then the settings are written, then each plugin is
		/// disposed. A plugin whose Dispose throws is logged, and the remaining plugins are still
		/// disposed.
		/// </summary>
		void IManager.shutdown() {
			shutdownManager();
			//save the standard plugin configuration file
			this.ResourceManager.saveResource(EResourceType.CONFIG, this.pluginSettings);
			foreach (IGuiPlugin p in GuiPlugins) {
				try {
					p.Dispose();
				} catch (Exception ex) {
					this.log.Error("Error when disposing Plugin {0}: {1}", ex, p.Name, ex.Message);
				}
			}
		}

		//hier müssen wir den Kernel PluginManager nicht berücksichtigen, der ist erst in IService.startService definiert
		ReadOnlyCollection<Type> IManager.ManagerDependencies {
			// A new read-only list is built on every read.
			get {
				List<Type> l = new List<Type>();
				l.Add(typeof(AssemblyManager));
				l.Add(typeof(ResourceManager));
				l.Add(typeof(Lumos.GUI.WindowManager));
				l.Add(typeof(ConnectionManager));
				l.Add(typeof(GuiNetManager));
				return l.AsReadOnly();
			}
		}

		#endregion

		#region IService

		/// <summary>
		/// Registering as a listener routes types that implement IGuiPlugin to scanNewType. The
		/// base service is started afterwards.
		/// </summary>
		void IService.startService() {
			AssemblyManager.getInstance().registerAssemblyListener(this);

			base.startService();
		}

		/// <summary>
		/// The base service stops first. After that, only GUI plugins whose stored flag is true get
		/// stopPlugin. A failure is logged and does not stop the loop.
		/// </summary>
		void IService.stopService() {
			base.stopService();
			foreach (IGuiPlugin p in GuiPlugins) {
				if (this.IsGUIPluginEnabled(p.ID) == true) {
					try {
						p.stopPlugin();
					} catch (Exception ex) {
						this.log.Error("Error when stopping Plugin {0}: {1}", ex, p.Name, ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Enabled plugins start here, not when they are scanned. The flag is only read, never
		/// written. An exception from startPlugin is not caught in this loop.
		/// </summary>
		public override void StartupFinished() {
			//jetzt werden die plugins gestartet
			base.StartupFinished();
			foreach (IGuiPlugin p in GuiPlugins) {
				if (this.IsPluginEnabled(p.ID))
					p.startPlugin();
			}
		}

		/// <summary>
		/// The only service dependency is the assembly manager, which must run before startService
		/// registers this listener.
		/// </summary>
		ReadOnlyCollection<Type> IService.ServiceDependencies {
			get {
				List<Type> l = new List<Type>();
				l.Add(typeof(AssemblyManager));
				return l.AsReadOnly();
			}
		}

		#endregion

		#region IGuiProjectManager

		/// <summary>
		/// Invoke is synchronous, so the caller waits while the same method runs again on the UI
		/// thread. kpm is used without a null check, so a live session is expected here. The
		/// kernel's emitted UI assembly, if any, is loaded from bytes and registered first. After
		/// that, each plugin-window assembly is loaded, registered, and mapped to its class names.
		/// </summary>
		void IGuiProjectManager.connectionEstablished(LumosGUIIOContext context) {
			if (WindowManager.getInstance().MainFormWindow.InvokeRequired) {
				WindowManager.getInstance().MainFormWindow.Invoke(new Action<LumosGUIIOContext>(((IGuiProjectManager) this).connectionEstablished), context);
			} else {
				#region Kernel Plugins
				IPluginManager kpm = KernelPluginManager;
				byte[] kernelPluginsAssembly = kpm.EmitedKernelAssembly;
				if (kernelPluginsAssembly != null) {
					Assembly assembly =
						Assembly.Load(kernelPluginsAssembly);

					AssemblyManager.getInstance().registerAssembly(assembly, kernelPluginsAssembly, EAssemblyType.KERNEL_PLUGIN_UI, false);
				}

				// Keys are raw assembly images; byte[] keys compare by reference.
				Dictionary<byte[], List<string>
					> kernelPlugins = kpm.KernelPluginWindows;

				Dictionary<Assembly, List<string>> assemblies = new Dictionary<System.Reflection.Assembly, List<string>>();

				foreach (KeyValuePair<byte[], List<string>> kp in kernelPlugins) {
					Assembly assembly =
						System.Reflection.Assembly.Load(kp.Key);

					AssemblyManager.getInstance().registerAssembly(assembly, kp.Key, EAssemblyType.KERNEL_PLUGIN, false);

					assemblies[assembly] = kp.Value;
				}

				// Windows are grouped by plugin ID within each assembly, and then a bag is added
				// per ID. If the same plugin ID appears in two assemblies, the second Add throws.
				// Windows of an enabled plugin are shown right away.
				foreach (KeyValuePair<Assembly, List<string>> assembly in assemblies) {
					Dictionary<string, List<PluginWindowWrapper>> pluginWindowsInAssembly = new Dictionary<string, List<PluginWindowWrapper>>();
					foreach (string className in assembly.Value) {
						//get type of kernelPlugin from AssemblyManager
						Type type = assembly.Key.GetType(className, false);
						if (type == null) {
							this.log.Error("Unable to find Type {0} in PluginAssembly {1}!", className, assembly.Key.FullName);
							continue;
						}
						//should only contain class but still ...
						if (type.IsClass && !type.IsAbstract && type.implementsInterface(typeof(IPluginWindow)) && type.hasEmptyPublicConstructor()) {
							try {
								IPluginWindow pWin = (IPluginWindow) Activator.CreateInstance(type);
								// The window's plugin ID must be known to the kernel. Otherwise
								// the window is logged as a warning and dropped.
								PluginMetadata metaData = kpm.GetPluginMetadata(pWin.PluginID);
								if (metaData != null) {
									//Plugin Window erstellen und in PluginManager registrieren
									PluginWindowWrapper w = new PluginWindowWrapper(pWin, metaData.Name);
									//add to known plugins / bag -- see createKernelPluginBag
									if (pluginWindowsInAssembly.ContainsKey(pWin.PluginID) == false)
										pluginWindowsInAssembly[pWin.PluginID] = new List<PluginWindowWrapper>();
									pluginWindowsInAssembly[pWin.PluginID].Add(w);
								} else
									this.log.Warn("Unable to initialize PluginWindow {0} because there is no Plugin for ID {1}", pWin.GetType(), pWin.PluginID);
							} catch (Exception ex) {
								this.log.Error("Unable to initialize PluginWindow {0} because of Exception: {1}", ex, className, ex.Message);
							}
						}
					}
					//create Bag and enable/disable windows
					foreach (KeyValuePair<string, List<PluginWindowWrapper>> windows in pluginWindowsInAssembly) {
						//create Bag
						this._kernelPlugins.Add(windows.Key, new KernelPluginBag(windows.Key, windows.Value.AsReadOnly()));
						//enable/disable windows
						if (this.IsPluginEnabled(windows.Key) == true)
							this.EnablePluginWindows(windows.Key);
					}
				}
				#endregion

				// GUI plugins are told about the connection only after the kernel windows exist. A
				// failure in one plugin is logged, and the loop continues.
				foreach (IGuiPlugin p in GuiPlugins) {
					try {
						p.connectionEstablished();
					} catch (Exception ex) {
						log.Error("Error when establishing Connection in Plugin {0}: {1}", ex, p.Name, ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// The test is the reverse of the other handlers: it runs directly on the UI thread and
		/// otherwise re-invokes itself there. GUI plugins are notified first. Then every kernel
		/// plugin window is closed and removed, the bags are dropped, and both kinds of kernel
		/// assemblies are deregistered.
		/// </summary>
		void IGuiProjectManager.connectionClosing(LumosGUIIOContext context) {
			if (WindowManager.getInstance().MainFormWindow.InvokeRequired == false) {
				#region Plugins
				foreach (IGuiPlugin p in GuiPlugins) {
					try {
						p.connectionClosing();
					} catch (Exception ex) {
						log.Error("Error when closing Connection in Plugin {0}: {1}", ex, p.Name, ex.Message);
					}
				}
				#endregion

				#region Kernel Plugins
				foreach (KernelPluginBag p in this._kernelPlugins.Values) {
					foreach (PluginWindowWrapper window in p.PluginWindows) {
						//Plugin Window schließen
						window.Close();
						//und aus dem WindowManager entfernen
						WindowManager.getInstance().RemoveWindow(window);
					}
				}
				//und am Ende die Bag auch löschen, ist ja die Connection geschlossen
				this._kernelPlugins.Clear();

				//deregister kernel plugin assembly, connection is closed
				foreach (Assembly assembly in AssemblyManager.getInstance().getAssemblys(EAssemblyType.KERNEL_PLUGIN)) {
					AssemblyManager.getInstance().deregisterAssembly(assembly, false);
				}
				foreach (Assembly assembly in AssemblyManager.getInstance().getAssemblys(EAssemblyType.KERNEL_PLUGIN_UI)) {
					AssemblyManager.getInstance().deregisterAssembly(assembly, false);
				}
				#endregion
			} else
				WindowManager.getInstance().MainFormWindow.Invoke(new Action<LumosGUIIOContext>(((IGuiProjectManager) this).connectionClosing), context);
		}

		/// <summary>
		/// ConcurrentDictionary.Values returns a snapshot, so a plugin added during a loop is not
		/// seen by that loop.
		/// </summary>
		private IEnumerable<IGuiPlugin> GuiPlugins {
			get {
				return this._guiPlugins.Values;
			}
		}

		/// <summary>
		/// Builds a new list on each read. It holds the GUI plugins, typed GUI, followed by the
		/// kernel's plugins when a kernel manager is reachable.
		/// </summary>
		public ReadOnlyCollection<PluginMetadata> Plugins {
			get {
				List<PluginMetadata> plugins = new List<PluginMetadata>();
				foreach (IGuiPlugin p in GuiPlugins) {
					plugins.Add(new PluginMetadata(p.ID, p.Name, EPluginType.GUI));
				}

				IPluginManager kpm = KernelPluginManager;
				if (kpm != null)
					plugins.AddRange(kpm.Plugins);
				
				return plugins.AsReadOnly();
			}
		}

		/// <summary>
		/// GUI plugins take precedence. An ID unknown locally is asked of the kernel. The result is
		/// null when neither side knows the ID or no connection exists.
		/// </summary>
		public PluginMetadata GetPluginMetadata(string pluginId) {
			//wenn kein plugin registriert ist, muss der kernel pm nachgefragt werden
			IGuiPlugin plugin;
			if (this._guiPlugins.TryGetValue(pluginId, out plugin)) {
				return new PluginMetadata(plugin.ID, plugin.Name, EPluginType.GUI);
			} else {
				IPluginManager kpm = KernelPluginManager;
				if (kpm != null)
					return kpm.GetPluginMetadata(pluginId);
			}
			return null;
		}

		/// <summary>
		/// GUI plugin IDs answer from the local settings. Any other ID is asked of the kernel. For
		/// example, a kernel plugin ID while disconnected gives false, as does a GUI plugin with no
		/// stored flag.
		/// </summary>
		public bool IsPluginEnabled(string pluginId) {
			bool? enabledState = this.IsGUIPluginEnabled(pluginId);
			if (enabledState.HasValue) {
				return enabledState.Value;
			} else {
				IPluginManager kpm = KernelPluginManager;
				if (kpm != null)
					return kpm.IsPluginEnabled(pluginId);
				else
					return false;
			}
		}

		/// <summary>
		/// Three-state result: null means the ID is not a GUI plugin, which lets IsPluginEnabled
		/// fall through to the kernel.
		/// </summary>
		private bool? IsGUIPluginEnabled(String pluginId) {
			if (this._guiPlugins.ContainsKey(pluginId) == false)
				return null;
			return this.getGuiPluginEnabled(pluginId);
		}

		/// <summary>
		/// For a GUI plugin, the flag is written only after startPlugin succeeds, so a plugin that
		/// throws stays disabled. For other IDs, it asks the kernel only if the kernel reports the
		/// plugin disabled. It then asks the kernel again and shows windows only if the plugin
		/// really became enabled and has a bag.
		/// </summary>
		public void EnablePlugin(String pluginId) {
			IGuiPlugin guiPlugin;
			if (this._guiPlugins.TryGetValue(pluginId, out guiPlugin)) {
				if (getGuiPluginEnabled(pluginId) == false) {
					//and start it, duh
					try {
						guiPlugin.startPlugin();
						setGuiPluginEnabled(pluginId, true);
					} catch (Exception ex) {
						this.log.Error("Error when enabling Plugin: {0}", ex, guiPlugin.Name);
					}
				}
			} else {
				//delegate to kpm
				IPluginManager kpm = KernelPluginManager;
				if (kpm != null && kpm.IsPluginEnabled(pluginId) == false) {
					kpm.EnablePlugin(pluginId);
					//and also check if this was a kernel Plugin
					//if yes, enable it here
					if (this._kernelPlugins.ContainsKey(pluginId) && kpm.IsPluginEnabled(pluginId) == true) {
						this.EnablePluginWindows(pluginId);
					}
				}
			}
		}

		/// <summary>
		/// Each window is registered with the WindowManager and told it is enabled. It is shown
		/// unless its recorded state is Hidden or Unknown. That state is recorded by
		/// DisablePluginWindows.
		/// </summary>
		private void EnablePluginWindows(String pluginId) {
			KernelPluginBag bag;
			if (this._kernelPlugins.TryGetValue(pluginId, out bag)) {
				foreach (PluginWindowWrapper window in bag.PluginWindows) {
					//fake GUI-Plugin hinzufügen
					WindowManager.getInstance().AddWindow(window);
					//und sagen, dass es jetzt enabled ist
					window.WrappedWindow.pluginEnabled();
					if (window.WindowVisibleState != DockState.Hidden &&
						window.WindowVisibleState != DockState.Unknown) {
						window.Show();
					}
				}
			}
		}

		/// <summary>
		/// Unlike EnablePlugin, the flag is set to false even if stopPlugin throws. Kernel plugins
		/// mirror EnablePlugin: their windows are hidden only after the kernel confirms the plugin
		/// is now disabled.
		/// </summary>
		public void DisablePlugin(string pluginId) {
			IGuiPlugin guiPlugin;
			if (this._guiPlugins.TryGetValue(pluginId, out guiPlugin)) {
				if (getGuiPluginEnabled(pluginId)) {
					//stop plugin
					try {
						guiPlugin.stopPlugin();
					} catch (Exception ex) {
						this.log.Error("Error when disabling Plugin: {0}", ex, guiPlugin.Name);
					}
					setGuiPluginEnabled(pluginId, false);
				}
			} else {
				//delegate to kpm
				IPluginManager kpm = KernelPluginManager;
				if (kpm != null && kpm.IsPluginEnabled(pluginId) == true) {
					kpm.DisablePlugin(pluginId);
					//and also check if this was a kernel Plugin
					//if yes, disable it here
					if (this._kernelPlugins.ContainsKey(pluginId) && kpm.IsPluginEnabled(pluginId) == false) {
						this.DisablePluginWindows(pluginId);
					}
				}
			}
		}


		
		/// <summary>
		/// The current dock state is saved into WindowVisibleState before hiding. This is how
		/// EnablePluginWindows later decides whether to show the window again. Each window is then
		/// removed from the WindowManager and told it is disabled.
		/// </summary>
		private void DisablePluginWindows(string pluginId) {
			KernelPluginBag bag;
			if (this._kernelPlugins.TryGetValue(pluginId, out bag)) {
				foreach (PluginWindowWrapper window in bag.PluginWindows) {
					window.WindowVisibleState = window.DockState;
					//ist jetzt von Allein sichtbar beim enablen
					if (window.WindowVisibleState != DockState.Hidden)
						window.Hide();
					//fake GUI-Plugin
					//window is a Form, deactivate it
					WindowManager.getInstance().RemoveWindow(window);
					//und sagen, dass es jetzt disabled ist
					window.WrappedWindow.pluginDisabled();
				}
			}
		}

		/// <summary>
		/// The "PluginEnabled" child is created on first use. The change reaches the config file
		/// when IManager.shutdown saves pluginSettings.
		/// </summary>
		private void setGuiPluginEnabled(string pluginId, bool enabled) {
			ManagedTreeItem plugins = this.pluginSettings.ManagedData.GetChild("PluginEnabled");
			if (plugins == null) {
				plugins = new ManagedTreeItem("PluginEnabled");
				pluginSettings.ManagedData.AddChild(plugins);
			}
			plugins.setValue<bool>(pluginId, enabled);
		}

		/// <summary>
		/// A missing child or missing key gives false, so a newly found GUI plugin stays disabled
		/// until it is enabled once.
		/// </summary>
		private bool getGuiPluginEnabled(string pluginId) {
			ManagedTreeItem plugins = this.pluginSettings.ManagedData.GetChild("PluginEnabled");
			if (plugins != null && plugins.hasValue<bool>(pluginId)) {
				return plugins.getValue<bool>(pluginId);
			}
			//plugin doesn't exist, its automatically disabled
			return false;
		}

		/// <summary>
		/// Only GUI plugins are asked; kernel plugin windows do not count toward this.
		/// </summary>
		bool IGuiProjectManager.Dirty => GuiPlugins.Any((c) => c.Dirty);

		/// <summary>
		/// Besides logging, each failure is pushed to the context as a warning IOError, so it
		/// appears in the context menu. The other plugins still load.
		/// </summary>
		void IGuiProjectManager.loadProject(LumosGUIIOContext context) {
			if (WindowManager.getInstance().MainFormWindow.InvokeRequired) {
				WindowManager.getInstance().MainFormWindow.Invoke(new Action<LumosGUIIOContext>(((IGuiProjectManager)this).loadProject), context);
			} else {
				foreach (IGuiPlugin p in GuiPlugins) {
					try {
						p.loadProject(context);
					} catch (Exception ex) {
						log.Error("Error when loading Project in Plugin {0}: {1}", ex, p.Name, ex.Message);
						//damit der Fehler im ContextMenü auftaucht
						IOError error = new IOError(EErrorType.WARNING, Translatable.CreateTranslated(T._("Error loading Project in Plugin {0}", p.Name)), p.Name, ex);
						context.PushIOError(error);
					}
				}
			}
		}

		/// <summary>
		/// Runs on the UI thread, where each plugin's closeProject is called; failures are only
		/// logged.
		/// </summary>
		void IGuiProjectManager.closeProject(LumosGUIIOContext context) {
			if (WindowManager.getInstance().MainFormWindow.InvokeRequired) {
				WindowManager.getInstance().MainFormWindow.Invoke(new Action<LumosGUIIOContext>(((IGuiProjectManager) this).closeProject), context);
			} else {
				foreach (IGuiPlugin p in GuiPlugins) {
					try {
						p.closeProject(context);
					} catch (Exception ex) {
						log.Error("Error when closing Project in Plugin {0}: {1}", ex, p.Name, ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Runs on the UI thread, where each plugin's saveProject is called; failures are only
		/// logged.
		/// </summary>
		void IGuiProjectManager.saveProject(LumosGUIIOContext context) {
			if (WindowManager.getInstance().MainFormWindow.InvokeRequired) {
				WindowManager.getInstance().MainFormWindow.Invoke(new Action<LumosGUIIOContext>(((IGuiProjectManager) this).saveProject), context);
			} else {
				foreach (IGuiPlugin p in GuiPlugins) {
					try {
						p.saveProject(context);
					} catch (Exception ex) {
						log.Error("Error when saving Project in Plugin {0}: {1}", ex, p.Name, ex.Message);
					}
				}
			}
		}

		/// <summary>
		/// Subscribed in initializePlugin. It ignores senders that are not IGuiPlugin and events
		/// with EnabledStatus true. Otherwise it disables the plugin through the normal path, which
		/// also clears its stored flag.
		/// </summary>
		private void Plugin_PluginError(object sender, LumosLIB.Kernel.Plugin.ErrorEventArgs e) {
			IGuiPlugin p = sender as IGuiPlugin;
			if (p == null)
				return;
			if (e.EnabledStatus == false) {
				//we want do disable the Plugin :)
				this.DisablePlugin(p.ID);
			}
		}
		#endregion

		#region IAssemblyListener

		Type[] IAssemblyListener.ListeningTypes {
			get {
				return new Type[] {typeof(IGuiPlugin)};
			}
		}

		/// <summary>
		/// Any exception from initializePlugin, including a duplicate ID, is logged here and does
		/// not reach the assembly manager.
		/// </summary>
		void IAssemblyListener.scanNewType(Type t, EAssemblyType type) {
			try {
				initializePlugin(t);
			} catch (Exception ex) {
				log.Error("Error when initializing Plugin: {0}", ex, t.Name);
			}
		}

		/// <summary>
		/// The plugin is registered before it is initialized, and removed again if initialization
		/// throws, so a failed plugin never stays in the dictionary. The error handler is attached
		/// only after initialization succeeds. With a duplicate ID, the new instance is not
		/// initialized and AlreadyRegisteredException is thrown.
		/// </summary>
		private void initializePlugin(Type t) {
			if (t.IsClass == false || t.IsAbstract == true)
				return;
			if (t.implementsInterface<IGuiPlugin>()) {
				if (t.hasEmptyPublicConstructor()) {
					IGuiPlugin p = (IGuiPlugin) Activator.CreateInstance(t, true);//Plugin Instanzieren
					if (this._guiPlugins.TryAdd(p.ID, p) == false) {//und registrieren
						throw new AlreadyRegisteredException("A Plugin with the same ID is already registered: " + p.ID);
					}
					try {
						p.initializePlugin(new PluginContext(p.ID, p.Name));
					} catch {
						IGuiPlugin removed;
						this._guiPlugins.TryRemove(p.ID, out removed);
						throw;
					}
					p.PluginError += Plugin_PluginError;
					log.Debug("Successful registered IGuiPlugin: {0}, Plugin DLL: {1}", t.Name, Path.GetFileName(t.Assembly.GetFileLocation()));
				}
			}
		}

		void IAssemblyListener.typeRemoved(Type t, EAssemblyType type) {
		}

		#endregion

		#region IPluginManager

		/// <summary>
		/// Local interfaces are always returned. While connected and with a reachable kernel
		/// manager, the kernel's list comes first, followed by the local ones.
		/// </summary>
		public override ReadOnlyCollection<DMXInterfaceMetadataContainer> AvailableInterfaces {
			get {
				ReadOnlyCollection<DMXInterfaceMetadataContainer> list = AvailableInterfacesInGUI;

				if (ConnectionManager.getInstance().ConnectionState != EConnectionState.CONNECTED)
					return list;

				IPluginManager kpm = KernelPluginManager;
				if (kpm != null) {
					return kpm.AvailableInterfaces.Concat(list).ToList().AsReadOnly();
				}

				return list;
			}
		}

		/// <summary>
		/// Exposes only the base list, because AvailableInterfaces above also adds the kernel's
		/// interfaces.
		/// </summary>
		public override ReadOnlyCollection<DMXInterfaceMetadataContainer> AvailableInterfacesInGUI => base.AvailableInterfaces;

		/// <summary>
		/// Same merge as AvailableInterfaces: kernel entries first, and only while connected.
		/// </summary>
		public override ReadOnlyCollection<DMXInterfaceMetadataContainer> UsedInterfaces {
			get {
				ReadOnlyCollection<DMXInterfaceMetadataContainer> list = base.UsedInterfaces;

				if (ConnectionManager.getInstance().ConnectionState != EConnectionState.CONNECTED)
					return list;

				IPluginManager kpm = KernelPluginManager;
				if (kpm != null) {
					list = kpm.UsedInterfaces.Concat(list).ToList().AsReadOnly();
				}

				return list;
			}
		}

		/// <summary>
		/// null from the base means the ID is unknown locally, and only then is the kernel asked.
		/// </summary>
		public override Boolean? IsInterfaceAvailable(String interfaceId) {
			bool? state = base.IsInterfaceAvailable(interfaceId);
			if (state != null)
				return state;

			IPluginManager kpm = KernelPluginManager;
			if (kpm != null) {
				return kpm.IsInterfaceAvailable(interfaceId);
			}
			return null;
		}

		/// <summary>
		/// A null result from the base sends the same metadata to the kernel.
		/// </summary>
		public override DMXInterfaceMetadataContainer AddNewInterface(DMXInterfaceMetadata meta) {
			DMXInterfaceMetadataContainer meta2 = base.AddNewInterface(meta);
			if (meta2 == null) {
				IPluginManager kpm = KernelPluginManager;
				if (kpm != null) {
					meta2 = kpm.AddNewInterface(meta);
				}
			}
			return meta2;
		}

		/// <summary>
		/// A false from the base tries the kernel, so false here means neither side deleted it.
		/// </summary>
		public override bool DeleteInterface(string interfaceId) {
			//versuche lokal zu löschen, sonst im Kernel
			bool success = base.DeleteInterface(interfaceId);
			if (success == false) {
				IPluginManager kpm = KernelPluginManager;
				if (kpm != null)
					success = kpm.DeleteInterface(interfaceId);
			}
			return success;
		}

		/// <summary>
		/// null from the base means the interface is not local, so the kernel is asked.
		/// </summary>
		public override ReadOnlyCollection<DMXInterfaceParameter> GetInterfaceParameters(string interfaceId) {
			ReadOnlyCollection<DMXInterfaceParameter> p = base.GetInterfaceParameters(interfaceId);
			if (p != null)
				return p;
			IPluginManager kpm = KernelPluginManager;
			if (kpm != null) {
				return kpm.GetInterfaceParameters(interfaceId);
			}
			return null;
		}

		/// <summary>
		/// A null value from the base also sends the request to the kernel, so a local null
		/// parameter value is answered by the kernel if one is reachable.
		/// </summary>
		public override Object GetInterfaceParameter(String interfaceId, String parameter) {
			Object p = base.GetInterfaceParameter(interfaceId, parameter);
			if (p != null)
				return p;
			IPluginManager kpm = KernelPluginManager;
			if (kpm != null) {
				return kpm.GetInterfaceParameter(interfaceId, parameter);
			}
			return null;
		}

		/// <summary>
		/// A local false, whether the ID is unknown or the value rejected, is retried on the
		/// kernel.
		/// </summary>
		public override bool SetInterfaceParameter(String interfaceId, String parameter, Object value) {
			bool success = base.SetInterfaceParameter(interfaceId, parameter, value);
			if (success)
				return true;

			IPluginManager kpm = KernelPluginManager;
			if (kpm != null) {
				return kpm.SetInterfaceParameter(interfaceId, parameter, value);
			}
			return false;
		}

		/// <summary>
		/// Same fallback as SetInterfaceParameter: a local false is retried on the kernel.
		/// </summary>
		public override bool TestInterfaceParameter(String interfaceId, String parameter, Object value) {
			bool success = base.TestInterfaceParameter(interfaceId, parameter, value);
			if (success)
				return true;

			IPluginManager kpm = KernelPluginManager;
			if (kpm != null) {
				return kpm.TestInterfaceParameter(interfaceId, parameter, value);
			}
			return false;
		}


		/// <summary>
		/// The base is called only for IDs in its used interfaces. NotRegisteredException from it
		/// falls through to the kernel, and null is returned when there is no kernel.
		/// </summary>
		public override DMXAddress? GetDMXOutAddress(string interfaceId, int port) {
			if (base.UsedInterfaces.Any(i => interfaceId.Equals(i.Metadata.InterfaceID))) {
				try {
					return base.GetDMXOutAddress(interfaceId, port);
				} catch (NotRegisteredException) { }
			}

			IPluginManager kpm = KernelPluginManager;
			if (kpm != null)
				return kpm.GetDMXOutAddress(interfaceId, port);
			else
				return null;
		}

		/// <summary>
		/// Same lookup order as GetDMXOutAddress, for input ports.
		/// </summary>
		public override DMXAddress? GetDMXInAddress(String interfaceId, int port) {
			if (base.UsedInterfaces.Any(i => interfaceId.Equals(i.Metadata.InterfaceID))) {
				try {
					return base.GetDMXInAddress(interfaceId, port);
				} catch (NotRegisteredException) { }
			}

			IPluginManager kpm = KernelPluginManager;
			if (kpm != null)
				return kpm.GetDMXInAddress(interfaceId, port);
			else
				return null;
		}

		/// <summary>
		/// A local false is retried on the kernel; without a kernel, the result is false.
		/// </summary>
		public override bool SetDMXOutAddress(String interfaceId, int port, DMXAddress? address) {
			bool success = base.SetDMXOutAddress(interfaceId, port, address);
			if (success)
				return true;
			
			IPluginManager kpm = KernelPluginManager;
			if (kpm != null)
				return kpm.SetDMXOutAddress(interfaceId, port, address);
			else
				return false;
		}
		/// <summary>
		/// Same fallback as SetDMXOutAddress, for input ports.
		/// </summary>
		public override bool SetDMXInAddress(String interfaceId, int port, DMXAddress? address) {
			bool success = base.SetDMXInAddress(interfaceId, port, address);
			if (success)
				return true;

			IPluginManager kpm = KernelPluginManager;
			if (kpm != null)
				return kpm.SetDMXInAddress(interfaceId, port, address);
			else
				return false;
		}

		/// <summary>
		/// Any base result other than FAILED is final. Only FAILED is retried on the kernel.
		/// </summary>
		public override EEnableResult SetEnabled(string interfaceId, bool state) {
			EEnableResult success = base.SetEnabled(interfaceId, state);
			if (success != EEnableResult.FAILED)
				return success;

			IPluginManager kpm = KernelPluginManager;
			if (kpm != null) {
				return kpm.SetEnabled(interfaceId, state);
			} else
				return EEnableResult.FAILED;
		}

		/// <summary>
		/// Local IDs are answered by the base; on NotRegisteredException or an unknown ID, the
		/// kernel decides, and false is returned without one.
		/// </summary>
		public override bool GetEnabled(string interfaceId) {
			if (base.UsedInterfaces.Any(i => interfaceId.Equals(i.Metadata.InterfaceID))) {
				try {
					return base.GetEnabled(interfaceId);
				} catch (NotRegisteredException) { }
			}

			IPluginManager kpm = KernelPluginManager;
			if (kpm != null)
				return kpm.GetEnabled(interfaceId);
			else
				return false;
		}

		/// <summary>
		/// Same rule as SetEnabled: only FAILED is passed to the kernel.
		/// </summary>
		public override EEnableResult SetOutputState(string interfaceId, int port, bool state) {
			EEnableResult success = base.SetOutputState(interfaceId, port, state);
			if (success != EEnableResult.FAILED)
				return success;

			IPluginManager kpm = KernelPluginManager;
			if (kpm != null) {
				return kpm.SetOutputState(interfaceId, port, state);
			} else
				return EEnableResult.FAILED;
		}

		/// <summary>
		/// An empty port list returns an empty array without asking either side. The same happens
		/// when the ID is not local and there is no kernel.
		/// </summary>
		public override bool[] GetOutputStates(string interfaceId, params int[] ports) {
			if (ports.NotEmpty()) {
				if (base.UsedInterfaces.Any(i => interfaceId.Equals(i.Metadata.InterfaceID))) {
					try {
						return base.GetOutputStates(interfaceId, ports);
					} catch (NotRegisteredException) { }
				}

				IPluginManager kpm = KernelPluginManager;
				if (kpm != null)
					return kpm.GetOutputStates(interfaceId, ports);
			}

			return new bool[0];
		}

		/// <summary>
		/// Only FAILED from the base is passed to the kernel.
		/// </summary>
		public override EEnableResult SetInputState(string interfaceId, int port, bool state) {
			EEnableResult success = base.SetInputState(interfaceId, port, state);
			if (success != EEnableResult.FAILED)
				return success;

			IPluginManager kpm = KernelPluginManager;
			if (kpm != null) {
				return kpm.SetInputState(interfaceId, port, state);
			} else
				return EEnableResult.FAILED;
		}

		/// <summary>
		/// Mirrors GetOutputStates for input ports, including the empty-array result.
		/// </summary>
		public override bool[] GetInputStates(string interfaceId, params int[] ports) {
			if (ports.NotEmpty()) {
				if (base.UsedInterfaces.Any(i => interfaceId.Equals(i.Metadata.InterfaceID))) {
					try {
						return base.GetInputStates(interfaceId, ports);
					} catch (NotRegisteredException) { }
				}

				IPluginManager kpm = KernelPluginManager;
				if (kpm != null)
					return kpm.GetInputStates(interfaceId, ports);
			}

			return new bool[0];
		}

		/// <summary>
		/// null from the base is retried on the kernel.
		/// </summary>
		public override DMXInterfaceSpecialData GetSpecialData(DMXInterfaceMetadata meta) {
			DMXInterfaceSpecialData c = base.GetSpecialData(meta);
			if (c == null) {
				IPluginManager kpm = KernelPluginManager;
				if (kpm != null) {
					c = kpm.GetSpecialData(meta);
				}
			}
			return c;
		}

		/// <summary>
		/// A null comment from the base is retried on the kernel, so a local port without a comment
		/// may take the kernel's.
		/// </summary>
		public override string GetComment(string interfaceId, int port) {
			string c = base.GetComment(interfaceId, port);
			if (c == null) {
				IPluginManager kpm = KernelPluginManager;
				if (kpm != null) {
					c = kpm.GetComment(interfaceId, port);
				}
			}
			return c;
		}

		/// <summary>
		/// A local false is retried on the kernel.
		/// </summary>
		public override bool SetComment(string interfaceId, int port, string comment) {
			bool success = base.SetComment(interfaceId, port, comment);
			if (success)
				return true;

			IPluginManager kpm = KernelPluginManager;
			if (kpm != null)
				return kpm.SetComment(interfaceId, port, comment);
			else
				return false;
		}

		/// <summary>
		/// Reports zero input universes to the base class.
		/// </summary>
		protected override int InputUniversesAvailable {
			get {
				return 0;
			}
		}

		#endregion

		#region Internal Data Structures
		/// <summary>
		/// Immutable pairing of a kernel plugin ID with the windows built for it in
		/// connectionEstablished.
		/// </summary>
		private class KernelPluginBag {
			public readonly string KernelPluginID;
			public readonly ReadOnlyCollection<PluginWindowWrapper> PluginWindows;
			public KernelPluginBag(string id, ReadOnlyCollection<PluginWindowWrapper> w) {
				this.KernelPluginID = id;
				this.PluginWindows = w;
			}
		}
		#endregion

		/// <summary>
		/// These explicit interface members forward to base-class members of the same name.
		/// </summary>
		bool IManager.IsInitialized => base.IsInitialized;

		void IGUIPluginManager.RefreshAllInterfaceAvailability() => base.RefreshAllInterfaceAvailability();
		bool IGUIPluginManager.GetOutputState(string interfaceId, int port) => base.GetOutputState(interfaceId, port);
		bool IGUIPluginManager.GetInputState(string interfaceId, int port) => base.GetInputState(interfaceId, port);

		string IService.ServiceName => base.ServiceName;
		bool IService.IsStarted => base.IsStarted;
	}
}
